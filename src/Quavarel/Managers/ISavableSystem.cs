namespace Quavarel.Managers
{
    /// <summary>
    /// A system whose state <see cref="KoSerializationManager"/> saves and loads.
    /// </summary>
    public interface ISavableSystem
    {
        void Save(KoSavingContext context);

        void Load(KoLoadingContext context);
    }
}
