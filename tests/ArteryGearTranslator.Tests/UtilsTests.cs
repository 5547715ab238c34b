/*
 * Tests Utils' text helpers: format splitting and rebuilding, wildcard matching, tag spans, file
 * naming and loader cleanup. SheetTests covers the CSV round trip and glossary validation through
 * ValidateSheet, with its Korean particle switching. The Validate helper runs one row against a
 * fixed three-entry glossary.
 */
using System.Collections.Generic;
using Xunit;

namespace ArteryGearTranslator.Tests;

public class UtilsTests
{
	[Fact]
	public void GenerateFormatTextNumbersEachRun()
	{
		string[] Params = new string[0];
		// Each run becomes a numbered slot: the number 1,000, the existing {0}, and the whole
		// color tag. A space is put before the tag's slot.
		Utils.GenerateFormatText("Deal 1,000 to{0}<color=red>all</color>", out string Format, ref Params);
		Assert.Equal("Deal {0} to{1} {2}", Format);
		Assert.Equal(new[] { "1,000", "{0}", "<color=red>all</color>" }, Params);
	}

	[Fact]
	public void CompositeByTranslateRebuildsOrMarksTheError()
	{
		var Pieces = new Dictionary<string, string> { { "攻击{0}", "공격{0}" }, { "10", "10" } };
		// 攻击10 splits into 攻击{0} and 10, and the translated pieces rebuild 공격10.
		Assert.Equal("공격10", Utils.CompositeByTranslate("攻击10", Pieces));

		Pieces.Remove("10");
		// With no piece for 10, the result carries an (Err) prefix and the (Src) source after a
		// literal \n.
		Assert.Equal("(Err)공격10\\n(Src)攻击10", Utils.CompositeByTranslate("攻击10", Pieces));
	}

	[Fact]
	public void WildCardSkipsUpToTheNextCharacter()
	{
		int Size = 0;
		Assert.True(Utils.EqualStringWithWildCard("abbcd", "a*c", 3, ref Size));
		// Size 4 covers a, the skipped bb and c.
		Assert.Equal(4, Size);
	}

	[Fact]
	public void IsTagOpenEndsASpriteAtItsOwnBracketAndOtherTagsAtTheirClosingTag()
	{
		int End = 0;
		Assert.True(Utils.IsTagOpen("<sprite=1>ab", 0, ref End));
		// 10 is just past the sprite's >. For color, 21 is just past </color>, and for the
		// unclosed tag, 20 is the text's length.
		Assert.Equal(10, End);
		Assert.True(Utils.IsTagOpen("<color=red>ab</color>c", 0, ref End));
		Assert.Equal(21, End);
		Assert.True(Utils.IsTagOpen("<color=red>ab</color", 0, ref End));
		Assert.Equal(20, End);
		// A b tag is not treated as open.
		Assert.False(Utils.IsTagOpen("<b>ab</b>", 0, ref End));
	}

	[Fact]
	public void DecryptFileTakesTheDataNameAndReadsBackWhatDumpToWrote()
	{
		string Root = new WorkFolder().Root;
		// The number after the table name becomes the suffix, a header without one gives 0, and an
		// unknown header gives an empty name.
		var Cases = new Dictionary<string, string> { { "Plot_Data_Xls_3={\nx\n", "Plot__3" }, { "I18n_Data_Xls={\n", "I18n__0" }, { "Other={\n", "" } };
		foreach (var Case in Cases)
		{
			Utils.DumpTo(Root + "\\a.lua", true, Utils.StringToByte(Case.Key));
			byte[] Buffer = new byte[0];
			string Name = "";
			Utils.DecryptFile(Root, "a.lua", ref Buffer, ref Name);
			Assert.Equal(Case.Value, Name);
			Assert.Equal(Case.Key, Utils.ByteToString(Buffer));
		}
	}

	[Fact]
	public void LoaderSheetsDropAMissingFileAndRewriteTheLoaderWithoutIt()
	{
		var Work = new WorkFolder();
		Work.Write("Source/CN/i18n_1.lua", "I18n_Data_Xls_1={\n}\n");
		Work.Write("Source/CN/plot_1.lua", "Plot_Data_Xls_1={\n}\n");
		// missing.lua is never written, so each loader keeps one file and rewrites its list
		// without the missing one.
		Work.Write("i18n.txt", "i18n_1.lua\nmissing.lua\n");
		Work.Write("plot.txt", "plot_1.lua\nmissing.lua\n");
		var I18n = new I18nRawSheet(Work.PathOf("i18n.txt"), Work.PathOf("Source/CN"));
		var Plot = new PlotRawSheet(Work.PathOf("plot.txt"), Work.PathOf("Source/CN"));
		Assert.Equal("i18n_1.lua", Assert.Single(I18n.Files).FileName);
		Assert.Equal("plot_1.lua", Assert.Single(Plot.Files).FileName);
		Assert.Equal("i18n_1.lua\n", Work.Read("i18n.txt"));
		Assert.Equal("plot_1.lua\n", Work.Read("plot.txt"));
	}
}

