/*
 * Declares a downloader contract that reports progress, timeout, thread limit and connectivity,
 * starts single or batch downloads as IEnumerator coroutines with a DownloadResult callback, and
 * offers key-based lookups returning a URL, text or Sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region KoNetworkRequestKeys
namespace Quavarel.Net
{
    public delegate void DataDownloaderCallback( DownloadResult result );

    public interface IDataDownloader
    {
        bool IsDownloading { get; }
        float DownloadProgress { get; }
        string DownloadProgressString { get; }
        float Timeout { get; }
        int MaximumDownloadThreads { get; }

        bool IsConnectionAvailable();

        string GetFileURL( string key );
        string GetFileText( string key );
        Sprite GetFileSprite( string key );
        IEnumerator DownloadFile( string url, DataDownloaderCallback callback );
        IEnumerator BatchDownload( string[] urls, DataDownloaderCallback callback );
    }
}
#endregion
