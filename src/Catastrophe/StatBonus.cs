using System;
using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>
	/// One change to a stat, ready for the modifier manager: the stat (effect), how (op), by how much, whom it targets
	/// (hashes of target names, or the guids of cats) and where it comes from.
	/// </summary>
	[Serializable]
	public class StatBonus
	{
		public string id;
		public string effect;
		public string op;
		public double value;
		/// <summary>
		/// Starts empty, not null, so a bonus built without targets matches nothing.
		/// </summary>
		public List<uint> targetHashes = new List<uint>();
		/// <summary>
		/// None or All applies the bonus whatever the target's traits.
		/// </summary>
		public ActorTrait targetTrait;
		public ModifierSource source;
	}
}
