using System;
using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>
	/// A buff a cat gives: what it boosts, whom (target: Self, Previous, Next, Close or a target name; targetTrait),
	/// when it is active (flags) and how many cats a Close buff reaches at each star level.
	/// </summary>
	[Serializable]
	public class BuffData
	{
		public string id;
		public string target;
		public ActorTrait targetTrait;
		public BoostData boostData;
		public BuffFlags flags;
		public List<int> affectedCount;

		public int? MaxAffectedCount(int stars)
		{
			if (affectedCount == null || affectedCount.Count == 0)
			{
				return null;
			}
			return affectedCount[Math.Max(0, Math.Min(stars - 1, affectedCount.Count - 1))];
		}
	}
}
