/*
 * Drives a price or wallet label. Each public setter turns on at most one state root (owned, free
 * or ad) through ShowState and at most one currency icon through ShowCurrency, then writes the
 * label. Item prices come from the purchase manager with modifiers applied; IAP items show the
 * store's price text instead, and a cost in several currencies shows only its first one. The
 * animator gets a Bump trigger for plain amounts, and Counting and Positive bools for counting
 * effects, which ClearAnim switches off.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Store;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A price or wallet readout: the amount, the icon of its currency, and the states of an item
    /// that is owned, free, paid for by watching an ad, or sold for real money (which needs a connection).
    /// </summary>
    public class CostComponent : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Animator parameter names; they must match the controller on the animator.
        /// </summary>
        public const string ANIM_COUNTING = "Counting";
        public const string ANIM_POSITIVE = "Positive";

        public Text costLabel;

        [Header("Currency icons")]
        public GameObject softCurrencyIcon;
        public GameObject hardCurrencyIcon;
        public GameObject prestigeCurrencyIcon;
        public GameObject eventCurrencyIcon;
        public GameObject adCurrencyIcon;
        public GameObject enhanceCurrencyIcon;

        [Header("States")]
        [SerializeField] protected GameObject wifiSymbol;
        [SerializeField] protected GameObject ownedRoot;
        [SerializeField] protected GameObject freeRoot;
        [SerializeField] protected GameObject adRoot;
        [SerializeField] protected Animator animator;

        /// <summary>Shows what an item costs, after discounts, times a scalar (the amount bought).</summary>
        public void SetCost(KoPurchaseItem item, double scalar = 1)
        {
            // A null item hides all state roots and blanks the label, but leaves the currency
            // icons as they were.
            if (item == null)
            {
                ShowState(null);
                SetLabel(string.Empty);
                return;
            }

            Cost cost = CatPurchaseManager.Get.GetCostAfterModifiers(item, scalar);
            // Any IAP id takes precedence over the currency cost. The label shows the store price,
            // or the "shop_unavailable" text when the IAP manager is absent or returns no price.
            if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
            {
                string price = KoIAPManager.Exists ? KoIAPManager.Get.GetProductCost(item.UnmodifiedCost.iapID) : null;
                ShowState(null);
                ShowCurrency(CurrencyType.Null);
                SetLabel(!string.IsNullOrEmpty(price) ? price : CatLocalizationManager.Get.Translate("shop_unavailable"));
                return;
            }

            // A null or free cost shows the free state.
            if (cost == null || cost.IsFree())
            {
                SetAsFree();
                return;
            }

            ShowState(null);
            // Only the first currency pair is shown. Its key is parsed by enum name, so "Hard"
            // gives CurrencyType.Hard; an unknown key gives Null, which shows no icon but still
            // shows the amount.
            foreach (KeyValuePair<string, double> pair in cost.Currencies)
            {
                CurrencyType currency;
                if (!System.Enum.TryParse(pair.Key, out currency))
                    currency = CurrencyType.Null;
                ShowCurrency(currency);
                SetLabel(MathTools.CreateFriendlyNumString(pair.Value));
                break;
            }
        }

        /// <summary>Shows an amount of a currency (a price or a wallet), optionally with its bump animation.</summary>
        public void SetCost(double amount, string amountText, CurrencyType currency, bool animate = true)
        {
            ShowState(null);
            ShowCurrency(currency);
            // Explicit text wins; otherwise the amount is formatted as a friendly number string.
            SetLabel(amountText ?? MathTools.CreateFriendlyNumString(amount));
            if (animate && animator != null)
            {
                // The Bump trigger fires only when animate is true and an animator is set.
                animator.SetTrigger("Bump");
            }
        }

        /// <summary>The item is paid for by watching an ad.</summary>
        public void SetCostForLiveAd(string text = null)
        {
            ShowState(adRoot);
            ShowCurrency(CurrencyType.Null);
            SetLabel(text ?? CatLocalizationManager.Get.Translate("shop_watch_ad"));
        }

        public void SetAsOwned()
        {
            ShowState(ownedRoot);
            ShowCurrency(CurrencyType.Null);
            SetLabel(CatLocalizationManager.Get.Translate("shop_owned"));
        }

        public void SetAsFree()
        {
            ShowState(freeRoot);
            ShowCurrency(CurrencyType.Null);
            SetLabel(CatLocalizationManager.Get.Translate("shop_free"));
        }

        public void HideWifiSymbol(bool hide)
        {
            if (wifiSymbol != null)
            {
                wifiSymbol.SetActive(!hide);
            }
        }

        /// <summary>Plays the counting animation of a currency going up (positive) or down.</summary>
        public void AnimateCurrency(CurrencyType currency, bool isPositive)
        {
            ShowCurrency(currency);
            if (animator != null)
            {
                // Counting stays on until ClearAnim turns it off.
                animator.SetBool(ANIM_COUNTING, true);
                animator.SetBool(ANIM_POSITIVE, isPositive);
            }
        }

        public void ClearAnim(CurrencyType currency)
        {
            if (animator != null)
            {
                // Only Counting is reset; Positive keeps its last value.
                animator.SetBool(ANIM_COUNTING, false);
            }
        }

        protected void SetLabel(string text)
        {
            if (costLabel != null)
            {
                costLabel.text = text;
            }
        }

        protected void ShowState(GameObject state)
        {
            // The null checks make ShowState(null) hide all three roots, and a root field left
            // null is never matched by a null argument. For example, ShowState(adRoot) shows
            // adRoot and hides ownedRoot and freeRoot.
            SetActive(ownedRoot, state == ownedRoot && state != null);
            SetActive(freeRoot, state == freeRoot && state != null);
            SetActive(adRoot, state == adRoot && state != null);
        }

        protected void ShowCurrency(CurrencyType currency)
        {
            // Shows only the icon that matches the currency; Null and the currencies without an
            // icon field, such as OfflineSoft, show none.
            SetActive(softCurrencyIcon, currency == CurrencyType.Soft);
            SetActive(hardCurrencyIcon, currency == CurrencyType.Hard);
            SetActive(prestigeCurrencyIcon, currency == CurrencyType.Prestige);
            SetActive(eventCurrencyIcon, currency == CurrencyType.Event);
            SetActive(adCurrencyIcon, currency == CurrencyType.AdCurrency);
            SetActive(enhanceCurrencyIcon, currency == CurrencyType.Enhance);
        }

        /// <summary>
        /// Skips unassigned references, so any icon or root can be left empty in the inspector.
        /// </summary>
        static void SetActive(GameObject go, bool active)
        {
            if (go != null)
            {
                go.SetActive(active);
            }
        }
    }
}
