/*
 * Keeps a name-translation sheet keyed by source text, loaded from a saved sheet file and extended
 * with names found in a PlotRawSheet. Program calls it in this order: construct,
 * CheckNeedTranslate, Translate, ValidateText, Dump. Program later reads Sheet directly to swap
 * names into output lines. Translate fills only rows whose KOR is empty: it copies ASCII sources
 * through unchanged and sends the rest to TranslateKorean in batches of up to 25. Dump rewrites
 * the whole file as a three-column CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ArteryGearTranslator
{
    class PlotNameSheet
    {
        /// <summary>
        /// Maps each source text to its row; rows added by CheckNeedTranslate use their Src as the
        /// key.
        /// </summary>
        public Dictionary<string, PlotNameSheetRowData> Sheet;
        public ValidationText[] ValidationTextData;

        public PlotNameSheet(string TranslateSheetFileName, string ValidationTextFileName)
        {
            // Both loaders take out parameters, so they produce Sheet and ValidationTextData
            // themselves.
            Sheet<PlotNameSheetRowData>.LoadSheet(TranslateSheetFileName, out Sheet);
            Sheet<PlotNameSheetRowData>.LoadValidationText(ValidationTextFileName, out ValidationTextData);
        }
        public void CheckNeedTranslate(PlotRawSheet RawSheet)
        {
            foreach (KeyValuePair<string, PlotLineData> LinePair in RawSheet.KeyLineData)
            {
                // A line without a labelName gives an empty string, which the length check skips;
                // a name used by many lines gets only one row.
                string Text = LinePair.Value.GetName();
                if (Text.Length > 0 && !Sheet.ContainsKey(Text))
                {
                    PlotNameSheetRowData RowData = new PlotNameSheetRowData();
                    RowData.Src = Text;
                    Sheet.Add(Text, RowData);
                }
            }
        }
        public void Translate(ELangType LangType)
        {
            Dictionary<string, string> Sentences = new Dictionary<string, string>();
            int Count = 0;
            int MaxCount;
            Dictionary<string, string> OneLineTranslateDatas;
            Dictionary<string, string> TranslatedTexts;
            int MinUnit;
            int Percent = 0;
            // Pass one: a row that still lacks KOR is either filled at once, when its source is
            // ASCII, or queued in Sentences for translation.
            foreach (KeyValuePair<string, PlotNameSheetRowData> KeyData in Sheet)
            {
                if (KeyData.Value.KOR.Length == 0)
                {
                    if (Utils.IsASCIIText(KeyData.Value.Src))
                    {
                        KeyData.Value.KOR = KeyData.Key;
                    }
                    else
                    {
                        if (!Sentences.ContainsKey(KeyData.Key))
                        {
                            Sentences.Add(KeyData.Key, "");
                        }
                    }
                }
                // Progress is redrawn only when the integer percent changes; with 200 rows that
                // happens every second row. An empty Sheet never enters the loop, so the division
                // by Sheet.Count is never reached with zero.
                if (Percent != (++Count) * 100 / Sheet.Count)
                {
                    Percent = Count * 100 / Sheet.Count;
                    Console.Write("\r[ Collecting Text : " + Percent.ToString() + "% ]");
                }
            }
            Console.Write("\n");

            Count = 0;
            MaxCount = Sentences.Count;
            OneLineTranslateDatas = new Dictionary<string, string>();
            TranslatedTexts = new Dictionary<string, string>();
            // MinUnit is one percent of the queue, at least 1; with 350 sentences it is 3, so the
            // counter prints every third item between batches.
            MinUnit = (int)(MaxCount * 0.01f);
            if (MinUnit == 0)
            {
                MinUnit = 1;
            }
            // GLoc is set on the class, not on an instance, so it has to be set before any
            // TranslateKorean in this call is built.
            TranslateKorean.GLoc = (LangType == ELangType.CN) ? ESrcLoc.CN : ESrcLoc.JAP;
            foreach (KeyValuePair<string, string> KeyData in Sentences)
            {
                if (KeyData.Value.Length == 0)
                {
                    if (Utils.IsASCIIText(KeyData.Key))
                    {
                        TranslatedTexts.Add(KeyData.Key, KeyData.Key);
                    }
                    else
                    {
                        OneLineTranslateDatas.Add(KeyData.Key, "");
                    }
                }
                // A batch is sent when it holds 25 entries or when the last sentence is reached,
                // so a partial batch at the end is still sent; 60 sentences go out as batches of
                // 25, 25 and 10.
                if ((++Count) == MaxCount || OneLineTranslateDatas.Count == 25)
                {
                    Console.Write("\r[ Translating : " + Count.ToString() + " / " + MaxCount.ToString() + " ]");
                    // TranslateToKor works on the dictionary it was given, and the loop below
                    // reads the translated values back from that same dictionary.
                    TranslateKorean translator = new TranslateKorean(OneLineTranslateDatas);
                    translator.TranslateToKor();
                    foreach (KeyValuePair<string, string> TranslatedData in OneLineTranslateDatas)
                    {
                        // Add throws on a duplicate key; keys come from the Sentences dictionary,
                        // so each one reaches here only once.
                        TranslatedTexts.Add(TranslatedData.Key, TranslatedData.Value);
                    }
                    // Clearing keeps the next batch from sending keys that were already added to
                    // TranslatedTexts.
                    OneLineTranslateDatas.Clear();
                }
                else
                {
                    if ((Count % MinUnit) == 0)
                    {
                        Console.Write("\r[ Translating : " + Count.ToString() + " / " + MaxCount.ToString() + " ]");
                    }
                }
            }
            Console.Write("\n");

            // Pass three writes results only into rows that are still empty, so rows filled in
            // pass one or loaded with KOR keep their text.
            foreach (KeyValuePair<string, PlotNameSheetRowData> KeyData in Sheet)
            {
                if ((KeyData.Value.KOR.Length == 0) &&
                    (TranslatedTexts.ContainsKey(KeyData.Key)))
                {
                    KeyData.Value.KOR = TranslatedTexts[KeyData.Key];
                }
            }
        }
        public void ValidateText()
        {
            // Sheet is passed by ref, so ValidateSheet may replace the dictionary itself.
            Sheet<PlotNameSheetRowData>.ValidateSheet(ref Sheet, ValidationTextData);
        }
        public void Dump(string TranslateSheetFileName)
        {
            // The file is recreated from scratch, so it holds exactly the rows now in Sheet.
            File.Delete(TranslateSheetFileName);
            FileStream NameTranslateWriter = new FileStream(TranslateSheetFileName, FileMode.Create);
            NameTranslateWriter.Write(Utils.StringToByte("Confirmed, Source, KOR\n"));
            int Percent = 0;
            int Count = 0;
            foreach (KeyValuePair<string, PlotNameSheetRowData> KeyData in Sheet)
            {
                // Each row is written as Confirmed,Source,KOR, and empty fields get no quotes; a
                // confirmed row with Src A and an empty KOR comes out as O,"A", followed by a
                // newline.
                if (KeyData.Value.bConfirm == true)
                {
                    NameTranslateWriter.WriteByte((byte)'O');
                }
                NameTranslateWriter.WriteByte((byte)',');
                if (KeyData.Value.Src.Length > 0)
                {
                    NameTranslateWriter.WriteByte((byte)'\"');
                    NameTranslateWriter.Write(Utils.StringToByte(Utils.EscapeQuote(KeyData.Value.Src)));
                    NameTranslateWriter.WriteByte((byte)'\"');
                }
                NameTranslateWriter.WriteByte((byte)',');
                if (KeyData.Value.KOR.Length > 0)
                {
                    NameTranslateWriter.WriteByte((byte)'\"');
                    NameTranslateWriter.Write(Utils.StringToByte(Utils.EscapeQuote(KeyData.Value.KOR)));
                    NameTranslateWriter.WriteByte((byte)'\"');
                }
                NameTranslateWriter.WriteByte((byte)'\n');
                // Same integer-percent throttling as in Translate.
                if ((((++Count) * 100 / Sheet.Count) != Percent))
                {
                    Percent = Count * 100 / Sheet.Count;
                    Console.Write("\r[ Dumping : " + Percent.ToString() + "% ]");
                }
            }
            Console.Write("\n");
            NameTranslateWriter.Close();
        }
    }
}
