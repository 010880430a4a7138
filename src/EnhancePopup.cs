using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Catastrophe;

/// <summary>
/// The enhance popups
/// </summary>
public class EnhancePopup : UIPopupBase 
{
	CatData data;
	public Image catFace;
	public Image catIcon;
	public Image rarityBG;
	public Text price;
	public Button enhanceButton;
	public Text walletAmount;
	public GameObject costObject;
    /// <summary>
    /// Only AddStarArrow and SubStarArrow change this, and they keep it between 1 and 4.
    /// </summary>
    private int starNumber = 1;
    public List<GameObject> stars = new List<GameObject>();

	/// <summary>
	/// Load the cat portrait for the one that has arrived
	/// </summary>
	public override void OnInitialize(params object[] args) 
	{
		base.OnInitialize(args);
		// With null args, data keeps whatever it held before.
		if(args != null)
		{
			data = (CatData)args[0];
		}
		Sprite cat = KoAssetLoader.LoadSpriteFromAtlas(data.catPortraitAtlas, data.portraitSpriteID);
		catFace.sprite = cat;

		CatabasePanel.ChangeBorder(data.defaultRarity, rarityBG, false);
		ActorTrait td = data.FindTypeTrait();
		CatabasePanel.ChangeIcon(td, data.defaultRarity, catIcon);
		CalculateInfo();
	}

	public override void OnTerminate() 
	{
		base.OnTerminate();
	}

	/// <summary>
	/// Add a star up to four
	/// </summary>
    public void AddStarArrow() 
    {
		if(starNumber < 4)
		{
			starNumber ++;
		}
		CalculateInfo();
    }

	/// <summary>
	/// Subtracts a star down to one
	/// </summary>
    public void SubStarArrow() 
    {
		if(starNumber > 1)
		{
			starNumber --;
		}
		CalculateInfo();
    }

	/// <summary>
	/// Sees if we have a stackable cat
	/// </summary>
	public bool IsFusable()
	{
		int numOfUnit = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(data.actorID), new CatStarRestriction(starNumber));
		// Needs at least one owned cat with this actorID at the currently selected star count.
		return (numOfUnit >= 1 && starNumber != 5)? true: false;
	}

	/// <summary>
	/// Calculates and updates the needed info at this screen
	/// </summary>
	protected void CalculateInfo()
	{
		//set stars
		for (int i = 0; i < stars.Count; i ++) 
		{
			// Lights the first starNumber stars. For example, 3 activates stars[0] through
			// stars[2].
			stars [i].SetActive(i < starNumber);
		}

		//if we have enough for this cat fuse, allow the enhance button to be clickable
		enhanceButton.interactable = PlayerInfo.Get.EnhanceCurrency >= PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber) && IsFusable();

		//set the enhance price
		if(starNumber < 5)
		{
			string price;
			string scale = string.Empty;
			MathTools.CreateFriendlyNumString(PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber), out price, out scale);
			this.price.text = CatLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string,string> {{ "amount", price}, { "scale", scale }});
		}
		costObject.SetActive(starNumber < 5);
		enhanceButton.gameObject.SetActive(starNumber < 5);

		//set the overall wallet amount
		string walletMoney;
		string walletMoneyScale;
		MathTools.CreateFriendlyNumString(PlayerInfo.Get.EnhanceCurrency, out walletMoney, out walletMoneyScale);
		walletAmount.text = CatLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string,string> {{ "amount", walletMoney.ToString()}, { "scale", walletMoneyScale.ToString() }});

	}

	/// <summary>
	/// Raises the clicked enhance event
	/// </summary>
	public void ClickedEnhance()
	{
		string itemName = "enhance_"+data.actorID;
		double amount = PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber);
		// The attempt is logged before the currency check, so a failed attempt is logged twice:
		// attempted, then failed.
		AnalyticsManager.EconomyPurchaseAttempted(itemName, "enhance_popup", CurrencyType.Enhance, amount);
		if(PlayerInfo.Get.EnhanceCurrency >= amount)
		{
			//create a cat instance and add it
			CatInstance cat = new CatInstance(data);
			// The new cat is one star above the selected level.
			cat.NumberOfBoostedStars = starNumber+1;
			
			//add the cat and remove the linked list
			PlayerInfo.Get.SubtractCurrency(CurrencyType.Enhance, -amount, itemName);
			CatInventoryManager.Get.AddItem(cat, false);


			List<CatInstance> tempList = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(data.actorID), new CatStarRestriction(starNumber));
			// Takes the first match. This assumes at least one exists; the button is only
			// interactable when IsFusable holds.
			CatInventoryManager.Get.RemoveItem(tempList[0], null);

			walletAmount.text = KoLocalizationManager.Get.FormatNumber(PlayerInfo.Get.EnhanceCurrency, "N0");
			// Moves to the next star level and recalculates the price, wallet and button state.
			AddStarArrow();
			KoEvents.DispatchEvent("enhance_cat",data.actorID);
		}
		else
		{
			AnalyticsManager.EconomyPurchaseFailed(itemName, "not enough currency", CurrencyType.Enhance, amount);
		}
	}



	/// <summary>
	/// Raises the background click event.
	/// </summary>
	public void OnBackgroundClick() 
	{
		AnimateAndClose();
	}
}
