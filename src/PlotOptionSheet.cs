/*
 * Reuses the name sheet for choice options: rows are keyed by option text and are added from every
 * option of every keyed raw line.
 */
using System.Collections.Generic;

namespace ArteryGearTranslator
{
    class PlotOptionSheetRowData : PlotNameSheetRowData
    {
        public PlotOptionSheetRowData()
        {

        }
    }
    class PlotOptionSheet : PlotNameSheet
    {
        public PlotOptionSheet(string TranslateSheetFileName, string ValidationTextFileName) : base(TranslateSheetFileName, ValidationTextFileName)
        {
        }
        /// <summary>
        /// Declared with new, so this version runs only through a PlotOptionSheet-typed reference;
        /// through a PlotNameSheet reference the base name scan runs instead.
        /// </summary>
        public new void CheckNeedTranslate(PlotRawSheet RawSheet)
        {
            foreach (KeyValuePair<string, PlotLineData> LineData in RawSheet.KeyLineData)
            {
                string[] Options = LineData.Value.GetOptions();
                for (int i = 0; i < Options.Length; i++)
                {
                    if (Sheet.ContainsKey(Options[i]) == false)
                    {
                        PlotOptionSheetRowData Data = new PlotOptionSheetRowData();
                        Data.Src = Options[i];
                        Sheet.Add(Options[i], Data);
                    }
                }
            }
        }
    }
}
