using System;

namespace Catastrophe
{
	/// <summary>A buff that is switched on for a time (effectDuration seconds, then cooldown seconds before it can run again).</summary>
	[Serializable]
	public class AbilityData : BuffData
	{
		public double value;
		public double effectDuration;
		public double cooldown;
	}
}
