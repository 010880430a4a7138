namespace Catastrophe
{
	/// <summary>What a cat's views report their buttons, taps and drags to (the ticker behind them).</summary>
	public interface ITickerButtonHandler
	{
		Ticker GetTicker();
		void ClickToSelect();
		void ClickForTapAction();
		void ClickForProfit();
		bool ClickForUpgrade(PurchaseScaleMode scaleMode, bool autoRepeat);
		void ClickForRevive(bool deductCurrency);
		void ClickForCatEject(out CatInstance ejectedCatInstance);
		void ClickForBonusPanel();
		void ClickForCloseBonusPanel();
		void Moved(ActorPosition actorPos, float x, float y);
		void DragCompleted();
		void NeedAllPurchaseScale(bool needAll);
	}
}
