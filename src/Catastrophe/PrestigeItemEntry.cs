/*
 * Shows one owned prestige item as a list row. Assigning Item fills every label, and the buy
 * button is enabled only while prestige currency covers the upgrade price. That price is
 * recomputed on each "earnedCurrency" event and again on enable. Upgrade raises the level and adds
 * the price paid to purchaseCost. ShowDetails opens the item popup, and a true result from it
 * dispatches the removal event and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

namespace Catastrophe{
	public class PrestigeItemEntry : MonoBehaviour, IEventListener
	{
		public const string REMOVED_PRESTIGE_ITEM = "removed prestige item";

		private PrestigeItem item;

		public Text description;
		public Text upgradeText;

		public Text title;
		public Text level;

		public Text destroyText;
		public Image sprite;

		public Button buyButton;

		/// <summary>
		/// Write-only. Assigning redraws the labels at once; until it is set, the currency checks
		/// skip this row.
		/// </summary>
		public PrestigeItem Item
		{
			set
			{
				item = value;
				UpdateUI();
			}
		}

		void Start ()
		{
			KoEvents.RegisterEventListener("earnedCurrency", this, OnEarnedCurrency);
		}

		protected void OnEarnedCurrency (EventParamsInfo epi)
		{
			if(item != null) {
				// The upgrade price is round(BaseUpgradeCost + curve(level) * UpgradeModifier).
				// For example, base 10, curve 4.3 and modifier 2 give 10 + 8.6 = 18.6, which
				// rounds to 19. The same formula is repeated in OnEnable, UpdateUI and Upgrade, so
				// all four copies must change together.
				float val = Mathf.Round((float)(item.BaseUpgradeCost + KoSingletonManager<ModifierManager>.Get.GetCurveValue("PrestigeUpgradeCost", item.CurrentLevel) * item.UpgradeModifier));
				buyButton.interactable = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency >= val;
			}
		}

		void OnEnable()
		{
			// Rechecks on enable so the button matches the current balance when the row reappears,
			// not only at the next currency event.
			if(item != null) {
				float val = Mathf.Round((float)(item.BaseUpgradeCost + KoSingletonManager<ModifierManager>.Get.GetCurveValue("PrestigeUpgradeCost", item.CurrentLevel) * item.UpgradeModifier));
				buyButton.interactable = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency >= val;
			}
		}

		private void UpdateUI()
		{
			title.text = CatLocalizationManager.Get.TranslateWithReplacements(item.Name);
			var replacements = item.GetReplacements();
			description.text = CatLocalizationManager.Get.TranslateWithReplacements(item.Description, replacements);
			level.text = "LVL: " + item.CurrentLevel.ToString();
			string s;
			string suffix;
			float bucks = Mathf.Round((float)(item.BaseUpgradeCost + KoSingletonManager<ModifierManager>.Get.GetCurveValue("PrestigeUpgradeCost", item.CurrentLevel) * item.UpgradeModifier));
			MathTools.CreateFriendlyNumString(bucks, out s, out suffix);
			upgradeText.text = s + ' ' + suffix;
			// The destroy label shows purchaseCost, which is what PopupGadget credits back on
			// dismantle. destroyText is optional and is skipped when unassigned.
			MathTools.CreateFriendlyNumString(item.purchaseCost, out s, out suffix);
			if (destroyText)
				destroyText.text = "Destroy: " + s + ' ' + suffix;
		}

		public void Upgrade()
		{
			// A MaxLevel of 0 means the item has no level cap.
			if(item.MaxLevel == 0 || item.CurrentLevel < item.MaxLevel)
			{
				float bucks = Mathf.Round((float)(item.BaseUpgradeCost + KoSingletonManager<ModifierManager>.Get.GetCurveValue("PrestigeUpgradeCost", item.CurrentLevel) * item.UpgradeModifier));

				if(KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency >= bucks)
				{
					item.Upgrade();
					// The price is computed before item.Upgrade(), so purchaseCost accumulates the
					// price at the old level.
					item.purchaseCost += (int)bucks;
					KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.Prestige, -bucks);

					UpdateUI();
				}
			}
		}

		protected void DestroyItem()
		{
			KoEvents.DispatchEvent(REMOVED_PRESTIGE_ITEM, this);
			CatSerializationManager.Get.Save ();
		}

		public void ShowDetails()
		{
			StartCoroutine(WaitForDetails());
		}

		protected IEnumerator WaitForDetails()
		{
			IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_gadget");
			UIHandle handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(prototype, item);
			PopupGadget popup = handle.entity as PopupGadget;

			// Polls once per fixed update until the popup closes. Its first return value is true
			// only when the item was dismantled.
			while(handle.isAlive)
				yield return new WaitForFixedUpdate();

			if(popup.GetReturnValue<bool>(0))
				DestroyItem();
		}

		void OnDestroy ()
		{
			// Unregisters the listener added in Start.
			KoEvents.RemoveListener (this);
		}
	}
}
