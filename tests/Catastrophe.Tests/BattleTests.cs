/*
 * Tests the main scene's battle on a fresh Session, driving input through session.Game (clicks,
 * taps, drags, keys, waits). Each test first waits in WaitForFirstCat until the tutorial has
 * placed the first cat and finished, then reads state straight from the game's singletons through
 * the Game and Wave shortcuts. Only the drag test restarts: it opens a second Session on the first
 * run's folder to check the saved position.
 */
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using Xunit;

namespace Catastrophe.Tests
{
	/// <summary>The battle of the main scene: the idle loop, crits, the tap panel, dragging, drops, pause.</summary>
	public class BattleTests
	{
		/// <summary>
		/// An empty IEventListener, needed only as the listener object that goes with each
		/// callback.
		/// </summary>
		class Listener : IEventListener { }

		/// <summary>
		/// Both are read anew on every use, so Wave returns whichever group is current after a wave
		/// changes.
		/// </summary>
		static MainGame Game { get { return MainGameBehaviour.Get.mMainGame; } }
		static EnemyGroup Wave { get { return PlayerInfo.Get.currentEnemyGroup; } }

		/// <summary>A first run: the tutorial puts the first cat (Fury) in the first slot, then ends.</summary>
		static bool WaitForFirstCat(Session session)
		{
			// The && order matters: Exists is checked before Game is read, and Wave only once a
			// ticker exists. The 25 seconds cover the tutorial.
			return session.WaitFor(() => MainGameBehaviour.Exists && Game != null && Game.TickerCount > 0 && Wave != null
				&& CatDialogueManager.Get.IsCoreTutorialComplete, 25);
		}

		[Fact]
		public void TheFirstCatFightsTheWavesAndEarnsGold()
		{
			using (Session session = new Session())
			{
				Assert.True(WaitForFirstCat(session));
				// The first cat is expected as Cat0004, in CatSlot01, at ticker save 0.
				Assert.Equal(ActorID.Cat0004, PlayerInfo.Get.tickerSaves[0].CatID);
				Assert.Equal(CatSlotID.CatSlot01, PlayerInfo.Get.tickerSaves[0].catSlot);

				// Damage, then a completed wave, then gold; each wait starts only after the stage
				// before it.
				Assert.True(session.WaitFor(() => Wave.HealthRemaining < Wave.TotalHealth, 5));
				Assert.True(session.WaitFor(() => PlayerInfo.Get.waveNumber == 1, 20));
				Assert.True(session.WaitFor(() => PlayerInfo.Get.SoftCurrency > 0, 15));

				var shown = session.Game.Show();
				// Any wave count from 0 to 3 is accepted, because waves keep advancing until Show
				// is read. The wallet line just must not read 0.
				Assert.Contains(shown, line => System.Text.RegularExpressions.Regex.IsMatch(line, "progressLabel\tWaves [0-3]/3$"));
				Assert.Contains(shown, line => line.StartsWith("GlobalUI/Wallet/Soft\t") && line != "GlobalUI/Wallet/Soft\t0");
			}
		}

