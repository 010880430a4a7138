/*
 * A non-visual ICatUI that stores whatever values are assigned to it and does nothing for most
 * actions. Auto-properties return their defaults (0, false or null) until set. CurCat, IsUpgrade
 * and SlotID discard their values, FlatPosition is always the zero vector, and IsReady is always
 * false. The only recorded state is the actor position, the damage trigger, the ticker init and
 * the actor ID, each kept by its own setter method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Catastrophe;

public class PlaceholdCatUI : IWidgetUI, ICatUI, IListIndex
{

	/// <summary>
	/// These hold the coordinates from SetActorPos; that method's performPortAnim argument is
	/// ignored.
	/// </summary>
	public float _actorPosX;
	public float _actorPosY;

	/// <summary>
	/// This is written only by SetTickerInit.
	/// </summary>
	public TickerInit _tickerInit;

	/// <summary>
	/// SetUpDamageTrigger stores the trigger here, while ForgetAbout leaves it in place.
	/// </summary>
	public ITriggerDamage _damageTrigger;

	/// <summary>
	/// Composite operations are not supported here: the call only logs an error and adds nothing.
	/// </summary>
	public void AddUI (ICatUI ui) {
		Debug.LogError ("PlaceholdCatUI is not a compound ICatUI, use CatList");
	}

	/// <summary>
	/// Removal likewise only logs an error.
	/// </summary>
	public void RemoveUI (ICatUI ui) {
		Debug.LogError ("PlaceholdCatUI is not a compound ICatUI, use CatList");
	}

	public ActorPosition ActorPos {
		get;
		set;
	}

	public double FirstPurchaseCost {
		get;
		set;
	}

	public double NextPurchaseCost {
		get;
		set;
	}

	public double OutputAmount {
		get;
		set;
	}

	public double TimeRemaining {
		get;
		set;
	}

	public double NextDPSDifference {
		get;
		set;
	}

	public double NormalDamage {
		get;
		set;
	}

	public double NormalDPS {
		get;
		set;
	}

	public double NextNormalDamageDiff {
		get;
		set;
	}

	public double DeadTime {
		get;
		set;
	}

	public double ReviveCost {
		get;
		set;
	}

	public int Level {
		get;
		set;
	}

	public int Stars {
		get;
		set;
	}

	public CatRarity Rarity {
		get;
		set;
	}

	public CatType CatType {
		get;
		set;
	}

	public int MaxLevel {
		get;
		set;
	}

	/// <summary>
	/// The setter is write-only, and any assigned cat is dropped.
	/// </summary>
	public CatData CurCat {
		set {}
	}

	public double Timer {
		get;
		set;
	}

	public float AbilityTimePercent {
		get;
		set;
	}

	public int BuyMultiplier {
		get;
		set;
	}

	public bool NextPurchaseButtonEnabled {
		get;
		set;
	}

	public bool FirstPurchaseButtonEnabled {
		get;
		set;
	}

	public bool IsDead {
		get;
		set;
	}

	public bool HasSlotBonuses {
		get;
		set;
	}

	public string Name {
		get;
		set;
	}

	public bool IsTickerVisible {
		get;
		set;
	}

	public bool IsAllowedToPerformTapAction {
		get;
		set;
	}

	public ITickerButtonHandler ButtonHandler {
		get;
		set;
	}

	public float OutputProgress {
		get;
		set;
	}

	public bool ReadyForTapAction {
		get;
		set;
	}

	public string UnlockedLabelText {
		get;
		set;
	}

	public bool IsInDuel {
		get;
		set;
	}

	public UnityEngine.Vector2 FlatPosition {
		get {
			// A default-constructed Vector2 is (0, 0).
			return new UnityEngine.Vector2 ();
		}
	}

	public bool IsUpgrade {
		// The assigned value is dropped.
		set {}
	}

	public Dictionary<string, string> ModifierSourceTooltipReplacements {
		get;
		set;
	}

	public void  SetActorPos ( ActorPosition actorPos, float x, float y, bool performPortAnim ) {
		this.ActorPos = actorPos;
		_actorPosX = x;
		_actorPosY = y;
	}

	/// <summary>
	/// Nothing runs here, so the damage trigger and actionEnder passed in are never called.
	/// </summary>
	public void  PerformAction ( ActionID action, ITriggerDamage damageTrigger, IActionComplete actionEnder ) {
	}

	public void  SetUpDamageTrigger ( ITriggerDamage damageTrigger ) {
		_damageTrigger = damageTrigger;
	}

	public void  ForgetAbout ( ITriggerDamage damageTrigger ) {
	}

	/// <summary>
	/// The bonuses and save are ignored, so no abilities are set up.
	/// </summary>
	public void  SetupAbilites ( List<CatBonus> bonuses, TickerSave save ) {
	}

	public void  PerformZeroAttacks () {
	}

	public void  SetTickerInit ( TickerInit init ) {
		_tickerInit = init;
	}

	public void SetBonusActive (int bonusIndex, bool active) {

	}

	public void SetUniqueArt (String iconPath, bool isAbility){

	}


	public void SetNextBonus (String icon, bool isLast, int nextLevel, int mod) {

	}

	/// <summary>
	/// This is kept only for the SetActorID/GetActorID pair.
	/// </summary>
	ActorID mActorID;

	public void SetActorID (ActorID actorID) {
		this.mActorID = actorID;
	}

	public ActorID GetActorID () {
		return mActorID;
	}

	public void AbilityNotchCount (List<int> notchList, int max, bool affordable) {

	}

	public void AbilityAffordable (bool affordable) {

	}

	public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex)
	{
		
	}

	public float GetCritAnimDuration()
	{
		// A crit animation here takes no time.
		return 0.0f;
	}

	public void ShutDown () {

	}

	public void SetupForSkillTutorial() {
		
	}

	public void MoveToUserPosition(float x, float y) {
		
	}

	public void SetWidgetContainer(IWidgetContainerUI container) {
		
	}

	public void RemoveFromContainer() {
		
	}

	public void SetDamagedEnemies(List<IDogUI> damagedEnemies)
	{
		
	}


	public bool CatSelected { get; set;}
	public int SlotIndex1 { get; set; }
	public int ListIndex {  get; set;}

	public double MaxHealth {get; set;}
	public double CurrHealth {get; set;}

	public void Kill() {}

	public bool HasUI (ICatUI catUI) {
		// True only when catUI is this same object, by reference.
		return this == catUI;
	}

	public bool CanPerformTutorials { get; set; }
	public double CritDamage { get; set; }
	/// <summary>
	/// The slot setter discards its value, and IsReady always reports false.
	/// </summary>
	public CatSlotID SlotID { set {} }
	public bool IsReady { get { return false; } }
	public void StartDead(bool isDead) {}
	public void UpgradePurchased() {}
	public void UpdatePowerTimer(double secondsRemaining) {}
	/// <summary>
	/// The upgrade and DPS calls for each scale mode do nothing.
	/// </summary>
	public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled) {}
	public void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active) {}
	public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff) {}
}
