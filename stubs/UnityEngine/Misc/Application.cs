// Stand-in for Unity's Application: an Android phone's answers (platform, language, reachability), data folders on
// this machine (persistentDataPath: $CATASTROPHE_DATA, else savedata/ in the working folder), the log event,
// OpenURL (logged), CaptureScreenshot (a blank file) and Quit (OnApplicationQuit on every object, then the start exits).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static bool s_InLog;

		internal static void ResetLog() { logMessageReceived = null; }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler == null || s_InLog) return;
			s_InLog = true;
			try
			{
				handler(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception in a log handler: " + e);
			}
			finally
			{
				s_InLog = false;
			}
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("CATASTROPHE_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string dataPath { get { return Path.GetFullPath(AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string identifier { get { return "com.quavarel.catastrophe"; } }
		public static string version { get { return "1.0"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = 30;

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			try
			{
				string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllBytes(path, new byte[0]);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static void CaptureScreenshot(string filename, int superSize) { CaptureScreenshot(filename); }

		/// <summary>Sends OnApplicationQuit to every object, saves PlayerPrefs and destroys everything at the end of
		/// the frame (at once outside a frame); the start then exits.</summary>
		public static void Quit()
		{
			Runtime.QuitRequested = true;
			if (!Runtime.InFrame) Runtime.Quit();
		}
	}
}
