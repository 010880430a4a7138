using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	/// <summary>
	/// The static definition of a cat: one row of StaticData/Cats.
	/// A cat's type and faction are among its traits.
	/// </summary>
	[Serializable]
	public class CatData
	{
		public ActorID actorID;
		public string name;
		public string desc;
		public List<ActorTrait> traits = new List<ActorTrait>();
		public bool isUnique;
		public CatRarity defaultRarity;
		public int maxStars;
		public List<int> maxLevelForStar = new List<int>();
		public int? countCap;
		public string caturdayPurchaseItemID;
		public KoTimeWindow VisibilityWindow { get; set; }

		public string catPortraitAtlas;
		public string portraitSpriteID;
		public string fullSpriteID;
		public string silhouetteSpriteID;
		public string powerIcon;
		public string attackPrefab;
		public string critPrefab;
		public Color32 backgroundColor;
		public Color32 gradientColor;
		public float catScale = 1f;
		public float catCardScale = 1f;
		public float hoverHeight;
		public float sizeRadius;
		public float nearRadius;
		public float boundsTop;
		public float boundsBottom;
		public float boundsLeft;
		public float boundsRight;

		public float normalDamage;
		public float attackDelay;
		public float critChargeTime;
		public float multiWeight;
		public float trampleScaler;
		public double health;
		public double critMultiplier;
		public double damageMultiplier;
		public double superCritChance;
		public double superCritMult;
		public PreferredTarget preferredTarget;
		public Dictionary<EnemyFaction, double> factionScaler = new Dictionary<EnemyFaction, double>();

		public List<CatBonus> bonuses = new List<CatBonus>();
		public List<CatBuff> catBuffs = new List<CatBuff>();
		public string catBuffDesc;

		private Dictionary<int, float> mInitialNormalDamage = new Dictionary<int, float>();

		public Color32 rarityColor
		{
			get { return CharacterManager.Get.GetCatRarityData(defaultRarity).rarityColor; }
		}

		public CatType Type
		{
			get { return (CatType)FindTypeTrait(); }
		}

		public CatFaction Faction
		{
			get
			{
				for (int i = 0; i < traits.Count; i++)
				{
					if (traits[i] >= ActorTrait.Faction_Military && traits[i] <= ActorTrait.Faction_Scifi)
					{
						return (CatFaction)traits[i];
					}
				}
				return CatFaction.None;
			}
		}

		public bool IsFlying
		{
			get { return HasTrait(ActorTrait.Flying); }
		}

		public float CritTime
		{
			get { return critChargeTime; }
		}

		public bool HasTrait(ActorTrait trait)
		{
			return traits.Contains(trait);
		}

		public bool IsFaction(CatFaction faction)
		{
			return Faction == faction;
		}

		/// <summary>The type trait of the cat (assault, support or economy), or None.</summary>
		public ActorTrait FindTypeTrait()
		{
			for (int i = 0; i < traits.Count; i++)
			{
				if (traits[i] >= ActorTrait.Type_Assault && traits[i] <= ActorTrait.Type_Economy)
				{
					return traits[i];
				}
			}
			return ActorTrait.None;
		}

		public bool IsPurchasableOnCaturdays()
		{
			return !string.IsNullOrEmpty(caturdayPurchaseItemID);
		}

		/// <summary>Copies of the buffs that are usable in the given situation; the copies may be modified.</summary>
		public List<CatBuff> GetCatBuffsBeforeModifications(BuffArguments arguments)
		{
			List<CatBuff> result = new List<CatBuff>();
			for (int i = 0; i < catBuffs.Count; i++)
			{
				if (catBuffs[i].IsUsable(arguments))
				{
					result.Add(new CatBuff(catBuffs[i]));
				}
			}
			return result;
		}

		/// <summary>How much a star level multiplies a cat: a cat of N stars is worth 2^(N-1) cats of one star.</summary>
		static double StarScale(int stars)
		{
			return Math.Pow(2, Math.Max(stars, 1) - 1);
		}

		/// <summary>Each rarity tier above common adds the base value once more.</summary>
		static double RarityScale(CatRarity rarity)
		{
			return rarity == CatRarity.Invalid ? 1 : 1 + (int)rarity;
		}

		/// <summary>The damage a slot adds at a level: linear in the level, scaled by the slot.</summary>
		public static double CalcSlotDamage(int level, double slotDamageScaler)
		{
			return Math.Max(level, 0) * slotDamageScaler;
		}

		public static double CalcNormalDamage(int level, CatRarity rarity, int stars, double normalDamage, double slotDamageScaler)
		{
			return normalDamage * StarScale(stars) * RarityScale(rarity) * CalcSlotDamage(level, slotDamageScaler);
		}

		public float InitialNormalDamage(int stars)
		{
			return (float)CalcNormalDamage(1, defaultRarity, stars, normalDamage, 1);
		}

		public float CachedInitialNormalDamage(int stars)
		{
			float result;
			if (!mInitialNormalDamage.TryGetValue(stars, out result))
			{
				result = InitialNormalDamage(stars);
				mInitialNormalDamage[stars] = result;
			}
			return result;
		}

		public float InitialCritDamage(int stars)
		{
			return (float)(InitialNormalDamage(stars) * critMultiplier);
		}

		public double InitialNormalDPS(int stars = 1)
		{
			return attackDelay > 0 ? InitialNormalDamage(stars) / attackDelay : 0;
		}

		public double GetUnmodifiedHealth(int stars, int level = 1)
		{
			return health * StarScale(stars) * Math.Max(level, 1);
		}
	}
}
