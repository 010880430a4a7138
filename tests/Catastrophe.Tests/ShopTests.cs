/*
 * Drives the running game through its store screens by clicking named scene objects, then reads
 * the results back from the player's currencies, the purchase manager and the text shown on
 * screen. Each test builds its own Session in a using block, so the session is disposed when the
 * test ends. Most tests start through StartInQuest so the full store is on offer. Clicks are
 * mostly followed by Game.Wait(1) so the game can handle a click before the next lookup or
 * assertion. Real-money purchases are expected to end in an error popup that grants nothing, while
 * diamond and video offers change the balances.
 */
using System;
using System.IO;
using System.Linq;
using Quavarel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catastrophe.Tests
{
	public class ShopTests
	{
		/// <summary>The game in main with a quest running (the shop sells only boxes before the first quest).</summary>
		static Session StartInQuest()
		{
			Session session = new Session();
			// The scene name, the MainGameBehaviour singleton and its mMainGame must all be ready
			// before quest data can be looked up, and the test fails if WaitFor returns false
			// within its limit of 20.
			Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null, 20));
			CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
			// Gives the started quest a moment to take effect before the test opens the store.
			session.Game.Wait(1);
			return session;
		}


		[Fact]
		public void GoldForDiamondsIsPaidAndGivenAndGoldForAVideoWaitsItsCooldown()
		{
			using (Session session = StartInQuest())
			{
				// Adds 60 diamonds to whatever the player holds; the later check of 10 shows that
				// the gold pack cost 60 - 10 = 50.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 60);
				// Gold is measured relative to this starting value, so the test does not depend on
				// the player's opening balance.
				double gold = PlayerInfo.Get.SoftCurrency;
				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				session.Game.Click("TabSpecial");
				Assert.Equal("6,000 GOLD", session.Shown("SoftCategory/contentRoot/ShopItemEntry(Clone)/Title"));

				session.Game.Click("SoftCategory/contentRoot/ShopItemEntry(Clone)");
				session.Game.Wait(1);

				Assert.Equal(10, PlayerInfo.Get.HardCurrency);
				Assert.Equal(gold + 6000, PlayerInfo.Get.SoftCurrency, 0);
				// The pack's purchase count rises to exactly 1, so the buy was recorded once.
				Assert.Equal(1, CatPurchaseManager.Get.GetPurchaseItemContext(CatPurchaseManager.Get.GetPurchaseItem("purchase_gold_large")).timesPurchased);

				session.Game.Click("TabShop");
				// Clicks the video offer twice in a row, and only the first click pays. Total gold
				// ends at start + 6000 + 500, so the second click falls inside the cooldown and
				// adds nothing.
				session.Game.Click("OfferCategory/contentRoot/ShopItemEntry(Clone)");
				session.Game.Wait(1);
				session.Game.Click("OfferCategory/contentRoot/ShopItemEntry(Clone)");
				session.Game.Wait(1);
				Assert.Equal(gold + 6500, PlayerInfo.Get.SoftCurrency, 0);
			}
		}

		[Fact]
		public void DiamondsForRealMoneyEndUnpaidAndGiveNothing()
		{
			using (Session session = StartInQuest())
			{
				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				session.Game.Click("TabSpecial");
				// The diamonds offer is priced in real money, unlike the gold offer above.
				Assert.Equal("$0.99", session.Shown("HardCategory/contentRoot/ShopItemEntry(Clone)/Cost/Label"));

				session.Game.Click("HardCategory/contentRoot/ShopItemEntry(Clone)");
				session.Game.Wait(1);

				// The failed payment shows error code 2000, grants no diamonds and leaves no
				// purchase on record.
				Assert.Equal("The store did not take the payment (code 2000).", session.Shown("PopupSimpleOkay(Clone)/Description"));
				Assert.Equal(0, PlayerInfo.Get.HardCurrency);
				Assert.False(CatPurchaseManager.Get.HasMadeIAP());
				Assert.DoesNotContain("purchase_diamonds_small", CatPurchaseManager.Get.GetPurchasedItemIDs());
			}
		}

		[Fact]
		public void GoldWithoutEnoughDiamondsChargesNothingAndOffersTheShop()
		{
			using (Session session = StartInQuest())
			{
				// Five diamonds fall short of the 50 that the gold pack costs, so the purchase
				// must be refused with the balance unchanged.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 5);
				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				session.Game.Click("TabSpecial");
				session.Game.Click("SoftCategory/contentRoot/ShopItemEntry(Clone)");
				session.Game.Wait(1);

				Assert.Equal(5, PlayerInfo.Get.HardCurrency);
				// The refusal uses the yes/no popup, whose Yes path leads into the shop.
				Assert.Equal("You do not have enough diamonds.", session.Shown("PopupSimpleYesNo(Clone)/Description"));
				Assert.Equal(0, CatPurchaseManager.Get.GetPurchaseItemContext(CatPurchaseManager.Get.GetPurchaseItem("purchase_gold_large")).timesPurchased);
			}
		}
			[Fact]
		public void TheLandingPageOpensOnceWithItsOffersAndTheStarterPackEndsUnpaid()
		{
			using (Session session = StartInQuest())
			{
				// Sends the same panel event twice; the Single assertion below proves that only
				// one landing popup entry appears.
				KoEvents.DispatchEvent("dialogueOpenPanel", "3");
				KoEvents.DispatchEvent("dialogueOpenPanel", "3");
				session.Game.Wait(1);
				// Show returns the scene as lines of text, and the filter counts the landing
				// entity titles among them.
				Assert.Single(session.Game.Show().Where(line => line.Contains("LandingPopup(Clone)/Entities/LandingEntity(Clone)/Title")));
				Assert.Equal("Basic Box", session.Shown("LandingEntity(Clone)/Title"));
				Assert.Equal("25", session.Shown("LandingEntity(Clone)/SummonButton/Price/Label"));

				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				Assert.Equal("STARTER PACK", session.Shown("StarterPacksCategory/contentRoot/ShopPackEntry(Clone)/Title"));
				session.Game.Click("ShopPackEntry(Clone)");
				session.Game.Wait(1);

				Assert.Equal("The store did not take the payment (code 2000).", session.Shown("PopupSimpleOkay(Clone)/Description"));
				Assert.Equal(0, PlayerInfo.Get.HardCurrency);
				// Because the payment failed, the starter pack stays available to buy.
				Assert.True(CatPurchaseManager.Get.GetShopItemData("shop_starter_pack_merch").CalculateAvailability());
			}
		}

		[Fact]
		public void TheNotEnoughDiamondsPopupOpensTheShopOnTheDiamondsTab()
		{
			using (Session session = StartInQuest())
			{
				// No diamonds are added here, so the summon buy opens the not-enough popup. Its
				// Yes button should then open the store.
				session.ClickTab((int)NavigationTabs.Summon);
				session.Game.Wait(1);
				session.Game.Click("BuyButton");
				session.Game.Wait(1);
				session.Game.Click("PopupSimpleYesNo(Clone)/YesButton");

				// Polls for up to 3 until the diamonds tab shows its $0.99 price, which shows the
				// store opened on that tab.
				Assert.True(session.WaitFor(() => session.Shown("HardCategory/contentRoot/ShopItemEntry(Clone)/Cost/Label") == "$0.99", 3));
				session.Game.Click("TabShop");
				Assert.Equal("STARTER PACK", session.Shown("StarterPacksCategory/contentRoot/ShopPackEntry(Clone)/Title"));
			}
		}

		[Fact]
		public void RestoringGivesAPackTheServerHoldsOnceAndTheStoreFindsNothingMore()
		{
			// A fresh folder per run keeps the seeded file from reaching other tests.
			string dataPath = Path.Combine(Path.GetTempPath(), "catastrophe-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			// Seeds the folder passed to Session with a JSON inventory holding one starter pack
			// instance, which restoring is expected to find.
			File.WriteAllText(Path.Combine(dataPath, "playfab-standin.json"),
				"{ \"Inventory\": [ { \"ItemId\": \"com.quavarel.catastrophe.starter_pack\", \"ItemInstanceId\": \"1\" } ] }");
			using (Session session = new Session(dataPath))
			{
				Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null, 20));
				// A bare GameObject carrying SupportPopup is enough to call ClickRestore without
				// opening the support screen.
				Catastrophe.SupportPopup support = new GameObject("Support").AddComponent<Catastrophe.SupportPopup>();
				support.ClickRestore();
				session.Game.Wait(1);
				// A second restore must not grant again. Both the 250 diamonds and the purchase
				// count of 1 show the pack was given once.
				support.ClickRestore();
				session.Game.Wait(1);

				Assert.Equal(250, PlayerInfo.Get.HardCurrency);
				Assert.Equal(1, CatPurchaseManager.Get.GetPurchaseItemContext(CatPurchaseManager.Get.GetPurchaseItem("purchase_starter_pack")).timesPurchased);
				// Once the pack is owned, the store no longer offers it.
				Assert.False(CatPurchaseManager.Get.GetShopItemData("shop_starter_pack_merch").CalculateAvailability());
			}
		}

		[Fact]
		public void BeforeAQuestTheShopSellsACatBoxThatOpensInTheSummonPage()
		{
			using (Session session = new Session())
			{
				// No quest is started and the scene name is not checked, so the store shows only
				// boxes.
				Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null, 20));
				int cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;
				// Thirty diamonds against a 25-diamond box leaves the 5 checked below.
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 30);
				session.ClickTab((int)NavigationTabs.Store);
				session.Game.Wait(1);
				Assert.Equal("BASIC BOX", session.Shown("CatBoxesCategory/contentRoot/ShopGachaBoxEntry(Clone)/Title"));

				session.Game.Click("CatBoxesCategory/contentRoot/ShopGachaBoxEntry(Clone)/PurchaseButton");
				// Buying opens the summon page; waiting until a cat card shows a name means the
				// box was opened.
				Assert.True(session.WaitFor(() => session.Shown("SummonPagePopup(Clone)/Cards/CatCardEntry(Clone)/catName") != null, 5));

				Assert.Equal(5, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats + 1, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);
			}
		}
	}
}
