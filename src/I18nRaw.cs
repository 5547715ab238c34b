/*
 * Holds decrypted text files and reads or rewrites the quoted id/value entries inside them at the
 * byte level. I18nRawSheet reads a list of file names, decrypts each through I18nFileData.LoadFile
 * and keeps only the files whose DataName passes its filter. It then rewrites the list with those
 * names, sorts the files by DataName and, unless told not to, gathers every key and text into
 * KeyTextData. Later, Apply swaps new text into each file's buffer and SaveFile writes it back
 * encrypted. CollectKeyText and Apply share the same scanning rules, so a change to one scan needs
 * the same change in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace ArteryGearTranslator
{
    class I18nFileData
    {
        public string FileName;
        public bool bDecrypted;
        /// <summary>
        /// Decrypted bytes of the file. It starts empty, LoadFile fills it, and Apply replaces it
        /// wholesale.
        /// </summary>
        byte[] BufferStream;

        public string DataName = "";

        public I18nFileData()
        {
            BufferStream = Array.Empty<byte>();
        }

        public void LoadFile(string SrcDirectory)
        {
            // The bDecrypted flag makes repeat calls do nothing, so a second LoadFile cannot
            // overwrite a buffer that Apply has already changed.
            if (bDecrypted)
                return;

            Utils.DecryptFile(SrcDirectory, FileName, ref BufferStream, ref DataName);
            bDecrypted = true;
        }

        public void SaveFile(string DestFilePath, bool bEncrypt)
        {
            Utils.DumpTo(DestFilePath, bEncrypt, BufferStream);
        }

        /// <summary>
        /// Walks the buffer once. Each key marker sets the current key, and each text marker after
        /// it stores that text under the current key. A later duplicate key replaces the earlier
        /// text, including across all files that share OutData. Example: in
        /// ["x"]={id="k1",value="hi \"a\""} the key is k1 and the stored text is hi \"a\", with its
        /// backslashes kept.
        /// </summary>
        public void CollectKeyText(ref Dictionary<string, string> OutData, byte[] FindKeyStart, char FindKeyEnd, byte[] FindTextStart, char FindTextEnd)
        {
            int KeyStartLength = FindKeyStart.Length;
            int TextStartLength = FindTextStart.Length;

            byte[] Key = Array.Empty<byte>();
            for (int i = 0; i < BufferStream.Length; ++i)
            {
                if (Utils.EqualBytes(BufferStream, i, FindKeyStart))
                {
                    Key = Array.Empty<byte>();
                    int j = i + KeyStartLength;
                    for (; j < BufferStream.Length; ++j)
                    {
                        if (BufferStream[j] == FindKeyEnd)
                            break;
                        Utils.AddByteToArray(ref Key, BufferStream[j]);
                    }
                    // Setting i to j - 1 makes the loop's ++i land on the key's closing quote.
                    // With the markers I18nRawSheet passes, that quote is the first byte of the
                    // text marker, so the text that follows is matched.
                    i = j - 1;
                    continue;
                }

                if (Utils.EqualBytes(BufferStream, i, FindTextStart))
                {
                    byte[] Text = Array.Empty<byte>();
                    int j = i + TextStartLength;
                    for (; j < BufferStream.Length; ++j)
                    {
                        // A terminator preceded by a backslash is taken as an escaped quote and
                        // kept as part of the text.
                        if (BufferStream[j] == FindTextEnd &&
                            (j < 1 || BufferStream[j - 1] != '\\'))
                            break;
                        Utils.AddByteToArray(ref Text, BufferStream[j]);
                    }

                    string StringKey = Utils.ByteToString(Key);
                    string StringText = Utils.ByteToString(Text);

                    if (!OutData.ContainsKey(StringKey))
                    {
                        OutData.Add(StringKey, StringText);
                    }
                    else
                    {
                        OutData[StringKey] = StringText;
                    }

                    i = j - 1;
                    continue;
                }
            }
        }

        /// <summary>
        /// Copies the buffer into a new stream, replacing each text whose current key has a
        /// non-empty entry in KeyTextData and is not in ExceptKeys; ReadLastLength marks how much
        /// of the original has been copied. Example: a text starting at byte 20 with 5 original
        /// bytes and a 9-byte replacement writes bytes up to 20, then the 9 new bytes, and sets
        /// ReadLastLength to 25. The closing quote is then copied with the next span.
        /// </summary>
        public void Apply(Dictionary<string, string> KeyTextData, byte[] FindKeyStart, char FindKeyEnd, byte[] FindTextStart, char FindTextEnd, Dictionary<string, bool> ExceptKeys)
        {
            MemoryStream output = new MemoryStream();
            int BufferStreamLength = BufferStream.Length;
            int ReadLastLength = 0;
            int KeyStartLength = FindKeyStart.Length;
            int TextStartLength = FindTextStart.Length;

            byte[] Key = Array.Empty<byte>();
            for (int i = 0; i < BufferStreamLength; ++i)
            {
                if (Utils.EqualBytes(BufferStream, i, FindKeyStart))
                {
                    Key = Array.Empty<byte>();
                    int j = i + KeyStartLength;
                    for (; j < BufferStreamLength; ++j)
                    {
                        if (BufferStream[j] == FindKeyEnd)
                            break;
                        Utils.AddByteToArray(ref Key, BufferStream[j]);
                    }
                    i = j - 1;
                    continue;
                }

                if (Utils.EqualBytes(BufferStream, i, FindTextStart))
                {
                    byte[] OriginText = Array.Empty<byte>();
                    int j = i + TextStartLength;
                    for (; j < BufferStreamLength; ++j)
                    {
                        // OriginText's length decides how many original bytes are replaced.
                        if (BufferStream[j] == FindTextEnd &&
                            (j < 1 || BufferStream[j - 1] != '\\'))
                            break;
                        Utils.AddByteToArray(ref OriginText, BufferStream[j]);
                    }

                    // Excepted, missing or empty entries only advance i. Their original bytes stay
                    // in place because they are copied later as part of the next span or the tail.
                    if (ExceptKeys.ContainsKey(Utils.ByteToString(Key)))
                    {
                        i = j - 1;
                        continue;
                    }

                    string KoreanTextString;
                    if(KeyTextData.TryGetValue(Utils.ByteToString(Key), out KoreanTextString))
                    {
                        if (KoreanTextString.Length > 0)
                        {
                            int TextStartIndex = i + TextStartLength;
                            int TextEndIndex = TextStartIndex + OriginText.Length;
                            byte[] KoreanTextBytes = Utils.StringToByte(KoreanTextString);
                            output.Write(BufferStream, ReadLastLength, TextStartIndex - ReadLastLength);
                            output.Write(KoreanTextBytes, 0, KoreanTextBytes.Length);

                            ReadLastLength = TextEndIndex;
                            i = TextEndIndex - 1;
                        }
                        else
                        {
                            i = j - 1;
                        }
                    }
                    else
                    {
                        i = j - 1;
                        continue;
                    }
                }
            }

            // Copies whatever follows the last replaced text, then makes the rewritten stream the
            // new buffer.
            output.Write(BufferStream, ReadLastLength, BufferStreamLength - ReadLastLength);
            BufferStream = new byte[output.Length];
            output.Position = 0;
            output.Read(BufferStream, 0, (int)output.Length);
        }
    }

    class I18nRawSheet
    {
        public string SrcDirectory;
        public I18nFileData[] Files;
        public Dictionary<string /* Key */, string> KeyTextData;

        public I18nRawSheet(string LoaderFileName, string Directory, bool bNotCollectText = false)
        {
            SrcDirectory = Directory;
            Files = Array.Empty<I18nFileData>();
            KeyTextData = new Dictionary<string, string>();
            /* Decypt Data */
            {
                Console.Write("Decrypting Data\n");
                // LoadFile uses SrcDirectory as given; it is recomputed only at the end of the
                // constructor.
                FileStream InputFile = new FileStream(LoaderFileName, FileMode.Open);
                while (!Utils.IsEOF(InputFile))
                {
                    I18nFileData FileData = new I18nFileData();
                    FileData.FileName = Utils.GetLine(ref InputFile, (byte)'\n', (byte)'\r');

                    FileData.LoadFile(SrcDirectory);
                    // A file is kept only when it has a name and Utils.Contains reports "I18n_" at
                    // index 0 of a DataName shorter than 8 characters. For example, "I18n_ab" (7
                    // characters) is kept and "I18n_abc" (8) is dropped.
                    if (FileData.DataName.Length > 0 && Utils.Contains(FileData.DataName, "I18n_") == 0 &&
                        FileData.DataName.Length < 8 && FileData.FileName.Length > 0)
                    {
                        I18nFileData[] NewFiles = new I18nFileData[Files.Length + 1];
                        Files.CopyTo(NewFiles, 0);
                        NewFiles[NewFiles.Length - 1] = FileData;
                        Files = NewFiles;
                    }
                }
                InputFile.Close();
                Console.WriteLine("\nCompleted");
            }

            /* Dump FileList */
            {
                // The loader file is truncated and rewritten with only the kept names, one per
                // line, so a later run reads just those files.
                FileStream FileListFile = new FileStream(LoaderFileName, FileMode.Truncate);
                for (uint i = 0; i < (uint)Files.LongLength; ++i)
                {
                    byte[] str = Utils.StringToByte(Files[i].FileName);
                    FileListFile.Write(str, 0, str.Length);
                    FileListFile.WriteByte((byte)'\n');
                }
                FileListFile.Close();
            }

            /* Sorting */
            Console.WriteLine("Sorting Data");
            // Sorting before collection matters: when two files hold the same key, the text from
            // the file whose DataName sorts later wins in KeyTextData.
            Array.Sort(Files, (I18nFileData A, I18nFileData B) => { return A.DataName.CompareTo(B.DataName); });
            Console.WriteLine("Completed");


            /* Collecting Key-Text */
            if (!bNotCollectText)
            {
                Console.WriteLine("Collecting Texts");
                foreach (var i in Files)
                {
                    i.CollectKeyText(ref KeyTextData, Utils.StringToByte("\"]={id=\""), '\"', Utils.StringToByte("\",value=\""), '\"');
                }
                Console.WriteLine("Completed");
            }

            SrcDirectory += LoaderFileName;
            // Appends LoaderFileName and trims back to the last backslash, leaving the folder that
            // holds the loader file. For D:\data\ plus sub\list.txt the result is D:\data\sub\.
            // With no backslash at all, the string ends up empty.
            for (int i = SrcDirectory.Length - 1; i > -1 && SrcDirectory[i] != '\\'; --i)
            {
                SrcDirectory = SrcDirectory.Substring(0, i);
            }

        }

        /// <summary>
        /// Writes each kept file, encrypted, to DestDirectory\FileName.
        /// </summary>
        public void SaveFile(string DestDirectory)
        {
            /* Dumping */
            Console.WriteLine("Dumping");

            foreach (var i in Files)
            {
                StringBuilder DestFilePathBuilder = new StringBuilder();
                DestFilePathBuilder.Append(DestDirectory);
                DestFilePathBuilder.Append('\\');
                DestFilePathBuilder.Append(i.FileName);
                i.SaveFile(DestFilePathBuilder.ToString(), true);
            }

            Console.WriteLine("Completed");
        }
    }
}
