// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: they hold their settings (sorting, render mode,
// alpha, interactable) and draw nothing.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] Camera m_Camera;
		[SerializeField] bool m_OverrideSorting;
		[SerializeField] string m_SortingLayerName = "Default";
		[SerializeField] int m_SortingOrder;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value ?? "Default"; } }
		public int sortingLayerID { get { return SortingLayer.NameToID(m_SortingLayerName); } set { m_SortingLayerName = SortingLayer.IDToName(value); } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}

	public sealed class CanvasRenderer : Component
	{
		public Texture texture { get; private set; }

		public void SetTexture(Texture texture) { this.texture = texture; }
	}
}
