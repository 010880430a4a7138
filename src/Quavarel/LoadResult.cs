namespace Quavarel
{
    /// <summary>
    /// How a load went, as a system reports it on the <see cref="KoLoadingContext"/>.
    /// </summary>
    public enum LoadResult
    {
        Successful,
        ErrorOccuredUseBackup,
        ErrorOccuredClearSave
    }
}
