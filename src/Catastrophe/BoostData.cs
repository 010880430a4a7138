using System;

namespace Catastrophe
{
	/// <summary>What a bonus changes: the stat (effect), how (op: Flat, PercentIncremental, PercentCompound) and its description.</summary>
	[Serializable]
	public class BoostData
	{
		public string id;
		public string effect;
		public string op;
		public string desc;
	}
}
