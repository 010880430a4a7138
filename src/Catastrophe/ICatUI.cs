/*
 * Declares the contract between a ticker and the views of its cat: most values are pushed in
 * through setters, and the views report clicks, taps and drags back through ButtonHandler (an
 * ITickerButtonHandler). Attacks run through PerformAction, which hands over the ITriggerDamage
 * that fires each strike and the IActionComplete told when the action ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>
	/// What a ticker (a cat in a slot) shows and drives: the cat's actor in the arena, its card in the list, its platform,
	/// the proxies that keep the values while the real view loads, and the list that forwards to all of them.
	/// </summary>
	public interface ICatUI : IWidgetUI
	{
		ITickerButtonHandler ButtonHandler { get; set; }
		CatData CurCat { set; }
		CatType CatType { set; }
		CatRarity Rarity { set; }
		CatSlotID SlotID { set; }
		string Name { set; }
		int Level { get; set; }
		int MaxLevel { set; }
		int Stars { get; set; }
		int SlotIndex1 { get; set; }
		int ListIndex { set; }

		/// <summary>
		/// Combat values; those with only a setter are pushed in for display and cannot be read
		/// back from the view.
		/// </summary>
		double NormalDamage { get; set; }
		double CritDamage { get; set; }
		double NormalDPS { get; set; }
		double MaxHealth { get; set; }
		double CurrHealth { get; set; }
		double DeadTime { get; set; }
		double ReviveCost { get; set; }
		double OutputAmount { set; }
		float OutputProgress { get; set; }
		double TimeRemaining { set; }
		double Timer { set; }
		string UnlockedLabelText { set; }

		bool IsDead { set; }
		bool IsInDuel { set; }
		bool IsUpgrade { set; }
		bool HasSlotBonuses { set; }
		bool CanPerformTutorials { set; }
		bool IsAllowedToPerformTapAction { set; }
		bool ReadyForTapAction { get; set; }
		bool IsReady { get; }
		bool IsTickerVisible { get; }
		Vector2 FlatPosition { get; }

		ActorID GetActorID();
		void SetActorID(ActorID actorID);
		void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim = false);
		void SetTickerInit(TickerInit init);
		void StartDead(bool isDead);
		void Kill();
		void ShutDown();
		bool HasUI(ICatUI catUI);

		/// <summary>
		/// These three take a PurchaseScaleMode, so cost, button state and DPS gain are set per
		/// purchase scale rather than as one value.
		/// </summary>
		void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled);
		void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active);
		void SetDPSDiff(PurchaseScaleMode scaleMode, double diff);
		void SetupAbilites(List<CatBonus> bonuses, TickerSave save);
		void SetBonusActive(int bonusIndex, bool active);
		void AbilityAffordable(bool affordable);
		void UpgradePurchased();
		void UpdatePowerTimer(double secondsRemaining);
		void SetupForSkillTutorial();

		void PerformAction(ActionID action, ITriggerDamage damageTrigger, IActionComplete actionEnder);
		void PerformZeroAttacks();
		/// <summary>
		/// SetUpDamageTrigger and ForgetAbout pair up around an ITriggerDamage, which receives the
		/// strike timings of each action and fires each strike.
		/// </summary>
		void SetUpDamageTrigger(ITriggerDamage damageTrigger);
		void ForgetAbout(ITriggerDamage damageTrigger);
		void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex);
		void SetDamagedEnemies(List<IDogUI> damagedEnemies);
		float GetCritAnimDuration();
	}
}
