/*
 * Tests the I18n pipeline, both whole and in pieces. The pieces are Lua files of entries
 * ["key"]={id="key",value="text"}, the CSV sheet (Confirmed, Key, LangType, KOR, CN, JAP,
 * KOR_Service, No KOR), glossary validation, and the exclusion and overwrite lists. Each test
 * builds its inputs in a fresh WorkFolder. It then either runs the program through Work.Run or
 * calls one class, and checks the files or rows that result. Load and Check hold the shared setup
 * for the single-class tests.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ArteryGearTranslator.Tests;

/// <summary>
/// xUnit runs tests of one collection one after another, so these never overlap with the others
/// that share service settings such as DEEPL_API_URL.
/// </summary>
[Collection("Service")]
public class I18nTests
{
	/// <summary>
	/// Key and Value go in unescaped, so a quote in Value must already carry its backslash.
	/// </summary>
	static string Entry(string Key, string Value)
	{
		return "[\"" + Key + "\"]={id=\"" + Key + "\",value=\"" + Value + "\"},\n";
	}

	[Fact]
	public void I18nModeWritesTheSheetAndThePatchedFiles()
	{
		var Work = new WorkFolder();
		// ui_keep is excluded and ui_over is overwritten. ui_jp shares 你好 with ui_hello, but it
		// has JAP text, so it is expected as 안녕 rather than 안녕하세요. The missing newline after }
		// must stay missing.
		Work.Write("Source/CN/i18n_1.lua", "I18n_Data_Xls_1={\n" + Entry("ui_hello", "你好") + Entry("ui_world", "世界") + Entry("ui_keep", "勇者") + Entry("ui_over", "魔王") + Entry("ui_jp", "你好") + "}");
		Work.Write("Source/JAP/i18n_1.lua", "I18n_Data_Xls_1={\n" + Entry("ui_jp", "こんにちは") + "}\n");
		Work.Write("Source/TW/i18n_1.lua", "I18n_Data_Xls_1={\n" + Entry("ui_hello", "你好") + "}\n");
		// The KOR file is expected back unchanged as Result/EN/i18n_1.lua.
		string KorSource = "I18n_Data_Xls_1={\n" + Entry("ui_kor", "검") + "}\n";
		Work.Write("Source/KOR/i18n_1.lua", KorSource);
		foreach (var Lang in new[] { "CN", "JAP", "TW", "KOR" })
		{
			Work.Write(Lang + ".txt", "i18n_1.lua");
		}
		Work.Write("validation.tsv", "세계\t월드");
		Work.Write("excluded.txt", "ui_keep");
		Work.Write("overwrite.tsv", "ui_over\tOverwritten");

		Work.Run("I18n", "CN.txt", "JAP.txt", "TW.txt", "KOR.txt", "sheet.csv", "validation.tsv", "excluded.txt", "overwrite.tsv");

		string CN = Work.Read("Result/CN/i18n_1.lua");
		Assert.Contains(Entry("ui_hello", "안녕하세요"), CN);
		Assert.Contains(Entry("ui_world", "월드"), CN);
		Assert.Contains(Entry("ui_keep", "勇者"), CN);
		Assert.Contains(Entry("ui_over", "Overwritten"), CN);
		Assert.Contains(Entry("ui_jp", "안녕"), CN);
		Assert.EndsWith("}", CN);
		Assert.Contains(Entry("ui_jp", "안녕"), Work.Read("Result/JAP/i18n_1.lua"));
		Assert.Contains(Entry("ui_hello", "안녕하세요"), Work.Read("Result/TW/i18n_1.lua"));
		Assert.Equal(KorSource, Work.Read("Result/EN/i18n_1.lua"));
		string[] Rows = File.ReadAllLines(Work.PathOf("sheet.csv"));
		// Seven rows are the header plus six distinct keys: the five CN keys, the excluded ui_keep
		// among them, and ui_kor.
		Assert.Equal(7, Rows.Length);
		Assert.Contains(",\"ui_jp\",\"JAP\",\"안녕\",\"你好\",\"こんにちは\",,", Rows);
	}

	[Fact]
	public void GetLineKeepsTheLastByteWithoutADelimiter()
	{
		var Work = new WorkFolder();
		// The last line has no newline. Sorting by source puts 가 first, so Texts[1] is 다, and its
		// 라 must be read whole.
		Work.Write("validation.tsv", "가\t나\n다\t라");
		Sheet<I18nSheetRowData>.LoadValidationText(Work.PathOf("validation.tsv"), out var Texts);
		Assert.Equal("라", Texts[1].Dst);

		// The first call consumes a and its newline. The second must still return b and },
		// although no delimiter follows them.
		var Stream = new MemoryStream(new byte[] { (byte)'a', (byte)'\n', (byte)'b', (byte)'}' });
		Utils.GetLine(ref Stream, (byte)'\n');
		Assert.Equal(new byte[] { (byte)'b', (byte)'}' }, Utils.GetLine(ref Stream, (byte)'\n'));
	}

	[Fact]
	public void AChangedSourceOfAnotherLengthIsRetranslated()
	{
		var Work = new WorkFolder();
		// The sheet says ui_b was 剑 with KOR 검. The raw CN is now 剑剑, so the old Korean must go
		// and the row is queued again. ui_ab's KOR 剑 is not Korean and is flagged, while ui_a,
		// with no KOR, is not.
		Work.Write("sheet.csv", "Confirmed, Key, LangType, KOR, CN, JAP, KOR_Service, No KOR\n,\"ui_b\",\"CN\",\"검\",\"剑\",,,\n");
		var Sheet = new I18nSheet(Work.PathOf("sheet.csv"), Work.PathOf("validation.tsv"));
		var Raw = new Dictionary<string, I18nLanguageData>
		{
			{ "ui_b", new I18nLanguageData { CN = "剑剑" } },
			{ "ui_a", new I18nLanguageData { CN = "剑" } },
			{ "ui_ab", new I18nLanguageData { CN = "剑", KOR = "剑" } },
		};

		Sheet.CheckNeedTranslate(ref Raw);

		Assert.Equal("", Sheet.Sheet["ui_b"].KOR);
		Assert.Equal("剑剑", Sheet.Sheet["ui_b"].CN);
		Assert.True(Sheet.Sheet["ui_b"].bNeedTranslate);
		Assert.True(Sheet.Sheet["ui_ab"].bIsNotKor_ServiceKorean);
		Assert.False(Sheet.Sheet["ui_a"].bIsNotKor_ServiceKorean);
	}

	[Fact]
	public void ApplySkipsEscapedQuotesInTheValue()
	{
		var Work = new WorkFolder();
		// Apply must step over the backslash-escaped quotes to find the real closing quote, or
		// text after the first escaped quote would survive the replacement.
		var Data = Load(Work, Entry("ui_a", "剑\\\"攻击\\\"剑"));

		// The arguments are the bytes before a key and the character ending it, then the bytes
		// before a value and the character ending it, then the excluded keys.
		Data.Apply(new Dictionary<string, string> { { "ui_a", "검" } }, Utils.StringToByte("\"]={id=\""), '"', Utils.StringToByte("\",value=\""), '"', new Dictionary<string, bool>());
		Data.SaveFile(Work.PathOf("b.lua"), false);

		Assert.Equal("I18n_Data_Xls={\n" + Entry("ui_a", "검") + "}\n", Work.Read("b.lua"));
	}

	[Fact]
	public void AWildCardMatchFailsOnADifferentCharacter()
	{
		var Rows = new Dictionary<string, I18nSheetRowData> { { "k", new I18nSheetRowData { KOR = "세상의 모든 계단" } } };
		// 세 is followed by 상, not 계, so the row must stay as it was although 계 appears later.
		Sheet<I18nSheetRowData>.ValidateSheet(ref Rows, new[] { new ValidationText("세계", "월드") });
		Assert.Equal("세상의 모든 계단", Rows["k"].KOR);

		// Two parameters give nothing for {10}, so the call fails and returns the format
		// unchanged.
		Assert.False(Utils.CompositeFormatText("a{10}", new[] { "x", "y" }, out string Result));
		Assert.Equal("a{10}", Result);
	}

	/// <summary>
	/// Later saves keep the I18n_Data_Xls header and the closing } that this helper writes.
	/// </summary>
	static I18nFileData Load(WorkFolder Work, string Text)
	{
		Work.Write("Source/CN/a.lua", "I18n_Data_Xls={\n" + Text + "}\n");
		var Data = new I18nFileData { FileName = "a.lua" };
		Data.LoadFile(Work.PathOf("Source/CN"));
		return Data;
	}

	[Fact]
	public void CollectKeyTextPairsEachValueWithTheKeyBeforeIt()
	{
		var Texts = new Dictionary<string, string>();
		// The escaped quote ends neither b's value nor the scan, and its backslash is collected as
		// written.
		Load(new WorkFolder(), Entry("a", "1") + Entry("b", "x\\\"y")).CollectKeyText(ref Texts, Utils.StringToByte("\"]={id=\""), '"', Utils.StringToByte("\",value=\""), '"');
		Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x\\\"y" } }, Texts);
	}

	[Fact]
	public void ApplyLeavesExcludedKeysAndKeysWithoutTextAsTheyWere()
	{
		var Work = new WorkFolder();
		var Data = Load(Work, Entry("a", "1") + Entry("b", "2") + Entry("c", "3") + Entry("d", "4"));
		// b's empty text counts as no text and c is excluded, so only a changes. d is absent from
		// Texts and stays too.
		var Texts = new Dictionary<string, string> { { "a", "A" }, { "b", "" }, { "c", "C" } };
		Data.Apply(Texts, Utils.StringToByte("\"]={id=\""), '"', Utils.StringToByte("\",value=\""), '"', new Dictionary<string, bool> { { "c", true } });
		Data.SaveFile(Work.PathOf("b.lua"), false);
		Assert.Equal("I18n_Data_Xls={\n" + Entry("a", "A") + Entry("b", "2") + Entry("c", "3") + Entry("d", "4") + "}\n", Work.Read("b.lua"));
	}

	static I18nSheet Check(string Rows, Dictionary<string, I18nLanguageData> Raw)
	{
		var Work = new WorkFolder();
		Work.Write("sheet.csv", "Confirmed, Key, LangType, KOR, CN, JAP, KOR_Service, No KOR\n" + Rows);
		var Sheet = new I18nSheet(Work.PathOf("sheet.csv"), Work.PathOf("validation.tsv"));
		Sheet.CheckNeedTranslate(ref Raw);
		return Sheet;
	}

	[Fact]
	public void ANewRowTakesCheckedServiceKoreanElseIsQueued()
	{
		// a's KOR 검 is Korean and is taken as it stands. b has JAP and no KOR, so it is queued
		// from Japanese. c's KOR 剣 is not Korean, so it falls back to CN and is queued.
		var Sheet = Check("", new Dictionary<string, I18nLanguageData>
		{
			{ "a", new I18nLanguageData { CN = "剑", KOR = "검" } },
			{ "b", new I18nLanguageData { CN = "剑", JAP = "剣" } },
			{ "c", new I18nLanguageData { CN = "剑", KOR = "剣" } },
		});
		Assert.False(Sheet.Sheet["a"].bNeedTranslate);
		Assert.Equal(ELangType.KOR, Sheet.Sheet["a"].LangType);
		Assert.Equal("검", Sheet.Sheet["a"].KOR);
		Assert.True(Sheet.Sheet["b"].bNeedTranslate);
		Assert.Equal(ELangType.JAP, Sheet.Sheet["b"].LangType);
		Assert.True(Sheet.Sheet["c"].bNeedTranslate);
		Assert.Equal(ELangType.CN, Sheet.Sheet["c"].LangType);
	}

	[Fact]
	public void ChangedServiceTextBecomesTheKoreanOnlyWhenItIsKorean()
	{
		// a's raw KOR is now the Korean 검, so it replaces 칼 and clears the flag. b's raw KOR 剣 is
		// not Korean, so 칼 stays and 剣 goes only to KOR_Service.
		var Sheet = Check(",\"a\",\"CN\",\"칼\",\"剑\",,\"剑\",O\n,\"b\",\"CN\",\"칼\",\"剑\",,,\n", new Dictionary<string, I18nLanguageData>
		{
			{ "a", new I18nLanguageData { CN = "剑", KOR = "검" } },
			{ "b", new I18nLanguageData { CN = "剑", KOR = "剣" } },
		});
		Assert.Equal(ELangType.KOR, Sheet.Sheet["a"].LangType);
		Assert.Equal("검", Sheet.Sheet["a"].KOR);
		Assert.False(Sheet.Sheet["a"].bNeedTranslate);
		Assert.False(Sheet.Sheet["a"].bIsNotKor_ServiceKorean);
		Assert.Equal("칼", Sheet.Sheet["b"].KOR);
		Assert.Equal("剣", Sheet.Sheet["b"].KOR_Service);
		Assert.True(Sheet.Sheet["b"].bIsNotKor_ServiceKorean);
	}

	[Fact]
	public void FailedTranslationsAndChangedJapaneseAreQueuedAgain()
	{
		// a's KOR starts with (Err), the mark CompositeByTranslate leaves on failure, so a is
		// cleared and retried. b's JAP changed from 剣 to 刀, so b is retranslated from Japanese
		// although its CN is the same.
		var Sheet = Check(",\"a\",\"CN\",\"(Err)칼\",\"剑\",,,\n,\"b\",\"CN\",\"칼\",\"剑\",\"剣\",,\n", new Dictionary<string, I18nLanguageData>
		{
			{ "a", new I18nLanguageData { CN = "剑" } },
			{ "b", new I18nLanguageData { CN = "剑", JAP = "刀" } },
		});
		Assert.Equal("", Sheet.Sheet["a"].KOR);
		Assert.True(Sheet.Sheet["a"].bNeedTranslate);
		Assert.Equal(ELangType.JAP, Sheet.Sheet["b"].LangType);
		Assert.Equal("", Sheet.Sheet["b"].KOR);
		Assert.True(Sheet.Sheet["b"].bNeedTranslate);
	}

	[Fact]
	public void ApplySheetPrefersOverwriteThenKoreanThenServiceThenJapaneseThenChinese()
	{
		var Work = new WorkFolder();
		var Data = Load(Work, Entry("a", "") + Entry("b", "") + Entry("c", "") + Entry("d", "") + Entry("e", ""));
		// From a to e each row lacks one more source: a has an overwrite, b has KOR, c has
		// KOR_Service at best, d has JAP at best and e has only CN.
		Work.Write("sheet.csv", "Confirmed, Key, LangType, KOR, CN, JAP, KOR_Service, No KOR\n,\"a\",,\"K\",\"C\",\"J\",\"S\",\n,\"b\",,\"K\",\"C\",\"J\",\"S\",\n,\"c\",,,\"C\",\"J\",\"S\",\n,\"d\",,,\"C\",\"J\",,\n,\"e\",,,\"C\",,,\n");
		Work.Write("overwrite.tsv", "a\tO\n");
		var Sheet = new I18nSheet(Work.PathOf("sheet.csv"), Work.PathOf("validation.tsv"));

		Sheet.ApplySheet(Work.Root + "\\Result\\CN", new[] { Data }, null, new Dictionary<string, bool>(), Work.PathOf("overwrite.tsv"));

		Assert.Equal("I18n_Data_Xls={\n" + Entry("a", "O") + Entry("b", "K") + Entry("c", "S") + Entry("d", "J") + Entry("e", "C") + "}\n", Work.Read("Result/CN/a.lua"));
	}
}
