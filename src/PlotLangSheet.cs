using System;
using System.Collections.Generic;
using System.IO;

namespace ArteryGearTranslator;

// Determines Language type for each lines nust need after the first run
// If lang type doesn't exist, line will be parsed first to get lang type, and after Validate and rewrtiting or dumping to a file again, Sheet will say the language
// And the next run will read the lang sheet and correctly understand the Line's language without parsing.

class PlotLangSheet
{
	/// <summary>
	/// Inclusive range of numeric keys whose language always stays CN.
	/// </summary>
	struct ForceCNRange
	{
		public ForceCNRange(int InMin, int InMax)
		{
			min = InMin;
			max = InMax;
		}
		public int min;
		public int max;
	}
	static void LoadForceCNRange(string FileName, ref ForceCNRange[] ForceCNRanges)
	{
		FileStream file = new FileStream(FileName, FileMode.Open);
		while (Utils.IsEOF(file) == false)
		{
			// Each line is "min<TAB>max"; int.Parse throws on a malformed line.
			string minStr = Utils.GetLine(ref file, (byte)'\t', 0);
			string maxStr = Utils.GetLine(ref file, (byte)'\n', (byte)'\r');
			ForceCNRange range = new ForceCNRange(int.Parse(minStr), int.Parse(maxStr));
			Utils.AddElement(ref ForceCNRanges, range);
		}
		file.Close();
	}
	public Dictionary<string, ELangType> LangSheet = new Dictionary<string, ELangType>();
	public string LangSheetFileName = "";
	/// <summary>
	/// Builds the key-to-language map. The order matters: everything starts as CN, non-empty JAP
	/// lines override it, then non-empty KOR lines override that, except for keys inside a
	/// forced-CN range.
	/// </summary>
	public PlotLangSheet(PlotRawSheet CN, PlotRawSheet JAP, ref KORPlotRawSheet KOR, string ForceCNTextFileName, string InLangSheetFileName)
	{
		string[] NotKORKeys = Array.Empty<string>();
		if (InLangSheetFileName.Length > 0)
		{
			LangSheetFileName = InLangSheetFileName;
			FileStream file = new FileStream(LangSheetFileName, FileMode.Open);
			MemoryStream Buffer = new MemoryStream();
			Buffer.SetLength(file.Length);
			file.Read(Buffer.GetBuffer(), 0, (int)file.Length);
			file.Close();
			while (Buffer.Position < Buffer.Length)
			{
				var Key = Utils.ByteToString(Utils.GetLine(ref Buffer, (byte)'\t', 0));
				var Lang = Utils.ByteToString(Utils.GetLine(ref Buffer, (byte)'\n', (byte)'\r'));
				// Keys not marked KOR are collected but not used later here.
				if (!Utils.EqualString("KOR", Lang, false))
				{
					Utils.AddElement(ref NotKORKeys, Key);
				}
			}
		}
		ForceCNRange[] ForceCNRanges = Array.Empty<ForceCNRange>();
		LoadForceCNRange(ForceCNTextFileName, ref ForceCNRanges);
		// Most will be CN
		foreach (var It in CN.KeyLineData)
		{
			LangSheet.Add(It.Key, ELangType.CN);
		}

		// Some may be JAP
		foreach (var It in JAP.KeyLineData)
		{
			if (It.Value.GetContent().Length > 0)
			{
				if (LangSheet.ContainsKey(It.Key))
				{
					// We're required to force the script to CN if the key exists in force cn range
					int idx = int.Parse(It.Key);
					bool bIsForcedCN = false;
					for (uint I = 0; I < ForceCNRanges.Length; I++)
					{
						if (ForceCNRanges[I].min <= idx && idx <= ForceCNRanges[I].max)
						{
							bIsForcedCN = true;
							break;
						}
					}
					if (bIsForcedCN == false)
					{
						LangSheet[It.Key] = ELangType.JAP;
					}
				}
				else
				{
					LangSheet.Add(It.Key, ELangType.JAP);
				}
			}
		}

		// A few will have KOR already
		foreach (var It in KOR.KeyLineData)
		{
			if (It.Value.GetContent().Length > 0)
			{
				if (LangSheet.ContainsKey(It.Key))
				{
					// We're required to force the script to CN if the key exists in force cn range
					int idx = int.Parse(It.Key);
					bool bIsForcedCN = false;
					for (uint I = 0; I < ForceCNRanges.Length; I++)
					{
						if (ForceCNRanges[I].min <= idx && idx <= ForceCNRanges[I].max)
						{
							bIsForcedCN = true;
							break;
						}
					}
					if (bIsForcedCN == false)
					{
						LangSheet[It.Key] = ELangType.KOR;
					}
				}
				else
				{
					LangSheet.Add(It.Key, ELangType.KOR);
				}
			}
		}
	}

	/// <summary>
	/// Writes "key&lt;TAB&gt;lang" lines and rewrites the whole file each time.
	/// </summary>
	public void Dump()
	{
		File.Delete(LangSheetFileName);
		FileStream file = new FileStream(LangSheetFileName, FileMode.Create);

		int I = 0;
		int PrevPercent = 0;
		foreach (var It in LangSheet)
		{
			file.Write(Utils.StringToByte(It.Key));
			file.WriteByte((byte)'\t');
			if (It.Value == ELangType.JAP)
			{
				file.Write(Utils.StringToByte("JAP\n"));
			}
			else if (It.Value == ELangType.KOR)
			{
				file.Write(Utils.StringToByte("KOR\n"));
			}
			else
			{
				file.Write(Utils.StringToByte("CN\n"));
			}
			
			if (PrevPercent != ((++I) * 100 / LangSheet.Count))
			{
				PrevPercent = (I * 100 / LangSheet.Count);
				Console.Write($"\r[ Dumping : {PrevPercent}% ]");
			}
		}
		Console.Write("\n");
		file.Close();
	}
}
