/*
 * Merges the CN, JAP and KOR key/text maps into one I18nLanguageData per key, so later steps can
 * compare the three texts side by side. A key missing from one of the maps keeps an empty string
 * for that language.
 */
using System.Collections.Generic;

namespace ArteryGearTranslator
{
    class I18nLanguageData
    {
        public string CN = "";
        public string JAP = "";
        public string KOR = "";
    }
    class I18nRawSumSheet
    {
        public Dictionary<string /* Key */, I18nLanguageData> SumSheet;
        public I18nRawSumSheet(I18nRawSheet CN, I18nRawSheet JAP, I18nRawSheet KOR)
        {
            SumSheet = new Dictionary<string, I18nLanguageData>();

            // The CN pass can use Add because SumSheet starts empty and dictionary keys are
            // unique. The JAP and KOR passes fill an existing record or create one, so a key found
            // only in KOR gets a record whose CN and JAP stay empty.
            foreach (var i in CN.KeyTextData)
            {
                I18nLanguageData Data = new I18nLanguageData();
                Data.CN = i.Value;
                SumSheet.Add(i.Key, Data);
            }

            foreach (var i in JAP.KeyTextData)
            {
                if (SumSheet.ContainsKey(i.Key))
                {
                    SumSheet[i.Key].JAP = i.Value;
                }
                else
                {
                    I18nLanguageData Data = new I18nLanguageData();
                    Data.JAP = i.Value;
                    SumSheet.Add(i.Key, Data);
                }
            }

            foreach (var i in KOR.KeyTextData)
            {
                if (SumSheet.ContainsKey(i.Key))
                {
                    SumSheet[i.Key].KOR = i.Value;
                }
                else
                {
                    I18nLanguageData Data = new I18nLanguageData();
                    Data.KOR = i.Value;
                    SumSheet.Add(i.Key, Data);
                }
            }
        }
    }
}
