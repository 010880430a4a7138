using System.Collections;

namespace Quavarel
{
    /// <summary>
    /// A system that <see cref="Managers.KoLoader"/> loads when the game boots, lowest priority first.
    /// </summary>
    public interface ILoadable
    {
        bool IsLoaded { get; set; }

        int LoadPrority { get; }

        IEnumerator BeginLoad();

        void ResetData();

        LoadResponse GetLoadResponse();
    }
}
