// The start: plays Unity's part for the game (see README). Builds the Bootstrap scene and runs the player loop,
// reading typed commands from standard input, one a line: wait S, click NAME, drag FROM TO, tap, key K, show, quit. Each command
// is echoed ("> wait 3") to standard output with what it prints; the log goes to standard error.
using System;
using System.Globalization;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Game game = new Game();
			game.Start();
			string line;
			while (!game.HasQuit && (line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Console.Out.WriteLine("> " + line);
				Run(game, line);
				Console.Out.Flush();
			}
			game.Quit();
			Console.Out.Flush();
			// the game may have left a worker thread running (an internet time request, say): exit regardless
			Environment.Exit(0);
			return 0;
		}

		static void Run(Game game, string line)
		{
			int space = line.IndexOf(' ');
			string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (command)
			{
				case "wait":
					double seconds;
					if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
						Console.Out.WriteLine("error: wait takes a number of seconds");
					else game.Wait(seconds);
					break;
				case "click":
					if (argument.Length == 0) { Console.Out.WriteLine("error: click takes the name of an object"); break; }
					string error = game.Click(argument);
					if (error != null) Console.Out.WriteLine(error);
					break;
				case "drag":
					string[] ends = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (ends.Length != 2) { Console.Out.WriteLine("error: drag takes the names of two objects"); break; }
					string dragError = game.Drag(ends[0], ends[1]);
					if (dragError != null) Console.Out.WriteLine(dragError);
					break;
				case "tap":
					game.Tap();
					break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(argument, true, out key)) Console.Out.WriteLine("error: no KeyCode named " + argument);
					else game.Key(key);
					break;
				case "show":
					foreach (string shown in game.Show()) Console.Out.WriteLine(shown);
					break;
				case "quit":
					game.Quit();
					break;
				default:
					Console.Out.WriteLine("error: unknown command " + command + " (wait S, click NAME, drag FROM TO, tap, key K, show, quit)");
					break;
			}
		}
	}
}
