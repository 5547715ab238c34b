/*
 * Keeps the translation sheet as one I18nSheetRowData per key and moves it through reconciliation,
 * translation, validation, CSV output and write-back into the raw files. CheckNeedTranslate
 * compares rows with the merged raw texts and sets LangType, KOR, KOR_Service,
 * bIsNotKor_ServiceKorean and bNeedTranslate. Translate then acts only on rows with bNeedTranslate
 * set and picks the source by LangType. Dump writes every field as CSV, and ApplySheet chooses one
 * text per key from an overwrite file or from KOR, KOR_Service, JAP and CN before rewriting each
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ArteryGearTranslator
{
    class I18nSheet
    {
        public Dictionary<string, I18nSheetRowData> Sheet;
        public ValidationText[] ValidationTextData;
        public I18nSheet(string TranslateSheetFileName, string ValidationTextFileName)
        {
            Sheet<I18nSheetRowData>.LoadValidationText(ValidationTextFileName, out ValidationTextData);
            Sheet<I18nSheetRowData>.LoadSheet(TranslateSheetFileName, out Sheet);
        }

        /* 번역 대상 추출 */
        public void CheckNeedTranslate(ref Dictionary<string, I18nLanguageData> RawSumSheet)
        {
            // First collects the service Korean texts worth checking: non-ASCII KOR that is new to
            // the sheet, that differs from the stored KOR_Service, or that matches it but was
            // flagged before. A matching text that was not flagged is skipped, so it is not
            // checked again.
            Dictionary<string, string> KoreanCheckText = new Dictionary<string, string>();
            {
                string[] KoreanCheckResult = Array.Empty<string>();
                foreach (var i in RawSumSheet)
                {
                    if ((i.Value.KOR.Length > 0) &&
                        (!Utils.IsASCIIText(i.Value.KOR)))
                    {
                        bool bIsInclude = Sheet.ContainsKey(i.Key);
                        if (bIsInclude && Sheet[i.Key].KOR_Service == i.Value.KOR && Sheet[i.Key].bIsNotKor_ServiceKorean)
                        {
                            KoreanCheckText.Add(i.Key, i.Value.KOR);
                        }
                        else if (bIsInclude && Sheet[i.Key].KOR_Service != i.Value.KOR)
                        {
                            KoreanCheckText.Add(i.Key, i.Value.KOR);
                        }
                        else if (!bIsInclude)
                        {
                            KoreanCheckText.Add(i.Key, i.Value.KOR);
                        }
                        else
                        {
                            continue;
                        }
                    }

                }

                // Keys still present in KoreanCheckText after FilterKoreanText become
                // KoreanCheckResult; those are the rows flagged bIsNotKor_ServiceKorean below.
                MassFilterKorean CheckKorean = new MassFilterKorean();
                CheckKorean.FilterKoreanText(ref KoreanCheckText);

                foreach (var i in KoreanCheckText)
                {
                    Utils.AddElement<string>(ref KoreanCheckResult, i.Key);
                }
                KoreanCheckText.Clear();

                Console.Write('\n');

                // Flags are reset only for sheet rows that appear in RawSumSheet and then set
                // again from the check result. Rows absent from the raw data keep their old flag.
                foreach (var i in RawSumSheet)
                {
                    if (Sheet.ContainsKey(i.Key))
                    {
                        Sheet[i.Key].bIsNotKor_ServiceKorean = false;
                    }
                }
                foreach (var i in KoreanCheckResult)
                {
                    if (Sheet.ContainsKey(i))
                    {
                        Sheet[i].bIsNotKor_ServiceKorean = true;
                    }
                }

                foreach (var i in RawSumSheet)
                {
                    if (Sheet.ContainsKey(i.Key))
                    {
                        // An empty KOR, or a KOR where Utils.Contains finds Utils.ErrorString at
                        // index 0, marks the row for translation. The error text is cleared first,
                        // so it cannot survive into the output.
                        if (Sheet[i.Key].KOR.Length == 0)
                        {
                            Sheet[i.Key].bNeedTranslate = true;
                        }

                        if (Utils.Contains(Sheet[i.Key].KOR, Utils.ErrorString) == 0)
                        {
                            Sheet[i.Key].KOR = "";
                            Sheet[i.Key].bNeedTranslate = true;
                        }

                        // A changed, non-empty CN switches the row to CN and clears KOR only when
                        // an earlier CN existed. When the row's CN was empty, the new CN is just
                        // stored.
                        if (!Utils.EqualString(Sheet[i.Key].CN, i.Value.CN) && i.Value.CN.Length > 0)
                        {
                            if (Sheet[i.Key].CN.Length > 0)
                            {
                                Sheet[i.Key].LangType = ELangType.CN;
                                Sheet[i.Key].KOR = "";
                                Sheet[i.Key].bNeedTranslate = true;
                            }
                            Sheet[i.Key].CN = i.Value.CN;
                        }
                        // A changed, non-empty JAP always switches the row to JAP and requests a
                        // new translation, even if JAP was empty before.
                        if (!Utils.EqualString(Sheet[i.Key].JAP, i.Value.JAP) && i.Value.JAP.Length > 0)
                        {
                            Sheet[i.Key].LangType = ELangType.JAP;
                            Sheet[i.Key].KOR = "";
                            Sheet[i.Key].JAP = i.Value.JAP;
                            Sheet[i.Key].bNeedTranslate = true;
                        }
                        // A row with Unknown LangType is retranslated from CN when the raw CN
                        // contains "#<" and the current KOR does not; for example raw CN "#<1>abc"
                        // with KOR "xyz".
                        if(Sheet[i.Key].LangType == ELangType.Unknown && Utils.Contains(i.Value.CN, "#<") != -1 && Utils.Contains(Sheet[i.Key].KOR, "#<") == -1)
                        {
                            Sheet[i.Key].LangType = ELangType.CN;
                            Sheet[i.Key].KOR = "";
                            Sheet[i.Key].bNeedTranslate = true;
                        }
                        if (Sheet[i.Key].LangType == ELangType.JAP && Utils.Contains(i.Value.JAP, "#<") != -1 && Utils.Contains(Sheet[i.Key].JAP, "#<") == -1)
                        {
                            Sheet[i.Key].LangType = ELangType.JAP;
                            Sheet[i.Key].KOR = "";
                            Sheet[i.Key].bNeedTranslate = true;
                        }

                        // Because this step runs after the CN and JAP checks, a changed service
                        // Korean that passed the check overrides any retranslation requested
                        // above. For example, a row whose JAP and KOR both changed ends as
                        // LangType KOR with bNeedTranslate false. A flagged service Korean is only
                        // recorded in KOR_Service.
                        if (!Utils.EqualString(Sheet[i.Key].KOR_Service, i.Value.KOR) && i.Value.KOR.Length > 0)
                        {
                            if (!Sheet[i.Key].bIsNotKor_ServiceKorean)
                            {
                                Sheet[i.Key].LangType = ELangType.KOR;
                                Sheet[i.Key].KOR = i.Value.KOR;
                                Sheet[i.Key].bNeedTranslate = false;
                            }
                            Sheet[i.Key].KOR_Service = i.Value.KOR;
                        }
                        if (Sheet[i.Key].LangType == ELangType.KOR && Utils.Contains(i.Value.KOR, "#<") != -1 && Utils.Contains(Sheet[i.Key].KOR_Service, "#<") == -1)
                        {
                            if (!Sheet[i.Key].bIsNotKor_ServiceKorean)
                            {
                                Sheet[i.Key].LangType = ELangType.KOR;
                                Sheet[i.Key].KOR = i.Value.KOR;
                                Sheet[i.Key].bNeedTranslate = false;
                            }
                            Sheet[i.Key].KOR_Service = i.Value.KOR;
                        }
                    }
                    else
                    {
                        // New rows copy all three raw texts. KOR is filled only when the service
                        // Korean passed the check.
                        I18nSheetRowData newRow = new I18nSheetRowData();
                        newRow.Key = i.Key;
                        newRow.CN = i.Value.CN;
                        newRow.JAP = i.Value.JAP;
                        newRow.KOR_Service = i.Value.KOR;
                        // A linear search of the check result; a match flags the new row's service
                        // Korean.
                        foreach (var j in KoreanCheckResult)
                        {
                            if (Utils.EqualString(i.Key, j))
                            {
                                newRow.bIsNotKor_ServiceKorean = true;
                                break;
                            }
                        }

                        // Service Korean that passed the check becomes KOR; otherwise the row is
                        // queued for translation.
                        if (newRow.KOR_Service.Length > 0 && !newRow.bIsNotKor_ServiceKorean)
                        {
                            newRow.LangType = ELangType.KOR;
                            newRow.KOR = newRow.KOR_Service;
                            newRow.bNeedTranslate = false;
                        }
                        else
                        {
                            // Rows sent for translation prefer JAP when it is present and fall
                            // back to CN.
                            if (newRow.JAP.Length > 0)
                            {
                                newRow.LangType = ELangType.JAP;
                            }
                            else
                            {
                                newRow.LangType = ELangType.CN;
                            }

                            newRow.bNeedTranslate = true;
                        }

                        Sheet.Add(i.Key, newRow);
                    }
                }
            }
        }

        /// <summary>
        /// Utils.GenerateFormatText yields a base text and an args array. Each piece is queued once
        /// with an empty value, so an identical string shared by many rows is translated only once.
        /// </summary>
        public void AddTextToTranslate(string SrcText, ref Dictionary<string, string> TextToTranslate)
        {
            string[] args = Array.Empty<string>();
            string OriginSrcText;

            Utils.GenerateFormatText(SrcText, out OriginSrcText, ref args);
            if (!TextToTranslate.ContainsKey(OriginSrcText))
            {
                TextToTranslate.Add(OriginSrcText, "");
            }
            for (uint i = 0; i < args.LongLength; ++i)
            {
                if (!TextToTranslate.ContainsKey(args[i]))
                {
                    TextToTranslate.Add(args[i], "");
                }
            }
        }

        /// <summary>
        /// Runs in three passes: it gathers source pieces per language, translates them in batches,
        /// then rebuilds each row's KOR from the translated pieces with Utils.CompositeByTranslate.
        /// </summary>
        public void Translate()
        {
            Dictionary<string, string> TextToTranslate = new Dictionary<string, string>();
            Dictionary<string, string> TextToTranslate_JP = new Dictionary<string, string>();

            int count = 0;
            int progress = 0;
            /* 번역될 텍스트 추출 */
            foreach (var i in Sheet)
            {
                if (i.Value.bNeedTranslate)
                {
                    switch (i.Value.LangType)
                    {
                        // default falls into the CN case, so rows with Unknown or KOR LangType
                        // that still need translation are taken from CN. ASCII-only source is
                        // copied straight into KOR and never sent.
                        default:
                        case ELangType.CN:
                            if (Utils.IsASCIIText(i.Value.CN))
                            {
                                i.Value.KOR = i.Value.CN;
                            }
                            else
                            {
                                AddTextToTranslate(i.Value.CN, ref TextToTranslate);
                            }
                            break;
                        case ELangType.JAP:
                            if (Utils.IsASCIIText(i.Value.JAP))
                            {
                                i.Value.KOR = i.Value.JAP;
                            }
                            else
                            {
                                AddTextToTranslate(i.Value.JAP, ref TextToTranslate_JP);
                            }
                            break;
                    }
                }
                // Integer percent, printed only when it changes; with 400 rows it moves one point
                // every 4 rows.
                if (progress != ((++count) * 100 / Sheet.Count))
                {
                    progress = (count) * 100 / Sheet.Count;
                    Console.Write("\r[ Collecting Text : " + progress.ToString() + "% ]");
                }
            }
            Console.Write('\n');

            progress = count = 0;

            int total_text_count;
            Dictionary<string, string> ToTranslate = new Dictionary<string, string>();
            int flush_ind = 0;
            Dictionary<string /* Src */, string /* Dest */> TranslatedText = new Dictionary<string, string>();
            Dictionary<string /* Src */, string /* Dest */> TranslatedText_JP = new Dictionary<string, string>();

            total_text_count = TextToTranslate.Count;
            // flush_ind is 1% of the CN count, at least 1, and sets how often progress prints
            // between batches; with 2,350 texts it is 23. The JAP pass reuses this CN-based value.
            flush_ind = (int)(((float)total_text_count) * 0.01f);
            if (flush_ind == 0)
                flush_ind = 1;
            // Each TranslateKorean call receives at most 25 texts.
            const int _MassTranslate = 25;

            // TranslateKorean.GLoc is static, so it is set before each pass, and the CN and JAP
            // batches cannot be mixed.
            TranslateKorean.GLoc = ESrcLoc.CN;
            foreach (var i in TextToTranslate)
            {
                if (i.Key.Length > 0 && i.Value.Length == 0)
                {
                    if (Utils.IsASCIIText(i.Key))
                    {
                        TranslatedText.Add(i.Key, i.Key);
                    }
                    else
                    {
                        ToTranslate.Add(i.Key, "");
                    }
                }
                /* Translate Mode */
                if ((++count == total_text_count) || (ToTranslate.Count == _MassTranslate))
                {
                    // A batch is sent when 25 texts are waiting or the last entry has been
                    // counted, so no partial batch is left behind. Results are read back from
                    // ToTranslate's values after TranslateToKor, and the map is cleared for the
                    // next batch.
                    Console.Write("\r[ Translating : " + count.ToString() + " / " + total_text_count.ToString() + " ]");
                    TranslateKorean Translator = new TranslateKorean(ToTranslate);

                    Translator.TranslateToKor();
                    foreach (var j in ToTranslate)
                    {
                        TranslatedText.Add(j.Key, j.Value);
                    }
                    ToTranslate.Clear();
                }
                else if (count % flush_ind == 0)
                {
                    Console.Write("\r[ Translating : " + count.ToString() + " / " + total_text_count.ToString() + " ]");
                }
            }

            count = 0;
            total_text_count = TextToTranslate_JP.Count;
            TranslateKorean.GLoc = ESrcLoc.JAP;
            // ToTranslate is the same map the CN pass used. The CN pass's last flush emptied it,
            // so the JAP batches start clean.
            foreach (var i in TextToTranslate_JP)
            {
                if (i.Key.Length > 0 && i.Value.Length == 0)
                {
                    if (Utils.IsASCIIText(i.Key))
                    {
                        TranslatedText_JP.Add(i.Key, i.Key);
                    }
                    else if (!ToTranslate.ContainsKey(i.Key))
                    {
                        ToTranslate.Add(i.Key, "");
                    }
                }
                /* Translate Mode */
                if ((++count == total_text_count) || (ToTranslate.Count == _MassTranslate))
                {
                    Console.Write("\r[ Translating : " + count.ToString() + " / " + total_text_count.ToString() + " ]");
                    TranslateKorean Translator = new TranslateKorean(ToTranslate);

                    Translator.TranslateToKor();
                    foreach (var j in ToTranslate)
                    {
                        TranslatedText_JP.Add(j.Key, j.Value);
                    }
                    ToTranslate.Clear();
                }
                else if (count % flush_ind == 0)
                {
                    Console.Write("\r[ Translating : " + count.ToString() + " / " + total_text_count.ToString() + " ]");
                }
            }


            Console.Write('\n');

            progress = count = 0;
            // The final pass rebuilds KOR for each row still marked bNeedTranslate, using the map
            // for that row's source language. bNeedTranslate itself is left set.
            foreach (var i in Sheet)
            {
                if (progress != ((++count) * 100 / Sheet.Count))
                {
                    progress = (count) * 100 / Sheet.Count;
                    Console.Write("\r[ Collecting Text : " + progress.ToString() + "% ]");
                }
                if (i.Value.bNeedTranslate)
                {
                    switch (i.Value.LangType)
                    {
                        default:
                        case ELangType.CN:
                            i.Value.KOR = Utils.CompositeByTranslate(i.Value.CN, TranslatedText);
                            break;
                        case ELangType.JAP:
                            i.Value.KOR = Utils.CompositeByTranslate(i.Value.JAP, TranslatedText_JP);
                            break;
                    }
                }
            }
        }

        public void ValidateText()
        {
            Sheet<I18nSheetRowData>.ValidateSheet(ref Sheet, ValidationTextData);
        }

        /// <summary>
        /// Writes the sheet as CSV. Fields are quoted, with embedded quotes doubled.
        /// </summary>
        public void Dump(string TranslateSheetFileName)
        {
            // File.Delete does nothing when the file is missing, and FileMode.Create then starts
            // an empty file.
            File.Delete(TranslateSheetFileName);
            FileStream TranslateSheetFile = new FileStream(TranslateSheetFileName, FileMode.Create);

            /*Write Header*/
            TranslateSheetFile.Write(Utils.StringToByte("Confirmed, Key, LangType, KOR, CN, JAP, KOR_Service, No KOR\n"));
            int count = 0;
            int progress = 0;
            /* Dump Sheet */
            {
                // Columns follow the header order. An empty field is written as nothing between
                // commas, and each flag column holds "O" or nothing. Example: a confirmed JAP row
                // with key k1 and KOR a"b begins O,"k1","JAP","a""b",.
                foreach (var j in Sheet)                // Rows loop
                {
                    if (j.Value.bConfirm)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("O"));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    /* Dump Key */
                    if (j.Value.Key.Length > 0)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                        TranslateSheetFile.Write(Utils.StringToByte(j.Value.Key));
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));


                    switch (j.Value.LangType)
                    {
                        case ELangType.JAP:
                            TranslateSheetFile.Write(Utils.StringToByte("\"JAP\""));
                            break;
                        case ELangType.KOR:
                            TranslateSheetFile.Write(Utils.StringToByte("\"KOR\""));
                            break;
                        // Unknown LangType is written as CN.
                        default:
                        case ELangType.CN:
                            TranslateSheetFile.Write(Utils.StringToByte("\"CN\""));
                            break;
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    if (j.Value.KOR.Length > 0)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                        TranslateSheetFile.Write(Utils.StringToByte(Utils.EscapeQuote(j.Value.KOR)));
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    if (j.Value.CN.Length > 0)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                        TranslateSheetFile.Write(Utils.StringToByte(Utils.EscapeQuote(j.Value.CN)));
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    if (j.Value.JAP.Length > 0)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                        TranslateSheetFile.Write(Utils.StringToByte(Utils.EscapeQuote(j.Value.JAP)));
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    if (j.Value.KOR_Service.Length > 0)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                        TranslateSheetFile.Write(Utils.StringToByte(Utils.EscapeQuote(j.Value.KOR_Service)));
                        TranslateSheetFile.Write(Utils.StringToByte("\""));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte(","));

                    if (j.Value.bIsNotKor_ServiceKorean)
                    {
                        TranslateSheetFile.Write(Utils.StringToByte("O"));
                    }
                    TranslateSheetFile.Write(Utils.StringToByte("\n"));

                    if (progress != ((++count) * 100 / Sheet.Count))
                    {
                        progress = (count) * 100 / Sheet.Count;
                        Console.Write("\r[ Dumping : " + progress.ToString() + "% ]");
                    }
                }
            }
            Console.Write('\n');
            TranslateSheetFile.Close();
        }

        public void ApplySheet(string DestDirectory, I18nFileData[] Files, I18nRawSheet RawSheetKOR, Dictionary<string, bool> ExceptKeys, string OverwriteTextFileName = "")
        {
            Dictionary<string, string> OverwriteMap = new Dictionary<string, string>();
            if (OverwriteTextFileName.Length > 0)
            {
                FileStream fileStream = new FileStream(OverwriteTextFileName, FileMode.Open);
                while (!Utils.IsEOF(fileStream))
                {
                    ValidationText pair = new ValidationText();
                    // Each overwrite line is "key<TAB>text". A repeated key keeps its last text.
                    pair.Src = Utils.GetLine(ref fileStream, (byte)'\t', (byte)'\r');
                    pair.Dst = Utils.GetLine(ref fileStream, (byte)'\n', (byte)'\r');
                    OverwriteMap[pair.Src] = pair.Dst;
                }
                fileStream.Close();
            }

            Dictionary<string, string> LastCollectionForApply = new Dictionary<string, string>();

            // The chosen text per key is the overwrite entry, else KOR, else KOR_Service, else
            // JAP, else CN. A key with all of these empty gets no entry, so Apply leaves its
            // original text untouched.
            foreach (var i in Sheet)
            {
                if (OverwriteMap.ContainsKey(i.Key))
                {
                    LastCollectionForApply.Add(i.Key, OverwriteMap[i.Key]);
                }
                else
                {
                    if (i.Value.KOR.Length > 0)
                    {
                        LastCollectionForApply.Add(i.Key, i.Value.KOR);
                    }
                    else if (i.Value.KOR_Service.Length > 0)
                    {
                        LastCollectionForApply.Add(i.Key, i.Value.KOR_Service);
                    }
                    else if (i.Value.JAP.Length > 0)
                    {
                        LastCollectionForApply.Add(i.Key, i.Value.JAP);
                    }
                    else if (i.Value.CN.Length > 0)
                    {
                        LastCollectionForApply.Add(i.Key, i.Value.CN);
                    }
                }
            }

            foreach (var i in Files)
            {
                Console.Write("Apply & Dump : ");
                Console.Write(i.FileName);
                // Apply uses the same markers as CollectKeyText, so each text lands on the key it
                // was read under. Keys in ExceptKeys keep their original bytes, and the file is
                // then saved encrypted to DestDirectory\FileName.
                i.Apply(LastCollectionForApply, Utils.StringToByte("\"]={id=\""), '\"', Utils.StringToByte("\",value=\""), '\"', ExceptKeys);
                string DestFilePath = DestDirectory + "\\" + i.FileName;
                i.SaveFile(DestFilePath, true);
                Console.WriteLine(" - Completed");
            }
        }
    }
}
