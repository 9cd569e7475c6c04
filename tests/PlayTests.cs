/*
 * Plays pieces onto saved boards and checks the rules: placing and scoring, turning by tap,
 * clearing a same-coloured block, the clear item, coins becoming credits, and new pieces once all
 * three are placed, plus the sound logged for each. Boards are given as eight strings, top row
 * first, while Square counts rows from the bottom, so the last string is row 0.
 */
using Xunit;

public class PlayTests
{
	[Fact]
	public void APieceOnEmptySquaresIsPlacedAndScoresItsCellsElseItFliesBack()
	{
		Program program = Program.Saved(Program.EmptyBoard, new[] { "1:RG", "2:B", "0:GY" });
		Screen dealt = program.Show();
		Assert.Equal(new[] { 'p', 'p', 'v' }, new[] { dealt.Shape(0), dealt.Shape(1), dealt.Shape(2) });

		string placed = program.Drop(0, 'h', 2, 2);
		Screen screen = program.Show();
		Assert.Contains("sound: putdown", placed);
		// Score 2: one point for each cell of the two-cell piece.
		Assert.Equal("2", screen.Texts["Score"]);
		Assert.Equal('R', screen.Square(2, 2));
		Assert.Equal('G', screen.Square(2, 3));

		// Square (2, 3) already holds G, so this drop fails.
		string onFilled = program.Drop(1, 's', 2, 3);
		// A drag that ends off the board; the piece returns to its slot, still shaped 'p'.
		string offBoard = program.Run("drag 9 28 9 2");
		screen = program.Show();
		Assert.DoesNotContain("putdown", onFilled + offBoard);
		Assert.Equal("2", screen.Texts["Score"]);
		Assert.Equal('p', screen.Shape(1));
	}

	[Fact]
	public void ATapTurnsAPieceClockwiseAndItIsDroppedInItsNewShape()
	{
		Program program = Program.Saved(Program.EmptyBoard, new[] { "1:RG", "2:B", "2:Y" });
		Assert.Equal('p', program.Show().Shape(0));

		Assert.Contains("sound: rotate", program.Tap(0));
		Screen screen = program.Show();
		Assert.Equal('v', screen.Shape(0));
		// After the clockwise turn, R is still first in the letters and G last.
		Assert.StartsWith("R", screen.Letters(0));
		Assert.EndsWith("G", screen.Letters(0));
		int cells = 0;
		foreach (dynamic square in program.Static("UnityEngine.Object", "FindObjectsOfType", program.Type("SquareSymbol"))) {
			if (square.transform.parent.name == "Rotating0") {
				// 270 degrees is a quarter turn clockwise; each icon's world angle stays a
				// multiple of 360, so the icons stay upright.
				Assert.Equal(270f, (float)square.transform.parent.eulerAngles.z, 2);
				Assert.Equal(0, System.Math.IEEERemainder((float)square.IconObject.transform.eulerAngles.z, 360), 2);
				cells++;
			}
		}
		Assert.Equal(2, cells);

		program.Drop(0, 'v', 3, 5);
		screen = program.Show();
		// After the turn R lies one row above G, at (4, 5) over (3, 5).
		Assert.Equal('R', screen.Square(4, 5));
		Assert.Equal('G', screen.Square(3, 5));
	}

	[Fact]
	public void ASameColouredBlockIsClearedAndTheClearItemEmptiesItsSquare()
	{
		string[] board = { "........", "........", "...G....", "........", "........", "........", "RR......", "R......." };
		Program program = Program.Saved(board, new[] { "2:R", "2:X", "2:B" });

		// Strings 6 and 7 put R at (1, 0), (1, 1) and (0, 0); an R at (0, 1) completes the 2 × 2
		// block.
		string cleared = program.Drop(0, 's', 0, 1);
		Screen screen = program.Show();
		Assert.Contains("sound: lineremoved", cleared);
		Assert.Equal(new[] { '.', '.', '.', '.' }, new[] { screen.Square(0, 0), screen.Square(0, 1), screen.Square(1, 0), screen.Square(1, 1) });

		// The clear item goes on the G in string 2, column 3, which is row 5.
		program.Drop(1, 's', 5, 3);
		Assert.Equal('.', program.Show().Square(5, 3));
	}

	[Fact]
	public void ACoinOnAClearedSquareBecomesACredit()
	{
		// The lower-case letter marks a square that carries a coin, which is drawn as '$'.
		string[] board = { "........", "........", "........", "........", "........", "........", "rR......", "R......." };
		Program program = Program.Saved(board, new[] { "2:R", "2:G", "2:B" });
		Screen screen = program.Show();
		Assert.Equal('$', screen.Square(1, 0));
		Assert.Equal("0", screen.Texts["Credits"]);

		program.Drop(0, 's', 0, 1);
		screen = program.Show();
		Assert.Equal("1", screen.Texts["Credits"]);
		Assert.Equal('.', screen.Square(1, 0));
	}

	[Fact]
	public void FromTimeToTimeAFilledSquareShowsACoin()
	{
		// A fixed seed makes the random deals and coins the same on every run.
		Program program = Program.Launch(seed: 5);
		program.Run("click Play");

		string played = program.PlayOn(40);

		// At least one coin and at most 32.
		Assert.InRange(program.Show().Count('$'), 1, 8 * 4);
		Assert.DoesNotContain("error:", played);
	}

	[Fact]
	public void PlacingAllThreePiecesDealsThreeNewOnes()
	{
		Program program = Program.Saved(Program.EmptyBoard, new[] { "2:R", "2:G", "2:B" });

		program.Drop(0, 's', 0, 0);
		program.Drop(1, 's', 0, 4);
		// A placed slot stays blank until all three pieces are placed.
		Assert.Equal(' ', program.Show().Shape(1));
		program.Drop(2, 's', 7, 7);
		Screen screen = program.Show();

		Assert.All(new[] { 0, 1, 2 }, slot => Assert.NotEqual(' ', screen.Shape(slot)));
		// Three one-cell pieces score 3.
		Assert.Equal("3", screen.Texts["Score"]);
	}

	[Fact]
	public void EachSoundPlaysThroughItsSource()
	{
		string[] board = { "........", "........", "........", "........", "........", "........", "RR......", "R......." };
		Program program = Program.Saved(board, new[] { "2:R", "1:GB", "2:Y" });

		// Menu clicks, a tap and a block-completing drop are chained, so each expected sound must
		// appear somewhere in the joined log.
		string played = program.Run("click Pause", "click Resume") + program.Tap(1) + program.Drop(0, 's', 0, 1);

		Assert.Contains("sound: clickmenus", played);
		Assert.Contains("sound: rotate", played);
		Assert.Contains("sound: newitems", played);
		Assert.Contains("sound: putdown", played);
		Assert.Contains("sound: lineremoved", played);
	}
}
