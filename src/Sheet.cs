/*
 * Loads a comma-separated translation sheet into a dictionary of rows keyed by each row's own key,
 * loads a tab-separated glossary, and rewrites rows' Korean text with glossary entries. LoadSheet
 * feeds each cell's bytes to a new row object through PushByte, then calls PostRead before asking
 * for the key, so a row type must be able to produce its key once PostRead has run. ValidateSheet
 * relies on the order LoadValidationText sorts into to cut each scan short, and adjusts Korean
 * particles when a replacement changes whether the word ends in a final consonant. Progress is
 * printed on a single console line that is rewritten in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace ArteryGearTranslator
{
    /// <summary>
    /// Row contract as Sheet uses it: PushByte receives one byte at a time with its zero-based
    /// column, PostRead runs once after the row's last byte, GetKey supplies the dictionary key,
    /// and NeedValidate, GetKOR and SetKOR let ValidateSheet read and replace the Korean text.
    /// </summary>
    interface IRowData
    {
        void PushByte(byte Byte, int Index);
        string GetKey();

        void PostRead();
        bool NeedValidate();
        string GetKOR();
        void SetKOR(string kor);
    }

    /// <summary>
    /// Holds only static members; the new() constraint lets LoadSheet build a fresh row for every
    /// line of the sheet.
    /// </summary>
    class Sheet<T> where T : IRowData, new()
    {
        /// <summary>
        /// Reads tab-separated Src and Dst pairs, one per line, with CR dropped. The array is
        /// sorted by character code from each Src's first matched character, so that callers can
        /// stop scanning once the current character sorts below it.
        /// </summary>
        static public void LoadValidationText(string ValidationTextFileName, out ValidationText[] ValidationTextData)
        {
            // Starts empty, so an empty file, or one that OpenOrCreate has just created because it
            // was missing, yields an empty array.
            ValidationTextData = new ValidationText[0];

            var File = new FileStream(ValidationTextFileName, FileMode.OpenOrCreate);
            // CanRead stays true while the stream is open, so the loop ends only through the
            // end-of-file check below.
            while (File.CanRead)
            {
                ValidationText Text = new ValidationText();

                Text.Src = Utils.GetLine(ref File, 0x9, 0xD);
                // If the file ends during Src or right after its tab, that last entry is dropped
                // rather than added with an empty Dst.
                if (Utils.IsEOF(File)) // If EOF occured, break
                {
                    break;
                }
                                
                // Dst runs to the end of the line or of the file, so the last entry needs no
                // trailing newline.
                Text.Dst = Utils.GetLine(ref File, Utils.NEXTLINE, 0xD);
                                
                Utils.AddElement<ValidationText>(ref ValidationTextData, Text);
            }
            File.Close();

            // The comparison is ordinal from each first matched character, so a word-start entry
            // "\\ab" sorts as "ab". Among entries sharing a prefix the shorter one comes first,
            // e.g. "ab" before "abc", and ValidateSheet applies the first entry that matches at an
            // offset.
            Array.Sort(ValidationTextData, (A,B) => { return string.CompareOrdinal(A.Src, FirstMatched(A.Src), B.Src, FirstMatched(B.Src), int.MaxValue); });
        }

        /// <summary>
        /// The index of the first character that Src matches in the text: 1 past the '\\' that
        /// marks a word-start entry, else 0.
        /// </summary>
        static int FirstMatched(string Src)
        {
            // A lone "\\" has length 1 and is treated as a plain one-character entry.
            return Src.Length > 1 && Src[0] == '\\' ? 1 : 0;
        }

        /// <summary>
        /// For each row that reports NeedValidate, scans its Korean text left to right and, at each
        /// offset, tries the glossary entries whose first matched character equals the current one.
        /// The first match is replaced, the scan resumes after the inserted text, and the row is
        /// updated only if something changed. No entries are added to or removed from the
        /// dictionary.
        /// </summary>
        static public void ValidateSheet(ref Dictionary<string, T> Sheet, ValidationText[] ValidationTextData)
        {
            // The two arrays pair by index, each consonant-ending particle with the vowel-ending
            // form of the same particle, e.g. "을" with "를". Longer forms come first, so "이라면" and
            // "이다" are tried before their prefix "이".
            var ParticleAfterConsonant = new string[] { "이라면", "으로", "이다", "은", "이", "을", "과" };
            var ParticleAfterVowel = new string[] { "라면", "로", "다", "는", "가", "를", "와" };

            var RowCount = 0;
            var Percent = 0;
            foreach (var KV in Sheet)
            {
                // Integer percent, rewritten only when it changes; with 3 rows the line shows 33,
                // 66 and then 100.
                if (Percent != (++RowCount) * 100 / Sheet.Count)
                {
                    Percent = (RowCount * 100 / Sheet.Count);
                    Console.Write("\r[ Validation Text : " + Percent.ToString() + "% ]");
                }

                if (KV.Value.NeedValidate())
                {
                    var strBuilder = new StringBuilder(KV.Value.GetKOR());
                    bool bReplaced = false;
                    // The builder is edited while it is scanned, so its Length is read again on
                    // every pass.
                    for (var iSrcOffset = 0; iSrcOffset < strBuilder.Length; iSrcOffset++)
                    {
                        foreach (var Word in ValidationTextData)
                        {
                            int First = FirstMatched(Word.Src);
                            // Entries are sorted by this character, so once the text character
                            // sorts below it, no later entry can match at this offset either.
                            if (strBuilder[iSrcOffset] < Word.Src[First])
                                break;

                            if (strBuilder[iSrcOffset] != Word.Src[First])
                                continue;

                            // A leading '\\' marks a word-start entry; the '\\' itself is never
                            // compared with the text.
                            bool isWordStart = Word.Src[0] == '\\';


                            int SizeToReplace = 0;
                            bool bMatched = false;
                            if (!isWordStart)
                            {
                                // A length check made before the wildcard comparison; the number
                                // of characters actually consumed, which a '*' can make differ
                                // from the entry length, comes back in SizeToReplace.
                                if (iSrcOffset + Word.Src.Length <= strBuilder.Length)
                                {
                                    bMatched = Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), Word.Src, Word.Src.Length, ref SizeToReplace);
                                }
                            }
                            else
                            {
                                if(iSrcOffset + (Word.Src.Length - 1) <= strBuilder.Length)
                                {
                                    // Word-start entries compare Src without its '\\', and match
                                    // only at the start of the text or right after a space, '.',
                                    // ',' or 'n'.
                                    bMatched = Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), Word.Src.Substring(1), Word.Src.Length-1, ref SizeToReplace) && (iSrcOffset == 0 || strBuilder[iSrcOffset-1] == ' ' || strBuilder[iSrcOffset-1] == '.' || strBuilder[iSrcOffset-1] == ',' || strBuilder[iSrcOffset-1] == 'n');
                                }
                            }

                            if (!bMatched)
                                continue;

                            // Src is non-empty here because its first matched character was read
                            // above; an empty Dst gives 0, which lies outside the Hangul range.
                            uint LastWordValue = Word.Src.Length > 0 ? Word.Src[Word.Src.Length-1] : 0u;
                            uint LastWordDstValue = Word.Dst.Length > 0 ? Word.Dst[Word.Dst.Length - 1] : 0u;

                            // Hangul syllables from U+AC00 come in groups of 28 final-consonant
                            // slots, so a remainder of 0 means no final consonant. Example: '가'
                            // (U+AC00) gives 0, none, and '각' (U+AC01) gives 1, which has one.
                            if (LastWordValue >= 0xAC00 && LastWordValue < 0xD7B0)
                            {
                                var srcHasFinalConsonant = (LastWordValue - 0xAC00u) % 28 != 0;
                                // A Dst that does not end in Hangul keeps the particle as it is.
                                var dstHasFinalConsonant = LastWordDstValue >= 0xAC00 && LastWordDstValue < 0xD7B0 ? (LastWordDstValue - 0xAC00u) % 28 != 0 : srcHasFinalConsonant;

                                // Only when Src and Dst differ in having a final consonant does a
                                // following particle need to change; e.g. a Src ending in '가' and
                                // a Dst ending in '각' turn a following '는' into '은'.
                                if (srcHasFinalConsonant != dstHasFinalConsonant)
                                {
                                    bool isParticleReplaced = false;
                                    // Tries each particle attached to Src in array order; the
                                    // first one present in the text replaces the whole word plus
                                    // particle with Dst plus the paired form.
                                    for (int ParticleIndex = 0; ParticleIndex < ParticleAfterConsonant.Length; ParticleIndex++)
                                    {
                                        string newWord = Word.Src;
                                        if (srcHasFinalConsonant)
                                        {
                                            newWord += ParticleAfterConsonant[ParticleIndex];
                                        }
                                        else
                                        {
                                            newWord += ParticleAfterVowel[ParticleIndex];
                                        }

                                        string newDstWord = Word.Dst;
                                        if (dstHasFinalConsonant)
                                        {
                                            newDstWord += ParticleAfterConsonant[ParticleIndex];
                                        }
                                        else
                                        {
                                            newDstWord += ParticleAfterVowel[ParticleIndex];
                                        }

                                        if (isWordStart)
                                        {
                                            // The '\\' is removed after the particle has been
                                            // appended, so newWord is exactly the text to look
                                            // for.
                                            newWord = newWord.Remove(0, 1);
                                        }

                                        int ParticleSizeToReplace = 0;
                                        if (iSrcOffset + newWord.Length <= strBuilder.Length)
                                        {
                                            if (Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), newWord, newWord.Length, ref ParticleSizeToReplace))
                                            {
                                                Utils.ReplaceStr(ref strBuilder, iSrcOffset, newDstWord, ParticleSizeToReplace);
                                                // Skips past the inserted text so it is not matched
                                                // again; with the loop's increment, the next offset
                                                // is the first character after it.
                                                iSrcOffset += newDstWord.Length - 1;
                                                bReplaced = true;
                                                isParticleReplaced = true;
                                                break;
                                            }
                                        }
                                    }

                                    // Leaves the entry loop so that the plain replacement below is
                                    // not applied on top of the particle replacement.
                                    if (isParticleReplaced)
                                        break;
                                }
                            }

                            // When no particle form matched, the plain glossary entry is used.
                            // SizeToReplace counts the text characters matched, which for
                            // word-start entries leave out the leading '\\'.
                            Utils.ReplaceStr(ref strBuilder, iSrcOffset, Word.Dst, SizeToReplace);
                            // With an empty Dst this, together with the loop's increment, keeps
                            // the same offset, so that position is checked again against the text
                            // that moved into it.
                            iSrcOffset += Word.Dst.Length - 1;
                            bReplaced = true;
                            // At each offset only the first matching entry is applied.
                            break;
                        }
                    }
                    // SetKOR is called only when at least one replacement was made.
                    if (bReplaced)
                        KV.Value.SetKOR(strBuilder.ToString());
                }
            }
            Console.Write("\n");
        }
        /// <summary>
        /// Reads the whole file into memory, skips the first line as a header, then parses
        /// comma-separated rows with double-quoted fields and builds one T per row. Example: the
        /// line a,"b,""c""" gives column 0 as a and column 1 as b,"c". An empty file, or one that
        /// OpenOrCreate has just created, yields an empty dictionary.
        /// </summary>
        static public void LoadSheet(string TranslateSheetFileName, out Dictionary<string, T> Sheet)
        {
            Sheet = new Dictionary<string, T>();
            var File = new FileStream(TranslateSheetFileName, FileMode.OpenOrCreate);
            // A zero-length file returns right away with the empty dictionary.
            if (Utils.IsEOF(File))
            {
                File.Close();
                return;
            }

            {
                byte[] SheetBytes = new byte[File.Length];
                int SheetSize = (int)File.Length;
                File.Read(SheetBytes, 0, SheetSize);
                File.Close();

                int LoadPercent = 0;

                int memIter = 0;
                // Skips the header up to and including its first '\n'; a file without any '\n'
                // therefore yields no rows.
                while (memIter < SheetSize)
                {
                    if (SheetBytes[memIter++] == Utils.NEXTLINE)
                        break;
                }

                while (memIter < SheetSize)
                {
                    T Row = new T();
                    int Column = 0;

                    // IsInQuotes tells whether commas and newlines are cell data; IsAfterQuote
                    // marks the byte right after a quote, so that a doubled quote can be
                    // recognised.
                    bool IsInQuotes = false;
                    bool IsAfterQuote = false;
                    byte bytebefore = 0;
                    while (memIter < SheetSize)
                    {
                        byte byteRead = SheetBytes[memIter++];

                        if (IsAfterQuote)
                        {
                            // A quote straight after a closing quote is kept as a literal quote
                            // character, and the field stays quoted.
                            IsAfterQuote = false;
                            if (byteRead == Utils.QUOTE && !IsInQuotes)
                            {
                                IsInQuotes = true;
                                Row.PushByte(byteRead, Column);
                                continue;
                            }
                        }
                        // A quote that follows a backslash is not treated as a delimiter; it falls
                        // through to the last branch and is stored after the backslash.
                        if (byteRead == Utils.QUOTE && bytebefore != 0x5c)
                        {
                            IsAfterQuote = true;
                            IsInQuotes = !IsInQuotes;
                        }
                        else if (byteRead == 0x27 && bytebefore != 0x5c)
                        {
                            // An apostrophe that does not follow a backslash is stored as a
                            // backslash plus the apostrophe; one that already follows a backslash
                            // is stored as read.
                            Row.PushByte(0x5c, Column);
                            Row.PushByte(0x27, Column);
                        }
                        else if (byteRead == Utils.COMMA)
                        {
                            if (IsInQuotes)
                            {
                                Row.PushByte(byteRead, Column);
                            }
                            else
                            {
                                // Outside quotes a comma only moves to the next column, so an
                                // empty cell pushes no bytes for its column.
                                Column++;
                            }
                        }
                        else if (byteRead == Utils.NEXTLINE)
                        {
                            // A newline inside quotes is kept in the cell; outside quotes it ends
                            // the row.
                            if (IsInQuotes)
                            {
                                Row.PushByte(byteRead, Column);
                            }
                            else
                                break;
                        }
                        else if (byteRead == 0xD)
                        {
                            // CR bytes are dropped everywhere, even inside quotes, and they do not
                            // update bytebefore.
                            continue;
                        }
                        else
                            Row.PushByte(byteRead, Column);

                        bytebefore = byteRead;
                    }
                    // Runs after the row's last byte and before GetKey.
                    Row.PostRead();
                    try
                    {
                        // A duplicate key makes Add throw; its message is printed and the later
                        // row is dropped, so the first row with that key is kept.
                        Sheet.Add(Row.GetKey(), Row);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    // Percent of bytes consumed; e.g. memIter 500 of a SheetSize of 2000 gives 500
                    // / 20.0 = 25.
                    if (LoadPercent != (int)(memIter / (SheetSize * 0.01)))
                    {
                        LoadPercent = (int)(memIter / (SheetSize * 0.01));
                        Console.Write("\r[ Loading Sheet : ");
                        Console.Write(LoadPercent);
                        Console.Write("% ]");
                    }
                }
            }
            Console.Write("\n");
        }
    }
}
