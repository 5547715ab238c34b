using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace ArteryGearTranslator
{
    interface IRowData
    {
        void PushByte(byte Byte, int Index);
        string GetKey();

        void PostRead();
        bool NeedValidate();
        string GetKOR();
        void SetKOR(string kor);
    }

    class Sheet<T> where T : IRowData, new()
    {
        /// <summary>
        /// Reads tab-separated Src and Dst pairs, one per line, with CR dropped. The array is
        /// sorted by character code from each Src's first matched character, so that callers can
        /// stop scanning once the current character sorts below it.
        /// </summary>
        static public void LoadValidationText(string ValidationTextFileName, out ValidationText[] ValidationTextData)
        {
            ValidationTextData = new ValidationText[0];

            var File = new FileStream(ValidationTextFileName, FileMode.OpenOrCreate);
            while (File.CanRead)
            {
                ValidationText Text = new ValidationText();

                Text.Src = Utils.GetLine(ref File, 0x9, 0xD);
                if (Utils.IsEOF(File)) // If EOF occured, break
                {
                    break;
                }
                                
                Text.Dst = Utils.GetLine(ref File, 0xA, 0xD);
                                
                Utils.AddElement<ValidationText>(ref ValidationTextData, Text);
            }
            File.Close();

            Array.Sort(ValidationTextData, (A,B) => { return string.CompareOrdinal(A.Src, FirstMatched(A.Src), B.Src, FirstMatched(B.Src), int.MaxValue); });
        }

        /// <summary>
        /// The index of the first character that Src matches in the text: 1 past the '\\' that
        /// marks a word-start entry, else 0.
        /// </summary>
        static int FirstMatched(string Src)
        {
            return Src.Length > 1 && Src[0] == '\\' ? 1 : 0;
        }

        /// <summary>
        /// Rewrites each row's KOR text using the glossary, at most one replacement per position,
        /// scanning left to right. A Src starting with '\\' only matches at the start of the text
        /// or after a space, '.', ',' or 'n'.
        /// </summary>
        static public void ValidateSheet(ref Dictionary<string, T> Sheet, ValidationText[] ValidationTextData)
        {
            // The two arrays line up by index: forms after a final consonant and forms after a
            // vowel.
            var ParticleKorea = new string[] { "이라면", "으로", "이다", "은", "이", "을", "과" };
            var ParticleJap = new string[] { "라면", "로", "다", "는", "가", "를", "와" };

            var mlint = 0;
            var mlint2 = 0;
            foreach (var KV in Sheet)
            {
                if (mlint2 != (++mlint) * 100 / Sheet.Count)
                {
                    mlint2 = (mlint * 100 / Sheet.Count);
                    Console.Write("\r[ Validation Text : " + mlint2.ToString() + "% ]");
                }

                if (KV.Value.NeedValidate())
                {
                    var strBuilder = new StringBuilder(KV.Value.GetKOR());
                    bool bHasOverded = false;
                    for (var iSrcOffset = 0; iSrcOffset < strBuilder.Length; iSrcOffset++)
                    {
                        foreach (var Word in ValidationTextData)
                        {
                            int First = FirstMatched(Word.Src);
                            // This early exit depends on the Src ordering set up by
                            // LoadValidationText.
                            if (strBuilder[iSrcOffset] < Word.Src[First])
                                break;

                            if (strBuilder[iSrcOffset] != Word.Src[First])
                                continue;

                            bool isSpecialCase = Word.Src[0] == '\\';


                            int SizeToReplace = 0;
                            bool bMatched = false;
                            if (!isSpecialCase)
                            {
                                if (iSrcOffset + Word.Src.Length <= strBuilder.Length)
                                {
                                    bMatched = Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), Word.Src, Word.Src.Length, ref SizeToReplace);
                                }
                            }
                            else
                            {
                                if(iSrcOffset + (Word.Src.Length - 1) <= strBuilder.Length)
                                {
                                    bMatched = Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), Word.Src.Substring(1), Word.Src.Length-1, ref SizeToReplace) && (iSrcOffset == 0 || strBuilder[iSrcOffset-1] == ' ' || strBuilder[iSrcOffset-1] == '.' || strBuilder[iSrcOffset-1] == ',' || strBuilder[iSrcOffset-1] == 'n');
                                }
                            }

                            if (!bMatched)
                                continue;

                            uint LastWordValue = Word.Src.Length > 0 ? Word.Src[Word.Src.Length-1] : 0u;
                            uint LastWordDstValue = Word.Dst.Length > 0 ? Word.Dst[Word.Dst.Length - 1] : 0u;

                            // Hangul syllables start at 0xAC00 and repeat every 28 code points for
                            // final consonants, so a zero remainder means no final consonant. For
                            // example, 0xAC01 gives remainder 1, which has one.
                            if (LastWordValue >= 0xAC00 && LastWordValue < 0xD7B0)
                            {
                                //Check Has Footer each Particle
                                var isFooterWork = (LastWordValue - 0xAC00u) % 28 != 0;
                                // A Dst that does not end in Hangul keeps the particle as it is.
                                var isDetFooterWork = LastWordDstValue >= 0xAC00 && LastWordDstValue < 0xD7B0 ? (LastWordDstValue - 0xAC00u) % 28 != 0 : isFooterWork;

                                // When Src and Dst differ in final consonant, the following
                                // particle is switched to the matching form, so the particle
                                // agrees with the new word.
                                if (isFooterWork != isDetFooterWork)
                                {
                                    bool isWorkCase = false;
                                    for (int FX = 0; FX < 7; FX++)
                                    {
                                        string newWord = Word.Src;
                                        if (isFooterWork)
                                        {
                                            newWord += ParticleKorea[FX];
                                        }
                                        else
                                        {
                                            newWord += ParticleJap[FX];
                                        }

                                        string newDstWord = Word.Dst;
                                        if (isDetFooterWork)
                                        {
                                            newDstWord += ParticleKorea[FX];
                                        }
                                        else
                                        {
                                            newDstWord += ParticleJap[FX];
                                        }

                                        if (isSpecialCase)
                                        {
                                            newWord = newWord.Remove(0, 1);
                                        }

                                        int ParticleSizeToReplace = 0;
                                        if (iSrcOffset + newWord.Length <= strBuilder.Length)
                                        {
                                            if (Utils.EqualStringWithWildCard(strBuilder.ToString().Substring(iSrcOffset), newWord, newWord.Length, ref ParticleSizeToReplace))
                                            {
                                                Utils.ReplaceStr(ref strBuilder, iSrcOffset, newDstWord, ParticleSizeToReplace);
                                                iSrcOffset += newDstWord.Length - 1;
                                                bHasOverded = true;
                                                isWorkCase = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (isWorkCase)
                                        break;
                                }
                            }

                            // When no particle form matched, the plain glossary entry is used.
                            // SizeToReplace counts the text characters matched, which for
                            // special-case entries leave out the leading '\\'.
                            Utils.ReplaceStr(ref strBuilder, iSrcOffset, Word.Dst, SizeToReplace);
                            iSrcOffset += Word.Dst.Length - 1;
                            bHasOverded = true;
                            break;
                        }
                    }
                    if (bHasOverded)
                        KV.Value.SetKOR(strBuilder.ToString());
                }
            }
            Console.Write("\n");
        }
        /// <summary>
        /// Parses a CSV into a dictionary keyed by each row's GetKey(). The first line is a header
        /// and is skipped. Commas and newlines inside double quotes stay in the field, and other
        /// commas move to the next column index.
        /// </summary>
        static public void LoadSheet(string TranslateSheetFileName, out Dictionary<string, T> Sheet)
        {
            Sheet = new Dictionary<string, T>();
            var File = new FileStream(TranslateSheetFileName, FileMode.OpenOrCreate);
            if (Utils.IsEOF(File))
            {
                File.Close();
                return;
            }

            {
                byte[] test = new byte[File.Length];
                int tempsize = (int)File.Length;
                File.Read(test, 0, tempsize);
                File.Close();

                int translateCounter = 0;

                int memIter = 0;
                while (memIter < tempsize)
                {
                    if (test[memIter++] == 0xA)
                        break;
                }

                while (memIter < tempsize)
                {
                    T val = new T();
                    int tempIter = 0;

                    bool IsDontRead = false;
                    bool IsDontRead2 = false;
                    byte bytebefore = 0;
                    while (memIter < tempsize)
                    {
                        byte byteRead = test[memIter++];

                        if (IsDontRead2)
                        {
                            // A quote straight after a closing quote is kept as a literal quote
                            // character, and the field stays quoted.
                            IsDontRead2 = false;
                            if (byteRead == 0x22 && !IsDontRead)
                            {
                                IsDontRead = true;
                                val.PushByte(byteRead, tempIter);
                                continue;
                            }
                        }
                        if (byteRead == 0x22 && bytebefore != 0x5c)
                        {
                            IsDontRead2 = true;
                            IsDontRead = !IsDontRead;
                        }
                        else if (byteRead == 0x27 && bytebefore != 0x5c)
                        {
                            // An apostrophe not already preceded by a backslash is stored escaped
                            // as \'.
                            val.PushByte(0x5c, tempIter);
                            val.PushByte(0x27, tempIter);
                        }
                        else if (byteRead == 0x2C)
                        {
                            if (IsDontRead)
                            {
                                val.PushByte(byteRead, tempIter);
                            }
                            else
                            {
                                tempIter++;
                            }
                        }
                        else if (byteRead == 0xA)
                        {
                            if (IsDontRead)
                            {
                                val.PushByte(byteRead, tempIter);
                            }
                            else
                                break;
                        }
                        else if (byteRead == 0xD)
                        {
                            continue;
                        }
                        else
                            val.PushByte(byteRead, tempIter);

                        bytebefore = byteRead;
                    }
                    val.PostRead();
                    try
                    {
                        // A duplicate key throws; the error is printed and the first row is kept.
                        Sheet.Add(val.GetKey(), val);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    if (translateCounter != (int)(memIter / (tempsize * 0.01)))
                    {
                        translateCounter = (int)(memIter / (tempsize * 0.01));
                        Console.Write("\r[ Loading Sheet : ");
                        Console.Write(translateCounter);
                        Console.Write("% ]");
                    }
                }
            }
            Console.Write("\n");
        }
    }
}
