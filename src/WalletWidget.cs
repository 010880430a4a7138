/*
 * Keeps on-screen currency labels current and routes "buy more" requests to the shop. On Awake it
 * registers Refresh for the earned-currency and completed-purchase events, then refreshes once so
 * labels are filled before any event fires. Refresh formats each listed currency's balance and
 * writes the localized text into its label. BuyMore either opens the store tab or, when the shop
 * is already spawned, dispatches a scroll event.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WalletWidget : KoBaseMonoBehaviour, IEventListener {
    [System.Serializable]
    public struct Currency {
        public CurrencyType currencyType;
        public Text label;
        public string localizationKey;
    }

    /// <summary>
    /// Default entries have no label, so Refresh skips them until labels are assigned.
    /// </summary>
    [SerializeField]
    protected List<Currency> currencies = new List<Currency>()
    {
        new Currency() { currencyType = CurrencyType.Soft },
        new Currency() { currencyType = CurrencyType.Hard },
        new Currency() { currencyType = CurrencyType.AdCurrency },
        new Currency() { currencyType = CurrencyType.Event }
    };

    protected override void Awake() {
        base.Awake();
        KoEvents.RegisterEventListener("earnedCurrency", this, Refresh);
        KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);
        Refresh();
    }

    public void Refresh() {
        string output, superscript;
        // One FriendlyNum is reused for every entry and splits each amount into a number string
        // and a scale string.
        FriendlyNum fntemp = new FriendlyNum(false);

        for (int i = 0; i < currencies.Count; i++) {
            Currency current = currencies[i];
            // Unity's bool conversion treats an unassigned or destroyed label as false.
            if ((bool)current.label) {
                string worldKey = "wallet_currency_generic";
                // An empty or null key falls back to the generic wallet string.
                if (!string.IsNullOrEmpty(current.localizationKey)) {
                    worldKey = current.localizationKey;
                }

                fntemp.CreateString(KoSingletonManager<PlayerInfo>.Get.GetCurrency(current.currencyType), out output, out superscript);
                // The translation fills its "amount" and "scale" placeholders from the formatted
                // parts.
                current.label.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(worldKey, new Dictionary<string, string>() { { "amount", output }, { "scale", superscript } });
            }
        }
    }

    /// <summary>
    /// The int is cast to ShopCategory and passed to either the tab change or the scroll event.
    /// </summary>
    public void BuyMore(int category) {
        if (!KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_tab_shop")) {
            KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs((int)NavigationMenu.StoreSubPage, (ShopCategory)category);
        } else {
            KoEvents.DispatchEvent("scroll_shop", (ShopCategory)category);
        }
    }

}
