/*
 * Confirmation popup for promoting a cat by one star, either by merging two copies at the same
 * star level or by spending Enhance currency on one copy. OnInitialize takes the cat data, its
 * current star count, the CatabasePanel and an optional cost flag. Confirm takes the enhance path
 * when that flag is true and the merge path otherwise. Both paths add a new cat one star higher,
 * remove the used copies and play the fusion animation. Once the animation ends, they rebuild the
 * panel's promote view and close.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.Managers;
using Quavarel.UI;
using Catastrophe;
using System.Collections;
using System.Collections.Generic;
using Quavarel;

public class PromotePopup : UIPopupBase
{	
	[SerializeField] private List<GameObject> stars = new List<GameObject>();
	[SerializeField] private Text promoteCost;
	[SerializeField] private UnityEngine.UI.Button mergeButton;
	[SerializeField] private UnityEngine.UI.Button enhanceButton;
	[SerializeField] private Text catName;
	[SerializeField] private Text recieveAmount;
	[SerializeField] private KoLocalizableText desc;

	private int starNumber = 1;
	private bool cost;
	private CatData data;
	private CatabasePanel catabase;

	public override void OnInitialize(object[] args)
	{
		data = (CatData)args[0];
		starNumber = (int)args[1];
		catabase = (CatabasePanel)args[2];
		if(args.Length > 3)
		{
			// cost stays false when only three arguments are given, which selects the merge path
			// and the "promote_confirm_desc" text.
			cost = (bool)args[3];
		}

		catName.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("promote_agent", new Dictionary<string, string>()
		{
			{"cat",CatLocalizationManager.Get.Translate(data.name).ToUpper()}
		});

		for (int i = 0; i < stars.Count; i++)
		{
			// Uses <= so one extra star is lit, showing the promoted level; with starNumber 2,
			// stars 0 to 2 are active.
			stars[i].SetActive( i <= starNumber );
		}

		// The displayed cost comes from the same GetEnhancmentValue call that EnhanceClicked
		// checks against.
		double enhanceCost = KoSingletonManager<PlayerInfo>.Get.GetEnhancmentValue(data.defaultRarity, starNumber);
		string scale = string.Empty;
		string amount = string.Empty;
		MathTools.CreateFriendlyNumString(enhanceCost, out amount, out scale);
		promoteCost.text = CatLocalizationManager.Get.Translate("promote_confirm_spend",new Dictionary<string, string>()
		{
			{"amount",amount},
			{"scale",scale}
		});
		
		recieveAmount.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("achievement_reward_content",new Dictionary<string, string>()
		{
			{"amount", "1"},
		});

		desc.LocalizationID = cost ? "promote_confirm_desc2" : "promote_confirm_desc";
    }

	public void Confirm()
	{
		if(cost)
		{
            EnhanceClicked();
        }
		else
		{
     		MergeClicked();
        }
    }

	public void MergeClicked()
	{
		CatInstance newCat = new CatInstance(data);
		newCat.NumberOfBoostedStars = starNumber + 1;
		CatInventoryManager.Get.AddItem(newCat);
		// Needs at least two matching cats at starNumber; the ones at index 1 and then index 0 are
		// removed.
		List<CatInstance> animalsToRemove = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(data.actorID), new CatStarRestriction((starNumber)));
		CatInventoryManager.Get.RemoveItem(animalsToRemove[1]);
		CatInventoryManager.Get.RemoveItem(animalsToRemove[0]);
		KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_MERGED", 1d);
		KoEvents.DispatchEvent("CatsFused", newCat, 0d);
		
		StartCoroutine(WaitToClose(GlobalUI.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", newCat)));
	}

	/// <summary>
	/// Polls every frame until the animation popup is gone, so the panel rebuild and close happen
	/// only after the animation.
	/// </summary>
	private IEnumerator WaitToClose(UIHandle handle)
	{
		while (handle.isAlive)
		{
			yield return new WaitForEndOfFrame();
		}
		catabase.RebuildPromote(true);
        Close();
	}

	public void EnhanceClicked()
	{
		// If the player can't afford the cost, nothing happens and the popup stays open.
		if (PlayerInfo.Get.EnhanceCurrency >= PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber))
		{
			CatInstance newCat = new CatInstance(data);
			newCat.NumberOfBoostedStars = starNumber + 1;
			double currentValue = PlayerInfo.Get.GetEnhancmentValue(data.defaultRarity, starNumber);
			PlayerInfo.Get.SubtractCurrency(CurrencyType.Enhance, -currentValue, "Enhance");
			CatInventoryManager.Get.AddItem(newCat);
			List<CatInstance> animalsToRemove = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(data.actorID), new CatStarRestriction((starNumber)));
			// Only one copy is consumed here, compared with two in MergeClicked.
			CatInventoryManager.Get.RemoveItem(animalsToRemove[0]);
            KoEvents.DispatchEvent("enhance_cat", data.actorID);

			StartCoroutine(WaitToClose(GlobalUI.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", newCat)));
        }
	}
}
