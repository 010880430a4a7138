/*
 * Tests what a player finds on returning: the welcome back screen and offline earnings, the daily
 * login reward, compensations from the server record, redeem codes, blimp cats, the rate reminder,
 * video ads and their boosts, the notification bar, the offerwall and the diamond club. A return
 * means a first run (FirstRun or an explicit Session) and then a second Session on the same
 * folder; BackAfterAnHour adds an hour away through the debug menu's cheat and waits for the
 * welcome back screen. The blimp cat tests share ToTheBlimpCatsLocation, OkayWhatCoversTheArena
 * and CurrencyEntry to reach the right location, clear what covers the arena and pick the popup
 * entry. Server data is written straight into the record JSON in the data folder before a run
 * starts.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using Xunit;

namespace Catastrophe.Tests
{
	public class RetentionTests
	{
		/// <summary>
		/// A run that only needs to reach the battle and save a cat. The folder is returned after
		/// the session has been disposed.
		/// </summary>
		static string FirstRun()
		{
			using (Session first = new Session())
			{
				// At least one ticker save, then one more second of play before the session
				// closes.
				Assert.True(first.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized && PlayerInfo.Get.tickerSaves.Count > 0, 20));
				first.Game.Wait(1);
				return first.DataPath;
			}
		}

		static bool WelcomeBackOpen()
		{
			// GlobalUI.Exists guards Get, so polling during scene loads returns false and does not
			// read a missing UI.
			return GlobalUI.Exists && GlobalUI.Get.FullscreenUI.IsIDSpawned(GlobalUI.WELCOME_BACK_PROTOTYPE);
		}

		/// <summary>A return after an hour away, as a tester makes one: the debug menu's "Cheat Away Time 1 hour" once
		/// the game runs; the welcome back screen opens.</summary>
		static void BackAfterAnHour(Session back)
		{
			// Waits for a loaded enemy group and two more seconds before the cheat, then up to 15
			// seconds for the screen.
			Assert.True(back.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized && PlayerInfo.Get.currentEnemyGroup != null, 20));
			back.Game.Wait(2);
			back.Debug("Cheat Away Time 1 hour");
			Assert.True(back.WaitFor(WelcomeBackOpen, 15));
		}

		[Fact]
		public void BackFromAwayTheWelcomeBackScreenShowsTheOfflineEarningsAndCollectPaysThemOnce()
		{
			using (Session back = new Session(FirstRun()))
			{
				// a few seconds away are within the welcome back delay: no screen
				Assert.False(back.WaitFor(WelcomeBackOpen, 12));
				BackAfterAnHour(back);
				PlayerInfo info = PlayerInfo.Get;
				// The offline earnings are read before collecting, and must be above zero for the
				// hour away.
				double offline = info.GetCurrency(CurrencyType.OfflineSoft);
				double soft = info.SoftCurrency;
				Assert.True(offline > 0);
				// The label must begin with 01:00: for an hour away; the seconds are left free.
				Assert.Contains(back.Game.Show(), line => line.Contains("WelcomeBack(Clone)/timeAwayLabel\tYou were away for 01:00:"));

				// Collect is clicked twice; the second click must not pay again.
				back.Game.Click("CollectButton");
				back.Game.Click("CollectButton");

				Assert.Equal(0, info.GetCurrency(CurrencyType.OfflineSoft));
				// The gain must be at least the offline amount and at most 5 more, a margin for
				// other income during the clicks; for example, 120 offline allows a gain from 120
				// to 125.
				Assert.InRange(info.SoftCurrency - soft, offline, offline + 5);
			}
		}

		[Fact]
		public void TheFirstReturnOfTheDayGivesTheLoginRewardAndALaterOneThatDayGivesNone()
		{
			string data = FirstRun();
			double soft;
			using (Session back = new Session(data))
			{
				BackAfterAnHour(back);
				// On the first return, Day 1 is claimed and counted as one collected reward.
				Assert.True(DailyLoginManager.Get.IsTodaysRewardClaimed);
				Assert.Contains(back.Game.Show(), line => line.EndsWith("DailyLogin/Day1/Collected\tcollected"));
				Assert.Equal(1, DailyLoginManager.Get.GetActiveLoginSetInstance().collectedRewards);
				soft = PlayerInfo.Get.SoftCurrency;
				// The Day 1 reward brings soft currency to at least 500.
				Assert.True(soft >= 500);
			}
			using (Session again = new Session(data))
			{
				BackAfterAnHour(again);
				// A second return the same day leaves the count at 1 and Day 2 uncollected.
				Assert.Equal(1, DailyLoginManager.Get.GetActiveLoginSetInstance().collectedRewards);
				Assert.DoesNotContain(again.Game.Show(), line => line.EndsWith("DailyLogin/Day2/Collected\tcollected"));
				// Soft currency may grow by at most 50 from play; any more would mean a second
				// login reward.
				Assert.InRange(PlayerInfo.Get.SoftCurrency, soft, soft + 50);
			}
		}

		[Fact]
		public void ACompensationFromTheDashboardIsGivenOnceWithANoticeAndClaimedOnTheServer()
		{
			string data = FirstRun();
			string server = Path.Combine(data, "playfab-standin.json");
			JObject record = JObject.Parse(File.ReadAllText(server));
			// One compensation, guid 7, paying 25 Hard currency. The single quotes are accepted by
			// JArray.Parse.
			record["Compensations"] = JArray.Parse("[ { 'guid': 7, 'rewards': [ { 'ID': 'comp_outage', 'Category': 'HardCurrency', 'Item': 'Hard', 'Value': '25' } ] } ]");
			File.WriteAllText(server, record.ToString());

			using (Session back = new Session(data))
			{
				Assert.True(back.WaitFor(() => GlobalUI.Exists && GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_simple_okay"), 15));
				Assert.Contains(back.Game.Show(), line => line.EndsWith("PopupSimpleOkay(Clone)/Title\tCompensation"));
				// Hard currency reaches exactly 25 from 0, so the compensation was paid once.
				Assert.True(back.WaitFor(() => PlayerInfo.Get.HardCurrency == 25, 2));
				// The list on the server is emptied, leaving nothing to pay on a later start.
				Assert.Empty(JObject.Parse(File.ReadAllText(server))["Compensations"]);
			}
		}

		[Fact]
		public void ARedeemCodeGivesItsRewardOnceAndAnUnknownCodeNothing()
		{
			using (Session session = new Session())
			{
				// Codes are tried only after the compensation download has finished and the player
				// is loaded.
				Assert.True(session.WaitFor(() => KoPRManager.Exists && KoPRManager.Get.FinishedDownloadingCompensations && PlayerInfo.Get.IsLoaded, 15));
				double hard = PlayerInfo.Get.HardCurrency;

				// Spaces and lower case are accepted for this code.
				Assert.Equal(KoRedeemCodeResult.Successful, KoPRManager.Get.ClaimRewardCode(" welcome back "));
				// AlreadyClaimed shows that " welcome back " and "WELCOMEBACK" count as the same
				// code.
				Assert.Equal(KoRedeemCodeResult.AlreadyClaimed, KoPRManager.Get.ClaimRewardCode("WELCOMEBACK"));
				Assert.Equal(KoRedeemCodeResult.CouldNotFind, KoPRManager.Get.ClaimRewardCode("NOSUCHCODE"));
				// Only the first claim paid: 10 diamonds in all.
				Assert.Equal(hard + 10, PlayerInfo.Get.HardCurrency);
			}
		}

		/// <summary>The blimp cat popup's entry that pays currency: the one that is not the damage boost.</summary>
		static string CurrencyEntry(Session session)
		{
			// A missing label gives null, which becomes "". If Reward0 mentions damage, the
			// currency entry is Reward1; otherwise it is Reward0.
			return (session.Shown("Reward0/Consolation") ?? "").Contains("damage") ? "Reward1" : "Reward0";
		}

		[Fact]
		public void TheBlimpCatCaughtWithEnoughTapsGivesItsRewardDoubledByAVideo()
		{
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				// Starts the location quest, then waits up to two minutes for the minimum location
				// at which blimp cats can appear.
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				Assert.True(session.WaitFor(() => LocationManager.Get.LocationNumber >= StaticVariables.Get.GetInt("pirMinimumLocation"), 120));
				OkayWhatCoversTheArena(session);
				KoEvents.DispatchEvent(PanelPIR.DEBUG_SPAWN_BLIMP_CAT);
				session.Game.Wait(0.5);
				double before = PlayerInfo.Get.SoftCurrency + PlayerInfo.Get.HardCurrency + PlayerInfo.Get.PrestigeCurrency;

				// Two clicks are not enough to catch the blimp: two seconds later, no popup.
				session.Game.Click("BlimpCat");
				session.Game.Click("BlimpCat");
				session.Game.Wait(2);
				Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_blimp_cat_video"));

				// Eight more, ten in all, end either in the video popup or in a notification for a
				// plain reward.
				for (int i = 0; i < 8; i++) session.Game.Click("BlimpCat");
				Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_blimp_cat_video") || GlobalUI.Get.MainUI.IsIDSpawned("ui_popup_notification"), 5));
				// Only the popup path has entries. The currency entry shows its doubled value, and
				// its video must play to the end.
				if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_blimp_cat_video"))
				{
					string currency = CurrencyEntry(session);
					Assert.Contains(session.Game.Show(), line => line.Contains("PopupBlimpCatVideo(Clone)/" + currency + "/Doubled\t"));
					session.Game.Click(currency + "/WatchButton");
					Assert.Contains(session.Log, line => line.Contains("Ad closed. Watched to the end: True"));
				}
				// The sum of soft, hard and prestige currency must rise, whichever way the reward
				// was paid.
				Assert.True(session.WaitFor(() => PlayerInfo.Get.SoftCurrency + PlayerInfo.Get.HardCurrency + PlayerInfo.Get.PrestigeCurrency > before, 3));
			}
		}

		/// <summary>A quest started and its enemies killed with the debug menu up to location 2, where blimp cats fly.</summary>
		static void ToTheBlimpCatsLocation(Session session)
		{
			Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
			// The location quest must run before the kills can move the player on.
			CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
			session.Game.Key(KeyCode.Space);
			// Up to ten kills, half a second apart, stopping once location 2 is reached.
			for (int i = 0; i < 10 && LocationManager.Get.LocationNumber < 2; i++)
			{
				session.Game.Click("Kill current enemy");
				session.Game.Wait(0.5);
			}
			session.Game.Key(KeyCode.Space);
		}

		/// <summary>The blimp flies over the arena only: the player okays what covers it (a tip, the location's reward).</summary>
		static void OkayWhatCoversTheArena(Session session)
		{
			// Up to five Okay clicks, stopping as soon as the combat screen has focus.
			for (int i = 0; i < 5 && !GlobalUI.Get.IsCombatScreenInFocus; i++)
			{
				session.Game.Click("OkayButton");
				session.Game.Wait(0.5);
			}
		}

		[Fact]
		public void ASecondBlimpCatInOneSessionIsCaughtAndPaysToo()
		{
			using (Session session = new Session())
			{
				ToTheBlimpCatsLocation(session);

				// Two blimps in one session; each must pay on its own.
				for (int blimp = 0; blimp < 2; blimp++)
				{
					OkayWhatCoversTheArena(session);
					double before = PlayerInfo.Get.SoftCurrency + PlayerInfo.Get.HardCurrency + PlayerInfo.Get.PrestigeCurrency;
					KoEvents.DispatchEvent(PanelPIR.DEBUG_SPAWN_BLIMP_CAT);
					session.Game.Wait(0.5);
					// All ten clicks on the blimp must return null.
					for (int i = 0; i < 10; i++) Assert.Null(session.Game.Click("BlimpCat"));
					// a plain reward is paid with a side notification; the others wait in the popup
					Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_blimp_cat_video") || PlayerInfo.Get.SoftCurrency + PlayerInfo.Get.HardCurrency + PlayerInfo.Get.PrestigeCurrency > before, 5));
					// Takes the currency entry of the popup.
					session.Game.Click(CurrencyEntry(session) + "/TakeButton");
					Assert.True(session.WaitFor(() => PlayerInfo.Get.SoftCurrency + PlayerInfo.Get.HardCurrency + PlayerInfo.Get.PrestigeCurrency > before, 3));
				}
			}
		}

		[Fact]
		public void ABlimpCatsDamageBoostShowsOnTheHUDAndRaisesTheDamagePerSecondUntilItEnds()
		{
			using (Session session = new Session())
			{
				ToTheBlimpCatsLocation(session);

				// blimp cats until one offers the damage boost: its entry is taken, the other blimps' first one
				string entry = null;
				double before = 0;
				// Up to 15 blimps, stopping at the first one that offers the damage boost.
				for (int blimp = 0; blimp < 15 && entry == null; blimp++)
				{
					OkayWhatCoversTheArena(session);
					KoEvents.DispatchEvent(PanelPIR.DEBUG_SPAWN_BLIMP_CAT);
					// The first click that returns null means the blimp is clickable; nine more
					// follow.
					Assert.True(session.WaitFor(() => session.Game.Click("BlimpCat") == null, 10));
					for (int i = 0; i < 9; i++) session.Game.Click("BlimpCat");
					// a plain reward is given with a side notification, and no popup
					if (!session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_blimp_cat_video"), 5)) continue;
					// entry stays null when neither reward mentions damage.
					entry = new[] { "Reward0", "Reward1" }.FirstOrDefault(reward => (session.Shown(reward + "/Consolation") ?? "").Contains("damage"));
					// DPS is read before taking the reward, as the baseline for the boost.
					before = PlayerInfo.Get.AverageDPS;
					// When no damage entry was found, Reward0 is taken, so the popup is closed
					// before the next blimp.
					session.Game.Click((entry ?? "Reward0") + "/TakeButton");
					session.Game.Wait(1);
				}
				Assert.NotNull(entry);

				// The HUD icon shows the x1.5 multiplier.
				Assert.Equal("x1.5", session.Shown("BlimpBuffIcon(Clone)/Multiplier"));
				int left = int.Parse(session.Shown("BlimpBuffIcon(Clone)/Countdown"));
				// The countdown starts between 25 and 29 seconds.
				Assert.InRange(left, 25, 29);
				// AverageDPS is 1.5 times the baseline to 3 decimal places; for example, 200
				// becomes 300.
				Assert.Equal(before * 1.5, PlayerInfo.Get.AverageDPS, 3);
				session.Game.Wait(2);
				Assert.True(int.Parse(session.Shown("BlimpBuffIcon(Clone)/Countdown")) < left);

				// When the countdown label disappears, within 32 seconds, DPS must be back at the
				// baseline.
				Assert.True(session.WaitFor(() => session.Shown("BlimpBuffIcon(Clone)/Countdown") == null, 32));
				Assert.Equal(before, PlayerInfo.Get.AverageDPS, 3);
			}
		}

		[Fact]
		public void TheRateReminderSendsALowRatingToFeedbackAndAHighOneToTheStoreThenAsksNoMore()
		{
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				// Calls the dialogue directly with false, then checks that the popup opened.
				PlayerInfo.ShowRateUsDialogue(false);
				session.Game.Wait(0.5);
				Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_rate_reminder"));

				// Two stars opens a mailto link for feedback and leaves showReminder true.
				session.Game.Click("Star2");
				Assert.Contains(session.Log, line => line.StartsWith("Application.OpenURL: mailto:"));
				Assert.True(PlayerInfo.Get.showReminder);

				// Five stars opens the store link read from StaticVariables, clears showReminder,
				// and the popup closes.
				session.Game.Click("Star5");
				Assert.Contains(session.Log, line => line == "Application.OpenURL: " + StaticVariables.Get.GetString("androidRateUsLink"));
				Assert.False(PlayerInfo.Get.showReminder);
				session.Game.Wait(1);
				Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_rate_reminder"));

				// With showReminder false, asking again shows nothing.
				PlayerInfo.ShowRateUsDialogue(false);
				session.Game.Wait(0.5);
				Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_rate_reminder"));
			}
		}

		[Fact]
		public void AVideoWatchedFromTheVideoAdsScreenStartsItsBoostButNoneIsOfferedBeforeAQuest()
		{
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				// Tab 5 before any quest shows the no-rewards label and no Watch button.
				session.ClickTab(5);
				session.Game.Wait(0.5);
				Assert.Contains(session.Game.Show(), line => line.EndsWith("PopupVideoAds(Clone)/noRewardsLabel\tVideos for rewards open after location 5"));
				Assert.DoesNotContain(session.Game.Show(), line => line.Contains("WatchButton"));
				session.Game.Click("BattleTab");
				session.Game.Wait(0.5);

				// Once the quest has started, the same tab offers a Ready video.
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				session.ClickTab(5);
				session.Game.Wait(0.5);
				session.Game.Click("VideoAdEntry(Clone)/Ready/WatchButton");
				session.Game.Wait(0.5);

				Assert.Contains(session.Log, line => line.Contains("Ad closed. Watched to the end: True"));
				// One watched video adds one ad ability, with about 29 minutes and 50 seconds
				// left.
				Assert.Single(PlayerInfo.Get.adAbilities);
				Assert.Contains(session.Game.Show(), line => line.Contains("VideoAdEntry(Clone)/Running/TimeLeft\t0:29:5"));
				// The gold boost was activated less than 5 seconds ago, so this video was the gold
				// one.
				Assert.True(CatAds.CalcTimeSinceActivation("ad_gold_boost").TotalSeconds < 5);
			}
		}

		/// <summary>Opens the videos tab and watches both of its videos.</summary>
		static void WatchBothVideos(Session session)
		{
			// Opens tab 5 and clicks the Ready entry's Watch button twice, a second apart.
			session.ClickTab(5);
			session.Game.Wait(0.5);
			for (int i = 0; i < 2; i++)
			{
				session.Game.Click("VideoAdEntry(Clone)/Ready/WatchButton");
				session.Game.Wait(1);
			}
		}

		[Fact]
		public void AWatchedVideosCooldownAndGoldBoostLastThroughARestart()
		{
			string data;
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				WatchBothVideos(session);
				data = session.DataPath;
			}
			using (Session back = new Session(data))
			{
				Assert.True(back.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				back.ClickTab(5);
				back.Game.Wait(0.5);
				// After the restart, both entries are still running with 29 minutes and some
				// seconds left.
				Assert.Equal(2, back.Game.Show().Count(line => line.Contains("VideoAdEntry(Clone)/Running/TimeLeft\t0:29:")));
				// The gold modifier from abilities still reads a PercentCompounding of 2 after the
				// restart.
				Assert.Equal(2, ModifierManager.Get.GetGlobalModifiers("Gold", ModifierSource.Abilities).PercentCompounding);
			}
		}

		[Fact]
		public void AWatchedVideosBoostShowsItsTimeLeftOnTheBattleScreenCountingDownThroughARestart()
		{
			string data, watched, other;
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				session.ClickTab(5);
				session.Game.Wait(0.5);
				session.Game.Click("VideoAdEntry(Clone)/Ready/WatchButton");
				session.Game.Wait(1);
				session.Game.Click("BattleTab");
				session.Game.Wait(1.5);

				// Tells which boost was watched from the gold boost's age: under a minute means
				// gold; otherwise it was damage.
				bool gold = CatAds.CalcTimeSinceActivation("ad_gold_boost").TotalMinutes < 1;
				watched = gold ? "GoldBoostDuration" : "DamageBoostDuration";
				other = gold ? "DamageBoostDuration" : "GoldBoostDuration";
				// The HUD is found through its component, so that each boost's AdGraphic can be
				// checked.
				Transform hud = Object.FindObjectOfType<PanelLocationHUD>().transform;
				Assert.Equal("0h 29m", session.Shown(watched + "/DurationText"));
				Assert.True(hud.Find(watched + "/AdGraphic").gameObject.activeSelf);
				Assert.Equal("", session.Shown(other + "/DurationText"));
				Assert.False(hud.Find(other + "/AdGraphic").gameObject.activeSelf);

				// Okay up to ten times, half a second apart, until the Reward active notice shows.
				for (int i = 0; i < 10 && !session.Shows("Reward active"); i++)
				{
					session.Game.Click("OkayButton");
					session.Game.Wait(0.5);
				}
				Assert.True(session.Shows("Reward active"));
				// One more Okay closes the notice; two seconds later it must be gone.
				session.Game.Click("OkayButton");
				session.Game.Wait(2);
				Assert.False(session.Shows("Reward active"));
				data = session.DataPath;
			}
			using (Session back = new Session(data))
			{
				// The countdown continues in the next run: within 70 seconds the label reaches 0h
				// 28m, the other boost stays empty, and the notice does not return.
				Assert.True(back.WaitFor(() => back.Shown(watched + "/DurationText") == "0h 28m", 70));
				Assert.Equal("", back.Shown(other + "/DurationText"));
				Assert.False(back.Shows("Reward active"));
			}
		}

		[Fact]
		public void InAQuestTheVideosTabFlashesWhileAVideoRewardIsReady()
		{
			string data;
			using (Session first = new Session())
			{
				Assert.True(first.WaitFor(() => MainGameBehaviour.Exists && CatDialogueManager.Get.IsCoreTutorialComplete, 25));
				data = first.DataPath;
			}
			using (Session back = new Session(data))
			{
				// Starts only once an ad is ready, so a still flash cannot be put down to no video
				// being available.
				Assert.True(back.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized && CatAds.Get.IsAdReady, 20));
				CanvasGroup flash = GameObject.Find("NavigationMenu/adFlash").GetComponent<CanvasGroup>();
				float still = flash.alpha;
				back.Game.Wait(0.5);
				Assert.Equal(still, flash.alpha);

				// Outside a quest, the alpha stays still; inside one, it must change within half a
				// second.
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				back.Game.Wait(0.5);
				Assert.NotEqual(still, flash.alpha);

				// both videos watched: no reward is ready and the flash stops
				WatchBothVideos(back);
				// The alpha is sampled twice, half a second apart; equal values mean the flash has
				// stopped.
				float stopped = flash.alpha;
				back.Game.Wait(0.5);
				Assert.Equal(stopped, flash.alpha);
			}
		}

		[Fact]
		public void QuittingPostsTheCatSlotReminderAndTheBanNoticeShowsInTheNotificationBarOneMessageAtATime()
		{
			string data;
			using (Session first = new Session())
			{
				Assert.True(first.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				first.Game.Wait(1);
				// Quitting schedules the cat slot reminder, checked through its log line.
				first.Game.Quit();
				Assert.Contains(first.Log, line => line.StartsWith("[KoNotificationAPI] Scheduled \"Your next cat slot is available for purchase.\""));
				data = first.DataPath;
			}
			string server = Path.Combine(data, "playfab-standin.json");
			JObject record = JObject.Parse(File.ReadAllText(server));
			// The ban is set in the record before the next start.
			record["Banned"] = true;
			File.WriteAllText(server, record.ToString());

			using (Session banned = new Session(data))
			{
				string notice = null;
				// Keeps the first notification bar line and requires it to be the suspension
				// notice.
				Assert.True(banned.WaitFor(() => (notice = banned.Game.Show().FirstOrDefault(line => line.StartsWith("GlobalUI/NotificationQueue/"))) != null && notice.EndsWith("This account has been suspended."), 15));
				// A second message, queued for one second, must wait while the notice still shows.
				NotificationQueue.Get.Enqueue("second", 1f);
				banned.Game.Wait(1);
				Assert.Contains(banned.Game.Show(), line => line.EndsWith("This account has been suspended."));
				// The second message appears within 12 seconds, once the notice has been shown.
				Assert.True(banned.WaitFor(() => banned.Game.Show().Any(line => line.StartsWith("GlobalUI/NotificationQueue/") && line.EndsWith("\tsecond")), 12));
			}
		}

		[Fact]
		public void TheShopsOfferwallEntryOpensTheOfferwallOnlyWhenTheConfirmationIsAccepted()
		{
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				session.Game.Click("TabSpecial");
				// The special tab's hard currency category lists the offerwall entry.
				Assert.Equal("FREE DIAMONDS", session.Shown("HardCategory/contentRoot/ShopOfferwallEntry(Clone)/Title"));

				// The entry asks for confirmation first; No closes the popup without opening the
				// offerwall.
				session.Game.Click("ShopOfferwallEntry(Clone)");
				session.Game.Wait(0.5);
				Assert.Equal("Offer Wall", session.Shown("PopupSimpleYesNo(Clone)/Title"));
				session.Game.Click("NoButton");
				session.Game.Wait(1);
				Assert.DoesNotContain(session.Log, line => line.Contains("offerwall opened"));

				// Yes opens the offerwall, logged as shown from the shop.
				session.Game.Click("ShopOfferwallEntry(Clone)");
				session.Game.Wait(0.5);
				session.Game.Click("YesButton");
				session.Game.Wait(1);
				Assert.Contains(session.Log, line => line == "[CatAds] Showing the offerwall (shop)");
			}
		}

		[Fact]
		public void TheDiamondClubEndsUnpaidAndAMembershipPaysItsDiamondsOnTheNextReturn()
		{
			string data;
			using (Session session = new Session())
			{
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
				// Spawns the club popup directly, with the shop item ID as its data.
				GlobalUI.Get.FullscreenUI.Spawn("ui_popup_diamond_club", "shop_diamond_club");
				session.Game.Wait(0.5);
				Assert.Equal("20 diamonds a day for 30 days", session.Shown("PopupDiamondClub(Clone)/Line2"));

				session.Game.Click("PurchaseButton");
				Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_purchase_result"), 3));
				// The purchase shows a result but adds no RepeatableRewardByDate, so no membership
				// was granted.
				Assert.Empty(CatInventoryManager.Get.GetItemsOfType<RepeatableRewardByDate>());

				// Grants the membership item directly, so the next run has one to pay out.
				CatPurchaseManager.Get.GiveItem(CatPurchaseManager.Get.GetPurchaseItem("purchase_diamond_club"));
				data = session.DataPath;
			}
			using (Session back = new Session(data))
			{
				BackAfterAnHour(back);
				// After the hour away, the day's 20 diamonds are already paid when the welcome
				// back screen opens.
				Assert.Equal(20, PlayerInfo.Get.HardCurrency);
				// Collect leads on to the payout popup.
				back.Game.Click("CollectButton");
				Assert.True(back.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned(WelcomeBack.DIAMOND_CLUB_PAYOUT_PROTOTYPE), 3));
				Assert.Equal("Diamond Club: 20 diamonds for today", back.Shown("PopupDiamondClubPayout(Clone)/descriptionLabel"));
				// Today's payout is taken, so the reward cannot be claimed again now.
				Assert.False(CatInventoryManager.Get.GetItemsOfType<RepeatableRewardByDate>()[0].IsClaimableNow());
			}
		}
	}
}
