using System;

namespace Quavarel.Managers
{
    /// <summary>Where a managed asset (a prefab by id) lives: one row of StaticData/ManagedAssetBundleData.</summary>
    [Serializable]
    public class KoManagedAssetData
    {
        #region Fields
        public string id;
        public string resourcePath;
        #endregion
    }
}
