using UnityEngine;
using PlayFab;
using PlayFab.Internal;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace Quavarel.Analytics
{
    /// <summary>
    /// Event record status enumeration.
    /// </summary>
    public enum EventRecordStatus
    {
        /// <summary>
        /// Failed is 0, so an unset status reads as Failed.
        /// </summary>
        Failed,
        Recorded,
        UniqueCountExceeded,
        ParamsCountExceeded,
        LogCountExceeded,
        LoggingDelayed
    }

    /// <summary>
    /// User gender enumeration.
    /// </summary>
    public enum UserGender
    {
        /// <summary>
        /// None is the default.
        /// </summary>
        None,
        Male,
        Female
    }
}
