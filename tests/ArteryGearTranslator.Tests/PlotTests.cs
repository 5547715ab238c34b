/*
 * Tests the Plot pipeline, both whole and in pieces. Plot files hold lines with a numeric id,
 * labelName, labelContent and optional options. Each line takes its text from CN, JAP or KOR,
 * following a force list and a Korean check file. Content, name and option sheets translate the
 * sources per language. The Raw helper writes a source folder and loader list for one language,
 * then loads them as that language's raw sheet.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ArteryGearTranslator.Tests;

[Collection("Service")]
public class PlotTests
{
	/// <summary>
	/// The id is written unquoted, and Options are placed right after labelContent.
	/// </summary>
	static string Line(int Key, string Name, string Content, string Options = "")
	{
		return "[\"" + Key + "\"]={id=" + Key + ",labelName=\"" + Name + "\",labelContent=\"" + Content + "\"" + Options + "},\n";
	}

	[Fact]
	public void PlotModeTakesEachLineFromItsChosenLanguage()
	{
		var Work = new WorkFolder();
		// TW repeats CN. JAP covers 1002 and 1003, and KOR covers 1001, 1003 and 1004, but KOR's
		// 1001 is Chinese.
		string CNSource = "Plot_Data_Xls_1={\n" + Line(1001, "张三", "你好", ",option1=\"是\",option2=\"否\"") + Line(1002, "张三", "世界") + Line(1003, "魔王", "勇者") + Line(1004, "张三", "攻击") + "}";
		Work.Write("Source/CN/plot_1.lua", CNSource);
		Work.Write("Source/TW/plot_1.lua", CNSource);
		Work.Write("Source/JAP/plot_1.lua", "Plot_Data_Xls_1={\n" + Line(1002, "魔王", "こんにちは") + Line(1003, "魔王", "世界の") + "}\n");
		Work.Write("Source/KOR/plot_1.lua", "Plot_Data_Xls_1={\n" + Line(1001, "张三", "你好") + Line(1003, "마왕", "마왕이다") + Line(1004, "장삼", "공격하라") + "}\n");
		foreach (var Lang in new[] { "CN", "JAP", "TW", "KOR" })
		{
			Work.Write(Lang + ".txt", "plot_1.lua");
		}
		Work.Write("validation.tsv", "세계\t월드");
		Work.Write("force.tsv", "1003\t1003");
		Work.Write("korcheck.tsv", "");
		Work.Write("PlotSelectSheet.tsv", "");
		// The arguments are the mode, the CN and JAP loaders, validation, then the content, name
		// and option sheets for CN and then for JAP, the force list, the TW and KOR loaders, and
		// the Korean check file.
		string[] Args = { "Plot", "CN.txt", "JAP.txt", "validation.tsv", "content.csv", "name.csv", "option.csv", "jcontent.csv", "jname.csv", "joption.csv", "force.tsv", "TW.txt", "KOR.txt", "korcheck.tsv" };

		Work.Run(Args);

		string[] Expected =
		{
			"Plot_Data_Xls_1={",
			Line(1001, "장삼", "안녕하세요", ",option1=\"예\",option2=\"아니요\"").TrimEnd(),
			Line(1002, "마왕", "안녕").TrimEnd(),
			Line(1003, "마왕", "용사").TrimEnd(),
			Line(1004, "장삼", "공격하라").TrimEnd(),
			"}",
		};
		Assert.Equal(Expected, File.ReadAllLines(Work.PathOf("Result/CN/plot_1.lua")));
		// 1001 falls back to CN because its KOR text is not Korean. 1002 takes JAP, and 1003 is
		// forced to CN. 1004 takes KOR, whose text and name are copied untranslated.
		Assert.Equal("1001\tCN\n1002\tJAP\n1003\tCN\n1004\tKOR\n", Work.Read("PlotSelectSheet.tsv"));
		Assert.Equal("1001\t你好\tO\n1003\t마왕이다\t\n1004\t공격하라\t\n", Work.Read("korcheck.tsv"));
		// The CN sheet lists 1002 though that line came from JAP.
		Assert.Contains(",\"1002\",\"世界\",\"월드\"\n", Work.Read("content.csv"));
		Assert.Equal("Confirmed, Source, KOR\n,\"张三\",\"장삼\"\n,\"魔王\",\"마왕\"\n", Work.Read("name.csv"));
		Assert.Equal("Confirmed, Source, KOR\n,\"是\",\"예\"\n,\"否\",\"아니요\"\n", Work.Read("option.csv"));
		Assert.Contains(",\"1003\",\"世界の\",\"월드의\"\n", Work.Read("jcontent.csv"));
		Assert.Equal("Confirmed, Source, KOR\n,\"魔王\",\"마왕\"\n", Work.Read("jname.csv"));
		Assert.Equal("Confirmed, Source, KOR\n", Work.Read("joption.csv"));

		// The row is confirmed with hand-written Korean. The next run must keep it as written,
		// with 세계 not turned into 월드, and put it in the output.
		Work.Write("content.csv", Work.Read("content.csv").Replace(",\"1001\",\"你好\",\"안녕하세요\"", "O,\"1001\",\"你好\",\"세계 반가워요\""));
		Work.Run(Args);

		Assert.Contains("O,\"1001\",\"你好\",\"세계 반가워요\"\n", Work.Read("content.csv"));
		Assert.Contains("labelContent=\"세계 반가워요\"", Work.Read("Result/CN/plot_1.lua"));
	}

	[Fact]
	public void PlotLineDataReadsAndSetsItsFields()
	{
		// The trailing comma is removed, so MakeEndline must restore it along with the newline.
		var Data = new PlotLineData { Line = Utils.StringToByte(Line(7, "A", "x\\\"y", ",option1=\"o1\",option2=\"o2\"").Replace("},", "}")) };
		Assert.Equal("7", Data.GetKey());
		Assert.Equal("A", Data.GetName());
		Assert.Equal("x\\\"y", Data.GetContent());
		Assert.Equal(new[] { "o1", "o2" }, Data.GetOptions());

		Data.SetName("B");
		Data.SetContent("Z");
		Data.SetOption("P", 2);
		Data.MakeEndline();
		Assert.Equal(Line(7, "B", "Z", ",option1=\"o1\",option2=\"P\""), Utils.ByteToString(Data.Line));
	}

	static PlotRawSheet Raw(WorkFolder Work, string Lang, string Lines)
	{
		Work.Write("Source/" + Lang + "/p.lua", "Plot_Data_Xls_1={\n" + Lines + "}\n");
		Work.Write("Source/" + Lang + "/q.lua", "Other_Data_Xls={\n}\n");
		// q.lua holds no plot table, and the KOR test expects the loader list rewritten without
		// it.
		Work.Write(Lang + ".txt", "p.lua\nq.lua\n");
		if (Lang == "KOR")
		{
			return new KORPlotRawSheet(Work.PathOf("KOR.txt"), Work.PathOf("korcheck.tsv"), Work.PathOf("Source/KOR"));
		}
		return new PlotRawSheet(Work.PathOf(Lang + ".txt"), Work.PathOf("Source/" + Lang));
	}

	[Fact]
	public void KoreanLinesThatAreNotKoreanAreMarkedAndDropped()
	{
		var Work = new WorkFolder();
		// Key 3 is already marked O and is dropped, although 검 is Korean. Key 1 is marked on this
		// load, which leaves only key 2.
		Work.Write("korcheck.tsv", "3\t검\tO\n");
		var KOR = Raw(Work, "KOR", Line(1, "", "你好") + Line(2, "", "안녕") + Line(3, "", "검"));
		Assert.Equal(new[] { "2" }, KOR.KeyLineData.Keys);
		Assert.Equal("1\t你好\tO\n2\t안녕\t\n3\t검\tO\n", Work.Read("korcheck.tsv"));
		Assert.Equal("p.lua\n", Work.Read("KOR.txt"));
	}

	[Fact]
	public void PlotLangSheetChoosesEachLinesLanguage()
	{
		var Work = new WorkFolder();
		Work.Write("korcheck.tsv", "");
		Work.Write("force.tsv", "4\t4\n");
		Work.Write("select.tsv", "");
		var CN = Raw(Work, "CN", Line(1, "", "一") + Line(2, "", "二") + Line(3, "", "三") + Line(4, "", "四"));
		var JAP = Raw(Work, "JAP", Line(2, "", "に") + Line(3, "", "さん") + Line(4, "", "よん") + Line(5, "", "ご"));
		var KOR = (KORPlotRawSheet)Raw(Work, "KOR", Line(3, "", "삼") + Line(4, "", "사"));

		// Key 1 exists only in CN, 2 in CN and JAP, and 3 in all three. Key 4 is in all three but
		// forced to CN, and 5 is only in JAP.
		new PlotLangSheet(CN, JAP, ref KOR, Work.PathOf("force.tsv"), Work.PathOf("select.tsv")).Dump();

		Assert.Equal("1\tCN\n2\tJAP\n3\tKOR\n4\tCN\n5\tJAP\n", Work.Read("select.tsv"));
	}

	[Fact]
	public void ContentSheetRetranslatesAChangedSourceAndCopiesAscii()
	{
		var Work = new WorkFolder();
		Work.Write("content.csv", "Confirmed, Key, Source, KOR\n,\"1\",\"你好\",\"안녕\"\n,\"2\",\"勇者\",\"용사님\"\n");
		var Sheet = new PlotContentSheet(Work.PathOf("content.csv"), Work.PathOf("validation.tsv"));
		// Key 1 changed from 你好 to 世界 at the same length, so it is cleared and queued. Key 2 keeps
		// 용사님, and key 3 is new.
		Sheet.CheckNeedTranslate(Raw(Work, "CN", Line(1, "", "世界") + Line(2, "", "勇者") + Line(3, "", "OK")));
		Assert.Equal("", Sheet.Sheet["1"].KOR);
		Assert.True(Sheet.Sheet["1"].bNeedTranslate);
		Assert.False(Sheet.Sheet["2"].bNeedTranslate);

		Sheet.Translate(ELangType.CN);

		// No validation file is written here, so 世界 stays 세계. The ASCII OK is copied rather than
		// translated.
		Assert.Equal(new[] { "세계", "용사님", "OK" }, Sheet.Sheet.Values.Select(Row => Row.KOR));
	}

	[Fact]
	public void NameSheetTranslatesOnlyNewNamesAndOptionSheetKeysByOption()
	{
		var Work = new WorkFolder();
		Work.Write("name.csv", "Confirmed, Source, KOR\n,\"张三\",\"장씨\"\n");
		var Raws = Raw(Work, "CN", Line(1, "张三", "", ",option1=\"是\",option2=\"否\"") + Line(2, "魔王", "") + Line(3, "Bob", ""));
		var Names = new PlotNameSheet(Work.PathOf("name.csv"), Work.PathOf("validation.tsv"));
		// 张三 keeps its 장씨. 魔王 is new and is translated, while Bob is ASCII and is copied.
		Names.CheckNeedTranslate(Raws);
		Names.Translate(ELangType.CN);
		Assert.Equal(new[] { "장씨", "마왕", "Bob" }, Names.Sheet.Values.Select(Row => Row.KOR));

		var Options = new PlotOptionSheet(Work.PathOf("option.csv"), Work.PathOf("validation.tsv"));
		Options.CheckNeedTranslate(Raws);
		Assert.Equal(new[] { "是", "否" }, Options.Sheet.Keys);
	}
}
