/*
 * Keeps the plot-content translation sheet, whose rows are keyed by line key and hold source text,
 * Korean text and a confirm flag. The constructor loads the sheet and the validation text.
 * CheckNeedTranslate compares rows with the current raw lines and flags missing or stale
 * translations. Translate sends flagged non-ASCII sources to TranslateKorean in batches of 25 and
 * writes the results back, and Dump rewrites the CSV. Translate acts only on rows flagged by
 * CheckNeedTranslate.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ArteryGearTranslator;

class PlotContentSheetRowData : IRowData
{
	public bool bConfirm;
	byte[] KeyBuilder = Array.Empty<byte>();
	byte[] SrcBuilder = Array.Empty<byte>();
	byte[] KORBuilder = Array.Empty<byte>();
	public string Key = "";
	public string Src = "";
	public string KOR = "";
	public bool bNeedTranslate;
	public void PushByte(byte Byte, int Index)
	{
		// Column 0 is a flag set by any byte. Columns 1 to 3 collect key, source and KOR bytes
		// until PostRead decodes them.
		switch (Index)
		{
			case 0:
				{
					bConfirm = true; break;
				}
			case 1:
				{
					Utils.AddByteToArray(ref KeyBuilder, Byte); break;
				}
			case 2:
				{
					Utils.AddByteToArray(ref SrcBuilder, Byte); break;
				}
			case 3:
				{
					Utils.AddByteToArray(ref KORBuilder, Byte); break;
				}
		}
	}
	public string GetKey()
	{
		return Key;
	}
	public void PostRead()
	{
		Key = Utils.ByteToString(KeyBuilder);
		Src = Utils.ByteToString(SrcBuilder);
		KOR = Utils.ByteToString(KORBuilder);

		KeyBuilder = Array.Empty<byte>();
		SrcBuilder = Array.Empty<byte>();
		KORBuilder = Array.Empty<byte>();
	}
	public bool NeedValidate()
	{
		return KOR.Length > 0 && bConfirm == false;
	}
	public string GetKOR()
	{
		return KOR;
	}
	public void SetKOR(string kor)
	{
		KOR = kor;
	}
}

class PlotContentSheet
{
	public Dictionary<string, PlotContentSheetRowData> Sheet;
	public ValidationText[] ValidationTextData;
	public PlotContentSheet(string TranslateSheetFileName, string ValidationTextFileName)
	{
		Sheet<PlotContentSheetRowData>.LoadValidationText(ValidationTextFileName, out ValidationTextData);
		Sheet<PlotContentSheetRowData>.LoadSheet(TranslateSheetFileName, out Sheet);
	}
	// Mark the content that has to be translated
	// Check the difference between emuerated content line datas in this run to the content lines stored in Sheet.
	// TranslateSheet blow is not the parameter because we need to check PlotRawSheet even though TranslateSheetFileName doesn't exists.
	public void CheckNeedTranslate(PlotRawSheet RawSheet)
	{
		// Check existing Key
		foreach (var It in RawSheet.KeyLineData)
		{
			if (Sheet.ContainsKey(It.Key))
			{
				// KOR translation string doesn't exist, so inject to this collection
				if(Sheet[It.Key].KOR.Length == 0)
				{
					Sheet[It.Key].bNeedTranslate = true;
				}
				// A stored translation for which Utils.Contains returns 0 against
				// Utils.ErrorString is discarded and retranslated.
				if(Utils.Contains(Sheet[It.Key].KOR, Utils.ErrorString,false)==0)
				{
					Sheet[It.Key].KOR = "";
					Sheet[It.Key].bNeedTranslate = true;
				}
				// A changed source clears the old translation and takes the new text. bConfirm is
				// left as it was.
				if(Utils.EqualString(Sheet[It.Key].Src, It.Value.GetContent(),false) == false)
				{
					Sheet[It.Key].KOR = "";
					Sheet[It.Key].Src = It.Value.GetContent();
					Sheet[It.Key].bNeedTranslate = true;
				}
			}
			else
			{
				// KEY not exist. Let's make new one.
				PlotContentSheetRowData newData = new PlotContentSheetRowData();
				newData.Key = It.Key;
				newData.Src = It.Value.GetContent();
				newData.bNeedTranslate = true;
				Sheet.Add(It.Key, newData);
			}
		}
	}
	// Collect all unique strings first, then translate them in batches
	public void Translate(ELangType LangType)
	{
		Dictionary<string, string> CollectedStr = new Dictionary<string, string>();

		// Collect strings to translate
		int I = 0;
		int PrevPercent = 0;
		foreach (var It in Sheet)
		{
			if (It.Value.bNeedTranslate)
			{
				// ASCII-only sources are copied straight into KOR and never sent. Other sources
				// are collected once each, so rows sharing a source share one request.
				if(Utils.IsASCIIText(It.Value.Src) == true)
				{
					It.Value.KOR = It.Value.Src;
				}
				else if (!CollectedStr.ContainsKey(It.Value.Src))
				{
					CollectedStr.Add(It.Value.Src, "");
				}
			}
			// Progress prints only when the integer percent changes. With 200 rows, the third row
			// gives 3 * 100 / 200 = 1%.
			if (PrevPercent != ((++I) * 100 / Sheet.Count))
			{
				PrevPercent = (I * 100 / Sheet.Count);
				Console.Write($"\r[ Collecting Text : {PrevPercent}% ]");
			}
		}

		Console.Write("\n");
		// Translate
		I = 0;
		int MaxI = CollectedStr.Count;
		Dictionary<string, string> PendingList = new Dictionary<string, string>();
		Dictionary<string, string> TranslatedList = new Dictionary<string, string>();
		// One percent of the source count, at least 1. With 250 sources progress is logged every 2
		// items; with 50 sources, 0.5 truncates to 0, so every item is logged.
		int LogDivideCount = (int)(MaxI * 0.01f);
		if (LogDivideCount == 0)
		{
			LogDivideCount = 1;
		}
		// Any language other than CN selects the JAP source location.
		TranslateKorean.GLoc = LangType == ELangType.CN ? ESrcLoc.CN : ESrcLoc.JAP;
		foreach (var It in CollectedStr)
		{
			if (It.Value.Length == 0)
			{
				if(Utils.IsASCIIText(It.Key) == true)
				{
					TranslatedList.Add(It.Key, It.Key);
				}
				else{
					PendingList.Add(It.Key, "");
				}
			}
			// A batch is flushed when it reaches 25 entries or at the last source, so 60 sources
			// give batches of 25, 25 and 10.
			if (++I == MaxI || PendingList.Count == 25)
			{
				Console.Write($"\r[ Translating : {I} / {MaxI} ]");
				// TranslateKorean writes into the PendingList instance it is given, so the loop
				// below reads translated values from it. A failed source comes back as an empty
				// string.
				TranslateKorean Translator = new TranslateKorean(PendingList);
				Translator.TranslateToKor();

				// Inject to the CollectedStr that should be serialized
				foreach (var It2 in PendingList)
				{
					TranslatedList.Add(It2.Key, It2.Value);
				}
				PendingList.Clear();
			}
			else if (I % LogDivideCount == 0)
			{
				Console.Write($"\r[ Translating : {I} / {MaxI} ]");
			}
		}
		Console.Write("\n");

		// Inject into Sheet
		foreach (var It in Sheet)
		{
			// ASCII sources got their KOR earlier and are absent from TranslatedList, so those
			// rows are skipped here.
			if (It.Value.bNeedTranslate && TranslatedList.ContainsKey(It.Value.Src))
			{
				It.Value.KOR = TranslatedList[It.Value.Src];
			}
		}
	}

	public void ValidateText()
	{
		Sheet<PlotContentSheetRowData>.ValidateSheet(ref Sheet, ValidationTextData);
	}

	/// <summary>
	/// Writes CSV with quoted, non-empty cells; quotes inside the text are doubled.
	/// </summary>
	public void Dump(string TranslateSheetFileName)
	{
		File.Delete(TranslateSheetFileName);
		FileStream file = new FileStream(TranslateSheetFileName, FileMode.Create);
		file.Write(Utils.StringToByte("Confirmed, Key, Source, KOR\n"));
		int I = 0;
		int PrevPercent = 0;
		foreach (var It in Sheet)
		{
			// A confirmed row writes the Utils.O byte in the first column. An unconfirmed row
			// leaves that column empty.
			if (It.Value.bConfirm)
				file.WriteByte(Utils.O);
			file.WriteByte(Utils.COMMA);
			if (It.Value.Key.Length > 0)
			{
				file.WriteByte(Utils.QUOTE);
				file.Write(Utils.StringToByte(It.Value.Key));
				file.WriteByte(Utils.QUOTE);
			}
			file.WriteByte(Utils.COMMA);
			if (It.Value.Src.Length > 0)
			{
				file.WriteByte(Utils.QUOTE);
				file.Write(Utils.StringToByte(Utils.EscapeQuote(It.Value.Src)));
				file.WriteByte(Utils.QUOTE);
			}
			file.WriteByte(Utils.COMMA);
			if (It.Value.KOR.Length > 0)
			{
				file.WriteByte(Utils.QUOTE);
				file.Write(Utils.StringToByte(Utils.EscapeQuote(It.Value.KOR)));
				file.WriteByte(Utils.QUOTE);
			}
			file.WriteByte(Utils.NEXTLINE);
			
			if (PrevPercent != ((++I) * 100 / Sheet.Count))
			{
				PrevPercent = (I * 100 / Sheet.Count);
				Console.Write($"\r[ Dumping : {PrevPercent}% ]");
			}
			
		}
		Console.Write("\n");
		file.Close();
	}
}
