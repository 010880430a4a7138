using System.Diagnostics;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.Analytics;

namespace Quavarel.Analytics
{
    #region Enumerations

    /// <summary>
    /// Log level enumeration.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// None is 0 and All is 3, in declaration order.
        /// </summary>
        None,
        CriticalOnly,
        Debug,
        All
    }
    #endregion

    //end of namespace
}
