using UnityEngine;

namespace Catastrophe
{
	/// <summary>Sizes of the UI rects the health bars are laid out in.</summary>
	public static class RectExtensions
	{
		/// <summary>The width of the transform's rect; a transform that is no RectTransform has none.</summary>
		public static float GetRectWidth(this Transform transform)
		{
			RectTransform rectTransform = transform as RectTransform;
			return rectTransform != null ? rectTransform.rect.width : 0f;
		}
	}
}
