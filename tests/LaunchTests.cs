/*
 * Checks a first launch with no saved data: music starts, only the main menu shows with zero
 * scores and no board, and info.dat has already been written.
 */
using System.IO;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void FirstLaunchShowsTheMainMenuWithNumbersAndPlaysMusic()
	{
		Program program = Program.Launch(seenTutorial: false);
		Screen screen = program.Show();

		Assert.Contains("music: music", program.Output);
		Assert.Equal(new[] { "MainMenu" }, screen.Panels);
		Assert.Equal("0", screen.Texts["TopScore"]);
		Assert.Equal("0", screen.Texts["Credits"]);
		Assert.Equal(0, screen.Count('.'));
		Assert.True(File.Exists(Path.Combine(program.Data, "info.dat")));
	}
}
