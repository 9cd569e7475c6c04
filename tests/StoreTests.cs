/*
 * Checks the themes store: credits are seeded into a data folder before launch, store clicks spend
 * or grant them, and a relaunch over the same folder shows what was kept. Purchases for money go
 * through a store that refuses them until the test pays the next one.
 */
using System.IO;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Credits set on a game that never starts reach the launched one only through the shared data
	/// folder, since Launch loads the assemblies anew with fresh statics.
	/// </summary>
	static Program WithCredits(int credits)
	{
		Program program = new Program().Prepare();
		program.Static("DataManager", "Instance").Credits = credits;
		program.Static("DataManager", "Instance").InvalidateData();
		return Program.Launch(data: program.Data);
	}

	[Fact]
	public void ALockedThemeIsBoughtWithCreditsAndSelectedAndRecoloursTheBoard()
	{
		Program program = WithCredits(50);
		dynamic plain = program.Static("ThemeManager", "Instance").BoardSquareColor;
		program.Run("click Themes");
		string shown = program.Run("show");
		Assert.Contains("StoreCredits=50", shown);
		Assert.Contains("Theme4, Pack0", shown);
		Assert.Contains("Price=100, Amount=50, Price=$0.99", shown);

		// Theme2 costs 30 here, so 50 credits become 20, and the chosen theme index is written to
		// playerprefs.txt.
		program.Run("click Theme2");
		Assert.Equal("20", program.Show().Texts["StoreCredits"]);
		Assert.Contains("themeIndex=2", File.ReadAllText(Path.Combine(program.Data, "playerprefs.txt")));

		program.Run("click Close", "click Play");
		dynamic colour = program.Static("ThemeManager", "Instance").BoardSquareColor;
		int boardSquares = 0;
		// Every one of the 64 squares under Board must take the bought theme's colour, and that
		// colour must differ from the one read before buying.
		foreach (dynamic square in program.Static("UnityEngine.Object", "FindObjectsOfType", program.Type("SquareSymbol"))) {
			if (square.transform.parent.name == "Board") {
				Assert.Equal(colour, square.Color);
				boardSquares++;
			}
		}
		Assert.Equal(64, boardSquares);
		Assert.NotEqual(plain, colour);

		Assert.Equal("20", program.Relaunch().Show().Texts["Credits"]);
	}

	[Fact]
	public void TooFewCreditsBuyNothing()
	{
		Program program = WithCredits(50);

		// With 50 credits Theme4 is not bought: the count stays at 50 and its index is never
		// saved.
		program.Run("click Themes", "click Theme4");

		Assert.Equal("50", program.Show().Texts["StoreCredits"]);
		Assert.DoesNotContain("themeIndex=4", File.ReadAllText(Path.Combine(program.Data, "playerprefs.txt")));
	}

	[Fact]
	public void TheStoreVideoGivesTwoCreditsThatAreSaved()
	{
		Program program = Program.Launch();

		string watched = program.Run("click Themes", "click Video");

		Assert.Contains("ad: rewarded video", watched);
		Assert.Equal("2", program.Show().Texts["StoreCredits"]);
		Assert.Equal("2", program.Relaunch().Show().Texts["Credits"]);
	}

	[Fact]
	public void PurchasesAreRefusedUnpaidAndGrantedWhenTheStorePays()
	{
		Program program = Program.Launch();
		program.Run("click Themes");

		Assert.Contains("store: com.example.fourblocks.credits1 not paid", program.Run("click Pack0"));
		Assert.Contains("not paid", program.Run("click Pro"));
		Screen refused = program.Show();
		Assert.Equal("0", refused.Texts["StoreCredits"]);
		Assert.Contains("Pro", refused.Buttons);

		// Paid before each purchase that should go through; once Pro is bought its button goes and
		// back, Yes, Later prints no interstitial.
		PayNextPurchase(program);
		program.Run("click Pack0");
		Assert.Equal("50", program.Show().Texts["StoreCredits"]);
		PayNextPurchase(program);
		program.Run("click Pro", "click Close");
		Assert.DoesNotContain("Pro", program.Show().Buttons);
		Assert.DoesNotContain("ad: interstitial", program.Run("back", "click Yes", "click Later"));
	}

	static void PayNextPurchase(Program program)
	{
		program.Static("UnityEngine.Purchasing.StandInStore", "PayNextPurchase");
	}
}
