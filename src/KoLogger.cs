using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Logger handler.
/// </summary>
public static class KoLogger
{
    /// <summary>
    /// Logger event delegate.
    /// </summary>
    public delegate void LogEvent(object message);

    /// <summary>
    /// Logger exception event delegate.
    /// </summary>
    public delegate void LogExceptionEvent(Exception exception);

    /// <summary>
    /// General log event when using KoLogger.Log method.
    /// </summary>
    public static event LogEvent onLog;

    /// <summary>
    /// General log event when using KoLogger.LogWarning method.
    /// </summary>
    public static event LogEvent onLogWarning;

    /// <summary>
    /// General log event when using KoLogger.LogError method.
    /// </summary>
    public static event LogEvent onLogError;

    /// <summary>
    /// Exception log event when using KoLogger.LogException method.
    /// </summary>
    public static event LogExceptionEvent onLogException;

    /// <summary>
    /// Log category title for all logs.
    /// </summary>
    public const string ALL = "All";

    /// <summary>
    /// Log category title for all logs, which have no category assigned.
    /// </summary>
    public const string UNCATEGORIZED = "Uncategorized";

    /// <summary>
    /// Currently selected category. Reading it registers the category if it is not known yet.
    /// </summary>
    public static string SelectedCategory
    {
        // Reading a category that is not listed yet creates its empty list through GetLogList. ALL
        // is never added this way, because GetLogList maps it to orderedLogs without registering
        // it.
        get
        {
            if (!categories.Contains(selectedCategory))
            {
                GetLogList(selectedCategory);
            }
            return selectedCategory;
        }
        set
        {
            selectedCategory = value;
        }
    }

    /// <summary>
    /// The initial selection is UNCATEGORIZED, but Clear switches it to ALL. Neither constant is in
    /// the category list until Clear has run once.
    /// </summary>
    private static string selectedCategory = UNCATEGORIZED;
    private static List<string> categories = new List<string>();
    /// <summary>
    /// Holds every stored entry across all categories in logging order; GetLogList hands this same
    /// list out for ALL.
    /// </summary>
    private static LinkedList<LogEntry> orderedLogs = new LinkedList<LogEntry>();
    private static Dictionary<string, LinkedList<LogEntry>> logs = new Dictionary<string, LinkedList<LogEntry>>();

    /// <summary>
    /// Prompt entry point; currently does nothing.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void Prompt(object message){}

    /// <summary>
    /// Prompt-and-pause entry point; currently does nothing.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void PromptAndPause(object message){ }

    /// <summary>
    /// Debug entry point; currently does nothing.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void Debug(object message){}

    /// <summary>
    /// Logs a log entry in the uncategorized category.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void Log(object message)
    {
        Log(UNCATEGORIZED, message);
    }

    /// <summary>
    /// Logs a warning entry in the uncategorized category.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void LogWarning(object message)
    {
        LogWarning(UNCATEGORIZED, message);
    }

    /// <summary>
    /// Logs an error entry in the uncategorized category.
    /// </summary>
    /// <param name="message">Log message.</param>
    public static void LogError(object message)
    {
        LogError(UNCATEGORIZED, message);
    }

    /// <summary>
    /// Prompt entry point; currently does nothing.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
    public static void Prompt(string category, object message) { }

    /// <summary>
    /// Prompt-and-pause entry point; currently does nothing.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
    public static void PromptAndPause(string category, object message) { }

    /// <summary>
    /// Debug entry point; currently does nothing.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
    public static void Debug(string category, object message){  }

    /// <summary>
    /// Logs a log entry in the given category.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
	public static void Log (string category, object message)
	{
        // The category is registered before the message is converted, so a null message throws
        // here with its category already created.
        LinkedList<LogEntry> logList = GetLogList(category);

        string logMessage = message.ToString();

        LogEntry entry = new LogEntry
        {
            type = LogType.Info,
            message = logMessage,
            category = category
        };
        // Inside KoLogger, LogType is the nested enum, not UnityEngine.LogType, so plain logs are
        // stored as Info, not Debug.
        GetMetaFromStack(ref entry);
        logList.AddLast(entry);
        // Each entry goes into its category list and into the global ordered list, so ALL can show
        // everything in order.
        orderedLogs.AddLast(entry);
        UnityEngine.Debug.Log(logMessage);
        // Handlers run synchronously after the entry is stored and printed. An exception from a
        // handler reaches the caller, but the entry stays stored.
        if (onLog != null)
        {
            onLog(logMessage);
        }
	}

    /// <summary>
    /// Logs a warning entry in the given category.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
	public static void LogWarning (string category, object message)
	{
        LinkedList<LogEntry> logList = GetLogList(category);

        string logMessage = message.ToString();
        LogEntry entry = new LogEntry
        {
            type = LogType.Warning,
            message = logMessage,
            category = category
        };
        GetMetaFromStack(ref entry);
        logList.AddLast(entry);
        orderedLogs.AddLast(entry);
        UnityEngine.Debug.LogWarning(logMessage);
        if (onLogWarning != null)
        {
            onLogWarning(logMessage);
        }
	}

