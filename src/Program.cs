/*
 * Command-line entry point that runs either the I18n or the Plot translation pipeline, chosen by
 * args[0]. Both pipelines follow the same order: read each language's source data, build
 * translation sheets, translate, validate and save the sheets, then write the game files under
 * Result. In Plot mode, a language choice for each line key decides which language's line goes
 * into each output file. The text in that line comes from the content, name and option sheets.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ArteryGearTranslator
{
    class Program
    {
        /// <summary>
        /// Checks for at least 9 arguments before dispatching, or 14 in Plot mode, which reads up
        /// to args[13].
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 9 || (args.Length < 14 && Utils.EqualString(args[0], "Plot")))
            {
                Console.WriteLine("Error : Require More Arguments");
                return;
            }
            // Any other first argument matches neither branch, and the program ends without
            // output.
            if (Utils.EqualString(args[0], "I18n"))
            {
                I18nTranslate(args);
            }
            else if (Utils.EqualString(args[0], "Plot"))
            {
                PlotTranslate(args);
            }
        }
        static void I18nTranslate(string[] args)
        {
            string Path_CNLocalizationFile = args[1];
            string Path_JAPLocalizationFile = args[2];
            string Path_TWLocalizationFile = args[3];
            string Path_KORLocalizationFile = args[4];
            string Path_TranslateSheetFileName = args[5];
            string Path_ValidationTextFileName = args[6];
            string Path_ExceptKeysFile = args[7];
            string Path_OverwriteTextFile = args[8];
            Dictionary<string, bool> ExceptKeys = new Dictionary<string, bool>();

            // OpenOrCreate treats a missing list as empty. A repeated line is kept once.
            FileStream ExceptKeysReader = new FileStream(Path_ExceptKeysFile, FileMode.OpenOrCreate);
            while (!Utils.IsEOF(ExceptKeysReader))
            {
                // The dictionary serves as a set of line strings; the value stored is always true.
                ExceptKeys[Utils.GetLine(ref ExceptKeysReader, (byte)'\n', (byte)'\r')] = true;
            }
            ExceptKeysReader.Close();

            Console.WriteLine("[ Extract KOR Text ]");
            I18nRawSheet KOR_RawSheet = new I18nRawSheet(Path_KORLocalizationFile, "Source\\KOR", false);
            Console.WriteLine("[ Extract CN Text ]");
            I18nRawSheet CN_RawSheet = new I18nRawSheet(Path_CNLocalizationFile, "Source\\CN", false);
            Console.WriteLine("[ Extract JAP Text ]");
            I18nRawSheet JAP_RawSheet = new I18nRawSheet(Path_JAPLocalizationFile, "Source\\JAP", false);
            Console.WriteLine("[ Extract TW Text ]");
            I18nRawSheet TW_RawSheet = new I18nRawSheet(Path_TWLocalizationFile, "Source\\TW", true);
            // The sum sheet is built from CN, JAP and KOR only; TW is left out of it but still
            // receives output through ApplySheet.
            I18nRawSumSheet SumSheet = new I18nRawSumSheet(CN_RawSheet, JAP_RawSheet, KOR_RawSheet);
            I18nSheet TranslateSheet = new I18nSheet(Path_TranslateSheetFileName, Path_ValidationTextFileName);
            // New rows are added before Translate, translations are validated before Dump, and
            // Dump writes the sheet before any output file is produced.
            TranslateSheet.CheckNeedTranslate(ref SumSheet.SumSheet);
            TranslateSheet.Translate();
            TranslateSheet.ValidateText();
            TranslateSheet.Dump(Path_TranslateSheetFileName);
            // Only the CN output receives the overwrite file; JAP and TW get an empty one.
            TranslateSheet.ApplySheet("Result\\CN", CN_RawSheet.Files, KOR_RawSheet, ExceptKeys, Path_OverwriteTextFile);
            TranslateSheet.ApplySheet("Result\\JAP", JAP_RawSheet.Files, KOR_RawSheet, ExceptKeys, "");
            TranslateSheet.ApplySheet("Result\\TW", TW_RawSheet.Files, KOR_RawSheet, ExceptKeys, "");
            // The KOR source is written out as the EN result.
            KOR_RawSheet.SaveFile("Result\\EN");
        }
        static void PlotTranslate(string[] args)
        {
            // Plot arguments are not in pipeline order. args[1], [2], [11] and [12] are the CN,
            // JAP, TW and KOR loader files, and [13] is the KOR check sheet. [3] is the validation
            // text, [4] to [6] are the CN content, name and option sheets, [7] to [9] are their
            // JAP counterparts, and [10] is the forced-CN text file.
            string Path_KORPlotLoaderFile = args[12];
            string Path_KORCheckSheetFile = args[13];
            string Path_CNPlotLoaderFile = args[1];
            string Path_JAPPlotLoaderFile = args[2];
            string Path_TWPlotLoaderFile = args[11];
            string Path_ValidationTextFile = args[3];
            string Path_PlotContentSheets = args[4];
            string Path_PlotNameSheets = args[5];
            string Path_PlotOptionSheets = args[6];
            string Path_JAPPlotContentSheets = args[7];
            string Path_JAPPlotNameSheets = args[8];
            string Path_JAPPlotOptionSheets = args[9];
            string Path_ForceCNTextFile = args[10];

            // The KOR raw sheet is built first; its constructor rewrites the check sheet and
            // removes lines judged not Korean before PlotLangSheet receives it.
            KORPlotRawSheet KORDatas = new KORPlotRawSheet(Path_KORPlotLoaderFile, Path_KORCheckSheetFile, "Source\\KOR");
            PlotRawSheet CNDatas = new PlotRawSheet(Path_CNPlotLoaderFile, "Source\\CN");
            PlotRawSheet JAPDatas = new PlotRawSheet(Path_JAPPlotLoaderFile, "Source\\JAP");
            PlotRawSheet TWDatas = new PlotRawSheet(Path_TWPlotLoaderFile, "Source\\TW");
            PlotLangSheet LangSelectSheet;
            // PlotLangSheet receives KORDatas by ref and produces the per-key language choice that
            // Apply reads through LangSheet.
            LangSelectSheet = new PlotLangSheet(CNDatas, JAPDatas, ref KORDatas, Path_ForceCNTextFile, "PlotSelectSheet.tsv");
            LangSelectSheet.Dump();

            PlotContentSheet CNContentsSheet;
            PlotNameSheet CNNameSheet;
            PlotOptionSheet CNOptionSheet;

            // Each of the six sheets loads its file, adds entries missing from its raw sheet,
            // translates for the given language, validates and writes the file back before Apply
            // uses it.
            CNContentsSheet = new PlotContentSheet(Path_PlotContentSheets, Path_ValidationTextFile);
            CNContentsSheet.CheckNeedTranslate(CNDatas);
            CNContentsSheet.Translate(ELangType.CN);
            CNContentsSheet.ValidateText();
            CNContentsSheet.Dump(Path_PlotContentSheets);

            CNNameSheet = new PlotNameSheet(Path_PlotNameSheets, Path_ValidationTextFile);
            CNNameSheet.CheckNeedTranslate(CNDatas);
            CNNameSheet.Translate(ELangType.CN);
            CNNameSheet.ValidateText();
            CNNameSheet.Dump(Path_PlotNameSheets); 

            CNOptionSheet = new PlotOptionSheet(Path_PlotOptionSheets, Path_ValidationTextFile);
            CNOptionSheet.CheckNeedTranslate(CNDatas);
            CNOptionSheet.Translate(ELangType.CN);
            CNOptionSheet.ValidateText();
            CNOptionSheet.Dump(Path_PlotOptionSheets);

            PlotContentSheet JAPContentsSheet;
            PlotNameSheet JAPNameSheet;
            PlotOptionSheet JAPOptionSheet;

            JAPContentsSheet = new PlotContentSheet(Path_JAPPlotContentSheets, Path_ValidationTextFile);
            JAPContentsSheet.CheckNeedTranslate(JAPDatas);
            JAPContentsSheet.Translate(ELangType.JAP);
            JAPContentsSheet.ValidateText();
            JAPContentsSheet.Dump(Path_JAPPlotContentSheets);

            JAPNameSheet = new PlotNameSheet(Path_JAPPlotNameSheets, Path_ValidationTextFile);
            JAPNameSheet.CheckNeedTranslate(JAPDatas);
            JAPNameSheet.Translate(ELangType.JAP);
            JAPNameSheet.ValidateText();
            JAPNameSheet.Dump(Path_JAPPlotNameSheets); 

            JAPOptionSheet = new PlotOptionSheet(Path_JAPPlotOptionSheets, Path_ValidationTextFile);
            JAPOptionSheet.CheckNeedTranslate(JAPDatas);
            JAPOptionSheet.Translate(ELangType.JAP);
            JAPOptionSheet.ValidateText();
            JAPOptionSheet.Dump(Path_JAPPlotOptionSheets); 

            // The first argument selects which file set is rewritten; all four calls share the
            // same sheets and lookup data, and the KOR files are written to Result\EN.
            Apply(CNDatas, LangSelectSheet, KORDatas, CNDatas, CNContentsSheet, CNNameSheet, CNOptionSheet, JAPDatas, JAPContentsSheet, JAPNameSheet, JAPOptionSheet, "Result\\CN");
            Apply(JAPDatas, LangSelectSheet, KORDatas, CNDatas, CNContentsSheet, CNNameSheet, CNOptionSheet, JAPDatas, JAPContentsSheet, JAPNameSheet, JAPOptionSheet, "Result\\JAP");
            Apply(TWDatas, LangSelectSheet, KORDatas, CNDatas, CNContentsSheet, CNNameSheet, CNOptionSheet, JAPDatas, JAPContentsSheet, JAPNameSheet, JAPOptionSheet, "Result\\TW");
            Apply(KORDatas, LangSelectSheet, KORDatas, CNDatas, CNContentsSheet, CNNameSheet, CNOptionSheet, JAPDatas, JAPContentsSheet, JAPNameSheet, JAPOptionSheet, "Result\\EN");

        }
        /// <summary>
        /// For each file in RawSheet, splits the buffer into lines and replaces each line whose key
        /// has a language choice with that language's line and translated text. It then joins the
        /// lines and saves the file encrypted under DestDirectory.
        /// </summary>
        public static void Apply(
            PlotRawSheet RawSheet,
            PlotLangSheet LangSelectSheet,
            KORPlotRawSheet KORPlotRawSheet,
            PlotRawSheet CNPlotRawSheet,
            PlotContentSheet CNContentSheet,
            PlotNameSheet CNNameSheet,
            PlotOptionSheet CNOptionSheet,
            PlotRawSheet JAPPlotRawSheet,
            PlotContentSheet JAPContentSheet,
            PlotNameSheet JAPNameSheet,
            PlotOptionSheet JAPOptionSheet,
            string DestDirectory)
        {
            foreach (PlotFileData FileData in RawSheet.Files)
            {
                PlotLineData[] Lines = Array.Empty<PlotLineData>();
                MemoryStream ParseFileData = new MemoryStream(FileData.BufferStream);
                // The newline is put back on each line so SetLines can join them.
                while (ParseFileData.Position < ParseFileData.Length)
                {
                    PlotLineData Data = new PlotLineData();
                    Data.Line = Utils.GetLine(ref ParseFileData, (byte)'\n', (byte)'\r');
                    Utils.AddByteToArray(ref Data.Line, (byte)'\n');
                    Utils.AddElement(ref Lines, Data);
                }

                for (int i = 0; i < Lines.Length; i++)
                {
                    string Key = Lines[i].GetKey();
                    // Lines without a language choice, including lines with no key, stay as they
                    // are and skip MakeEndline.
                    if (!LangSelectSheet.LangSheet.ContainsKey(Key))
                    {
                        continue;
                    }
                    if (LangSelectSheet.LangSheet[Key] == ELangType.KOR)
                    {
                        // The chosen line object comes from the raw sheet's dictionary without
                        // copying, so the Set calls below change that same object.
                        Lines[i] = KORPlotRawSheet.KeyLineData[Key];
                        Lines[i].SetContent(KORPlotRawSheet.KeyLineData[Key].GetContent());
                        Lines[i].SetName(KORPlotRawSheet.KeyLineData[Key].GetName());
                        string[] Options = KORPlotRawSheet.KeyLineData[Key].GetOptions();
                        for (int j = 0; j < Options.Length; j++)
                        {
                            // Options are numbered from 1 because GetOptions starts at option1;
                            // index j holds option j+1.
                            Lines[i].SetOption(Options[j], j + 1);
                        }
                    }
                    else if (LangSelectSheet.LangSheet[Key] == ELangType.CN && CNPlotRawSheet.KeyLineData.ContainsKey(Key))
                    {
                        // This branch runs only when the CN data has the key; otherwise the
                        // original line stays and still passes through MakeEndline.
                        Lines[i] = CNPlotRawSheet.KeyLineData[Key];
                        if (CNContentSheet.Sheet.ContainsKey(Key))
                        {
                            // Content rows are keyed by line key, while name and option rows are
                            // keyed by their source text.
                            Lines[i].SetContent(CNContentSheet.Sheet[Key].KOR);
                        }
                        // The name is looked up by the CN line's own labelName; an empty KOR
                        // leaves the name unchanged because SetName ignores empty text.
                        if (CNNameSheet.Sheet.ContainsKey(CNPlotRawSheet.KeyLineData[Key].GetName()))
                        {
                            Lines[i].SetName(CNNameSheet.Sheet[CNPlotRawSheet.KeyLineData[Key].GetName()].KOR);
                        }
                        string[] Options = CNPlotRawSheet.KeyLineData[Key].GetOptions();
                        for (int j = 0; j < Options.Length; j++)
                        {
                            if (CNOptionSheet.Sheet.ContainsKey(Options[j]))
                            {
                                Lines[i].SetOption(CNOptionSheet.Sheet[Options[j]].KOR, j + 1);
                            }
                        }
                    }
                    else if (LangSelectSheet.LangSheet[Key] == ELangType.JAP && JAPPlotRawSheet.KeyLineData.ContainsKey(Key))
                    {
                        // Follows the same steps as the CN branch, using the JAP data and sheets.
                        Lines[i] = JAPPlotRawSheet.KeyLineData[Key];
                        if (JAPContentSheet.Sheet.ContainsKey(Key))
                        {
                            Lines[i].SetContent(JAPContentSheet.Sheet[Key].KOR);
                        }
                        if (JAPNameSheet.Sheet.ContainsKey(JAPPlotRawSheet.KeyLineData[Key].GetName()))
                        {
                            Lines[i].SetName(JAPNameSheet.Sheet[JAPPlotRawSheet.KeyLineData[Key].GetName()].KOR);
                        }
                        string[] Options = JAPPlotRawSheet.KeyLineData[Key].GetOptions();
                        for (int j = 0; j < Options.Length; j++)
                        {
                            if (JAPOptionSheet.Sheet.ContainsKey(Options[j]))
                            {
                                Lines[i].SetOption(JAPOptionSheet.Sheet[Options[j]].KOR, j + 1);
                            }
                        }
                    }
                    Lines[i].MakeEndline();
                }

                FileData.SetLines(Lines);
                string FilePath = DestDirectory + "\\" + FileData.FileName;
                // The output path is DestDirectory, a backslash and the file's loader name; true
                // asks SaveFile to encrypt.
                FileData.SaveFile(FilePath, true);
            }
        }
    }
}
