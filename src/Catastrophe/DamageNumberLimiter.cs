using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>Counts the damage numbers on screen, so that small hits stop adding more once there are enough.</summary>
	public class DamageNumberLimiter
	{
		public const int cMaxDamageNumbers = 12;

		List<GameObject> mShown = new List<GameObject>();

		public bool AtLimit { get { return mShown.Count >= cMaxDamageNumbers; } }

		public void Add(GameObject damageNumber)
		{
			if (damageNumber != null && !mShown.Contains(damageNumber))
			{
				mShown.Add(damageNumber);
			}
		}

		public void Remove(GameObject damageNumber)
		{
			mShown.Remove(damageNumber);
		}
	}
}
