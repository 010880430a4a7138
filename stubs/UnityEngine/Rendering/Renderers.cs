// Stand-in for Unity's renderers (Renderer, MeshRenderer, LineRenderer) and SortingLayer: components
// that hold their material, sorting and line settings and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[SerializeField] string m_SortingLayerName = "Default";
		[SerializeField] int m_SortingOrder;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

		/// <summary>
		/// In this stub, material and sharedMaterial are the same object. Unity's material getter
		/// makes a per-renderer copy on first use, so edits here reach every renderer sharing it.
		/// </summary>
		public Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value ?? "Default"; } }
		public int sortingLayerID { get { return SortingLayer.NameToID(m_SortingLayerName); } set { m_SortingLayerName = SortingLayer.IDToName(value); } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public class MeshRenderer : Renderer { }

	public sealed class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];

		public bool useWorldSpace { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value < 0 ? 0 : value); }
		}

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
	}

	public struct SortingLayer
	{
		static readonly List<string> s_Names = new List<string> { "Default" };

		/// <summary>Headless every sorting layer name exists; its id is its order of first use.</summary>
		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int i = s_Names.IndexOf(name);
			if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
			return i;
		}

		internal static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : "Default"; }
	}
}
