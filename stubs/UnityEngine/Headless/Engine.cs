// Stand-in-only API (not Unity's): how the start (player/) and the tests drive the headless engine - scene builders,
// frames, input, application focus, and a reset between tests.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.Headless
{
	public static class Engine
	{
		/// <summary>Registers the builder that makes the scene of this name (SceneManager.LoadScene calls it).</summary>
		public static void RegisterScene(string name, Action builder) { SceneManager.Register(name, builder); }

		/// <summary>Runs one frame of the player loop (paced to about 30 frames a second).</summary>
		public static void Frame() { Runtime.RunFrame(); }

		/// <summary>Runs frames for this many seconds of real time (at least one frame), or until the application quits.</summary>
		public static void Run(double seconds)
		{
			double end = Time.Clock + seconds;
			do
			{
				Runtime.RunFrame();
			}
			while (!Runtime.HasQuit && Time.Clock < end);
		}

		/// <summary>True once Application.Quit has run (OnApplicationQuit sent, everything destroyed).</summary>
		public static bool HasQuit { get { return Runtime.HasQuit; } }

		/// <summary>Presses (down) or releases (up) a key or mouse button (KeyCode.Mouse0...) for the next frame.</summary>
		public static void SetKey(KeyCode key, bool down) { Input.Queue(key, down); }

		public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }

		public static void SendApplicationFocus(bool hasFocus) { Runtime.SendToAll("OnApplicationFocus", hasFocus); }

		public static void SendApplicationPause(bool paused) { Runtime.SendToAll("OnApplicationPause", paused); }

		/// <summary>The objects in the scene (not prefab templates), in creation order.</summary>
		public static List<GameObject> Objects() { return Runtime.LiveObjects(); }

		/// <summary>The object's path of names from its root, "Root/Child/Object".</summary>
		public static string PathOf(GameObject go) { return Runtime.PathOf(go); }

		/// <summary>Destroys every object and clears the scene, the pending loads, queues, time, input, PlayerPrefs in
		/// memory and the Resources cache, so that a second test in the same process starts clean. Scene builders
		/// and web handlers stay registered.</summary>
		public static void Reset()
		{
			Runtime.Reset();
			SceneManager.Reset();
			Resources.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Screen.Reset();
			Application.ResetLog();
			EventSystems.EventSystem.current = null;
			RenderTexture.active = null;
		}
	}
}
