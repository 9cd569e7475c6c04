/*
 * Drives a game to its end and checks what follows: the countdown with a Continue offer, the final
 * game-over screen with scores, ads and sharing, and where Continue, Replay, Home and a relaunch
 * lead. Each test starts from Ended, which loads a full board with a saved score of 10 and drops
 * the one-cell piece on the last free square, so the score reaches 11 and no dealt piece fits. Its
 * continued flag decides whether a countdown comes first.
 */
using System.IO;
using Xunit;

public class GameOverTests
{
	/// <summary>The last square filled: no piece left fits.</summary>
	static Program Ended(bool continued = false)
	{
		Program program = Program.Saved(Program.FullBoard, new[] { "2:R", "0:GB", "0:GB" }, 10, continued);
		// Drop's log is kept in Output so the first assertions can see the sounds and the score
		// report.
		program.Output = program.Drop(0, 's', 0, 0);
		return program;
	}

	[Fact]
	public void WhenNoPieceFitsTheCountdownLeadsToTheFinalGameOverAndTheNextLaunchStartsFresh()
	{
		Program program = Ended();
		Screen countdown = program.Show();
		Assert.Contains("Countdown", countdown.Panels);
		Assert.Contains("Continue", countdown.Buttons);
		Assert.Contains("sound: gameoverfail", program.Output);
		Assert.Contains("leaderboard: fourblocks_top_score 11", program.Output);

		// Waiting four seconds lets the countdown run out with no answer.
		string end = program.Run("wait 4");
		Screen final = program.Show();
		Assert.Contains("ad: interstitial", end);
		Assert.Contains("GameOverButtons", final.Panels);
		Assert.Contains("Share", final.Buttons);
		Assert.Equal("11", final.Texts["GameOverScore"]);
		Assert.Equal("11", final.Texts["GameOverTopScore"]);

		// Relaunch starts from the saved data: the ended game is gone, but the top score of 11 is
		// kept.
		Screen next = program.Relaunch().Show();
		Assert.Equal(new[] { "MainMenu" }, next.Panels);
		Assert.Equal("11", next.Texts["TopScore"]);
	}

	[Fact]
	public void ContinueShowsTheVideoClearsTwoLinesAndPlayGoesOn()
	{
		Program program = Ended();

		string continued = program.Run("click Continue");
		Screen screen = program.Show();

		Assert.Contains("ad: rewarded video", continued);
		Assert.DoesNotContain("GameOver", screen.Panels);
		// Each empty square shows as four dots, so 16 × 4 means two full rows of eight were
		// cleared.
		Assert.Equal(16 * 4, screen.Count('.'));
		// Four vertical drops at different places; at least one must land on the cleared squares.
		Assert.Contains("putdown", program.Drop(1, 'v', 0, 0) + program.Drop(1, 'v', 3, 3) + program.Drop(1, 'v', 6, 6) + program.Drop(1, 'v', 0, 6));

		// Sent to the background, then killed: the next launch still knows the game was continued.
		program.Run("pause");
		// This launch shares the data directory, so it reads the saved continued flag; PlayOn(40)
		// then plays until no piece fits.
		Program killed = Program.Launch(true, program.Data);
		killed.PlayOn(40);
		Screen end = killed.Show();
		Assert.Contains("GameOverButtons", end.Panels);
		Assert.DoesNotContain("Countdown", end.Panels);
	}

	[Fact]
	public void AGameThatWasContinuedEndsWithoutACountdown()
	{
		Program program = Ended(continued: true);
		Screen screen = program.Show();

		Assert.Contains("GameOverButtons", screen.Panels);
		Assert.DoesNotContain("Countdown", screen.Panels);
	}

	[Fact]
	public void ReplayStartsANewGameAndHomeShowsTheMainMenu()
	{
		Program program = Ended();
		program.Run("wait 4", "click Replay");
		Screen replayed = program.Show();
		Assert.DoesNotContain("GameOver", replayed.Panels);
		Assert.Equal("0", replayed.Texts["Score"]);
		// 64 × 4 dots: all 64 squares of the new board are empty.
		Assert.Equal(64 * 4, replayed.Count('.'));

		program.Run("click Pause", "click Home");
		Screen menu = program.Show();
		Assert.Equal(new[] { "MainMenu" }, menu.Panels);
		Assert.DoesNotContain("Pause", menu.Buttons);
	}

	[Fact]
	public void ShareWritesAJpegAndStartsAShareIntent()
	{
		Program program = Ended();
		program.Run("wait 4");

		string shared = program.Run("click Share");

		Assert.Contains("intent: android.intent.action.SEND type=image/* android.intent.extra.STREAM=content://com.example.fourblocks.provider/fourblocks.jpg", shared);
		byte[] jpeg = File.ReadAllBytes(Path.Combine(program.Data, "external", "fourblocks.jpg"));
		// 0xFF 0xD8 is the JPEG start-of-image marker.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg[..2]);
	}
}
