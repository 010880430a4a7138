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

		static string Shown(Session session, string ending)
		{
			return session.Game.Show().Where(line => line.Split('\t')[0].EndsWith(ending)).Select(line => line.Split('\t')[1]).LastOrDefault();
		}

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
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 260);
				session.Game.Click("SummonTab");
				session.Game.Wait(1);
				session.Game.Click("MoreButton");
				Assert.Equal("250", Shown(session, "Info/BuyButton/Cost/Label"));

				session.Game.Click("BuyButton");
				Assert.True(session.WaitFor(() => Shown(session, "CatCard(Clone)/Name") != null, 5));

				Assert.Equal(10, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats + 10, Cats());
				Assert.Equal("Demon", Shown(session, "CatCard(Clone)/Name"));
				Assert.Equal("9 of 10 cats left to reveal", Shown(session, "Summon/SummonsLeft"));
			}
		}

		[Fact]
		public void ASummonedCatIsRerolledOnceAfterAnAdIntoAnotherCat()
		{
			using (Session session = StartInMain())
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 25);
				var owned = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
				session.Game.Click("SummonTab");
				session.Game.Wait(1);
				session.Game.Click("BuyButton");
				Assert.True(session.WaitFor(() => Shown(session, "CatCard(Clone)/Name") != null, 5));
				var before = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
				CatInstance summoned = before.Except(owned).Single();
				int cats = Cats();

				session.Game.Click("RerollButton");
				session.Game.Click("RerollConfirm");
				Assert.True(session.WaitFor(() => !CatInventoryManager.Get.DoesItemExist(summoned, null), 5));
				session.Game.Wait(2);

				CatInstance rerolled = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Except(before).Single();
				Assert.Equal(cats, Cats());
				Assert.NotEqual(summoned.data.actorID, rerolled.data.actorID);
				Assert.Equal(CatLocalizationManager.Get.Translate(rerolled.data.name), Shown(session, "CatCard(Clone)/Name"));
				Assert.Equal("error: no active object named RerollButton", session.Game.Click("RerollButton"));
			}
		}

		[Fact]
		public void ABoxBoughtWithoutEnoughDiamondsChargesNothingAndSaysWhatIsMissing()
		{
			using (Session session = StartInMain())
			{
				int cats = Cats();
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 20);
				session.Game.Click("SummonTab");
				session.Game.Wait(1);
				session.Game.Click("BuyButton");
				session.Game.Wait(1);

				Assert.Equal(20, PlayerInfo.Get.HardCurrency);
				Assert.Equal(cats, Cats());
				Assert.Equal("You do not have enough diamonds.", Shown(session, "PopupSimpleYesNo(Clone)/Description"));
			}
		}

		[Fact]
		public void TheCaturdayShopSellsItsCatForDiamondsAndShowsTheNewCat()
		{
			using (Session session = StartInMain())
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 250);
				GlobalUI.Get.FullscreenUI.Spawn("ui_popup_caturdays");
				session.Game.Wait(1);
				Assert.Equal("Demon", Shown(session, "Details/Title"));
				Assert.Equal("200", Shown(session, "Details/BuyButton/Cost/Label"));

				session.Game.Click("Details/BuyButton");
				session.Game.Wait(1);

				Assert.Equal(50, PlayerInfo.Get.HardCurrency);
				Assert.Equal(1, PlayerInfo.Get.GetCatCount(ActorID.Cat0013));
				Assert.Equal("Demon", Shown(session, "NewCatPopup(Clone)/Title"));
			}
		}
	}
}
