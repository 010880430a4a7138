namespace Quavarel
{
    /// <summary>
    /// An inventory item that writes itself to a string and reads itself back.
    /// </summary>
    public interface ICustomSerializationItem : IItem
    {
        string SaveToString();

        bool LoadFromString(string str);
    }
}
