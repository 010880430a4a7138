/*
 * Holds iOS-only platform calls. In this build, every void call except HapticTap throws
 * NotSupportedException, SendEmail and SupportsInAppRateUsScreen return false, and HapticTap only
 * writes a debug log line.
 */
using System;
using UnityEngine;

namespace Quavarel
{
    public static class KoiOS
    {
        public static void CopyToClipboard (string textToCopy)
        {
            throw new NotSupportedException("KoiOS is only usable with iOS");
        }

        public static void OpenSafariView(string url)
        {
            throw new NotSupportedException("KoiOS is only usable with iOS");
        }

        /// <summary>
        /// Returns false without sending anything; none of the arguments are read.
        /// </summary>
        public static bool SendEmail(string recipient, string subject, string body, string attachmentData)
        {
            return false;
        }

		public static bool SupportsInAppRateUsScreen ()
		{
			return false;
		}

        /// <summary>
        /// ShowRateUsScreen always throws, so callers need to check SupportsInAppRateUsScreen
        /// first; it returns false here.
        /// </summary>
        public static void ShowRateUsScreen ()
        {
            throw new NotSupportedException("KoiOS is only usable with iOS");
		}

        public static void SetScreenBrightness (float brightness)
        {
            throw new NotSupportedException("KoiOS is only usable with iOS");
        }

        public delegate void RequestNotificationAuthorizationCallback (bool successful, string message);

        public enum HapticStrength { Light, Normal, Heavy }

        public static void HapticTap (HapticStrength strength)
        {
            // Any value outside the three enum members falls through the switch and logs nothing.
            switch (strength) {
            case HapticStrength.Light:
                KoLogger.Debug("bzzt");
                break;
            case HapticStrength.Normal:
                KoLogger.Debug("bzzzzt");
                break;
            case HapticStrength.Heavy:
                KoLogger.Debug("bzzzzzzzt!");
                break;
            }
        }
    }
}
