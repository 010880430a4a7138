// Stand-in for Unity's Camera: an orthographic camera over the 1280x720 screen; Camera.main is the enabled camera
// on an active object tagged "MainCamera" (or named "Main Camera"); screen/world conversions are linear maps.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] bool m_Orthographic = true;
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } set { } }

		static Camera s_Main;

		public static Camera main
		{
			get
			{
				// the last answer while it still qualifies (the game asks every frame)
				if (s_Main != null && s_Main.enabled && s_Main.gameObject.activeInHierarchy && s_Main.gameObject.tag == "MainCamera") return s_Main;
				Camera named = null;
				foreach (Object o in Runtime.FindObjects(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (!c.enabled) continue;
					if (c.gameObject.tag == "MainCamera") return s_Main = c;
					if (named == null && c.gameObject.name == "Main Camera") named = c;
				}
				return named;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Object o in Runtime.FindObjects(typeof(Camera)))
					if (((Camera)o).enabled) list.Add((Camera)o);
				return list.ToArray();
			}
		}

		/// <summary>Units of world per screen pixel (orthographic: 2 * size over the screen height).</summary>
		float UnitsPerPixel { get { return 2f * m_OrthographicSize / pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float u = UnitsPerPixel;
			return new Vector3(cam.x + (position.x - pixelWidth / 2f) * u, cam.y + (position.y - pixelHeight / 2f) * u, cam.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float u = UnitsPerPixel;
			return new Vector3((position.x - cam.x) / u + pixelWidth / 2f, (position.y - cam.y) / u + pixelHeight / 2f, position.z - cam.z);
		}

		/// <summary>Headless: draws nothing.</summary>
		public void Render() { }
	}
}
