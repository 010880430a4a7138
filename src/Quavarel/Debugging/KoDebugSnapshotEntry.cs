using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Debugging
{
    /// <summary>
    /// A row of the debugger's snapshot panel.
    /// </summary>
    public class KoDebugSnapshotEntry : KoBaseMonoBehaviour
    {
        [SerializeField]
        protected Text label;

        public void Initialize(SnapshotInfo snapshot)
        {
            label.text = snapshot.humanReadableName;
        }
    }
}
