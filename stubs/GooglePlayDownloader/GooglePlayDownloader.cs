// Stand-in for Google Play's OBB downloader plugin (GooglePlayDownloader): the expansion folder is under Application.persistentDataPath and the game needs no expansion file, so none is ever found; fetching logs.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb");
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        // Always null here; no OBB is found.
        return null;
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void FetchOBB()
    {
        Debug.Log("[OBB downloader stand-in] FetchOBB: there are no expansion files to fetch");
    }
}
