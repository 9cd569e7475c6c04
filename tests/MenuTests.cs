/*
 * Walks the menus and dialogs around a game: pause and resume, the back key in each state, the
 * like and rate dialogs, the like link, the music and sound switches, and texts read from the
 * strings file. Several tests call Relaunch on the same data to check what the save keeps between
 * launches: a game in progress, the answered like question and the sound settings.
 */
using System.IO;
using Xunit;

public class MenuTests
{
	[Fact]
	public void PauseDimsTheGameIgnoresTouchesAndResumes()
	{
		Program program = Program.Saved(Program.EmptyBoard, new[] { "2:R", "2:G", "2:B" });

		program.Run("click Pause");
		Screen paused = program.Show();
		Assert.Contains("PauseMenu", paused.Panels);
		Assert.Contains("DialogBackground", paused.Panels);
		// While the game is paused a drop is ignored, so no putdown sound is logged.
		Assert.DoesNotContain("putdown", program.Drop(0, 's', 0, 0));

		program.Run("click Resume");
		Assert.DoesNotContain("PauseMenu", program.Show().Panels);
		Assert.Contains("putdown", program.Drop(0, 's', 0, 0));
	}

	[Fact]
	public void AGameSentToTheBackgroundIsResumedAtTheNextLaunch()
	{
		Program program = Program.Launch();
		program.Run("click Play");
		// The dealt piece is random, so the drop follows its shown shape: a vertical piece is
		// dropped as 'v', any other as 's'.
		program.Drop(1, program.Show().Shape(1) == 'v' ? 'v' : 's', 3, 3);
		Screen before = program.Show();

		// The game is sent to the background before quitting, so it is saved for the relaunch.
		program.Run("pause", "quit");
		Screen after = program.Relaunch().Show();

		// No panels: the game comes straight back without the main menu.
		Assert.Empty(after.Panels);
		Assert.Equal(before.Texts["Score"], after.Texts["Score"]);
		Assert.Equal(before.Rows, after.Rows);
	}

	[Fact]
	public void BackPausesAGameAndOnTheMainMenuAsksWhetherThePlayerLikesTheGame()
	{
		Program program = Program.Saved(Program.EmptyBoard, new[] { "2:R", "2:G", "2:B" });

		program.Run("back");
		Assert.Contains("PauseMenu", program.Show().Panels);
		program.Run("back");
		Assert.DoesNotContain("PauseMenu", program.Show().Panels);

		// Home leaves the game; back on the main menu then opens the like question instead of
		// quitting.
		program.Run("click Pause", "click Home", "back");
		Assert.Contains("LikeDialog", program.Show().Panels);
	}

	[Fact]
	public void BackClosesTheStoreThenEndsTheCountdownThenLeavesTheGameOver()
	{
		Program menu = Program.Launch();
		menu.Run("click Themes", "back");
		Screen closed = menu.Show();
		Assert.Equal(new[] { "MainMenu" }, closed.Panels);

		Program ended = Program.Saved(Program.FullBoard, new[] { "2:R", "0:GB", "0:GB" });
		ended.Drop(0, 's', 0, 0);
		// The first back ends the countdown early, and the second leaves the game-over screen for
		// the main menu.
		ended.Run("back");
		Assert.Contains("GameOverButtons", ended.Show().Panels);
		ended.Run("back");
		Assert.Contains("MainMenu", ended.Show().Panels);
		Assert.DoesNotContain("GameOver", ended.Show().Panels);
	}

	[Fact]
	public void TheLikeDialogLeadsToTheRateDialogWhoseRateOpensTheMarketAndLeaves()
	{
		Program program = Program.Launch();

		program.Run("back", "click Yes");
		Assert.Contains("RateDialog", program.Show().Panels);
		string rated = program.Run("click Rate");

		Assert.Contains("url: market://details?id=com.example.fourblocks", rated);
		Assert.Contains("app: quit", rated);
		// Rate opens the store page and also quits the app.
		Assert.True((bool)program.Game.Stopped);
	}

	[Fact]
	public void TheLikeDialogIsAskedOnceAndAfterwardsBackLeavesTheApp()
	{
		Program program = Program.Launch();
		program.Run("back", "click Yes", "click Later");
		Assert.Equal(new[] { "MainMenu" }, program.Show().Panels);

		Assert.Contains("app: quit", program.Run("back"));
		// The answer is saved, so back quits at once, even after a relaunch.
		Assert.Contains("app: quit", program.Relaunch().Run("back"));
	}

	[Fact]
	public void LikeOpensTheWebPageWhenNoAppTakesThePageIntent()
	{
		// Clicks Like on the main menu; when no app takes the page's own link, only the web
		// address is opened.
		string liked = Program.Launch().Run("click Like");

		Assert.Contains("intent: android.intent.action.VIEW https://www.facebook.com/blockstudioexample", liked);
		Assert.DoesNotContain("fb://", liked);
	}

	[Fact]
	public void MusicAndSoundSettingsAreKeptAcrossLaunches()
	{
		Program program = Program.Launch();
		Assert.Contains("stopped: music", program.Run("music off"));
		program.Run("sound off");
		// With sound off, opening the store logs no sound.
		Assert.DoesNotContain("sound:", program.Run("click Themes"));

		Program next = program.Relaunch();
		// The music setting survives the relaunch, so no music starts.
		Assert.DoesNotContain("music:", next.Output);
		Assert.DoesNotContain("sound:", next.Run("click Themes"));
		Assert.Contains("music: music", next.Run("music on"));
	}

	[Fact]
	public void TextsComeFromTheStringsFile()
	{
		string strings = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "strings.txt"));
		Program program = Program.Launch(seenTutorial: false);

		program.Run("click Play");
		Screen screen = program.Show();

		// The help text must equal the value on its key's line in the copy of strings.txt next to
		// the test binaries.
		Assert.Contains("tutorial2=" + screen.Texts["HelpText"] + "\n", strings);
		Assert.Contains("gammap_numeric_credits={0}\n", strings);
	}
}
