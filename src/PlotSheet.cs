/*
 * Reads, edits and rewrites decrypted plot data line by line. PlotRawSheet reads a loader file
 * that lists data files and decrypts each one through PlotFileData. It keeps the plot files, sorts
 * them by DataName and gathers every line that carries an id key into KeyLineData. PlotLineData
 * finds and replaces quoted fields inside one line's raw bytes: the key, labelName, labelContent
 * and numbered options. KORPlotRawSheet also reconciles a tab-separated check sheet and removes
 * lines marked as not Korean from KeyLineData.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ArteryGearTranslator
{
    /// <summary>
    /// Holds one line as raw bytes; the readers in this file build each line with a trailing
    /// newline.
    /// </summary>
    class PlotLineData
    {
        public byte[] Line = Array.Empty<byte>();
        /// <summary>
        /// Returns the bytes after the last occurrence of FindKeyStart, up to but not including the
        /// first FindKeyEnd that has no backslash before it. If no such end byte follows, the rest
        /// of the line is taken, and if the marker is absent the result is empty. For text
        /// ["x"]={id=42,... the key lookup returns 42.
        /// </summary>
        byte[] LineParser(byte[] FindKeyStart, byte FindKeyEnd) //끝나는 지점은 제외 시킴
        {
            int FirstLen = FindKeyStart.Length;
            byte[] ReturnBuff = Array.Empty<byte>();

            for (int i = 0; i < Line.Length; i++)
            {
                if (Utils.EqualBytes(Line, i, FindKeyStart, false))
                {
                    ReturnBuff = Array.Empty<byte>();
                    int j = i + FirstLen;
                    for (; j < Line.Length; j++)
                    {
                        if (Line[j] == FindKeyEnd && (j < 1 || Line[j - 1] != (byte)'\\'))
                        {
                            break;
                        }
                        else
                        {
                            Utils.AddByteToArray(ref ReturnBuff, Line[j]);
                        }
                    }
                    // Scanning resumes at the end byte, so text inside the value just read is not
                    // matched again as a new start.
                    i = j - 1;
                }
            }
            return (ReturnBuff);
        }
        public string GetKey()
        {
            return (Utils.ByteToString(LineParser(Utils.StringToByte("\"]={id="), (byte)',')));
        }
        public string GetName()
        {
            return (Utils.ByteToString(LineParser(Utils.StringToByte("labelName=\""), (byte)'\"')));
        }
        public string GetContent()
        {
            return (Utils.ByteToString(LineParser(Utils.StringToByte("labelContent=\""), (byte)'\"')));
        }
        public string[] GetOptions()
        {
            string[] Options = Array.Empty<string>();
            byte[] FindOptionPhrase = Utils.StringToByte("option0=\"");
            // Byte 6 is the digit in option0=", and it is raised before the first search, so the
            // lookups are option1, option2 and so on. The loop stops at the first option that is
            // missing or empty, so a gap in the numbering ends the list.
            for (int i = 0; i < 10; i++)
            {
                FindOptionPhrase[6]++;
                byte[] OptionByte = LineParser(FindOptionPhrase, (byte)'\"');
                if (OptionByte.Length == 0)
                {
                    break;
                }
                Utils.AddElement(ref Options, Utils.ByteToString(OptionByte));
            }
            return (Options);
        }
        /// <summary>
        /// Replaces the value after each occurrence of FindTextStart, up to the next unescaped
        /// FindTextEnd, with ReplaceText, and keeps every other byte as it was. An empty
        /// ReplaceText leaves Line untouched, so an empty translation keeps the original text.
        /// </summary>
        void ApplyText(byte[] FindTextStart, byte FindTextEnd, byte[] ReplaceText)
        {
            if (ReplaceText.Length == 0)
            {
                return;
            }
            MemoryStream ResultMem = new MemoryStream();
            int StartIdx = 0;
            int FindTextStartLen = FindTextStart.Length;
            for (int i = 0; i < Line.Length; i++)
            {
                if (Utils.EqualBytes(Line, i, FindTextStart, false))
                {
                    byte[] OldText = Array.Empty<byte>();
                    int j;
                    for (j = i + FindTextStartLen; j < Line.Length; j++)
                    {
                        if (Line[j] == FindTextEnd && (j < 1 || Line[j - 1] != (byte)'\\'))
                        {
                            break;
                        }
                        else
                        {
                            Utils.AddByteToArray(ref OldText, Line[j]);
                        }
                    }
                    // StartPartLength is the index just past the start marker; adding the old
                    // value's length gives the point where copying resumes, so the end byte itself
                    // is kept.
                    int StartPartLength = i + FindTextStartLen;
                    int EndStartIdx = StartPartLength + OldText.Length;
                    ResultMem.Write(Line, StartIdx, StartPartLength - StartIdx);
                    ResultMem.Write(ReplaceText, 0, ReplaceText.Length);
                    StartIdx = EndStartIdx;

                    // The scan continues right after the replaced value, so the new text is never
                    // scanned again.
                    i = EndStartIdx - 1;
                }
            }
            // Copies whatever follows the last replaced value; when nothing matched, this copies
            // the whole line.
            ResultMem.Write(Line, StartIdx, (Line.Length - StartIdx));
            Line = new byte[ResultMem.Length];
            ResultMem.Position = 0;
            ResultMem.Read(Line, 0, (int)ResultMem.Length);
        }
        public void SetKey(string InKey)
        {
            ApplyText(Utils.StringToByte("\"]={id="), (byte)',', Utils.StringToByte(InKey));
        }
        public void SetName(string InName)
        {
            ApplyText(Utils.StringToByte("labelName=\""), (byte)'\"', Utils.StringToByte(InName));
        }
        public void SetContent(string InContent)
        {
            ApplyText(Utils.StringToByte("labelContent=\""), (byte)'\"', Utils.StringToByte(InContent));
        }
        public void SetOption(string InOption, int Idx)
        {
            byte[] FindOptionPhrase = Utils.StringToByte("option0=\"");
            // Idx sets the digit, so Idx 1 targets option1=", the same numbering GetOptions reads.
            FindOptionPhrase[6] = (byte)(FindOptionPhrase[6] + Idx);
            ApplyText(FindOptionPhrase, (byte)'\"', Utils.StringToByte(InOption));
        }
        /// <summary>
        /// Adds a comma after a closing brace: a line ending in }\n becomes },\n, and a line that
        /// begins with a newline and ends in } gets a comma appended. Any other line is left as it
        /// is.
        /// </summary>
        public void MakeEndline()
        {
            if (Line[0] == '\n' && Line[Line.Length - 1] == '}')
            {
                Utils.AddByteToArray(ref Line, (byte)',');
            }
            else if (Line[Line.Length - 1] == '\n' && Line[Line.Length - 2] == '}')
            {
                Line[Line.Length - 1] = (byte)',';
                Utils.AddByteToArray(ref Line, (byte)'\n');
            }
        }
    }
    /// <summary>
    /// Represents one data file: its name from the loader list, its decrypted bytes and the
    /// DataName set during decryption.
    /// </summary>
    class PlotFileData
    {
        public string FileName;
        public bool bDecrypted;
        public byte[] BufferStream;
        public string DataName = "";
        public void LoadFile(string SrcDirectory)
        {
            // Decrypts at most once per object; later calls keep the existing buffer.
            if (this.bDecrypted == true)
            {
                return;
            }
            Utils.DecryptFile(SrcDirectory, this.FileName, ref this.BufferStream, ref this.DataName);
            this.bDecrypted = true;
        }
        public void SaveFile(string DestFilePath, bool bEncrypt)
        {
            Utils.DumpTo(DestFilePath, bEncrypt, BufferStream);
        }
        public void CollectKeyLine(ref Dictionary<string, PlotLineData> OutData)
        {
            // Splits the buffer at newlines and puts a newline back on each line, so SetLines can
            // join them again. Only lines with a non-empty key are kept, and Dictionary.Add throws
            // if two lines in this file or an earlier one share a key.
            MemoryStream LineMemStream = new MemoryStream(BufferStream);
            while (LineMemStream.Position < LineMemStream.Length)
            {
                PlotLineData Data = new PlotLineData();
                Data.Line = Utils.GetLine(ref LineMemStream, (byte)'\n', (byte)'\r');
                Utils.AddByteToArray(ref Data.Line, (byte)'\n');
                if (Data.GetKey().Length > 0)
                {
                    OutData.Add(Data.GetKey(), Data);
                }
            }
        }
        /// <summary>
        /// Lines are joined with no separator, so each line's own trailing newline separates them.
        /// </summary>
        public void SetLines(PlotLineData[] InData)
        {
            MemoryStream MergeMemstream = new MemoryStream();
            foreach (PlotLineData LineData in InData)
            {
                MergeMemstream.Write(LineData.Line);
            }
            BufferStream = MergeMemstream.ToArray();
        }
    }
    /// <summary>
    /// SrcDirectory starts as the source directory and ends as the loader path cut back to its last
    /// backslash.
    /// </summary>
    class PlotRawSheet
    {
        public string SrcDirectory = "";
        public PlotFileData[] Files = Array.Empty<PlotFileData>();
        public Dictionary<string, PlotLineData> KeyLineData = new Dictionary<string, PlotLineData>();
        public PlotRawSheet(string LoaderFileName, string Directory)
        {
            FileStream LoaderStream;

            this.SrcDirectory = Directory;
            Console.Write("Decrypting Data\n");
            // OpenOrCreate lets a missing loader file act as an empty list.
            LoaderStream = new FileStream(LoaderFileName, FileMode.OpenOrCreate);
            while (!Utils.IsEOF(LoaderStream))
            {
                PlotFileData Data = new PlotFileData();
                Data.FileName = Utils.GetLine(ref LoaderStream, (byte)'\n', (byte)'\r');
                Data.LoadFile(this.SrcDirectory);
                // A file is kept only when decryption set a DataName, Utils.Contains returns 0 for
                // Plot_ or Plotsecond_, and the loader line is not empty.
                if (Data.DataName.Length > 0)
                {
                    if (Utils.Contains(Data.DataName, "Plot_") == 0)
                    {
                        if (Data.FileName.Length > 0)
                        {
                            Utils.AddElement(ref Files, Data);
                        }
                    }
                    else if (Utils.Contains(Data.DataName, "Plotsecond_") == 0)
                    {
                        if (Data.FileName.Length > 0)
                        {
                            Utils.AddElement(ref Files, Data);
                        }
                    }
                }
            }
            LoaderStream.Close();

            Console.Write("\nCompleted\n");
            // The loader file is rewritten with only the kept file names, one per line, so later
            // runs read only those.
            LoaderStream = new FileStream(LoaderFileName, FileMode.Truncate);
            for (uint i = 0; i < Files.Length; i++)
            {
                byte[] FileNameBuffer = Utils.StringToByte(Files[i].FileName);
                LoaderStream.Write(FileNameBuffer, 0, FileNameBuffer.Length);
                LoaderStream.WriteByte((byte)'\n');
            }
            LoaderStream.Close();

            Console.WriteLine("Sorting Data");
            // Sorting by DataName fixes the order in which files add their keys to KeyLineData.
            Array.Sort(Files, delegate (PlotFileData A, PlotFileData B)
            {
                return A.DataName.CompareTo(B.DataName);
            });
            Console.WriteLine("Completed");

            Console.WriteLine("Collecting Texts");
            foreach (PlotFileData data in Files)
            {
                data.CollectKeyLine(ref KeyLineData);
            }
            Console.WriteLine("Completed");

            // Appends the loader file name, then drops characters from the end until a backslash
            // is reached. Source\KOR with list.txt becomes Source\KORlist.txt and then Source\,
            // and a path with no backslash ends up empty.
            SrcDirectory += LoaderFileName;
            for (int i = SrcDirectory.Length - 1; i > -1; i--)
            {
                if (SrcDirectory[i] != '\\')
                {
                    SrcDirectory = SrcDirectory.Remove(SrcDirectory.Length - 1);
                }
                else
                {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Adds a check sheet that records, for each key, the last seen content and whether the line is
    /// not Korean.
    /// </summary>
    class KORPlotRawSheet : PlotRawSheet
    {
        /// <summary>
        /// Maps each key to the content and flag read from the check sheet file.
        /// </summary>
        public Dictionary<string, KORChecked> SheetKeyLineData = new Dictionary<string, KORChecked>();
        public KORPlotRawSheet(string LoaderFileName, string SheetFileName, string Directory) : base(LoaderFileName, Directory)
        {
            Dictionary<string, string> MustTranslateText;
            string[] NotKoreanKeys;
            // Each check-sheet row is key, tab, content, tab, flag, newline; any text in the flag
            // column marks the row as not Korean. Add throws on a repeated key.
            FileStream SheetIOStream = new FileStream(SheetFileName, FileMode.Open);
            MemoryStream SheetMemStream = new MemoryStream();
            SheetMemStream.SetLength(SheetIOStream.Length);
            SheetIOStream.Read(SheetMemStream.GetBuffer(), 0, (int)SheetIOStream.Length);
            SheetIOStream.Close();
            while (SheetMemStream.Position < SheetMemStream.Length)
            {
                string Key = Utils.ByteToString(Utils.GetLine(ref SheetMemStream, (byte)'\t', (byte)'\0'));
                KORChecked RowData;

                RowData.PlotContent = Utils.ByteToString(Utils.GetLine(ref SheetMemStream, (byte)'\t', (byte)'\0'));

                if (Utils.ByteToString(Utils.GetLine(ref SheetMemStream, (byte)'\n', (byte)'\r')).Length > 0)
                {
                    RowData.bIsNotKorean = true;
                }
                else
                {
                    RowData.bIsNotKorean = false;
                }

                SheetKeyLineData.Add(Key, RowData);
            }

            MustTranslateText = new Dictionary<string, string>();
            NotKoreanKeys = Array.Empty<string>();
            // A key keeps its stored flag only while its content is unchanged. Changed or new
            // lines with non-ASCII content are queued for filtering, and lines with ASCII content
            // are never flagged here.
            foreach (KeyValuePair<string, PlotLineData> PlotContentKeyValue in KeyLineData)
            {
                if (SheetKeyLineData.ContainsKey(PlotContentKeyValue.Key) == true)
                {
                    if (PlotContentKeyValue.Value.GetContent() == SheetKeyLineData[PlotContentKeyValue.Key].PlotContent)
                    {
                        if (SheetKeyLineData[PlotContentKeyValue.Key].bIsNotKorean == true)
                        {
                            Utils.AddElement(ref NotKoreanKeys, PlotContentKeyValue.Key);
                        }
                    }
                    else
                    {
                        if (!Utils.IsASCIIText(PlotContentKeyValue.Value.GetContent()))
                        {
                            MustTranslateText.Add(PlotContentKeyValue.Key, PlotContentKeyValue.Value.GetContent());
                        }
                    }
                }
                else
                {
                    if (!Utils.IsASCIIText(PlotContentKeyValue.Value.GetContent()))
                    {
                        MustTranslateText.Add(PlotContentKeyValue.Key, PlotContentKeyValue.Value.GetContent());
                    }
                }
            }
            MassFilterKorean KoreanFilter = new MassFilterKorean();
            // The queue is passed by ref, so the filter changes the dictionary that the loop below
            // reads.
            KoreanFilter.FilterKoreanText(ref MustTranslateText);
            
            // Keys left in MustTranslateText after filtering are marked as not Korean too.
            foreach (KeyValuePair<string, string> KeyValue in MustTranslateText)
            {
                Utils.AddElement(ref NotKoreanKeys, KeyValue.Key);
            }
            MustTranslateText.Clear();
            Console.Write("\n");

            // The sheet is rewritten before the flagged keys are removed, so it lists every
            // collected key, with O in the flag column for those marked.
            FileStream SheetStream = new FileStream(SheetFileName, FileMode.Truncate);
            foreach (KeyValuePair<string, PlotLineData> PlotContentKeyValue in KeyLineData)
            {
                SheetStream.Write(Utils.StringToByte(PlotContentKeyValue.Key));
                SheetStream.WriteByte((byte)'\t');

                SheetStream.Write(Utils.StringToByte(PlotContentKeyValue.Value.GetContent()));
                SheetStream.WriteByte((byte)'\t');

                bool bIsCheck = false;
                foreach (string NotKoreanKey in NotKoreanKeys)
                {
                    if (NotKoreanKey == PlotContentKeyValue.Key)
                    {
                        bIsCheck = true;
                        break;
                    }
                }
                if (bIsCheck)
                {
                    SheetStream.WriteByte((byte)'O');
                }
                SheetStream.WriteByte((byte)'\n');
            }
            SheetStream.Close();

            // After this step only lines judged Korean remain in KeyLineData, which Program uses
            // as the KOR source.
            foreach (string NotKoreanKey in NotKoreanKeys)
            {
                if (KeyLineData.ContainsKey(NotKoreanKey))
                {
                    KeyLineData.Remove(NotKoreanKey);
                }
            }
        }
    }
}
