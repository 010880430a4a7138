/*
 * Stands in for a cat's UI while no visual widget exists. It takes every ICatUI call and keeps the
 * plain values in auto-properties and per-purchase-mode dictionaries, so they can be read back
 * later. Visual and animation calls do nothing. AddUI and RemoveUI only log an error, because a
 * proxy represents a single UI. RemoveFromContainer works only after SetWidgetContainer has
 * supplied the container that should drop it.
 */
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>* Proxy that stores function calls offline to be played back when the UI actually exists * </summary>
    public class CatUIProxy : ICatUI, IWidgetUI, IListIndex
    {
        /// <summary>
        /// Maps a bonus index to its active flag. A repeat call for the same index overwrites the
        /// old value.
        /// </summary>
        private Dictionary<int, bool> mBonusActive;
        private ActorID mActorID;
        private IWidgetContainerUI mWidgetContainer;
        /// <summary>
        /// These three maps hold one value per PurchaseScaleMode. Their getters use the indexer, so
        /// reading a mode that was never set throws KeyNotFoundException.
        /// </summary>
        private Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
        private Dictionary<PurchaseScaleMode, double> mDPSDiffs = new Dictionary<PurchaseScaleMode, double>();
        private Dictionary<PurchaseScaleMode, bool> mUpgradeButtonEnabled = new Dictionary<PurchaseScaleMode, bool>();

        public CatUIProxy()
        {
            mBonusActive = new Dictionary<int, bool>();
        }

        public bool IsUpgrade { get; set; }

        /// <summary>
        /// Logs an error and does not keep the UI. Per the message, grouping several UIs is done
        /// with CatList.
        /// </summary>
        public void AddUI(ICatUI ui)
        {
            Logger.Error("CatUIProxy is not a compound ICatUI, use CatList");
        }

        public void RemoveUI(ICatUI ui)
        {
            Logger.Error("CatUIProxy is not a compound ICatUI, use CatList");
        }

        public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim) { }

        /// <summary>
        /// The setter throws the value away, so the slot ID is not kept.
        /// </summary>
        public CatSlotID SlotID { set { } }

        public Vector2 FlatPosition { get; set; }

        public ActorPosition ActorPos { get; set; }

        /// <summary>
        /// A proxy never reports a visible ticker.
        /// </summary>
        public bool IsTickerVisible { get { return false; } }

        public bool HasSlotBonuses { get; set; }

        public double DeadTime { get; set; }

        public double ReviveCost { get; set; }

        public double FirstPurchaseCost { get; set; }

        public double NextPurchaseCost { get; set; }

        /// <summary>
        /// Only the cost is stored. numLevels and scaletabEnabled are dropped.
        /// </summary>
        public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaletabEnabled)
        {
            mUpgradeCosts[scaleMode] = cost;
        }

        public double GetUpgradeCost(PurchaseScaleMode scaleMode)
        {
            return mUpgradeCosts[scaleMode];
        }

        public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff)
        {
            mDPSDiffs[scaleMode] = diff;
        }

        public double GetDPSDiff(PurchaseScaleMode scaleMode)
        {
            return mDPSDiffs[scaleMode];
        }

        public void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active)
        {
            mUpgradeButtonEnabled[scaleMode] = active;
        }

        public bool GetUpgradeButtonEnabled(PurchaseScaleMode scaleMode)
        {
            return mUpgradeButtonEnabled[scaleMode];
        }

        public double OutputAmount { get; set; }

        public double TimeRemaining { get; set; }

        public double NormalDamage { get; set; }

        public double CritDamage { get; set; }

        public double NormalDPS { get; set; }

        /// <summary>
        /// The assigned cat is thrown away; only the separate stat properties keep values.
        /// </summary>
        public CatData CurCat { set { } }

        public int Level { get; set; }

        public CatRarity Rarity { get; set; }

        public CatType CatType { get; set; }

        public int MaxLevel { get; set; }

        public int Stars { get; set; }

        public double Timer { get; set; }

        public float AbilityTimePercent { get; set; }

        public bool NextPurchaseButtonEnabled { get; set; }

        public bool FirstPurchaseButtonEnabled { get; set; }

        public bool IsDead { get; set; }

        public bool IsInDuel { get; set; }

        public string Name { get; set; }

        public ITickerButtonHandler ButtonHandler { get; set; }

        public float OutputProgress { get; set; }

        public bool CanPerformTutorials { get; set; }

        public bool IsAllowedToPerformTapAction { get; set; }

        /// <summary>
        /// Stays null until a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, string> ModifierSourceTooltipReplacements { get; set; }

        public ActorID GetActorID()
        {
            return mActorID;
        }

        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
        {
            mWidgetContainer = widgetContainer;
        }

        public void SetUniqueArt(string icon, bool isAbility) { }

        public void SetNextBonus(string icon, bool isLast, int nextLevel, int mod) { }

        public void AbilityNotchCount(List<int> notchList, int max, bool affordable) { }

        public void AbilityAffordable(bool affordable) { }

        /// <summary>
        /// Needs SetWidgetContainer to have run first, because mWidgetContainer starts as null.
        /// </summary>
        public void RemoveFromContainer()
        {
            mWidgetContainer.Remove(this);
        }

        public bool ReadyForTapAction { get; set; }

        public void PerformZeroAttacks() { }

        public void SetupAbilites(List<CatBonus> bonuses, TickerSave save) { }

        public void PerformAction(ActionID action, ITriggerDamage trigger, IActionComplete actionEnder) { }

        public void SetUpDamageTrigger(ITriggerDamage damageTrigger) { }

        public void ForgetAbout(ITriggerDamage damageTrigger) { }

        public string UnlockedLabelText { get; set; }

        public void SetupForSkillTutorial() { }

        public void SetTickerInit(TickerInit init) { }

        /// <summary>
        /// Same index replaces the earlier flag; indices need not be contiguous.
        /// </summary>
        public void SetBonusActive(int bonusIndex, bool active)
        {
            mBonusActive[bonusIndex] = active;
        }

        public void SetActorID(ActorID actorID)
        {
            mActorID = actorID;
        }

        public float GetCritAnimDuration()
        {
            return (float)-1;
        }

        public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex) { }

        public void ShutDown() { }

        public void MoveToUserPosition(float x, float y) { }

        public int SlotIndex1 { get; set; }

        public int ListIndex { get; set; }

        public void SetDamagedEnemies(List<IDogUI> damagedEnemies) { }

        public bool CatSelected { get; set; }

        public double MaxHealth { get; set; }

        public double CurrHealth { get; set; }

        public void Kill() { }

        /// <summary>
        /// A proxy contains no other UIs, so it matches only itself by reference.
        /// </summary>
        public bool HasUI(ICatUI catUI)
        {
            return object.ReferenceEquals(this, catUI);
        }

        public void UpdatePowerTimer(double secondsRemaining) { }

        public void UpgradePurchased() { }

        public void StartDead(bool isDead) { }

        /// <summary>
        /// Always reports ready, so callers waiting on readiness are not held up by a proxy.
        /// </summary>
        public bool IsReady { get { return true; } }
    }
}
