// Stand-in for the Tapjoy ad SDK's connection (the old plugin's Connect/IsConnected): connects on a later frame, in process, no network.
using System;
using StandIns;
using UnityEngine;

namespace Tapjoy
{
    public static class TapjoyConnect
    {
        public static bool IsConnected { get; private set; }

        public static event Action OnConnectSuccess;

        public static void Connect()
        {
            Debug.Log("[Tapjoy stand-in] Connect");
            StandInLoop.Later(() =>
            {
                IsConnected = true;
                if (OnConnectSuccess != null)
                {
                    OnConnectSuccess();
                }
            });
        }
    }
}
