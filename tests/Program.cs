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
		const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		PropertyInfo p = t.GetProperty(member, any);
		if (p != null && args.Length == 0)
			return p.GetValue(null);
		if (p != null) {
			p.SetValue(null, args[0]);
			return null;
		}
		return t.GetMethod(member, any, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);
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
		return line.Substring(line.IndexOf(':') + 1).Split(", ", StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
	}

	public char At(int col, int row) { return Rows[row][col]; }

	/// <summary>How often the character shows in the board's part of the picture.</summary>
	public int Count(char c) { return Rows.Take(25).Sum(r => r.Count(x => x == c)); }
}
