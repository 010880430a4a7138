using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel.Managers;

namespace Quavarel.UI
{
    /// <summary>
    /// A convenience class to represent popups.
    /// </summary>
    public class UIPopupBase : UIEntityBase, IUIPopup
    {
        #region Non-Inspector Variables

        private List<object> _returnValues = new List<object>();
        #endregion

        /// <summary>
        /// Writes are ignored once the popup is closed or closing, so results must be assigned
        /// before calling Close or AnimateAndClose.
        /// </summary>
        protected List<object> returnValues
        {
            get { return _returnValues; }
            set
            {
                if (!IsClosedOrClosing)
                {
                    _returnValues = value;
                }
            }
        }

        public virtual int ReturnValueCount
        {
            get { return returnValues.Count; }
        }

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            // Default popup animations fall in from the bottom and out toward the top. They are
            // set here, before UIEntityBase checks inAnimation. A subclass that calls this first
            // can replace them.
            if (UIAnimationLab.Exists)
            {
                inAnimation = UIAnimationLab.Get.FallIn(UIAnimationLab.Anchor.Bottom, this);
                outAnimation = UIAnimationLab.Get.FallOut(UIAnimationLab.Anchor.Top, this);
            }
            else
            {
                KoLogger.LogWarning("UI", "There is no UIAnimationLab in the scene so no default animations can be setup. Is this intentional?");
            }
        }

        /// <summary>
        /// Retrieves a return value from the popup. If the return value is not 
        /// of the specified type or if the index is out of bounds, 
        /// returns the default value.
        /// </summary>
        /// <typeparam name="T">Type of return value.</typeparam>
        /// <param name="index">Index of the return value that was returned</param>
        /// <returns>Return value of the specified index, or default value.</returns>
        public virtual T GetReturnValue<T>(int index)
        {
            // An out-of-range index logs an error and returns default(T). A type mismatch returns
            // default(T) silently. With returnValues {true}: GetReturnValue<bool>(0) is true,
            // GetReturnValue<int>(0) is 0, and index 1 gives false plus an error.
            T result = default(T);

            if (index >= 0 && index < returnValues.Count)
            {
                if (returnValues[index] is T)
                {
                    result = (T)returnValues[index];
                }
            }
            else
            {
                Debug.LogErrorFormat("[UIPanelBase] GetReturnValue: Index {0} is out of bounds", index);
            }

            return result;
        }

        protected override void Reset()
        {
            // Popups respond to the back button by default.
            shouldRegisterBackAction = true;
        }
    }
}
