/*
 * Shows one day of a daily login set. Setting DayLabel stores the day number and writes it into
 * the text, setting IsComplete stores the flag and shows or hides the collected marker, and
 * SetImage swaps the reward picture. A setter whose inspector reference is unassigned still keeps
 * its value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// A day of a daily login set: its number, its reward's picture, and whether it was collected.
    /// </summary>
    public class DailyLoginEntry : KoBaseMonoBehaviour
    {
        #region Inspector Variables
        [SerializeField]
        protected Text dayLabel;

        [SerializeField]
        protected Image rewardImage;

        [SerializeField]
        protected GameObject completeRoot;
        #endregion

        #region Fields
        protected int day;
        protected bool isComplete;
        #endregion

        #region Properties
        /// <summary>
        /// Holds the day as an int; setting 3 shows the text "3".
        /// </summary>
        public int DayLabel
        {
            get { return day; }
            set
            {
                day = value;
                if (dayLabel != null)
                {
                    dayLabel.text = day.ToString();
                }
            }
        }

        public bool IsComplete
        {
            get { return isComplete; }
            set
            {
                isComplete = value;
                if (completeRoot != null)
                {
                    completeRoot.SetActive(isComplete);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A null sprite keeps the current picture instead of clearing it.
        /// </summary>
        public void SetImage(Sprite sprite)
        {
            if (rewardImage != null && sprite != null)
            {
                rewardImage.sprite = sprite;
            }
        }
        #endregion
    }
}
