using System;
using System.Collections.Generic;
using System.Text;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using UnityEngine;
#pragma warning disable 0618
namespace Catastrophe
{	/// <summary>
	/// Handles everything that has to do with a cat's commit to battle.
	/// </summary>
	public class Ticker : ITickerButtonHandler, Quavarel.IEventListener, IActionComplete, IDisposable, IDamager
	{
		/// <summary>
		/// Localization key for the "bonus unlocked" label; OnCatBonusEarned fills its
		/// REPLACEMENT_BONUS token with the translated bonus title.
		/// </summary>
		private const string			BONUS_UNLOCKED_LOC				= "slot_bonus_unlocked";
		private const string			REPLACEMENT_BONUS               = "bonus";
		
		/// <summary>
		/// Event names. UPDATE_DEATH_STATE is the only one this class listens on through the
		/// constant, and its handler expects a TickerSave followed by a bool.
		/// </summary>
		public const string				CAT_BOUGHT						= "catBought";
		public const string				CHECK_CAT_COSTS					= "checkCatCosts";
		public const string				DIALOGUE_SHOW_CRIT_ICON			= "dialogueShowCritIcon";
		public const string				UPDATE_DEATH_STATE				= "UPDATE_DEATH_STATE";
		
		/// <summary>
		/// Base crit charge time and normal attack delay, both in seconds, copied from TickerInit
		/// by ResetAttackDurations. The duration caches use them as the Flat term of their
		/// modifiers.
		/// </summary>
		float							mCritDuration;
		float							mNormalAttackDuration;
		
		/// <summary>
		/// Soft-currency balance seen by the last full UpdateAllScaleCosts pass. It starts at
		/// float.MaxValue so that the first pass with an ordinary balance recomputes everything.
		/// </summary>
		double							mLastFundsUsedForMaxCalc;
		TickerInit						mTickerInit;
		ICatUI							mTickerUI;
		IGame							mGame;
		IGlobalUI						mGlobalUI;
		IStaticVariables				mStaticVars;
		TickerSave						mTickerSave;
		/// <summary>
		/// Last IsManaged result for this slot, refreshed in Update and cleared by Reset.
		/// </summary>
		bool							mPreviouslyManaged;
		//This is used when we're returning the player and their accomplishments
		List<string>					mAccomplishments;
		/// <summary>
		/// Slot this cat occupies. It supplies the damage, crit and cost scalers, and ConnectToSlot
		/// can refill it from the save's slot id when it is null.
		/// </summary>
		CatSlotInit						mCurrSlot;
		/// <summary>
		/// Cat-booster state used the last time UpdateTickerOutput refreshed the outputs; a change
		/// forces a refresh.
		/// </summary>
		bool							mLastCatBoostUsedForOutput;
		
		/// <summary>
		/// Set by ClickForTapAction and consumed by Update. The crit flag releases a crit held at
		/// the ready; the heal flag requests one heal once the timer allows it.
		/// </summary>
		bool							mPlayerHasClickedCrit;
		bool							mPlayerHasClickedHeal;
		
		/// <summary>
		/// dogSpawned value from the previous Update. A false-to-true change is what triggers the
		/// first-strike roll, and HasAutoCritClicker is only true while it is set.
		/// </summary>
		bool							mDogSpawned;
		bool							mReadyForTapAction;
		
		/// <summary>
		/// Reused list of enemy UIs hit by the last ProduceDamage, handed to the cat UI so it can
		/// show who is being hit.
		/// </summary>
		List<IDogUI>					mEnemiesTakingDamage;
		
		/// <summary>
		/// Crit damage stored as a side effect of the critDamage cache. CriticalMultiplier reads
		/// it, so it only changes when that cache recomputes.
		/// </summary>
		double							mCachedCritDamage;
		double							mCachedCritMod;
	
		/// <summary>
		/// Trample factor passed with every damage profile: 0 for cats without the Trample trait,
		/// otherwise set by RecalcTrampleScaler.
		/// </summary>
		double							mTrampleScaler;
		
		/// <summary>
		/// Death-aware DPS and crit DPS from the last UpdateTickerOutput refresh. They start at -1
		/// so the first comparison differs from any non-negative value and forces a refresh.
		/// </summary>
		double							mNormalDamageLastTick;
		double							mCritDPSLastTick;
		
		/// <summary>
		/// After each fired crit these are set from the CritOverclock modifier and reset to zero
		/// elapsed. PerformConstantDPS then adds a share of crit DPS until the elapsed time reaches
		/// the duration.
		/// </summary>
		double							mCritOverclockDuration;
		double							mCritOverclockElapsed;
		
		// We calculate damage at regular intervals.  This is the time stamp of the last time
		// we dealt damage.  This is the basis of how often we should deal out damage.
		DateTime                        mNormalLastTimeClicked;
		
		/// <summary>
		/// Counts down by elapsed seconds each Update, and may go below zero. While it is above
		/// zero both tap actions and normal attacks are held, so a first strike's crit animation
		/// can finish.
		/// </summary>
		float							mFirstStrikeTimer;
		
		/// <summary>
		/// Counts down in Update. While it is above zero, ReceiveEnemyDamage ignores incoming
		/// damage. Revive sets it from a static variable and Moved clears it.
		/// </summary>
		float							mImmunityTimer;
		
		/// <summary>
		/// Enemies hit by the last ProduceDamage call. When newTargets is false they are passed
		/// back to DealDamage so that a multi-trigger attack keeps hitting the same targets.
		/// </summary>
		List<EnemyInstance>				cachedAttackedEnemies = new List<EnemyInstance>();
		
		/// <summary>
		/// Re-entry guard for UpdateDeathState while it is calling Revive or Kill.
		/// </summary>
		bool							mAvoidRecursiveUpdateDeathState;
		
		/// <summary>
		/// Queues and applies the damage for a profile set by CauseDamage. ShutDown detaches it
		/// from the UI and nulls it.
		/// </summary>
		DamageDealer					mDamageDealer;
		
		/// <summary>
		/// Set when the crit track fires outside away calculations, and consumed later in the same
		/// Update to emit the crit action.
		/// </summary>
		bool							mNextAttackIsCrit;
		
		uint							mFrameCounter; //This is to help with the "first attack" timing
																
		/// <summary>
		/// Reset to None at the start of each Update and overwritten by SetLastActionTriggered.
		/// </summary>
		ActionID						mActionPerformedThisFrame;

		/// <summary>
		/// Written by UpdateDeathState. IsDead maps it to a bool.
		/// </summary>
		public LifeStatus LifeStatus { get; set; }
		
		/// <summary>
		/// One-shot request: Update compares the card's damage with the deployed damage and then
		/// clears this flag.
		/// </summary>
		public bool DebugCheckDamage { get; set; }
	
		//We cache bonuses here because they don't change very often and it allows us to avoid lots of garbage generation
		List<CatBonus>					catBonuses = new List<CatBonus>();
		
		/// <summary>
		/// When false, only the x1 purchase tab is priced, and x10 and xMax are sent to the UI with
		/// zero cost and zero levels. NeedAllPurchaseScale toggles it.
		/// </summary>
		bool							mNeedsAllPurchaseScales = false;
		
		//New damage flow that really relies on the high level objects rather than low levels ones like normalDamage
		
		CachedDouble					normalAttackDuration			= null;
		/// <summary>
		/// Lazily computed values created in InitializeCacheObjects. They are null until then, and
		/// SetDirty makes the next GetValue recompute.
		/// </summary>
		CachedDouble					critAttackDuration				= null;
		CachedDouble					critDamage						= null;
		CachedDouble					superCritDamage					= null;
		CachedDouble					idleDPS							= null;
		CachedDouble					critDPS							= null;
		CachedDouble					baseDamage						= null;
		
		/// <summary>
		/// Chained modifier caches, keyed by boost id, that CheckIfDirty can invalidate from a
		/// ModifierChangedEvent. Several feed each other: BaseDamage multiplies in AllDamage, and
		/// BossDamage multiplies in BaseDamage.
		/// </summary>
		CachedModifier					cachedAllDamageModifier			= null;
		CachedModifier					cachedDamageModifier			= null;
		CachedModifier					cachedBossDamageModifier		= null;
		CachedModifier					cachedCritModifier				= null;
		CachedModifier					cachedCritMuliplierModifer		= null;
		
		/// <summary>
		/// Trait a nearby cat must have to count as close, derived from this cat's active "Close"
		/// buffs in DetermineCloseCatInfo. None disables the close-cat search.
		/// </summary>
		ActorTrait						closeCatTrait					= ActorTrait.None;
	
		/// <summary>
		/// Set by the tutorial handlers. It keeps ReadyForTapAction true until a crit-family action
		/// fires or the cat dies.
		/// </summary>
		bool							mForceFreeCrit					= false;
		
		/// <summary>
		/// How many nearest matching cats SortAndClipCloseCats keeps. DetermineCloseCatInfo
		/// overwrites the initial 3, and 0 means no entries are gathered for this cat.
		/// </summary>
		int								maxCloseCats					= 3;
		
		public int MaxCloseCats { get { return maxCloseCats; } }
		
		public ActorTrait CloseCatTrait { get { return closeCatTrait; } }
	
		public Ticker GetTicker()
		{
			return this;
		} // End GetTicker().
	
		/// <summary>
		/// Slot id stored in the save. This throws once Dispose has nulled the save.
		/// </summary>
		internal CatSlotID SlotID { get { return mTickerSave.catSlot; } }
		
		/// <summary>
		/// Order matters here: dependency structs first, then cost and scalar seeds, save lookup,
		/// death state, leaf values, bonus sync, cost display, caches, listeners and announcements.
		/// </summary>
		public Ticker(ICatUI tickerUI, IGame game, TickerInit tickerInit, CatSlotInit currSlot, IGlobalUI globalUI, IStaticVariables staticVars, bool newCat)
		{
			// Level setters and UpdateLeafDependencyObjects write into the mDep* structs, so those
			// must exist before any level work.
			SetUpDependencyObjects();
			
			// Seed every scale mode so that dictionary lookups elsewhere cannot miss. A scalar of
			// 0 makes the next purchase level equal Level, and a cost of -1 is treated by
			// IsPurchaseButtonEnabled as having no valid cost.
			mCappedUpgradeScalar[PurchaseScaleMode.x1] = 0;
			mCappedUpgradeScalar[PurchaseScaleMode.x10] = 0;
			mCappedUpgradeScalar[PurchaseScaleMode.xMax] = 0;
			
			mUpgradeCosts[PurchaseScaleMode.x1] = -1;
			mUpgradeCosts[PurchaseScaleMode.x10] = -1;
			mUpgradeCosts[PurchaseScaleMode.xMax] = -1;
			
			// Use -1 so the first UpdateTickerOutput comparison detects a change.
			mNormalDamageLastTick = -1;
			mCritDPSLastTick = -1;
			//In order to minimize potential issues from deserialization we default the last damage time to now - we detect invalid time in the serialized file and don't allow it to interfere with behavior.
			mNormalLastTimeClicked = MainGame.GameNow;
			
			mStaticVars = staticVars;
			mCurrSlot = currSlot;
			mTickerInit = tickerInit;
			
			// Forces the first UpdateAllScaleCosts pass to recompute, because the real balance
			// will differ from this value.
			mLastFundsUsedForMaxCalc = float.MaxValue;
			mLastCatBoostUsedForOutput = false;
			// The damage dealer is weighted by the cat's multiWeight and holds a back reference to
			// this ticker as its damager.
			mDamageDealer = new DamageDealer(this, mTickerInit.multiWeight);
		
			mNextAttackIsCrit = false;
			
			mActionPerformedThisFrame = ActionID.None;
			
			mEnemiesTakingDamage = new List<IDogUI>();
			
			//Attack speed is now fixed
			ResetAttackDurations();
			
			mTickerUI = tickerUI;
			mGlobalUI = globalUI;
			mGame = game;
			mTickerUI.ButtonHandler = this;
			
			mTickerUI.Name = mTickerInit.name;
			mTickerUI.CurCat = mTickerInit.catData;
			mTickerUI.SetUpDamageTrigger(mDamageDealer);
			
			if (mCurrSlot == null)
			{
				Logger.Error("CatSlotInit is not set");
			} // End if.
			
			// The save is looked up by slot id in PlayerInfo; later code assumes it is found.
			mTickerSave = PlayerInfo.Get.FindTickerSave(mCurrSlot.thisCatSlotID);
			
			if (mTickerSave == null)
			{
				Logger.Error("Creating a ticker with a null save is no longer supported. Either create the TickerSave first or resurrect the code here.");
			}
			
			// A positive death timer means the save says the cat is dead. Passing !tickerDead as
			// tendTowardsLife makes a disagreement with health resolve toward the timer's verdict:
			// revive when no timer is running, kill when one is.
			bool tickerDead = (DeathTime > 0);
			
			UpdateDeathState(!tickerDead);  // Start by assuming the cat should not be dead.
			
			
			mTickerUI.SetTickerInit(tickerInit);
			mTickerUI.StartDead(tickerDead);
		
			// ExtraLevels can push Level above MaxLevel, so the UI level is clamped to MaxLevel.
			mTickerUI.Level = Level > mTickerSave.catInstance.MaxLevel ? mTickerSave.catInstance.MaxLevel : Level;
			mTickerUI.Stars = Stars;
			
			mTickerUI.MaxLevel = mTickerSave.catInstance.MaxLevel;
			mTickerUI.Rarity = mTickerSave.catInstance.Rarity;
			// Assault is checked before Economy, so a cat with both traits shows as Assault; a cat
			// with neither shows as Support.
			mTickerUI.CatType = mTickerSave.catInstance.GetTraits().Contains(ActorTrait.Type_Assault) ? CatType.Assault : mTickerSave.catInstance.GetTraits().Contains(ActorTrait.Type_Economy) ? CatType.Economic : CatType.Support;
			mTickerUI.ReviveCost = mTickerSave.ReviveCost;
			
			// Push level, next-purchase levels, rarity and stars into the leaf structs before any
			// damage value is read.
			UpdateLeafDependencyObjects();
			
			mTickerUI.SlotID = mTickerSave.catSlot;
			
			if (mCurrSlot != null)
			{
				mTickerUI.SetActorPos(mTickerSave.actorPos, mTickerSave.userOffsetX, mTickerSave.userOffsetY, true);
			}
			
			mTickerUI.IsDead = IsDead;
			
			//Purchase any bonuses that have gone unpurchased
			bool performed_RefreshBonuses = false;
			// Called with false: bonuses below Level are granted for free, owned bonuses above
			// Level are removed, and a bonus exactly at Level stays unowned.
			List<CatBonus> bonuses = PurchaseBuffsForCatLevel(performed_RefreshBonuses);
			
			CatBonus catBonus_AtCurrentLevel = null;
			// Finds the unowned bonus sitting at the current level, which is the purchase that
			// gates further leveling.
			for (int i = 0; i < bonuses.Count; i++)
			{
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned &&
				      bonuses[i].level == Level)
				      {
						catBonus_AtCurrentLevel = bonuses[i];
						break;
				      }
			} // End for.
			
