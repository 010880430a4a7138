/*
 * Exposes read-only settings the cats consult, and calls that change the game's state: spending
 * currency, buying and ejecting slots, and selecting the active ticker.
 */
namespace Catastrophe
{
	/// <summary>What the cats and the slots ask of the running game (MainGame).</summary>
	public interface IGame
	{
		double GlobalDamageMult { get; }
		bool ShowCatAnimations { get; }
		bool ShowDamageNumbers { get; }
		bool IsInOneVOne { get; }

		void SubtractCurrency(CurrencyType currencyType, double amount, string analyticItemID = null);
		void NewSlotPurchased(CatSlotInit catSlotInit, CatInstance catInstance);
		TickerInit FindTickerInit(ActorID actorID);
		CatSlotInit FindCatSlot(CatSlotID catSlotID);
		/// <summary>
		/// Hands back the removed cat through the out parameter.
		/// </summary>
		void CatEject(CatSlotID catSlotID, bool ownSlotAfterEject, bool endOfQuestEject, bool spendHCToEject, out CatInstance ejectedCatInstance);
		void SelectTickerAsActive(Ticker ticker);
		void ShowUpgradeIcons();
	}
}
