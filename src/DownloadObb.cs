/*
 * Gates startup on an expansion file. Start resolves the expansion directory and requests a fetch
 * when either the main or patch path is missing. A coroutine then polls until a main path appears,
 * loads it through Unity's WWW cache, and on success loads the Bootstrap scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;

public class DownloadObb : MonoBehaviour {
    public Text messageLabel;
    private string expPath;
    
    /// <summary>
    /// Stops the load from running twice if loadLevel is started again.
    /// </summary>
    private bool downloadStarted;

    void Start()
    {
        expPath = GooglePlayDownloader.GetExpansionFilePath();

        if (expPath == null)
        {
            messageLabel.text = "External storage is not available!";
        }
        else
        {
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

            // Substring drops the expPath prefix, so it relies on each found path beginning with
            // expPath.
            Debug.Log("[OBBDownloader] Main = ..." + ((mainPath == null)?" NOT AVAILABLE":mainPath.Substring(expPath.Length)));
            Debug.Log("[OBBDownloader] Patch = ..." + ((patchPath == null) ? " NOT AVAILABLE" : patchPath.Substring(expPath.Length)));

            if (mainPath == null || patchPath == null) { 
                GooglePlayDownloader.FetchOBB();
            }
            StartCoroutine(loadLevel());
        }
    }

    protected IEnumerator loadLevel() {
        string mainPath;
        do {
            // The wait comes before the first check, so even an existing file is seen only after
            // 0.5 seconds.
            yield return new WaitForSeconds(0.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

            Debug.Log("[OBBDownloader] waiting mainPath " + mainPath);
        }
        while (mainPath == null);
        if (!downloadStarted)
        {
            downloadStarted = true;
            string uri = "file://" + mainPath;
            Debug.Log("[OBBDownloader] downloading: " + uri);
            // Passes 0 as the cache version number.
            WWW www = WWW.LoadFromCacheOrDownload(uri, 0);

            yield return www;

            // On error the scene stays put, and downloadStarted blocks any retry.
            if (www.error != null)
            {
                Debug.Log("[OBBDownloader] wwww error: " + www.error);
            }
            else {
                KoSceneTools.LoadScene("Bootstrap");
            }
        }
    }
}
