/*
 * An action type whose progress is the seconds elapsed since the listener started, measured with
 * KoContinuousTimeTracker's adjusted time. A coroutine on the tracker re-checks satisfaction and
 * notifies the goal update once a second. It stops once the listener is completed, disposed or
 * cleared.
 */
using Quavarel.Managers;
using System;
using System.Collections;
using UnityEngine;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoTimeActionType : KoActionTypeBase
    {
        public override int ActionType
        {
            get { return 1; }
        }

        Coroutine heartbeat;

        public override void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);
            // The coroutine runs on the tracker object, so Dispose stops it there. If the tracker
            // no longer exists, its coroutines are gone with it.
            heartbeat = KoContinuousTimeTracker.Get.StartCoroutine(TimeHeartbeat());
        }

        public override double GetProgressedValue()
        {
            return (KoContinuousTimeTracker.Get.AdjustedTime - ActionListener.TimeStarted).TotalSeconds;
        }

        public override void Dispose()
        {
            if (KoContinuousTimeTracker.Exists)
            {
                KoContinuousTimeTracker.Get.StopCoroutine(heartbeat);
            }
            base.Dispose();
        }

        IEnumerator TimeHeartbeat()
        {
            var waitSeconds = new WaitForSeconds(1f);
            // The loop also ends after the current wait if Dispose has cleared ActionListener.
            while (ActionListener != null && !ActionListener.IsCompleted && !ActionListener.IsDisposed)
            {
                yield return waitSeconds;
                RefreshState();
                if (goalUpdatedFunc != null)
                {
                    goalUpdatedFunc();
                }
            }
        }
    }
}
