/*
 * Byte, string and file helpers. DecryptFile XORs a file into a byte buffer with a repeating
 * 8-byte key and derives a data name from its first lines, and DumpTo writes a buffer back to
 * disk, optionally applying the same key. For translation, GenerateFormatText turns tags, numbers
 * and {n} parameters into numbered placeholders, CompositeByTranslate looks up the resulting
 * format text and each parameter in a dictionary, and CompositeFormatText puts the translated
 * parameters back. EqualStringWithWildCard and ReplaceStr do the matching and splicing that
 * Sheet.ValidateSheet also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
namespace ArteryGearTranslator
{
    class Utils
    {
        /// <summary>
        /// Decodes with Encoding.Default; both GetLine overloads gather bytes, and the FileStream
        /// one turns them into a string here.
        /// </summary>
        static public string ByteToString(byte[] strByte)
        {
            return Encoding.Default.GetString(strByte);
        }
        static public byte[] StringToByte(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }
        /// <summary>
        /// True when the position has reached the length, as in an empty file right after opening.
        /// </summary>
        static public bool IsEOF(FileStream File)
        {
            return File.Length == File.Position;
        }
        static public bool IsASCII(byte Char)
        {
            return Char < 128;
        }
        /// <summary>
        /// Tests the UTF-8 bytes, so any non-ASCII character makes it false; an empty string is
        /// also false.
        /// </summary>
        static public bool IsASCIIText(string Text)
        {
            foreach (var Char in StringToByte(Text))
            {
                if (!IsASCII(Char))
                    return false;
            }

            return Text.Length > 0;
        }
        static public bool IsNumber(char Char)
        {
            return Char >= 48 && Char <= 57;
        }
        /// <summary>
        /// Accepts only the bytes '0' to '9', so signs and decimal points fail; an empty string
        /// returns true because the loop never runs.
        /// </summary>
        static public bool IsNumeric(string Text)
        {
            byte[] ByteToText = StringToByte(Text);
            for (var i = 0; i < ByteToText.Length; i++)
            {
                if (ByteToText[i] < 48 || ByteToText[i] > 57)
                    return false;
            }
            return true;
        }
        static public void AddByteToArray(ref byte[] bArray, byte newByte)
        {
            // Each call allocates an array one longer and rebinds the caller's reference, so other
            // references to the old array do not see the added byte.
            byte[] newArray = new byte[bArray.Length + 1];
            bArray.CopyTo(newArray, 0);
            newArray[newArray.Length - 1] = newByte;
            bArray = newArray;
        }
        static public void AddElement<T>(ref T[] OutArray, T newElem)
        {
            // Grows an array the same way for any element type; LoadValidationText,
            // GenerateFormatText and CompositeFormatText build their arrays one element at a time
            // through this.
            T[] temp = new T[OutArray.Length + 1];
            OutArray.CopyTo(temp, 0);
            temp[temp.Length - 1] = newElem;
            OutArray = temp;
        }
        /// <summary>
        /// A '#' in ToCheck matches any byte. Case folding compares offsets from 'A' and 'a', so
        /// 'B' matches 'b'; only ASCII letters fold. All of ToCheck must lie within Src.
        /// </summary>
        static public bool EqualBytes(byte[] Src, int SrcOffset, byte[] ToCheck, bool bCaseSensitive = false)
        {
            // An exhausted Src with an empty ToCheck counts as equal, even when SrcOffset lies
            // past the end.
            if (Src.Length - SrcOffset <= 0 && ToCheck.Length == 0)
                return true;
            for (var i = 0; SrcOffset + i < Src.Length && i < ToCheck.Length; i++)
            {
                if (ToCheck[i] != '#' && Src[SrcOffset + i] != ToCheck[i])
                {
                    if (bCaseSensitive)
                        return false;
                    else
                    {
                        if (!char.IsAsciiLetter((char)Src[SrcOffset + i]) || (Src[SrcOffset + i] - 'A' != ToCheck[i] - 'a' && Src[SrcOffset + i] - 'a' != ToCheck[i] - 'A'))
                            return false;
                    }
                }
            }

            // The loop also stops at the end of Src, so this rejects a ToCheck that runs past it
            // even when every compared byte matched.
            return SrcOffset + ToCheck.Length <= Src.Length;
        }
        /// <summary>
        /// Strings of different lengths are not equal. '#' in ToCheck matches any character
        /// except at position 0, which is rechecked below.
        /// </summary>
        static public bool EqualString(string Src, string ToCheck, bool bCaseSensitive = false)
        {
            // Past this check and the length check below, both strings are non-empty, so reading
            // position 0 further down stays in range.
            if (Src.Length == 0 && ToCheck.Length == 0)
                return true;

            if (Src.Length != ToCheck.Length)
                return false;

            for (var i = 0; i < Src.Length && i < ToCheck.Length; i++)
            {
                if (ToCheck[i] != '#' && Src[i] != ToCheck[i])
                {
                    if (bCaseSensitive)
                        return false;
                    else
                    {
                        if (!char.IsAsciiLetter(Src[i]) || (Src[i] - 'A' != ToCheck[i] - 'a' && Src[i] - 'a' != ToCheck[i] - 'A'))
                            return false;
                    }
                }
            }

            // A '#' at position 0 is skipped in the loop but compared again here, so it matches
            // only a literal '#', since no letter folds to it. Example: EqualString("x", "#") is
            // false, while EqualString("ax", "a#") is true.
            if (Src[0] != ToCheck[0])
            {
                if (bCaseSensitive)
                    return false;
                else
                    return char.IsAsciiLetter(Src[0]) && (Src[0] - 'A' == ToCheck[0] - 'a' || Src[0] - 'a' == ToCheck[0] - 'A');
            }

            return true;
        }
        
        /// <summary>
        /// Compares the first SizeToCheck pattern characters against the start of Src,
        /// case-sensitively. A '*' consumes Src characters until the character after it appears,
        /// possibly right away, and then moves past both; any other pattern character must match
        /// exactly. On success SizeToReplace is the number of Src characters consumed. Example:
        /// "a*c" against "abbcd" consumes "abbc" and gives 4; against "ac" it gives 2.
        /// </summary>
        static public bool EqualStringWithWildCard(string Src, string ToCheckWithWildCard, int SizeToCheck, ref int SizeToReplace)
        {
            // Empty input or a zero size never matches, and in that case SizeToReplace is left as
            // it was passed in.
            if (Src.Length == 0 || ToCheckWithWildCard.Length == 0 || SizeToCheck == 0)
                return false;
            
            int iter = 0;
            var i = 0;
            for (; i < Src.Length && iter < SizeToCheck; i++)
            {
                if (ToCheckWithWildCard[iter] == Src[i])
                {
                    iter++;
                }
                else if (ToCheckWithWildCard[iter] == '*')
                {
                    // A '*' that is the last character to check has no next character to wait for,
                    // so it never advances and such a pattern does not match.
                    if (iter < SizeToCheck - 1 && Src[i] == ToCheckWithWildCard[iter + 1])
                    {
                        iter += 2;
                    }
                }
                else
                {
                    // Any other mismatch ends the comparison; the match is anchored at the start
                    // of Src, so callers pass a substring that begins at the offset they want to
                    // test.
                    break;
                }
            }

            // Success needs every pattern character consumed; if Src runs out first, the result is
            // false.
            if (iter == SizeToCheck)
            {
                SizeToReplace = i;
                return true;
            }

            SizeToReplace = 0;
            return false;
        }

        /// <summary>
        /// Reads up to Delim or the end of the file, dropping every Except byte. The delimiter is
        /// consumed, not returned.
        /// </summary>
        static public string GetLine(ref FileStream File, byte Delim, byte Except = 0)
        {
            var LineBytes = new byte[0];
            // ReadByte returns -1 at the end of the stream, which ends the line just as the
            // delimiter does; with the default Except of 0, zero bytes are dropped.
            for (var next = File.ReadByte(); next != Delim && next != -1; next = File.ReadByte())
            {
                if (Except != next)
                    AddByteToArray(ref LineBytes, (byte)next);
            }

            return ByteToString(LineBytes);
        }
        /// <summary>
        /// Performs the same scan as the FileStream overload but returns the raw bytes without
        /// decoding them.
        /// </summary>
        static public byte[] GetLine(ref MemoryStream Stream, byte Delim, byte Except = 0)
        {
            var LineBytes = new byte[0];
            for (var next = Stream.ReadByte(); next != Delim && next != -1; next = Stream.ReadByte())
            {
                if (Except != next)
                    AddByteToArray(ref LineBytes, (byte)next);
            }

            return LineBytes;
        }
        
        /// <summary>
        /// Doubles each quote that no backslash escapes, so that Sheet.LoadSheet reads the cell
        /// back as it was.
        /// </summary>
        static public string EscapeQuote(string Text)
        {
            // Example: a"b becomes a""b, while a\"b is left as it is.
            return Regex.Replace(Text, "(?<!\\\\)\"", "\"\"");
        }

        /// <summary>
        /// Prefix that CompositeByTranslate puts before a result it could not fully compose.
        /// </summary>
        static public string ErrorString = "(Err)";
        public const byte O = (byte)'O';
        public const byte COMMA = (byte)',';
        public const byte QUOTE = (byte)'"';
        public const byte NEXTLINE = (byte)'\n';
        /// <summary>
        /// Removes NumDelete characters at index and inserts Dst there; e.g. ("abcdef", 2, "XY", 3)
        /// gives "abXYf". index plus NumDelete must lie within Text, as StringBuilder.Remove
        /// requires.
        /// </summary>
        static public void ReplaceStr(ref string Text, int index, string Dst, int NumDelete)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(Text);
            strBuilder.Remove(index, NumDelete);
            strBuilder.Insert(index, Dst);
            Text= strBuilder.ToString();
        }
        /// <summary>
        /// Edits the given builder in place.
        /// </summary>
        static public void ReplaceStr(ref StringBuilder Text, int index, string Dst, int NumDelete)
        {
            // Removing before inserting means Dst is never itself part of the deleted range.
            Text.Remove(index, NumDelete);
            Text.Insert(index, Dst);
        }

        /// <summary>
        /// Returns the first index of ToFind, or -1. Unless bCaseSensitive, ASCII letters match
        /// either case.
        /// </summary>
        static public int Contains(string Src, string ToFind, bool bCaseSensitive = false)
        {
            // An empty ToFind is found at 0, and a ToFind longer than Src gives -1 because the
            // loop never runs.
            for (var iSrcOffset = 0; iSrcOffset <= (Src.Length - ToFind.Length); iSrcOffset++)
            {
                var bResult = true;
                for (var i = 0; i < ToFind.Length; i++)
                {
                    if (Src[iSrcOffset + i] != ToFind[i])
                    {
                        if (bCaseSensitive)
                        {
                            bResult = false;
                            break;
                        }
                        else
                        {
                            if (!char.IsAsciiLetter(Src[iSrcOffset + i]) || (Src[iSrcOffset + i] - 'A' != ToFind[i] - 'a' && Src[iSrcOffset + i] - 'a' != ToFind[i] - 'A'))
                            {
                                bResult = false;
                                break;
                            }
                        }
                    }
                }

                if (bResult)
                    return iSrcOffset;
            }
            return -1;
        }
        
        // placeholder key
        static readonly byte[] XORKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// XORs the whole file with the 8-byte key, cycled from offset 0, and builds a data name
        /// from the decrypted text of its first lines. A line containing "Data_Xls", in either
        /// case, followed by '_' or '=' sets the name to the text before it plus either the '_'
        /// suffix up to '=' or "_0". Example: "ItemData_Xls_2=..." gives "Item_2", and
        /// "ItemData_Xls=..." gives "Item_0". An empty file, or one OpenOrCreate has just created,
        /// leaves BufferStream and OutDataName as they were passed in.
        /// </summary>
        static public void DecryptFile(string SrcDirectory, string FileName, ref byte[] BufferStream, ref string OutDataName)
        {
            Console.Write("\rDecrpytFile : ");
            Console.Write(FileName);
            // The path is joined with '\\' and then converted to the platform's directory
            // separator.
            var File = new FileStream((SrcDirectory + "\\" + FileName).Replace('\\', Path.DirectorySeparatorChar), FileMode.OpenOrCreate);
            var FileSize = File.Length;
            if(FileSize > 0)
            {
                bool bCheckedDataName = false;
                int LoopCheck = 0;
                var Text = new StringBuilder();
                var DataName = new StringBuilder();
                BufferStream = new byte[FileSize];
                File.Read(BufferStream, 0, (int)FileSize);
                for (var i = 0u; i < BufferStream.Length; i++)
                {
                    // The key index is the absolute byte offset mod 8, the same cycle that DumpTo
                    // applies chunk by chunk.
                    BufferStream[i] ^= XORKey[i % 8];
                    if(!bCheckedDataName)
                    {
                        // Each decrypted byte becomes one char, so the name search works on
                        // single-byte text.
                        Text.Append((char)BufferStream[i]);
                        if (BufferStream[i] == NEXTLINE)
                        {
                            var index = Contains(Text.ToString(), "Data_Xls", false);
                            if (index > -1)
                            {
                                for (int j = 0; j < index; j++)
                                    DataName.Append(Text[j]);
                                // Requires the character right after "Data_Xls" to be '_' or '=',
                                // with at least one more character after it; otherwise DataName is
                                // cleared and later lines are searched.
                                if(Text.Length > (index + 9) && (Text[index + 8] == '=' || Text[index + 8] == '_'))
                                {
                                    if (Text[index + 8] == '_')
                                    {
                                        // Copies from the '_' up to the '=', or to the end of the
                                        // line, newline included, when no '=' follows.
                                        for (var j = 8; index + j < Text.Length; j++)
                                        {
                                            if (Text[index + j] == '=')
                                                break;
                                            DataName.Append(Text[index + j]);
                                        }

                                    }
                                    else
                                    {
                                        DataName.Append('_');
                                        DataName.Append('0');
                                    }
                                    bCheckedDataName = true;
                                }
                                else
                                {
                                    DataName.Clear();
                                }
                            }

                            Text.Clear();
                            if (!bCheckedDataName)
                            {
                                // Name search gives up after about seven lines without a match,
                                // while decryption of the rest still continues.
                                if (LoopCheck++ > 5)
                                    bCheckedDataName = true;
                            }
                        }
                    }
                }
                OutDataName = DataName.ToString();
            }
            File.Close();
        }

        /// <summary>
        /// Writes BufferStream to DestFilePath, replacing any existing file. With bEncrypt it XORs
        /// in 8-byte chunks using each byte's position within its chunk, which equals the offset
        /// mod 8 used by DecryptFile, so encrypting a decrypted buffer restores the original bytes.
        /// </summary>
        static public void DumpTo(string DestFilePath, bool bEncrypt, byte[] BufferStream)
        {           
            DestFilePath = DestFilePath.Replace('\\', Path.DirectorySeparatorChar);
            System.IO.File.Delete(DestFilePath);
            var File = new FileStream(DestFilePath, FileMode.Create);
            if (bEncrypt) 
            {
                for (var i = 0; i < BufferStream.Length; i += 8)
                {
                    var Chunk = new byte[8];
                    // The last chunk may be shorter; e.g. 20 bytes give chunks at 0, 8 and 16, the
                    // last writing 4 bytes.
                    var ChunkSize = BufferStream.Length - i;
                    for (var j = 0u; j < 8 && j < ChunkSize; j++)
                    {
                        Chunk[j] = (byte)(BufferStream[i + j] ^ XORKey[j]);
                    }
                    File.Write(Chunk, 0, ChunkSize > 8 ? 8 : ChunkSize);
                }
            }
            else
            {
                File.Write(BufferStream);
            }

            File.Close();
        }

        /// <summary>
        /// Recognises a tag of the form &lt;name=...&gt; starting at StartIndex and sets EndIndex
        /// one past its end. A sprite tag ends at its own '&gt;'; any other tag runs to the '&gt;'
        /// of the matching &lt;/name&gt;, or to the end of the text when none is found. Example: in
        /// "&lt;color=red&gt;hi&lt;/color&gt;!" from 0 the name is "color" and EndIndex becomes 21,
        /// just before the '!'. EndIndex changes only when the method returns true.
        /// </summary>
        static public bool IsTagOpen(string InText, int StartIndex, ref int EndIndex)
        {
            if (InText[StartIndex] != '<')
                return false;

            var i = StartIndex + 1;
            var TagName = new StringBuilder();
            bool bFooterExist = false;
            for (; i < InText.Length; i++)
            {
                // The name is everything between '<' and the first '='; without a '=' later in the
                // text this is not a tag.
                if (InText[i] == '=')
                {
                    bFooterExist = true;
                    break;
                }
                TagName.Append(InText[i]);
            }

            if (!bFooterExist)
                return false;

            bFooterExist = false;
            for (; i < InText.Length; i++)
            {
                if (InText[i] == '>')
                {
                    bFooterExist = true;
                    break;
                }
            }

            if (!bFooterExist)
                return false;
        
            // The check goes through the case-insensitive EqualString, so "Sprite" counts too.
            if (EqualString(TagName.ToString(), "sprite"))
            {
                EndIndex = i + 1;
                return true;
            }

            bool bCheckEnd = false;
            for (; i < InText.Length - 2; i++)
            {
                if (InText[i] == '<' && InText[i + 1] == '/')
                {
                    var checkTag = new StringBuilder();
                    i += 2;
                    for (; i < InText.Length; i++)
                    {
                        if (InText[i] == '>')
                            break;

                        checkTag.Append(InText[i]);
                    }

                    // Closing names compare case-sensitively; a closing tag with another name lets
                    // the search go on.
                    if (TagName.ToString() == checkTag.ToString())
                    {
                        bCheckEnd = true;
                        break;
                    }
                }
            }

            if (!bCheckEnd)
            {
                EndIndex = InText.Length;
            }
            else
            {
                // A closing tag cut off before its '>' runs to the end of the text.
                EndIndex = InText.Length;
                for (; i < InText.Length; i++)
                {
                    if (InText[i] == '>')
                    {
                        EndIndex = i + 1;
                        break;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Takes a run of digits in which a '.' or ',' is kept only when a digit follows it, and
        /// sets EndIndex one past its last character; e.g. "1,234.5x" from 0 gives 7. The caller
        /// must set EndIndex to StartIndex beforehand, because a lone digit leaves it untouched
        /// before the final increment.
        /// </summary>
        static public bool IsNumericOpen(string InText, int StartIndex, ref int EndIndex)
        {
            if (!IsNumber(InText[StartIndex]))
                return false;

            for (var i = StartIndex + 1; i < InText.Length; i++)
            {
                if (!IsNumber(InText[i]) && (i + 1 == InText.Length || (InText[i] != '.' && InText[i] != ',') || !IsNumber(InText[i + 1])))
                    break;
                EndIndex = i;
            }

            EndIndex = EndIndex + 1;
            return true;
        }
        /// <summary>
        /// From a '{', scans to the first '}' and sets EndIndex just past it; e.g. "{12} x" gives
        /// 4. Without any '}' it returns false and leaves EndIndex unchanged.
        /// </summary>
        static public bool IsParam(string InText, int StartIndex, ref int EndIndex)
        {
            if (InText[StartIndex] != '{')
                return false;

            for (var i = StartIndex + 1; i < InText.Length; i++)
            {
                if (!IsNumber(InText[i]))
                {
                    if (InText[i] == '}')
                    {
                        EndIndex = i + 1;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces each tag, number or {…} parameter with a numbered placeholder and appends the
        /// replaced text to Params, so the remaining format text can be looked up on its own.
        /// Example: "Get 30 &lt;color=red&gt;gold&lt;/color&gt;" yields "Get {0} {1}" with Params
        /// "30" and "&lt;color=red&gt;gold&lt;/color&gt;". Numbering starts at the current length
        /// of Params.
        /// </summary>
        static public void GenerateFormatText(string InText, out string OutFormatText, ref string[] Params)
        {
            StringBuilder OutText = new StringBuilder();
            for (var i = 0; i < InText.Length; i++)
            {
                var EndIndex = i;
                // The tag test runs first; EndIndex equals i before each test, since none of the
                // three changes it when it returns false.
                bool bOpenTag = IsTagOpen(InText, i, ref EndIndex);
                if (bOpenTag || IsNumericOpen(InText, i, ref EndIndex) || IsParam(InText, i, ref EndIndex))
                {
                    // A space goes before a tag placeholder unless the output is empty or already
                    // ends in one; e.g. "Hi<sprite=a>" gives "Hi {0}".
                    if(bOpenTag && OutText.Length > 0)
                    {
                        if (OutText[OutText.Length - 1] != ' ')
                            OutText.Append(' ');
                    }

                    OutText.Append('{');
                    // From the eleventh parameter on the number takes two digits, e.g. {10}.
                    if(Params.Length < 10)
                    {
                        OutText.Append((char)('0' + Params.Length));
                    }
                    else
                    {
                        OutText.Append((char)('0' + (Params.Length / 10)));
                        OutText.Append((char)('0' + (Params.Length % 10)));
                    }
                    OutText.Append('}');

                    var strBuilder = new StringBuilder();
                    for (; i < EndIndex; i++)
                    {
                        strBuilder.Append(InText[i]);
                    }
                    AddElement(ref Params, strBuilder.ToString());

                    // The inner loop left i at EndIndex; stepping back one lets the outer loop's
                    // increment resume exactly there.
                    i--;
                    continue;
                }
                else
                {
                    OutText.Append(InText[i]);
                }
            }
            OutFormatText = OutText.ToString();
        }

        /// <summary>
        /// Substitutes each {k} in FormatText with Params[k] and returns true when the number of
        /// substitutions equals the number of parameters; it counts substitutions, so a placeholder
        /// used twice counts twice. An empty FormatText returns false with an empty result.
        /// Example: "Get {0} gold" with "30" gives "Get 30 gold" and true.
        /// </summary>
        static public bool CompositeFormatText(string FormatText, string[] Params, out string ResultText)
        {
            ResultText = "";
            if (FormatText.Length == 0)
                return false;

            ValidationText[] Placeholders = new ValidationText[0];
            for (uint i = 0; i < Params.Length; i++)
            {
                var val = new ValidationText("{"+ i.ToString()+"}", Params[i]);
                AddElement(ref Placeholders, val);
            }

            ResultText = FormatText;


            var NumReplace = 0;
            for (var iSrcOffset = 0; iSrcOffset < ResultText.Length; iSrcOffset++)
            {
                foreach (var Word in Placeholders)
                {
                    // Every placeholder starts with '{', so only a '{' in the text gets past these
                    // two checks.
                    if(ResultText[iSrcOffset] < Word.Src[0])
                        break;

                    if (ResultText[iSrcOffset] > Word.Src[0])
                        continue;

                    int SizeToReplace = 0;
                    if (iSrcOffset + Word.Src.Length > ResultText.Length)
                        continue;

                    // Placeholders are tried in index order; "{1}" fails on "{10}" at its '}', so
                    // the longer placeholder is still reached.
                    if (EqualStringWithWildCard(ResultText.Substring(iSrcOffset), Word.Src, Word.Src.Length, ref SizeToReplace))
                    {
                        ReplaceStr(ref ResultText, iSrcOffset, Word.Dst, SizeToReplace);
                        // Skipping the inserted parameter keeps any '{' inside it from being
                        // substituted again.
                        iSrcOffset += Word.Dst.Length - 1;
                        NumReplace++;
                        break;
                    }
                }
            }

            return NumReplace == Placeholders.Length;
        }

        /// <summary>
        /// Splits SrcText into a format text and parameters, looks both up in TextToTranslate and
        /// composes the translated template with the translated parameters. Returns the composed
        /// text when the template exists, the substitution count matches and every parameter had a
        /// translation. Returns an empty string when the format text has no entry. Otherwise, when
        /// there are parameters and a composed text, it returns the error form built below.
        /// </summary>
        static public string CompositeByTranslate(string SrcText, Dictionary<string, string> TextToTranslate)
        {
            string TemplateText = "";
            string[] TranslatedParams = new string[0];

            string FormatText;
            string[] Params = new string[0];
            GenerateFormatText(SrcText, out FormatText, ref Params);

            if (TextToTranslate.ContainsKey(FormatText))
                TemplateText = TextToTranslate[FormatText];

            // An untranslated parameter is kept as it is, so a partial result can still be
            // composed for the error form.
            bool bHasUntranslatedParam = false;
            for(uint i = 0; i < Params.Length; i++)
            {
                if (TextToTranslate.ContainsKey(Params[i]))
                {
                    AddElement(ref TranslatedParams, TextToTranslate[Params[i]]);
                }
                else
                {
                    AddElement(ref TranslatedParams, Params[i]);
                    bHasUntranslatedParam = true;
                }
            }


            var strBuilder = new StringBuilder();
            string result;
            // Example: "Get 30 gold" with only "Get {0} gold" mapped to "X {0}" composes "X 30",
            // but "30" has no entry, so the result is "(Err)X 30\n(Src)Get 30 gold".
            if (CompositeFormatText(TemplateText, TranslatedParams, out result) && !bHasUntranslatedParam)
            {
                strBuilder.Append(result);
            }
            else if(TranslatedParams.Length > 0 && result.Length > 0)
            {
                strBuilder.Append(ErrorString);
                strBuilder.Append(result);
                // "\\n" appends a backslash followed by 'n', not a line break.
                strBuilder.Append("\\n(Src)");
                strBuilder.Append(SrcText);
            }

            return strBuilder.ToString();
        }
    }
}
