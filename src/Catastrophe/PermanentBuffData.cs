using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;

namespace Catastrophe
{
	/// <summary>A buff the player keeps once won or bought (quest and shop buffs): one row of StaticData/PermanentBuffs.</summary>
	[Serializable]
	public class PermanentBuffData
	{
		public string id;
		public BoostData boostData;
		public double value;
		public string target = "Global";
		public ActorTrait targetTrait;
		public CatRarity rarity;
		public string spriteAtlas;
		public string spriteID;
		public string descriptionLocalizationID;

		/// <summary>The bonus of `count` copies of this buff.</summary>
		public StatBonus ToStatBonus(int count = 1)
		{
			return new StatBonus()
			{
				id = id,
				effect = boostData.effect,
				op = boostData.op,
				value = value * count,
				targetHashes = new List<uint>() { HashedString.StringToUInt(target) },
				targetTrait = targetTrait,
				source = ModifierSource.Shop
			};
		}

		public Sprite RarityBG()
		{
			return KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", rarity.ToString().ToLower() + "_blimp_bg");
		}
	}
}
