/*
 * Gives a two-tier performance class, worked out again from SystemInfo on each read.
 */
using UnityEngine;

namespace Quavarel
{
    /// <summary>What the device can do, judged from its processor count.</summary>
    public static class KoHardwareCaps
    {
        #region Types
        public enum DevicePerformance
        {
            Low,
            High,
        }
        #endregion

        #region Properties
        public static DevicePerformance CurrentDevicePerformance
        {
            get
            {
                // Two processors give Low; three or more give High.
                return SystemInfo.processorCount <= 2 ? DevicePerformance.Low : DevicePerformance.High;
            }
        }
        #endregion
    }
}
