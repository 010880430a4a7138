using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>The view of a cat slot in the list: its price, its owned state and the buttons that buy it.</summary>
	public interface ICatSlotUI : IWidgetUI
	{
		ICatSlotButtonHandler ButtonHandler { get; set; }
		bool Owned { get; set; }
		string Name { set; }
		double FirstPurchaseCost { set; }
		bool FirstPurchaseButtonEnabled { set; }
		int DiscountLocation { set; }
		bool TutorialBoxActive { set; }
		CatSlotID CornerSlotID { set; }
		Dictionary<string, string> Replacements { set; }
		int SlotIndex1 { get; set; }
		int ListIndex { set; }
	}
}