			//Set cat artwork and upgrade costs.
			if (Level == GetSoftMaxLevel())
			{
				// At the soft cap with a pending bonus, the upgrade button offers the bonus. Its
				// price is the level cost at the bonus level multiplied by the bonus's cost
				// factor.
				if (catBonus_AtCurrentLevel != null)
				{
					double upgradeCost_AtBonus = GetBonusPurchaseCost(catBonus_AtCurrentLevel);
					mTickerUI.IsUpgrade = true;
					
					// With all tabs enabled, each tab shows the bonus price, with level counts of
					// 1, 10 and 200.
					if (mNeedsAllPurchaseScales)
					{
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1, 	upgradeCost_AtBonus, 1, true);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10, 	upgradeCost_AtBonus, 10, true);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax, 	upgradeCost_AtBonus, 200, true);
					}
					else
					{
						// With only x1 in use, x10 and xMax get zero cost and zero levels and are
						// disabled.
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1, 	upgradeCost_AtBonus, 1, false);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10, 	0, 0, false);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax, 	0, 0, false);
					}
					
				} // End if.
			}
			else
			{
				mTickerUI.IsUpgrade = false;
				// Regular leveling price for one level, already multiplied by the slot's upgrade
				// cost scaler.
				double upgradeCost  = UpgradeCostx1;
				
				if (mNeedsAllPurchaseScales)
				{	
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1, 		upgradeCost, 1, true);
				 	mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10, 	upgradeCost, 10, true);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax, 	upgradeCost, 200, true);
				}
				else
				{
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1, 		upgradeCost, 0, false);
				 	mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10, 	0, 0, false);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax, 	0, 0, false);
				}
			} // End if-else.
			
			// Clear the crit countdown display; the first Update sets the real value.
			mTickerUI.TimeRemaining = 0;
			
			// PushDiffValuesToUI and the later damage reads use critDamage and the duration
			// caches, so these must be built first.
			InitializeCacheObjects();
			
			// The UI receives the full bonus list after it has been synced to the current level.
			mTickerUI.SetupAbilites(bonuses, this.mTickerSave);
			
			//Also need to specifically overwrite any percentage abilities.
			PushDiffValuesToUI(mTickerUI);
			
			// Seeds the managed flag so that Update only reacts to changes.
			mPreviouslyManaged = PlayerInfo.Get.IsManaged(mCurrSlot.thisCatSlotID);
			
			mAccomplishments = new List<string>();
			
			mPlayerHasClickedCrit = false;
			
			// Max health is shown first. A newly placed cat is reset to full health before its
			// current health is shown.
			mTickerUI.MaxHealth = Cat.TotalHealth;
			if (newCat)
			{
				Cat.ResetHealth();
			}
			mTickerUI.CurrHealth = Cat.CurrentHealth;
			
			RefreshBonusArt();

			// One entry per bonus in the cat data: 2 when owned, 1 when purchasable, 0 otherwise.
			List<int> bonusArt = new List<int>();
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				bonusArt.Add(0);
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
				{
					bonusArt[i] = 2;
				}
				else if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					bonusArt[i] = 1;
				}
				
			} // End for.
			//registering events
            KoEvents.RegisterEventListener("slotBonusEarned", this, OnSlotBonusEarned);
			
			// Registration wiring. "buffsReconstructed" gets three listeners here, in order
			// UpdateDamageUI, OnCatBought and a level cap, and dispose paths remove all of them
			// through RemoveListener(this).
			KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestige);

			KoEvents.RegisterEventListener("catBought", 							this, OnCatBought);
			KoEvents.RegisterEventListener("dialogueShowCritIcon", 					this, FTUEEnableCrit);
			KoEvents.RegisterEventListener("refillCatCritTimers", 					this, FTUEEnableCrit);
			KoEvents.RegisterEventListener("buffsReconstructed", 					this, UpdateDamageUI);
			KoEvents.RegisterEventListener("shopEntryItemPurchased", 				this, OnShopItemPurchase);
			KoEvents.RegisterEventListener("earnedCurrency", 						this, CheckUpgrades);
			KoEvents.RegisterEventListener("ENEMY_DIED", 							this, OnEnemyDied);
			KoEvents.RegisterEventListener("buffsReconstructed", 					this, OnCatBought);
			KoEvents.RegisterEventListener("stoppedDraggingCat", 					this, OnStoppedDraggingCat);
			// Handled only when the TickerSave parameter is this ticker's own save; see
			// OnUpdateDeathState.
			KoEvents.RegisterEventListener(Ticker.UPDATE_DEATH_STATE, 				this, OnUpdateDeathState);
			
			// Whenever buffs are rebuilt, the saved level is capped again, since the buff set can
			// change the allowed maximum.
			KoEvents.RegisterEventListener("buffsReconstructed", this, epi => {
				mTickerSave.CapLevel();
			});
			// Announces the starting level and upgrade state to other listeners.
			// PerformLevelChangeUpdates sends the same catLevelUp event, but with true as the last
			// argument.
			KoEvents.DispatchEvent("catLevelUp", mTickerSave.catInstance, mCurrSlot.thisCatSlotID, Level, false);
			KoEvents.DispatchEvent("catUpgraded", this.mTickerSave.catInstance, false);
			
			KoEvents.DispatchEvent("slotUpgraded", this.mTickerSave.catSlot, this.mTickerSave.level, true);
			
			mTickerUI.SetActorID(mTickerInit.thisActorID);

			// RebuildEverything empties the aggregated-modifier cache and dirties every damage
			// cache, so values reflect the bonuses granted above.
			UpdateCachedDamageValues(ModifierChangedEvent.RebuildEverything);
			
			// Fills catBonuses from the inventory, checks their order, marks reached bonuses
			// active in the UI, and recomputes the trample factor.
			CacheCatBonuses();
		} // End constructor.
		
		/// <summary>
		/// Pushes per-strike, crit and DPS numbers plus the DPS gain of the next purchase. x10 and
		/// xMax diffs are computed only when all purchase scales are needed. Only the first out
		/// value of CalcDamageDiffs, the DPS diff, reaches the UI.
		/// </summary>
		void PushDiffValuesToUI(ICatUI tickerUI)
		{
			double damageDiff;
			double nextDamageDiff;
			
			CalcDamageDiffs(PurchaseScaleMode.x1, out damageDiff, out nextDamageDiff);

			tickerUI.NormalDamage 	= NormalDamage;
			tickerUI.CritDamage 	= critDamage.GetValue();
			tickerUI.NormalDPS 		= DPSDamage;
			
			tickerUI.SetDPSDiff(PurchaseScaleMode.x1, 			damageDiff);
			
			if (mNeedsAllPurchaseScales)
			{
				CalcDamageDiffs(PurchaseScaleMode.x10, out damageDiff, out nextDamageDiff);
				tickerUI.SetDPSDiff(PurchaseScaleMode.x10, 		damageDiff);
				
				CalcDamageDiffs(PurchaseScaleMode.xMax, out damageDiff, out nextDamageDiff);
				tickerUI.SetDPSDiff(PurchaseScaleMode.xMax, 		damageDiff);
			}
		}
		
		/// <summary>
		/// Brings bonus ownership in line with Level and returns the cat data's bonus list. Example
		/// with Level 25 and bonuses at 10, 25 and 50: 10 is bought if missing, 25 is bought only
		/// when inclusive is true, and 50 is removed if owned. Purchases here use no money.
		/// </summary>
		public List<CatBonus> PurchaseBuffsForCatLevel(bool inclusive)
		{
			List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
			
			bool is_dirty = false;
			
			//Purchase any bonuses that have gone unpurchased
			for (int i = 0; i < bonuses.Count; i++)
			{
				CatBonus bonus = bonuses[i];
				// Ownership is read through bonus.index, not the loop position.
				bool isOwned = mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index) != CatInstance.CatBonusOwnedState.NotOwned;
				
				if (isOwned == false)
				{
					//Inclusive makes the slot leveling more seamless in the way that it behaves
					//Specifically the crystal display doesn't properly indicate the level we are really at
					if(bonus.level < Level || (inclusive && bonus.level <= Level))
					{
						PurchaseUpgrade(bonus, false);
						is_dirty = true;
					}
				} // End if.
				else
				{
					if (bonus.level > Level)
					{
						mTickerSave.catInstance.RemoveUpgrade(bonus);
						is_dirty = true;
					}
				} // End if-else.
			} // End for.
			
			// Sends "slot_upgraded" at most once per call, and only if some bonus was added or
			// removed.
			if(is_dirty)
			{
				KoEvents.DispatchEvent("slot_upgraded");
			}
			
			return bonuses;
		} // End PurchaseBuffsForCatLevel().
		
		/// <summary>
		/// Builds the lazy modifier and value caches. Their lambdas read other caches and
		/// dependency structs, and two of them also push values into mGlobalDamageModifier and
		/// mBossDamageModifier as a side effect.
		/// </summary>
		void InitializeCacheObjects()
		{
			cachedAllDamageModifier	= new CachedModifier("AllDamage", 					() => GetAggregatedModifier("AllDamage"));
			cachedDamageModifier	= new CachedModifier("BaseDamage", 					() =>
							{
								Modifier modifier  = GetAggregatedModifier("BaseDamage");
								// Multiplying in AllDamage makes every damage stat built on
								// BaseDamage share the AllDamage buffs.
								modifier *= cachedAllDamageModifier.GetValue();
								
								// Hands the combined modifier to the dependency graph, whose
								// copier func returns this same cache, so normal-damage nodes see
								// it.
								mGlobalDamageModifier.SetValue(modifier);
								
								return modifier;
							});
			
			// Crit damage also carries the AllDamage buffs, but not the BaseDamage ones.
			cachedCritModifier		= new CachedModifier("Crit", 						() =>
							{
								Modifier modifier	= GetAggregatedModifier("Crit");
								modifier *= cachedAllDamageModifier.GetValue();
							
								return modifier;
							});
			
			cachedBossDamageModifier= new CachedModifier("BossDamage", 					() =>
							{
								// Boss damage stacks BossDamage buffs on top of the already
								// combined BaseDamage and AllDamage modifier.
								Modifier modifier = cachedDamageModifier.GetValue() * GetAggregatedModifier("BossDamage");
								mBossDamageModifier.SetValue(modifier);
								return modifier;
							});
			
			cachedCritMuliplierModifer = new CachedModifier("IncreaseCritMultiplier",	() =>
							{
								Modifier modifier = GetAggregatedModifier("IncreaseCritMultiplier");
								// The cat's own crit multiplier becomes the Flat term that
								// IncreaseCritMultiplier buffs scale.
								modifier.Flat += mTickerInit.catData.critMultiplier;
								
								return modifier;
							});
			
			//Sets affected values so that we can initialize them after.
			cachedDamageModifier.GetValue();
			cachedBossDamageModifier.GetValue();
			
			// Duration of one normal attack, in seconds. The base delay is the Flat term,
			// aggregated NormalAttackSpeed buffs apply on top, and an active cat booster adds 1 to
			// the incrementing percentage.
			normalAttackDuration	= new CachedDouble(() =>
							{
								Modifier modifier 	= GetAggregatedModifier("NormalAttackSpeed");
								
								if (mGlobalUI.HasCatBooster)
								{
									modifier.PercentIncrementing += 1;
								}
								
								modifier.Flat 		+= mNormalAttackDuration;
								return modifier.Result;
							});
			
			// Same construction as the normal duration, but for the crit charge time and
			// CritAttackSpeed buffs. The result is narrowed to float.
			critAttackDuration		= new CachedDouble(() =>
							{
								Modifier modifier 	= GetAggregatedModifier("CritAttackSpeed");
								
								if (mGlobalUI.HasCatBooster)
								{
									modifier.PercentIncrementing += 1;
								}
								
								modifier.Flat 		+= mCritDuration;
								return (float)modifier.Result;
							});
			
			// Crit damage uses non-boss normal damage as its Flat term. It then scales the
			// compounding percentage by the slot's critDPSScale and by CalcCritMod, and records
			// the result in mCachedCritDamage.
			critDamage		= new CachedDouble(() =>
						{
							Modifier modifier = cachedCritModifier.GetValue();
							
							modifier.Flat += mNormalDamage.GetValue();
							modifier.PercentCompounding *= mCurrSlot.critDPSScale;
							modifier.PercentCompounding *= CalcCritMod;
							
							mCachedCritDamage = modifier.Result;
							
							return mCachedCritDamage;
						});
			
			// Super crit damage adds crit damage times the cat's superCritMult to any flat
			// SuperCritDamage buffs.
			superCritDamage	= new CachedDouble(() =>
						{
							Modifier modifier = GetAggregatedModifier("SuperCritDamage");
							modifier.Flat += critDamage.GetValue() * mTickerInit.catData.superCritMult;
							return modifier.Result;
						});
			
			// Idle DPS excludes auto-crit DPS, because the crit track is accounted for separately.
			idleDPS			= new CachedDouble(() => CalcIdleDPS(true));
			
			// Example: crit damage 500 with a 10 s crit duration gives 50 crit DPS.
			critDPS			= new CachedDouble(() => CalcCritDamage / CritDuration);
			
			// Same inputs as BaseDamagePerStrike_DependencyFunc, but read live from Level and the
			// save rather than from the leaf structs.
			baseDamage		= new CachedDouble(() => 
			{
				double result = CatData.CalcNormalDamage(Level, mTickerSave.catInstance.Rarity, mTickerSave.catInstance.NumberOfBoostedStars, mTickerInit.normalDamage, SlotDamageScaler);
				return result;
			});
			
			//This is what hooks us into the events when the first use of it is triggered.
			//Otherwise we'd have to figure out when to set this up, but this can get tricky because we need to remember to dirty caches at the right times.
			normalAttackDuration.GetValue();
			critAttackDuration.GetValue();
			critDamage.GetValue();
			superCritDamage.GetValue();
			idleDPS.GetValue();
			critDPS.GetValue();
			baseDamage.GetValue();
		}
		
		/// <summary>
		/// Unregisters listeners and drops every reference. Members that dereference the save, the
		/// UI or the slot will then throw, while the guarded properties (Cat, Stars, Level,
		/// DeathTime) fall back to defaults.
		/// </summary>
		public void Dispose()
		{
			//Breaking connection with Quavarel.Managers.KoSingletonManager
			KoEvents.RemoveListener(this);
			if (catBonuses != null)
			{
				catBonuses.Clear();
			}

			mTickerInit = null;
			mTickerUI = null;
			mTickerSave = null;
			mDamageDealer = null;
			mGame = null;
			mGlobalUI = null;
			mStaticVars = null;
			mCurrSlot = null;
			catBonuses = null;
		} // End Dispose().
		
		public double BaseDamage
		{
			get
			{
				return baseDamage.GetValue();
			}
		} // End BaseDamage.
		
		/// <summary>
		/// Ratio of current per-strike damage, which is boss damage while a boss leads, to the
		/// unbuffed base. Example: 300 against a base of 100 gives 3.
		/// </summary>
		public double AttackMultiplier
		{
			get
			{
				double multiplier = NormalDamage / BaseDamage;
				return multiplier;
			}
		} // End AttackMultiplier.
		
		public double AttackSpeed
		{
			get
			{
				return normalAttackDuration.GetValue();
			}
		} // End AttackSpeed.
		
		/// <summary>
		/// Uses the last stored crit damage rather than recomputing it. Example: 500 stored with a
		/// base of 100 gives 5.
		/// </summary>
		public double CriticalMultiplier
		{
			get
			{
				return mCachedCritDamage / BaseDamage;
			}
		} // End CriticalMultiplier.
		
		/// <summary>
		/// Returns the unmodified crit charge time, not the buffed critAttackDuration.
		/// </summary>
		public double CriticalSpeed
		{
			get
			{
				return mCritDuration;
			}
		} // End CriticalSpeed.
		
		private int? _catSlotMaxLevel;
		/// <summary>
		/// Read once from static variables and kept for the lifetime of this ticker.
		/// </summary>
		public int CatSlotMaxLevel
		{
			get
			{
				if (!_catSlotMaxLevel.HasValue)
				{
					_catSlotMaxLevel = mStaticVars.GetInt("catSlotMaxLevel");
				}
				
				return _catSlotMaxLevel.Value;
			}
		} // End of CatSlotMaxLevel.
		
		/// <summary>
		/// Null once Dispose has cleared the save.
		/// </summary>
		public CatInstance Cat
		{
			get
			{
				CatInstance catInstance = null;
				if (mTickerSave != null)
				{
					catInstance = this.mTickerSave.catInstance;
				}
				return catInstance;
			}
		} // End of Power Instance.

		/// <summary>
		/// Handles the case when we are adding a new ticker and need to give them the popup by default.
		/// </summary>
		public void TriggerSkillTutorial()
		{
			mTickerUI.SetupForSkillTutorial();
		} // End TriggerSkillTutorial().

		/// <summary>
		/// Cleanup custom types registered with ICatUI.
		/// </summary>
		public void ShutDown()
		{
			// Teardown order: stop events, shut the UI, detach the damage dealer from the UI,
			// clear the actor id, remove the UI from its container, then drop the remaining
			// references through Dispose.
			Quavarel.KoEvents.RemoveListener(this);
			
			this.mTickerUI.ShutDown();
			this.mTickerUI.ForgetAbout(this.mDamageDealer);
			this.mDamageDealer = null;
			this.mTickerUI.SetActorID(ActorID.Empty);
			
			this.mTickerUI.RemoveFromContainer();
			this.mTickerUI = null;
			
			Dispose();
		} // End ShutDown().
		
		public string Name
		{
            get
            {
                // Returns a marker string after Dispose, so logging can still call Name.
                return mTickerInit == null ? "TickerInit is NULL" : mTickerInit.name;
            }
		} // End Name.
		
		/// <summary>
		/// Tutorial handler. A default DateTime puts the last crit far in the past, so the crit
		/// timer reads as full at once, and the forced flag keeps the tap action ready.
		/// </summary>
		private void FTUEEnableCrit(Quavarel.EventParamsInfo epi)
		{
			mTickerSave.lastTimeClicked = default(DateTime);
			mForceFreeCrit = true;
			ReadyForTapAction = true;
		}
		
		/// <summary>
		/// Same approach for the power timer: PowerTimerRemaining drops to 0 once
		/// lastTimePowerClicked is the default value.
		/// </summary>
		private void FTUEEnablePower(Quavarel.EventParamsInfo epi)
		{
			mTickerSave.lastTimePowerClicked = default(DateTime);
			mForceFreeCrit = true;
			ReadyForTapAction = true;
		}
		
		public void DragCompleted()
		{
			// Rebuilds buffs for this cat's instance, which leads back here through
			// "buffsReconstructed" and refreshes the caches.
			CatInventoryManager.Get.ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(mTickerSave.catInstance));	
		}
		
		/// <summary>
		/// Must run before the duration caches recompute, because they read these fields.
		/// UpdateCachedDamageValues dirties those caches.
		/// </summary>
		private void ResetAttackDurations()
		{
			mCritDuration 			= mTickerInit.catData.critChargeTime;
			mNormalAttackDuration 	= mTickerInit.normalAttackDelay;
		}
		
		/// <summary>
		/// Toggle results keyed by small integers: 1 to 3 are crit clicker toggles (global, slot,
		/// cat), 4, 6 and 7 are heal clicker toggles, and 5 guards cachedRandomBuffToggles.
		/// </summary>
		private Dictionary<int, bool>	cachedToggleResults 			= new Dictionary<int, bool>();
		
		/// <summary>
		/// A missing key or a true value means the matching toggle must be queried again.
		/// UpdateDamageUI and RefreshCache clear the whole map.
		/// </summary>
		private Dictionary<int, bool>	shouldRefreshCache 				= new Dictionary<int, bool>();
		
		private Dictionary<string, bool>	cachedRandomBuffToggles		= new Dictionary<string, bool>();
		
		public bool HasAutoCritClicker
		{
			get
			{
				// Each of the three toggles is queried only when its refresh flag is missing or
				// set, and is cached until the buffs change.
				if(!shouldRefreshCache.ContainsKey(1) || shouldRefreshCache[1])
				{
					cachedToggleResults[1] = ModifierManager.Get.GetToggle(			"CritClicker", "Global");
					shouldRefreshCache[1] = false;
				}
				
				if(!shouldRefreshCache.ContainsKey(2) || shouldRefreshCache[2])
				{
					cachedToggleResults[2] = ModifierManager.Get.GetSlotToggle(		"CritClicker", mCurrSlot.thisCatSlotID);
					shouldRefreshCache[2] = false;
				}
				
				if(!shouldRefreshCache.ContainsKey(3) || shouldRefreshCache[3])
				{
					cachedToggleResults[3] = ModifierManager.Get.GetCatToggle(		"CritClicker", mTickerSave.catInstance);
					shouldRefreshCache[3] = false;
				}
				
				// Cheap to evaluate.  If there's no ticker then there's no need to do more complicated check.
				bool isSpawned = this.mDogSpawned;
				// This big boolean function progresses from quick/cheaper resolution to slower calls towards the end.
				bool canAutoCrit = cachedToggleResults[1] || cachedToggleResults[2] || cachedToggleResults[3];
				
				if(canAutoCrit != mPreviousCachedHasAutoClickerVal)
				{
					mPreviousCachedHasAutoClickerVal = canAutoCrit;
				}
				
				// Any source of auto crit, including the player's global flag, counts only while
				// an enemy is spawned.
				return (canAutoCrit || PlayerInfo.Get.GlobalAutoCritClicker)
					&&
				isSpawned;
			}
		} // End of AutoCritClicker.
		
		bool mPreviousCachedHasAutoClickerVal;
		
		public bool HasAutoHealClicker
		{
			get
			{
				if(!shouldRefreshCache.ContainsKey(4) || shouldRefreshCache[4])
				{
					// Same caching pattern as the crit clicker. Unlike auto crit, auto heal is not
					// tied to an enemy being spawned.
					cachedToggleResults[4] 	= ModifierManager.Get.GetToggle( 	"HealClicker", "Global");
					shouldRefreshCache[4] = false;
				}
				
				if(!shouldRefreshCache.ContainsKey(6) || shouldRefreshCache[6])
				{
					cachedToggleResults[6] 	= ModifierManager.Get.GetSlotToggle("HealClicker", mCurrSlot.thisCatSlotID);
					shouldRefreshCache[6] = false;
				}
				
				if(!shouldRefreshCache.ContainsKey(7) || shouldRefreshCache[7])
				{
					cachedToggleResults[7] 	= ModifierManager.Get.GetCatToggle("HealClicker", mTickerSave.catInstance);
					shouldRefreshCache[7] = false;
				}
				
				// This big boolean function progresses from quick/cheaper resolution to slower calls towards the end.
				return cachedToggleResults[4] || cachedToggleResults[6] || cachedToggleResults[7];
			}
		} // End if HasAutoHealClicker.
		
		/// <summary>
		/// Set by CheckUpgrades whenever currency is earned.
		/// </summary>
		public bool IsAbilityAffordable 
		{ 
			get; 
			protected set; 
		}
		
		public int Stars
		{
			get
			{
				// -1 without a save; GetMaxLevel treats a negative value as having no star cap.
				return mTickerSave != null ? mTickerSave.Stars : -1;
			}
		} // End Stars.
		
		/// <summary>
		/// Convenience property to wrap the ugly LifeStatus.
		/// </summary>
		/// <value><c>true</c> if this instance is dead; otherwise, <c>false</c>.</value>
		public bool IsDead
		{
			get
			{
				// Starts as dead, so any status other than Alive or Dead is logged and reported as
				// dead.
				bool isDead = true;
				switch (this.LifeStatus)
				{
					case LifeStatus.Alive: isDead = false; break;
					case LifeStatus.Dead: isDead = true; break;
					default: Logger.Error("unknown case " + this.LifeStatus); break;
				}
				return isDead;
			}
		} // End IsDead.
		
		public double DeathTime
		{
			// Remaining death time from the save; a value above 0 means the cat is down.
			get { return mTickerSave == null ? 0 : mTickerSave.DeathTimeRemaining; }
		}

		public Vector2 FlatPosition
		{ 
			get
			{
				return mTickerUI != null ? mTickerUI.FlatPosition : default(Vector2);
			}
		}
		
		public float CritDuration 
		{
			get 
			{ 
				return (float)critAttackDuration.GetValue(); 
			} 
		}
		
		public float NormalAttackDuration 
		{
			get 
			{ 
				return (float)normalAttackDuration.GetValue(); 
			} 
		}
		
		public bool Permanent 
		{ 
			get
			{
				// Comes from the save's collared flag; false without a save.
				return mTickerSave != null ? mTickerSave.Collared : false;
			}
		}
	
		public double UpgradeCostx1
		{
			get
			{
                // Example: a level cost of 200 with a slot upgradeCostScaler of 1.5 gives 300.
                double cost = GetUpgradeCostAtLevel(Level) * SlotUpgradeScaler;
                if (double.IsInfinity(cost) || double.IsNaN(cost))
                {
                    Logger.Info("problems");
                }
                return cost;
			}
		} // End UpgradeCostx1.
	
		public double SlotDamageScaler
		{
			get
			{
				// Both slot scalers default to 1 when no slot is connected.
				if (mCurrSlot != null)
				{
					return mCurrSlot.damage;
				}
				else
				{
					return 1;
				}
			}
		} // End SlotDamageScaler.
		
		public double SlotUpgradeScaler
		{
			get
			{
				if (mCurrSlot != null)
				{
					return mCurrSlot.upgradeCostScaler;
				}
				else
				{
					return 1;
				}
			}
		} // End SlotUpgradeScaler.
	
		public int Level
		{
			get
			{
				// The effective level is the saved level plus extra levels. The setter subtracts
				// the extra levels before storing, so with 5 extra levels, setting Level to 50
				// stores 45. Every setter refreshes mDepLevel so that damage nodes follow.
				return (mTickerSave != null ? mTickerSave.level : 1) + ExtraLevels;
			}
			set 
			{
				mTickerSave.level = value - ExtraLevels;
                mDepLevel.SetValue(Level);
			}
		} // End Level.
		
		/// <summary>
		/// Per-tab total price, before the slot's upgrade scaler, and per-tab number of levels that
		/// the tab buys. UpdateAllScaleCosts recomputes both.
		/// </summary>
		Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
		Dictionary<PurchaseScaleMode, int> mCappedUpgradeScalar = new Dictionary<PurchaseScaleMode, int>();
		
		public int GetNextPurchaseLevel(PurchaseScaleMode scaleMode)
		{
			// Example: Level 40 with an x10 scalar of 10 gives 50. The scalar is 0 at the max
			// level, so the result equals Level.
			return Level + mCappedUpgradeScalar[scaleMode];
		}
		
		public int RawLevel
		{
			get
			{
				return mTickerSave != null ? mTickerSave.level : 1;
			}
			set 
			{
				// Writes the saved level directly, without removing extra levels. ClickForUpgrade
				// uses it to add one level at a time.
				mTickerSave.level = value;
                mDepLevel.SetValue(Level);
			}
		}
		
		public int ExtraLevels
		{
			get
			{
				return mTickerSave != null ? mTickerSave.extraLevels : 0;
			}
			set
			{
				mTickerSave.extraLevels = value;
                mDepLevel.SetValue(Level);
			}
		} // End RawLevel.
		
		/// <summary>
		/// When a cat is permanent the ticker gets reduced to nothing in the arena, but the global UI is tracking that specific data.
		/// </summary>
		public double DPSDamageConsiderDeathAndTime
		{
			// Zero while dead or while the game is paused; otherwise DPSDamage.
			get
			{
				return (IsDead || PlayerInfo.Get.IsGamePaused ? 0 : DPSDamage);
			}
		} // End DPSDamage.
		
		public double DPSDamageConsiderDeath
		{
			get
			{
				//For cats with 0 normal damage, we clear the DPS so that we won't introduce infinite time skip bugs.
				if(mTickerInit.catData.normalDamage == 0)
				{
					return 0;
				}
				return (IsDead ? 0 : DPSDamage);
			}
		} // End DPSDamage.
		
		public double DPSDamageConsiderTime
		{
			get
			{
				// Zero while paused; death is ignored.
				return (PlayerInfo.Get.IsGamePaused ? 0 : DPSDamage);
			}
		} // End DPSDamage.
		
		public double DPSDamage
		{
			get
			{
				//Based on feedback we couldn't have hidden global/all damage modifiers in the attack speed
				double dpsDamage = NormalDamage / normalAttackDuration.GetValue();
				return dpsDamage;
			}
		} // End DPSDamage.
		
		public double UnbuffedDPSDamage
		{
			get
			{
				// Uses the dependency node built from level, rarity and stars only, so no global,
				// boss or cat damage multipliers apply.
				return mBaseDamagePerStrike.GetValue() / normalAttackDuration.GetValue();
			}
		} // End DPSDamage.
		
		public double BuffedHealing
		{
			get
			{
				return UnbuffedHealing;
			}
		} // End DPSDamage.
		
		public double UnbuffedHealing
		{
			get
			{
				// Returns the static heal percentage when the first buff with a positive affected
				// count at the current stars is found, and 0 when none has one.
				double healing = 0;
				List<CatBuff> buffs = Cat.data.catBuffs;
				for(int i = 0; i < buffs.Count; i++)
				{
					CatBuff buff = buffs[i];
					
					int? count = buff.Buff.MaxAffectedCount(Stars);
					
					if(count != null && count > 0)
					{
						healing = StaticVariables.Get.GetFloat("percentageOfMaxToHeal");
						
						//For some time we got by with only one healing buff, and thus only one healing output, so we break out of this loop to maintain that
						break;
					} // End if.
				} // End for.
				
				return healing;
			}
		} // End DPSDamage.
		
		// Hold the cats who are close if there's logic based on who is around.
		List<CloseCatEntry>				closeCats = new List<CloseCatEntry>();
		
		/// <summary>
		/// Neighbour entry. CompareTo orders by squared distance, so a sorted list starts with the
		/// nearest cat.
		/// </summary>
		public struct CloseCatEntry : IComparable<CloseCatEntry>
		{
			public Ticker ticker;
			public float distanceSqr;
			
			public int CompareTo(CloseCatEntry other)
			{
				return this.distanceSqr.CompareTo(other.distanceSqr);
			}  // End CompareTo().
		} // End of CloseCatEntry.
		
		public IEnumerator<CloseCatEntry> GetCloseCatEntries()
		{
			// Enumerates the current list. CalculateCloseCats clears it, and can swap it for a
			// shorter list, on each pass.
			return closeCats.GetEnumerator();
		} // End of GetCloseCatEntries.
		
		/// <summary>
		/// Call to get the distance between this Ticker and others.
		/// This function will calculate the squared distance between the near radius of our Ticker and the size radius of another cat
		/// if they are within the distance described by the near radius of our cat.
		/// This is a strict check and can cause a ton of issues if called every frame from all Ticker's.
		/// Instead cache this value in a list of close cat entries and find the index of the closest cat of the right taxonomy type in OnUpdate();
		/// </summary>
		/// <returns>The other cat's square distance.</returns>
		public float GetOtherCatSqrDist(Ticker otherTicker)
		{
			// Example: a near radius of 2 plus the other cat's size radius of 1 gives 3, squared
			// to 9. A cat 2.5 units away (6.25) returns 6.25, and one 4 units away (16) returns
			// float.MaxValue. Null, self or incomplete tickers also return float.MaxValue.
			Ticker ourTicker = this;
			// Sanity check.
			if (otherTicker != null && otherTicker != ourTicker &&
			    otherTicker.mTickerInit != null && otherTicker.mTickerInit.catData != null)
			{
				CatData otherCatData = otherTicker.mTickerInit.catData; // For clarity.
			
				// Get the squared distance between my near radius and their size radius.
				float sqrDist = (ourTicker.FlatPosition - otherTicker.FlatPosition).SqrMagnitude();
					
				// They're in close proximity if the combination of the radii is greater than the distance.
				float radii = ourTicker.mTickerInit.catData.nearRadius + otherCatData.sizeRadius;
				radii *= radii;
				if (sqrDist <= radii)
				{
					return sqrDist;
				}
			} // End if. (they are valid in permutation.)
		
			return float.MaxValue;
		} // End GetOtherCatSqrDist().
		
		/// <summary>
		/// Rebuilds every ticker's close-cat list. First it clears each list and derives each cat's
		/// close trait and limit, then it visits each unordered pair once and tests both
		/// directions.
		/// </summary>
		public static void CalculateCloseCats()
		{
			int count = MainGameBehaviour.Get.mMainGame.TickerCount;
			for (int i = 0; i < count; i++)
			{
				Ticker ticker = MainGameBehaviour.Get.mMainGame.GetTicker(i);
				ticker.closeCats.Clear();
				DetermineCloseCatInfo(ticker);
			}
			// With fewer than two tickers there are no pairs, and the lists stay empty.
			if (count > 1)
			{
				// "in game" cats are still able to buff cats that are dead.
				bool shouldBuffNearbyDeadCats = StaticVariables.Get.GetBool("shouldBuffNearbyDeadCats");
				
				// Find the distances between all the combinations of cats to see which are closest to each other.
				for (int outer = 0; outer < count - 1; outer++)
				{
					Ticker outerTicker = MainGameBehaviour.Get.mMainGame.GetTicker(outer);
					for (int inner = outer + 1; inner < count; inner++)
					{
						Ticker innerTicker = MainGameBehaviour.Get.mMainGame.GetTicker(inner);
						if (innerTicker == outerTicker)
						{
							Logger.Error("WTF");
						}
						// Check the cats are in valid states.
						else if (innerTicker != null && innerTicker.mTickerInit != null && innerTicker.mTickerInit.catData != null)
						{
							// Only the inner cat's death is tested here; a static flag lets dead
							// cats still be counted.
							if (shouldBuffNearbyDeadCats || !innerTicker.IsDead)
							{
								CatData otherCatData = innerTicker.mTickerInit.catData; // For clarity.
								
								// Get the squared distance between my near radius and their size radius.
								float sqrDist = (outerTicker.FlatPosition - innerTicker.FlatPosition).SqrMagnitude();
								
								// Outer is supporting inner so use the outer's near radius.
								if (outerTicker.maxCloseCats != 0)
								{
									// They're in close proximity if the combination of the radii is greater than the distance.
									float radii = outerTicker.mTickerInit.catData.nearRadius + otherCatData.sizeRadius;
									radii *= radii;
									if (sqrDist <= radii && innerTicker.HasTrait(outerTicker.CloseCatTrait))
									{
										CloseCatEntry entry = new CloseCatEntry();
										entry.ticker = innerTicker;
										entry.distanceSqr = sqrDist;
										outerTicker.closeCats.Add(entry);
									}
								} // End if.
								
								// Inner is the one being supported so use the inner's near radius.
								if (innerTicker.maxCloseCats != 0)
								{
									// They're in close proximity if the combination of the radii is greater than the distance.
									float radii = outerTicker.mTickerInit.catData.sizeRadius + otherCatData.nearRadius;
									radii *= radii;
									if (sqrDist <= radii && outerTicker.HasTrait(innerTicker.CloseCatTrait))
									{
										CloseCatEntry entry = new CloseCatEntry();
										entry.ticker = outerTicker;
										entry.distanceSqr = sqrDist;
										innerTicker.closeCats.Add(entry);
									}
								} // End if.
							} // End if. (is the tickers inner ticker dead?)
						} // End if. (only check valid tickers.)
						
					} // End for (inner).
					// By the time outer finishes, it has been paired with every earlier cat as
					// inner and every later cat here, so its list is complete and can be sorted
					// and clipped.
					SortAndClipCloseCats(outerTicker);
					
				} // End for (outer).
				// The last ticker is never an outer, so its list is finished only after the loop.
				Ticker lastTicker = MainGameBehaviour.Get.mMainGame.GetTicker(count - 1);
				SortAndClipCloseCats(lastTicker);
			} // End if.
		} // End CalculateCloseCats().
		
		public static void DetermineCloseCatInfo(Ticker thisTicker)
		{
			// Derives the close trait and the neighbour cap from active buffs whose target is
			// "Close". If the buff list is null or empty, the trait keeps its previous value.
			List<CatBuff> catBuffs = thisTicker.mTickerSave.catInstance.GetActiveBuffsAfterModifications();
			
			int activeMaxAffectedCount = 0;
			if(catBuffs != null && catBuffs.Count > 0)
			{
				// Always assign the "no trait" state.
				thisTicker.closeCatTrait = ActorTrait.None;
	
				for (int i = 0; i < catBuffs.Count; i++)
				{
					CatBuff buff = catBuffs[i];
					BuffData bd = buff.Buff;
					
					if (bd != null && bd.target == "Close")
					{
						double buffValue = buff.GetBuffValueByStars(thisTicker.mTickerSave.catInstance.NumberOfBoostedStars, 0);
						
						if(bd.MaxAffectedCount(thisTicker.Stars).HasValue)
						{
							// The first count found is used. A later, different count is logged
							// and the larger one wins; for example, 2 and then 3 gives 3.
							if(activeMaxAffectedCount == 0)
							{
								activeMaxAffectedCount = bd.MaxAffectedCount(thisTicker.Stars).Value;
							}
							else
							{
								int tempAffected = bd.MaxAffectedCount(thisTicker.Stars).Value;
								
								if(activeMaxAffectedCount != tempAffected)
								{
									Logger.Error(string.Format("'{0}' has more than one active close buff that has different target counts '{1}' and '{2}', maybe more. Please update code to handle this or fix data", thisTicker.Name, tempAffected, activeMaxAffectedCount));
									activeMaxAffectedCount = Math.Max(activeMaxAffectedCount, tempAffected);
								}
							}
						}
						
						if (buffValue > 0)
						{
							// The first positive-valued close buff sets the trait. Later buffs
							// that target another trait are logged and ignored.
							if (thisTicker.closeCatTrait == ActorTrait.None)
							{
								thisTicker.closeCatTrait = bd.targetTrait;
							}
							else
							{
								if (thisTicker.closeCatTrait != bd.targetTrait)
								{
									Logger.Error(string.Format("'{0}' has more than one active close buff that targets traits '{1}' and '{2}', maybe more. Please update code to handle this or fix data", thisTicker.Name, thisTicker.closeCatTrait, bd.targetTrait));
								}
							}
						} // End if.
					} // End if.
				} // End for.
			} // End if.
			
			// With no trait the cap is 0, which makes CalculateCloseCats skip gathering for this
			// cat.
			if (thisTicker.closeCatTrait == ActorTrait.None)
			{
				// Clear this field so we don't iterate over it later.
				thisTicker.maxCloseCats = 0;
			}
			else
			{
				thisTicker.maxCloseCats = activeMaxAffectedCount;
			}
		} // End DetermineCloseCatInfo().
		
		public static void SortAndClipCloseCats(Ticker thisTicker)
		{
			// And sort these results so one can just chop off the count at a given number.
			if (thisTicker.closeCats.Count > 1)
			{
				thisTicker.closeCats.Sort();
				// Chop off the elements if there are "too many".  Since the list is sorted we get the closest ones.
				if (thisTicker.maxCloseCats >= 0 && thisTicker.closeCats.Count > thisTicker.maxCloseCats)
				{
					thisTicker.closeCats = thisTicker.closeCats.GetRange(0, thisTicker.maxCloseCats);
				}
			} // End if.
			
		} // End SortAndClipCloseCats().
		
		
		private void UpdateLeafDependencyObjects()
		{
			// Called from the constructor and at the start of each Update. These leaf values are
			// the inputs that the derived damage structs read.
			mDepLevel.SetValue(Level);

			mDepNextPurchaseLevelx1.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x1));
			mDepNextPurchaseLevelx10.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x10));
			mDepNextPurchaseLevelxMax.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.xMax));

			mDepRarity.SetValue(mTickerSave.catInstance.Rarity);
			mDepStars.SetValue(mTickerSave.catInstance.NumberOfBoostedStars);
		} // End of UpdateLeafDependencyObjects()
		
		private void SetUpDependencyObjects()
		{
			// Leaf nodes have no dependencies and no value function; they only hold values pushed
			// by SetValue.
			mDepLevel 						= new DependencyStruct<int>(null, null, DEP_LEVEL);
			
			mDepNextPurchaseLevelx1			= new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_X1);
			mDepNextPurchaseLevelx10		= new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_X10);
			mDepNextPurchaseLevelxMax		= new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_XMAX);
			
			mDepRarity 						= new DependencyStruct<CatRarity>(null, null, DEP_RARITY);
			mDepStars 						= new DependencyStruct<int>(null, null, DEP_STARS);
			
			//Global and boss damage modifiers have no dependencies because they have a valueFunc.
			mGlobalDamageModifier 			= new DependencyStruct<Modifier>(null, GlobalDamageModifierCopier, DEP_GLOBAL_DAMAGE_MOD);
			mBossDamageModifier 			= new DependencyStruct<Modifier>(null, BossDamageModifierCopier, DEP_BOSS_DAMAGE_MOD);
			
			// The order must be level, rarity, stars, because BaseDamagePerStrike_DependencyFunc
			// reads the list by position and type.
			List<DependencyValue> dependencyList1 		= new List<DependencyValue>(3);
			dependencyList1.Add(mDepLevel);
			dependencyList1.Add(mDepRarity);
			dependencyList1.Add(mDepStars);
			
			mBaseDamagePerStrike 			= new DependencyStruct<double>(dependencyList1, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK);
			
			List<DependencyValue> dependencyList2 		= new List<DependencyValue>(3);
			dependencyList2.Add(mDepNextPurchaseLevelx1);
			dependencyList2.Add(mDepRarity);
			dependencyList2.Add(mDepStars);
			// The next-level variants swap the level leaf for a next-purchase level leaf and reuse
			// the same base damage function.
			mBaseDamagePerStrikeForNextLevelx1	= new DependencyStruct<double>(dependencyList2, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_X1);
			
			List<DependencyValue> dependencyList3 		= new List<DependencyValue>(3);
			dependencyList3.Add(mDepNextPurchaseLevelx10);
			dependencyList3.Add(mDepRarity);
			dependencyList3.Add(mDepStars);
			mBaseDamagePerStrikeForNextLevelx10	= new DependencyStruct<double>(dependencyList3, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_X10);
			
			List<DependencyValue> dependencyList4 		= new List<DependencyValue>(3);
			dependencyList4.Add(mDepNextPurchaseLevelxMax);
			dependencyList4.Add(mDepRarity);
			dependencyList4.Add(mDepStars);
			mBaseDamagePerStrikeForNextLevelxMax		= new DependencyStruct<double>(dependencyList4, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_XMAX);
			
			
			// The order must be per-strike base, then modifier, to match
			// NormalDamage_DependencyFunc.
			List<DependencyValue> dependencyNormalDamageList = new List<DependencyValue>(3);
			dependencyNormalDamageList.Add(mBaseDamagePerStrike);
			dependencyNormalDamageList.Add(mGlobalDamageModifier);
			
			mNormalDamage 					= new DependencyStruct<double>(dependencyNormalDamageList, NormalDamage_DependencyFunc, DEP_NORMAL_DAMAGE);
			
			List<DependencyValue> dependencyNormalDamageForNextLevelList1 = new List<DependencyValue>(3);
			dependencyNormalDamageForNextLevelList1.Add(mBaseDamagePerStrikeForNextLevelx1);
			dependencyNormalDamageForNextLevelList1.Add(mGlobalDamageModifier);
			
			mNormalDamageForNextLevelx1		= new DependencyStruct<double>(dependencyNormalDamageForNextLevelList1, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_X1);
			
			List<DependencyValue> dependencyNormalDamageForNextLevelList2 = new List<DependencyValue>(3);
			dependencyNormalDamageForNextLevelList2.Add(mBaseDamagePerStrikeForNextLevelx10);
			dependencyNormalDamageForNextLevelList2.Add(mGlobalDamageModifier);
			
			mNormalDamageForNextLevelx10		= new DependencyStruct<double>(dependencyNormalDamageForNextLevelList2, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_X10);

			List<DependencyValue> dependencyNormalDamageForNextLevelList3 = new List<DependencyValue>(3);
			dependencyNormalDamageForNextLevelList3.Add(mBaseDamagePerStrikeForNextLevelxMax);
			dependencyNormalDamageForNextLevelList3.Add(mGlobalDamageModifier);
			
			mNormalDamageForNextLevelxMax		= new DependencyStruct<double>(dependencyNormalDamageForNextLevelList3, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_XMAX);
			
			List<DependencyValue> dependencyBossDamageList	= new List<DependencyValue>(3);
			dependencyBossDamageList.Add(mBaseDamagePerStrike);
			dependencyBossDamageList.Add(mBossDamageModifier);
			
			// Boss damage combines the same base node with the boss modifier node.
			mBossDamage							= new DependencyStruct<double>(dependencyBossDamageList, BossDamage_DependencyFunc, DEP_BOSS_DAMAGE);
		}
		
		Modifier GlobalDamageModifierCopier(List<DependencyValue> dependents)
		{
			// Returns the BaseDamage cache, which already includes AllDamage.
			return cachedDamageModifier.GetValue();
		}
		
		Modifier BossDamageModifierCopier(List<DependencyValue> dependents)
		{
			return cachedBossDamageModifier.GetValue();
		}
		
		/// <summary>
		/// Identifiers handed to each DependencyStruct.
		/// </summary>
		public const uint DEP_LEVEL 						= 1;
		public const uint DEP_RARITY 						= 2;
		public const uint DEP_STARS							= 3;
		public const uint DEP_DAMAGE_PER_TICK				= 4;
		
		public const uint DEP_GLOBAL_DAMAGE_MOD				= 6;
		public const uint DEP_CAT_DPS_MOD					= 7;
		public const uint DEP_NORMAL_DAMAGE					= 8;
		public const uint DEP_BOSS_DAMAGE_MOD				= 9;
		public const uint DEP_BOSS_DAMAGE					= 10;
		
		public const uint DEP_NEXT_PURCHASE_LEVEL_X1		= 12;
		public const uint DEP_NEXT_PURCHASE_LEVEL_X10		= 13;
		public const uint DEP_NEXT_PURCHASE_LEVEL_X100		= 14;
		public const uint DEP_NEXT_PURCHASE_LEVEL_XMAX		= 15;
		
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X1		= 20;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X10	= 21;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X100	= 22;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_XMAX	= 23;

		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X1	= 30;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X10	= 31;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X100	= 32;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_XMAX	= 33;
		
		DependencyStruct<int>			mDepLevel							= null;
		
		DependencyStruct<int>			mDepNextPurchaseLevelx1				= null;
		DependencyStruct<int>			mDepNextPurchaseLevelx10			= null;
		DependencyStruct<int>			mDepNextPurchaseLevelxMax			= null;
		
		DependencyStruct<CatRarity>		mDepRarity							= null;
		DependencyStruct<int>			mDepStars							= null;
		
		DependencyStruct<double>		mBaseDamagePerStrike				= null;
		DependencyStruct<double>		mBaseDamagePerStrikeForNextLevelx1	= null;
		DependencyStruct<double>		mBaseDamagePerStrikeForNextLevelx10 = null;
		DependencyStruct<double>		mBaseDamagePerStrikeForNextLevelxMax = null;
		
		DependencyStruct<Modifier>		mGlobalDamageModifier				= null;
		DependencyStruct<Modifier>		mBossDamageModifier					= null;
		
		DependencyStruct<double>		mNormalDamage						= null;
		
		DependencyStruct<double>		mNormalDamageForNextLevelx1			= null;
		DependencyStruct<double>		mNormalDamageForNextLevelx10		= null;
		DependencyStruct<double>		mNormalDamageForNextLevelxMax		= null;
		
		DependencyStruct<double>		mBossDamage							= null;
		
		private double BaseDamagePerStrike_DependencyFunc(List<DependencyValue> dependents)
		{
			const int EXPECTED_PARAMETER_COUNT = 3;
			
			// Fewer than three inputs logs and yields -1 instead of a damage value.
			if (dependents.Count < EXPECTED_PARAMETER_COUNT)
			{
				Logger.Error(string.Format("DamagePerTick_DependencyFunc received '{0}' params, but was expecting '{1}'", dependents.Count, EXPECTED_PARAMETER_COUNT));
				return -1;
			}
			
			DependencyStruct<int>		dmgPerTickLevelDep		= dependents[0] as DependencyStruct<int>;
			DependencyStruct<CatRarity>	dmgPerTickRarityDep		= dependents[1] as DependencyStruct<CatRarity>;
			DependencyStruct<int>		dmgPerTickStarsDep		= dependents[2] as DependencyStruct<int>;
			
			// The cat's base normal damage and the slot damage scaler are read live; only level,
			// rarity and stars come from the dependency inputs.
			double baseDamage									= CatData.CalcNormalDamage(dmgPerTickLevelDep.GetValue(), dmgPerTickRarityDep.GetValue(), dmgPerTickStarsDep.GetValue(), mTickerInit.normalDamage, SlotDamageScaler);
			
			return baseDamage;
		}
		
		private double NormalDamage_DependencyFunc(List<DependencyValue> dependents)
		{
			const int EXPECTED_PARAMETER_COUNT = 2;
			
			if (dependents.Count < EXPECTED_PARAMETER_COUNT)
			{
				Logger.Error(string.Format("NormalDamageDependencyFunc received '{0}' params, but was expecting '{1}'", dependents.Count, EXPECTED_PARAMETER_COUNT));
				return -1;
			}
			
			DependencyStruct<double>		dmgPerTickDep			= dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier>		globalDamageModifierDep	= dependents[1] as DependencyStruct<Modifier>;
			
			// Per-strike base becomes the Flat term. The compounding percentage is then scaled by
			// the game-wide damage multiplier and the cat's own damage multiplier.
			Modifier modifier = globalDamageModifierDep.GetValue();
			modifier.Flat += dmgPerTickDep.GetValue();
			modifier.PercentCompounding 						*= mGame.GlobalDamageMult;
			
			modifier.PercentCompounding							*= mTickerInit.catData.damageMultiplier;
			
			double damagePerTick									= modifier.Result;
			
			return damagePerTick;
		}
		
		private double NormalDamageForNextLevel_DependencyFunc(List<DependencyValue> dependents)
		{
			const int EXPECTED_PARAMETER_COUNT = 2;
			
			if (dependents.Count < EXPECTED_PARAMETER_COUNT)
			{
				Logger.Error(string.Format("NormalDamageForNextLevel_DependencyFunc received '{0}' params, but was expecting '{1}'", dependents.Count, EXPECTED_PARAMETER_COUNT));
				return -1;
			}
			
			DependencyStruct<double>		dmgPerTickDep			= dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier>		globalDamageModifierDep	= dependents[1] as DependencyStruct<Modifier>;
			
			// Same formula as current normal damage, applied to the next-purchase base, so the
			// prediction and the current value stay comparable.
			Modifier modifier = globalDamageModifierDep.GetValue();
			modifier.Flat += dmgPerTickDep.GetValue();
			modifier.PercentCompounding 						*= mGame.GlobalDamageMult;
			
			modifier.PercentCompounding							*= mTickerInit.catData.damageMultiplier;
			
			return modifier.Result;
		}
		
		private double BossDamage_DependencyFunc(List<DependencyValue> dependents)
		{
			const int EXPECTED_PARAMETER_COUNT = 2;
			
			if (dependents.Count < EXPECTED_PARAMETER_COUNT)
			{
				Logger.Error(string.Format("NormalDamageDependencyFunc received '{0}' params, but was expecting '{1}'", dependents.Count, EXPECTED_PARAMETER_COUNT));
				return -1;
			}
			
			DependencyStruct<double>		dmgPerTickDep			= dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier>		globalDamageModifierDep	= dependents[1] as DependencyStruct<Modifier>;
			
			// Same formula applied with the boss modifier, which already includes BaseDamage and
			// AllDamage buffs.
			Modifier modifier = globalDamageModifierDep.GetValue();
			modifier.Flat += dmgPerTickDep.GetValue();
			modifier.PercentCompounding 						*= mGame.GlobalDamageMult;
			
			modifier.PercentCompounding							*= mTickerInit.catData.damageMultiplier;
			
			double damagePerTick								= modifier.Result;
			
			return damagePerTick;
		}
		
		public double DamagePerStrikeForLevel_New(int level, bool allowBossDamage = true)
		{			
			// Returns boss damage when the first alive enemy of the current group is a Boss,
			// SuperBoss or HyperBoss and boss damage is allowed; otherwise normal damage.
			if(allowBossDamage)
			{
				if(PlayerInfo.Get.currentEnemyGroup != null && PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy != null)
				{
					if(PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.Boss || 
					   PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.SuperBoss ||
					   PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.HyperBoss)
					{
						return mBossDamage.GetValue();
					}
				}
			}
			return mNormalDamage.GetValue();
		} // End Normal Damage.
		
		public double DamagePerStrikeForLevelNotBoss()
		{
			double dps = mNormalDamage.GetValue();
			
			return dps;
		} // End Normal Damage.
		
		public double DamagePerStrikeForNextLevelNotBoss(PurchaseScaleMode scaleMode)
		{
			double dps = -1;
			
			// An unhandled scale mode logs and returns -1.
			switch (scaleMode)
			{
				case PurchaseScaleMode.x1: dps = mNormalDamageForNextLevelx1.GetValue(); break;
				case PurchaseScaleMode.x10: dps = mNormalDamageForNextLevelx10.GetValue(); break;
				case PurchaseScaleMode.xMax: dps = mNormalDamageForNextLevelxMax.GetValue(); break;
				default: Logger.Error("unhandled case " + scaleMode); break;
			} // End switch.
			
			return dps;
		} // End Normal Damage.
		
		public double DamagePerStrikeForLevelAllowBoss()
		{
			double dps = 0;
			bool boss = ShouldUseBossDamage();
			if(boss)
			{
				dps = mBossDamage.GetValue();
			}
			else
			{
				dps = mNormalDamage.GetValue();
			}
			
			return dps;
		} // End Boss Damage.
		
		bool ShouldUseBossDamage()
		{
			// True only when an enemy group exists and its first alive enemy is one of the three
			// boss types.
			if (PlayerInfo.Get.currentEnemyGroup != null)
			{
				EnemyInstance enemyInstance = PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy;
				if (enemyInstance != null)
				{
					if (enemyInstance.enemyType == EnemyType.Boss || 
						enemyInstance.enemyType == EnemyType.SuperBoss || 
						enemyInstance.enemyType == EnemyType.HyperBoss)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		public double CalcCritDPS
		{
			get
			{
				// Crit damage per second of crit charge time; see the critDPS cache for the same
				// division.
				double critDPS = CalcCritDamage / CritDuration;
				return critDPS;
			}
		} // End CalcCritDPSautoClick.
		
		public double CritDPSDamageConsiderDeath
		{
			get
			{
				//For cats with 0 normal damage, the question of death doesn't matter because the crit DPS will still remain zero.
				return (IsDead ? 0 : CalcCritDPS);
			}
		} // End DPSDamage.
		
		
		
		public double CalcCritMod
		{
			get
			{
				// Also stores the multiplier in mCachedCritMod; the Result itself comes from the
				// cached modifier.
				mCachedCritMod = cachedCritMuliplierModifer.GetValue().Result;
				return mCachedCritMod;
			}
		} // End CalcCritMod.
		
		public double CalcCritDamage
		{
			get
			{
				return critDamage.GetValue();
			}
		} // End CalcCritDamage.
		
		public double CalcSuperCritDamage
		{
			get
			{
				return superCritDamage.GetValue();
			} 
		} // End CalcSuperCritDamage.
		
		/// <summary>
		/// Normal damage depends on which boss the player is faceing, because a cat might want to deal better against regular opponents.
		/// </summary>
		public double NormalDamage			// Not Boss Damage.
		{
			// Returns boss damage whenever a boss leads the current group, so every DPS and
			// multiplier figure built on this property follows that switch.
			get
			{
				double damagePerStrike = DamagePerStrikeForLevelAllowBoss();
				return damagePerStrike;
			}
		} // End DamageAmountForLevel.
		
		public void ForceRebuildNormalDamage()
		{
			// Forces the normal damage node to rebuild, dirties every lazy value and empties the
			// aggregated-modifier cache, so all later reads start fresh.
			mNormalDamage.ForceRebuild();
			normalAttackDuration.SetDirty();
			critAttackDuration.SetDirty();
			critDamage.SetDirty();
			superCritDamage.SetDirty();
			idleDPS.SetDirty();
			critDPS.SetDirty();
			baseDamage.SetDirty();
			cachedAggregatedModifiers.Clear();
		} // End ForceRefreshNormalDamage().
		
		public void RefreshBonusArt()
		{
		}
		
		/// <summary>
		/// Any nonpermanent effects this cat is responsible for should be cleared before this is called.
		/// </summary>
		public void Reset(DateTime now)
		{
			// Re-fetches the save by slot id, so the ticker follows whichever save now backs the
			// slot, then recomputes costs, outputs and level-dependent state with a full cache
			// rebuild.
			mTickerSave = PlayerInfo.Get.FindTickerSave(mCurrSlot.thisCatSlotID);
			ResetAttackDurations();
			
			UpdateAllScaleCosts(false);
			
			UpdateTickerOutput();
			
			mPreviouslyManaged = false;

			PerformLevelChangeUpdates(true, false);	
		}
		
		///////////////////////////////////////////////////////////////////////////////
		// Deferred queries so the expensive random checks only run when an attack actually fires.
		private delegate bool SlowBoolQuery();
		
		/// <summary>
		/// CritHitAttack fires one discrete attack; IdleTimeMultiAttack credits elapsed time at a
		/// DPS rate and is used for away calculations.
		/// </summary>
		private enum AttackType
		{
			IdleTimeMultiAttack = 0,
			CritHitAttack = 1,
		}
		
		private bool SlowQuery_ResetCritTimer()
		{
			// Check if this crit resets timer.
			Modifier resetCritTimeMod = GetAggregatedModifier("ChanceCritReset");
			// True when the roll exceeds the chance. With a result of 0.25, a roll of 0.6 returns
			// true, which takes the HandleClick path, and a roll of 0.1 returns false, so only the
			// crit animation time has to pass again.
			bool critResetsTimer = KoRandomizer.NextDouble() > resetCritTimeMod.Result;
			
			return critResetsTimer;
		}
		
		private bool SlowQuery_ChanceOfSuperCrit()
		{
			// Check if this crit chances to do more damage.
			Modifier chanceSuperCritMod = GetAggregatedModifier("ChanceSuperCrit");
			
			// SuperCritChance between [0 .. 1];
			chanceSuperCritMod.Flat += mTickerInit.catData.superCritChance / 100f;

			// The cat's superCritChance is stored as a percentage, so 5 adds 0.05 to the flat
			// chance before the roll.
			if (KoRandomizer.NextDouble() < chanceSuperCritMod.Result)
			{
				// Critical hit!
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Fixed answers used to force a branch: FALSE disables alt damage or the timer reset, and
		/// TRUE forces the HandleClick reset.
		/// </summary>
		private bool SlowQuery_TRUE()
		{
			return true;	
		}
		
		private bool SlowQuery_FALSE()
		{
			return false;	
		}
		
		///////////////////////////////////////////////////////////////////////////////
		
		public void CancelDamageFromAction(ActionID actionID)
		{
			mDamageDealer.CancelDamageFromAction(actionID);
		} // End of CancelDamageFromAction.
		
		private void PerformAction(ActionID actionID, DamageDealer damageDealer, IActionComplete onActionEnd)
		{
			// A missing game logs and skips. When cat animations are turned off, the UI is not
			// asked to play the action.
			if (this.mGame == null)
			{
				Logger.Error("mGame in NULL");
				return;
			}
			
			if (this.mGame.ShowCatAnimations)
			{
				mTickerUI.PerformAction(actionID, damageDealer, onActionEnd);
			} // End if.
		} // End of PerformAction.
		
		
		void CauseDamage(ActionID actionID, double damage)
		{
			// The profile carries the damage, the trample factor, the cat's name and the UI's
			// ready state, and must be set before PerformAction hands the dealer to the UI.
			mDamageDealer.SetDamageProfile(actionID, damage, mTrampleScaler, this.Name, mTickerUI.IsReady);
			
			PerformAction(actionID, mDamageDealer, this);

			switch (actionID)
			{
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
					KoSingletonManager<KoStatManager>.Get.IncrementStat("CRITS_PERFORMED", 1);
					// Any crit-family action ends the tutorial's free crit. CRITS_INVOKED counts
					// only player-initiated crits, not auto crits.
					mForceFreeCrit = false;
					// Keep track of if this crit was user-initiated
					if (actionID == ActionID.Crit || actionID == ActionID.SuperCrit)
					{
						KoSingletonManager<KoStatManager>.Get.IncrementStat("CRITS_INVOKED", 1);
					}
					
					if (ShouldRandomBuffHappen("ChanceKillCrit"))
					{
						KoEvents.DispatchEvent("abilityAutoKillOnCrit");
					}
					
					if(ShouldRandomBuffHappen("FreeBossTimerOnCritChance"))
					{
						float duration = mStaticVars.GetFloat("freeBossTimerSeconds");
						KoEvents.DispatchEvent("freezeBossTimer", duration);
					}
					
					// Crit gold uses the CritDropEnemyGold buffs times global Gold buffs, with the
					// compounding percentage scaled by the current group's gold. It is dropped
					// only when positive.
					Modifier gainMod = GetAggregatedModifier("CritDropEnemyGold");
					gainMod *= ModifierManager.Get.GetGlobalModifiers("Gold");
					gainMod.PercentCompounding *= PlayerInfo.Get.currentEnemyGroup.Gold;
					if(gainMod.Result > 0)
					{
						KoEvents.DispatchEvent("dropCurrency", gainMod, 1);
					}
				break;
			} // End switch.
			
		} // End of CauseDamage.
	
		void RecalcTrampleScaler()
		{
			// Cats without the Trample trait get 0. A trample cat with a scaler of 0 in its data
			// is logged and treated as 1. The cat's scaler replaces the Flat term of the
			// TrampleScaler buffs.
			if (mTickerInit.catData.HasTrait(ActorTrait.Trample))
			{
				float currentTrampleScaler = mTickerInit.catData.trampleScaler;
				if (currentTrampleScaler == 0)
				{
					Logger.Error(string.Format("{0} has a trample attack but a trample scaler of {1}. It's should be set to 1 if it has a trample skill, or more than zero if it doesn't have a trample skill.", mTickerInit.thisActorID, mTrampleScaler));
					currentTrampleScaler = 1;
				}
				Modifier resModifier = GetAggregatedModifier("TrampleScaler");
				resModifier.Flat = currentTrampleScaler;
				
				mTrampleScaler = resModifier.Result;
			}
			else
			{
				mTrampleScaler = 0;
			}
		} // End RecalcTrampleScaler().
		
		private void IncrementEnemyIndex()
		{
			// Advances the dealer to the next enemy; called once for each ENEMY_DIED event.
			mDamageDealer.EnemyIndex++;
		}
		
		// NOTE:  This is called from elsewhere to force a death state for the cat.
		public void UpdateDeathState(bool tendTowardsLife)
		{
			// Revive and Kill run inside this method, so re-entry is refused until the status has
			// been set.
			if(mAvoidRecursiveUpdateDeathState)
			{
				return;
			}
			mAvoidRecursiveUpdateDeathState = true;
			// A revive duration of 1 or less is raised to 60 before any comparison.
			if(mTickerSave.reviveDuration <= 1)
			{
				mTickerSave.reviveDuration = 60;
			}
			// Elsewhere external code may have changed the value in the ticker save to have it 
			// expire during this cycle or not.  Call update for whatever the right state is.
			
			// CatInstance now uses the health system instead of just checking DeathTime
			bool tickerDead = (DeathTime > 0);
			// Two death signals: the save's death timer and the cat's health. If they disagree,
			// tendTowardsLife decides which one wins.
			bool powerDead = (Cat.CurrentHealth <= 0);
          	if (tickerDead != powerDead)
			{
				if(tendTowardsLife)
				{
					Logger.Warning("DeathTime is " + DeathTime + " and Health is " + Cat.CurrentHealth + " which contradicts. reviveDuration=" + mTickerSave.reviveDuration + ". Reviving cat " + Name + ". Frame " + MainGameBehaviour.Get.mMainGame.Frame);
					
					Revive();
					
					tickerDead = false;
					powerDead = false;
				}
				else
				{
					Logger.Warning("DeathTime is " + DeathTime + " and Health is " + Cat.CurrentHealth + " which contradicts. reviveDuration=" + mTickerSave.reviveDuration + ". Killing cat " + Name + ". Frame " + MainGameBehaviour.Get.mMainGame.Frame);
					Kill();
					
					// After Kill, a running death timer counts only if the revive duration is
					// above 1; the result is logged if it still disagrees with health.
					tickerDead = DeathTime > 0 && mTickerSave.reviveDuration > 1;
					
					if (Cat != null)
					{
						powerDead = (Cat.CurrentHealth <= 0);
						
						if (tickerDead != powerDead)
						{
							Logger.Error("DeathTime is " + DeathTime + " and Health is " + Cat.CurrentHealth + " which STILL contradicts. reviveDuration=" + mTickerSave.reviveDuration + ". Killing cat " + Name + ". Frame " + MainGameBehaviour.Get.mMainGame.Frame);
						}
						
						if(powerDead == false && tickerDead == false)
						{
							Logger.Warning("CAT IS ALIVE AFTER KILL. DeathTime is " + DeathTime + " and Health is " + Cat.CurrentHealth + ". reviveDuration=" + mTickerSave.reviveDuration + ". cat " + Name + ". Frame " + MainGameBehaviour.Get.mMainGame.Frame);
						}	
					}
					else
					{
						Logger.Error("Ticker's catInstance is null");
					}
				}
            } // End if.
			
			// Either signal left standing marks the cat dead.
			if (powerDead || tickerDead)
			{
				LifeStatus = LifeStatus.Dead;
			}
			else
			{
				LifeStatus = LifeStatus.Alive;
			}
			
			mAvoidRecursiveUpdateDeathState = false;
		} // End UpdateDeathState().
		
		public double PowerTimerRemaining
		{
			get
			{
				// Power cooldown of 1800 seconds. Example: a power used 600 s ago leaves 1200,
				// floored and never below 0.
				int powerCooldown = 30 * 60;
				
				return Math.Max(0, Math.Floor(powerCooldown - (MainGame.GameNow - mTickerSave.lastTimePowerClicked).TotalSeconds));
			}
		}
		
		/// <summary>
		/// Per-frame driver. The crit track runs on the save's lastTimeClicked and the normal track
		/// on mNormalLastTimeClicked. Crits and normal attacks fire through CauseDamage, while away
		/// calculations add up both outputs into one ProduceDamage call.
		/// </summary>
		public void Update(DateTime now, PurchaseScaleMode scaleMode, bool performAwayCalculations, bool dogSpawned, double elapsedTime, bool roundRobin, Ticker prevTicker, Ticker nextTicker)
		{
			mFrameCounter++;
			
			mActionPerformedThisFrame = ActionID.None;
			ProfilerRef.Begin("Ticker1");
			
			UpdateLeafDependencyObjects();
			
			// IsDead is passed as tendTowardsLife. If the two death signals disagree, a cat
			// currently marked dead is revived and one marked alive is killed.
			UpdateDeathState(IsDead);
			
			bool addingCriticalFirstTouch = false;
			// The crit track runs when the save has been clicked, or when an auto crit clicker is
			// active and the cat may crit.
			bool hasAutoCritAct = mTickerSave.clicked || (HasAutoCritClicker && Cat.IsAllowedToCrit);
			
			// Death time, revive cost, duel state and timers are pushed only while the ticker is
			// visible.
			if (mTickerUI.IsTickerVisible)
			{
				double deathTime = this.DeathTime;
			
				if (mTickerUI.DeadTime != deathTime)
				{
					mTickerUI.DeadTime = deathTime;
				}
				
				if (this.DeathTime > 0)
				{
					if (mTickerUI.ReviveCost != mTickerSave.ReviveCost)
					{
						mTickerUI.ReviveCost = mTickerSave.ReviveCost;
					} // End if.
				}
				
				mTickerUI.IsInDuel = mGame.IsInOneVOne;
				mTickerUI.UpdatePowerTimer(PowerTimerRemaining);
				double permTime = 0;
				
				AbilityInstance abilityInstance = PlayerInfo.Get.GetAbilityInstanceForCat(mTickerSave.catInstance);
				if (PlayerInfo.Get.GetAbilityInstanceForCat(mTickerSave.catInstance) != null)
				{
					permTime = abilityInstance.SecondsCooldownRemaining;
				}
				
				mTickerUI.Timer = permTime;
			}
			
			// Both timers go down by the frame's elapsed seconds and can end below zero; the
			// checks treat any value at or below zero as expired.
			if (mFirstStrikeTimer > 0)
			{
				mFirstStrikeTimer -= (float)elapsedTime;
			}
			
			if(mImmunityTimer > 0)
			{
				mImmunityTimer -= (float)elapsedTime;
			}
			
			// On the frame an enemy appears, the first-strike timer resets and ChanceFirstStrike
			// is rolled. A hit on an active crit track holds attacks for the crit animation and
			// marks a first strike.
			if (!mDogSpawned && dogSpawned)
			{
				//Impending spawn
				mFirstStrikeTimer = 0;
				
				Modifier chanceOfFirstHitMod = GetAggregatedModifier("ChanceFirstStrike");
				if (hasAutoCritAct && KoRandomizer.NextDouble() <= chanceOfFirstHitMod.Result)
				{
					addingCriticalFirstTouch = true;
					mFirstStrikeTimer = mTickerUI.GetCritAnimDuration();
				}
			}
			
			//Accumulate damage
			double  damagePendingAccumulation 				= 0;
			
			RefreshBonusArt();
			
			// Stored after the edge check above, so the next frame compares against this one.
			mDogSpawned	 							= dogSpawned;
			
			if (performAwayCalculations)
				mAccomplishments.Clear();
			
			bool modelInit 		= (mTickerSave != null);
			
			// Reconnects the slot if it is missing, before any slot scalers are read.
			ConnectToSlot();
			
			if (modelInit)
			{
				// While dead the crit timer is pinned to now, so it starts from empty on revival.
				// Pending tap state and the tutorial's free crit are cleared.
				if (IsDead)
				{
					mTickerSave.lastTimeClicked	= now;
					ReadyForTapAction		= false;
					mPlayerHasClickedCrit		= false;
					
					mForceFreeCrit			= false;
				}
				
				mTickerUI.IsDead = IsDead;
				
				if (mTickerUI.IsTickerVisible == true)
				{
					UpdateAllScaleCosts();
				}
				
				bool isManaged 		= PlayerInfo.Get.IsManaged(mCurrSlot.thisCatSlotID);
				
				if (isManaged != mPreviouslyManaged)
				{
					mPreviouslyManaged 	= isManaged;
				}
				
				// A managed slot is clicked automatically the first time, which starts its crit
				// timer.
				if (isManaged && !mTickerSave.clicked) {
					mTickerSave.clicked = true;
					mTickerSave.lastTimeClicked = now;
				}
				
				// While paused, the timestamp moves forward by the frame time, so the crit timer
				// does not advance. Away calculations are exempt.
				if (PlayerInfo.Get.IsGamePaused == true && performAwayCalculations == false)
				{
					mTickerSave.lastTimeClicked += TimeSpan.FromSeconds(elapsedTime);
				}
				
				mTickerUI.ReviveCost = mTickerSave.ReviveCost;

				// DealTimedDamage sets this ref to false before it computes its own ready state.
				bool readyForTapActionParam = (ReadyForTapAction == true && mFirstStrikeTimer <= 0 && !IsDead);
				
				// Fire a crit directly.
				bool didCrit = false;
				
				double attackDuration = elapsedTime;

				double critDamage = CalcCritDamage;
				double superCritDamage = this.superCritDamage.GetValue();
				
				double output = 0;
				double idleDPS = this.idleDPS.GetValue();
				
				float critActualDuration = (float)critAttackDuration.GetValue();
				float critAnimDuration = mTickerUI.GetCritAnimDuration();
				
				// Default crit behaviour: roll for a timer reset and for a super crit.
				SlowBoolQuery shouldResetCritTimerFunction = SlowQuery_ResetCritTimer;
				SlowBoolQuery shouldDoSuperCrit = SlowQuery_ChanceOfSuperCrit;
				
				// A first strike deals plain crit damage and only needs the crit animation time to
				// recharge.
				if (addingCriticalFirstTouch)
				{
					shouldResetCritTimerFunction = SlowQuery_FALSE;
					shouldDoSuperCrit = SlowQuery_FALSE;
				}
				
				// Crit track. The return value is the signed time left before the next crit, or -1
				// when the track did not run.
				double timer = DealTimedDamage(ref mTickerSave.clicked,
												ref mTickerSave.lastTimeClicked,
												ref output,
												ref readyForTapActionParam,
												out didCrit,
												hasAutoCritAct,
												now,
												attackDuration,
												critDamage,
												superCritDamage,
												shouldDoSuperCrit,
												idleDPS,
												critActualDuration,
												shouldResetCritTimerFunction,
												critAnimDuration,
												isManaged,
												performAwayCalculations,
												dogSpawned,
												(addingCriticalFirstTouch || mPlayerHasClickedCrit || (HasAutoCritClicker && Cat.IsAllowedToCrit)),
												(HasAutoCritClicker && Cat.IsAllowedToCrit));
				
				// Healers become tap-ready once a full crit duration has passed since the last
				// heal.
				if(Cat.IsAllowedToHeal)
				{
					if ((now - mTickerSave.lastTimeClicked).Duration().TotalSeconds >= critActualDuration)
					{
						readyForTapActionParam = true;
					}
				}
				
				// During away calculations the crit output joins the pending total; otherwise a
				// fired crit is queued for the block below.
				if (performAwayCalculations)
				{
					damagePendingAccumulation += output;
				}
				else if (didCrit)
				{
					mNextAttackIsCrit = true;
				}
				
				if(mNextAttackIsCrit)
				{
					mNextAttackIsCrit = false;
					
					if(mTickerSave.catInstance.IsAllowedToCrit)
					{
						//If the damage differs from the critDamage then we know this was a super crit
						bool isSuperCrit = output != critDamage;
						// A crit restarts the normal attack timer.
						mNormalLastTimeClicked = MainGame.GameNow;
						//Critical strike earned.
						if (HasAutoCritClicker)
						{
							CauseDamage((isSuperCrit ? ActionID.AutoSuperCrit : ActionID.AutoCrit), output);
						}
						else if (addingCriticalFirstTouch)
						{
							CauseDamage(ActionID.FirstStrike, output);
						}
						else
						{
							CauseDamage((isSuperCrit ? ActionID.SuperCrit : ActionID.Crit), output);
						}
						
						
						mPlayerHasClickedCrit = false;
						
						// Every fired crit restarts the overclock window with the current
						// CritOverclock duration.
						Modifier critOverClock = GetAggregatedModifier("CritOverclock");
						
						mCritOverclockDuration = critOverClock.Result;
						mCritOverclockElapsed = 0;
					} // End if.
				}
				
				// The setter also updates the UI's ready indicator.
				ReadyForTapAction = (readyForTapActionParam  || mForceFreeCrit);
				
				// When someone is healed, the heal timer restarts. When no cat needs healing, the
				// timer stays full and the heal is tried again next frame.
				if(mPlayerHasClickedHeal || HasAutoHealClicker)
				{
					if(Cat.IsAllowedToHeal && readyForTapActionParam)
					{
						mPlayerHasClickedHeal = false;
						if(HealAffectedCats())
						{
							//The idea is that as long as we are actually healing someone we reset the timer
							//This way either we can wait for a cat to finish taking damage to heal back up
							//or if we don't have anyone in range we can still heal back up
							mTickerSave.lastTimeClicked = now;
						}
					}
				}
				
				// Example: 3 s left of a 10 s crit duration shows 0.3 progress. A non-positive or
				// -1 timer, or a cat that cannot crit, shows a full bar with an unbounded
				// remaining time.
				if (timer > 0 && mTickerSave.catInstance.IsAllowedToCrit)
				{
					mTickerUI.TimeRemaining 	= timer;
					
					if (mTickerUI.IsTickerVisible)
					{
						float outputProgress = Mathf.Max(0, (float)(timer / critAttackDuration.GetValue()));
						
						if(!Mathf.Approximately(mTickerUI.OutputProgress, outputProgress))
						{
							mTickerUI.OutputProgress 	= outputProgress;
						}
					}
				}
				else
				{
					mTickerUI.TimeRemaining 	= double.MaxValue;
					mTickerUI.OutputProgress 	= 1.0f;
				}
				
				// Normal track setup. Its clicked flag is a local that stays true, and
				// playerHasClicked is forced true, so normal attacks never hold once an enemy is
				// present. Reset query TRUE with managed true keeps the overflow; for example, a
				// 1.0 s attack after 1.3 s carries 0.3 s over.
				bool modelIsAllowedToAttackForDamage = true;
				readyForTapActionParam = true;
				bool readyForNormalAttack = mFirstStrikeTimer <= 0 && !IsDead;
				bool normalAttackManaged = true;
				double normalAttackOutput = 0;
				
				// Back to calculating idle attack damage output.  
				double normalDamage = this.NormalDamage;
				
				// Diagnostic only: zero damage while running, for a cat whose data has non-zero
				// damage.
				if (normalDamage == 0 && PlayerInfo.Get.IsGamePaused == false && mTickerInit.normalDamage != 0)
				{
					Logger.Error("Damage is zero even though time isn't stopped. DmgTick=" + DPSDamage + " duration=" + NormalAttackDuration + " IsDead=" + IsDead + " timeStop=" + PlayerInfo.Get.IsGamePaused + " lvl=" + Level);
				}
				
				DealTimedDamage( 	ref modelIsAllowedToAttackForDamage, 
									ref mNormalLastTimeClicked, 
									ref normalAttackOutput, 
									ref readyForTapActionParam, 
									out didCrit, 
									readyForNormalAttack, 
									now, 
									elapsedTime, 
									normalDamage, 
									0, 
									SlowQuery_FALSE, 
									this.idleDPS.GetValue(), 
									(float)normalAttackDuration.GetValue(),
									SlowQuery_TRUE, 
									0, 
									normalAttackManaged, 
									performAwayCalculations, 
									dogSpawned, 
									readyForTapActionParam,
									modelIsAllowedToAttackForDamage);
				
				// On this track didCrit means a normal attack fired. Away calculations never fire
				// one, so their output is added to the pending total instead.
				if (didCrit)
				{
					CauseDamage(ActionID.NormalAttack, normalAttackOutput);
				}
				else
				{
					if (performAwayCalculations)
					{
						damagePendingAccumulation += normalAttackOutput;
					}
				}
				
				// Cost refresh also runs on the round-robin frame for hidden tickers.
				// UpdateAllScaleCosts only recomputes when the balance changed.
				if (mTickerUI.IsTickerVisible || roundRobin)
				{
					UpdateAllScaleCosts();
				}
				if (mTickerUI.IsTickerVisible)
				{
					UpdateTickerOutput();
				}
			} // End if (modelInit).
			
			// Away damage reaches the enemies as a single hit that picks new targets.
			if (damagePendingAccumulation > 0)
			{
				ProduceDamage(damagePendingAccumulation, null, true);
			}
			
			
			// Check the damage dealing logic.
			mDamageDealer.Update((float)elapsedTime);
			
			if (DebugCheckDamage)
			{
				// One-shot check: the card's damage value scaled by the current base modifier must
				// match deployed per-strike damage within 0.01. Level or star gains explain a
				// mismatch; otherwise it is logged as an error.
				if (DebugManager.DamageValueOnCard >= 0)
				{
					Modifier baseModifier = cachedDamageModifier.GetValue();
					
					baseModifier.Flat = DebugManager.DamageValueOnCard;
					
					double damageValueOnCard						= baseModifier.Result;
					
					double damagePerStrike 							= this.NormalDamage;
									
					// Anomalies can exist here if the cat leveled up since this is new code. 
					if (Math.Abs(damagePerStrike - damageValueOnCard) > 0.01)
					{
						
						//Try to eliminate the reasons causing the discrepency.
						if (this.Level > 1)
						{
							Logger.Info(string.Format("<b>{0}</b> increased in level when deployed", GetTickerInit().thisActorID));
						}	
						else if (this.mTickerSave.catInstance.ExtraStars > 0)
						{
							Logger.Info(string.Format("<b>{0}</b> increased in stars when deployed", GetTickerInit().thisActorID));
						}
						else
						{
							Logger.Error(string.Format("<b>{0}</b> had {1} on the card {2} with buffs, but is {3} when deployed with {4}\nTurn on DAMAGE_REPORT for more details", GetTickerInit().thisActorID, DebugManager.DamageValueOnCard, damageValueOnCard, damagePerStrike, baseModifier));
						}
					}
					else
					{
						Logger.Info(string.Format("<b>{0}</b> had {1} on the card {2} with buffs, and is {3} when deployed with {4}", GetTickerInit().thisActorID, DebugManager.DamageValueOnCard, damageValueOnCard, damagePerStrike, baseModifier));
					}
					
					DebugManager.DamageValueOnCard = -1;
					DebugCheckDamage = false;
				}
			}
			
			ProfilerRef.End();
		} // End method Update().
		
		bool HealAffectedCats()
		{
			// Candidates are alive, injured close cats first; then, for a global heal buff, every
			// alive, injured cat with the target trait (All matches every cat), without
			// duplicates.
			List<Ticker> healCandidates = new List<Ticker>();
			
			// Specific adjacents first.
			for(int i = 0; i < closeCats.Count; i++)
			{
				Ticker ticker = closeCats[i].ticker;
				if(ticker.IsDead == false && ticker.Cat.CurrentHealth < ticker.Cat.TotalHealth)
				{
					healCandidates.Add(closeCats[i].ticker);
				}
			}

			List<Ticker> allCats = MainGameBehaviour.Get.mMainGame.GetAllCats();
			
			bool selfBuff;
			bool globalBuff;
			ActorTrait globalBuffTrait;
			bool closeBuff;
			ActorTrait closeBuffTrait;
			
			CalcBuffTargets(out selfBuff, out globalBuff, out globalBuffTrait, out closeBuff, out closeBuffTrait);
			
			if(globalBuff)
			{
				for(int i = 0; i < allCats.Count; i++)
				{
					Ticker ticker = allCats[i];
					if(ticker.IsDead == false && ticker.Cat.CurrentHealth < ticker.Cat.TotalHealth && ((globalBuffTrait == ActorTrait.All) || ticker.HasTrait(globalBuffTrait)))
					{
						//Since we are adding everyone on top of the adjacency we need to be careful to limit double healing
						if(!healCandidates.Contains(ticker))
						{
							healCandidates.Add(ticker);
						}
					}
				}
			}
			
			// The static heal percentage is split evenly: 0.3 over three cats heals each by 0.1.
			// Returns true whenever any candidate exists, even if a later check skips one.
			if(healCandidates != null && healCandidates.Count > 0)
			{
				//For now we will just be dividing the amount in the hopes that we won't over utilize an affected cat
				float totalHealing = StaticVariables.Get.GetFloat("percentageOfMaxToHeal");
				float healingPerCat = totalHealing / healCandidates.Count;
				
				// Audit to identify cases where we have a big problem that we don't know anything about.
				for(int i = 0; i < healCandidates.Count; i++)
				{
					if(healCandidates[i].IsDead)
					{
						Logger.Error("Trying to heal a dead cat");
						continue;
					}
					
					if(healCandidates[i].Cat.CurrentHealth <= 0)
					{
						Logger.Error("Trying to heal a cat with 0 health");
						continue;
					}
					
					healCandidates[i].HealPercentage(healingPerCat);
				}
				
				return true;
			}
			
			return false;
		}
		
		private double PerformConstantDPS(bool recordAccomplishments, bool dogSpawned, double elapsedTime)
		{
			double damage = 0;
			// Returns 0 when accomplishments are being recorded or no enemy is spawned.
			bool alreadyDidCritLogic = recordAccomplishments;
			if (!alreadyDidCritLogic && dogSpawned)
			{
				double critOverPower = 0;
				// Example: overclock duration 5 s, crit DPS 100 and a 0.5 s frame give an extra
				// 10; with 40 DPS the frame deals (40 + 10) × 0.5 = 25. A zero duration adds
				// nothing.
				if(mCritOverclockElapsed < mCritOverclockDuration)
				{
					mCritOverclockElapsed += elapsedTime;
					critOverPower = elapsedTime / mCritOverclockDuration * critDPS.GetValue();
				}
				
				// Do the amount we've accumulated for "DPS."
				damage += (DPSDamageConsiderDeathAndTime + critOverPower) * (double)elapsedTime;
			}
			return damage;
		} // End of PerformConstantDPS.
		
		private double DealTimedDamage(ref bool clicked,
										ref DateTime lastTimeClicked,
										ref double outputThisUpdate,
										ref bool readyToAttack,
										out bool performAction,
										bool ready,
										DateTime now,
										double elapsedTime,
										double attackDamage,
										double altAttackDamage,
										SlowBoolQuery chanceOfAltAttackDamage,
										double idleDPS,
										float tickerDuration,
										SlowBoolQuery slowQueryResetTimer,
										float critAnimDuration,
										bool managed,
										bool performAwayCalculations,
										bool dogSpawned,
										bool playerHasClicked,
										bool hasAutoClicker)
		{
			// Shared timer for both tracks. It returns -1 unless ready and either unpaused or in
			// away calculations; otherwise it returns the signed seconds left. It fires at most
			// one CritHitAttack per call, or credits idle DPS during away calculations.
			ProfilerRef.Begin("DealTimedDamage()");
			
			// Both outputs start cleared, so callers only see ready or fired states set during
			// this call.
			readyToAttack = false;
			double durationDebugTimeForClicker = -1;
			performAction = false;
			
			if (ready == true)
			{
				// This is The Primary condition.
				if (PlayerInfo.Get.IsGamePaused == false || performAwayCalculations)
				{
					// How long has it been since the last time we attacked?
					double duration = (now - lastTimeClicked).Duration().TotalSeconds;
					
					// Hold the attack just short of firing while there is no enemy or no player input yet.
					bool holdAttack = true;
					// Away calculations never hold. With no enemy the attack holds; with an enemy
					// it is released only by a click, a first strike or an auto clicker.
					if (performAwayCalculations)
					{
						holdAttack = false;
					}
					else if (!dogSpawned)
					{
						holdAttack = true;
					}
					else if (playerHasClicked)
					{
						holdAttack = false;
					}
					
					// A held attack is parked 1 ms short of firing. Example: 12 s elapsed on a 10
					// s timer moves lastTimeClicked to 9.999 s ago and reports the track as ready
					// for a tap.
					if (holdAttack && duration >= tickerDuration)
					{
						duration = tickerDuration - 0.001f;
						TimeSpan heldOffset = new TimeSpan(0, 0, 0, 0, (int)(duration * 1000));
						lastTimeClicked = now.Subtract(heldOffset);
						readyToAttack = true;
					}
					
					// Fires once the elapsed time reaches the track's duration. A held attack
					// never reaches this point, because it was clamped just below.
					if (duration >= tickerDuration)
					{
						AttackType 				currentAttackType = AttackType.CritHitAttack;
						
						if (performAwayCalculations)
						{
							currentAttackType		= AttackType.IdleTimeMultiAttack;
						}
						
						switch (currentAttackType)
						{
							case AttackType.CritHitAttack:
								double critDmgResult = ApplyCritAttack(out performAction, 
																		ref readyToAttack,
																		ref duration,
																		ref lastTimeClicked,
																		ref clicked,
																		now,
																		tickerDuration,
																		hasAutoClicker,
																		managed,
																		slowQueryResetTimer,
																		critAnimDuration,
																		attackDamage,
																		altAttackDamage,
																		chanceOfAltAttackDamage);
								outputThisUpdate += critDmgResult;
								break;
							case AttackType.IdleTimeMultiAttack:
								outputThisUpdate += ApplyIdleTimeMultiAttack(ref clicked, 
																				ref duration,
																				ref lastTimeClicked,
																				now,
																				elapsedTime,
																				tickerDuration,
																				hasAutoClicker,
																				idleDPS);
								break;
							default:
								// Only the two listed attack types reach here.
								throw new NotImplementedException("unknown case " + currentAttackType);
						}
					}
					
					// Signed time remaining until the next attack.
					durationDebugTimeForClicker = (tickerDuration - duration);
				}
			}
			
			ProfilerRef.End();
			return durationDebugTimeForClicker;
		} // End DealTimedDamage.
		
		public void FirstStrikeOccurred()
		{
		}
		
		public double CalcIdleDPS(bool ignoreAutoCrit)
		{
			double idleDps = DPSDamage;
			
			// The auto-crit DPS is added only when asked for, an auto clicker is present and the
			// cat may crit.
			if (!ignoreAutoCrit && HasAutoCritClicker && Cat.IsAllowedToCrit)
			{
				idleDps += critDPS.GetValue();
			}
			
			return idleDps;
		} // End CalcIdleDPS.
		
		private static double ApplyIdleTimeMultiAttack(ref bool clicked, ref double duration, ref DateTime lastTimeClicked, DateTime now, double elapsedTime, double tickerDuration, bool hasAutoClicker, double idleDPS)
		{
			// Idle time pays elapsed × idleDPS. With an auto clicker, whole timer cycles are
			// consumed and the remainder is kept; for example, 25 s on a 10 s timer leaves 5 s, so
			// lastTimeClicked becomes 5 s ago.
			float numTimesTickerOver = hasAutoClicker ? (float)Math.Floor(duration / tickerDuration) : 0;
			
			// Flat rate.
			double outputThisUpdate = elapsedTime * idleDPS;
			
			if (hasAutoClicker)
			{
				HandleClick(hasAutoClicker, ref clicked, ref duration, ref lastTimeClicked, now, tickerDuration, numTimesTickerOver);
			}
			
			return outputThisUpdate;
		} // End of ApplyIdleTimeMultiAttack.
		
		private static double ApplyCritAttack(out bool performAction, 
												ref bool readyToAttack,
												ref double duration, 
												ref DateTime lastTimeClicked, 
												ref bool clicked, 
												DateTime now, 
												double tickerDuration, 
												bool hasAutoClicker, 
												bool managed, 
												SlowBoolQuery slowQueryResetTimer,
												float critAnimDuration,
												double attackDamage, 
												double altAttackDamage, 
												SlowBoolQuery chanceOfAltDamage)
		{
			double outputForUpdate 		= 0;
			performAction 		= false;
			
			// Skip the attack when the damage already pending covers the enemy's hit points.
			bool pendingDamageCoversEnemy = PlayerInfo.Get.DamageCurrency >= MainGameBehaviour.Get.mMainGame.CalcEnemyHitPoints();
			if (!pendingDamageCoversEnemy)
			{
				performAction 	= true;
				outputForUpdate		+= chanceOfAltDamage.Invoke() ? altAttackDamage : attackDamage;
				
				// We will re-check ready to tell if we are staying ready to attack or not.
				readyToAttack = false;
				
				// Reset path: HandleClick with one cycle. A managed slot keeps the overflow past
				// one duration. An unmanaged one has its duration zeroed and its clicked flag
				// cleared, which stops a crit track driven only by that flag.
				if (slowQueryResetTimer.Invoke())
				{
					//Odd setting of the duration for the purposes of finding the lastTimeClick
					HandleClick(managed, ref clicked, ref duration, ref lastTimeClicked, now, tickerDuration, 1);
				}
				else
				{
					//The ticker time only reduces by the critAnimDuration
					lastTimeClicked = now.AddMilliseconds((int)((tickerDuration - critAnimDuration) * -1000));
				}
			}
			
			return outputForUpdate;
		} // End of ApplyCritAttack.
		
		private static void HandleClick(bool managed, ref bool clicked, ref double duration, ref DateTime lastTimeClicked, DateTime now, double tickerDuration, float numTimesTickerOver)
		{
			// Unmanaged: the duration is zeroed and lastTimeClicked is left unchanged. Managed:
			// numTimesTickerOver durations are removed and lastTimeClicked is placed at now minus
			// the leftover.
			if (managed == false)
			{
				// You get no overflow!
				duration = 0;
			}
			else
			{
				// You get overflow!
				duration -= tickerDuration * numTimesTickerOver;
				lastTimeClicked = now.AddSeconds(-duration);
			}
			
			clicked = managed;
		} // End of HandleClick.
		
		internal void ConnectToSlot()
		{
			// Reconnects only when the slot is missing, a save exists and the save's slot is not
			// the Target slot.
			if ((mCurrSlot == null) && (null != mTickerSave) && (mTickerSave.catSlot != CatSlotID.Target))
			{
				mCurrSlot = mGame.FindCatSlot(mTickerSave.catSlot);
			}
		} // End of ConnectToSlot.
		
		public void SetLastActionTriggered(ActionID action)
		{	
			mActionPerformedThisFrame = action;
			
			// Perform something special for zero attacks. Lame sound plays.
			if (action == ActionID.ZeroDamageAttack)
			{
				mTickerUI.PerformZeroAttacks();
			}
		} // End SetLastActionTriggered().
		
		public ActionID GetLastActionTriggered() { return mActionPerformedThisFrame; }
		
		/// <summary>
		/// Only trigger 0 picks new targets; later triggers of the same action reuse the enemies
		/// hit before. Crit-family and zero-damage actions show damage numbers when enabled;
		/// unknown action ids throw.
		/// </summary>
		public void DamageAction(ActionID actionID, double damage, int triggerIndex)
		{
			ProduceDamage(damage, null, (triggerIndex == 0));
				
			switch(actionID)
			{
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.ZeroDamageAttack:
					if (mGame.ShowDamageNumbers)
					{
						mTickerUI.ShowDamageAmount(actionID, damage, triggerIndex);
					}
					
					break;
				
				case ActionID.FirstStrike:
					break;
					
				case ActionID.None:
				case ActionID.MissTimedAttackInput:
				case ActionID.HoldReadyForCrit:
				case ActionID.NormalAttack: break;
				default: throw new NotImplementedException("unknown case " + actionID);
			} // End switch.
		} // End of DamageAction.
		
		internal void ProduceDamage(double amount, string debugPrefix, bool newTargets = true)
		{
			// A non-empty prefix turns on a log line for this damage.
			if (!string.IsNullOrEmpty(debugPrefix)) Logger.Info(debugPrefix + this.mTickerInit.name + " is producing " + amount + ".");
			EnemyGroup cg = PlayerInfo.Get.currentEnemyGroup;
			
			if (cg == null)
			{
				return;
			} // End if.
			
			// Damage goes to the player's current group with the cat's preferred target and
			// faction scaler. It returns the set of enemies hit.
			HashSet<EnemyInstance> set = PlayerInfo.Get.DealDamage(amount, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, newTargets ? null : cachedAttackedEnemies);
			
			// Hit enemies are mapped to UI entries by their index in the group. If the group has
			// no UI entries, the cached target list from the previous call is kept.
			if (cg.ui.Count > 0)
			{
				mEnemiesTakingDamage.Clear();
				cachedAttackedEnemies.Clear();
				
				// Possibly prune who's damaged.
				for (int j = 0; j < cg.enemies.Count; j++)
				{
					EnemyInstance e = cg.enemies[j];
					if (set.Contains(e))
					{
						if (j < cg.ui.Count)
						{
							mEnemiesTakingDamage.Add(cg.ui[j]);
							cachedAttackedEnemies.Add(e);
						}
						else
						{
							Logger.Error(string.Format("Need UI index {0} but there are {1} entries", j, cg.ui.Count));
						}
					} // End if.
				} // End for.
				
				mTickerUI.SetDamagedEnemies(mEnemiesTakingDamage);
			} // End if.
		}
		
		bool CalcAndAwardExtraLevels(bool clearCache)
		{
			// The SlotLevel buffs' result is truncated to whole levels (3.7 gives 3). When it
			// differs from the saved extra levels, it is stored, level updates run, and the method
			// returns true.
			Modifier slotLevelModifier = GetAggregatedModifier("SlotLevel");
			
			bool performedLevelUpdate = false;
			
			if ((int)slotLevelModifier.Result != mTickerSave.extraLevels)
			{
				mTickerSave.extraLevels = (int)slotLevelModifier.Result;
				
				PerformLevelChangeUpdates(clearCache && !performedLevelUpdate, false);
				performedLevelUpdate = true;
			}
			return performedLevelUpdate;
		}
		
		/// <summary>
		/// There are 3 sources of Extra Stars: Global (prestige), Slot, Cat (nursery).
		/// This method is called when we stop dragging around the inventory and when
		/// we add a bonus to the cat with OnCatBought() to update both slot-based star buffs and nursery buffs;
		/// prestige is taken care of elsewhere.
		/// </summary>
		void CalcAndAwardExtraStars()
		{
			// Do a straight granting of the bonuses.
			Modifier slotLevelModifier = GetAggregatedModifier("CatStarIncrease");
			
			// Extra stars are capped so the boosted total cannot pass catMaxStars. With a max of 7
			// and 5 unboosted stars, a buff of 4 grants 2. No buff sets them back to 0.
			if ((int)slotLevelModifier.Result != 0)
			{
				int maxStars = mStaticVars.GetInt("catMaxStars");
				int maxAdditionalStars = maxStars - mTickerSave.catInstance.NumberOfUnboostedStars;
				
				mTickerSave.catInstance.ExtraStars = Math.Min((int)slotLevelModifier.Result, maxAdditionalStars);
			}
			else
			{
				mTickerSave.catInstance.ExtraStars = 0;
			}
		} // End of CalcAndAwardExtraStars.
		
		void OnUpdateDeathState(EventParamsInfo epi)
		{
			// Expects the TickerSave first and the bool second. The bool is forwarded as
			// tendTowardsLife.
			TickerSave 	save 	= epi.GetParameter<TickerSave>(0, null);
			bool 		dead	= epi.GetParameter<bool>(1, false);
			
			// See if we care about the CAT
			if(System.Object.ReferenceEquals(save, mTickerSave))
			{
				UpdateDeathState(dead);
			}
		}
		
		// Handle logic for cat ejection onto map.
		void OnStoppedDraggingCat(EventParamsInfo epi)
		{
			// Runs on every ticker after any drag, because a moved cat can change slot and
			// close-cat buffs. Extra levels come first, then stars, then a refresh without
			// clearing the cache.
			bool clearCache = true;
			
			CalcAndAwardExtraLevels(clearCache);
			
			CalcAndAwardExtraStars();
			
			PerformLevelChangeUpdates(false, false);	
		}
		
		public void ClickForProfit()
		{
			// Only the first click starts the crit track; later clicks do nothing here.
			bool slotIsInitialized = (null != mTickerSave);
			
			if (slotIsInitialized && mTickerSave.clicked == false)
			{
				mTickerSave.clicked = true;
				mTickerSave.lastTimeClicked = MainGame.GameNow;
			} // End if.
		} // End ClickForProfit.
		
		public void ClickForBonusPanel()
		{
			// Opens the slot popout with the slot, level, cat instance, slot id and this ticker.
			KoEvents.DispatchEvent("slot popout Open", mCurrSlot, Level, mTickerSave.catInstance, mCurrSlot.thisCatSlotID, this);
		} // End ClickForBonusPanel.
		
		public void ClickForCloseBonusPanel()
		{
			KoEvents.DispatchEvent("slot popout Close");
		} // End ClickForCloseBonusPanel.
		
		public void ClickForCatEject(out CatInstance ejectedCatInstance)
		{
			// Ejects the cat from this slot through the game.
			mGame.CatEject(mTickerSave.catSlot, true, false, true, out ejectedCatInstance);
		} // End ClickForCatEject.
		
		public void ClickToSelect()
		{
			mGame.SelectTickerAsActive(this);
		}  // End ClickToSelect.
		
		public void Moved(ActorPosition actorPos, float x, float y)
		{
			// CAT_MOVED carries the old and the new position, so it is sent before the save is
			// overwritten.
			if(mTickerSave.actorPos != actorPos)
			{
				KoEvents.DispatchEvent("CAT_MOVED", mTickerSave.actorPos, actorPos);
				mTickerSave.actorPos = actorPos;
			}
			
			mTickerSave.userOffsetX = x;
			mTickerSave.userOffsetY = y;
			
			mTickerUI.SetActorPos(actorPos, x, y, false);
			
			// Moving a cat cancels any remaining post-revive immunity.
			mImmunityTimer = 0;
		}
		
		public void RemoveFromSlot()
		{
			ShutDown();
		}
		
		/// <summary>
		/// This function returns the nextDPSDiff and the nextDamageDiff because the UI doesn't
		/// actually know the exact values. Just each of them are scaled in "per second" vs "per strike".
		/// </summary>
		/// <param name="nextDPSDiff">Next DPS diff.</param>
		/// <param name="nextDamageDiff">Next damage diff.</param>
		void CalcDamageDiffs(PurchaseScaleMode scaleMode, out double nextDPSDiff, out double nextDamageDiff)
		{
			// Predicts the gain from the next purchase in this scale mode. Owned damage and rate
			// bonuses enter both the current and the next modifiers. Unowned Self bonuses whose
			// levels fall in [current level, next level) enter only the next ones. The result is
			// divided by the current temporary BaseDamage and AllDamage multiplier.
			double thisDamage 		= this.DamagePerStrikeForLevelNotBoss();
			
			double nextDamage		= this.DamagePerStrikeForNextLevelNotBoss(scaleMode);
			
			
			int thisLevel = this.Level;
			
			int nextLevel = this.Level;
			
			switch (scaleMode)
			{
				// Unknown modes leave the next level equal to the current one.
				case PurchaseScaleMode.x1: nextLevel = mDepNextPurchaseLevelx1.GetValue(); break;
				case PurchaseScaleMode.x10: nextLevel = mDepNextPurchaseLevelx10.GetValue(); break;
				case PurchaseScaleMode.xMax: nextLevel = mDepNextPurchaseLevelxMax.GetValue(); break;
				default: Logger.Error("unknown case " + scaleMode); break;
			} // End switch.
			
			Modifier globalModifier = Modifier.Identity();
			Modifier globalNextModifier = Modifier.Identity();

			Modifier rateModifier = Modifier.Identity();

			Modifier rateNextModifier = Modifier.Identity();

			List<CatBonus> potentialBonuses = mTickerSave.catInstance.data.bonuses;
			
			// Buff effects counted as rate changes or as damage changes when a leading bonus is
			// included.
			List<string> rateStats = new List<string>()
			{
				"NormalAttackSpeed",
					"NormalAttackSpeedOffset",
					"Duration"
			};
			
			List<string> damageStats = new List<string>()
			{
				"BaseDamage",
					"AllDamage"
			};

			bool includingLeadingLevelBuffs = false;

			for(int i = 0; i < potentialBonuses.Count; i++)
			{
				CatBonus bonus = potentialBonuses[i];
				
				int bonusIndex = bonus.index;
				
				CatInstance.CatBonusOwnedState state = mTickerSave.catInstance.GetBonusIndexOwnedState(bonusIndex);
				
				//Calculate rate modifications
				if(state != CatInstance.CatBonusOwnedState.NotOwned)
				{
					// Boost data is looked up on first use and stored on the shared bonus object.
					if(bonus.boostData == null)
					{
						bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
					} // End if.
					
					if(bonus.boostData != null)
					{
						if(damageStats.Contains(bonus.boostData.effect))
						{
							StatBonus statBonus = bonus.ToStatBonus();

							ModifierManager.ApplyBonus(statBonus, ref globalModifier);
							ModifierManager.ApplyBonus(statBonus, ref globalNextModifier);
						}
						else if(rateStats.Contains(bonus.boostData.effect))
						{
							StatBonus statBonus = bonus.ToStatBonus();

							ModifierManager.ApplyBonus(statBonus, ref rateModifier);
							ModifierManager.ApplyBonus(statBonus, ref rateNextModifier);
						}
					} // End if.
					else
					{
						Logger.Error(string.Format("boostID={0} has null boostData", bonus.boostID));
					}
				}
				else
				{
					if(state == CatInstance.CatBonusOwnedState.NotOwned && bonus.level >= thisLevel && bonus.level < nextLevel && bonus.target == "Self")
					{
						if(bonus.boostData == null)
						{
							bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
						} // End if.
						
						if(bonus.boostData != null)
						{
							if(damageStats.Contains(bonus.boostData.effect))
							{
								StatBonus statBonus = bonus.ToStatBonus();

								ModifierManager.ApplyBonus(statBonus, ref globalNextModifier);
								
								includingLeadingLevelBuffs = true;
							}
							else if(rateStats.Contains(bonus.boostData.effect))
							{
								StatBonus statBonus = bonus.ToStatBonus();

								ModifierManager.ApplyBonus(statBonus, ref rateNextModifier);
								
								includingLeadingLevelBuffs = true;
							}
						} // End if.
						else
						{
							Logger.Error(string.Format("boostID={0} has null boostData", bonus.boostID));
						}
					}
				}
			} // End for.

			// Without leading bonuses the diff is the change in floored values. Example: 100.7 to
			// 120.2 damage with a 2 s attack gives a DPS diff of 60 − 50 = 10.
			double currentDamageFloored 			= Math.Floor(thisDamage);
			double nextDamageFloored 				= Math.Floor(nextDamage);
			
			double currentDpsFloored 				= Math.Floor(thisDamage / normalAttackDuration.GetValue());
			double nextDpsFloored 					= Math.Floor(nextDamage / normalAttackDuration.GetValue());
			
			//We will only include the future stats when the current time is between, that way it is closest to completely accurate
			if(includingLeadingLevelBuffs)
			{
				// Setting Flat to 1 makes each Result a bare multiplier, so the ratios compare the
				// buffs alone.
				rateNextModifier.Flat 				= 1;
				globalNextModifier.Flat 			= 1;
				
				rateModifier.Flat 					= 1;
				globalModifier.Flat 				= 1;
				
				// The rate ratio divides the damage ratio by the change in attack-duration buffs,
				// since longer durations lower DPS.
				double damageRatio 					= globalNextModifier.Result / globalModifier.Result;

				double rateRatio 					= damageRatio / (rateNextModifier.Result / rateModifier.Result);
				
				nextDPSDiff 						= (rateRatio * nextDpsFloored) - currentDpsFloored;
				
				nextDamageDiff 						= (damageRatio * nextDamageFloored) - currentDamageFloored;
			}
			else
			{
				nextDPSDiff 						= (nextDpsFloored - currentDpsFloored);
				
				nextDamageDiff 						= (nextDamageFloored - currentDamageFloored);
			}
			
			Modifier currentModifier 				= ModifierManager.Get.GetTempMods("BaseDamage");
            currentModifier *= ModifierManager.Get.GetTempMods("AllDamage");
			
			// The temporary multiplier is reduced to a bare factor and inverted, so diffs are
			// reported without temporary buffs.
			currentModifier.Flat = 1;
			
			double invertMod = 1 / currentModifier.Result;
			
			nextDPSDiff 			*= invertMod;
			nextDamageDiff 			*= invertMod;
		}  // End CalcDamageDiffs.
		
		
		CatBonus PurchaseUpgradesForLevel(List<CatBonus> bonuses, int level, bool inclusive)
		{
			CatBonus catBonus_AtCurrentLevel = null;
			
			// Inclusive raises the cut by one. At Level 20 with inclusive true, an unowned bonus
			// at 20 is bought, an owned one at 21 is kept and one at 22 is removed. Each purchase
			// sends its own "slot_upgraded".
			int inclusiveLevel = level + (inclusive ? 1 : 0);
			
			for (int i = 0; i < bonuses.Count; i++)
			{
				CatBonus bonus = bonuses[i];
				int bonusLevel = bonus.level;
				CatInstance.CatBonusOwnedState state = mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index);
				
				//If it is not already purchased and the level is not greater
				if(state == CatInstance.CatBonusOwnedState.NotOwned && bonusLevel < inclusiveLevel)
				{
					PurchaseUpgrade(bonus, false);
					
					KoEvents.DispatchEvent("slot_upgraded");
				}
				else if(state != CatInstance.CatBonusOwnedState.NotOwned && bonusLevel > inclusiveLevel)
				{
					mTickerSave.catInstance.RemoveUpgrade(bonus);
				}
					
				//Set the cat bonus at current level
				if (state == CatInstance.CatBonusOwnedState.NotOwned && bonusLevel == level)
				{
					catBonus_AtCurrentLevel = bonus;
				} // End if.
			} // End for.
			
			return catBonus_AtCurrentLevel;
		}
		
		void UpdatePurchaseCosts(CatBonus bonus)
		{
			// With all tabs, each button's enabled state and price come from the current scalars
			// and costs. With only x1, its level count is 1 when affordable, 0 otherwise, and the
			// other tabs get zeros.
			if(mNeedsAllPurchaseScales)
			{
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1, IsPurchaseButtonEnabled(PurchaseScaleMode.x1, bonus));
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x10, IsPurchaseButtonEnabled(PurchaseScaleMode.x10, bonus));
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.xMax, IsPurchaseButtonEnabled(PurchaseScaleMode.xMax, bonus));
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.x1, mUpgradeCosts[PurchaseScaleMode.x1], mCappedUpgradeScalar[PurchaseScaleMode.x1], true);
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.x10, mUpgradeCosts[PurchaseScaleMode.x10], mCappedUpgradeScalar[PurchaseScaleMode.x10], true);
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.xMax, mUpgradeCosts[PurchaseScaleMode.xMax], mCappedUpgradeScalar[PurchaseScaleMode.xMax], true);
			}
			else
			{
				bool buttonEnabled = IsPurchaseButtonEnabled(PurchaseScaleMode.x1, bonus);
				
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1, buttonEnabled);
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.x1, mUpgradeCosts[PurchaseScaleMode.x1], buttonEnabled ? 1 : 0, false);
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.x10, mUpgradeCosts[PurchaseScaleMode.x10], 0, false);
				UpdateNextPurchaseCost				(mTickerUI, bonus, PurchaseScaleMode.xMax, mUpgradeCosts[PurchaseScaleMode.xMax], 0, false);
			}
		}
		
		void PerformLevelChangeUpdates(bool clearCache, bool inclusive)
		{

            // The full rebuild only runs when clearCache is true; otherwise the caches are merely
            // dirtied.
            UpdateCachedDamageValues(clearCache ? ModifierChangedEvent.RebuildEverything : ModifierChangedEvent.NoChange);
               
            KoEvents.DispatchEvent("catLevelUp", mTickerSave.catInstance, mCurrSlot.thisCatSlotID, Level, true);
			
			// Same MaxLevel clamp as in the constructor, since extra levels can exceed it.
			mTickerUI.Level = (Level > mTickerSave.catInstance.MaxLevel ? mTickerSave.catInstance.MaxLevel : Level);
			
			RefreshBonusArt();
			
			// Bonuses are synced to the new level before costs are priced, so the button shows any
			// bonus now at the current level.
			CatBonus catBonus_AtCurrentLevel = PurchaseUpgradesForLevel(mTickerSave.catInstance.data.bonuses, Level, inclusive);
			
			UpdatePurchaseCosts(catBonus_AtCurrentLevel);

			// Star changes also change MaxLevel, so both are refreshed together.
			if(Stars > mTickerUI.Stars || Stars < mTickerUI.Stars)
			{
				mTickerUI.Stars = this.Stars;
				mTickerUI.MaxLevel = this.mTickerSave.catInstance.MaxLevel;
			}
		
			double damageDiff;
			double nextDamageDiff;

			CalcDamageDiffs(PurchaseScaleMode.x1, out damageDiff, out nextDamageDiff);
			
			mTickerUI.NormalDamage = NormalDamage;
			
			mTickerUI.CritDamage = critDamage.GetValue();
			
			mTickerUI.NormalDPS = DPSDamage;
				
			mTickerUI.MaxHealth = Cat.TotalHealth;
			mTickerUI.CurrHealth = Cat.CurrentHealth;
			
			mTickerUI.SetDPSDiff(PurchaseScaleMode.x1, 		damageDiff);
	
			if (mNeedsAllPurchaseScales)
			{
				CalcDamageDiffs(PurchaseScaleMode.x10, out damageDiff, out nextDamageDiff);
				mTickerUI.SetDPSDiff(PurchaseScaleMode.x10, 	damageDiff);
				
				
				CalcDamageDiffs(PurchaseScaleMode.xMax, out damageDiff, out nextDamageDiff);
				mTickerUI.SetDPSDiff(PurchaseScaleMode.xMax, 	damageDiff);	
			}
				
			// Base durations are reloaded from TickerInit; the duration caches were dirtied above.
			ResetAttackDurations();
			
			// Forced, because the level changed even if the balance did not.
			UpdateAllScaleCosts(true);
			
			// Raises MAX_CAT_LEVEL only when the new level is greater than the stored value.
			KoEvents.DispatchEvent("SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_CAT_LEVEL", Convert.ToDouble(Level));
			
			// Are any of the bonus piggy banks active?
			List<int> bonusArt = new List<int>();
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				bonusArt.Add(0);
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
				{
					bonusArt[i] = 2;
				}
				else if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					bonusArt[i] = 1;
				}
			} // End for.
			

		} // End PerformLevelChangeUpdates().
		
		void UpdateNextPurchaseCost(ICatUI catUI, CatBonus bonus, PurchaseScaleMode scaleMode, double upgradeCost, int numLevels, bool scaleTabEnabled)
		{
			// Only the x1 tab switches to a pending bonus: it shows the bonus price and flags the
			// button as an upgrade.
			if (scaleMode == PurchaseScaleMode.x1)
			{
				if (bonus != null)
				{
					upgradeCost = GetBonusPurchaseCost(bonus);
					catUI.IsUpgrade = true;
				}
				else
				{
					catUI.IsUpgrade = false;
				}
			}
			
			catUI.SetUpgradeCost(scaleMode, upgradeCost, numLevels, scaleTabEnabled);
		}
		
		void OnEnemyDied(EventParamsInfo epi)
		{
			// This relies on the fact that we currently kill the enemies in a linear fashion as fast as possible.
			IncrementEnemyIndex();
		}
		
		/// <summary>
		/// Event that is dispatched when funds are earned.
		/// </summary>
		/// <param name="epi">Ignored.</param>
		void CheckUpgrades(EventParamsInfo epi)
		{
			// The flag is set if any bonus that can be bought now is affordable in soft currency,
			// priced against this ticker's slot.
			bool isAbilityAffordable = false;
			
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					double nextCost = GetBonusPurchaseCost(mTickerInit.catData.bonuses[i], mCurrSlot);
					if (PlayerInfo.Get.CanAfford(CurrencyType.Soft, nextCost))
					{
						isAbilityAffordable = true;
					} // End if.
				} // End if.
			} // End for.
			
			IsAbilityAffordable = isAbilityAffordable;
			
			mTickerUI.AbilityAffordable(isAbilityAffordable);
		} // End CheckUpgrades().
		
		public bool PurchaseUpgrade(CatBonus catBonus, bool useMoney)
		{
			// Purchases made without money cost 0. A purchase needs both affordability and a
			// successful change of owned state; only then is currency taken and events sent.
			double cost = (useMoney ? GetBonusPurchaseCost(catBonus) : 0);
			
			bool purchased = (PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost) == true) && (mTickerSave.catInstance.SetBonusIndexOwnedState(catBonus.index, CatInstance.CatBonusOwnedState.Owned) == true);
			
			if (purchased)
			{
				PlayerInfo.Get.SubtractCurrency(CurrencyType.Soft, -cost);
				KoEvents.DispatchEvent("catUpgraded", Cat, true);
				KoEvents.DispatchEvent("CAT_BUFF_PURCHASED", Cat.data.actorID, catBonus.boostID, cost);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Perform any logic that could potentially change a Ticker at its current level. Used for Level,
		/// ExtraLevel and Stars. Returns true when the purchase is deferred to the auto repeat.
		/// </summary>
		public bool ClickForUpgrade(PurchaseScaleMode scaleMode, bool autoRepeat)
		{
			// Returns true when a bonus purchase is left to the auto-repeat caller instead of
			// being done here.
			bool addingToAutoRepeat = false;
			mGame.ShowUpgradeIcons();
			mGlobalUI.CombatUI.DespawnCategory("Inventory");
			
			//Check if the next purchaseable level is a bonus
			bool inclusive = false;
			// This also grants missed lower bonuses and removes owned ones above the level, before
			// any decision is made.
			CatBonus bonus = PurchaseUpgradesForLevel(mTickerSave.catInstance.data.bonuses, Level, inclusive);
			
			// The bonus path applies at the soft cap with a bonus at this level, on the x1 tab or
			// when no levels remain below MaxLevel. Auto repeat only reports it.
			if (bonus != null && Level == GetSoftMaxLevel() && (scaleMode == PurchaseScaleMode.x1 || mTickerSave.catInstance.MaxLevel - Level == 0))
			{
				if(autoRepeat)
				{
					//This forces us into the upgrade code if we don't need to purchase the subsequent level
					addingToAutoRepeat = true;
				}
				else if(PurchaseUpgrade(bonus, true))
				{
					KoEvents.DispatchEvent("slot_upgraded");
					
					PerformLevelChangeUpdates(true, true);
					
					mTickerUI.UpgradePurchased();
				}
			}
			else
			{
				// Leveling path. The tab's total is multiplied by the slot scaler; the tab's
				// scalar gives how many levels to add, one RawLevel step at a time, stopping with
				// an error once Level passes GetMaxLevel.
				double cost = mUpgradeCosts[scaleMode] * SlotUpgradeScaler;
				
				if (PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost))
				{
					mGame.SubtractCurrency(CurrencyType.Soft, -cost);
					
					int scalar = mCappedUpgradeScalar[scaleMode];
					int levelsToProcess = scalar;
					
					KoEvents.DispatchEvent("INCREMENT_STAT", "TIMES_LEVELED", Convert.ToDouble(levelsToProcess));
					
					int maxLevel = GetMaxLevel();
					
					while (levelsToProcess-- > 0)
					{
						RawLevel++;
						
						if (Level > maxLevel)
						{
							Logger.Error(string.Format("trying to exceeded max level of {0} by {1}. scalar={2}", maxLevel, levelsToProcess + 1, scalar));
							break;
						} // End if.
					} // End while.
					
					//If it was used in multitude of quantitites check if we leveled up and if we did we should check if there is a crystal there to purchase
					if(scaleMode != PurchaseScaleMode.x1)
					{
						List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
						for (int i = 0; i < bonuses.Count; i++)
						{ 
							if (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned && bonuses[i].level == Level && Level == maxLevel)
							{
								PurchaseUpgrade(bonuses[i], false);
								
								KoEvents.DispatchEvent("slot_upgraded");
							}
						}// End for.
					}
					
					// Refreshes an open popout with the new level.
					KoEvents.DispatchEvent("ui_slot_popout_still_open", mCurrSlot, Level, mTickerSave.catInstance, mCurrSlot.thisCatSlotID, this);
		
					mFrameCounter++;
					// Full rebuild so damage, costs and bonus display match the new level.
					PerformLevelChangeUpdates(true, false);
					
					KoEvents.DispatchEvent("ui_damage_text", this);
				} // End if. (check for cost.)
			}
			
			// The bonus cache is refilled when empty; HasSlotBonuses reflects whether any
			// inventory bonuses exist for this cat.
			if(catBonuses.Count <= 0)
			{
				CacheCatBonuses();
			}
			
			int slotBonusesCount = 0;
			slotBonusesCount += catBonuses.Count;

			mTickerUI.HasSlotBonuses = !(slotBonusesCount == 0);
			
			return addingToAutoRepeat;
		} // End ClickForUpgrade.
		
		/// <summary>
		/// Perform any logic that could bring an instance of a ticker back to life.
		/// </summary>
		/// <param name="deductCurrency">If set to <c>true</c> the cat revival with charge the save game.</param>
		public void ClickForRevive(bool deductCurrency)
		{
			// Paid revives charge the revive cost in hard currency, never below 0, and record an
			// analytics attempt first. Both paths then call Revive.
			if (deductCurrency)
			{
				string analyticString = "revive_" + this.mTickerInit.thisActorID;
				double cost = mTickerSave.ReviveCost > 0 ? mTickerSave.ReviveCost : 0;
				
				AnalyticsManager.EconomyPurchaseAttempted(analyticString, "ClickForRevive", CurrencyType.Hard, cost);
				
				PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard, -cost, analyticString);
			}
			Revive();
		} // End ClickForRevive.
		
		public TickerInit GetTickerInit() { return mTickerInit; }
		
		/// <summary>
		/// Example: 2 hours becomes 7200 seconds.
		/// </summary>
		public void CheatAddHours(int numHours){CheatAddSeconds(60 * 60 * numHours);}
		public void CheatAddSeconds(float seconds)
		{
			// Only clicked or managed cats move. Every timestamp shifts back, so timers appear
			// further along. Overclock elapsed time advances, and the first-strike timer drops but
			// is never set above the crit animation length.
			bool slotInitialized = (mTickerSave != null);
			
			if (slotInitialized)
			{
				bool isManaged 		= PlayerInfo.Get.IsManaged(mTickerSave.catSlot);
			
				if (mTickerSave.clicked || isManaged)
				{
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimeClicked, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimePowerClicked, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimeDied, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.purchasedTime, -seconds);
					PlayerInfo.AdjustDateTime(ref mNormalLastTimeClicked, -seconds);
					
					mCritOverclockElapsed = Math.Max(0, mCritOverclockElapsed + seconds);
					
					mFirstStrikeTimer = Math.Min(mTickerUI.GetCritAnimDuration(), mFirstStrikeTimer - (float)seconds);
				} // End if.
			} // End if (slotInitialized).
		} // End if CheatAddSeconds (float seconds).
		
		public bool IsBonusPurchasable(int index)
		{
			// Defers to the cat instance for the bonus at this index.
			return mTickerSave.catInstance.CanPurchaseBonusIndex(index);
		}
		
		void UpdateTickerOutput()
		{
			ProfilerRef.Begin("UpdateOutput()");
			
			ProfilerRef.Begin("Getting ShouldUpdate");
			ProfilerRef.Begin("Checking HasCatBoost");
			// A refresh happens when the cat booster, the death-aware DPS or the crit DPS differs
			// from the values stored last time, and only while the game is not paused.
			bool checkLastCatBoostUsage = !(mLastCatBoostUsedForOutput == mGlobalUI.HasCatBooster);
			ProfilerRef.End();
			
			ProfilerRef.Begin("Checking normalDamageLasTick");
			bool checkLastDamageTick = !(mNormalDamageLastTick == this.DPSDamageConsiderDeath);
			ProfilerRef.End();
			
			ProfilerRef.Begin("Checking CritDPSLastTick");
			bool checkLastCritDPSTick = !(mCritDPSLastTick == critDPS.GetValue());
			ProfilerRef.End();
			
			bool shouldUpdate = checkLastCatBoostUsage || checkLastDamageTick || checkLastCritDPSTick;
			ProfilerRef.End();
			
			if (shouldUpdate && !PlayerInfo.Get.IsGamePaused)
			{
				ProfilerRef.Begin("Getting lastCatBoostUsedForOutput");
				mLastCatBoostUsedForOutput 	= mGlobalUI.HasCatBooster;
				ProfilerRef.End();
				
				ProfilerRef.Begin("Getting DPSDamageConsiderDeath");
				mNormalDamageLastTick = DPSDamageConsiderDeath;
				ProfilerRef.End();
				
				ProfilerRef.Begin("Getting CalcCritDPS");
				mCritDPSLastTick = critDPS.GetValue();
				ProfilerRef.End();
				
				ProfilerRef.Begin("Setting TickerUI.OutputAmount");
				ProfilerRef.End();
				
				ProfilerRef.Begin("CalcDamageDiffs");
				double damageDiff;
				double nextDamageDiff;
				// Diffs are computed before the cache rebuild below, so they use the values cached
				// before it.
				CalcDamageDiffs(PurchaseScaleMode.x1, out damageDiff, out nextDamageDiff);
				ProfilerRef.End();
				
				ProfilerRef.Begin("Setting TickerUI.NextDPSDiff");
				mTickerUI.SetDPSDiff(PurchaseScaleMode.x1, damageDiff);
				ProfilerRef.End();
				
				ProfilerRef.Begin("Setting TickerUI.NextNormalDamageDiff");
				ProfilerRef.End();
				
				if (mNeedsAllPurchaseScales)
				{
					ProfilerRef.Begin("Setting All Purchase Scales");
					
					CalcDamageDiffs(PurchaseScaleMode.x10, out damageDiff, out nextDamageDiff);
					mTickerUI.SetDPSDiff(PurchaseScaleMode.x10, damageDiff);
					
					CalcDamageDiffs(PurchaseScaleMode.xMax, out damageDiff, out nextDamageDiff);
					mTickerUI.SetDPSDiff(PurchaseScaleMode.xMax, damageDiff);
					
					ProfilerRef.End();
				}
				
				ProfilerRef.Begin("Updating Cached Damage Values");
				// After a change, every aggregated modifier is rebuilt and the other listeners are
				// asked to recompute this cat's damage text.
				UpdateCachedDamageValues(ModifierChangedEvent.RebuildEverything);
				ProfilerRef.End();
				
				ProfilerRef.Begin("Dispatching DAMAGE_TEXT Event");
				
				// Request the damage for this cat to be recalculated.
				KoEvents.DispatchEvent("ui_damage_text", this);
				ProfilerRef.End();
			}
			
			ProfilerRef.Begin("Setting TickerUI.NormalDamage");
			// Per-strike, crit and DPS numbers are pushed every call, whether or not a refresh
			// happened.
			mTickerUI.NormalDamage = NormalDamage;
			mTickerUI.CritDamage = critDamage.GetValue();
			
			mTickerUI.NormalDPS = DPSDamage;
			ProfilerRef.End();
			
			ProfilerRef.End();
		} // End UpdateOutput().
		
		/// <summary>
		/// Cycle through the level up chain and add all the relative levels together (for normal multi-upgrade purchases)
		/// </summary>
		/// <param name="scaleMode">Scale mode.</param>
		void CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode scaleMode)
		{
			// Sums the per-level costs from Level up to Level + n − 1, plus the price of every
			// bonus whose level is in (Level, Level + n]. With Level 10 and n = 10, bonuses at 15
			// and 20 count and one at 10 does not. The slot scaler is applied by callers.
			int numLevelsToAdvance = mCappedUpgradeScalar[scaleMode];
			
			double totalCost = 0;
			for(int i = 0; i < numLevelsToAdvance; i++)
			{
				totalCost += GetUpgradeCostAtLevel(i + Level);
			}

			for (int i = 0; i < mTickerSave.catInstance.data.bonuses.Count; i++)
			{
				if(Level < mTickerSave.catInstance.data.bonuses[i].level && Level + numLevelsToAdvance >= mTickerSave.catInstance.data.bonuses[i].level)
				{
					totalCost += GetBonusPurchaseCost(mTickerSave.catInstance.data.bonuses[i]);
				}
			}
			
			mUpgradeCosts[scaleMode] = totalCost;
		}
		
		void PushLastUpgradeValues()
		{
			// Also syncs bonus ownership as a side effect.
			CatBonus bonusAtCurrentLevel 	= GetBonusAtCurrentLevel();
			
			UpdatePurchaseCosts(bonusAtCurrentLevel);
		}
		
		void UpdateAllScaleCosts(bool force = false)
		{
			ProfilerRef.Begin("UpdateScaleMode");
			
			// Everything below is recomputed only when the balance changed or the caller forces
			// it.
			double currencyForTransactions = PlayerInfo.Get.SoftCurrency;
			
			bool needsInitialization = false;
			
			//It is possible that the nuber of levels changed between cycles so we will need to reinitialize everything
			if (currencyForTransactions != mLastFundsUsedForMaxCalc)
			{
				needsInitialization 		= true;
			}
			else if (force)
			{
				needsInitialization 		= true;
			}

			if (mUpgradeCosts.Count > 0)
			{
				mTickerUI.CanPerformTutorials = true;
			} // End if.
			
			if (needsInitialization)
			{
				mLastFundsUsedForMaxCalc = currencyForTransactions;
				
				// An unowned bonus at exactly the current level replaces the regular price. The
				// scan stops at the first bonus at or above Level, which relies on the bonuses
				// being in ascending level order.
				double regularCost = this.GetUpgradeCostAtLevel(Level);

				for (int sbi = 0, len = mTickerSave.catInstance.data.bonuses.Count; sbi < len; sbi++)
				{

					CatBonus bonus = mTickerSave.catInstance.data.bonuses[sbi];

					if (Level == bonus.level)
					{
						if (mTickerSave.catInstance.GetBonusIndexOwnedState(sbi) == CatInstance.CatBonusOwnedState.NotOwned)
						{
							// Bonus price is overridden permanently by the slot bonus it impacts instead of whatever this current level should be.
							regularCost = GetBonusPurchaseCost(bonus);
						}
						break;
					}
					else if (bonus.level > Level) {
						break;
					}
				}
				
				mUpgradeCosts[PurchaseScaleMode.x1] = regularCost;
                if (mNeedsAllPurchaseScales)
				{
                    mUpgradeCosts[PurchaseScaleMode.x10] = regularCost;
                    mUpgradeCosts[PurchaseScaleMode.xMax] = regularCost;
				}
				
				// Tabs are capped by the levels left to MaxLevel, so at the max every scalar is 0.
				int maxLevel = mTickerSave.catInstance.MaxLevel;
				int levelsToMaxLevel = maxLevel - Level;
				mCappedUpgradeScalar[PurchaseScaleMode.x1] = Math.Min(1, levelsToMaxLevel);
				
				if (mNeedsAllPurchaseScales)
				{
					mCappedUpgradeScalar[PurchaseScaleMode.x10] = Math.Min(10, levelsToMaxLevel);
					CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode.x10);
				
					// xMax is greedy. It starts from the first level's cost and keeps adding the
					// next level while the scaled total stays below the balance. Example: 100 per
					// level with 1000 held gives 9 levels for 900. IsPurchaseButtonEnabled checks
					// the final total is affordable.
					mCappedUpgradeScalar[PurchaseScaleMode.xMax] = Math.Min(1, levelsToMaxLevel);
					int checkingLevelOffsetX = 1;
					double xMaxTotal = mUpgradeCosts[PurchaseScaleMode.xMax];
					
					
					//This is used to find bonuses that we jump over in the x max upgrade cap
					int lastBonus = -1;
					
					// Finds the first bonus above Level + 1; the loop adds its price when the
					// level counter reaches it, then moves on to the next bonus.
					for (int sbi = 0, len = mTickerSave.catInstance.data.bonuses.Count; sbi < len; sbi++)
					{
						CatBonus bonus = mTickerSave.catInstance.data.bonuses[sbi];
						
						if(bonus.level > Level + 1)
						{
							lastBonus = sbi;
							break;
						}
					}
					
					// Keep scaling the purchase up.
					while(true)
					{
						int leveledToCalculate = Level + checkingLevelOffsetX;
						
						if (checkingLevelOffsetX < levelsToMaxLevel)
						{
							double additionalUpgradeCost = this.GetUpgradeCostAtLevel(leveledToCalculate);
							double bailCheck = xMaxTotal + additionalUpgradeCost;
							
							// Can we afford the sum total of this and all previous purchases?
							if((bailCheck * SlotUpgradeScaler) < currencyForTransactions)
							{
								xMaxTotal = bailCheck;
								checkingLevelOffsetX++;
							}
							else
							{
								break;
							}
						}
						
						leveledToCalculate = Level + checkingLevelOffsetX;
						double additionalBonusCost = 0;
						if(lastBonus >= 0)
						{
							CatBonus bonus = mTickerSave.catInstance.data.bonuses[lastBonus];
							if(leveledToCalculate == bonus.level)
							{
								additionalBonusCost = GetBonusPurchaseCost(bonus);
								if(++lastBonus == mTickerSave.catInstance.data.bonuses.Count)
								{
									lastBonus = -1;
								}
							}
						}
						
						// A bonus the balance cannot cover ends the scan before that level is
						// counted.
						if(additionalBonusCost > 0)
						{
							double check = xMaxTotal + additionalBonusCost;
							if((check * SlotUpgradeScaler) < currencyForTransactions)
							{
								xMaxTotal = check;
							}
							else
							{
								break;
							}
						}
						
						if (checkingLevelOffsetX >= levelsToMaxLevel)
						{
							break;
						}
					}
					mUpgradeCosts[PurchaseScaleMode.xMax] = xMaxTotal;
					
					// No need for "+ 1" as we've kept track of who's affordable above.
					mCappedUpgradeScalar[PurchaseScaleMode.xMax] = Math.Min(checkingLevelOffsetX, levelsToMaxLevel);
				}
				
				
				// Next-purchase level leaves are updated so that next-level damage predictions
				// follow the new scalars.
				mDepNextPurchaseLevelx1.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x1));
				if (mNeedsAllPurchaseScales)
				{
					mDepNextPurchaseLevelx10.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x10));
					mDepNextPurchaseLevelxMax.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.xMax));
				}
				
				CatBonus bonusAtCurrentLevel 	= GetBonusAtCurrentLevel();
				
				UpdatePurchaseCosts(bonusAtCurrentLevel);
				
				
				mTickerUI.NormalDamage 			= NormalDamage;
				mTickerUI.CritDamage 			= critDamage.GetValue();
				mTickerUI.NormalDPS 			= DPSDamage;
				
				PushDiffValuesToUI(mTickerUI);
			} // End if.
			
			ProfilerRef.End();
		} // End if.
		
		void SetTickerUIOutputAmount(double amount)
		{
			// Display the number.
			if (mCurrSlot.thisCatSlotID == CatSlotID.CatSlot01)
			{
				Logger.Info("slot 1 damage=" + amount);
			}
			
			mTickerUI.OutputAmount = amount;
		} // End SetTickerUIOutputAmount().
		
		/// <summary>
		/// Leaves the attack duration caches untouched; UpdateCachedDamageValues dirties those
		/// separately.
		/// </summary>
		public void DirtyTheDamageCaches()
		{
			critDamage.SetDirty();
			superCritDamage.SetDirty();
			idleDPS.SetDirty();
			critDPS.SetDirty();
			baseDamage.SetDirty();
		}
		
		public void UpdateCachedDamageValues(ModifierChangedEvent modifierChangedEvent)
        {
        	// A forced rebuild empties the whole aggregated-modifier cache; otherwise only the
        	// boost ids named in the event are dropped.
        	if((modifierChangedEvent.Flags & ModifierChangedEvent.EventFlags.ForceRebuild) != 0)
        	{
        		cachedAggregatedModifiers.Clear();
        	}
        	else
        	{
        		foreach(string modifier in modifierChangedEvent.AffectedModifiers)
        		{
        			cachedAggregatedModifiers.Remove(modifier);
        		}
        	}
        	
        	// When Health buffs change, the cat gets a new cached health modifier that reads this
        	// ticker's aggregated value.
        	if (Cat != null && modifierChangedEvent.IsModifierAffected("Health", "Global"))
        	{
        		Cat.ReplaceCachedModifier("Health", new CachedModifier("Health", () => {
				return GetAggregatedModifier("Health");
				}));
        	}
        	
        	// Only the AllDamage and BaseDamage caches check the event here; UpdateDamageUI also
        	// checks the crit and boss ones.
        	cachedAllDamageModifier.CheckIfDirty(modifierChangedEvent);
        	cachedDamageModifier.	CheckIfDirty(modifierChangedEvent);
        	
        	normalAttackDuration.SetDirty();
			critAttackDuration.SetDirty();
			
			DirtyTheDamageCaches();
			
			//After a rebuild we need new objects that are up to date
			mGlobalDamageModifier.Dirty();
			mBossDamageModifier.Dirty();
			
			// The UI accepts taps only for cats that can crit or heal.
			mTickerUI.IsAllowedToPerformTapAction = mTickerSave.catInstance.IsAllowedToCrit || mTickerSave.catInstance.IsAllowedToHeal;
		} // End UpdateCachedDamageValues();
		
		
		int GetLevelsToNextBonus()
		{
			// Levels until the nearest inventory bonus above Level, or 0 when none is above.
			// Example: Level 12 with bonuses at 10, 25 and 40 gives 13.
			if(catBonuses.Count <= 0)
			{
				CacheCatBonuses();
			}
			//find it in the list of slot bonuses
			CatBonus nextBonus = null;
			CatBonus pastBonus = null;
			
			for(int i = 0; i < catBonuses.Count; i++)
			{
				CatBonus bonus = catBonuses[i];
				
				if(Level < bonus.level)
				{
					if(nextBonus == null || bonus.level < nextBonus.level)
					{
						nextBonus = bonus;
					}
				}
				
				if(pastBonus == null || bonus.level > pastBonus.level)
				{
					pastBonus = bonus;
				}
			}
			
			//Technically we could have bonuses after our last level, so we won't worry about that too much
			if(nextBonus == null)
			{
				return 0;
			}
			
			return nextBonus.level - Level;
		}
		
		int GetMaxLevel()
		{
			// Star count within [0, MaxLevel] caps at MaxLevel; otherwise stars impose no cap. The
			// result is also limited by the slot maximum. Example: MaxLevel 60 and a slot maximum
			// of 50 give 50.
			int levelMaxFromStars 		= int.MaxValue;
			
			if (Stars >= 0 && Stars <= mTickerSave.catInstance.MaxLevel)
			{
				levelMaxFromStars 		= mTickerSave.catInstance.MaxLevel;
			} // End if.
			
			int capLimit				= Math.Min(CatSlotMaxLevel, levelMaxFromStars);
			
			return capLimit;
		} // End GetMaxLevel ()
		
		int GetSoftMaxLevel()
		{
			// The first unowned bonus in list order becomes the soft cap. With bonuses at 10
			// (owned), 25 and 50, the cap is 25; with every bonus owned it equals GetMaxLevel.
			int softMaxLevel = GetMaxLevel();
			
			List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
			for(int i = 0; i < bonuses.Count; i++)
			{
				if(mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned)
				{
					softMaxLevel = bonuses[i].level;
					break;
				}
			}
			
			return softMaxLevel;
		} // End GetSoftMaxLevel ()
		
		CatBonus GetBonusAtCurrentLevel()
		{
			// Also grants unowned bonuses below Level for free and removes owned ones above it. It
			// returns the bonus at Level that was unowned at the start of its loop step.
			List<CatBonus> bonuses 			= mTickerSave.catInstance.data.bonuses;
			CatBonus bonusAtCurrentLevel 	= null;
			bool isDirty					= false;
			
			for (int i = 0; i < bonuses.Count; i++)
			{
				bool isBonusIndexPurchased 	= (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) != CatInstance.CatBonusOwnedState.NotOwned);
				int currentBonusLevel 		= bonuses[i].level;
				
				//This is a catch if the level is below the level
				if (!isBonusIndexPurchased && currentBonusLevel < Level)
				{
					//Silent purchase when we think rubber band scaling is wrong
					if(PurchaseUpgrade(bonuses[i], false))
					{
						isDirty = true;
					}
				}
				//This is a catch if the level is above the level
				else if (isBonusIndexPurchased && currentBonusLevel > Level)
				{
					mTickerSave.catInstance.RemoveUpgrade(bonuses[i]);
				} // End if-else.
				
				if (!isBonusIndexPurchased && currentBonusLevel == Level)
				{
					bonusAtCurrentLevel = bonuses[i];
				} // End if.
			} // End for.
			if(isDirty)
			{
				KoEvents.DispatchEvent("slot_upgraded");
			}
			
			return bonusAtCurrentLevel;
		}
		
		bool IsPurchaseButtonEnabled(PurchaseScaleMode scaleMode, CatBonus bonus)
		{
			bool isButtonEnabled 			= false;
			
			// Dead cats report the button as enabled.
			if(IsDead)
			{
				isButtonEnabled	= true;
			}
			else
			{
				double cost 					= -1;
			
				//It is possible that a bonus has already been bought but it will sit on top of the current level until the next level is reached
				if (bonus != null)
				{
					cost 						= GetBonusPurchaseCost(bonus);
				} // End if.
				
				//Buy bonus
				int softMaxLevel				= GetSoftMaxLevel();
				int maxBuyLevel					= GetMaxLevel();
				// At the soft cap on x1, the button follows the pending bonus's affordability.
				// Otherwise it needs a valid cost for the tab, a level below the max, and the
				// scaled cost being affordable.
				if (Level == softMaxLevel && bonus != null && scaleMode == PurchaseScaleMode.x1)
				{
					isButtonEnabled 			= PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost) && mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index) == CatInstance.CatBonusOwnedState.NotOwned;
				}
				//Level up normally
				else if (mUpgradeCosts.TryGetValue(scaleMode, out cost) && cost >= 0)
				{
					//This is somewhat maintained because the source of truth for current level hasn't changed so we still know how much to buy.
					isButtonEnabled 			= (Level < maxBuyLevel && PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost * SlotUpgradeScaler));
				}
			}
			
			return isButtonEnabled;
		}
		
		public List<string> GetAccomplishments()
		{
			// Returns the live list; Update clears it when away calculations start.
			return mAccomplishments;	
		}
		
		
		public double GetUpgradeCostAtLevel(int level)
		{
			// Uses this cat's SlotUpgradePrice buffs, rarity, boosted stars, base damage and slot
			// damage scaler.
			return GetUpgradeCostAtLevel(level, GetAggregatedModifier("SlotUpgradePrice"), mTickerSave.catInstance.Rarity, mTickerSave.catInstance.NumberOfBoostedStars, (double)mTickerInit.normalDamage, SlotDamageScaler);
		} // End GetUpgradeCostAtLevel.
		
		//Created so that we could leverage the exact same cost calculation for upgrading as there is for displaying the next level costs
		public static double GetUpgradeCostAtLevel(int level, Modifier upgradeCostMod, CatRarity catRarity, int numBoostedStars, double normalDamage, double slotDamageScaler)
		{
			// The price is based on the damage one level adds. Example: 150 at level 11 against
			// 140 at level 10 puts 10 in the Flat term, and a cost per damage point of 5
			// multiplies the compounding percentage by 5.
			double baseDamageAdvancement = CatData.CalcNormalDamage(level + 1, catRarity, numBoostedStars, normalDamage, slotDamageScaler) - CatData.CalcNormalDamage(level, catRarity, numBoostedStars, normalDamage, slotDamageScaler);
	
			upgradeCostMod.Flat = baseDamageAdvancement;
                 
        	upgradeCostMod.PercentCompounding 		*= PlayerInfo.Get.GetDamageCostPerPoint(catRarity, level);
			
			return upgradeCostMod.Result;
		} 
		
		double GetSlotDamage()
		{
			return GetSlotDamageForLevel(Level);
		} // End GetSlotDamage.
		
		double GetSlotDamageForLevel(int level)
		{
			// Slot damage comes from the cat data formula for the given level and this slot's
			// damage scaler.
			return CatData.CalcSlotDamage(level, SlotDamageScaler);
		} // End GetSlotDamageForLevel.
		
		void OnPrestige(EventParamsInfo epi)
		{
			// Prestige clears extra stars and detaches this ticker from every event.
			mTickerSave.catInstance.ExtraStars = 0;
			KoEvents.RemoveListener(this);
		} // End of OnPrestige.
		
		void OnShopItemPurchase(EventParamsInfo epi)
		{

		} // End of OnShopItemPurchase.
		
		void OnSlotBonusEarned(EventParamsInfo epi)
		{

		} // End of OnSlotBonusEarned.
		
		void CacheCatBonuses()
		{
			// Gathers this actor's inventory bonuses, checks their order and marks reached ones
			// active, then recomputes the trample factor, which depends on those bonuses.
			catBonuses.Clear();
			
			CatInventoryManager.CatBonusOwnerTypeRestriction restriction = new CatInventoryManager.CatBonusOwnerTypeRestriction(mTickerInit.thisActorID);
			IEnumerator<CatBonus> enumeratorCatBonuses = CatInventoryManager.Get.GetCatBonuses(true, restriction);
			while(enumeratorCatBonuses.MoveNext())
			{
				catBonuses.Add(enumeratorCatBonuses.Current);
			}
			
			if(catBonuses.Count > 0)
			{
				//Check that the bonuses are in order
				PerformBonusOutOfOrderCheck();
			}
			
			//Because the cat bonuses will change the trample scaler we need to recalculate whenever they do
			RecalcTrampleScaler();
		}
		
		void RefreshCache(EventParamsInfo epi)
		{
			// Every toggle cache is queried again on its next read.
			shouldRefreshCache.Clear();
		}
		
		void UpdateDamageUI(EventParamsInfo epi)
		{
			// Without a parameter the event counts as a full rebuild.
			ModifierChangedEvent mce = (epi.UnnamedParameterCount > 0)
			                         ? epi.GetParameter<ModifierChangedEvent>(0, null)
			                         : ModifierChangedEvent.RebuildEverything;
			
			// Crit toggles are marked stale before the caches and bonuses refresh, and the full
			// clear at the end makes every toggle be queried again on next use.
			shouldRefreshCache[1] = true;
			shouldRefreshCache[2] = true;
			shouldRefreshCache[3] = true;
			cachedAllDamageModifier.CheckIfDirty(mce);
        	cachedDamageModifier.	CheckIfDirty(mce);
        	cachedCritModifier.CheckIfDirty(mce);
        	cachedBossDamageModifier.CheckIfDirty(mce);
			CacheCatBonuses();

			UpdateCachedDamageValues(mce);
			
			shouldRefreshCache.Clear();
		}
		
		void OnCatBonusEarned(EventParamsInfo epi)
		{
			ActorID actorId				= epi.GetParameter<ActorID>(0, ActorID.Null);
			CatBonus catBonus			= epi.GetParameter<CatBonus>(1, null);
			
			// Only this actor's bonuses update the unlock label. The bonus title is put into the
			// localized text through the bonus token.
			if(actorId == mTickerInit.thisActorID)
			{
				//Update UI Messagge
				string bonusTitle 	= CatLocalizationManager.Get.Translate(catBonus.titleID);
 				Dictionary<string, string> replacementTokens = new Dictionary<string, string>() { { REPLACEMENT_BONUS, bonusTitle.ToString() } };
				mTickerUI.UnlockedLabelText 		= CatLocalizationManager.Get.Translate(BONUS_UNLOCKED_LOC, replacementTokens);
				
				if(catBonuses.Count <= 0)
				{
					CacheCatBonuses();
				}
			}
		}
		
		void PerformBonusOutOfOrderCheck()
		{
			// Levels must not decrease; equal levels pass. On the first drop it logs every level
			// and stops, so later bonuses are not marked active. Bonuses at or below Level are
			// marked active by their position.
			int orderCheckLevel = 0;
			int bonusIndex = 0;
			for(int i = 0; i < catBonuses.Count; i++)
			{
				CatBonus bonus = catBonuses[i];
				if(bonus.level >= orderCheckLevel)
				{
					orderCheckLevel = bonus.level;
				}
				else
				{
					string levels = "bonuses are ";
					for(int j = 0; j < catBonuses.Count; j++)
					{
						CatBonus tempBonus = catBonuses[j];
						levels += tempBonus.level + ", ";
					}
					
					Logger.Error("Cat Bonuses are not in ascending order for " + mTickerInit.thisActorID + ", this will cause a mismatch with the UI. \n" + levels);
					break;
				}
				
				if(Level >= bonus.level)
				{
					mTickerUI.SetBonusActive(bonusIndex, Level >= bonus.level);
				}

				bonusIndex++;
			}
		}
		
		protected void OnCatBought(EventParamsInfo epi)
		{
			// The bought instance is the second parameter. The cache is cleared only when it is
			// this cat; with fewer parameters it counts as another cat.
			CatInstance newCatInstance 				= (epi.UnnamedParameterCount > 1 ? epi.GetParameter<CatInstance>(1, null) : null);

			bool clearCache 						= newCatInstance == mTickerSave.catInstance;
			
			bool performLvlUpdate 					= CalcAndAwardExtraLevels(clearCache);
			
			CalcAndAwardExtraStars();
	
			// If extra levels changed, PerformLevelChangeUpdates already ran with clearCache, so
			// this call does not clear again.
			PerformLevelChangeUpdates(clearCache && !performLvlUpdate, false);
		}
		
		/// <summary>
		/// Applies one-off effects when the cat is placed: gold grants, a possible revive of all
		/// cats, direct damage, gold-scaled damage and trample currency, and a possible slot
		/// refund. It then announces the cat and rebuilds buffs.
		/// </summary>
		public void RunDeploymentBuffs()
		{
			Modifier goldModifier = GetAggregatedModifier("GoldOnDeploy");
			Modifier goldMultiple = GetAggregatedModifier("GoldOnDeployPercent");
			
			if(goldModifier.Result != 0)
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, goldModifier.Result);
				
				Logger.Info("<b>Deployment</b>: Giving gold");
			}
			
			// Percent gold is paid only when there is an incrementing percentage, and it uses the
			// current group's gold as its Flat term.
			if(goldMultiple.PercentIncrementing > 0)
			{
				goldMultiple.Flat += PlayerInfo.Get.currentEnemyGroup.Gold;
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, goldMultiple.Result);
			}
			
			if(ShouldRandomBuffHappen("ReviveCatsOnDeploy"))
			{
				KoEvents.DispatchEvent("reviveAllCats");
			}
			
			Modifier damageModifier = GetAggregatedModifier("DamageOnDeploy");
			if(damageModifier.Result != 0)
			{
				PlayerInfo.Get.DealDamage(damageModifier.Result, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, null);
				
				Logger.Info("<b>Deployment</b>: Inflicting damage");
			}
			
			Modifier goldDamageModifier = GetAggregatedModifier("GoldDamageOnDeploy");
			// Setting the compounding percentage to the soft currency balance makes this damage
			// scale with the gold held.
			goldDamageModifier.PercentCompounding = PlayerInfo.Get.SoftCurrency;
			
			if(goldDamageModifier.Result != 0)
			{
				PlayerInfo.Get.DealDamage(goldDamageModifier.Result, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, null);
				
				Logger.Info("<b>Deployment</b>: Inflicting gold damage");
			}
			
			Modifier goldTrampleDamageOnDeployMod = GetAggregatedModifier("GoldTrampleOnDeploy");
			//Trample is just a catch, we need even the bonuses that don't have trample to count
			goldTrampleDamageOnDeployMod *= GetAggregatedModifier("Trample");
			goldTrampleDamageOnDeployMod.PercentCompounding = PlayerInfo.Get.SoftCurrency;
			
			if(goldTrampleDamageOnDeployMod.Result != 0)
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.TrampleDamage, goldTrampleDamageOnDeployMod.Result);
				
				Logger.Info("<b>Deployment</b>: Inflicting gold trample damage");
			}
			
			// A refund can only happen before the slot's discount location is reached, and then
			// only if the chance roll passes.
			if(LocationManager.Get.LocationNumber < mCurrSlot.DiscountLocation && ShouldRandomBuffHappen("ChanceRefundSlot"))
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, mCurrSlot.PurchaseCost);
				
				Logger.Info("<b>Deployment</b>: Refunding slot cost");
			}

			// Sent with only the cat instance, so OnCatBought on other tickers sees no second
			// parameter and does not clear caches.
			KoEvents.DispatchEvent("catBought", mTickerSave.catInstance);
			CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
		}
		
		public Dictionary<ModifierSource, Modifier> CalculateModifiersFromSources(string boostID)
		{
			Dictionary<ModifierSource, Modifier> result 		= new Dictionary<ModifierSource, Modifier>();
			
			// One aggregated modifier for each ModifierSource value, queried without the boost-id
			// cache.
			KoMathTools.EnumForEach<ModifierSource>((ModifierSource source)=>{
				result[source] = GetAggregatedModifier(boostID, source);
			});
			
			return result;
		} // End of CalculateModifiersFromSources.
		
		public string CalculateModifierSourceString(params string[] boostIDs)
		{
			StringBuilder fullResult = new StringBuilder();
			
			if(boostIDs != null && boostIDs.Length > 0)
			{
				// Modifiers from the same source are multiplied across all given boost ids. Then
				// three localized lines (flat, increment, percent) are built; each is added after
				// a newline only when it has content.
				Dictionary<ModifierSource, Modifier> aggregatedModifierDictionary 			= new Dictionary<ModifierSource, Modifier>();
				
				for(int i = 0; i < boostIDs.Length; i++)
				{
					CalculateModifiersFromSources(boostIDs[i])
						.ForEach(new ExtendedDictionary.DictionaryIteratorAction<ModifierSource, Modifier>
						(
							(key, value)=>{
								
								Modifier currentMod;
								if(aggregatedModifierDictionary.TryGetValue(key, out currentMod))
								{
									aggregatedModifierDictionary[key] = currentMod * value;
								}
								else
								{
									aggregatedModifierDictionary[key] = value;
								}
								
								}));
				}
				
				string[] localizeStrings = new string[] {"modifier_source_flat", "modifier_source_inc", "modifier_source_percent"};
				
				for(int j = 0; j < localizeStrings.Length; j++)
				{
					//We need a substring that can be formatted so we can get the breakdown into categories

					StringBuilder modifierStringBuilder = new StringBuilder();
					CreateModifierSubstring(ModifierSource.Cats, localizeStrings[j], aggregatedModifierDictionary, modifierStringBuilder);
					CreateModifierSubstring(ModifierSource.Slots, localizeStrings[j], aggregatedModifierDictionary, modifierStringBuilder);
					CreateModifierSubstring(ModifierSource.Abilities, localizeStrings[j], aggregatedModifierDictionary, modifierStringBuilder);
					CreateModifierSubstring(ModifierSource.Shop, localizeStrings[j], aggregatedModifierDictionary, modifierStringBuilder);
					CreateModifierSubstring(ModifierSource.Other, localizeStrings[j], aggregatedModifierDictionary, modifierStringBuilder);
					
					if(modifierStringBuilder.Length > 0)
					{
						fullResult.Append('\n');
						fullResult.Append(modifierStringBuilder.ToString());
					}
				}
			}
			
			return fullResult.ToString();
		} // End of CalculateModifierSourceString.
		
		private static void CreateModifierSubstring(ModifierSource source, string localizationKey, Dictionary<ModifierSource, Modifier> aggregatedModifierDictionary, StringBuilder output)
		{
			Modifier modifier;
			if(aggregatedModifierDictionary.TryGetValue(source, out modifier))
			{
				HashSet<string> 		tokens 			= new HashSet<string>();
				
				Dictionary<string, double>
					valueReplacements	= new Dictionary<string, double>();

				Dictionary<string, string>
					stringReplacements	= new Dictionary<string, string>();
					

				// A token is added only when that part differs from identity: Flat is not 0,
				// compounding is not 1, or incrementing is not 0.
				if(modifier.Flat != 0)
				{
					tokens.Add("FLAT");
				}
				
				if(modifier.PercentCompounding != 1)
				{
					tokens.Add("PERCENT");
				}
				
				if(modifier.PercentIncrementing != 0)
				{
					tokens.Add("INC");
				}
				
				valueReplacements["flat"] = modifier.Flat;
				valueReplacements["inc"] = modifier.PercentIncrementing;
				valueReplacements["percent"] = modifier.PercentCompounding;
				
				stringReplacements["source"] = source.ToString();
				
				string locStr = CatLocalizationManager.Get.Translate(localizationKey, stringReplacements, valueReplacements, tokens);
				
				if(!string.IsNullOrEmpty(locStr))
				{
					output.Append('\n');
					output.Append(locStr);
				}
			}
		} // End of CreateModifierSubstring.
		
		/// <summary>
		/// All the sources of modifiers for a given stat, easy way for us to check for it.
		/// </summary>
		protected Modifier GetAggregatedModifier(string boostID, ModifierSource? source)
		{
			// Without a save, an identity modifier is returned after an error is logged.
			Modifier 				allMods 		= Modifier.Identity();

			if (mTickerSave != null)
			{
				allMods = ModifierManager.GetAggregatedModifierNoNextPrev(boostID,
																			mTickerSave.catInstance,
																			source);
			}
			else
			{
				Logger.Error("mTickerSave is NULL. What??!");
			}

			return allMods;
		}

		public double GetBonusPurchaseCost(CatBonus bonus)
		{
			if (mTickerSave != null)
			{
				// Without a save the price is 0; otherwise the slot is looked up through the main
				// game.
				CatSlotInit catSlot = MainGameBehaviour.Get.mMainGame.FindCatSlot(mTickerSave.catSlot);
				return GetBonusPurchaseCost(bonus, catSlot);
			}
			return 0;
		}
		
		public double GetBonusPurchaseCost(CatBonus bonus, CatSlotInit slotInit)
		{
			double result = 0;
			// The price is the level cost at the bonus's level times the bonus's cost factor; a
			// factor of 3 on a level cost of 200 gives 600. A missing slot logs and gives 0.
			if(slotInit != null)
			{
				ProfilerRef.Begin("Calculating Cost");
				result = this.GetUpgradeCostAtLevel(bonus.level);
				result *= bonus.cost;
				ProfilerRef.End();
			}
			else
			{
				Logger.Error("[CatInstance] GetBonusPurchaseCost: failed to find slot init");
			}
			
			return result;
		}
		
		//Aggregated modifiers are cached by Boost ID to avoid rebuilding long lists of objects every frame.
		//We don't cache by source; a source specific modifier can be requested manually with lazy evaluation.
		Dictionary<string, Modifier>	cachedAggregatedModifiers 			= new Dictionary<string, Modifier>();
		protected Modifier GetAggregatedModifier(string boostID)
		{
			Modifier 				allMods 		= Modifier.Identity();
			
			// Aggregated modifiers are cached per boost id until UpdateCachedDamageValues or
			// ForceRebuildNormalDamage drops them.
			if(!cachedAggregatedModifiers.TryGetValue(boostID, out allMods))
			{
				allMods = GetAggregatedModifier(boostID, null);
				cachedAggregatedModifiers[boostID] = allMods;
			}
			
			return allMods;
		} // End of GetAggregatedModifier.
		
		protected bool ShouldRandomBuffHappen(string boostID)
		{
			bool allOff 		= false;
			
			// Key 5 in the refresh map guards this cache; a missing or true flag empties it first.
			if(!shouldRefreshCache.ContainsKey(5) || shouldRefreshCache[5])
			{
				cachedRandomBuffToggles.Clear();
				shouldRefreshCache[5] = false;
			}
			
			bool toggle;
			if(!cachedRandomBuffToggles.TryGetValue(boostID, out toggle))
			{
				// A toggle granted to this cat's guid makes the effect certain. Otherwise Unity's
				// random value is rolled against the chance; with a chance of 0.2, a roll of 0.15
				// succeeds.
				toggle = ModifierManager.Get.GetToggle(boostID, mTickerSave.catInstance.guid.ToString());
				cachedRandomBuffToggles[boostID] = toggle;
			}
			
			if(toggle)
			{
				return true;
			}
			else
			{
				Modifier chance		= GetAggregatedModifier(boostID);
				double randomValue	= UnityEngine.Random.value;
				allOff 				= randomValue < chance.Result;
			}
			
			return allOff;
		} // End of ShouldRandomBuffHappen.
		

		public void ClickForTapAction()
		{
			// Healers only record the request; Update heals when the timer allows it. A crit is
			// held ready only when the track is ready, and a miss animation plays otherwise.
			if (Cat.IsAllowedToHeal)
			{
				mPlayerHasClickedHeal = true;
			}
			else if (ReadyForTapAction)
			{
				if (Cat.IsAllowedToCrit)
				{
					// This will freeze a crit in readiness until the animation spins it forward.
					mPlayerHasClickedCrit = true;
					// With no enemy yet, the UI shows the crit held ready.
					if (!mDogSpawned)
					{ 
						PerformAction(ActionID.HoldReadyForCrit, null, this);
					} // End if.
				} // End if.
			}
			else
			{
				PerformAction(ActionID.MissTimedAttackInput, null, null);
			} // End if-else.
		}  // End ClickForTapAction.
		
		public bool ReadyForTapAction
		{
			get
			{
				return mReadyForTapAction;
			} // End get ReadyForTapAction.
			set
			{
				mReadyForTapAction = value;
				
				// The UI's ready indicator is shown only when ready and no auto clicker of the
				// matching kind exists, because an auto clicker fires without a tap. It is written
				// only when it changes.
				if(mTickerSave.catInstance.IsAllowedToCrit)
				{
					bool hasAutoCritClicker = value && HasAutoCritClicker == false;
					if(mTickerUI.ReadyForTapAction != hasAutoCritClicker)
					{
						mTickerUI.ReadyForTapAction = hasAutoCritClicker;
					}
				}
				else if(mTickerSave.catInstance.IsAllowedToHeal)
				{
					bool hasAutoHealClicker = value && HasAutoHealClicker == false;
					if(mTickerUI.ReadyForTapAction != hasAutoHealClicker)
					{
						mTickerUI.ReadyForTapAction = hasAutoHealClicker;
					}
				}
			} // End set ReadyForTapAction.
		} // End ReadyForTapAction.
		
		public void MoveUIOffScreen()
		{
			mTickerUI.SetActorPos(ActorPosition.OffScreen, 0, 0, false);
		} // End of MoveUIOffScreen.
		
		public void MoveUIOnScreen()
		{
			// Restores the saved position and offsets.
			mTickerUI.SetActorPos(mTickerSave.actorPos, mTickerSave.userOffsetX, mTickerSave.userOffsetY, true);
		} // End of MoveUIOnScreen.
		
		public void MoveUITo1v1()
		{
			
		}
		
		public void PerformCritVisuals()
		{
			PerformAction(ActionID.Crit, null, null);
		}
		
		public void PerformAttack()
		{
			PerformAction(ActionID.NormalAttack, null, null);
		}
		
		public bool EligibleForNormalAttack()
		{
			return !IsDead;
		} // End EligibleForNormalAttack ().
		
		
		public bool IsThisYourSave(TickerSave rhs)
		{
			// Reference identity, not value equality.
			return object.ReferenceEquals(mTickerSave, rhs);
		}
		
		public void Trigger(ActionID actionID)
		{
			// Accepts AutoCrit and Crit without action and throws for any other id.
			switch(actionID)
			{
				case ActionID.AutoCrit: break;
				case ActionID.Crit: break;
				default: throw new NotImplementedException("unknown case " + actionID);
			} // End switch.
		} // End Trigger().

		public ICatUI GetUI()
		{
			return mTickerUI;
		} // End of GetUI.
		
		/// <summary>
		/// Mirrors this cat's state into another UI, using the same cost and button rules as
		/// UpdatePurchaseCosts. GetBonusAtCurrentLevel can change bonus ownership as a side effect.
		/// </summary>
		public void PerformImmediateUpdateForGlobalUI(ICatUI globalCatUI)
		{
			globalCatUI.SetTickerInit(GetTickerInit());
			globalCatUI.Stars 						= Stars;
			globalCatUI.Level 						= Level;
			globalCatUI.MaxLevel 					= Cat.MaxLevel;
			
			globalCatUI.DeadTime 					= DeathTime;
			
			globalCatUI.NormalDamage 				= NormalDamage;
			globalCatUI.CritDamage 					= critDamage.GetValue();
			globalCatUI.NormalDPS 					= DPSDamage;
			
			PushDiffValuesToUI(globalCatUI);
			
			CatBonus bonusAtCurrentLevel 			= GetBonusAtCurrentLevel();
			
			if(mNeedsAllPurchaseScales)
			{
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1, IsPurchaseButtonEnabled(PurchaseScaleMode.x1, bonusAtCurrentLevel));
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x10, IsPurchaseButtonEnabled(PurchaseScaleMode.x10, bonusAtCurrentLevel));
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.xMax, IsPurchaseButtonEnabled(PurchaseScaleMode.xMax, bonusAtCurrentLevel));
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.x1, mUpgradeCosts[PurchaseScaleMode.x1], mCappedUpgradeScalar[PurchaseScaleMode.x1], true);
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.x10, mUpgradeCosts[PurchaseScaleMode.x10], mCappedUpgradeScalar[PurchaseScaleMode.x10], true);
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.xMax, mUpgradeCosts[PurchaseScaleMode.xMax], mCappedUpgradeScalar[PurchaseScaleMode.xMax], true);
			}
			else
			{
				bool buttonEnabled = IsPurchaseButtonEnabled(PurchaseScaleMode.x1, bonusAtCurrentLevel);
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1, buttonEnabled);
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.x1, mUpgradeCosts[PurchaseScaleMode.x1], buttonEnabled ? 1 : 0, false);
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.x10, mUpgradeCosts[PurchaseScaleMode.x10], 0, false);
				UpdateNextPurchaseCost				(globalCatUI, bonusAtCurrentLevel, PurchaseScaleMode.xMax, mUpgradeCosts[PurchaseScaleMode.xMax], 0, false);	
			}
			
		} // End of PerformImmediateUpdateForGlobalUI.
		
		public void CalcBuffTargets(out bool selfBuff, out bool globalBuff, out ActorTrait globalBuffTrait, out bool closeBuff, out ActorTrait closeBuffTrait)
		{
			CatInventoryManager.Get.FindCatTypesThatThisCatBuffs(Cat, out selfBuff, out globalBuff, out globalBuffTrait, out closeBuff, out closeBuffTrait);
		}
		
		public bool HasTrait(ActorTrait trait)
		{
			// All matches every cat; otherwise the cat data decides.
			return trait == ActorTrait.All || mTickerInit.catData.HasTrait(trait);
		}

		public void ReceiveEnemyDamage(double damageToCat, EnemyInstance dmgSource)
		{
			// Avoid anoying damge splashes on the way in with refractory.
			if (damageToCat > 0 && mImmunityTimer <= 0)
			{
				if (Cat != null)
				{
					Cat.DealDamage(damageToCat);

					PerformAction(ActionID.SmallDamageShake, mDamageDealer, this);

					if (mTickerUI != null)
					{
						mTickerUI.CurrHealth = Cat.CurrentHealth;
					}
					else
					{
						Logger.Warning("Ticker " + this.Name + " has no catUI but is receiving damage");
					}
				}
				else
				{
					Logger.Warning("Ticker " + this.Name + " has no cat instance but is receiving damage");
				}
			}
		}

		public void HealPercentage(float percentageOfMax)
		{
			// The hit animation and health display update only when the heal reports a change.
			bool healed = Cat.Heal(percentageOfMax);
			
			if(healed)
			{
				PerformAction(ActionID.ReceiveHealth, mDamageDealer, this);
				mTickerUI.CurrHealth = Cat.CurrentHealth;
			}
		}

		/// <summary>
		/// The UI plays the death visuals and the save records the death; LifeStatus changes on the
		/// next UpdateDeathState.
		/// </summary>
		public void Kill()
		{
			mTickerUI.Kill(); // Perform any visuals.
			mTickerSave.Kill();
		}
		
		public void Revive()
		{
			// Grant a short immunity after reviving.
			mImmunityTimer= StaticVariables.Get.GetFloat("reviveImmunityDuration");
			mTickerSave.Revive();
			KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
		}
		
		public bool HasUI(ICatUI catUI)
		{
			bool retVal = GetUI().HasUI(catUI);
			return retVal;
		} // End of HasUI
		
		public bool IsCatOnLeftOfArena()
		{
			// Negative x counts as the left side of the arena.
			bool onLeft = FlatPosition.x < 0.0f;
			return onLeft;
		}
		
		public void ClampLevel(int minCatLevel, int maxCatLevel)
		{
			// A bound of 0 falls back to the tuner value, and a tuner value of 0 leaves that side
			// unclamped. Clamping acts on the saved level, before CapLevel runs.
			if(minCatLevel == 0)
			{
				minCatLevel = QuickTuner.Get<int>("minCatLevel", 0);
			}
			
			if(maxCatLevel == 0)
			{
				maxCatLevel = QuickTuner.Get<int>("maxCatLevel", 0);
			}

			if(minCatLevel > 0)
			{
				mTickerSave.level = Math.Max(minCatLevel, mTickerSave.level);
			}

			if(maxCatLevel > 0)
			{
				mTickerSave.level = Math.Min(maxCatLevel, mTickerSave.level);
			}
			
			mTickerSave.CapLevel();

			// The UI gets the saved level without extra levels. Bonuses are then synced
			// inclusively, so a bonus at the new level is bought too.
			mTickerUI.Level = mTickerSave.level;
			//Purchase any bonuses that have gone unpurchased
			bool performedRefresh = true;
			PurchaseBuffsForCatLevel(performedRefresh);
		}
		
		public void NeedAllPurchaseScale(bool needAll)
		{
			// Acts only on a change: enabling prices every tab at once, and disabling pushes the
			// single-tab values.
			if(mNeedsAllPurchaseScales != needAll)
			{
				mNeedsAllPurchaseScales = needAll;
				
				if(needAll)
				{
					UpdateAllScaleCosts(true);
				}
				else
				{
					//Refresh the single scale so the cost display isn't out of date
					PushLastUpgradeValues();
				}
			}
		}
		
		/// <summary>
		/// Uses the x10 tab's scalar and cost as scratch space, so the x10 values are overwritten
		/// until the next UpdateAllScaleCosts pass. Example with an increase of 10 and a minimum of
		/// 50: Level 30 prices 20 levels, while Level 45 prices 10, capped by the levels left.
		/// </summary>
		public double CalcUpgradeCostForNext10LevelsOrFirst50Levels()
		{
			int calcMaxLevel 	= mTickerSave.catInstance.MaxLevel;
			int levelsToMaxLevel	= calcMaxLevel - Level;
			
			int scalar = StaticVariables.Get.GetInt("blimpCatGoldRewardLevelIncrease");
			int minimumLevel = StaticVariables.Get.GetInt("blimpCatGoldRewardLevelMinimum");
			
			if(Level < minimumLevel - scalar)
			{
				scalar = minimumLevel - Level;
			}
			
			mCappedUpgradeScalar[PurchaseScaleMode.x10] = Math.Min(scalar, levelsToMaxLevel);
			CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode.x10);
			
			double cost = mUpgradeCosts[PurchaseScaleMode.x10];
			
			return cost;
		}
	}
}
#pragma warning restore 0618
