using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Store;
using Quavarel.UI;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A summon box in the summon screen: how many boxes to buy (one, or a bulk amount of the box),
    /// the price of that many, the free boxes earned, and opening the boxes once bought.
    /// </summary>
    public class ShopGachaBoxEntry : ShopItemEntry
    {
        [Header("Summon")]
        [SerializeField] protected GameObject selectedRoot;

        public GameObject claimAllButton;
        public KoLocalizableText buyAmountLabel;
        public GameObject purchaseContainer;

        protected int mAmountIndex;

        public override int FreeCount
        {
            get { return data != null ? PlayerInfo.Get.TotalFreeGachasAvailable(data.id) : 0; }
        }

        /// <summary>The readout of the price (the summon screen shares one between its boxes).</summary>
        public CostComponent PurchaseCost
        {
            get { return cost; }
            set { cost = value; }
        }

        /// <summary>How many boxes are chosen: one, or one of the box's bulk amounts.</summary>
        public double Scaler
        {
            get
            {
                List<int> amounts = BuyAmounts();
                return amounts[Mathf.Clamp(mAmountIndex, 0, amounts.Count - 1)];
            }
        }

        /// <summary>The price of the chosen amount.</summary>
        public Cost BoxScalerCost
        {
            get { return CatPurchaseManager.Get.GetCostAfterModifiers(data.PurchaseItem, PurchaseScaler); }
        }

        protected override double PurchaseScaler
        {
            get { return FreeCount > 0 ? 0.0 : base.PurchaseScaler * Scaler; }
        }

        /// <summary>The boxes the next summon opens: a free box, else the chosen amount.</summary>
        public int GetAmountToSummon()
        {
            return FreeCount > 0 ? 1 : (int)Scaler;
        }

        /// <summary>The box that this shop item sells.</summary>
        public GachaBoxData GetGachaBoxData()
        {
            if (data == null || data.PurchaseItem == null || data.PurchaseItem.Rewards == null)
                return null;

            for (int i = 0; i < data.PurchaseItem.Rewards.Count; i++)
            {
                KoReward reward = data.PurchaseItem.Rewards[i];
                if (reward.Category == RewardCategory.NotAwardable.ToString() || reward.Category == RewardCategory.Gachapon.ToString())
                {
                    GachaBoxData box = GachaponManager.Get.GetGachaBoxData(reward.Item);
                    if (box != null)
                        return box;
                }
            }
            return null;
        }

        protected List<int> BuyAmounts()
        {
            List<int> amounts = new List<int> { 1 };
            GachaBoxData box = GetGachaBoxData();
            if (box != null)
            {
                for (int i = 0; i < box.bulkBonuses.Count; i++)
                {
                    if (box.bulkBonuses[i].bulkAmount > 1 && !amounts.Contains(box.bulkBonuses[i].bulkAmount))
                        amounts.Add(box.bulkBonuses[i].bulkAmount);
                }
            }
            amounts.Sort();
            return amounts;
        }

        public void IncrementIndex()
        {
            mAmountIndex = Math.Min(mAmountIndex + 1, BuyAmounts().Count - 1);
            Refresh();
        }

        public void DecrementIndex()
        {
            mAmountIndex = Math.Max(mAmountIndex - 1, 0);
            Refresh();
        }

        /// <summary>Shows this box in the summon screen's info panel.</summary>
        public void OpenInfo()
        {
            TabSummon tab = manager as TabSummon;
            if (tab != null)
            {
                tab.SelectBox(this, GetGachaBoxData());
            }
            InfoState(true);
        }

        public void InfoState(bool selected)
        {
            if (selectedRoot != null)
            {
                selectedRoot.SetActive(selected);
            }
        }

        public void AbleToPurchase(bool able)
        {
            if (purchaseButton != null)
            {
                purchaseButton.interactable = able;
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            if (data == null)
                return;

            int free = FreeCount;
            if (buyAmountLabel != null)
            {
                buyAmountLabel.LocalizationID = "ui_buy_amount";
                buyAmountLabel.Refresh(new Dictionary<string, string> { { "amount", GetAmountToSummon().ToString() } });
            }

            if (claimAllButton != null)
            {
                claimAllButton.SetActive(free > 1);
            }

            if (purchaseContainer != null)
            {
                purchaseContainer.SetActive(GetGachaBoxData() != null);
            }
        }

        /// <summary>Opens a free box at once; otherwise buys the chosen amount.</summary>
        public override void OnClickPurchase()
        {
            if (data != null && FreeCount > 0)
            {
                KoEvents.DispatchEvent(CLOSE_INFO);
                PlayerInfo.Get.gachaboxes.Remove(data.id);
                OpenBoxes(1);
                Refresh();
            }
            else
            {
                base.OnClickPurchase();
            }
        }

        protected override void OnPurchaseFinished(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scaler)
        {
            int amount = GetAmountToSummon();
            base.OnPurchaseFinished(item, purchaseLocation, result, scaler);
            if (result.IsSuccessful)
            {
                OpenBoxes(amount);
            }
        }

        /// <summary>Rolls the cats of the boxes and reveals them in the summon tab, or else in the summon page.</summary>
        protected void OpenBoxes(int amount)
        {
            GachaBoxData box = GetGachaBoxData();
            if (box == null || !MainGameBehaviour.Exists)
                return;

            MainGame game = MainGameBehaviour.Get.mMainGame;
            TabSummon tab = manager as TabSummon;
            if (tab != null)
            {
                tab.SummonCat(game.GachaRoll(box, amount), box);
                return;
            }

            SummonPagePopup page = GetComponentInParent<SummonPagePopup>();
            if (page == null)
            {
                UIHandle handle = game.StartGacha(box);
                page = handle != null ? handle.entity as SummonPagePopup : null;
                if (page != null)
                {
                    page.SetupShopManager(manager);
                }
            }

            List<CatInstance> cats = game.GachaRoll(box, amount);
            if (page != null)
            {
                page.SetSummonedCats(cats);
            }
        }
    }
}
