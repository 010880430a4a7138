/*
 * Tests location progress, boss fights, the small team challenge, duels and prestige on a fresh
 * Session. Progress is forced through the game's debug menu: KillUntil and Debug press Space
 * before and after their debugger clicks, and KillUntil repeats the kill button until its
 * condition holds, for at most 40 kills. OpenMain must run first, so that the tutorial has
 * finished and a cat is fighting. StartChallenge then goes through the quests tab UI to start the
 * challenge whose ID the tests check.
 */
using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catastrophe.Tests
{
	public class ProgressionTests
	{
		/// <summary>
		/// The quest ID that StartChallenge must end up starting, and that later assertions compare
		/// against.
		/// </summary>
		const string Challenge = "quest_challenge_small_team";

		/// <summary>
		/// An empty IEventListener, used only as the listener object that goes with a callback.
		/// </summary>
		class Listener : IEventListener { }

		static void OpenMain(Session session)
		{
			// Stricter than a plain scene check: at least one ticker must exist and the core
			// tutorial must be complete.
			Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized && PlayerInfo.Get.GetTickerCount > 0 && CatDialogueManager.Get.IsCoreTutorialComplete, 25));
		}

		static bool InBossFight()
		{
			// False while no group is loaded. True only while the group has boss health and still
			// has a living enemy.
			EnemyGroup group = PlayerInfo.Get.currentEnemyGroup;
			return group != null && group.TotalBossHealth > 0 && group.FirstAliveEnemy != null;
		}

		/// <summary>Kills the enemies with the game's debugger ("Kill current enemy") until the condition holds.</summary>
		static void KillUntil(Session session, Func<bool> done)
		{
			// Space is pressed once before and once after the kills, so the keyboard state is the
			// same whether the loop stops early or at the cap.
			session.Game.Key(KeyCode.Space);
			for (int kills = 0; kills < 40 && !done(); kills++)
			{
				session.Game.Click("Kill current enemy");
				// Gives done up to one second after each kill. The result is ignored because the
				// loop checks done again, and the final Assert fails the test if 40 kills pass
				// first.
				session.WaitFor(done, 1);
			}
			session.Game.Key(KeyCode.Space);
			Assert.True(done());
		}

		/// <summary>
		/// One debugger button press, between the same pair of Space presses that KillUntil uses.
		/// </summary>
		static void Debug(Session session, string button)
		{
			session.Game.Key(KeyCode.Space);
			session.Game.Click(button);
			session.Game.Key(KeyCode.Space);
		}

		static void StartChallenge(Session session)
		{
			session.ClickTab((int)NavigationTabs.Quests);
			Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_quests"), 2));
			// A short wait after the tab spawns, before its category button is clicked.
			session.Game.Wait(0.2);
			session.Game.Click("Categories/Challenge");
			session.Game.Click("ChallengeEntry(Clone)/Button");
			// Checks that the entry clicked is Small Team before StartButton is pressed.
			Assert.Contains(session.Game.Show(), line => line.EndsWith("TabQuests(Clone)/Info/Title\tSmall Team"));
			session.Game.Click("StartButton");
			Assert.Equal(Challenge, PlayerInfo.Get.currentQuestInstance.questID);
		}

		[Fact]
		public void PassingALocationsGoalMovesToTheNextLocationAndGivesItsReward()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				// Killing up to location 2 must move the HUD label and pay the location's reward
				// once.
				KillUntil(session, () => PlayerInfo.Get.location == 2);

				Assert.Contains(session.Game.Show(), line => line.EndsWith("PanelLocationHUD(Clone)/locLabel\t2"));
				// HardCurrency at exactly 5 from zero means the 5-diamond reward was paid a single
				// time.
				Assert.Contains(session.Game.Show(), line => line.EndsWith("PopupPurchaseResult(Clone)/Title\tYOU EARNED 5 DIAMONDS!"));
				Assert.Equal(5, PlayerInfo.Get.HardCurrency);
				Assert.Equal(2, LocationManager.Get.HighestLocationReached);
			}
		}

		[Fact]
		public void OutsideAQuestAOneTimeLocationRewardIsGivenOnceThoughTheLocationIsPassedAgain()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				// Location 5 first, then its boss, which is left alive.
				KillUntil(session, () => PlayerInfo.Get.location == 5);
				KillUntil(session, InBossFight);

				// the boss outlasts the timer: back to location 4, whose goal moves the player on again without Recruiter
				Assert.True(session.WaitFor(() => PlayerInfo.Get.location == 4, 40));
				// Location 4's goal moves the player to 5 again, yet Cat0005 must be owned only
				// once and no cage unlock may be logged.
				KillUntil(session, () => PlayerInfo.Get.location == 5);
				Assert.Single(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(ActorID.Cat0005)));
				Assert.DoesNotContain(session.Log, line => line.Contains("trying to unlock a cage"));
			}
		}

		[Fact]
		public void ALostBossFightFallsBackALocationUntilThePlayerFightsAgain()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				StartChallenge(session);
				// In the challenge, the boss is at location 3 and its bar shows 1.22 K HP.
				KillUntil(session, InBossFight);
				Assert.Equal(3, PlayerInfo.Get.location);
				Assert.Contains(session.Game.Show(), line => line.EndsWith("GroupTimerBar/hpText\t1.22 K HP"));

				// the boss outlasts the timer: back to location 2, where the cleared waves no longer move the player on
				Assert.True(session.WaitFor(() => PlayerInfo.Get.location == 2, 32));
				// After the fall back, the player must advance by hand. Four more seconds at
				// location 2 show that no automatic move happens.
				Assert.True(LocationManager.Get.RequiresUserManualLocationAdvance);
				session.Game.Wait(4);
				Assert.Equal(2, PlayerInfo.Get.location);
				Assert.Contains(session.Game.Show(), line => line.EndsWith("PanelLocationHUD(Clone)/FightButton/Label\tFight!"));

				// the quest's end location: the boss is announced and the game waits for the player
				session.Game.Click("FightButton");
				// FightButton moves the player to location 3, the quest's end location.
				Assert.Equal(3, PlayerInfo.Get.location);
				Assert.Contains(session.Game.Show(), line => line.EndsWith("BossBattlePopup(Clone)/BossName\tBig Dog"));
				// The boss popup keeps the game paused until its own FightButton is pressed.
				Assert.True(PlayerInfo.Get.IsGamePaused);
				session.Game.Click("BossBattlePopup(Clone)/FightButton");
				Assert.False(PlayerInfo.Get.IsGamePaused);
				Assert.True(session.WaitFor(InBossFight, 10));
				// Cat0002 must be owned exactly once at this point.
				Assert.Single(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(ActorID.Cat0002)));
			}
		}

		[Fact]
		public void AChallengeStartsAtItsFirstLocationWithItsRulesAndAskedToForfeitThePlayerCanStay()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				StartChallenge(session);

				// The challenge starts at location 1, with the first cat at level 5 under its
				// rules.
				Assert.Equal(1, PlayerInfo.Get.location);
				Assert.Equal(5, PlayerInfo.Get.tickerSaves[0].level);

				// the in-progress quest's button would forfeit it: the player says no and stays
				session.Game.Wait(1);
				session.ClickTab((int)NavigationTabs.Quests);
				// Waits for the StartButton label to read In progress, which is the button that
				// would forfeit the quest.
				Assert.True(session.WaitFor(() => session.Game.Show().Exists(line => line.EndsWith("TabQuests(Clone)/StartButton/Label\tIn progress")), 2));
				session.Game.Click("StartButton");
				Assert.Contains(session.Game.Show(), line => line.EndsWith("PopupSimpleYesNo(Clone)/Title\tForfeit Quest?"));
				session.Game.Click("NoButton");
				session.Game.Wait(0.5);
				// After No, the challenge is still the current quest.
				Assert.Equal(Challenge, PlayerInfo.Get.currentQuestInstance.questID);
			}
		}

		[Fact]
		public void BeatingTheLastBossWinsTheChallengeItsRewardsAndItCannotBeReplayedPastItsLimit()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				StartChallenge(session);
				double soft = PlayerInfo.Get.SoftCurrency;
				// The current quest instance is cleared when the challenge ends, which here means
				// the last boss is beaten.
				KillUntil(session, () => PlayerInfo.Get.currentQuestInstance == null);

				Assert.Contains(session.Game.Show(), line => line.EndsWith("PopupEventResult(Clone)/Header\tVictory!"));
				Assert.Contains(session.Game.Show(), line => line.EndsWith("PopupEventResult(Clone)/NextRoundReward/Reward\t1 Basic Box"));
				// The Victory popup and the box reward, one completion counted, the box in
				// gachaboxes, and at least 500 more soft currency than at the start.
				Assert.Equal(1, PlayerInfo.Get.GetQuestInstance(CatQuestManager.Get.GetQuestData(Challenge)).timesCompleted);
				Assert.Contains("shop_box_basic", PlayerInfo.Get.gachaboxes);
				Assert.True(PlayerInfo.Get.SoftCurrency >= soft + 500);

				// won once, its limit: trying to play it again starts nothing
				session.Game.Click("ClaimButton");
				session.Game.Wait(1);
				session.ClickTab((int)NavigationTabs.Quests);
				session.Game.Wait(0.5);
				session.Game.Click("ChallengeEntry(Clone)/Button");
				session.Game.Click("StartButton");
				session.Game.Wait(0.5);
				// The quest stays Awarded and no quest is current, so the second start was
				// refused.
				Assert.Equal(QuestData.State.Awarded, CatQuestManager.Get.GetQuestData(Challenge).GetState());
				Assert.Null(PlayerInfo.Get.currentQuestInstance);
			}
		}

		[Fact]
		public void ADuelNeedsASecondCatAndLostLeavesTheDuellingCatDead()
		{
			using (Session session = new Session())
			{
				bool? won = null;
				// FINISHED_1V1 carries the win flag as parameter 0. won stays null until the event
				// fires, so HasValue tells whether the duel has ended.
				KoEvents.RegisterEventListener(MainGame.FINISHED_1V1, new Listener(), epi => won = epi.GetParameter<bool>(0));
				OpenMain(session);
				MainGame game = MainGameBehaviour.Get.mMainGame;

				// one cat alone is never sent to a duel
				Debug(session, "Enter 1v1");
				// With one cat, Enter 1v1 only logs; no duel starts.
				Assert.False(game.IsInOneVOne);
				Assert.Contains(session.Log, line => line.Contains("Could not pick a cat for 1v1"));

				Debug(session, "EASY ADD");
				// EASY ADD brings the cat count to 2, enough for the duel to start.
				Assert.Equal(2, PlayerInfo.Get.GetTickerCount);
				Debug(session, "Enter 1v1");
				Assert.True(game.IsInOneVOne);
				Assert.Equal("1 vs 1!", session.Shown("PanelDuel(Clone)/Title"));
				Assert.True(session.WaitFor(() => won.HasValue, 15));

				// nobody pressed the quick-time button: the bar ran out and the cat lost
				Assert.False(won.Value);
				// After the loss the duel has ended and the cat in ticker save 0 is dead.
				Assert.False(game.IsInOneVOne);
				Assert.False(PlayerInfo.Get.tickerSaves[0].catInstance.IsAlive);
			}
		}

		[Fact]
		public void ADuelWhoseButtonIsPressedIsWonAndTheCatLives()
		{
			using (Session session = new Session())
			{
				bool? won = null;
				KoEvents.RegisterEventListener(MainGame.FINISHED_1V1, new Listener(), epi => won = epi.GetParameter<bool>(0));
				OpenMain(session);
				Debug(session, "EASY ADD");
				Debug(session, "Enter 1v1");

				// Presses the quick-time button every half second, at most 40 times, until the
				// event reports a result.
				for (int presses = 0; presses < 40 && !won.HasValue; presses++)
				{
					session.Game.Click("DuelQTButton");
					session.Game.Wait(0.5);
				}

				Assert.True(won.Value);
				Assert.True(PlayerInfo.Get.tickerSaves[0].catInstance.IsAlive);
			}
		}

		[Fact]
		public void APrestigePaysForTheLocationsReachedAndAGadgetIsDismantledOnlyWithTheDiamondsItCosts()
		{
			using (Session session = new Session())
			{
				OpenMain(session);
				// Reaching location 3 sets this prestige's highest location to 3.
				KillUntil(session, () => PlayerInfo.Get.location == 3);
				Assert.Equal(3, LocationManager.Get.HighestLocationReachedThisPrestige);

				// a paid reset counts the prestige, as PopupPurchaseReset and PopupPrestigeRewards.NoPrestige do
				KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, PrestigeManager.TIMES_PRESTIGED, 1d);
				// The prestige pays as many prestige points as the highest location reached, 3
				// here, and resets that count to 0.
				Assert.Equal(3, PlayerInfo.Get.PrestigeCurrency);
				Assert.Equal(0, LocationManager.Get.HighestLocationReachedThisPrestige);

				// a gadget's details, as PrestigeItemEntry.ShowDetails opens them: dismantling costs 10 diamonds, the player has 5
				PrestigeItem gadget = new PrestigeItem { data = new PrestigeItem.ItemData { id = "gadget", nameLoc = "ui_prestige_assault", fullDescLoc = "ui_prestige_assault" }, purchaseCost = 2 };
				PlayerInfo.Get.prestigeItems.Add(gadget);
				GlobalUI.Get.FullscreenUI.Spawn(GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_gadget"), gadget);
				// The label shows the refund: purchaseCost 2 comes back as prestige currency,
				// taking it from 3 to 5 once the dismantle succeeds.
				Assert.Equal("Dismantle for 2", session.Shown("PopupGadget(Clone)/DismantleLabel"));
				session.Game.Click("DismantleButton");
				Assert.Equal("You do not have enough diamonds.", session.Shown("PopupSimpleOkay(Clone)/Description"));
				Assert.Contains(gadget, PlayerInfo.Get.prestigeItems);

				// The 5 from location 2's reward plus these 5 make the 10 diamonds the dismantle
				// costs.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 5);
				session.Game.Click("OkayButton");
				session.Game.Click("DismantleButton");
				Assert.DoesNotContain(gadget, PlayerInfo.Get.prestigeItems);
				// 10 minus 10 leaves 0 diamonds; prestige currency rises from 3 to 5 by the
				// gadget's cost of 2.
				Assert.Equal(0, PlayerInfo.Get.HardCurrency);
				Assert.Equal(5, PlayerInfo.Get.PrestigeCurrency);
			}
		}
	}
}
