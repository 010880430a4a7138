using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using Quavarel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Catastrophe.Tests
{
	/// <summary>One run of the game from the start, as `dotnet run --project player` plays it, with its own data
	/// folder (a second run on the same folder sees what the first saved) and the log it wrote.</summary>
	public sealed class Session : IDisposable
	{
		public readonly Game Game = new Game();
		public readonly List<string> Log = new List<string>();
		public readonly string DataPath;

		public Session(string dataPath = null)
		{
			// A new folder for each session unless one is given. Giving an earlier session's
			// DataPath continues from what it saved.
			DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "catastrophe-tests", Guid.NewGuid().ToString("N"));
			// Set before the game starts so the run uses this folder. The variable is
			// process-wide, which is one reason the tests never run in parallel.
			Environment.SetEnvironmentVariable("CATASTROPHE_DATA", DataPath);
			KoEvents.Shutdown();
			Game.Start();
			Application.logMessageReceived += (condition, stackTrace, type) => Log.Add(condition);
		}

		/// <summary>Runs the loop until the condition holds, at most the given seconds; false if it never held.</summary>
		public bool WaitFor(Func<bool> condition, double seconds)
		{
			// Checks every 0.2 seconds of game time, and once more after the last wait. For 2
			// seconds at most ten waits pass.
			for (double waited = 0; waited < seconds; waited += 0.2)
			{
				if (condition()) return true;
				Game.Wait(0.2);
			}
			return condition();
		}

		/// <summary>The text shown last on screen by the object whose path ends so, or null.</summary>
		public string Shown(string pathEnding)
		{
			string shown = null;
			foreach (string line in Game.Show())
			{
				string[] pathAndText = line.Split('\t');
				// Lines are path, tab, text, and the last match wins.
				if (pathAndText[0].EndsWith(pathEnding)) shown = pathAndText[1];
			}
			return shown;
		}

		/// <summary>Clicks the navigation menu's tab of that index (NavigationTabs: 3 the summon tab, 4 the store), once
		/// it may be clicked (the tabs stay locked while the core tutorial plays).</summary>
		public string ClickTab(int index)
		{
			UnityEngine.UI.Button tab = Catastrophe.NavigationMenuManager.Get.GetComponentsInChildren<UnityEngine.UI.Button>()[index];
			WaitFor(() => tab.interactable, 10);
			return Game.Click(UnityEngine.Headless.Engine.PathOf(tab.gameObject));
		}

		/// <summary>Whether some active text on screen is exactly that.</summary>
		public bool Shows(string text)
		{
			return Game.Show().Any(line => line.EndsWith("\t" + text));
		}

		/// <summary>Presses the debug menu's button of that label: the menu opens (Space), the button, the menu closes.</summary>
		public void Debug(string button)
		{
			Game.Key(KeyCode.Space);
			Assert.Null(Game.Click(button));
			Game.Key(KeyCode.Space);
		}

		public void Dispose()
		{
			Game.Quit();
		}
	}
}
