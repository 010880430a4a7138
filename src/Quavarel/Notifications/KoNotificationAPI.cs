/*
 * Records local notification requests in an in-memory list, each with an absolute fire time, and
 * logs every scheduling and clearing. Support is reported only on mobile platforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Notifications
{
    /// <summary>
    /// Local notifications: the game schedules the reminders the device shows while it is closed.
    /// </summary>
    public static class KoNotificationAPI
    {
        #region Constants
        public const string LOG_CATEGORY = "Notifications";
        #endregion

        #region Types
        private struct ScheduledNotification
        {
            public string contents;
            public DateTime fireTime;
        }
        #endregion

        #region Variables
        /// <summary>
        /// Because the list is static, it lasts for the whole process and is shared by every
        /// caller.
        /// </summary>
        private static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        #endregion

        #region Properties
        public static bool AreNotificationsSupported
        {
            get { return Application.isMobilePlatform; }
        }

        public static bool IsReadyForNotifications
        {
            // Ready exactly when supported; no further setup is checked.
            get { return AreNotificationsSupported; }
        }
        #endregion

        #region Public Methods
        public static void ClearLocalNotifications()
        {
            scheduled.Clear();
            KoLogger.Log(LOG_CATEGORY, "[KoNotificationAPI] Cleared the local notifications");
        }

        public static void ScheduleLocalNotification(string contents, TimeSpan delay)
        {
            // The fire time is local DateTime.Now plus the delay: a 2-hour delay at 20:00 gives
            // 22:00 local. A negative delay gives a time in the past.
            DateTime fireTime = DateTime.Now + delay;
            scheduled.Add(new ScheduledNotification { contents = contents, fireTime = fireTime });
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoNotificationAPI] Scheduled \"{0}\" for {1}", contents, fireTime));
        }
        #endregion
    }
}
