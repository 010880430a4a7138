/*
 * An IDataDownloader that does no network work: it reports no connection and full progress, and
 * its download coroutines end at once without calling the callback. It reads text and sprites from
 * Resources by key. testFolder only affects the paths GetFileURL builds.
 */
using UnityEngine;

using Quavarel.Net;
using Quavarel.Managers;

public class TestDownloader : IDataDownloader
{
	public string testFolder;

	public TestDownloader()
	{
		// Default folder used when none is given.
		this.testFolder = "Assets/TestData";
	}

	public TestDownloader(string testFolder)
	{
		this.testFolder = testFolder;
	}

	public bool IsDownloading
	{
		get { return (false);}
	}

	public float DownloadProgress
	{
		get { return (1);}
	}
		
	public string DownloadProgressString
	{
		get { return (string.Empty);}
	}

	public float Timeout
	{
		get	{ return (0.0f); }
	}
		
	public int MaximumDownloadThreads
	{
		get { return (0); }
	}
		
	public bool IsConnectionAvailable ()
	{
		return (false);
	}
		
	/// <summary>
	/// Ends immediately and never invokes callback, so a caller waiting on it gets no result.
	/// </summary>
	public System.Collections.IEnumerator DownloadFile (string url, DataDownloaderCallback callback)
	{
		yield break;
	}
		
	public System.Collections.IEnumerator BatchDownload (string[] urls, DataDownloaderCallback callback)
	{
		yield break;
	}
		
	public string GetFileURL (string key)
	{
		return (string.Format("{0}/{1}", this.testFolder, key));
	}
		
	public string GetFileText (string key)
	{
		TextAsset file = null;
		if (file == null)
		{
			// Loads from a Resources folder by key rather than from testFolder, and returns null
			// when the asset is absent.
			file = Resources.Load<TextAsset>(key);
		}

		return (file != null) ? file.text : null;
	}
		
	public Sprite GetFileSprite (string key)
	{
		Sprite file = null;
		if (file == null)
		{
			file = Resources.Load<Sprite>(key);
		}
		else
		{
			Debug.LogFormat("Using test version of asset \"<i>{0}</i>\"", key);
		}

		return (file);
	}
}