		[Fact]
		public void TappingTheCatCrits()
		{
			using (Session session = new Session())
			{
				Assert.True(WaitForFirstCat(session));
				// The crit must be ready before the tap, and the tip that comes with it must be
				// okayed because it covers the arena.
				Assert.True(session.WaitFor(() => Game.GetTicker(0).ReadyForTapAction, 15));
				// the first ready crit brings its tip, which covers the arena until okayed
				Assert.True(session.WaitFor(() => GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_dialogue_okay"), 2));
				session.Game.Click("OkayButton");
				// Selecting the cat and then tapping must invoke exactly one crit.
				session.Game.Click("Cat0004");
				session.Game.Tap();

				Assert.True(session.WaitFor(() => KoStatManager.Get.GetStat("game", "CRITS_INVOKED", 0) == 1, 6));
			}
		}

		[Fact]
		public void TheFuryCatsPanelDealsTapDamage()
		{
			using (Session session = new Session())
			{
				int taps = 0;
				// Counts ENEMY_TAPPED events apart from the damage they do.
				KoEvents.RegisterEventListener("ENEMY_TAPPED", new Listener(), () => taps++);
				Assert.True(WaitForFirstCat(session));
				// Starts from a living cat and a full-health wave, so that health lost from here
				// is measured from the full total.
				Assert.True(session.WaitFor(() => !Game.GetTicker(0).IsDead && Wave.HealthRemaining == Wave.TotalHealth, 5));
				double health = Wave.HealthRemaining;

				for (int i = 0; i < 5; i++)
					session.Game.Click("TapPanel");

				Assert.Equal(5, taps);
				// Tap damage is the Flat modifier times the wave's total health; for example, Flat
				// 0.01 on 1000 health gives 10 per tap and 50 for five taps. The check is at
				// least, not equal, because the cat keeps attacking meanwhile, and 1e-9 absorbs
				// floating-point error.
				double tapDamage = ModifierManager.Get.GetGlobalModifiers("TapDamage").Flat * Wave.TotalHealth;
				Assert.True(health - Wave.HealthRemaining >= 5 * tapDamage - 1e-9);
			}
		}

		[Fact]
		public void ADraggedCatStaysWhereItWasPutAfterARestart()
		{
			string folder;
			using (Session session = new Session())
			{
				folder = session.DataPath;
				Assert.True(WaitForFirstCat(session));

				// The saved position must already read CatPos05 during this run, and again after
				// the restart.
				Assert.Null(session.Game.Drag("Cat0004", "catPos05"));

				Assert.Equal(ActorPosition.CatPos05, PlayerInfo.Get.tickerSaves[0].actorPos);
			}
			using (Session session = new Session(folder))
			{
				Assert.True(WaitForFirstCat(session));
				Assert.Equal(ActorPosition.CatPos05, PlayerInfo.Get.tickerSaves[0].actorPos);
			}
		}

		[Fact]
		public void CoinsAndTheCagedCatReachTheWalletAndTheInventory()
		{
			using (Session session = new Session())
			{
				Assert.True(WaitForFirstCat(session));
				// Waits for a coin stack, clicks its sensor, and expects soft currency above its
				// earlier value within 3 seconds.
				Assert.True(session.WaitFor(() => Object.FindObjectOfType<CollectableStack>() != null, 20));
				double soft = PlayerInfo.Get.SoftCurrency;
				Assert.Null(session.Game.Click("sensor"));
				Assert.True(session.WaitFor(() => PlayerInfo.Get.SoftCurrency > soft, 3));

				bool caged = false;
				// Up to 1500 tap-panel clicks, stopping at location 3.
				for (int i = 0; i < 1500 && PlayerInfo.Get.location < 3; i++)
				{
					session.Game.Click("TapPanel");
					// |= keeps caged true once a RewardCage has been seen at location 2 on any
					// click.
					caged |= PlayerInfo.Get.location == 2 && Object.FindObjectOfType<RewardCage>() != null;
				}

				Assert.True(caged);
				Assert.Equal(3, PlayerInfo.Get.location);
				// After location 2 the caged cat (Cat0001) is in the inventory, and its join
				// notice appears.
				Assert.Contains(CatInventoryManager.Get.GetItemsOfType<CatInstance>(), cat => cat.data.actorID == ActorID.Cat0001);
				Assert.True(session.WaitFor(() => session.Game.Show().Contains("GlobalUI/NotificationQueue/Text\tBandit joined your team!"), 2));
			}
		}

		[Fact]
		public void PauseStopsTheBattleAndResumeStartsIt()
		{
			using (Session session = new Session())
			{
				Assert.True(WaitForFirstCat(session));

				session.Game.Click("PauseButton");
				// While paused, three seconds pass with the wave's health unchanged.
				Assert.True(PlayerInfo.Get.IsGamePaused);
				double health = Wave.HealthRemaining;
				session.Game.Wait(3);
				Assert.Equal(health, Wave.HealthRemaining);

				session.Game.Click("PauseButton");
				Assert.False(PlayerInfo.Get.IsGamePaused);
				// After resuming, either damage or a completed wave counts, since the wave could
				// have been cleared and replaced.
				Assert.True(session.WaitFor(() => Wave.HealthRemaining < health || PlayerInfo.Get.waveNumber > 0, 5));
			}
		}

		/// <summary>The mistakes the battle code checks for: they change nothing.</summary>
		[Fact]
		public void MistakesInBattleAreHarmless()
		{
			using (Session session = new Session())
			{
				int taps = 0;
				KoEvents.RegisterEventListener("ENEMY_TAPPED", new Listener(), () => taps++);

				// the tap panel before the fury cat is in: no tap damage
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && Game != null, 20));
				// Clicks the tap panel until the first ticker appears, at most 100 times.
				int tappedEarly = 0;
				while (Game.TickerCount == 0 && tappedEarly < 100)
				{
					session.Game.Click("TapPanel");
					tappedEarly++;
				}
				// More than one early click proves the case was tested; at most one tap event is
				// tolerated.
				Assert.True(tappedEarly > 1);
				Assert.True(taps <= 1);
				Assert.True(WaitForFirstCat(session));

				// the crit key of a slot with no cat: nothing happens
				Assert.True(session.WaitFor(() => Game.GetTicker(0).ReadyForTapAction, 15));
				// Alpha2 is the crit key for position 2, which has no cat.
				session.Game.Key(KeyCode.Alpha2);
				session.Game.Wait(0.5);
				Assert.Equal(0, KoStatManager.Get.GetStat("game", "CRITS_INVOKED", 0));
				Assert.Contains(session.Log, line => line.Contains("There is no cat at position 2 to tap"));

				// coins collected once: a second tap finds nothing left to collect and the wallet stays
				Assert.True(session.WaitFor(() => Object.FindObjectOfType<CollectableStack>() != null, 20));
				// Keeps clicking the sensor while Click returns null, at most ten times, then lets
				// the coins settle.
				for (int i = 0; i < 10 && session.Game.Click("sensor") == null; i++) { }
				session.Game.Wait(1.5);
				double soft = PlayerInfo.Get.SoftCurrency;
				// One more sensor click must return something, and the wallet must then stay where
				// it was.
				Assert.NotNull(session.Game.Click("sensor"));
				session.Game.Wait(1);
				Assert.Equal(soft, PlayerInfo.Get.SoftCurrency);

				// a cat dropped on the dogs lands on the nearest free cat position
				session.Game.Drag("Cat0004", "DogPos1_1");
				// Wherever the dropped cat landed, it must be inside CatPos01 to CatPos24,
				// compared as ints.
				ActorPosition dropped = PlayerInfo.Get.tickerSaves[0].actorPos;
				Assert.InRange((int)dropped, (int)ActorPosition.CatPos01, (int)ActorPosition.CatPos24);

				// no dragging while the battle is paused
				session.Game.Click("PauseButton");
				// A drag while paused must leave the position as it was. The second PauseButton
				// click resumes the game.
				session.Game.Drag("Cat0004", "catPos12");
				Assert.Equal(dropped, PlayerInfo.Get.tickerSaves[0].actorPos);
				session.Game.Click("PauseButton");
			}
		}
	}
}
