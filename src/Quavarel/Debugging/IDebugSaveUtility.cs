using System.Collections.Generic;

namespace Quavarel.Debugging
{
    /// <summary>
    /// Keeps named copies of the save for the debugger.
    /// </summary>
    public interface IDebugSaveUtility
    {
        void SaveSnapshot(SnapshotInfo snapshotInfo);

        IList<SnapshotInfo> GetSaveSnapshots();
    }
}
