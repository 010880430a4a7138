using System;

namespace Catastrophe
{
	/// <summary>What a bonus changes: the stat (effect), how (op: Flat, PercentIncrementing or PercentCompounding, the part of the modifier it changes) and its description.</summary>
	[Serializable]
	public class BoostData
	{
		public string id;
		public string effect;
		public string op;
		public string desc;
	}
}
