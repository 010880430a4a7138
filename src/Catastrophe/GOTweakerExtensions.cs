/*
 * Lets a GameObject start an eased scale tween on itself, queued with no added delay and chainable
 * like GOTweaker's calls.
 */
using UnityEngine;

namespace Catastrophe
{
	/// <summary>Tweens started from a GameObject itself.</summary>
	public static class GOTweakerExtensions
	{
		public static GOTweaker MoveScale(this GameObject go, Vector3 from, Vector3 to, float duration, GOTweaker.MoveStyle style, uint id = 0)
		{
			return GOTweaker.StartLater(go, 0f, new GOTweaker.GOTweakerMoveScale(go, from, to, duration, style, id));
		}
	}
}
