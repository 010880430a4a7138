// Stand-in for the Tapjoy ad SDK's placements: content is ready a frame after it is requested; showing a rewarded video reports it watched to the end, then dismissed; a placement whose name contains "offerwall" opens and closes with no video.
using System;
using StandIns;
using UnityEngine;

namespace Tapjoy
{
    public class TJPlacement
    {
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnVideoComplete;
        public static event Action<TJPlacement> OnContentDismiss;

        private readonly string name;
        private bool contentReady;

        private TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        public bool IsContentReady()
        {
            return contentReady;
        }

        public void RequestContent()
        {
            if (!TapjoyConnect.IsConnected)
            {
                Debug.LogWarning("[Tapjoy stand-in] RequestContent(" + name + "): not connected");
                return;
            }
            // Readiness is reported only through OnContentReady, a frame later; the Tapjoy SDK's
            // placement also raises request success and failure events, which never come here.
            StandInLoop.Later(() =>
            {
                contentReady = true;
                if (OnContentReady != null)
                {
                    OnContentReady(this);
                }
            });
        }

        public void ShowContent()
        {
            if (!contentReady)
            {
                Debug.LogWarning("[Tapjoy stand-in] ShowContent(" + name + "): no content ready");
                return;
            }
            contentReady = false;
            bool offerwall = name.IndexOf("offerwall", StringComparison.OrdinalIgnoreCase) >= 0;
            Debug.Log("[Tapjoy stand-in] ShowContent(" + name + "): " + (offerwall ? "offerwall opened" : "video played to the end"));
            StandInLoop.Later(() =>
            {
                if (!offerwall && OnVideoComplete != null)
                {
                    OnVideoComplete(this);
                }
                if (OnContentDismiss != null)
                {
                    OnContentDismiss(this);
                }
            });
        }
    }
}
