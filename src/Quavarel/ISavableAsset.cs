namespace Quavarel
{
    /// <summary>
    /// A value saved as its ToString() and loaded back through its static FromString(string)
    /// (see <see cref="KoSavingContext.SaveAsset"/> and <see cref="KoLoadingContext.LoadAsset{T}"/>).
    /// </summary>
    public interface ISavableAsset
    {
    }
}
