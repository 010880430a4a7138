/*
 * Exercises cat summoning on the summon tab and in the Caturday popup, checking diamond balances,
 * the number of owned CatInstance items and the text on the cards. Each test starts from
 * StartInMain, which waits for the main scene and game to be ready, and compares cat counts before
 * and after with Cats. Paid summons are tried with enough and with too few diamonds, and a free
 * box awarded through the reward manager opens without charging.
 */
using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catastrophe.Tests
{
	public class SummonTests
	{
		static Session StartInMain()
		{
			Session session = new Session();
			Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null, 20));
			session.Game.Wait(1);
			return session;
		}


		/// <summary>
		/// Counts owned cats so that tests can compare totals before and after a summon.
		/// </summary>
		static int Cats()
		{
			return CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;
		}

		[Fact]
		public void TenBoxesBoughtWithDiamondsGiveTenCatsTheFirstOfTheGuaranteedRarity()
		{
			using (Session session = StartInMain())
			{
				int cats = Cats();
				// 260 diamonds minus the 250 for ten boxes leaves the 10 checked below.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 260);
				session.ClickTab((int)NavigationTabs.Summon);
				session.Game.Wait(1);
				// MoreButton switches the summon to ten boxes, and the label confirms the 250
				// cost.
				session.Game.Click("MoreButton");
				Assert.Equal("250", session.Shown("Info/BuyButton/Cost/Label"));

				session.Game.Click("BuyButton");
				Assert.True(session.WaitFor(() => session.Shown("CatCard(Clone)/Name") != null, 5));

				Assert.Equal(10, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats + 10, Cats());
				Assert.Equal("Demon", session.Shown("CatCard(Clone)/Name"));
				// The first card has been revealed, so 9 of the 10 remain.
				Assert.Equal("9 of 10 cats left to reveal", session.Shown("Summon/SummonsLeft"));
			}
		}

		[Fact]
		public void ASummonedCatIsRerolledOnceAfterAnAdIntoAnotherCat()
		{
			using (Session session = StartInMain())
			{
				// Exactly 25 diamonds, enough for one single box.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 25);
				var owned = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
				session.ClickTab((int)NavigationTabs.Summon);
				session.Game.Wait(1);
				session.Game.Click("BuyButton");
				Assert.True(session.WaitFor(() => session.Shown("CatCard(Clone)/Name") != null, 5));
				var before = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
				// The difference from the list taken before buying is expected to hold exactly one
				// cat, the one just summoned.
				CatInstance summoned = before.Except(owned).Single();
				int cats = Cats();

				session.Game.Click("RerollButton");
				session.Game.Click("RerollConfirm");
				// The reroll first removes the summoned cat from the inventory; the test waits for
				// that before looking for its replacement.
				Assert.True(session.WaitFor(() => !CatInventoryManager.Get.DoesItemExist(summoned, null), 5));
				session.Game.Wait(2);

				CatInstance rerolled = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Except(before).Single();
				// One cat removed and one added leaves the total unchanged.
				Assert.Equal(cats, Cats());
				Assert.NotEqual(summoned.data.actorID, rerolled.data.actorID);
				Assert.True(session.WaitFor(() => session.Shown("CatCard(Clone)/Name") == CatLocalizationManager.Get.Translate(rerolled.data.name), 5));
				// Click returns this error text when the button is no longer active, showing that
				// a reroll is offered only once.
				Assert.Equal("error: no active object named RerollButton", session.Game.Click("RerollButton"));
			}
		}

		[Fact]
		public void ABoxWithoutEnoughDiamondsChargesNothingAndSaysWhatIsMissingButAFreeBoxOpens()
		{
			using (Session session = StartInMain())
			{
				int cats = Cats();
				// Twenty diamonds fall short of the 25 a single box costs, so the buy must charge
				// nothing and add no cat.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 20);
				session.ClickTab((int)NavigationTabs.Summon);
				session.Game.Wait(1);
				session.Game.Click("BuyButton");
				session.Game.Wait(1);

				Assert.Equal(20, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats, Cats());
				Assert.Equal("You do not have enough diamonds.", session.Shown("PopupSimpleYesNo(Clone)/Description"));

				session.Game.Click("PopupSimpleYesNo(Clone)/NoButton");
				// Awards one free basic box as a quest reward, which the next BuyButton click
				// should use instead of diamonds.
				Quavarel.CatRewardManager.Get.Award(new Quavarel.KoReward { ID = "quest_reward", Category = "Gachapon", Item = "gacha_box_basic", Value = "1" });
				session.Game.Wait(1);
				Assert.Equal(1, PlayerInfo.Get.TotalFreeGachasAvailable());
				session.Game.Click("BuyButton");
				Assert.True(session.WaitFor(() => session.Shown("CatCard(Clone)/Name") != null, 5));
				// The free box is used up while the balance stays at 20.
				Assert.Equal(20, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats + 1, Cats());
				Assert.Equal(0, PlayerInfo.Get.TotalFreeGachasAvailable());
			}
		}

		[Fact]
		public void TheCaturdayShopSellsItsCatOnlyForEnoughDiamondsAndShowsTheNewCat()
		{
			using (Session session = StartInMain())
			{
				// Spawns the Caturday popup directly, without going through navigation.
				GlobalUI.Get.FullscreenUI.Spawn("ui_popup_caturdays");
				session.Game.Wait(1);
				Assert.Equal("Demon", session.Shown("Details/Title"));
				Assert.Equal("200", session.Shown("Details/BuyButton/Cost/Label"));
				session.Game.Click("Details/BuyButton");
				session.Game.Wait(1);
				// With no diamonds, the 200 price fails, and the cat count for Cat0013 stays 0.
				Assert.Equal("You do not have enough currency for this.", session.Shown("PopupSimpleOkay(Clone)/Description"));
				Assert.Equal(0, PlayerInfo.Get.GetCatCount(ActorID.Cat0013));

				session.Game.Click("PopupSimpleOkay(Clone)/OkayButton");
				// A yes/no popup is also left open and is dismissed before the retry.
				session.Game.Click("PopupSimpleYesNo(Clone)/NoButton");
				// 250 diamonds minus the 200 price leaves the 50 checked below.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 250);
				session.Game.Click("Details/BuyButton");
				session.Game.Wait(1);

				Assert.Equal(50, PlayerInfo.Get.HardCurrency);
				Assert.Equal(1, PlayerInfo.Get.GetCatCount(ActorID.Cat0013));
				Assert.Equal("Demon", session.Shown("NewCatPopup(Clone)/Title"));
			}
		}
	}
}
