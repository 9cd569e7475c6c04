/*
 * Builds saved games from board pictures and pieces, drops pieces by slot, row and column, and
 * reads the printed screen to check clearing, coins and game over.
 */
using Xunit;

/// <summary>The game rules that play rests on.</summary>
public class RuleTests
{
	[Fact]
	public void OnlySquaresInAFullSameColouredBlockAreClearedAndTheClearItemCollectsACoin()
	{
		// After the drop, rows 0–1 by columns 0–2 hold two overlapping full red 2×2 blocks, so
		// their corners must empty, while the red at row 2, column 0 is in no full block and
		// stays.
		string[] board = { "........", "........", "......G.", "........", "........", "R.......", "RR......", "RRR....." };
		Program program = Program.Saved(board, new[] { "2:R", "2:X", "2:B" });

		program.Drop(0, 's', 1, 2);
		Screen screen = program.Show();
		Assert.All(new[] { screen.Square(0, 0), screen.Square(0, 2), screen.Square(1, 0), screen.Square(1, 2) }, c => Assert.Equal('.', c));
		Assert.Equal('R', screen.Square(2, 0));

		program = Program.Saved(new[] { "........", "........", "......g.", "........", "........", "........", "........", "........" }, new[] { "2:X", "2:B", "2:Y" });
		program.Drop(0, 's', 5, 6);
		Assert.Equal("1", program.Show().Texts["Credits"]);
	}

	[Fact]
	public void APieceThatFitsAtTheBoardsEdgeKeepsTheGameGoingUntilNoneFits()
	{
		// Once row 0, column 0 is filled, only column 7, rows 6–7 is left open for a two-cell
		// vertical piece.
		string[] board = { "RGRGRGR.", "BYBYBYB.", "RGRGRGRG", "BYBYBYBY", "RGRGRGRG", "BYBYBYBY", "RGRGRGRG", ".YBYBYBY" };
		Program program = Program.Saved(board, new[] { "2:R", "0:GB", "0:GB" });

		program.Drop(0, 's', 0, 0);
		Assert.DoesNotContain("GameOver", program.Show().Panels);

		program.Drop(1, 'v', 6, 7);
		Assert.Contains("GameOver", program.Show().Panels);
	}
}
