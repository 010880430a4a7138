/*
 * Represents one owned cat as its own star count, bonus ownership flags and damage taken, layered
 * over shared CatData and an optional TickerSave that supplies level, slot and death timer.
 * Health, buff potency and healing are read through CachedModifier objects created lazily per stat
 * id in cachedModifiers, and the buffsReconstructed listener registered by each constructor marks
 * them dirty. Star changes rebuild the trait list that IsAllowedToCrit, IsAllowedToHeal and
 * GetTraits read. SaveToString and LoadFromString round-trip the core fields as JSON, and
 * LoadFromString must find the CatData before traits can be rebuilt. Active buffs are filtered by
 * the current alive and inventory state, boosted by the CatBuffPotency modifier and turned into
 * StatBonus entries aimed at cat guids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Utils;
using Catastrophe.Consts;
using Quavarel.Managers;
using Newtonsoft.Json;
using LabyrinthReference;

namespace Catastrophe
{
	public class CatInstance : ICustomSerializationItem, ICatEntry, IEventListener, IItem
	{
		/// <summary>
		/// Per-bonus ownership flag kept in bonusesOwnedStates, one entry for each entry in
		/// data.bonuses.
		/// </summary>
		public enum CatBonusOwnedState
		{
			NotOwned,
			Owned
		}
		
		/// <summary>
		/// JSON shape written by SaveToString and read by LoadFromString; bonusesOwnedStates is the
		/// older bool form, which SaveToString never fills and LoadFromString converts only when
		/// the enum list is missing.
		/// </summary>
		protected struct CoreData
		{
			public uint guid;
			public int stars;
			public int extraStars;
			public bool collared;
			public ActorID actorID;
			public string prestigeFamily;
			public bool isNew;
            public List<bool> bonusesOwnedStates;
			public List<CatBonusOwnedState> bonusesOwnedState;
			public CatRarity rarity;
			public double damageReceived;
		}

		/// <summary>
		/// Null when the cat has none, in which case IsAlive is true and TotalHealth uses level 0.
		/// </summary>
		public TickerSave tickerSave = null;
		
		public CatData data;
		
		/// <summary>
		/// Random identifier; StatBonus targets built from buffs refer to cats by this value.
		/// </summary>
		public uint guid;
		/// <summary>
		/// Leaves data and the trait list unset; LoadFromString fills them.
		/// </summary>
		public CatInstance()
		{
			// The draw spans the int range and is cast to uint, so negative draws land in the
			// upper half of the uint range.
			guid = (uint)UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
			// The finalizer removes this listener.
			KoEvents.RegisterEventListener("buffsReconstructed", this, OnBuffsAndAbilitiesReconstructed);
			WasRecentlySummoned = false;
		}
		
		public CatInstance(CatData data)
		{
			guid = (uint)UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
			this.data = data;
			UpdateTraits();
			KoEvents.RegisterEventListener("buffsReconstructed", this, OnBuffsAndAbilitiesReconstructed);
			WasRecentlySummoned = false;
		}
		
		/// <summary>
		/// Comes from the shared data, so the rarity written into saves is not what a load uses.
		/// </summary>
		public CatRarity Rarity
		{
			get { return data.defaultRarity; }
		}
		
		/// <summary>
		/// Two raised to boosted stars minus one: 1 star gives 1, 3 stars give 4, 5 stars give 16;
		/// 0 stars gives 0.5, which truncates to 0.
		/// </summary>
		public int CatUnits
		{
			get
			{
				return (int)Mathf.Pow (2, NumberOfBoostedStars - 1);
			}
		}
		
		/// <summary>
		/// Level cap read from data.maxLevelForStar at boosted stars minus one (clamped to 0), then
		/// lowered to the current cat quest's maxCatLevel when that is positive; e.g. 3 stars read
		/// index 2, and a table value of 60 with a quest cap of 40 gives 40.
		/// </summary>
		public int MaxLevel
		{
			get 
			{
				int index = Mathf.Max(NumberOfBoostedStars - 1, 0);
				// An out-of-range star count logs and falls back to the last table entry.
				if (index < 0 || index >= data.maxLevelForStar.Count)
				{
					Debug.LogErrorFormat("Cat '{0}' has '{1}' Stars, but only '{2}' entries in maxLevelForStar array", this.Name, this.NumberOfBoostedStars, data.maxLevelForStar.Count);
					index = data.maxLevelForStar.Count - 1;
				}
				int result = data.maxLevelForStar[index];
				if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null)
				{
					int catQuestMaxLevel = KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.maxCatLevel;
					if (catQuestMaxLevel > 0)
					{
						result = Mathf.Min(result, catQuestMaxLevel);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Requires tickerSave; measured against MainGame.GameNow.
		/// </summary>
		public double SecondsSincePurchased { get { return (MainGame.GameNow - tickerSave.purchasedTime).TotalSeconds; } }

		/// <summary>
		/// With no tickerSave the cat counts as alive; otherwise it is alive once the death timer
		/// has run out.
		/// </summary>
		public bool IsAlive { get { return tickerSave == null || tickerSave.DeathTimeRemaining <= 0; } }

		/// <summary>
		/// The aggregated Health modifier, with the data's base health for the current stars and
		/// level added as a flat term before the result is taken.
		/// </summary>
		public double TotalHealth
		{
			get
			{ 
				Modifier health = GetCachedModifier("Health").GetValue();
				health.Flat += this.data.GetUnmodifiedHealth(this.NumberOfBoostedStars, tickerSave != null ? tickerSave.level : 0);

				return health.Result;
			}
		}

		/// <summary>
		/// Damage is stored rather than current health, so any change to TotalHealth shifts
		/// CurrentHealth as well.
		/// </summary>
		public double DamageReceived { get; protected set; }

		/// <summary>
		/// TotalHealth minus DamageReceived, floored at 0, and 0 whenever IsAlive is false.
		/// </summary>
		public double CurrentHealth
		{
			get
			{
				if (IsAlive)
				{
					double result = this.DamageReceived;
					return Math.Max(0, TotalHealth - result);
				}
				else
				{
					return 0;
				}
			}
		}

		public bool WasRecentlySummoned { get; set; }
		
		public string PrestigeFamilyID
		{
			get { return this.prestigeFamily; }
		}

		/// <summary>
		/// Crit depends only on the Type_Assault trait.
		/// </summary>
		public bool IsAllowedToCrit
		{
			get { return mCurrentTraits.Contains(ActorTrait.Type_Assault); }
		}

		/// <summary>
		/// Needs both the main game's support-heal switch and the Type_Support trait.
		/// </summary>
		public bool IsAllowedToHeal
		{
			get 
			{ 
				return KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CanSupportCatsHeal()
					&& mCurrentTraits.Contains(ActorTrait.Type_Support); 
			}
		}

		/// <summary>
		/// Unregisters the listener added in the constructors.
		/// </summary>
		~CatInstance()
		{
			KoEvents.RemoveListener(this);
		}

		/// <summary>
		/// First usable buff after potency changes, or null; any extra buffs are logged and
		/// ignored.
		/// </summary>
		public BuffData ActiveBuff
		{
			get
			{
				BuffData ret = null;
				List<CatBuff> buffs = GetActiveBuffsAfterModifications();
				
				if (buffs != null && buffs.Count > 0)
				{
					if (buffs.Count > 1)
						Debug.LogError("Please update calling code to handle more than one buff");
					
					ret = buffs[0].Buff;
				}
				
				return ret;
			}
		}
		
		/// <summary>
		/// True when at least one buff is usable in the current state.
		/// </summary>
		public bool CanUseBuff
		{
			get
			{
				int count = GetActiveBuffsAfterModifications().Count;
				
				if (count > 1)
					Debug.LogError("Please update calling code to handle more than one buff");
				
				return count > 0;
			}
		}
		
		/// <summary>
		/// Value of the first active buff at the entry for boosted stars minus one; 0 when none is
		/// active.
		/// </summary>
		public double ModifiedBuffValue
		{
			get
			{
				double ret = 0;
				List<CatBuff> buffs = GetActiveBuffsAfterModifications();
				
				if (buffs != null && buffs.Count > 0)
				{
					if (buffs.Count > 1)
						Debug.LogError("Please update calling code to handle more than one buff");
					
					ret = buffs[0].GetBuffValueByIndex(NumberOfBoostedStars - 1);
				}
				
				return ret;
			}
		}
		/// <summary>
		/// Data buffs filtered by the current BuffArguments, then each boosted by CatBuffPotency.
		/// </summary>
		public List<CatBuff> GetActiveBuffsAfterModifications()
		{
			List<CatBuff> activeBuffs = data.GetCatBuffsBeforeModifications(GetActiveBuffArguments());
			// The boost writes into each buff's buffValueAtLevel array, which the list entry also
			// reaches, so the returned buffs carry the changed values.
			activeBuffs.ForEach((buff) => { ApplyModificationsToCatBuff(ref buff); });
			return activeBuffs;
		}
		
		/// <summary>
		/// For each level entry that has a value, copies the potency modifier, adds the base value
		/// as a flat term and stores the result; entries without a value stay empty.
		/// </summary>
		public void ApplyModificationsToCatBuff(ref CatBuff buff)
		{
			Modifier value = GetCachedModifier("CatBuffPotency").GetValue();
			
			for (int i = 0; i < buff.buffValueAtLevel.Length; i++)
			{
				if (buff.buffValueAtLevel[i].HasValue)
				{
					Modifier newValue = new Modifier(value);
					newValue.Flat += buff.buffValueAtLevel[i].Value;
					buff.buffValueAtLevel[i] = new KoNullable<double>(newValue.Result);
				}
			}
		}
		
		/// <summary>
		/// Like GetActiveBuffsAfterModifications but with caller-supplied arguments; each data buff
		/// is wrapped in a new CatBuff, kept only if IsUsable passes, then boosted.
		/// </summary>
		public List<CatBuff> GetCatBuffsAfterModifications(BuffArguments arguments)
		{
			List<CatBuff> retBuffs = new List<CatBuff>();
			
			if (data.catBuffs != null && data.catBuffs.Count > 0)
			{
				for (int i = 0; i < data.catBuffs.Count; i++)
				{
					CatBuff currentBuff = new CatBuff(data.catBuffs[i]);
					
					if (currentBuff.IsUsable(arguments))
					{
						ApplyModificationsToCatBuff(ref currentBuff);
						retBuffs.Add(currentBuff);
					}
				}
				
			}
			return retBuffs;
		}
		
		/// <summary>
		/// A cat counts as in the inventory when the inventory manager holds it and as in combat
		/// otherwise, so exactly one of the two flags is true.
		/// </summary>
		public BuffArguments GetActiveBuffArguments()
		{
			bool isInInventory = CatInventoryManager.Get.DoesItemExist(this);
			return new BuffArguments()
			{
				isAlive = IsAlive,
				isInCombat = !isInInventory,
				isInInventory = isInInventory,
				stars = NumberOfBoostedStars
			};
		}
		
		/// <summary>
		/// Ignores null modifiers and empty ids; otherwise replaces any existing entry for the id.
		/// </summary>
		public void ReplaceCachedModifier(string statID, CachedModifier cachedModifier)
		{
			if (cachedModifier != null && cachedModifiers != null && !String.IsNullOrEmpty(statID))
			{
				cachedModifiers[statID] = cachedModifier;
			}
		}
		
		/// <summary>
		/// Creates at most one CachedModifier per stat id; its factory aggregates modifiers for
		/// this cat, and OnBuffsAndAbilitiesReconstructed later marks it dirty.
		/// </summary>
		private CachedModifier GetCachedModifier(string statID)
		{

			CachedModifier result = null;
			if (!cachedModifiers.TryGetValue(statID, out result))
			{
				result = new CachedModifier(statID, () => ModifierManager.GetAggregatedModifierNoNextPrev(statID, this));
				cachedModifiers[statID] = result;
			}
			return result;
		}

		#region ICatEntry Members

		public CatInstance Instance
		{
			get { return this; }
		}

		/// <summary>
		/// Raw star count; extraStars is added on top only when there is no prestige family.
		/// </summary>
		protected int stars = 0;
		protected int extraStars = 0;
		
		/// <summary>
		/// Stars capped at data.maxStars, plus extraStars when prestigeFamily is empty. The setter
		/// stores value minus extraStars and rebuilds traits only on change, so with extraStars 1,
		/// setting 4 stores 3.
		/// </summary>
		public int NumberOfBoostedStars
		{
			get
			{
				if (string.IsNullOrEmpty(prestigeFamily))
				{
					return Math.Min(this.stars, data.maxStars) + this.extraStars;
				}
				else
				{
					return Math.Min(this.stars, data.maxStars);
				}
			}
		
			set
			{
				if (this.stars != value - this.extraStars)
				{
					this.stars = value - this.extraStars;
					UpdateTraits();
				}
			}
		}
		
		/// <summary>
		/// Capped raw stars without extra stars; the setter writes the raw field directly.
		/// </summary>
		public int NumberOfUnboostedStars
		{
			get { return Math.Min(this.stars, data.maxStars); }
			
			set
			{
				if (this.stars != value)
				{
					this.stars = value;
					UpdateTraits();
				}
			}
		}
		
		public string prestigeFamily;
		
		private List<ActorTrait> mCurrentTraits;

		/// <summary>
		/// Rebuilds traits from data.traits plus cumulative star and rarity traits; e.g. 3 stars
		/// add Stars_Three, Stars_2orMore and Stars_3orMore. It reads the raw star field, not the
		/// capped or boosted count, throws for values outside 0 to 5, and needs data to be set.
		/// </summary>
		private void UpdateTraits()
		{
			this.mCurrentTraits = new List<ActorTrait>(data.traits);
			
			switch (stars)
			{
				case 0:
					break;
				case 1:
					mCurrentTraits.Add(ActorTrait.Stars_One);
					break;

				case 2:
					mCurrentTraits.Add(ActorTrait.Stars_Two);
					mCurrentTraits.Add(ActorTrait.Stars_2orMore);
					break;

				case 3:
					mCurrentTraits.Add(ActorTrait.Stars_Three);
					mCurrentTraits.Add(ActorTrait.Stars_2orMore);
					mCurrentTraits.Add(ActorTrait.Stars_3orMore);
					break;

				case 4:
					mCurrentTraits.Add(ActorTrait.Stars_Four);
					mCurrentTraits.Add(ActorTrait.Stars_2orMore);
					mCurrentTraits.Add(ActorTrait.Stars_3orMore);
					mCurrentTraits.Add(ActorTrait.Stars_4orMore);
					break;

				case 5:
					mCurrentTraits.Add(ActorTrait.Stars_Five);
					mCurrentTraits.Add(ActorTrait.Stars_2orMore);
					mCurrentTraits.Add(ActorTrait.Stars_3orMore);
					mCurrentTraits.Add(ActorTrait.Stars_4orMore);
					mCurrentTraits.Add(ActorTrait.Stars_5orMore);
					break;

				default:
					throw new NotImplementedException("unknown number of stars " + stars);
			}

			switch (Rarity)
			{
				case CatRarity.Common:
					mCurrentTraits.Add(ActorTrait.Rarity_Common);
					break;
				case CatRarity.Uncommon:
					mCurrentTraits.Add(ActorTrait.Rarity_Uncommon);
					mCurrentTraits.Add(ActorTrait.Rarity_UncommonOrMore);
					break;

				case CatRarity.Rare:
					mCurrentTraits.Add(ActorTrait.Rarity_Rare);
					mCurrentTraits.Add(ActorTrait.Rarity_UncommonOrMore);
					mCurrentTraits.Add(ActorTrait.Rarity_RareOrMore);
					break;

				case CatRarity.Epic:
					mCurrentTraits.Add(ActorTrait.Rarity_Epic);
					mCurrentTraits.Add(ActorTrait.Rarity_UncommonOrMore);
					mCurrentTraits.Add(ActorTrait.Rarity_RareOrMore);
					mCurrentTraits.Add(ActorTrait.Rarity_EpicOrMore);
					break;

				case CatRarity.Legendary:
					mCurrentTraits.Add(ActorTrait.Rarity_Legendary);
					mCurrentTraits.Add(ActorTrait.Rarity_UncommonOrMore);
					mCurrentTraits.Add(ActorTrait.Rarity_RareOrMore);
					mCurrentTraits.Add(ActorTrait.Rarity_EpicOrMore);
					break;

				default:
					throw new NotImplementedException("unknown rarity " + Rarity.ToString());

			}
		}

		/// <summary>
		/// Reads 0 and ignores writes while a prestige family is set; the field itself is left
		/// unchanged.
		/// </summary>
		public int ExtraStars
		{
			get { return string.IsNullOrEmpty(this.prestigeFamily) ? this.extraStars : 0; }

			set
			{
				if (string.IsNullOrEmpty(this.prestigeFamily))
				{
					this.extraStars = value;
				}
			}
		}

		/// <summary>
		/// Always reports locked; setting false only logs, with the message chosen by whether
		/// LoadFromString is on the call stack.
		/// </summary>
		public bool IsLocked
		{
			get { return true; }

			set
			{
				if (!value)
				{
					if (StackTraceUtility.ExtractStackTrace().Contains("LoadFromString"))
					{
						Debug.LogError("LoadFromString is setting a cat as unlocked. This is likely an old game save");
					}
					else
					{
						Debug.LogError("unlocking a cat is no longer legal");
					}
				}
			}
		}

		/// <summary>
		/// Also adds the cat to the inventory when it is not already there.
		/// </summary>
		public void LockCat()
		{
			this.IsLocked = true;
			if (!CatInventoryManager.Get.DoesItemExist(this))
			{
				CatInventoryManager.Get.AddItem(this, false);
			}
		}

		/// <summary>
		/// Stops at 5 boosted stars; the setter rebuilds traits.
		/// </summary>
		public void IncreaseStars()
		{
			if (this.NumberOfBoostedStars <= 4)
			{
				this.NumberOfBoostedStars++;
			}
		}

		public void RemoveFromInventory()
		{
			if (!CatInventoryManager.Get.RemoveItem(this))
			{
				Debug.LogErrorFormat("[CatInstance] RemoveFromInventory: Could not remove cat \"{0}\" from inventory",
					this.Name);
			}
		}

		/// <summary>
		/// Non-unique cats always pass; a unique cat passes only when its actor id is not among the
		/// unique cats PlayerInfo reports in combat.
		/// </summary>
		public bool CalculateIsCatUniqueOrUsable()
		{
			bool unique = true;
			if (this.data.isUnique)
			{
				List<ActorID> usedUniqueCats = KoSingletonManager<PlayerInfo>.Get.CalculateUniqueCatsInCombat();
				unique = !usedUniqueCats.Contains(this.data.actorID);
			}
			return unique;
		}

		/// <summary>
		/// Same check, using a list supplied by the caller.
		/// </summary>
		public bool CalculateIsCatUniqueOrUsable(List<ActorID> usedUniqueCats)
		{
			bool unique = true;
			if (this.data.isUnique)
			{
				unique = !usedUniqueCats.Contains(this.data.actorID);
			}
			return unique;
		}

		public bool isNew = true;
		/// <summary>
		/// Indexed like data.bonuses; it may be shorter and is padded with NotOwned on access.
		/// </summary>
		List<CatBonusOwnedState> bonusesOwnedStates = new List<CatBonusOwnedState>();
		

		
		/// <summary>
		/// Writes the raw stars and extraStars, not the capped or boosted values.
		/// </summary>
		public virtual string SaveToString()
		{
			CoreData core = new CoreData();
			core.actorID = this.data.actorID;
			core.stars = this.stars;
			core.collared = this.IsLocked;
			core.guid = this.guid;
			core.extraStars = this.extraStars;
			core.prestigeFamily = this.prestigeFamily;
			core.isNew = this.isNew;
			core.bonusesOwnedState = this.bonusesOwnedStates;
			core.rarity = this.Rarity;
			core.damageReceived = this.DamageReceived;
			
			return JsonConvert.SerializeObject(core);
		}
		
		/// <summary>
		/// Restores fields, then looks up CatData by actor id; if none is found it logs and returns
		/// false, leaving the fields already assigned in place. Traits are rebuilt only after data
		/// is found, because UpdateTraits reads data.traits and Rarity.
		/// </summary>
		public virtual bool LoadFromString(string str)
		{

			bool succeeded = false;
			CoreData core = JsonConvert.DeserializeObject<CoreData>(str);
			this.stars = core.stars;
			// A false collared value reaches the IsLocked setter, which only logs.
			this.IsLocked = core.collared;
			this.guid = core.guid;
			this.extraStars = core.extraStars;
			this.data = KoSingletonManager<CharacterManager>.Get.GetCatData(core.actorID);
			this.DamageReceived = core.damageReceived;
			
			if (this.data != null)
			{
				UpdateTraits();
				this.prestigeFamily = core.prestigeFamily;
				this.isNew = core.isNew;
				this.bonusesOwnedStates = core.bonusesOwnedState;
				// Older saves carry only the bool list; each true becomes Owned and each false
				// NotOwned.
				if (this.bonusesOwnedStates == null)
				{
					this.bonusesOwnedStates = new List<CatBonusOwnedState>();
					if (core.bonusesOwnedStates != null) 
					{
						for (int i = 0; i < core.bonusesOwnedStates.Count; i++)
						{
							this.bonusesOwnedStates.Add(core.bonusesOwnedStates[i] ? CatBonusOwnedState.Owned : CatBonusOwnedState.NotOwned);
						}
					}
				}
				succeeded = true;
			}
			else
			{
				KoLogger.LogError("Serialization", string.Format("[CatInstance] LoadFromString: Unable to find cat data for actor ID \"{0}\"", core.actorID));
			}
			return succeeded;
		}
		#endregion

		#region ICustomSerializationItem Members

		public string Name
		{
			get { return this.data.name; }
		}

		public int Size
		{
			get { return 0; }
		}

		#endregion

		/// <summary>
		/// Later reads pad the emptied list back with NotOwned.
		/// </summary>
		public void ClearAllBonuses()
		{
			this.bonusesOwnedStates.Clear();
		}
		
		#region Cat Game Mechanics
		
		/// <summary>
		/// Clears damage and dispatches UPDATE_DEATH_STATE with true for this tickerSave.
		/// </summary>
		public void Revive()
		{
			this.ResetHealth();
			KoEvents.DispatchEvent("UPDATE_DEATH_STATE", new object[] { tickerSave, true });
		}

		public void ResetHealth()
		{
			this.DamageReceived = 0d;
		}

		/// <summary>
		/// Sets damage to the current TotalHealth so CurrentHealth reads 0, then dispatches the
		/// death state with false.
		/// </summary>
		public void Kill()
		{
			this.DamageReceived = this.TotalHealth;
			KoEvents.DispatchEvent("UPDATE_DEATH_STATE", new object[] { tickerSave, false });
		}

		/// <summary>
		/// Ignores non-positive damage and cats already at 0 health; the death event fires only on
		/// the hit that takes health to 0. E.g. total 100 and received 90: a 15 hit makes received
		/// 105 and health 0, and the event is dispatched.
		/// </summary>
		public void DealDamage(double damage)
		{
			if (this.CurrentHealth > 0d && damage > 0d)
			{
				DamageReceived += damage;

				if (this.CurrentHealth <= 0)
				{
					KoEvents.DispatchEvent("UPDATE_DEATH_STATE", new object[] { tickerSave, false });				
				}
			}
		}

		/// <summary>
		/// The heal amount comes from the Heal modifier, with its compounding percent scaled by the
		/// clamped fraction and TotalHealth as the flat base; it is subtracted from DamageReceived,
		/// floored at 0. Returns false at full health or when the amount is not positive.
		/// </summary>
		public bool Heal(float percentageOfMax)
		{
			bool doesHeal = false;

			Modifier healingModifier = GetCachedModifier("Heal").GetValue();
			percentageOfMax = Mathf.Clamp01(percentageOfMax);
			healingModifier.PercentCompounding *= percentageOfMax;
			healingModifier.Flat += this.TotalHealth;

			if (this.CurrentHealth < this.TotalHealth && healingModifier.Result > 0)
			{
				doesHeal = true;
				this.DamageReceived -= healingModifier.Result;
				if (this.DamageReceived < 0)
				{
					this.DamageReceived = 0;
				}
			}

			return doesHeal;
		}

		#endregion
		#region Cat Bonus

		/// <summary>
		/// Bonuses owned by another actor always read NotOwned.
		/// </summary>
		public CatBonusOwnedState GetBonusOwnedState(CatBonus bonus)
		{
			CatBonusOwnedState state = CatBonusOwnedState.NotOwned;

			if (bonus.bonusOwner == this.data.actorID)
			{
				state = this.GetBonusIndexOwnedState(bonus.index);
			}

			return state;
		}

		/// <summary>
		/// Pads the list to data.bonuses.Count before reading; an invalid index logs and returns
		/// NotOwned.
		/// </summary>
		public CatBonusOwnedState GetBonusIndexOwnedState(int index)
		{
			CatBonusOwnedState state = CatBonusOwnedState.NotOwned;

			if (index >= 0 && index < this.data.bonuses.Count)
			{
				for (int i = this.bonusesOwnedStates.Count; i < this.data.bonuses.Count; ++i)
				{
					this.bonusesOwnedStates.Add(CatBonusOwnedState.NotOwned);
				}
				state = this.bonusesOwnedStates[index];
			}
			else
			{
				Debug.LogErrorFormat("[CatInstance] GetBonusIndexOwnedState: index {0} is not valid", index);
			}

			return state;
		}

		/// <summary>
		/// Needs a tickerSave, an unowned bonus, level plus extraLevels at least bonus.level, and
		/// the previous bonus owned. E.g. with bonuses at levels 10 and 25 and a level 30 cat
		/// owning none, index 0 can be bought, but index 1 cannot until index 0 is owned.
		/// </summary>
		public bool CanPurchaseBonusIndex(int index)
		{
			bool result = false;

			if (this.tickerSave != null)
			{
				if (index >= 0 && index < this.data.bonuses.Count)
				{
					if (this.GetBonusIndexOwnedState(index) == CatBonusOwnedState.NotOwned)
					{
						CatBonus bonus = this.data.bonuses[index];

						result = (this.tickerSave.level + this.tickerSave.extraLevels) >= bonus.level;
					}
					// Runs even when this bonus is already owned; result is already false in that
					// case.
					if ((index > 0) && this.GetBonusIndexOwnedState(index - 1) == CatBonusOwnedState.NotOwned)
					{
						result = false;
					}
				}
				else
				{
					Debug.LogErrorFormat("[CatInstance] CanPurchaseBonusIndex: index {0} is not valid", index);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Distinct (boostID, target) pairs in first-seen order; KeyValuePair equality compares
		/// both key and value.
		/// </summary>
		public List<KeyValuePair<string, string>> GetUniqueCatBonusIDs()
		{
			List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < this.data.bonuses.Count; ++i)
			{
				CatBonus bonus = this.data.bonuses[i];
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(bonus.boostID, bonus.target);
				if (!keyValuePairs.Contains(kvp))
				{
					keyValuePairs.Add(kvp);
				}
			}

			return keyValuePairs;
		}

		/// <summary>
		/// All bonuses matching both boostID and target, in data order.
		/// </summary>
		public List<CatBonus> GetAllCatBonusesByID(string boostID, string target)
		{
			List<CatBonus> result = new List<CatBonus>();

			for (int i = 0; i < this.data.bonuses.Count; ++i)
			{
				CatBonus bonus = this.data.bonuses[i];
				if (bonus.boostID == boostID && bonus.target == target)
				{
					result.Add(bonus);
				}
			}

			return result;
		}

		/// <summary>
		/// Counts owned bonuses with this boostID, whatever their target.
		/// </summary>
		public int GetOwnedCatBonusesByID(string boostID)
		{
			int result = 0;

			for (int i = 0; i < this.data.bonuses.Count; ++i)
			{
				CatBonus bonus = this.data.bonuses[i];
				if (bonus.boostID == boostID && this.GetBonusIndexOwnedState(i) != CatBonusOwnedState.NotOwned)
				{
					result++;
				}
			}

			return result;
		}
		#endregion

		/// <summary>
		/// Returns the live list; the next UpdateTraits replaces it rather than editing it.
		/// </summary>
		public List<ActorTrait> GetTraits()
		{
			return mCurrentTraits;
		}

		/// <summary>
		/// Clears ownership at bonus.index without checking bonus.bonusOwner.
		/// </summary>
		public bool RemoveUpgrade(CatBonus bonus)
		{
			return this.SetBonusIndexOwnedState(bonus.index, CatBonusOwnedState.NotOwned);
		}

		/// <summary>
		/// Pads with NotOwned and then writes; an out-of-range index logs and returns false.
		/// </summary>
		public bool SetBonusIndexOwnedState(int index, CatBonusOwnedState isOwned)
		{
			bool result = false;
			if (index >= 0 && index < this.data.bonuses.Count)
			{
				for (int i = this.bonusesOwnedStates.Count; i < this.data.bonuses.Count; ++i)
				{
					this.bonusesOwnedStates.Add(CatBonusOwnedState.NotOwned);
				}
				this.bonusesOwnedStates[index] = isOwned;
				result = true;
			}
			else
			{
				Debug.LogErrorFormat("[CatInstance] SetBonusIndexOwnedState: index {0} is not valid", index);
			}
			return result;
		}
		
		#region Stat Bonuses
		/// <summary>
		/// Turns each active buff that passes every restriction into a StatBonus aimed at cat
		/// guids, valued at the current boosted stars.
		/// </summary>
		public List<StatBonus> GetActiveBuffsAsStatBonuses(params IRestriction<BuffData>[] restrictions)
		{
			ProfilerRef.Begin ("StatCTOR");
			List<CatBuff> activeBuffs = GetActiveBuffsAfterModifications();
			
			List<StatBonus> ret = new List<StatBonus>();
			
			for (int i = 0; i < activeBuffs.Count; i++)
			{
				CatBuff buffInstance = activeBuffs[i];
				BuffData buff = buffInstance.Buff;
				
				//check restrixtions, all must pass to continue
				bool check = true;
				// The &= evaluates every restriction, even after one has failed.
				if (restrictions != null)
				{
					for (int j = 0; j < restrictions.Length; j++)
						check &= restrictions[j].CanUseItem(buff);
				}
				
				if (check)
				{
					// Neighbours are the ticker saves in the slots on either side; without a
					// tickerSave there are none.
					var beforeThisCat = tickerSave != null ? KoSingletonManager<PlayerInfo>.Get.FindTickerSave(tickerSave.catSlot - 1) : null;
					var afterThisCat = tickerSave != null ? KoSingletonManager<PlayerInfo>.Get.FindTickerSave(tickerSave.catSlot + 1) : null;
					List<uint> targetHashes = new List<uint>();
					switch (buff.target)
					{
						case "Self":
							targetHashes.Add(this.guid);
							break;
						case "Previous":
							if (beforeThisCat != null && beforeThisCat.catInstance != null)
							{
								targetHashes.Add(beforeThisCat.catInstance.guid);
							}
							break;
						case "Next":
							if (afterThisCat != null && afterThisCat.catInstance != null)
							{
								targetHashes.Add(afterThisCat.catInstance.guid);
							}
							break;
						// Takes up to MaxAffectedCount entries from the ticker's close-cat
						// enumeration; a missing count reads as 0, which yields no targets.
						case "Close":
							Ticker cursedCat = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(this);
							if (cursedCat != null)
							{
								IEnumerator<Ticker.CloseCatEntry> closeCatEnumerator = cursedCat.GetCloseCatEntries();
								var maxAllowedTargetCount = buff.MaxAffectedCount(this.NumberOfBoostedStars).GetValueOrDefault();
								while (closeCatEnumerator.MoveNext() && targetHashes.Count < maxAllowedTargetCount)
								{
									Ticker.CloseCatEntry closeCatEntry = closeCatEnumerator.Current;
									if (closeCatEntry.ticker != null && closeCatEntry.ticker.Cat != null)
									{
										targetHashes.Add(closeCatEntry.ticker.Cat.guid);
									}
								}
							}

							// This combination is logged and the buff skipped; continue moves on
							// to the next buff.
							if (buff.boostData.effect == "CatStarIncrease")
							{
								KoLogger.LogError("The boost effect 'CatStarIncrease' is not compatible with the target 'Close'");
								continue;
							}
							break;
						// Any other target string is hashed into a single target id.
						default:
							targetHashes.Add(HashedString.StringToUInt(buff.target));
							break;
					}
					
					StatBonus retBonus = new StatBonus()
					{
						id = buff.id,
						op = buff.boostData.op,
						effect = buff.boostData.effect,
						value = buffInstance.GetBuffValueByStars(NumberOfBoostedStars),
						targetHashes = targetHashes,
						targetTrait = buff.targetTrait,
						source = ModifierSource.Cats
					};
					
					ret.Add(retBonus);
				}
			}
			// Placed after the loop, so the skip above does not bypass it.
			ProfilerRef.End ();
			return ret;
		}
		#endregion
		#region cached modifiers
		
		/// <summary>
		/// The ModifierChangedEvent is optional; without one, each cached modifier gets null in its
		/// dirty check.
		/// </summary>
		private void OnBuffsAndAbilitiesReconstructed(EventParamsInfo epi)
		{
			ModifierChangedEvent mce = null;
			if (epi.UnnamedParameterCount > 0 && epi[0] is ModifierChangedEvent)
			{
				mce = epi.GetParameter<ModifierChangedEvent> (0);
			}

			foreach (CachedModifier cachedModifier in cachedModifiers.Values)
			{
				cachedModifier.CheckIfDirty(mce);
			}
		}
		
		private Dictionary<string, CachedModifier> cachedModifiers = new Dictionary<string, CachedModifier>();
		
		#endregion
	}
}
