namespace Catastrophe
{
	/// <summary>What a slot's view reports its buttons to (the slot updater behind it).</summary>
	public interface ICatSlotButtonHandler
	{
		void ClickForPurchase();
		void CheckoutHandle();
		void DestroyHandle();
		void ForgetUI();
		void UseCat(NewCatData newCat, bool isFree = false);
	}
}
