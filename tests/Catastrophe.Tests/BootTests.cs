using System;
using System.Linq;
using System.Text.RegularExpressions;
using Quavarel;
using Quavarel.Managers;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catastrophe.Tests
{
	public class BootTests
	{
		class Listener : IEventListener { }

		/// <summary>
		/// Passes only if the loading-complete event fires within the timeout and every manager's
		/// "Loading" log line is in priority order.
		/// </summary>
		[Fact]
		public void TheLoaderLoadsEveryManagerInPriorityOrderThenSaysSo()
		{
			using (Session session = new Session())
			{
				bool completed = false;
				KoEvents.RegisterEventListener(KoLoader.LOADING_COMPLETE, new Listener(), () => completed = true);

				Assert.True(session.WaitFor(() => completed, 10));

				// Only lines shaped like "[KoLoader] Loading Name (priority N)" count, and N may
				// be negative.
				int[] priorities = session.Log
					.Select(line => Regex.Match(line, @"^\[KoLoader\] Loading \w+ \(priority (-?\d+)\)"))
					.Where(match => match.Success)
					.Select(match => int.Parse(match.Groups[1].Value))
					.ToArray();
				// Needs at least ten matches, because an empty or cut-short list would pass the
				// order check below.
				Assert.True(priorities.Length >= 10);
				// Equal to its own sorted copy means non-decreasing order: -1, 0, 0, 5 passes,
				// while 0, -1 fails.
				Assert.Equal(priorities.OrderBy(p => p), priorities);
				Assert.Equal(KoLoader.Get.TotalManagers, KoLoader.Get.LoadedManagers);
				Assert.Equal(0, KoLoader.Get.FailedManagers);
			}
		}

		[Fact]
		public void AFirstRunPlaysTheComicBeforeMainAndTheNextRunGoesStraightToMain()
		{
			string dataPath;
			using (Session first = new Session())
			{
				Assert.True(first.WaitFor(() => SceneManager.GetActiveScene().name == "main", 15));
				// The comic plays before main only when the intro has not been watched.
				Assert.Contains("Loading scene ComicScene", first.Log);
				Assert.True(PlayerInfo.Get.WatchedIntro);
				dataPath = first.DataPath;
			}
			// Reusing the first run's data path carries WatchedIntro over, so this boot skips the
			// comic.
			using (Session second = new Session(dataPath))
			{
				Assert.True(second.WaitFor(() => SceneManager.GetActiveScene().name == "main", 12));
				Assert.DoesNotContain("Loading scene ComicScene", second.Log);
			}
		}

		[Fact]
		public void TheBootLogsInToThePlayFabStandInAndTheGameTakesItsTimeFromIt()
		{
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => KoTimeManager.Get.HasInternetTime, 25));
				Assert.Contains(session.Log, line => line.StartsWith("[KoPlayFabClient] Successfully logged in user"));
				Assert.Contains("[KoPlayFabManager] Successfully downloaded title", session.Log);
				DateTime serverTime = KoTimeManager.Get.TimeFromSource(KoTimeManager.Source.Internet).Value;
				// The internet time must agree with the local clock to within 5 seconds.
				Assert.True(Math.Abs((serverTime - DateTime.Now).TotalSeconds) < 5);
			}
		}
	}
}
