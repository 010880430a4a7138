/*
 * Plays the cat roster through clicks on a running game and checks the results in PlayerInfo, the
 * cat inventory and the text on screen. Most tests begin with Play, which waits for the campaign
 * game to run, starts the first quest and puts the named cats into the inventory. Stars and Shows
 * read back what a test checks. Clicks name objects by the end of their path, and their order
 * matters, because a popup's buttons can only be clicked once that popup has opened. The final
 * theory calls the merge calculation directly, with no game running.
 */
using System.Collections.Generic;
using System.Linq;
using Quavarel;
using Xunit;

namespace Catastrophe.Tests
{
	/// <summary>The cat roster: levelling, slots, equipping, ejecting, reviving, the catabase, merging,
	/// enhancing and the free-cat pick, played with clicks on a game that has run its tutorial (Bandit in the first
	/// slot) and started the campaign, with the given cats in the inventory.</summary>
	public class RosterTests
	{
		/// <summary>
		/// Waits up to 25 seconds for the main game to exist with at least one ticker, and fails
		/// the test if that never happens. Each name becomes an ActorID, with ActorID.Null as the
		/// fallback, and is added as its own copy with one boosted star. A name passed twice
		/// therefore gives two one-star copies, which the merge tests depend on. The half-second
		/// wait runs the game loop before the caller starts clicking.
		/// </summary>
		static Session Play(params string[] cats)
		{
			Session session = new Session();
			Assert.True(session.WaitFor(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null && MainGameBehaviour.Get.mMainGame.TickerCount > 0, 25));
			CatQuestManager.Get.StartQuest(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
			foreach (string cat in cats)
				CatInventoryManager.Get.AddItem(new CatInstance(CharacterManager.Get.GetCatData(cat.ParseEnum<ActorID>(ActorID.Null))) { NumberOfBoostedStars = 1 }, true);
			session.Game.Wait(0.5);
			return session;
		}

		/// <summary>
		/// Returns the star counts of every inventory copy of that cat, sorted ascending. For
		/// example, { 2, 3 } means one two-star copy and one three-star copy. The hire test expects
		/// this list to be empty once the only copy has been equipped into a slot.
		/// </summary>
		static List<int> Stars(string cat)
		{
			return CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(cat.ParseEnum<ActorID>(ActorID.Null))).Select(c => c.NumberOfBoostedStars).OrderBy(s => s).ToList();
		}

		/// <summary>
		/// Each line from Show is an object path, a tab, then that object's text. Matching the tab
		/// plus the text means the whole text must equal the argument, not just end with it.
		/// </summary>
		static bool Shows(Session session, string text)
		{
			return session.Game.Show().Any(line => line.EndsWith("\t" + text));
		}

		[Fact]
		public void LevellingUpACatSpendsSoftCurrencyAndRaisesItsLevel()
		{
			using (Session session = Play())
			{
				// Adds 100 gold so the level-up can be afforded. The short wait runs the loop
				// before the baseline balance is read, so only the upgrade's cost can lower it.
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 100);
				session.Game.Wait(0.2);
				double before = PlayerInfo.Get.SoftCurrency;

				session.Game.Click("upgradeButton");

				// tickerSaves[0] is the first slot's cat, which starts at level 1.
				Assert.Equal(2, PlayerInfo.Get.tickerSaves[0].level);
				Assert.True(PlayerInfo.Get.SoftCurrency < before);
				Assert.True(Shows(session, "Level 2"));
			}
		}

