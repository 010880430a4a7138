// Stand-in for the legacy (6.x, global namespace) Facebook SDK result, FBResult: the text of a Graph answer or its error.
public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}
