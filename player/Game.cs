// The start's driver, used by the console program and by the tests: registers the scene builders, loads Bootstrap,
// and plays the player's part (wait, click, tap, key, show, quit) on the headless engine.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	public class Game
	{
		/// <summary>True once the game has quit (Application.Quit, by the game or by Quit()).</summary>
		public bool HasQuit { get { return Engine.HasQuit; } }

		/// <summary>Starts clean (Engine.Reset), registers the scene builders, loads Bootstrap and runs its first frame.</summary>
		public void Start()
		{
			Engine.Reset();
			Scenes.Register();
			Engine.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			SceneManager.LoadScene("Bootstrap");
			Engine.Frame();
		}

		/// <summary>Runs the player loop for this many seconds of real time.</summary>
		public void Wait(double seconds)
		{
			if (!HasQuit) Engine.Run(seconds);
		}

		/// <summary>Clicks the active object whose name (or path ending) is name, then runs one frame: the pointer
		/// handlers of the object (or, as Unity's event system does, of the nearest parent that has one) - down, up,
		/// click, which press a Button (if interactable) or flip a Toggle - and its OnMouseDown/OnMouseUp/
		/// OnMouseUpAsButton messages. Returns null, or an error line when no active object has that name.</summary>
		public string Click(string name)
		{
			if (HasQuit) return "error: the game has quit";
			GameObject target = Find(name);
			if (target == null) return "error: no active object named " + name;
			Vector3 screen = ScreenPosition(target);
			Engine.SetMousePosition(screen);
			PointerEventData data = new PointerEventData(EventSystem.current)
			{
				position = screen,
				pressPosition = screen,
				button = PointerEventData.InputButton.Left,
				clickCount = 1,
				pointerId = -1,
				pointerPress = target,
				pointerEnter = target,
			};
			try
			{
				Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
				Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
				Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
				if (target.activeInHierarchy) target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
				if (target.activeInHierarchy) target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
				if (target.activeInHierarchy) target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			Engine.Frame();
			return null;
		}

		/// <summary>A touch: mouse button 0 down for one frame, then up for one frame.</summary>
		public void Tap()
		{
			if (HasQuit) return;
			Engine.SetKey(KeyCode.Mouse0, true);
			Engine.Frame();
			Engine.SetKey(KeyCode.Mouse0, false);
			Engine.Frame();
		}

		/// <summary>A drag with a finger: mouse button 0 pressed on the active object named from, moved over a few frames
		/// onto the one named to, held still there for half a second, then released. Returns null, or an error line
		/// when either object is missing.</summary>
		public string Drag(string from, string to)
		{
			if (HasQuit) return "error: the game has quit";
			GameObject start = Find(from), end = Find(to);
			if (start == null) return "error: no active object named " + from;
			if (end == null) return "error: no active object named " + to;
			Vector3 a = ScreenPosition(start), b = ScreenPosition(end);
			Engine.SetMousePosition(a);
			Engine.SetKey(KeyCode.Mouse0, true);
			Engine.Frame();
			const int steps = 10;
			for (int i = 1; i <= steps; i++)
			{
				Engine.SetMousePosition(Vector3.Lerp(a, b, i / (float)steps));
				Engine.Frame();
			}
			Engine.Run(0.5);
			Engine.SetKey(KeyCode.Mouse0, false);
			Engine.Frame();
			return null;
		}

		/// <summary>A key down for one frame, then up for one frame.</summary>
		public void Key(KeyCode key)
		{
			if (HasQuit) return;
			Engine.SetKey(key, true);
			Engine.Frame();
			Engine.SetKey(key, false);
			Engine.Frame();
		}

		/// <summary>What the screen shows: one line per active, enabled Text or InputField, "path\ttext" (line breaks
		/// in the text written as \n), in hierarchy order.</summary>
		public List<string> Show()
		{
			List<string> lines = new List<string>();
			if (HasQuit) return lines;
			foreach (GameObject go in HierarchyOrder())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.GetComponents<Component>())
				{
					string text;
					Text t = c as Text;
					InputField f = c as InputField;
					if (t != null && t.enabled) text = t.text;
					else if (f != null && f.enabled) text = f.text;
					else continue;
					lines.Add(Engine.PathOf(go) + "\t" + (text ?? "").Replace("\r", "").Replace("\n", "\\n"));
				}
			}
			return lines;
		}

		/// <summary>Application.Quit: OnApplicationQuit on every object, PlayerPrefs saved, everything destroyed.</summary>
		public void Quit()
		{
			if (!HasQuit) Application.Quit();
		}

		/// <summary>The active object with this name or path ending; of several, the last in hierarchy order (the one
		/// drawn on top).</summary>
		static GameObject Find(string name)
		{
			GameObject found = null;
			string ending = "/" + name.TrimStart('/');
			foreach (GameObject go in HierarchyOrder())
			{
				if (!go.activeInHierarchy) continue;
				if (go.name == name || ("/" + Engine.PathOf(go)).EndsWith(ending)) found = go;
			}
			return found;
		}

		static List<GameObject> HierarchyOrder()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine.Objects())
				if (go.transform.parent == null) Add(go.transform, list);
			return list;
		}

		static void Add(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), list);
		}

		static Vector3 ScreenPosition(GameObject go)
		{
			Camera camera = Camera.main;
			if (camera != null && !(go.transform is RectTransform)) return camera.WorldToScreenPoint(go.transform.position);
			return go.transform.position;
		}

		/// <summary>Runs the handlers of type T on the nearest object, from the target up, that has an active one.</summary>
		static void Execute<T>(GameObject target, Action<T> call) where T : class
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				List<T> handlers = new List<T>();
				foreach (Component c in t.GetComponents<Component>())
				{
					T h = c as T;
					Behaviour b = c as Behaviour;
					if (h != null && (b == null || b.isActiveAndEnabled)) handlers.Add(h);
				}
				if (handlers.Count == 0) continue;
				foreach (T h in handlers) call(h);
				return;
			}
		}
	}
}
