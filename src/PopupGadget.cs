/*
 * Detail popup for one prestige item, which arrives as the first argument. Refresh fills in the
 * name, description, level, icon, refund amount and dismantle price. Dismiss(true) checks hard
 * currency against the break price, settles that price through SubtractCurrency, and credits
 * purchaseCost as prestige currency. It then removes the item from the player's list and closes
 * with the return value true, which PrestigeItemEntry reads to finish the removal. Dismiss(false)
 * closes with false.
 */
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine.UI;
using Catastrophe;

public class PopupGadget : UIPopupBase
{
	public const string ICON_ATLAS = "Art/UI Atlas/ui_atlas_main";
	public const string LEVEL_LOC = "ui_prestige_item_level";
	public const string DISMANTLE_DESC_LOC = "ui_prestige_dismantle_desc";

	public const string NOT_ENOUGH_CURRENCY_TITLE = "main_panel_prestige_button";
	public const string NOT_ENOUGH_CURRENCY_DESC = "ui_not_enouch_hard_currency";

	[Header("General")]
	[SerializeField] protected Text title;
	[SerializeField] protected Text desc;
	[SerializeField] protected Text level;
	[SerializeField] protected Image icon;

	[SerializeField] [Header("Dismantle")]
	protected Text dismantleCost;

	[SerializeField] protected Text dismantleLabel;

	protected PrestigeItem item;

	public override void OnInitialize (object[] args)
	{
		base.OnInitialize (args);
		// If the argument is not a PrestigeItem, this yields null, and Refresh logs an error.
		item = args [0] as PrestigeItem;
		Refresh ();
	}
	
	public void Refresh ()
	{
		if (item != null) {
			title.text = CatLocalizationManager.Get.Translate (item.data.nameLoc);
			desc.text = CatLocalizationManager.Get.TranslateWithReplacements (item.data.fullDescLoc,
				item.GetReplacements ());
			level.text = CatLocalizationManager.Get.TranslateWithReplacements (LEVEL_LOC, "level",
				item.CurrentLevel.ToString ("N0"));
			// The icon keeps its prefab sprite when the atlas has no match.
			Sprite s = KoAssetLoader.LoadSpriteFromAtlas (ICON_ATLAS, item.data.spriteId);
			if (s != null) {
				icon.sprite = s;
			}

			string pestigeString = MathTools.CreateFriendlyNumString((double)item.purchaseCost);
			dismantleLabel.text = CatLocalizationManager.Get.TranslateWithReplacements (DISMANTLE_DESC_LOC, "amount",pestigeString);
			// The dismantle price is the curve value for the player's count of items broken down.
			// Dismiss reads the same curve, so the shown and charged prices agree as long as that
			// count is unchanged.
			string costStr = MathTools.CreateFriendlyNumString(KoSingletonManager<ModifierManager>.Get.GetCurveValue ("PrestigeItemBreakCost", KoSingletonManager<PlayerInfo>.Get.PrestigeItemsBrokenDown));


			dismantleCost.text = costStr;
		} else {
            Debug.LogError("Prestige Item is null");
		}
	}

    public void Dismiss(bool dismantle)
    {
		if (dismantle) {
			double cost = KoSingletonManager<ModifierManager>.Get.GetCurveValue ("PrestigeItemBreakCost", KoSingletonManager<PlayerInfo>.Get.PrestigeItemsBrokenDown);

            //Subtract Cost, Dismantle Item, and Close
			if (KoSingletonManager<PlayerInfo>.Get.GetCurrency (CurrencyType.Hard) >= cost) {
				KoSingletonManager<PlayerInfo>.Get.SubtractCurrency (CurrencyType.Hard, -cost);
				KoSingletonManager<PlayerInfo>.Get.AddCurrency (CurrencyType.Prestige, item.purchaseCost);

				// The owning row learns of the removal only through the true return value.
				KoSingletonManager<PlayerInfo>.Get.prestigeItems.Remove (item);

				returnValues = new List<object> { true };
            } else {
                //Tell the user they don't have enough, and do not close
				IUIPrototype prototype = Manager.GetPrototype ("ui_popup_simple_okay");
				string title = CatLocalizationManager.Get.Translate (NOT_ENOUGH_CURRENCY_TITLE);
				string desc = CatLocalizationManager.Get.Translate (NOT_ENOUGH_CURRENCY_DESC);

				Manager.Spawn (prototype, title, desc);
				return;
			}
		} else {
            //Do not dismantle
			returnValues = new List<object>{ false };
		}

        // Reached only after returnValues has been set; the insufficient-currency path returns
        // before this line.
        AnimateAndClose();
    }
}
