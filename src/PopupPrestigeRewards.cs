/*
 * Prestige confirmation popup. It takes the hard-currency price, the list of prestige rewards and
 * a prompt flag as its arguments. Initialization merges rewards that share an Item, builds one
 * entry per merged reward, and toggles the prompt or dialogue objects. CloseYes and CloseNo report
 * true or false to the caller. NoPrestige buys the no-reset item, dispatches the stat and reset
 * events, swaps the prestige tab for the shop tab, and closes with false. Update refreshes the
 * wallet with hard currency every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;

public class PopupPrestigeRewards : UIPopupBase
{
	public const string POP_UP_RESET = "PopUpReset"; 

	[Header("General")]
	[SerializeField]
	protected Text titleLabel;
	[SerializeField]
	protected Text descriptionLabel;
	[SerializeField]
	protected CostComponent price;

	[SerializeField]
	protected GameObject rewardPrefab;
	[SerializeField]
	protected Transform rewardContainer;
	[SerializeField]
	protected GameObject noRewardLabel;

	[SerializeField]
	protected List<GameObject> promptGameObjects;
	[SerializeField]
	protected GameObject NoPrestigeReset;
	[SerializeField]
	protected List<GameObject> dialogueGameObjects;

	[SerializeField]
	protected CostComponent wallet;

	public string TitleText
	{
		get
		{
			return titleLabel.text;
		}
		set
		{
			titleLabel.text = value;
		}
	}

	public string DescriptionText
	{
		get
		{
			return descriptionLabel.text;
		}
		set
		{
			descriptionLabel.text = value;
		}
	}

	public override void OnInitialize (object[] args)
	{
		base.OnInitialize (args);
		// These are unboxing casts, so args[0] must be a boxed int and args[2] a boxed bool, or an
		// InvalidCastException is thrown.
		int hardCost = (int)args [0];
		List<KoReward> prestigeRewards = args [1] as List<KoReward>;
		bool isAPrompt = (bool)args [2];


		// Clears entries from any earlier initialization so a reused popup does not stack
		// duplicates.
		foreach (Transform child in rewardContainer.transform) {
			GameObject.Destroy (child.gameObject);
		}

		List<KoReward> compressedRewards = new List<KoReward> ();

		// Maps each Item to its slot in compressedRewards. For example, [gold 5, gem 2, gold 3]
		// becomes [gold 8, gem 2], with gold at slot 0 and gem at slot 1.
		Dictionary<string, int> dict = new Dictionary<string, int> ();
		for (int i = 0; i < prestigeRewards.Count; i++) {
			if (dict.ContainsKey (prestigeRewards [i].Item)) {
				int idx = dict [prestigeRewards [i].Item];
				if (idx >= 0 && idx < compressedRewards.Count) {
					// The merged reward takes its Category from the later entry, and its Quantity
					// is the running sum.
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
			for (int i = 0; i < compressedRewards.Count; i++) {
				GameObject x = (GameObject)Instantiate (rewardPrefab, Vector3.zero, Quaternion.identity);
				// Passing false keeps the prefab's local layout under the container instead of
				// preserving its world position.
				x.transform.SetParent (rewardContainer.transform, false);
				x.GetComponent<PrestigeRewardEntry> ().Initialize (compressedRewards [i]);
			}
		}

		if (noRewardLabel != null) {
			noRewardLabel.SetActive (compressedRewards.Count <= 0);
		}

		if (descriptionLabel != null) {
			// The hard-currency price fills the "pc" placeholder.
			descriptionLabel.text = CatLocalizationManager.Get.TranslateWithReplacements ("prestige_no_reset_desc_without_cats", "pc", hardCost);
		}

		if (price != null) {
			// The displayed price comes from the purchase item named by the
			// "prestigeNoResetPurchaseItem" static variable, the same item NoPrestige buys.
			KoPurchaseItem item = KoSingletonManager<CatPurchaseManager>.Get.GetPurchaseItem (KoSingletonManager<StaticVariables>.Get.GetString ("prestigeNoResetPurchaseItem"));
			price.SetCost(item, 1);
		}

		// The prompt and dialogue object groups are always shown in opposite states.
		for (int i = 0; i < promptGameObjects.Count; i++) {
			promptGameObjects [i].SetActive(isAPrompt);
		}

		for (int i = 0; i < dialogueGameObjects.Count; i++)
		dialogueGameObjects [i].SetActive(!isAPrompt);

		// The NoPrestigeReset object starts hidden and is hidden again on each close.
		PrestigeButtonActive (false);
	}

	public void NoPrestige ()
	{
		KoPurchaseItem item = KoSingletonManager<CatPurchaseManager>.Get.GetPurchaseItem(KoSingletonManager<StaticVariables>.Get.GetString("prestigeNoResetPurchaseItem"));
		// The events below are dispatched right after the purchase request, without waiting for
		// PurchaseResult, which only logs the outcome.
		KoSingletonManager<CatPurchaseManager>.Get.PurchaseItem(item, PurchaseResult);

		KoEvents.DispatchEvent("INCREMENT_STAT", "TIMES_PRESTIGED", 1d);
		KoEvents.DispatchEvent(POP_UP_RESET);
		KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_tab_prestige");
		KoEvents.DispatchEvent("shopOpenTab", 3);

		// Closes with false.
		CloseNo();
	}

	protected void PurchaseResult (KoPurchaseItem item, KoPurchaseResult result, double scalar)
	{
		KoLogger.Log ("Store", string.Format ("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, KoPurchaseManager<CatPurchaseManager>.ResultToString (result.result)));
	}

	public void CloseYes()
	{
		returnValues = new List<object> { true };
		AnimateAndClose();
		PrestigeButtonActive (false);
	}

	public void CloseNo()
	{
		returnValues = new List<object> { false };
		AnimateAndClose();
		PrestigeButtonActive (false);
	}

	public void PrestigeButtonActive (bool isActive)
	{
		NoPrestigeReset.SetActive (isActive);
	}

	public void Update ()
	{
		// The wallet is optional.
		if (wallet) {
			double wslCurreny = 0;
			CurrencyType wslCurrencyType = CurrencyType.Null;
			wslCurreny = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
			wslCurrencyType = CurrencyType.Hard;
			if (wslCurrencyType != 0) {
				wallet.gameObject.SetActive (true);
				wallet.SetCost (0, MathTools.CreateFriendlyNumString (wslCurreny), wslCurrencyType, false);
			} else wallet.gameObject.SetActive (false);
		}
	}
}
