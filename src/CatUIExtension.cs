/*
 * Turns a horizontal ScrollRect's normalized x position into a child index, spreading children
 * evenly between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;

public static class CatUIExtension
{
	public static int ObjectClosestToCenter(this ScrollRect scrollRect)
	{
		int index = 0;
		if (scrollRect.content.childCount > 1)
		{
			int maxIndex = scrollRect.content.childCount - 1;
			// For example, with 5 children and x = 0.6, the index is round(0.6 × 4) = 2, and the
			// clamp keeps overscroll inside 0..4.
			index = Mathf.Clamp(Mathf.RoundToInt(scrollRect.normalizedPosition.x * maxIndex), 0, maxIndex);
		}
		return index;
	}
}
