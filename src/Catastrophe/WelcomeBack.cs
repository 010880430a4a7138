using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// The welcome-back screen: what the cats earned while the player was away (kept aside in the offline currencies
    /// until collected here), the day's login reward and the day's payout of the memberships (given as the screen
    /// opens), and the welcome offer of the shop (StaticData/WelcomeShop).
    /// </summary>
    public class WelcomeBack : UIPopupBase
    {
        public const string DIAMOND_CLUB_PAYOUT_PROTOTYPE = "ui_popup_diamond_club_payout";
        public const float cPayoutSeconds = 5f;

        [SerializeField] protected Text softEarnedLabel;
        [SerializeField] protected Text hardEarnedLabel;
        [SerializeField] protected Text timeAwayLabel;
        [SerializeField] protected WelcomePanelShop shopPanel;
        [SerializeField] protected WelcomePanelDailyLogin dailyLoginPanel;

        [System.NonSerialized] public WelcomeShopData shopData;

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            List<WelcomeShopData> offers = KoAssetLoader.LoadJSONList<WelcomeShopData>(CatPurchaseManager.WELCOME_SHOP_ASSET_PATH, true, true);
            for (int i = 0; offers != null && i < offers.Count && shopData == null; i++)
            {
                KoTimeWindow window = offers[i].TimeWindow;
                if (window == null || window.IsActive(KoTimeManager.CachedNow))
                    shopData = offers[i];
            }

            if (shopPanel != null)
            {
                shopPanel.gameObject.SetActive(shopData != null);
                shopPanel.Initialize(this);
                shopPanel.Refresh();
            }

            if (dailyLoginPanel != null)
            {
                dailyLoginPanel.Initialize();
                dailyLoginPanel.Refresh();
            }

            ClaimMemberships();

            if (softEarnedLabel != null)
                softEarnedLabel.text = MathTools.CreateFriendlyNumString(PlayerInfo.Get.GetCurrency(CurrencyType.OfflineSoft));
            if (hardEarnedLabel != null)
                hardEarnedLabel.text = MathTools.CreateFriendlyNumString(PlayerInfo.Get.GetCurrency(CurrencyType.OfflineHard));
            if (timeAwayLabel != null)
            {
                int hours, minutes, seconds;
                UITools.EncodeTime(GlobalUI.Get.SecondsAway, out hours, out minutes, out seconds);
                timeAwayLabel.text = CatLocalizationManager.Get.Translate("welcome_back_time_away", new Dictionary<string, string>
                {
                    { "time", string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds) }
                });
            }
        }

        /// <summary>
        /// The day's rewards of the memberships bought (the Diamond Club's diamonds): each membership that can be claimed
        /// today is claimed, and its payout shown for a few seconds after this screen.
        /// </summary>
        void ClaimMemberships()
        {
            List<RepeatableRewardByDate> memberships = CatInventoryManager.Get.GetItemsOfType<RepeatableRewardByDate>(new RepeatableRewardClaimableRestriction());
            for (int i = 0; i < memberships.Count; i++)
            {
                foreach (IAwardable reward in memberships[i].Claim())
                {
                    CatRewardManager.Get.Award(reward);
                }
                GlobalUI.Get.FullscreenUI.SpawnWhenReady(DIAMOND_CLUB_PAYOUT_PROTOTYPE, SpawnCriteria.OnlyPopupEntity, memberships[i], cPayoutSeconds);
            }
        }

        /// <summary>Puts what was earned away into the wallet and closes the screen.</summary>
        public void Collect()
        {
            PlayerInfo info = PlayerInfo.Get;
            double soft = info.GetCurrency(CurrencyType.OfflineSoft);
            double hard = info.GetCurrency(CurrencyType.OfflineHard);
            info.SetCurrency(CurrencyType.OfflineSoft, 0);
            info.SetCurrency(CurrencyType.OfflineHard, 0);
            info.AddCurrency(CurrencyType.Soft, soft);
            info.AddCurrency(CurrencyType.Hard, hard);
            AnimateAndClose();
        }
    }
}
