using System;

namespace FourBlocks.Example
{
	/// <summary>
	/// dotnet run --project example -- [--data DIR] [--seed N] [--screen WxH]
	/// Reads commands a line at a time from standard input; its end acts as quit.
	/// </summary>
	public static class Program
	{
		public static int Main (string[] args)
		{
			string data = "data";
			int seed = Environment.TickCount, width = 1080, height = 1920;
			for (int i = 0; i + 1 < args.Length; i += 2) {
				string[] size = args [i + 1].Split ('x');
				if (args [i] == "--data")
					data = args [i + 1];
				else if (args [i] == "--seed" && int.TryParse (args [i + 1], out seed)) {
				} else if (args [i] == "--screen" && size.Length == 2 && int.TryParse (size [0], out width) && int.TryParse (size [1], out height)) {
				} else {
					Console.Error.WriteLine ("usage: [--data DIR] [--seed N] [--screen WxH]");
					return 2;
				}
			}
			Game game = new Game (data, seed, width, height);
			Console.Write (game.Start ());
			string line;
			while (!game.Stopped && (line = Console.ReadLine ()) != null)
				Console.Write (game.Run (line));
			if (!game.Stopped)
				Console.Write (game.Run ("quit"));
			return 0;
		}
	}
}
