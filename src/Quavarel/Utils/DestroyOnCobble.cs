/*
 * Marker component: KoCobbler destroys any GameObject carrying it during a reset.
 */
using Quavarel;
using UnityEngine;

namespace Quavarel.Utils
{
    [DisallowMultipleComponent]
    public class DestroyOnCobble : KoBaseMonoBehaviour
    {
    }
}
