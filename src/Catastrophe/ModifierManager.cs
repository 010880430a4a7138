using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Catastrophe.Consts;

namespace Catastrophe
{
	/// <summary>
	/// Aggregates the stat bonuses in play into modifiers: the buffs of the cats in slots (and, where their buffs allow it,
	/// of the cats in the inventory), the level bonuses the cats have bought, their running abilities and the bonuses of the
	/// slots' levels. A bonus targets names (hashed, e.g. "Global", "Boss") or cats (their guids), and may ask for a trait.
	/// Also holds the buff tables and the tuning curves.
	/// </summary>
	public class ModifierManager : KoSingletonManager<ModifierManager>
	{
		public const string GLOBAL = "Global";
		public const string OP_FLAT = "Flat";
		public const string OP_PERCENT_INCREMENTING = "PercentIncrementing";
		public const string OP_PERCENT_COMPOUNDING = "PercentCompounding";

		protected const string BUFFS_PATH = "StaticData/Buffs";
		protected const string ABILITIES_PATH = "StaticData/Abilities";
		protected const string PERMANENT_BUFFS_PATH = "StaticData/PermanentBuffs";
		protected const string CURVES_PATH = "StaticData/Curves";

		private Dictionary<string, BuffData> mBuffs;
		private Dictionary<string, PermanentBuffData> mPermanentBuffs;
		private Dictionary<string, CurveData> mCurves;

		private List<StatBonus> mBonuses = new List<StatBonus>();
		private int mBonusesFrame = -1;
		private bool mCollecting;

		#region Static data
		void LoadTables()
		{
			if (mBuffs != null)
			{
				return;
			}

			mBuffs = new Dictionary<string, BuffData>();
			foreach (BuffData buff in KoAssetLoader.LoadJSONList<BuffData>(BUFFS_PATH) ?? new List<BuffData>())
			{
				mBuffs[buff.id] = buff;
			}
			foreach (AbilityData ability in KoAssetLoader.LoadJSONList<AbilityData>(ABILITIES_PATH) ?? new List<AbilityData>())
			{
				mBuffs[ability.id] = ability;
			}

			mPermanentBuffs = new Dictionary<string, PermanentBuffData>();
			foreach (PermanentBuffData buff in KoAssetLoader.LoadJSONList<PermanentBuffData>(PERMANENT_BUFFS_PATH) ?? new List<PermanentBuffData>())
			{
				mPermanentBuffs[buff.id] = buff;
			}

			mCurves = new Dictionary<string, CurveData>();
			foreach (CurveData curve in KoAssetLoader.LoadJSONList<CurveData>(CURVES_PATH) ?? new List<CurveData>())
			{
				mCurves[curve.id] = curve;
			}
		}

		public BuffData GetBuffData(string id)
		{
			LoadTables();
			BuffData result = null;
			if (id != null)
			{
				mBuffs.TryGetValue(id, out result);
			}
			return result;
		}

		public PermanentBuffData GetPermanentBuffData(string id)
		{
			LoadTables();
			PermanentBuffData result = null;
			if (id != null && !mPermanentBuffs.TryGetValue(id, out result))
			{
				KoLogger.LogError(string.Format("[ModifierManager] GetPermanentBuffData: no buff \"{0}\"", id));
			}
			return result;
		}

		/// <summary>The value of a tuning curve at x; 0 (and an error) for a curve that does not exist.</summary>
		public double GetCurveValue(string curveID, double x)
		{
			LoadTables();
			CurveData curve;
			if (curveID == null || !mCurves.TryGetValue(curveID, out curve))
			{
				KoLogger.LogError(string.Format("[ModifierManager] GetCurveValue: no curve \"{0}\"", curveID));
				return 0;
			}
			return Curve.Evaluate(curve.variables, x);
		}
		#endregion

