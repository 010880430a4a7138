///<Summary>
///Where <see cref="Logger"/> writes
///</Summary>
public interface ILogger
{
    void Info(string str);

    void Warning(string str);

    void Error(string str);

    void Exception(System.Exception e);
}
