// Stand-in helper shared by the service stand-ins under stubs/ (PlayFab, Unity IAP, Prime31, Facebook, Tapjoy): it runs their callbacks on a later frame of the player loop, as the real SDKs do, through a hidden DontDestroyOnLoad object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    internal static class StandInLoop
    {
        private struct Pending
        {
            public int frame;
            public Action action;
        }

        private static readonly List<Pending> pending = new List<Pending>();
        private static Runner runner;

        /// <summary>
        /// Runs the action on a later frame than the current one.
        /// </summary>
        public static void Later(Action action)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[Service stand-ins]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            pending.Add(new Pending { frame = Time.frameCount, action = action });
        }

        internal sealed class Runner : MonoBehaviour
        {
            private void Update()
            {
                List<Pending> due = pending.FindAll(p => p.frame < Time.frameCount);
                pending.RemoveAll(p => p.frame < Time.frameCount);
                foreach (Pending p in due)
                {
                    try
                    {
                        p.action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            private void OnDestroy()
            {
                // The SDKs' callbacks die with their object (the engine's reset between tests destroys it).
                if (runner == this)
                {
                    pending.Clear();
                    runner = null;
                }
            }
        }
    }
}