    /// <summary>
    /// Logs an error entry in the given category.
    /// </summary>
    /// <param name="category">Category of this log entry.</param>
    /// <param name="message">Log message.</param>
    public static void LogError(string category, object message)
    {
        LinkedList<LogEntry> logList = GetLogList(category);

        string logMessage = message.ToString();
        LogEntry entry = new LogEntry
        {
            type = LogType.Error,
            message = logMessage,
            category = category
        };
        GetMetaFromStack(ref entry);
        logList.AddLast(entry);
        orderedLogs.AddLast(entry);
        UnityEngine.Debug.LogError(logMessage);
        if (onLogError != null)
        {
            onLogError(logMessage);
        }
    }

    /// <summary>
    /// Log an exception.
    /// </summary>
    /// <param name="exception">The exception to log.</param>
    public static void LogException(Exception exception)
    {
        // Exceptions are only forwarded to Unity and the event; no LogEntry is stored and no
        // category is touched.
        UnityEngine.Debug.LogException(exception);
        if (onLogException != null)
        {
            onLogException(exception);
        }
    }

    /// <summary>
    /// Retrieve the log list for a given category.
    /// </summary>
    /// <param name="category">Category string table.</param>
    /// <returns>Returns the LinkedList with LogEntries for the given category.</returns>
    public static LinkedList<LogEntry> GetLogList(string category)
    {
        LinkedList<LogEntry> logList = null;
        // ALL returns the shared ordered list itself, so anything added to it shows up in every
        // ALL view.
        if (category == ALL)
        {
            logList = orderedLogs;
        }
        else
        {
            // The category list keeps first-use order, which is the order GetCategories returns. A
            // null category throws from the dictionary lookup below.
            if (!categories.Contains(category))
            {
                categories.Add(category);
            }
            // Returns the live stored list, not a copy, so callers that change it change the log
            // itself.
            if (!logs.TryGetValue(category, out logList))
            {
                LinkedList<LogEntry> list = new LinkedList<LogEntry>();
                logs[category] = list;
                logList = list;
            }
        }
        return logList;
    }

    /// <summary>
    /// Clear all logs and categories.
    /// </summary>
    public static void Clear()
    {
        logs.Clear();
        orderedLogs.Clear();
        categories.Clear();
        // After a clear, ALL and UNCATEGORIZED are always listed first, in that order, and ALL
        // becomes the selection.
        categories.Add(ALL);
        categories.Add(UNCATEGORIZED);
        selectedCategory = ALL;
    }

    /// <summary>
    /// Returns all existing category titles.
    /// </summary>
    /// <returns>Returns an array with all category titles. </returns>
    public static string[] GetCategories()
    {
        // Returns a copy, so callers cannot add or remove categories through it.
        return categories.ToArray();
    }

    /// <summary>
    /// Saving the log; currently does nothing.
    /// </summary>
    public static void SaveToDisc()
    {
    }

    /// <summary>
    /// Loading a saved log; currently not supported.
    /// </summary>
    /// <returns>
    /// Always returns false.
    /// </returns>
    public static bool LoadFromDisc()
    {
        bool loaded = false;

        return loaded;
    }

    private static void GetMetaFromStack(ref LogEntry entry)
    {
        entry.file = string.Empty;
        entry.line = 0;
        entry.callingType = null;
        entry.stackTrace = string.Empty;
        entry.logTime = DateTime.Now;
    }

    /// <summary>
    /// Needs entry.callingType to be set. Each frame becomes one line such as "Player:Jump (at
    /// Player.cs:42)". File name and line are empty or 0 when no debug symbols are present.
    /// </summary>
    private static string ConstructStackTrace(LogEntry entry, StackTrace stackTrace)
    {
        StringBuilder stackConstructor = new StringBuilder();
        if (entry != null)
        {
            for(int i = 0; i < stackTrace.FrameCount; i++)
            {
                StackFrame stackFrame = stackTrace.GetFrame(i);
                stackConstructor.AppendFormat("{0}:{1} (at {2}:{3})\n", entry.callingType.Name, stackFrame.GetMethod().Name, stackFrame.GetFileName(), stackFrame.GetFileLineNumber());
            }
        }
        return stackConstructor.ToString();
    }

    /// <summary>
    /// Represents a type of logging.
    /// </summary>
    public enum LogType
    {
        Debug, Info, Warning, Error, Exception
    }

    /// <summary>
    /// A log entry which is stored.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// The type of logging.
        /// </summary>
        public LogType type;

        /// <summary>
        /// Category shown in the selection buttons.
        /// </summary>
        public string category;

        /// <summary>
        /// The log message.
        /// </summary>
        public string message;

        /// <summary>
        /// The frame calling this.
        /// </summary>
        public Type callingType;

        /// <summary>
        /// Line in file.
        /// </summary>
        public int line;

        /// <summary>
        /// File writing the log.
        /// </summary>
        public string file;

        /// <summary>
        /// StackTrace of log.
        /// </summary>
        public string stackTrace;

        /// <summary>
        /// Time of logging.
        /// </summary>
        public DateTime logTime;
    }

    /// <summary>
    /// Mirrors the static logger state, with the same default selection.
    /// </summary>
    private class PersistentData
    {
        public string selectedCategory = UNCATEGORIZED;
        public List<string> categories = new List<string>();
        public LinkedList<LogEntry> orderedLogs = new LinkedList<LogEntry>();
        public Dictionary<string, LinkedList<LogEntry>> logs = new Dictionary<string, LinkedList<LogEntry>>();
    }

    public static string LogFilePath
    {
        get
        {
            // Application.persistentDataPath must be read on Unity's main thread.
            return Application.persistentDataPath + "/logex.json";
        }
    }
}
