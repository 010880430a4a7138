// Stand-in for Unity's Debug: the log goes to standard error (LogException with the stack trace) and to
// Application.logMessageReceived; drawing helpers draw nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args), context); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), context); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), context); }

		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) return;
			string text = exception.GetType().FullName + ": " + exception.Message;
			Emit(LogType.Exception, text, exception.ToString(), context);
		}

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		static void Write(LogType type, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			// Only errors carry a stack trace in this stub. Logs and warnings reach
			// logMessageReceived with an empty one, whereas Unity supplies a stack trace for these
			// types too by default.
			string stack = type == LogType.Error ? Environment.StackTrace : "";
			Emit(type, text, stack, context);
		}

		/// <summary>
		/// The context object is ignored here. Unity uses it to point at the object in the editor.
		/// </summary>
		static void Emit(LogType type, string text, string stack, Object context)
		{
			string prefix;
			switch (type)
			{
				case LogType.Warning: prefix = "Warning: "; break;
				case LogType.Error: prefix = "Error: "; break;
				case LogType.Exception: prefix = "Exception: "; break;
				case LogType.Assert: prefix = "Assert: "; break;
				default: prefix = ""; break;
			}
			Console.Error.WriteLine(type == LogType.Exception ? prefix + stack : prefix + text);
			Application.RaiseLog(text, stack, type);
		}
	}
}
