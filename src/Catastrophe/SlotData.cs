/*
 * Plain data for one slot: what buying it costs and in which currency, the early-unlock cost, its
 * damage and upgrade-cost multipliers, damage curve names and bonuses. damageModifier,
 * upgradeCostModifier and critDPSScale start at 1.
 */
using System;
using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>The static definition of a cat slot: one row of StaticData/Slots.</summary>
	[Serializable]
	public class SlotData
	{
		public string id;
		public CatSlotID catSlotID;
		public CurrencyType purchaseResourceID;
		public double purchaseCost;
		public double earlyUnlockCost;
		public int discountLocation;
		public double damageModifier = 1;
		public double upgradeCostModifier = 1;
		public double critDPSScale = 1;
		public string primaryDamageCurve;
		public string secondaryDamageCurve;
		public List<SlotBonus> bonuses = new List<SlotBonus>();
	}
}
