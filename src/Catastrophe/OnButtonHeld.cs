using Quavarel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Catastrophe
{
    /// <summary>
    /// Press handling of a button: a short press, a long press, and while it stays held, a press repeated at an interval.
    /// A button can hold several of these for its states; the one named by <see cref="SetActiveSibling"/> is enabled.
    /// </summary>
    public class OnButtonHeld : KoBaseMonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] protected string siblingName;
        [SerializeField] protected float longPressSeconds = 0.5f;
        [SerializeField] protected float autoRepeatSeconds = 0.1f;

        public UnityEvent ShortPressEvent;
        public UnityEvent LongPressEvent;
        public UnityEvent AutoRepeatPressEvent;

        protected bool mPressed;
        protected bool mLongPressed;
        protected float mHeldTime;
        protected float mRepeatTime;

        public string SiblingName { get { return siblingName; } }

        /// <summary>Enables the handler of this object named so, and disables its other handlers.</summary>
        public void SetActiveSibling(string name)
        {
            OnButtonHeld[] siblings = GetComponents<OnButtonHeld>();
            for (int i = 0; i < siblings.Length; i++)
            {
                siblings[i].enabled = siblings[i].siblingName == name;
                if (!siblings[i].enabled)
                    siblings[i].CancelAutoRepeat();
            }
        }

        /// <summary>Stops the repeating of a held press until the next press.</summary>
        public void CancelAutoRepeat()
        {
            mPressed = false;
            mLongPressed = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
                return;
            mPressed = true;
            mLongPressed = false;
            mHeldTime = 0f;
            mRepeatTime = 0f;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (mPressed && !mLongPressed && isActiveAndEnabled && ShortPressEvent != null)
            {
                ShortPressEvent.Invoke();
            }
            CancelAutoRepeat();
        }

        protected void Update()
        {
            if (!mPressed)
                return;

            mHeldTime += Time.deltaTime;
            if (!mLongPressed)
            {
                if (mHeldTime >= longPressSeconds)
                {
                    mLongPressed = true;
                    if (LongPressEvent != null)
                        LongPressEvent.Invoke();
                }
            }
            else
            {
                mRepeatTime += Time.deltaTime;
                if (mRepeatTime >= autoRepeatSeconds)
                {
                    mRepeatTime = 0f;
                    if (AutoRepeatPressEvent != null)
                        AutoRepeatPressEvent.Invoke();
                }
            }
        }
    }
}
