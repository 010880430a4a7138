/*
 * A pickup that is collected once, either by a click or tap on its collider or when the countdown
 * set by SetDestroyTime runs out. Collect adds the amount to the player's wallet in the currency
 * that subclasses choose through Currency, then destroys the object.
 */
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A currency pickup dropped on the field: tapping it, or its time running out, puts its amount in the wallet and removes it.
    /// </summary>
    public class CollectableCoin : KoBaseMonoBehaviour
    {
        protected double mCurrencyAmount;
        /// <summary>
        /// A negative value means no countdown, so by default the coin waits for a tap until
        /// SetDestroyTime is called.
        /// </summary>
        protected float mDestroyTime = -1f;
        protected bool mCollected;

        protected virtual CurrencyType Currency { get { return CurrencyType.Soft; } }

        public void SetCurrencyAmount(double amount)
        {
            mCurrencyAmount = amount;
        }

        public void SetDestroyTime(float seconds)
        {
            mDestroyTime = seconds;
        }

        protected virtual void Update()
        {
            if (mDestroyTime >= 0f)
            {
                // The countdown is in seconds of frame time; for example, 2 seconds at 60 fps
                // lasts about 120 frames.
                mDestroyTime -= Time.deltaTime;
                if (mDestroyTime <= 0f)
                {
                    Collect();
                }
            }
        }

        protected virtual void OnMouseDown()
        {
            Collect();
        }

        protected void Collect()
        {
            // Stops a second credit when a tap and the countdown both fire before the object is
            // gone.
            if (mCollected)
                return;

            mCollected = true;
            // With an amount of zero or less, or no PlayerInfo, nothing is credited and no event
            // is sent, but the object is still destroyed.
            if (mCurrencyAmount > 0 && PlayerInfo.Exists)
            {
                PlayerInfo.Get.AddCurrency(Currency, mCurrencyAmount);
                KoEvents.DispatchEvent("COIN_COLLECTED", Currency, mCurrencyAmount);
            }
            Destroy(gameObject);
        }
    }
}
