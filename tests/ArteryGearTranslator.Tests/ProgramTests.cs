/*
 * Checks that I18n with three arguments and Plot with ten only print the argument error.
 */
using Xunit;

namespace ArteryGearTranslator.Tests;

public class ProgramTests
{
	[Theory]
	[InlineData("I18n a b")]
	[InlineData("Plot a b c d e f g h i")]
	public void TooFewArgumentsPrintTheError(string Args)
	{
		string Output = new WorkFolder().Run(Args.Split(' '));
		Assert.Equal("Error : Require More Arguments", Output.Trim());
	}
}
