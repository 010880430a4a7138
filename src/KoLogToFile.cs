/*
 * Mirrors every Unity log message into a timestamped text file under the persistent data path's
 * logs folder. The first instance to start becomes the shared instance and survives scene loads.
 * Before it opens its file, it trims old logs so the folder stays within ALLOCATED_LOG_SIZE
 * megabytes. It then subscribes to logMessageReceived. Each entry is written and flushed
 * immediately, and GetSaveContent reads back the current file's full text.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Quavarel.Managers;

public class KoLogToFile : MonoBehaviour
{
    private const string LOG_DIR = "/logs";
    private const string LOG_PATH_FORMAT = "/logs/log_{0}.txt";
    /// <summary>
    /// Budget for the whole logs folder, compared against the megabyte figure from GetMBSize.
    /// </summary>
    private const double ALLOCATED_LOG_SIZE = 5;// in mb

    /// <summary>
    /// Set by the first instance whose Start runs; later instances leave it unchanged and open no
    /// file.
    /// </summary>
    private static KoLogToFile self = null;

    public static bool logToFile = false;

    StreamWriter streamWriter;
    string logPath;

    /// <summary>
    /// Trimming runs before the new file is created, so the file about to be written is never a
    /// deletion candidate.
    /// </summary>
    void Start()
    {
        if (self == null)
        {
            self = this;
            DontDestroyOnLoad(gameObject);

            CleanLogs();

            Application.logMessageReceived += OnLogEntry;

            //create new log file with timestamp
            logPath = Application.persistentDataPath;
            // The slashes, spaces and colons in the local date-time text are replaced with
            // underscores so the result can be used as a file name.
            logPath += string.Format(LOG_PATH_FORMAT, System.DateTime.Now.ToString().Replace("/", "_").Replace(" ", "_").Replace(":", "_"));

            streamWriter = File.AppendText(logPath);
        }
    }

    /// <summary>
    /// Creates the logs folder if it is missing. It adds up the sizes of all files that do not
    /// start with a dot, then deletes files from the front of the path-sorted list until the total
    /// is within the budget.
    /// </summary>
    void CleanLogs()
    {
        //check for existing log directory
        if (!Directory.Exists(Application.persistentDataPath + LOG_DIR))
        {
            Directory.CreateDirectory(Application.persistentDataPath + LOG_DIR);
        }

        //get all logs in directory
        long currentFileSize = 0;
        List<string> logPaths = new List<string>(Directory.GetFiles(Application.persistentDataPath + LOG_DIR));
        // Ordinal-independent List.Sort on full paths; index 0 is always the next file deleted.
        logPaths.Sort();

        //get file size
        for (int i = 0; i < logPaths.Count; ++i)
        {
            //skip meta file
            var fileInfo = new FileInfo(logPaths[i]);
            if (fileInfo.Name.StartsWith(".")) continue;

            currentFileSize += fileInfo.Length;
        }

        double currentFileSizeMB = GetMBSize(currentFileSize);
        Debug.Log("used log mb = " + currentFileSizeMB.ToString("N2") + " used log % = " + (currentFileSizeMB / ALLOCATED_LOG_SIZE).ToString("N2"));

        //delete oldest log until size is satisfied
        while (currentFileSizeMB > ALLOCATED_LOG_SIZE)
        {
            var pathToDelete = logPaths[0];
            var fileToDelete = new FileInfo(pathToDelete);

            //skip meta file
            if (fileToDelete.Name.StartsWith("."))
            {
                logPaths.Remove(pathToDelete);
                continue;
            }

            currentFileSize -= fileToDelete.Length;
            currentFileSizeMB = GetMBSize(currentFileSize);

            File.Delete(pathToDelete);
            logPaths.Remove(pathToDelete);
        }
    }

    double GetMBSize(long byteCount)
    {
        // Example: 5,242,880 bytes / 1024 / 1024 = 5.0 MB.
        return byteCount / 1024.0 / 1024.0;//convert bytes to mb
    }

    void OnLogEntry(string text, string stackTrace, LogType type)
    {
        // Only LogType.Error gets its stack trace appended. Exceptions, asserts and warnings are
        // written as message text alone.
        if (type == LogType.Error)//append stack trace if error
        {
            text += "\n" + stackTrace;
        }

        streamWriter.WriteLine(string.Format("[{0}] {1}", type.ToString(), text));
        streamWriter.Flush();
    }

    /// <summary>
    /// Works on the shared instance when one exists, so it can be called on any KoLogToFile. It
    /// returns an empty string if no writer was opened or the file is gone.
    /// </summary>
    public string GetSaveContent()
    {
        KoLogToFile logger = self != null ? self : this;
        if (logger.streamWriter == null || !File.Exists(logger.logPath))
        {
            return string.Empty;
        }

        logger.streamWriter.Flush();
        // FileShare.ReadWrite lets the file be read while the stream writer still holds it open
        // for appending.
        using (FileStream stream = new FileStream(logger.logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader reader = new StreamReader(stream))
        {
            return reader.ReadToEnd();
        }
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= OnLogEntry;
    }
}