public class SheetTests
{
	[Fact]
	public void LoadSheetReadsBackWhatDumpWrote()
	{
		var Work = new WorkFolder();
		// The quoted source holds a comma and a newline. After the round trip, the apostrophe in
		// it's comes back escaped with a backslash.
		Work.Write("s.csv", "Confirmed, Key, Source, KOR\nO,\"k\",\"a,b\nc\",\"it's\"\n");
		var Sheet = new PlotContentSheet(Work.PathOf("s.csv"), Work.PathOf("v.tsv"));
		Sheet.Dump(Work.PathOf("s.csv"));
		Sheet = new PlotContentSheet(Work.PathOf("s.csv"), Work.PathOf("v.tsv"));

		var Row = Assert.Single(Sheet.Sheet).Value;
		Assert.True(Row.bConfirm);
		Assert.Equal("a,b\nc", Row.Src);
		Assert.Equal("it\\'s", Row.KOR);
	}

	[Fact]
	public void LoadSheetReadsEmptyAndDoubledQuotes()
	{
		var Work = new WorkFolder();
		// An empty quoted field reads as empty, and doubled quotes read as one quote.
		Work.Write("s.csv", "Confirmed, Key, Source, KOR\n,\"1\",\"\",\"a\"\n,\"2\",\"say \"\"hi, you\"\"\",\"b\"\n");
		var Sheet = new PlotContentSheet(Work.PathOf("s.csv"), Work.PathOf("v.tsv"));
		Assert.Equal(new[] { "", "a", "say \"hi, you\"", "b" }, new[] { Sheet.Sheet["1"].Src, Sheet.Sheet["1"].KOR, Sheet.Sheet["2"].Src, Sheet.Sheet["2"].KOR });
	}

	[Fact]
	public void LoadValidationTextSortsBySource()
	{
		var Work = new WorkFolder();
		Work.Write("v.tsv", "나\t2\n가\t1\n");
		Sheet<PlotNameSheetRowData>.LoadValidationText(Work.PathOf("v.tsv"), out var Texts);
		Assert.Equal(new[] { "가", "나" }, System.Array.ConvertAll(Texts, Text => Text.Src));
	}

	static string Validate(string KOR, bool bConfirm = false)
	{
		var Rows = new Dictionary<string, PlotNameSheetRowData> { { "k", new PlotNameSheetRowData { KOR = KOR, bConfirm = bConfirm } } };
		var Glossary = new[] { new ValidationText("사과", "사람"), new ValidationText("세계", "월드"), new ValidationText("수박", "과자") };
		Sheet<PlotNameSheetRowData>.ValidateSheet(ref Rows, Glossary);
		return Rows["k"].KOR;
	}

	[Fact]
	public void ValidateSheetReplacesWordsAndSwitchesTheParticle()
	{
		Assert.Equal("월드 평화", Validate("세계 평화"));
		// The particle follows the new word: 사과를 and 사과가 become 사람을 and 사람이 after the consonant
		// ending, and 수박과 becomes 과자와.
		Assert.Equal("사람을 먹고 사람이 온다", Validate("사과를 먹고 사과가 온다"));
		Assert.Equal("과자와 과자로", Validate("수박과 수박으로"));
	}

	[Fact]
	public void ValidateSheetTakesWordStartEntriesInCodeOrderAndEachPositionOnce()
	{
		var Work = new WorkFolder();
		// The backslash entry matches 세계 only at a word start, so 신세계 stays. The 을 written for 사람
		// is not changed again by the later 을 entry.
		Work.Write("v.tsv", "~\tx\na\tb\n\\세계\t월드\n사과\t사람\n을\t를\n");
		Sheet<PlotNameSheetRowData>.LoadValidationText(Work.PathOf("v.tsv"), out var Glossary);
		var Rows = new Dictionary<string, PlotNameSheetRowData> { { "k", new PlotNameSheetRowData { KOR = "a 세계 신세계 사과를" } } };
		Sheet<PlotNameSheetRowData>.ValidateSheet(ref Rows, Glossary);
		Assert.Equal("b 월드 신세계 사람을", Rows["k"].KOR);
	}

	[Fact]
	public void ValidateSheetLeavesConfirmedRowsAlone()
	{
		Assert.Equal("세계 평화", Validate("세계 평화", true));
	}
}
