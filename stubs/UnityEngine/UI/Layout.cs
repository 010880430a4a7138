// Stand-in for Unity's UI layout and scrolling (ScrollRect, LayoutElement, the layout groups, CanvasScaler,
// GraphicRaycaster, LayoutUtility) and RectOffset: they hold their settings; no layout is computed.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left;
		[SerializeField] int m_Right;
		[SerializeField] int m_Top;
		[SerializeField] int m_Bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			// The value is stored rather than worked out from the content and viewport bounds, and
			// the content never moves. It is clamped to 0..1, and onValueChanged fires at once,
			// only when the clamped value differs. Unity moves the content instead and reports the
			// change from LateUpdate. Example: (1.4, 0.5) is stored as (1, 0.5).
			set
			{
				Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
				if (v == m_NormalizedPosition) return;
				m_NormalizedPosition = v;
				m_OnValueChanged.Invoke(v);
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}

	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1f;
		[SerializeField] float m_MinHeight = -1f;
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;
		[SerializeField] float m_FlexibleWidth = -1f;
		[SerializeField] float m_FlexibleHeight = -1f;

		public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;

		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		[SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField] float m_MatchWidthOrHeight;

		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}

	/// <summary>
	/// This has no members in this stub, so it does no raycasting; Unity's GraphicRaycaster finds
	/// the Graphics under a pointer.
	/// </summary>
	public class GraphicRaycaster : UIBehaviour { }

	/// <summary>Headless no layout is computed: the values of the object's LayoutElement (unset ones count as 0).</summary>
	public static class LayoutUtility
	{
		/// <summary>
		/// Only LayoutElement components count in this stub. Unity also asks every other
		/// ILayoutElement on the object, such as Text, Image and the layout groups, and ranks them
		/// by layoutPriority. Example: enabled elements with minWidth 20 and -1 give 20, since the
		/// start value 0 beats -1.
		/// </summary>
		static float Get(RectTransform rect, Func<LayoutElement, float> value)
		{
			if (rect == null) return 0f;
			float result = 0f;
			foreach (LayoutElement e in rect.GetComponents<LayoutElement>())
				if (e.enabled && !e.ignoreLayout) result = Mathf.Max(result, value(e));
			return result;
		}

		public static float GetMinWidth(RectTransform rect) { return Get(rect, e => e.minWidth); }
		public static float GetMinHeight(RectTransform rect) { return Get(rect, e => e.minHeight); }
		public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth)); }
		public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight)); }
		public static float GetFlexibleWidth(RectTransform rect) { return Get(rect, e => e.flexibleWidth); }
		public static float GetFlexibleHeight(RectTransform rect) { return Get(rect, e => e.flexibleHeight); }
	}
}
