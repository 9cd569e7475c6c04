using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The program started afresh: the game's assemblies loaded anew, so every static is as a new
/// process has it, over a data folder of its own. The game runs through the example's Game, the
/// way the start joins it; tests type its commands.
/// </summary>
sealed class Program : AssemblyLoadContext
{
	public readonly string Data;
	public dynamic Game;

	public Program(string data = null)
	{
		Data = data ?? Directory.CreateTempSubdirectory("fourblocks").FullName;
	}

	protected override Assembly Load(AssemblyName name)
	{
		if (name.Name == "FourBlocks" || name.Name == "FourBlocks.Example")
			return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
		return null;
	}

	public Type Type(string name)
	{
		string assembly = name.StartsWith("FourBlocks.") ? "FourBlocks.Example" : "FourBlocks";
		return LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name, true);
	}

	/// <summary>A static member's value, or the result of a static method.</summary>
	public dynamic Static(string type, string member, params object[] args)
	{
		Type t = Type(type);
		const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		PropertyInfo p = t.GetProperty(member, any);
		if (p != null && args.Length == 0)
			return p.GetValue(null);
		if (p != null) {
			p.SetValue(null, args[0]);
			return null;
		}
		return t.GetMethod(member, any, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);
	}

	public dynamic New(string type, params object[] args) { return Activator.CreateInstance(Type(type), args); }

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			Static("UnityEngine.PlayerLoop", "Frame");
	}

	/// <summary>The example's Game over this data folder, before its scene loads.</summary>
	public Program Prepare(int seed = 1, int width = 1080, int height = 1920)
	{
		Game = Activator.CreateInstance(Type("FourBlocks.Example.Game"), Data, seed, width, height);
		return this;
	}

	/// <summary>A launch; without seenTutorial, a first one.</summary>
	public static Program Launch(bool seenTutorial = true, string data = null, int seed = 1)
	{
		Program program = new Program(data).Prepare(seed);
		if (seenTutorial)
			program.Static("DataManager", "HasSeenTutorial", true);
		program.Output = program.Game.Start();
		return program;
	}

	public string Output = "";

	/// <summary>Runs the commands; what they printed.</summary>
	public string Run(params string[] commands)
	{
		string output = "";
		foreach (string command in commands)
			output += Game.Run(command);
		return output;
	}

	/// <summary>The screen as show prints it.</summary>
	public Screen Show() { return new Screen(Run("show")); }

	/// <summary>
	/// A game saved through the game's DataManager, then launched: the board as 8 rows, the top row
	/// first (R G B Y a colour, lower case with a coin, '.' empty), and the three pieces as
	/// "pattern:colours" (X the clear item; "" a placed one).
	/// </summary>
	public static Program Saved(string[] board, string[] pieces, float score = 0, bool continued = false)
	{
		Program program = new Program().Prepare();
		program.Static("DataManager", "HasSeenTutorial", true);
		if (continued) {
			program.Static("DataManager", "ContinuedIndex", 1);
			program.Static("UnityEngine.PlayerPrefs", "Save");
		}
		dynamic data = program.Static("DataManager", "Instance");
		for (int i = 0; i < 8; i++) {
			for (int j = 0; j < 8; j++) {
				char c = board[7 - i][j];
				dynamic square = data.PlayerBoard[i, j];
				square.Completed = c != '.';
				square.CurrentColorIndex = "RGBY".IndexOf(char.ToUpper(c));
				square.Credits = char.IsLower(c) ? 1 : 0;
			}
		}
		Array shapes = Array.CreateInstance(program.Type("ResultShape"), 3);
		for (int k = 0; k < 3; k++) {
			if (pieces[k] == "")
				continue;
			string colours = pieces[k].Substring(2);
			Array items = Array.CreateInstance(program.Type("ResultItem"), colours.Length);
			for (int m = 0; m < colours.Length; m++)
				items.SetValue(Activator.CreateInstance(program.Type("ResultItem"), "RGBYX".IndexOf(colours[m])), m);
			shapes.SetValue(Activator.CreateInstance(program.Type("ResultShape"), items, pieces[k][0] - '0'), k);
		}
		data.CurrentResultsIndexes = (dynamic)shapes;
		data.CurrentScore = score;
		data.HasData = true;
		data.InvalidateData();
		return Launch(true, program.Data);
	}

	public static readonly string[] EmptyBoard = { "........", "........", "........", "........", "........", "........", "........", "........" };

	/// <summary>Full but for the bottom left square, with no 2×2 block of one colour.</summary>
	public static readonly string[] FullBoard = { "RGRGRGRG", "BYBYBYBY", "RGRGRGRG", "BYBYBYBY", "RGRGRGRG", "BYBYBYBY", "RGRGRGRG", ".YBYBYBY" };

	static readonly int[] slotColumns = { 3, 9, 16 };

	/// <summary>
	/// Drags the slot's piece so that it lands with its lowest, leftmost cell on the board square:
	/// 's' a single square, 'h' a horizontal piece, 'v' a vertical one. A held piece floats above
	/// the finger.
	/// </summary>
	public string Drop(int slot, char shape, int row, int col)
	{
		int c = shape == 'h' ? 2 * col + 3 : 2 * col + 2;
		int r = shape == 'v' ? 26 - 2 * row : 27 - 2 * row;
		return Run($"drag {slotColumns[slot]} 28 {c} {r}");
	}

	/// <summary>Drops pieces where they fit, as a player would, until the game ends or the count is reached.</summary>
	public string PlayOn(int drops)
	{
		string output = "";
		for (int n = 0; n < drops; n++) {
			Screen screen = Show();
			if (screen.Panels.Contains("GameOver"))
				break;
			int slot = -1, k = -1;
			for (int s = 0; s < 3 && k < 0; s++) {
				bool v = screen.Shape(s) == 'v';
				slot = s;
				if (screen.Shape(s) != ' ')
					k = Enumerable.Range(0, 64).FirstOrDefault(i => i / 8 < 8 - (v ? 1 : 0) && i % 8 < 8 - (v ? 0 : 1)
						&& screen.Square(i / 8, i % 8) == '.' && screen.Square(i / 8 + (v ? 1 : 0), i % 8 + (v ? 0 : 1)) == '.', -1);
			}
			if (k < 0)
				break;
			bool vertical = screen.Shape(slot) == 'v';
			output += Drop(slot, vertical ? 'v' : 'h', k / 8, k % 8);
		}
		return output;
	}

	public string Tap(int slot) { return Run($"tap {slotColumns[slot]} 28"); }

	/// <summary>The same data folder, started again.</summary>
	public Program Relaunch(bool seenTutorial = true)
	{
		if (!(bool)Game.Stopped)
			Run("quit");
		return Launch(seenTutorial, Data);
	}
}

