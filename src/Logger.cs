using UnityEngine;

///<Summary>
///Simple Logger for logging data, inspired by log4j
///</Summary>
public class Logger
{
    ///<Summary>
    ///Creates a new Logger
    ///</Summary>
    public Logger() {}

    ///<Summary>
    ///Logs Informational
    ///</Summary>
    ///<Param name="str">The object to log</Param>
    public static void Info(object str)
    {
        // While no logger is assigned, messages are dropped, not queued.
        if (logger != null) logger.Info(str.ToString());
    }

    ///<Summary>
    ///Logs Warning
    ///</Summary>
    ///<Param name="str">The object to log</Param>
    public static void Warning(object str)
    {
        if (logger != null) logger.Warning(str.ToString());
    }

    ///<Summary>
    ///Logs Error
    ///</Summary>
    ///<Param name="str">The object to log</Param>
    public static void Error(object str)
    {
        if (logger != null) logger.Error(str.ToString());
    }

    ///<Summary>
    ///Logs an Exception
    ///</Summary>
    ///<Param name="e">The exception to log</Param>
    public static void Exception(System.Exception e)
    {
        if (logger != null) logger.Exception(e);
    }

    /// <summary>
    /// Starts null, so nothing is logged until a logger is assigned.
    /// </summary>
    public static ILogger logger = null;
}
