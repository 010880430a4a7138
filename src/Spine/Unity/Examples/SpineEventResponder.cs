/*
 * Subscribes to the SkeletonAnimation's event stream at Start and unsubscribes in OnDestroy, so
 * the animation state keeps no handler of a destroyed component.
 */
using UnityEngine;
using Catastrophe;

namespace Spine.Unity.Examples
{
	/// <summary>Answers the Spine events of its skeleton: with doBlackOnStrike, each "Strike" flashes the skeleton black.</summary>
	public class SpineEventResponder : MonoBehaviour
	{
		public bool doBlackOnStrike;

		private SkeletonAnimation mSkelAnim;

		void Start()
		{
			mSkelAnim = GetComponent<SkeletonAnimation>();
			// Without a SkeletonAnimation or its state, nothing is subscribed and the component
			// stays idle.
			if (mSkelAnim != null && mSkelAnim.state != null)
			{
				mSkelAnim.state.Event += OnSpineEvent;
			}
		}

		void OnDestroy()
		{
			if (mSkelAnim != null && mSkelAnim.state != null)
			{
				mSkelAnim.state.Event -= OnSpineEvent;
			}
		}

		void OnSpineEvent(AnimationState state, int trackIndex, Event e)
		{
			// Events are matched by their data name, so only events named exactly "Strike" react.
			if (doBlackOnStrike && e.Data.name == "Strike")
			{
				GOTweaker.LerpColour(gameObject, 0.15f, Color.black, Color.white, GOTweaker.ColorSetterMode.ColorOnly, GOTweaker.COLOR_ALL);
			}
		}
	}
}
