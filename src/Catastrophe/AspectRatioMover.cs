using UnityEngine;

namespace Catastrophe
{
	/// <summary>Works out which of the known screen shapes the screen is closest to.</summary>
	public static class AspectRatioMover
	{
		public const string ASPECT_RATIO_CHANGED = "ASPECT_RATIO_CHANGED";

		static readonly AspectRatio[] sAspects =
		{
			AspectRatio.Landscape_16_9, AspectRatio.Landscape_16_10, AspectRatio.Landscape_4_3, AspectRatio.Landscape_3_2,
			AspectRatio.Landscape_5_4, AspectRatio.Landscape_2_1, AspectRatio.Landscape_37_18,
		};
		static readonly float[] sRatios = { 16f / 9f, 16f / 10f, 4f / 3f, 3f / 2f, 5f / 4f, 2f, 37f / 18f };

		/// <summary>The shape closest to the screen's width over height, plus the given adjustment.</summary>
		public static AspectRatio CalcClosestAspect(float aspectAdjustment)
		{
			float aspect = (float)Screen.width / Mathf.Max(1, Screen.height) + aspectAdjustment;
			AspectRatio closest = sAspects[0];
			float closestDiff = float.MaxValue;
			for (int i = 0; i < sAspects.Length; ++i)
			{
				float diff = Mathf.Abs(sRatios[i] - aspect);
				if (diff < closestDiff)
				{
					closestDiff = diff;
					closest = sAspects[i];
				}
			}
			return closest;
		}
	}
}
