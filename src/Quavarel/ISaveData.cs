namespace Quavarel
{
    /// <summary>
    /// Marks an object whose state belongs to the save.
    /// </summary>
    public interface ISaveData
    {
    }
}
