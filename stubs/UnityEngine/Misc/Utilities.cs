// Stand-in for Unity's small utility classes: StackTraceUtility (the managed stack), ColorUtility (HTML colour
// strings) and RectTransformUtility (screen/rect conversions through the stand-in's linear camera).
using System;

namespace UnityEngine
{
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	public static class ColorUtility
	{
		static int Byte(float f) { return Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }

		public static string ToHtmlStringRGB(Color color)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", Byte(color.r), Byte(color.g), Byte(color.b));
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		/// <summary>
		/// This stub returns true for any non-null rect. Unity intersects the screen ray with the
		/// rect's plane and returns false when it misses.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (rect == null) return false;
			Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
