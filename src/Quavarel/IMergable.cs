namespace Quavarel
{
    /// <summary>
    /// A data row that an overlay row can be merged into (see <see cref="KoAssetLoader.MergeWithOverlayList{T}"/>).
    /// </summary>
    public interface IMergable<T>
    {
        bool IsMergableWith(T other);

        T MergeWith(T other);
    }
}
