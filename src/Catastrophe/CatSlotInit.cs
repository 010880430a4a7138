/*
 * Holds the setup of one cat slot: its ID, display name, purchase currency, damage modifier, cost
 * scaler, damage curve names and three prices. It is filled from a SlotData record, from explicit
 * arguments or from a sheet row. Each price getter returns 0 while PlayerInfo exists and lists
 * this slot in freeSlots, but the setters keep the stored figure, so a free slot reads as costless
 * without losing its price. Only the SlotData constructor keeps the record, which Bonuses reads
 * and Dispose releases.
 */
using Quavarel;
using Quavarel.Managers;
using QuavarelEditor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
    [System.Serializable]
    public class CatSlotInit : IInitializeFromSheetData, IDisposable
    {
        public string name;
        public CatSlotID thisCatSlotID;

        public CurrencyType purchaseCurrency;
        public double damage;

        public double upgradeCostScaler;

        public string primaryDamageCurve = null;
        public string secondaryDamageCurve = null;

        public float critDPSScale = 1;

        /// <summary>
        /// Set only by the SlotData constructor. It stays null for the other constructors and after
        /// Dispose, and then Bonuses throws NullReferenceException.
        /// </summary>
        SlotData slotData;

        double purchaseCost;
        /// <summary>
        /// Current price, which CatSlotUpdate overwrites with its modifier-adjusted cost. The
        /// getter shows 0 for a free slot, so code that reads it and writes it back stores 0.
        /// </summary>
        public double PurchaseCost
        {
            get
            {
                if (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(thisCatSlotID) == true)
                {
                    return 0; //Is a free slot
                }

                return purchaseCost;
            }

            set
            {
                purchaseCost = value;
            }
        }

        double normalPurchaseCost;
        /// <summary>
        /// Full price used before the discount location; it follows the same free-slot rule as
        /// PurchaseCost.
        /// </summary>
        public double NoralPurchaseCost
        {
            get
            {
                if (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(thisCatSlotID) == true)
                {
                    return 0; //Is a free slot
                }

                return normalPurchaseCost;
            }

            set
            {
                normalPurchaseCost = value;
            }
        }

		double cheapPurchaseCost;
        /// <summary>
        /// Early-unlock price used from the discount location onward. It reads 0 for a free slot,
        /// which CatSlotUpdate.Update treats as a reason to grant the slot.
        /// </summary>
        public double CheapPurchaseCost
        {
            get
            {
                if (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(thisCatSlotID) == true)
                {
                    return 0; //Is a free slot
                }

                return cheapPurchaseCost;
            }

            set
            {
                cheapPurchaseCost = value;
            }
        }

        int discountLocation;
        public int DiscountLocation
        {
            get { return discountLocation; }
            set { discountLocation = value; }
        }

        public List<SlotBonus> Bonuses
        {
            get { return slotData.bonuses; }
        }

        public CatSlotInit()
        {
        }

        public CatSlotInit(SlotData slotData, int index)
        {
            name = slotData.id;
            thisCatSlotID = slotData.catSlotID;
            purchaseCurrency = slotData.purchaseResourceID;
            damage = slotData.damageModifier;
            purchaseCurrency = CurrencyType.Soft;
            // The starting price depends on progress: with discountLocation 5, location 7 gives
            // earlyUnlockCost and location 3 gives purchaseCost. LocationManager is read here
            // without the Exists check that the price getters use.
            PurchaseCost = KoSingletonManager<LocationManager>.Get.LocationNumber >= slotData.discountLocation ? slotData.earlyUnlockCost : slotData.purchaseCost;
            NoralPurchaseCost = slotData.purchaseCost;
            CheapPurchaseCost = slotData.earlyUnlockCost;
            upgradeCostScaler = slotData.upgradeCostModifier;
            DiscountLocation = slotData.discountLocation;
            primaryDamageCurve = slotData.primaryDamageCurve;
            secondaryDamageCurve = slotData.secondaryDamageCurve;
            critDPSScale = (float) slotData.critDPSScale;

            this.slotData = slotData;
        }

        /// <summary>
        /// Leaves slotData null, so Bonuses, and CatSlotUpdate.RefreshReplacementTable which reads
        /// it, cannot be used on a slot built this way.
        /// </summary>
        public CatSlotInit(string name, CatSlotID thisCatSlotID, double purchaseCost, CurrencyType purchaseCurrency, double damageScaler, int discountLocation) : base()
        {
            this.name = name;
            this.thisCatSlotID = thisCatSlotID;
            this.PurchaseCost = purchaseCost;
            this.purchaseCurrency = purchaseCurrency;
            damage = damageScaler;
            DiscountLocation = discountLocation;
        }

        #region SHEET INITIALIZATION
        /// <summary>
        /// Reads the slotname, slotresourceid, purchasecost, purchasecurrency and damagescaler
        /// columns. The dictionary indexer throws on an absent column, and double.Parse throws on
        /// text that is not a number. Discount location, the normal and cheap prices and slotData
        /// are left unset.
        /// </summary>
        void IInitializeFromSheetData.InitFromSheet(Dictionary<string, string> sheetData)
        {
            name = sheetData["slotname"];
            thisCatSlotID = StringTools.ParseEnum<CatSlotID>(sheetData, "slotresourceid");
            PurchaseCost = double.Parse(sheetData["purchasecost"]);
            purchaseCurrency = StringTools.ParseEnum<CurrencyType>(sheetData, "purchasecurrency");
            damage = double.Parse(sheetData["damagescaler"]);
        }

        public void Dispose()
        {
            slotData = null;
        }
        #endregion
    }
}
