using UnityEngine;

///<Summary>
///Writes the <see cref="Logger"/> to Unity's console
///</Summary>
public class UnityLogger : ILogger
{
    ///<Summary>
    ///Makes Unity's console the destination of <see cref="Logger"/>
    ///</Summary>
    public static void Install()
    {
        if (!(Logger.logger is UnityLogger))
        {
            Logger.logger = new UnityLogger();
        }
    }

    public void Info(string str)
    {
        Debug.Log(str);
    }

    public void Warning(string str)
    {
        Debug.LogWarning(str);
    }

    public void Error(string str)
    {
        Debug.LogError(str);
    }

    public void Exception(System.Exception e)
    {
        Debug.LogException(e);
    }
}