		#region Bonuses in play
		/// <summary>The bonuses in play, collected once a frame.</summary>
		List<StatBonus> GetBonuses()
		{
			if (mCollecting || mBonusesFrame == Time.frameCount)
			{
				return mBonuses;
			}

			LoadTables();
			mCollecting = true;
			List<StatBonus> bonuses = new List<StatBonus>();
			try
			{
				if (PlayerInfo.Exists && PlayerInfo.Get.tickerSaves != null)
				{
					for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
					{
						CatInstance cat = PlayerInfo.Get.tickerSaves[i].catInstance;
						if (cat != null && cat.data != null)
						{
							AddCatBuffs(bonuses, cat, BuffFlags.ActiveInCombat);
							AddCatLevelBonuses(bonuses, cat);
							AbilityInstance ability = PlayerInfo.Get.GetAbilityInstanceForCat(cat);
							if (ability != null && ability.IsActive)
							{
								bonuses.Add(ability.ToStatBonus());
							}
						}
					}
				}

				if (PlayerInfo.Exists)
				{
					AddPlayerBonuses(bonuses, PlayerInfo.Get);
				}

				if (CatInventoryManager.Exists)
				{
					foreach (CatInstance cat in CatInventoryManager.Get.GetItemsOfType<CatInstance>())
					{
						AddCatBuffs(bonuses, cat, BuffFlags.ActiveInInventory);
					}
				}

				if (MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null && PlayerInfo.Exists)
				{
					for (CatSlotID slotID = CatSlotID.CatSlot01; slotID <= CatSlotID.CatSlot24; slotID++)
					{
						CatSlotInit slot = MainGameBehaviour.Get.mMainGame.FindCatSlot(slotID);
						if (slot != null && slot.Bonuses != null)
						{
							int slotLevel = PlayerInfo.Get.GetCatSlotLevel(slotID);
							for (int i = 0; i < slot.Bonuses.Count; i++)
							{
								if (slot.Bonuses[i].boostData != null && slotLevel >= slot.Bonuses[i].level)
								{
									bonuses.Add(slot.Bonuses[i].ToStatBonus());
								}
							}
						}
					}
				}
			}
			finally
			{
				mCollecting = false;
			}

			mBonuses = bonuses;
			mBonusesFrame = Time.frameCount;
			return mBonuses;
		}

		/// <summary>The running ad and blimp abilities, the permanent buffs won and the prestige items.</summary>
		void AddPlayerBonuses(List<StatBonus> bonuses, PlayerInfo player)
		{
			for (int i = 0; i < player.adAbilities.Count; i++)
			{
				if (player.adAbilities[i].IsActive)
				{
					bonuses.Add(player.adAbilities[i].ToStatBonus());
				}
			}

			for (int i = 0; i < player.nonrenewingAbilities.Count; i++)
			{
				PIRAbilityInstance ability = player.nonrenewingAbilities[i];
				if (ability.IsActive && ability.data != null && ability.data.boostData != null)
				{
					bonuses.Add(new StatBonus()
					{
						id = ability.data.id,
						effect = ability.data.boostData.effect,
						op = ability.data.boostData.op,
						value = ability.value,
						targetHashes = new List<uint>() { ability.guid != 0 ? ability.guid : HashedString.StringToUInt(ability.data.target) },
						targetTrait = ability.data.targetTrait,
						source = ModifierSource.Abilities
					});
				}
			}

			foreach (PermanentBuffData buff in mPermanentBuffs.Values)
			{
				if (buff.boostData != null && player.activatedPowerups.Contains(HashedString.StringToUInt(buff.id)))
				{
					bonuses.Add(buff.ToStatBonus());
				}
			}

			for (int i = 0; i < player.prestigeItems.Count; i++)
			{
				PrestigeItem item = player.prestigeItems[i];
				if (item != null && item.data != null && !string.IsNullOrEmpty(item.data.effect))
				{
					bonuses.Add(new StatBonus()
					{
						id = item.data.id,
						effect = item.data.effect,
						op = OP_PERCENT_INCREMENTING,
						value = item.data.valuePerLevel * item.CurrentLevel,
						targetHashes = new List<uint>() { HashedString.StringToUInt(GLOBAL) },
						source = ModifierSource.Other
					});
				}
			}
		}

		static void AddCatBuffs(List<StatBonus> bonuses, CatInstance cat, BuffFlags where)
		{
			List<StatBonus> catBonuses = cat.GetActiveBuffsAsStatBonuses();
			for (int i = 0; i < catBonuses.Count; i++)
			{
				BuffData buff = Get.GetBuffData(catBonuses[i].id);
				if (buff != null && (buff.flags & where) != 0)
				{
					bonuses.Add(catBonuses[i]);
				}
			}
		}

		static void AddCatLevelBonuses(List<StatBonus> bonuses, CatInstance cat)
		{
			for (int i = 0; i < cat.data.bonuses.Count; i++)
			{
				CatBonus bonus = cat.data.bonuses[i];
				if (cat.GetBonusIndexOwnedState(i) == CatInstance.CatBonusOwnedState.Owned)
				{
					StatBonus statBonus = bonus.ToStatBonus();
					if (bonus.target == "Self")
					{
						statBonus.targetHashes = new List<uint>() { cat.guid };
					}
					bonuses.Add(statBonus);
				}
			}
		}