/// <summary>What show printed: panels, buttons, texts, and the picture by column and row.</summary>
sealed class Screen
{
	public readonly string[] Panels, Buttons;
	public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();
	public readonly List<string> Rows = new List<string>();

	public Screen(string shown)
	{
		string[] lines = shown.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		Panels = List(lines.First(l => l.StartsWith("panels:")));
		Buttons = List(lines.First(l => l.StartsWith("buttons:")));
		foreach (string pair in List(lines.First(l => l.StartsWith("texts:"))))
			Texts[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
		foreach (string line in lines) {
			Match m = Regex.Match(line, @"^ ?\d+ \|(.*)\|$");
			if (m.Success)
				Rows.Add(m.Groups[1].Value);
		}
	}

	static string[] List(string line)
	{
		return line.Substring(line.IndexOf(':') + 1).Split(", ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToArray();
	}

	public char At(int col, int row) { return Rows[row][col]; }

	/// <summary>The board square's lower left character.</summary>
	public char Square(int row, int col) { return Rows[23 - 2 * row][2 * col + 2]; }

	/// <summary>The slot's piece: 'v' a vertical one, 'p' another, ' ' none.</summary>
	public char Shape(int slot)
	{
		int from = new[] { 0, 7, 13 }[slot], to = new[] { 6, 12, 19 }[slot];
		List<int> cols = new List<int>(), rows = new List<int>();
		for (int r = 25; r < 33; r++) {
			for (int c = from; c <= to; c++) {
				if (char.IsLetter(Rows[r][c]) && Rows[r][c] != 'h') {
					cols.Add(c);
					rows.Add(r);
				}
			}
		}
		if (cols.Count == 0)
			return ' ';
		return rows.Max() - rows.Min() >= 2 ? 'v' : 'p';
	}

	/// <summary>The slot's piece's letters, top row first.</summary>
	public string Letters(int slot)
	{
		int from = new[] { 0, 7, 13 }[slot], to = new[] { 6, 12, 19 }[slot];
		return string.Concat(Rows.Skip(25).Take(8).Select(r => r.Substring(from, to - from + 1).Trim()));
	}

	/// <summary>How often the character shows in the board's part of the picture.</summary>
	public int Count(char c) { return Rows.Take(25).Sum(r => r.Count(x => x == c)); }
}
