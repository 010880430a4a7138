/*
 * Popup for buying a reset, given the purchase item as its first argument. Initialization previews
 * the prestige rewards from PrestigeManager, merges duplicates, and shows the hard-currency price
 * and the current prestige currency gain. PurchaseReset requests the purchase. On success the
 * result callback dispatches the stat and shop-tab events, despawns the prestige tab and closes;
 * on any other result it only logs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine.UI;
using Catastrophe;
using Quavarel.Store;

public class PopupPurchaseReset : UIPopupBase, Quavarel.IEventListener
{
	private KoPurchaseItem data;

	public Text prestigeCurrency;
	public Text prestigeCost;
	public GameObject rewardContainer;
	public GameObject rewardPrefab;
	public GameObject noRewards;

	public override void OnInitialize (object[] args)
	{
		data = (KoPurchaseItem)args [0];
		List<KoReward> prestigeRewards = KoSingletonManager<PrestigeManager>.Get.GetPrestigeRewardsAndIncrementStats (false);

		List<KoReward> compressedRewards = new List<KoReward> ();

		// Sums Quantity per Item, so [gold 5, gold 3] becomes a single gold 8 entry. Unlike
		// PopupPrestigeRewards, this does not clear rewardContainer first, so it expects a fresh
		// instance.
		Dictionary<string, int> dict = new Dictionary<string, int> ();
		for (int i = 0; i < prestigeRewards.Count; i++) {
			if (dict.ContainsKey (prestigeRewards [i].Item)) {
				int idx = dict [prestigeRewards [i].Item];
				if (idx >= 0 && idx < compressedRewards.Count) {
					compressedRewards [dict [prestigeRewards [i].Item]] = new KoReward () {
						Category = prestigeRewards [i].Category,
						Item = prestigeRewards [i].Item,
						Quantity = compressedRewards [dict [prestigeRewards [i].Item]].Quantity +
						prestigeRewards [i].Quantity
					};
				}
			} else {
				dict.Add (prestigeRewards [i].Item, compressedRewards.Count);
				compressedRewards.Add (prestigeRewards [i]);
			}
		}

		if (compressedRewards.Count > 0) {
			noRewards.SetActive (false);
			for (int i = 0; i < compressedRewards.Count; i++) {
				GameObject x = (GameObject)Instantiate (rewardPrefab, Vector3.zero, Quaternion.identity);
				x.transform.SetParent (rewardContainer.transform, false);
				x.GetComponent<PrestigeRewardEntry> ().Initialize (compressedRewards [i]);
			}
		}
		else{
			noRewards.SetActive(true);
		}
		// The price shown is the "Hard" entry of the item's unmodified cost.
		prestigeCost.text = KoSingletonManager<KoLocalizationManager>.Get.TranslateWithReplacements("prestige_cost_desc", "amount", data.UnmodifiedCost.Currencies ["Hard"]);
		string val;
		string scale;
		// Splits the gain into a value and a scale word, which fill the separate "amount" and
		// "scale" placeholders.
		MathTools.CreateFriendlyNumString (KoSingletonManager<PrestigeManager>.Get.CurrentPrestigeCurrencyGain, out val, out scale);
		prestigeCurrency.text = CatLocalizationManager.Get.TranslateWithReplacements ("main_panel_prestige_currency", "amount", val, "scale", scale);
	}

	public void PurchaseReset ()
	{
		KoSingletonManager<CatPurchaseManager>.Get.PurchaseItem (data, PurchaseResult);
	}

	protected void PurchaseResult (KoPurchaseItem item, KoPurchaseResult result, double scalar)
	{
		KoLogger.Log ("Store", string.Format ("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, KoPurchaseManager<CatPurchaseManager>.ResultToString (result.result)));

		// Only a successful purchase closes the popup; after a failed or cancelled purchase it
		// stays open for another try.
		if (result.result == KoPurchaseResult.Result.Successful) {
			KoEvents.DispatchEvent ("INCREMENT_STAT", "TIMES_PRESTIGED", 1d);
			KoEvents.DispatchEvent("shopOpenTab", 3);
			KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_tab_prestige");
			AnimateAndClose ();
		}
	}
}
