/*
 * Callers queue notifications with Enqueue, and each frame Update either counts down the one on
 * screen or, when none is showing, spawns the next through GlobalUI's main UI and starts its timer
 * from its duration. Only one notification shows at a time, and mShowing holds it.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Shows notifications at the side of the screen one after the other, each for its duration.
    /// </summary>
    public class SideNotificationQueue : KoSingletonManager<SideNotificationQueue>
    {
        protected struct Notification
        {
            public string description;
            public string title;
            public string atlas;
            public string spriteID;
            public float duration;
            public string prototypeID;
        }

        protected Queue<Notification> mQueue = new Queue<Notification>();
        protected UIHandle mShowing;
        protected float mTimeLeft;

        public void Enqueue(string description, string title, string atlas, string spriteID, float duration, string prototypeID)
        {
            mQueue.Enqueue(new Notification
            {
                description = description,
                title = title,
                atlas = atlas,
                spriteID = spriteID,
                duration = duration,
                prototypeID = prototypeID
            });
        }

        protected void Update()
        {
            if (mShowing != null)
            {
                mTimeLeft -= Time.deltaTime;
                // The handle is dropped when its time runs out or when it is already gone. Only a
                // handle that is still alive gets despawned.
                if (mTimeLeft <= 0f || !mShowing.isAlive)
                {
                    if (mShowing.isAlive && GlobalUI.Exists)
                    {
                        GlobalUI.Get.MainUI.DespawnHandle(mShowing);
                    }
                    mShowing = null;
                }
            }
            else if (mQueue.Count > 0 && GlobalUI.Exists)
            {
                // Without GlobalUI the entries wait in the queue rather than being dropped.
                // Because of the else, the next one spawns on the frame after the one that cleared
                // the previous handle.
                Notification notification = mQueue.Dequeue();
                Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(notification.atlas, notification.spriteID);
                mShowing = GlobalUI.Get.MainUI.Spawn(notification.prototypeID, notification.title, notification.description, sprite);
                mTimeLeft = notification.duration;
            }
        }
    }
}
