using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Quavarel;

namespace Catastrophe
{
	/// <summary>A bonus a cat unlocks at a level of its own; index and bonusOwner are set when the cats are loaded.</summary>
	[Serializable]
	public class CatBonus
	{
		public int level;
		public double value;
		public double cost = 1;
		public string boostID;
		public string target;
		public string titleID;
		public string descID;
		public string spriteID;
		[JsonIgnore]
		public int index;
		[JsonIgnore]
		public ActorID bonusOwner;
		[JsonIgnore]
		public BoostData boostData;

		public StatBonus ToStatBonus()
		{
			if (boostData == null)
			{
				boostData = PlayerInfo.Get.GetBoostData(boostID);
			}
			return new StatBonus()
			{
				id = boostID,
				effect = boostData.effect,
				op = boostData.op,
				value = value,
				targetHashes = new List<uint>() { HashedString.StringToUInt(target) },
				targetTrait = ActorTrait.None,
				source = ModifierSource.Cats
			};
		}
	}
}
