/*
 * Sends single texts through TranslateKorean against the service and checks how markup, symbols
 * and failures come back. It also checks which texts MassFilterKorean keeps.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace ArteryGearTranslator.Tests;

[Collection("Service")]
public class TranslateTests
{
	static string Translate(string Text)
	{
		// The map starts with an empty value for the text, and TranslateToKor fills it in.
		var Map = new Dictionary<string, string> { { Text, "" } };
		TranslateKorean.GLoc = ESrcLoc.CN;
		new TranslateKorean(Map).TranslateToKor();
		return Map[Text];
	}

	[Fact]
	public void PlusPercentAndAmpersandComeBackAsTheyWere()
	{
		Assert.Equal("공격+50%&용사", Translate("攻击+50%&勇者"));
	}

	[Fact]
	public void TagsAndLineBreaksAreNotSentAndQuotesTurnCurly()
	{
		Assert.Equal("<color=\"red\">용사</color>\n검\\n#1 “마왕”", Translate("<color=\"red\">勇者</color>\n剑\\n#1 \"魔王\""));
	}

	[Fact]
	public void TagTextIsWrappedWhereItStandsAndOnlyADroppedBraceIsRestored()
	{
		Assert.Equal("용사〈마왕〉", Translate("勇者<魔王>"));
		Assert.Equal("{0}검{1}건", Translate("{0}剑{1}件"));
	}

	[Fact]
	public void AFailedServiceLeavesAnEmptyResult()
	{
		// finally restores StandIn.Url, so the rest of the collection still reaches the service.
		Environment.SetEnvironmentVariable("DEEPL_API_URL", "http://127.0.0.1:9/v2/translate");
		try
		{
			Assert.Equal("", Translate("勇者"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("DEEPL_API_URL", StandIn.Url);
		}
	}

	[Fact]
	public void MassFilterKeepsOnlyTextThatIsNotKorean()
	{
		// d is still Korean under its tag and escaped line break, so only b and c remain.
		var Texts = new Dictionary<string, string> { { "a", "검" }, { "b", "勇者" }, { "c", "こんにちは" }, { "d", "<b>\\n검</b>" } };
		new MassFilterKorean().FilterKoreanText(ref Texts);
		Assert.Equal(new[] { "b", "c" }, Texts.Keys);
	}
}
