using System;
using System.Collections.Generic;
using Quavarel;

namespace Catastrophe
{
	/// <summary>A running ability: for whom (the guid of a cat, 0 for everyone), since when, and the stat bonus it gives.</summary>
	public class AbilityInstance
	{
		public AbilityData data;
		public uint guid;
		public DateTime lastTriggeredTime;
		private bool mWasActive;

		public AbilityInstance(AbilityData data, uint guid)
		{
			this.data = data;
			this.guid = guid;
		}

		public double Duration
		{
			get { return data.effectDuration; }
		}

		private double SecondsSinceTriggered
		{
			get { return (MainGame.GameNow - lastTriggeredTime).TotalSeconds; }
		}

		public bool IsActive
		{
			get { return lastTriggeredTime != default(DateTime) && SecondsSinceTriggered < Duration; }
		}

		public double SecondsCooldownRemaining
		{
			get { return lastTriggeredTime == default(DateTime) ? 0 : Math.Max(0, data.cooldown - SecondsSinceTriggered); }
		}

		/// <summary>Follows the ability's time: when it runs out, the buffs are rebuilt without it.</summary>
		public void Update(float deltaTime)
		{
			bool active = IsActive;
			if (mWasActive && !active)
			{
				CatInventoryManager.Get.ReconstructBuffsAndAbilities();
			}
			mWasActive = active;
		}

		public StatBonus ToStatBonus()
		{
			return new StatBonus()
			{
				id = data.id,
				effect = data.boostData.effect,
				op = data.boostData.op,
				value = data.value,
				targetHashes = new List<uint>() { guid != 0 ? guid : HashedString.StringToUInt(data.target) },
				targetTrait = data.targetTrait,
				source = ModifierSource.Abilities
			};
		}
	}
}
