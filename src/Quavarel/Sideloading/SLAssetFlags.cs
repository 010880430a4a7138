/*
 * Combinable flags for a sideloaded file; the value 3 sets both Required and
 * AutomaticallyDownload.
 */
using System;

namespace Quavarel.Sideloading
{
    [Flags]
    public enum SLAssetFlags
    {
        None = 0,
        Required = 1 << 0,
        AutomaticallyDownload = 1 << 1
    }
}
