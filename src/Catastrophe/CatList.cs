/*
 * Turns one set of calls into many: each setter and void method is forwarded to every registered
 * view in the order they were added, while reads are answered by the views themselves. Most
 * getters ask only the view added first and return the type's default when there is none. IsReady
 * needs every view and IsTickerVisible any view. FlatPosition takes the first non-zero answer, and
 * GetCritAnimDuration takes the largest. The order in which views are added therefore decides
 * which view answers most reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>
	/// A compound ICatUI: every call goes to all the views of one cat (its card in the list, its actor in the arena, its
	/// platform, its proxy). A value read back comes from the first view; the position from the view that has one.
	/// </summary>
	public class CatList : ICatUI
	{
		/// <summary>
		/// The views in the order they were added. AddUI keeps out null and duplicates, so no
		/// forwarded call reaches a view twice or a null reference.
		/// </summary>
		private List<ICatUI> mUIs = new List<ICatUI>();

		/// <summary>
		/// Adding the same view again does nothing, so it keeps its first position. The first view
		/// added answers every single-view getter.
		/// </summary>
		public void AddUI(ICatUI ui)
		{
			if (ui != null && !mUIs.Contains(ui))
			{
				mUIs.Add(ui);
			}
		}

		/// <summary>
		/// Removing a view that is not in the list does nothing.
		/// </summary>
		public void RemoveUI(ICatUI ui)
		{
			mUIs.Remove(ui);
		}

		/// <summary>
		/// Loops over a copy, so a view may add or remove views while it handles the call without
		/// breaking the loop. A view removed during the loop still gets this call, and a view added
		/// during it does not.
		/// </summary>
		void ForAll(Action<ICatUI> action)
		{
			foreach (ICatUI ui in new List<ICatUI>(mUIs))
			{
				action(ui);
			}
		}

		/// <summary>
		/// With no views this returns default(T): 0 for numbers, false for bools and null for
		/// references. With views it asks only mUIs[0].
		/// </summary>
		T First<T>(Func<ICatUI, T> getter)
		{
			return mUIs.Count > 0 ? getter(mUIs[0]) : default(T);
		}

		/// <summary>
		/// A property with only a setter cannot be read back through the list. A property with both
		/// reads the first view, even if the views have drifted apart.
		/// </summary>
		public ITickerButtonHandler ButtonHandler { get { return First(ui => ui.ButtonHandler); } set { ForAll(ui => ui.ButtonHandler = value); } }
		public CatData CurCat { set { ForAll(ui => ui.CurCat = value); } }
		public CatType CatType { set { ForAll(ui => ui.CatType = value); } }
		public CatRarity Rarity { set { ForAll(ui => ui.Rarity = value); } }
		public CatSlotID SlotID { set { ForAll(ui => ui.SlotID = value); } }
		public string Name { set { ForAll(ui => ui.Name = value); } }
		public int Level { get { return First(ui => ui.Level); } set { ForAll(ui => ui.Level = value); } }
		public int MaxLevel { set { ForAll(ui => ui.MaxLevel = value); } }
		public int Stars { get { return First(ui => ui.Stars); } set { ForAll(ui => ui.Stars = value); } }
		public int SlotIndex1 { get { return First(ui => ui.SlotIndex1); } set { ForAll(ui => ui.SlotIndex1 = value); } }
		public int ListIndex { set { ForAll(ui => ui.ListIndex = value); } }

		public double NormalDamage { get { return First(ui => ui.NormalDamage); } set { ForAll(ui => ui.NormalDamage = value); } }
		public double CritDamage { get { return First(ui => ui.CritDamage); } set { ForAll(ui => ui.CritDamage = value); } }
		public double NormalDPS { get { return First(ui => ui.NormalDPS); } set { ForAll(ui => ui.NormalDPS = value); } }
		public double MaxHealth { get { return First(ui => ui.MaxHealth); } set { ForAll(ui => ui.MaxHealth = value); } }
		public double CurrHealth { get { return First(ui => ui.CurrHealth); } set { ForAll(ui => ui.CurrHealth = value); } }
		public double DeadTime { get { return First(ui => ui.DeadTime); } set { ForAll(ui => ui.DeadTime = value); } }
		public double ReviveCost { get { return First(ui => ui.ReviveCost); } set { ForAll(ui => ui.ReviveCost = value); } }
		public double OutputAmount { set { ForAll(ui => ui.OutputAmount = value); } }
		public float OutputProgress { get { return First(ui => ui.OutputProgress); } set { ForAll(ui => ui.OutputProgress = value); } }
		public double TimeRemaining { set { ForAll(ui => ui.TimeRemaining = value); } }
		public double Timer { set { ForAll(ui => ui.Timer = value); } }
		public string UnlockedLabelText { set { ForAll(ui => ui.UnlockedLabelText = value); } }

		public bool IsDead { set { ForAll(ui => ui.IsDead = value); } }
		public bool IsInDuel { set { ForAll(ui => ui.IsInDuel = value); } }
		public bool IsUpgrade { set { ForAll(ui => ui.IsUpgrade = value); } }
		public bool HasSlotBonuses { set { ForAll(ui => ui.HasSlotBonuses = value); } }
		public bool CanPerformTutorials { set { ForAll(ui => ui.CanPerformTutorials = value); } }
		public bool IsAllowedToPerformTapAction { set { ForAll(ui => ui.IsAllowedToPerformTapAction = value); } }
		public bool ReadyForTapAction { get { return First(ui => ui.ReadyForTapAction); } set { ForAll(ui => ui.ReadyForTapAction = value); } }

		/// <summary>Ready when every view is.</summary>
		public bool IsReady { get { return mUIs.TrueForAll(ui => ui.IsReady); } }

		/// <summary>Visible when any view is.</summary>
		public bool IsTickerVisible { get { return mUIs.Exists(ui => ui.IsTickerVisible); } }

		/// <summary>
		/// Vector2.zero counts as "no position". A view that sits exactly at the origin is skipped,
		/// and zero is returned when no view has a position.
		/// </summary>
		public Vector2 FlatPosition
		{
			get
			{
				for (int i = 0; i < mUIs.Count; i++)
				{
					// Reads the view's FlatPosition once for the test and again for the result. A
					// view that computes it on each read is asked twice.
					if (mUIs[i].FlatPosition != Vector2.zero)
					{
						return mUIs[i].FlatPosition;
					}
				}
				return Vector2.zero;
			}
		}

		/// <summary>
		/// The id comes from the first view. The setter below writes it to every view, so they
		/// agree unless a view was added later.
		/// </summary>
		public ActorID GetActorID() { return First(ui => ui.GetActorID()); }
		public void SetActorID(ActorID actorID) { ForAll(ui => ui.SetActorID(actorID)); }
		public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim = false) { ForAll(ui => ui.SetActorPos(actorPos, x, y, performPortAnim)); }
		public void SetTickerInit(TickerInit init) { ForAll(ui => ui.SetTickerInit(init)); }
		public void StartDead(bool isDead) { ForAll(ui => ui.StartDead(isDead)); }
		public void Kill() { ForAll(ui => ui.Kill()); }
		public void ShutDown() { ForAll(ui => ui.ShutDown()); }
		/// <summary>
		/// Checks nested lists too: true if the argument is this list itself, or if any view's own
		/// HasUI finds it. A CatList held inside another is searched recursively.
		/// </summary>
		public bool HasUI(ICatUI catUI) { return ReferenceEquals(this, catUI) || mUIs.Exists(ui => ui.HasUI(catUI)); }
		public void SetWidgetContainer(IWidgetContainerUI widgetContainer) { ForAll(ui => ui.SetWidgetContainer(widgetContainer)); }
		public void RemoveFromContainer() { ForAll(ui => ui.RemoveFromContainer()); }

		public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled) { ForAll(ui => ui.SetUpgradeCost(scaleMode, cost, numLevels, scaleTabEnabled)); }
		public void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active) { ForAll(ui => ui.SetUpgradeButtonEnabled(scaleMode, active)); }
		public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff) { ForAll(ui => ui.SetDPSDiff(scaleMode, diff)); }
		public void SetupAbilites(List<CatBonus> bonuses, TickerSave save) { ForAll(ui => ui.SetupAbilites(bonuses, save)); }
		public void SetBonusActive(int bonusIndex, bool active) { ForAll(ui => ui.SetBonusActive(bonusIndex, active)); }
		public void AbilityAffordable(bool affordable) { ForAll(ui => ui.AbilityAffordable(affordable)); }
		public void UpgradePurchased() { ForAll(ui => ui.UpgradePurchased()); }
		public void UpdatePowerTimer(double secondsRemaining) { ForAll(ui => ui.UpdatePowerTimer(secondsRemaining)); }
		public void SetupForSkillTutorial() { ForAll(ui => ui.SetupForSkillTutorial()); }

		public void PerformAction(ActionID action, ITriggerDamage damageTrigger, IActionComplete actionEnder) { ForAll(ui => ui.PerformAction(action, damageTrigger, actionEnder)); }
		public void PerformZeroAttacks() { ForAll(ui => ui.PerformZeroAttacks()); }
		public void SetUpDamageTrigger(ITriggerDamage damageTrigger) { ForAll(ui => ui.SetUpDamageTrigger(damageTrigger)); }
		public void ForgetAbout(ITriggerDamage damageTrigger) { ForAll(ui => ui.ForgetAbout(damageTrigger)); }
		public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex) { ForAll(ui => ui.ShowDamageAmount(actionID, damage, triggerIndex)); }
		public void SetDamagedEnemies(List<IDogUI> damagedEnemies) { ForAll(ui => ui.SetDamagedEnemies(damagedEnemies)); }

		/// <summary>The longest crit animation among the views (the actor's; the others have none).</summary>
		public float GetCritAnimDuration()
		{
			// Starting at -1 makes an empty list return -1. For example, views answering 0, -1 and
			// 1.2 give 1.2, and a single view answering -1 gives -1.
			float result = -1f;
			for (int i = 0; i < mUIs.Count; i++)
			{
				result = Mathf.Max(result, mUIs[i].GetCritAnimDuration());
			}
			return result;
		}
	}
}