		[Fact]
		public void BuyingASlotChargesItsPriceAndOpensTheCatabaseToFillIt()
		{
			using (Session session = Play("Cat0002"))
			{
				// The second slot moves from level 0 to level 1 only after the yes/no popup is
				// confirmed. The balance left afterwards is checked as a range, not an exact
				// figure.
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 150);

				session.Game.Click("purchaseButton");
				session.Game.Click("PopupSimpleYesNo(Clone)/YesButton");
				session.Game.Wait(1);

				Assert.InRange(PlayerInfo.Get.SoftCurrency, 50, 60);
				Assert.Equal(1, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));
				Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_catabase"));
			}
		}

		[Fact]
		public void HiringACatFromTheCatabaseEquipsItInTheFreeSlot()
		{
			using (Session session = Play("Cat0003"))
			{
				// Marks the second slot as owned without paying, so the catabase has a free slot
				// for the hire button to fill.
				MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(CatSlotID.CatSlot02).SetOwned(true, false);
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);

				session.Game.Click("CatCard(Clone)/hireButton");
				session.Game.Wait(0.5);

				// After hiring, the cat sits in slot 02 and no longer has an inventory copy. The
				// main game then runs two tickers: the first slot's cat and the hired one.
				Assert.Equal(ActorID.Cat0003, PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot02).CatID);
				Assert.Empty(Stars("Cat0003"));
				Assert.Equal(2, MainGameBehaviour.Get.mMainGame.TickerCount);
			}
		}

		[Fact]
		public void EjectingACatMovesItToTheInventoryAndFreesItsSlot()
		{
			using (Session session = Play())
			{
				// The ID is read before ejecting, because tickerSaves is empty afterwards.
				string first = PlayerInfo.Get.tickerSaves[0].CatID.ToString();
				session.Game.Click("catFaceImage");
				session.Game.Wait(0.5);
				session.Game.Click("CatCardPopup(Clone)/EjectButton");
				session.Game.Click("PopupSimpleYesNo(Clone)/YesButton");
				session.Game.Wait(1);

				Assert.Empty(PlayerInfo.Get.tickerSaves);
				Assert.Equal(new List<int> { 1 }, Stars(first));
				Assert.Contains(CatSlotID.CatSlot01, PlayerInfo.Get.freeSlots);
			}
		}

		[Fact]
		public void ADeadCatsUpgradeOffersARevivalThatDiamondsBuy()
		{
			using (Session session = Play())
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 100);
				// The KILL_CAT event kills the first slot's cat without any combat. On a dead cat,
				// the upgrade button opens the revive popup instead of levelling up.
				KoEvents.DispatchEvent(MainGame.KILL_CAT, PlayerInfo.Get.tickerSaves[0]);
				session.Game.Wait(0.2);

				session.Game.Click("upgradeButton");
				Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_revive"));
				session.Game.Click("PopupRevive(Clone)/BuyButton");

				Assert.True(PlayerInfo.Get.tickerSaves[0].catInstance.IsAlive);
				Assert.True(PlayerInfo.Get.HardCurrency < 100);
				// Reviving restores life, not level, so the cat stays at level 1.
				Assert.Equal(1, PlayerInfo.Get.tickerSaves[0].level);
			}
		}

		[Fact]
		public void TheCatabaseListsTheOwnedCatsAndKeepsAFavourite()
		{
			using (Session session = Play("Cat0003"))
			{
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				// With a single Cat0003 owned, the catabase shows an UNCOMMON section heading and
				// the card's Warrior text.
				Assert.Equal("UNCOMMON", session.Shown("CatabaseSortEntry(Clone)/title"));
				Assert.True(Shows(session, "Warrior"));

				session.Game.Click("CatCard(Clone)/FavoriteButton");

				Assert.Equal(new List<ActorID> { ActorID.Cat0003 }, PlayerInfo.Get.favoriteCats);

				// a sort chosen while the promote panel shows lists each section once
				session.Game.Click("CatabasePanel(Clone)/mergeButton");
				session.Game.Click("RaritySort");
				session.Game.Wait(2);
				// Collects the text of every visible sort-entry title. Comparing the list with its
				// distinct version fails the test if any section heading appears twice.
				List<string> titles = session.Game.Show().Where(line => line.Contains("CatabaseSortEntry(Clone)/title\t")).Select(line => line.Split('\t')[1]).ToList();
				Assert.NotEmpty(titles);
				Assert.Equal(titles.Distinct().ToList(), titles);
			}
		}

		[Fact]
		public void MergingTwoOneStarCatsMakesOneTwoStarCat()
		{
			// Only the two Cat0002 copies form a pair, so the single Cat0003 must stay unmerged.
			using (Session session = Play("Cat0002", "Cat0002", "Cat0003"))
			{
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				session.Game.Click("MergeSort");
				session.Game.Wait(2);
				session.Game.Click("CatabasePanel(Clone)/mergeButton");
				session.Game.Click("CatCard(Clone)/promoteButton");

				// Two one-star Cat0002 copies become one two-star copy, and Cat0003 is left at one
				// star.
				Assert.Equal(new List<int> { 2 }, Stars("Cat0002"));
				Assert.Equal(new List<int> { 1 }, Stars("Cat0003"));

				// two four-star copies still merge into a five-star one when a five-star copy is owned
				foreach (int stars in new[] { 4, 4, 5 })
					CatInventoryManager.Get.AddItem(new CatInstance(CharacterManager.Get.GetCatData(ActorID.Cat0003)) { NumberOfBoostedStars = stars }, true);
				// The inventory now holds Cat0003 copies at 1, 4, 4 and 5 stars. The check is made
				// on the static method itself, without clicking.
				Assert.True(CatabasePanel.CanMergeToLevel(CharacterManager.Get.GetCatData(ActorID.Cat0003), 5));
			}
		}

		[Fact]
		public void EnhancingSpendsShardsAndGivesTheCatAStar()
		{
			using (Session session = Play("Cat0003"))
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Enhance, 100);
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				session.Game.Click("CatabasePanel(Clone)/mergeButton");
				session.Game.Click("promoteRoot/EnhanceButton");
				session.Game.Click("PromotePopup(Clone)/ConfirmButton");

				Assert.Equal(new List<int> { 2 }, Stars("Cat0003"));
				// Enhancing a one-star uncommon costs GetEnhancmentValue(Uncommon, 1) shards, so
				// 100 minus that price must remain. Cat0003 counts as uncommon, as the catabase
				// test shows.
				Assert.Equal(100 - PlayerInfo.Get.GetEnhancmentValue(CatRarity.Uncommon, 1), PlayerInfo.Get.EnhanceCurrency);
			}
		}

		[Fact]
		public void TooLittleCurrencyLeavesLevelSlotRevivalAndStarsAsTheyWere()
		{
			using (Session session = Play("Cat0003"))
			{
				// No currency is added in this test, so each action below must be refused. The
				// level stays at 1, no confirm popup opens, and slot 02 stays at level 0.
				session.Game.Click("upgradeButton");
				Assert.Equal(1, PlayerInfo.Get.tickerSaves[0].level);

				session.Game.Click("purchaseButton");
				Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_simple_yesno"));
				Assert.Equal(0, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));

				KoEvents.DispatchEvent(MainGame.KILL_CAT, PlayerInfo.Get.tickerSaves[0]);
				session.Game.Wait(0.2);
				session.Game.Click("upgradeButton");
				// Buying the revival without diamonds leaves the cat dead and shows the
				// not-enough-currency text. Its No button is closed before the revive popup's own
				// close button.
				session.Game.Click("PopupRevive(Clone)/BuyButton");
				session.Game.Wait(0.2);
				Assert.False(PlayerInfo.Get.tickerSaves[0].catInstance.IsAlive);
				Assert.True(Shows(session, CatLocalizationManager.Get.Translate("ui_not_enough_currency_title")));
				session.Game.Click("PopupSimpleYesNo(Clone)/NoButton");
				session.Game.Click("PopupRevive(Clone)/CloseButton");

				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				session.Game.Click("CatabasePanel(Clone)/mergeButton");
				session.Game.Click("promoteRoot/EnhanceButton");
				session.Game.Click("PromotePopup(Clone)/ConfirmButton");
				// Enhancing without shards leaves Cat0003 at one star.
				Assert.Equal(new List<int> { 1 }, Stars("Cat0003"));
			}
		}

		[Fact]
		public void RecruitersBuffOffersAFreeCatThatFillsTheNextSlot()
		{
			using (Session session = Play("Cat0003", "Cat0005"))
			{
				MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(CatSlotID.CatSlot02).SetOwned(true, false);
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				// Opening the first catabase entry and hiring it into slot 02 brings up the
				// hire_free_cat offer.
				session.Game.Click("CatabaseEntry(Clone)/mainButton");
				session.Game.Click("CatCard(Clone)/hireButton");
				session.Game.Wait(0.5);
				Assert.True(Shows(session, CatLocalizationManager.Get.Translate("hire_free_cat")));
				double soft = PlayerInfo.Get.SoftCurrency;

				// Picking Cat0003 from the offer and equipping it puts it into slot 03. The gold
				// check allows the balance to rise but not to fall, so the free cat must cost
				// nothing.
				session.Game.Click("CatSelectEntry(Clone)");
				session.Game.Click("CatCardEntry(Clone)/equipButton");
				session.Game.Wait(0.5);

				Assert.Equal(ActorID.Cat0005, PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot02).CatID);
				Assert.Equal(ActorID.Cat0003, PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot03).CatID);
				Assert.True(PlayerInfo.Get.SoftCurrency >= soft);
			}
		}

		/// <summary>The recruiter (Cat0005, the catabase's first card) hired into the second slot offers a free cat.</summary>
		static void OfferAFreeCat(Session session)
		{
			MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(CatSlotID.CatSlot02).SetOwned(true, false);
			session.Game.Click("HeroesTab");
			session.Game.Wait(2);
			session.Game.Click("CatCard(Clone)/hireButton");
			session.Game.Wait(0.5);
			// Leaves the free-cat pick showing the card of its first entry.
			session.Game.Click("CatSelectEntry(Clone)");
		}

		[Fact]
		public void TheFreeCatsCardClosedAfterAMergeHiresNoCat()
		{
			using (Session session = Play("Cat0005", "Cat0002", "Cat0002"))
			{
				OfferAFreeCat(session);
				// Merging from the free cat's card turns the two Cat0002 copies into one two-star
				// copy. Closing the card afterwards must hire no one, so only two tickers remain:
				// the first slot's cat and the recruiter. The log must also contain no failure to
				// remove the merged cat.
				session.Game.Click("CatCardEntry(Clone)/mergeButton");
				session.Game.Wait(0.5);
				session.Game.Click("CatCardEntry(Clone)/closeButton");
				session.Game.Wait(0.5);

				Assert.Equal(2, PlayerInfo.Get.tickerSaves.Count);
				Assert.Equal(new List<int> { 2 }, Stars("Cat0002"));
				Assert.DoesNotContain(session.Log, line => line.Contains("Could not remove cat"));
			}
		}

		[Fact]
		public void MergingAllCopiesOnTheCardShowsWhatTheMergesMade()
		{
			using (Session session = Play("Cat0005", "Cat0002", "Cat0002", "Cat0002", "Cat0002", "Cat0002", "Cat0002"))
			{
				OfferAFreeCat(session);
				session.Game.Click("CatCardEntry(Clone)/mergeAllButton");

				// Six one-star copies merge into three two-star copies, and two of those merge
				// into one three-star copy. That leaves { 2, 3 } and a popup that reports one gain
				// at each star level. The check polls for up to 10 seconds for the popup's text.
				Assert.True(session.WaitFor(() => session.Shown("MergeResultPopup(Clone)/Gained3") == "Gained 1 (3 stars)", 10));
				Assert.Equal("Gained 1 (2 stars)", session.Shown("MergeResultPopup(Clone)/Gained2"));
				Assert.Equal(new List<int> { 2, 3 }, Stars("Cat0002"));
			}
		}

		[Fact]
		public void ARosterActionThatDoesNotApplyChangesNothing()
		{
			using (Session session = Play("Cat0003", "Cat0005"))
			{
				// no free slot: the card's hire button does nothing
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				session.Game.Click("CatCard(Clone)/hireButton");
				Assert.Equal(new List<int> { 1 }, Stars("Cat0003"));

				// one copy of each cat: nothing to merge
				session.Game.Click("MergeSort");
				session.Game.Wait(2);
				Assert.True(Shows(session, "No cats to merge"));

				// a dead cat cannot be ejected
				KoEvents.DispatchEvent(MainGame.KILL_CAT, PlayerInfo.Get.tickerSaves[0]);
				// Returns to the battle screen, where the first slot's cat face can be clicked.
				session.Game.Click("BattleTab");
				session.Game.Click("catFaceImage");
				session.Game.Wait(0.5);
				session.Game.Click("CatCardPopup(Clone)/EjectButton");
				// The refusal shows the cant-eject text, and the dead cat keeps its ticker.
				Assert.True(Shows(session, CatLocalizationManager.Get.Translate("ui_cant_eject_title")));
				Assert.Single(PlayerInfo.Get.tickerSaves);
				session.Game.Click("PopupSimpleOkay(Clone)/OkayButton");
				session.Game.Click("CatCardPopup(Clone)/CloseButton");

				// the free cat's pick closed without a cat: no cat joins
				MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(CatSlotID.CatSlot02).SetOwned(true, false);
				session.Game.Click("HeroesTab");
				session.Game.Wait(2);
				session.Game.Click("CatabaseEntry(Clone)/mainButton");
				session.Game.Click("CatCard(Clone)/hireButton");
				session.Game.Wait(0.5);
				// Closing the pick popup instead of choosing a cat leaves two tickers and keeps
				// Cat0003 in the inventory at one star.
				session.Game.Click("PopupCatSelect(Clone)/closeButton");
				Assert.Equal(2, PlayerInfo.Get.tickerSaves.Count);
				Assert.Equal(new List<int> { 1 }, Stars("Cat0003"));
			}
		}

		/// <summary>
		/// Index i of owned holds the copies with i + 1 stars, and the result gives how many of
		/// each a merge uses. Four one-stars make two two-stars, which make one three-star. Two
		/// one-stars plus one two-star also make one three-star. Three one-stars cannot make a
		/// three-star, so none are used.
		/// </summary>
		[Theory]
		[InlineData(new[] { 2, 0, 0, 0, 0 }, 2, new[] { 2, 0, 0, 0, 0 })]
		[InlineData(new[] { 4, 0, 0, 0, 0 }, 3, new[] { 4, 0, 0, 0, 0 })]
		[InlineData(new[] { 2, 1, 0, 0, 0 }, 3, new[] { 2, 1, 0, 0, 0 })]
		[InlineData(new[] { 3, 0, 0, 0, 0 }, 3, new[] { 0, 0, 0, 0, 0 })]
		public void AMergeUsesTheFewestCatsThatMakeTheStarsOrNone(int[] owned, int stars, int[] used)
		{
			Assert.Equal(used.ToList(), CatabasePanel.CalcMerge(owned.ToList(), stars));
		}
	}
}
