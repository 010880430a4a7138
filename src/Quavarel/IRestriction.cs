namespace Quavarel
{
    /// <summary>
    /// A filter of items: only the items it can use pass.
    /// </summary>
    public interface IRestriction<T>
    {
        bool CanUseItem(T item);
    }
}
