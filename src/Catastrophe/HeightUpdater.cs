using UnityEngine;

namespace Catastrophe
{
	/// <summary>Keeps a marker at a cat's hover height, which can be tuned live (QuickTuner "hoverHeight_&lt;cat&gt;").</summary>
	public class HeightUpdater
	{
		private ActorID mActorID;
		private float mHoverHeight;
		private Transform mMarker;

		public HeightUpdater(ActorID actorID, float hoverHeight, Transform marker)
		{
			mActorID = actorID;
			mHoverHeight = hoverHeight;
			mMarker = marker;
		}

		public void Update()
		{
			if (mMarker != null)
			{
				float height = QuickTuner.Get<float>("hoverHeight_" + mActorID, mHoverHeight);
				mMarker.localPosition = new Vector3(mMarker.localPosition.x, height, mMarker.localPosition.z);
			}
		}
	}
}
