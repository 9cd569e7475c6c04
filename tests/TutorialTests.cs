/*
 * Plays the first-launch tutorial through its three lessons with fixed drops: two horizontal
 * pieces, then a turned vertical piece, then the clear item and a turned piece, each lesson ending
 * in a removed line. Other tests check that Skip leads to the main menu and is kept, and that
 * off-mark drops and taps outside the turning step are refused.
 */
using System.Reflection;
using Xunit;

public class TutorialTests
{
	/// <summary>The first launch's Play: the tutorial's first lesson.</summary>
	static Program Tutorial()
	{
		// Without the tutorial flag, Play opens the first lesson rather than a game.
		Program program = Program.Launch(seenTutorial: false);
		program.Run("click Play");
		return program;
	}

	[Fact]
	public void ThreeLessonsLeadIntoNormalPlay()
	{
		Program program = Tutorial();
		Screen first = program.Show();
		Assert.Contains("TutorialPanel", first.Panels);
		Assert.Equal('h', first.At(10, 17));

		program.Drop(1, 'h', 3, 3);
		Assert.Contains("lineremoved", program.Drop(2, 'h', 4, 3));

		program.Drop(0, 'h', 3, 3);
		program.Drop(1, 'v', 4, 3);
		Assert.Equal("Tap the piece to turn it", program.Show().Texts["HelpText"]);
		program.Tap(2);
		Assert.Contains("lineremoved", program.Drop(2, 'v', 4, 4));

		Assert.Equal("The clear item empties the square it lands on", program.Show().Texts["HelpText"]);
		program.Drop(0, 's', 4, 3);
		program.Tap(1);
		Assert.Contains("lineremoved", program.Drop(1, 'h', 4, 3));

		Screen play = program.Show();
		Assert.Empty(play.Panels);
		Assert.Contains("Pause", play.Buttons);
		// The test takes each empty square as four '.' characters, so 256 = 64 × 4 means a wholly
		// empty board.
		Assert.Equal(64 * 4, play.Count('.'));
		Assert.All(new[] { 0, 1, 2 }, slot => Assert.NotEqual(' ', play.Shape(slot)));
	}

	[Fact]
	public void SkipReturnsToTheMainMenu()
	{
		Program program = Tutorial();
		program.Drop(1, 'h', 3, 3);
		program.Drop(2, 'h', 4, 3);
		program.Drop(0, 'h', 3, 3);
		program.Drop(1, 'v', 4, 3);

		// Skipped at the turning step, where the hand pulses: the hidden hand stays still.
		program.Run("click Skip");
		dynamic handler = program.Static("UnityEngine.Object", "FindObjectOfType", program.Type("TutorialHandler"));
		// The hand is a private field, read by reflection so its scale can be compared across the
		// wait.
		dynamic hand = ((object)handler).GetType().GetField("tutorialHand", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
		float scale = hand.transform.localScale.x;
		program.Run("wait 0.3");
		Assert.Equal(scale, (float)hand.transform.localScale.x);

		Screen menu = program.Show();
		Assert.Equal(new[] { "MainMenu" }, menu.Panels);
		Assert.DoesNotContain("Pause", menu.Buttons);
		Assert.DoesNotContain("TapText", menu.Texts.Keys);
		// A relaunch opens the main menu too, so the skip is saved.
		Assert.Equal(new[] { "MainMenu" }, program.Relaunch().Show().Panels);
	}

	[Fact]
	public void APieceOffItsMarkedSquaresFliesBackAndOnlyTheTurningStepTakesTaps()
	{
		Program program = Tutorial();
		Assert.DoesNotContain("putdown", program.Drop(1, 'h', 4, 3));
		Assert.DoesNotContain("rotate", program.Tap(1));

		program.Drop(1, 'h', 3, 3);
		program.Drop(2, 'h', 4, 3);
		program.Drop(0, 'h', 3, 3);
		program.Drop(1, 'v', 4, 3);
		// Before the tap the piece is still horizontal, so the vertical drop misses its marks; one
		// tap turns it, and a second does not.
		Assert.DoesNotContain("putdown", program.Drop(2, 'v', 4, 4));
		Assert.Contains("rotate", program.Tap(2));
		Assert.DoesNotContain("rotate", program.Tap(2));
		Assert.Contains("putdown", program.Drop(2, 'v', 4, 4));
	}
}
