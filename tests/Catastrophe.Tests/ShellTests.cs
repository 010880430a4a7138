/*
 * Checks the UI shell, localization, tutorials, the debug menu, saving, analytics and log files by
 * playing fresh sessions and reading on-screen text. Play waits until the main scene runs with its
 * first tutorial done. Tests that check persistence dispose the first session and open a second
 * one on the same DataPath, so the second run loads what the first one saved. Debug presses a
 * debug menu button by its label.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

namespace Catastrophe.Tests
{
	/// <summary>The UI shell, localization, tutorials and the tools the game calls.</summary>
	public class ShellTests
	{
		/// <summary>Runs until the game plays in main with the first tutorial done and the UI free.</summary>
		static void Play(Session session)
		{
			// Waits up to 20 seconds. The && operators short-circuit, so MainGameBehaviour.Get is
			// used only once Exists holds.
			Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists
				&& MainGameBehaviour.Get.IsInitialized && CatDialogueManager.Get.IsCoreTutorialComplete && !GlobalUI.Get.IsUIDisabled, 20));
		}

		[Fact]
		public void TheNavigationMenuOpensATabAndBattleClosesIt()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Game.Click("QuestsTab");
				// The tab's screen must spawn within 2 seconds, and currentTab is compared through
				// the int value of NavigationTabs.
				Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_quests"), 2));
				Assert.Equal((int)NavigationTabs.Quests, NavigationMenuManager.Get.currentTab);

				session.Game.Click("BattleTab");
				Assert.True(session.WaitFor(() => !GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_quests"), 2));
				Assert.Equal((int)NavigationTabs.Battle, NavigationMenuManager.Get.currentTab);
			}
		}

		[Fact]
		public void SettingsTurnTheCatAnimationsAndTheMusicOffAndKeepThemOff()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				session.Game.Click("SettingsButton");
				Assert.True(session.WaitFor(() => session.Shows("Cat animations: On"), 2));
				session.Game.Click("Anims");
				session.Game.Click("Music");

				Assert.True(session.Shows("Cat animations: Off") && session.Shows("Music: Off"));
				Assert.False(MainGameBehaviour.Get.mMainGame.ShowCatAnimations);
				dataPath = session.DataPath;
			}
			// The second session loads the first one's save. Only animations and music were
			// switched off, so damage numbers are still on.
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.False(PlayerInfo.Get.settings.animToggle);
				Assert.False(MainGameBehaviour.Get.mMainGame.ShowCatAnimations);
				Assert.True(MainGameBehaviour.Get.mMainGame.ShowDamageNumbers);
				Assert.False(CatBaseAudioManager.Get.isMusicOn);
			}
		}

		[Fact]
		public void TheHUDKeepsItsDamagePerSecondOnceTheSettingsOpenAndClose()
		{
			using (Session session = new Session())
			{
				Play(session);
				// Reads the HUD's damage per second before opening settings. The value must be
				// unchanged after the popup opens and closes, with a one-second wait each way.
				string dps = session.Shown("PanelLocationHUD(Clone)/dpsReadout");
				Assert.False(string.IsNullOrEmpty(dps));
				session.Game.Click("SettingsButton");
				session.Game.Wait(1);
				session.Game.Click("CloseButton");
				session.Game.Wait(1);
				Assert.Equal(dps, session.Shown("PanelLocationHUD(Clone)/dpsReadout"));
			}
		}

		[Fact]
		public void TheShellIgnoresWhatThePlayerCannotDoYet()
		{
			// a saved language that the game does not have: the system language instead
			string dataPath = Path.Combine(Path.GetTempPath(), "catastrophe-tests", System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			// Writes a save holding an unknown language code before the game starts, so the game
			// reads it on launch. The test then expects "en".
			File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.json"), "{ \"strings\": { \"selectedLanguage\": \"xx\" } }");
			using (Session session = new Session(dataPath))
			{
				// the first tutorial holds the UI: the settings do not open
				Assert.True(session.WaitFor(() => GlobalUI.Exists && GlobalUI.Get.IsUIDisabled, 20));
				session.Game.Click("SettingsButton");
				Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_settings"));
				Play(session);
				Assert.Equal("en", CatLocalizationManager.Get.CurrentLanguage);

				// a popup closes only once it has come in, and the comic does not replay over it
				session.Game.Click("SettingsButton");
				session.Game.Click("CloseButton");
				Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_settings"));
				// Clears the log so the check below sees only lines written after the debug press.
				session.Log.Clear();
				session.Debug("Comic Scene");
				Assert.DoesNotContain("Loading scene ComicScene (additive)", session.Log);

				// the crit tip waits for the popup to close
				TapTheCat(session);
				// Waits until the cat accepts a tap, then waits half a second more. The crit tip
				// must stay hidden while settings is open, and it must appear within 2 seconds of
				// the popup closing.
				Assert.True(session.WaitFor(() => Object.FindObjectOfType<CatUI>().ReadyForTapAction, 5));
				session.Game.Wait(0.5);
				Assert.False(session.Shows("Crits!"));
				session.Game.Click("CloseButton");
				Assert.True(session.WaitFor(() => session.Shows("Crits!"), 2));

				// the open tab is not opened again
				session.Game.Click("QuestsTab");
				session.Game.Wait(0.5);
				session.Game.Click("QuestsTab");
				session.Game.Wait(0.5);
				// Clicking the Quests tab twice must leave exactly one Stats label from that tab
				// on screen.
				Assert.Single(session.Game.Show(), line => line.EndsWith("TabQuests(Clone)/StatsButton/Label\tStats"));

				// a cheat that finds nothing to give says so
				session.Game.Key(KeyCode.Space);
				session.Game.Click("Give Unique Cat");
				Assert.True(session.Shows("No unique cat"));
			}
		}

		[Fact]
		public void EveryScreenShowsTheTextsOfTheSystemLanguage()
		{
			using (Session session = new Session())
			{
				Play(session);
				Assert.Equal("en", CatLocalizationManager.Get.CurrentLanguage);
				Assert.True(session.Shows("Cats"));
				session.Game.Click("SettingsButton");
				Assert.True(session.WaitFor(() => session.Shows("Damage numbers: On"), 2));
			}
		}

		static void TapTheCat(Session session)
		{
			// Clicks the Cat0004 platform object, then taps the screen.
			session.Game.Click("platformCat0004");
			session.Game.Tap();
		}

		[Fact]
		public void TheFirstReadyCritBringsItsTipThatStaysReadOnceOkayed()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				TapTheCat(session);
				Assert.True(session.WaitFor(() => session.Shows("Crits!"), 5));
				session.Game.Click("OkayButton");
				// Pressing Okay completes dialogue_crit_000. The second session checks that this
				// completion was saved.
				Assert.True(session.WaitFor(() => CatDialogueManager.Get.IsDialogueCompleted("dialogue_crit_000"), 2));
				Assert.False(session.Shows("Crits!"));
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.True(CatDialogueManager.Get.IsDialogueCompleted("dialogue_crit_000"));
			}
		}

		[Fact]
		public void AnAffordableLevelUpBringsItsTipAndThenACritLeftUntappedBringsItsReminder()
		{
			using (Session session = new Session())
			{
				Play(session);
				// Waits up to 10 seconds for the crit tip to appear without any tap.
				Assert.True(session.WaitFor(() => session.Shows("Crits!"), 10));
				session.Game.Click("OkayButton");
				// Gold of 1.57 million makes a level-up affordable, which brings up the level-up
				// tip. Once dialogue_upgrade_002 completes, tapping the cat and leaving the crit
				// untapped brings the reminder within 10 seconds.
				session.Debug("Set Gold to 1.57M");
				Assert.True(session.WaitFor(() => session.Shows("Level up!"), 2));
				session.Game.Click("OkayButton");
				Assert.True(session.WaitFor(() => CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002"), 2));
				TapTheCat(session);
				Assert.True(session.WaitFor(() => session.Shows("Tap to crit!"), 10));
			}
		}

		[Fact]
		public void TheComicReplaysOverTheGameAndClosesItself()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Log.Clear();
				session.Debug("Comic Scene");
				// The comic loads as an additive scene, so its Comic object must vanish within 5
				// seconds while main stays the active scene.
				Assert.Contains("Loading scene ComicScene (additive)", session.Log);
				Assert.NotNull(GameObject.Find("Comic"));

				Assert.True(session.WaitFor(() => GameObject.Find("Comic") == null, 5));
				Assert.Equal("main", SceneManager.GetActiveScene().name);
				Assert.True(MainGameBehaviour.Exists);
			}
		}

		[Fact]
		public void TheQuestsTabShowsTheTeamsStatsAndPressingTheGoldShowsItsTooltip()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Game.Click("Wallet/Soft");
				Assert.True(session.Shows("Cats earn gold by beating dogs. Spend it to level them up."));

				session.Game.Click("QuestsTab");
				session.Game.Wait(0.5);
				session.Game.Click("StatsButton");
				Assert.True(session.WaitFor(() => session.Shows("Your best team"), 1));
				// The stats screen shows two titles that read exactly "Damage per second".
				Assert.Equal(2, session.Game.Show().Count(line => line.EndsWith("/Title\tDamage per second")));
			}
		}

		[Fact]
		public void TheStatsShowTheBuffedDamagePerSecondOfTheHUD()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Game.Click("QuestsTab");
				session.Game.Wait(0.5);
				session.Game.Click("StatsButton");
				Assert.True(session.WaitFor(() => session.Shows("Your team now"), 1));

				var shown = session.Game.Show();
				int buffed = shown.FindIndex(line => line.EndsWith("/Title\tDamage per second with buffs"));
				// The line after the "with buffs" title holds that title's value, and it must
				// match the HUD readout. Single fails the test unless exactly one dpsReadout is
				// shown.
				Assert.Equal(shown.Single(line => line.Contains("/dpsReadout\t")).Split('\t')[1], shown[buffed + 1].Split('\t')[1]);
			}
		}

		[Fact]
		public void TheDebugMenuCheatsChangeTheGameAndTheSave()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				session.Debug("Set Gold to 1.57M");
				Assert.Equal(1570000d, PlayerInfo.Get.SoftCurrency);
				session.Debug("Save Now");
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				Play(session);
				// The reloaded balance may have grown but must not be lower than what was saved.
				Assert.True(PlayerInfo.Get.SoftCurrency >= 1570000d);
			}
		}

		[Fact]
		public void StatsOfTheGameStartAgainEachRunAndLifetimeStatsStay()
		{
			string dataPath;
			double killed;
			using (Session session = new Session())
			{
				Play(session);
				session.Debug("Kill current enemy");
				// The first run kills at least one enemy, and its game count equals the lifetime
				// count. After a restart, the game count falls below that number while the
				// lifetime count stays at or above it.
				Assert.True(session.WaitFor(() => KoStatManager.Get.GetStat("game", "ENEMIES_KILLED") > 0, 5));
				killed = KoStatManager.Get.GetStat("lifetime", "ENEMIES_KILLED");
				Assert.Equal(killed, KoStatManager.Get.GetStat("game", "ENEMIES_KILLED"));
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.True(KoStatManager.Get.GetStat("lifetime", "ENEMIES_KILLED") >= killed);
				Assert.True(KoStatManager.Get.GetStat("game", "ENEMIES_KILLED") < killed);
			}
		}

		[Fact]
		public void ACatGivenToTheInventoryIsThereAfterARestart()
		{
			string dataPath;
			int count;
			using (Session session = new Session())
			{
				Play(session);
				int before = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;
				session.Debug("Give Non-Unique Cat");
				count = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;
				Assert.Equal(before + 1, count);
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				Play(session);
				// The cat given in the first run must still be counted after the reload.
				Assert.Equal(count, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);
			}
		}

		[Fact]
		public void TheCurrenciesReachEveryAnalyticsDestinationAndThePlayFabStatistics()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Debug("Set Gold to 1.57M");
				session.Debug("Save Now");
				// The Unity_Analytics log must hold the soft-currency profile entry.
				Assert.Contains("profile Soft=1570000", KoLogger.GetLogList("Unity_Analytics").Select(entry => entry.message));
				string server = Path.Combine(session.DataPath, "playfab-standin.json");
				Assert.True(session.WaitFor(() => JToken.Parse(File.ReadAllText(server)).SelectTokens("$..Statistics.Soft").Any(v => (int)v == 1570000), 35));
			}
		}

		[Fact]
		public void TheLogGoesToAFileAndOldLogsPastTheirRoomAreDeleted()
		{
			string dataPath = Path.Combine(Path.GetTempPath(), "catastrophe-tests", System.Guid.NewGuid().ToString("N"));
			string old = Path.Combine(dataPath, "logs", "log_0000.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(old));
			// Creates a 6 MiB zero-filled old log before the game starts. The game must delete
			// this file, and its current log must record loading the main scene.
			File.WriteAllBytes(old, new byte[6 * 1024 * 1024]);
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.False(File.Exists(old));
				string log = Quavarel.Managers.KoSingletonManager<KoLogToFile>.Get.GetSaveContent();
				Assert.Contains("Loading scene main", log);
			}
		}
	}
}
