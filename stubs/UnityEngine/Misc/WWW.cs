// Stand-in for Unity's WWW: file:// addresses read local files; an address a stand-in serves through
// UnityEngine.Headless.WebHandlers is answered in process; any other address fails as with no network
// ("Cannot resolve destination host"). The request is done one frame after it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Headless;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		readonly int m_StartFrame;
		readonly byte[] m_Bytes;
		readonly string m_Error;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_StartFrame = Time.frameCount;
			try
			{
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(url).LocalPath;
					if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
				}
				else
				{
					m_Bytes = WebHandlers.Serve(url, postData, headers ?? new Dictionary<string, string>());
					if (m_Bytes == null) m_Error = "Cannot resolve destination host";
				}
			}
			catch (Exception e)
			{
				m_Bytes = null;
				m_Error = e.Message;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public string url { get; private set; }
		public bool isDone { get { return Time.frameCount > m_StartFrame; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text { get { return isDone && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose() { }
	}

	public sealed class AssetBundle : Object
	{
		/// <summary>Headless no asset bundle can be read: null, as Unity answers for data that is not a bundle.</summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			Debug.LogWarning("AssetBundle.LoadFromMemory: asset bundles are not available headless");
			return null;
		}
	}
}