		/// <summary>A target name as a hash; a number (a cat's guid) stands for itself.</summary>
		static uint TargetHash(string target)
		{
			uint guid;
			return uint.TryParse(target, out guid) ? guid : HashedString.StringToUInt(target);
		}

		static bool IsUntargetedTrait(ActorTrait trait)
		{
			return trait == ActorTrait.None || trait == ActorTrait.All;
		}

		bool Matches(StatBonus bonus, string effect, ModifierSource? source, uint targetHash)
		{
			return bonus.effect == effect && (!source.HasValue || bonus.source == source.Value) && bonus.targetHashes != null && bonus.targetHashes.Contains(targetHash);
		}
		#endregion

		#region Modifiers
		public static void ApplyBonus(StatBonus bonus, ref Modifier modifier)
		{
			switch (bonus.op)
			{
				case OP_FLAT:
					modifier.Flat += bonus.value;
					break;
				case OP_PERCENT_INCREMENTING:
					modifier.PercentIncrementing += bonus.value;
					break;
				case OP_PERCENT_COMPOUNDING:
					modifier.PercentCompounding *= bonus.value;
					break;
				default:
					Debug.LogErrorFormat("[ModifierManager] ApplyBonus: unknown operator \"{0}\" of bonus \"{1}\"", bonus.op, bonus.id);
					break;
			}
		}

		/// <summary>The bonuses to an effect that target the given name (and no particular trait).</summary>
		public Modifier GetModifiers(string effect, string target, ModifierSource? source = null)
		{
			Modifier result = Modifier.Identity();
			uint targetHash = TargetHash(target);
			List<StatBonus> bonuses = GetBonuses();
			for (int i = 0; i < bonuses.Count; i++)
			{
				if (IsUntargetedTrait(bonuses[i].targetTrait) && Matches(bonuses[i], effect, source, targetHash))
				{
					ApplyBonus(bonuses[i], ref result);
				}
			}
			return result;
		}

		public Modifier GetGlobalModifiers(string effect, ModifierSource? source = null)
		{
			return GetModifiers(effect, GLOBAL, source);
		}

		/// <summary>The global bonuses to an effect that come from running abilities.</summary>
		public Modifier GetTempMods(string effect)
		{
			return GetModifiers(effect, GLOBAL, ModifierSource.Abilities);
		}

		/// <summary>Everything that applies to one cat: the global bonuses and those aimed at it, for its traits.</summary>
		public static Modifier GetAggregatedModifierNoNextPrev(string effect, CatInstance cat, ModifierSource? source = null)
		{
			Modifier result = Modifier.Identity();
			uint globalHash = HashedString.StringToUInt(GLOBAL);
			List<ActorTrait> traits = cat.GetTraits();
			List<StatBonus> bonuses = Get.GetBonuses();
			for (int i = 0; i < bonuses.Count; i++)
			{
				StatBonus bonus = bonuses[i];
				if ((Get.Matches(bonus, effect, source, globalHash) || Get.Matches(bonus, effect, source, cat.guid))
					&& (IsUntargetedTrait(bonus.targetTrait) || (traits != null && traits.Contains(bonus.targetTrait))))
				{
					ApplyBonus(bonus, ref result);
				}
			}
			return result;
		}

		/// <summary>Whether a bonus to the effect is in play for the target name.</summary>
		public bool GetToggle(string effect, string target)
		{
			return HasBonus(effect, TargetHash(target), null);
		}

		public bool GetSlotToggle(string effect, CatSlotID slotID)
		{
			return HasBonus(effect, HashedString.StringToUInt(slotID.ToString()), null);
		}

		public bool GetCatToggle(string effect, CatInstance cat)
		{
			return HasBonus(effect, cat.guid, cat.GetTraits());
		}

		bool HasBonus(string effect, uint targetHash, List<ActorTrait> traits)
		{
			List<StatBonus> bonuses = GetBonuses();
			for (int i = 0; i < bonuses.Count; i++)
			{
				StatBonus bonus = bonuses[i];
				if (bonus.value != 0 && Matches(bonus, effect, null, targetHash)
					&& (IsUntargetedTrait(bonus.targetTrait) || (traits != null && traits.Contains(bonus.targetTrait))))
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
