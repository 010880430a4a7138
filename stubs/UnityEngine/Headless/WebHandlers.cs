// Stand-in-only API (not Unity's): lets the service stand-ins under stubs/ answer WWW requests in process.
using System;
using System.Collections.Generic;

namespace UnityEngine.Headless
{
	/// <summary>Answers a request: the response body, or null when this handler does not serve the address.</summary>
	public delegate byte[] WebHandler(string url, byte[] postData, Dictionary<string, string> headers);

	public static class WebHandlers
	{
		static readonly List<WebHandler> s_Handlers = new List<WebHandler>();

		/// <summary>Adds a handler; the handlers are asked in the order they were added. They stay across Engine.Reset.</summary>
		public static void Register(WebHandler handler)
		{
			if (handler != null && !s_Handlers.Contains(handler)) s_Handlers.Add(handler);
		}

		public static void Unregister(WebHandler handler) { s_Handlers.Remove(handler); }

		internal static byte[] Serve(string url, byte[] postData, Dictionary<string, string> headers)
		{
			foreach (WebHandler h in s_Handlers.ToArray())
			{
				byte[] answer = h(url, postData, headers);
				if (answer != null) return answer;
			}
			return null;
		}
	}
}
