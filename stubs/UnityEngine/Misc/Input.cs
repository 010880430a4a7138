// Stand-in for Unity's Input, fed by the start (UnityEngine.Headless.Engine): keys and mouse buttons pressed for a
// frame, the mouse position; no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();

		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Always 0 in this stub, so code that reads touches never runs; Unity reports the fingers
		/// on a touch screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return s_Held.Contains(MouseKey(button)); }
		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(MouseKey(button)); }
		public static bool GetMouseButtonUp(int button) { return s_Up.Contains(MouseKey(button)); }

		public static Touch GetTouch(int index)
		{
			throw new UnityException("Index out of bounds.");
		}

		internal static KeyCode MouseKey(int button) { return KeyCode.Mouse0 + button; }

		/// <summary>Queues a press (down) or release (up) that the next frame sees.</summary>
		internal static void Queue(KeyCode key, bool down) { s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, down)); }

		internal static void BeginFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyValuePair<KeyCode, bool> p in s_Pending)
			{
				if (p.Value) { if (s_Held.Add(p.Key)) s_Down.Add(p.Key); }
				else if (s_Held.Remove(p.Key)) s_Up.Add(p.Key);
			}
			s_Pending.Clear();
		}

		internal static void EndFrame() { }

		internal static void Reset()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Pending.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}
}
