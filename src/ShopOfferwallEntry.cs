using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections;
using UnityEngine;

/// <summary>
/// ShopItemEntry for offers that appear as a shop entry
/// </summary>
public class ShopOfferwallEntry : ShopItemEntry
{
	public override						void									RefreshAvailability()
	{
		base.RefreshAvailability();

		// Shown only when base availability holds and the offerwall is ready.
		gameObject.SetActive( gameObject.activeSelf & CatAds.Get.IsOfferwallReady );
	}
	
	public	override					void									Refresh()
	{
		base.Refresh();

		//	Always show Free
		if ( cost )
		{
			// Runs after the base refresh, overriding whatever cost state it set.
			cost.SetAsFree();
		}
	}

	public override						void									OnClickPurchase()
	{
		// Replaces the base flow completely: no purchase is started, only the confirmation popup.
		StartCoroutine(ConfirmPopup());
	}

	/// <summary>
	/// Opens the offerwall once the player has confirmed the popup
	/// </summary>
	public						void									ClickConfirm()
	{
		// Checked again because readiness can change while the popup is open.
		if( CatAds.Get.IsOfferwallReady)
		{
			CatAds.Get.ShowOfferwall("shop");
		}
	}

	protected					IEnumerator										ConfirmPopup()
	{
		string title = CatLocalizationManager.Get.Translate("offer_wall_title");
		string desc = CatLocalizationManager.Get.Translate("offer_wall_desc");
		string buttonText = CatLocalizationManager.Get.Translate("offer_wall_start");

		//Get reference for popup. Although we could just use a static method, it causes more overhead than just creating a reference
		IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_offerwall");
		UITHandle<PopupSimpleYesNo> SimpleYes = GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype, title, desc, buttonText);

		// Polled every frame until the popup closes; return value 0 holds the yes or no choice.
		while (SimpleYes.isAlive)
		{
			yield return new WaitForEndOfFrame();
		}
		if (SimpleYes.Entity.GetReturnValue<bool>(0))
		{
			ClickConfirm();
		}
	}
}
