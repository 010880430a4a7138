/*
 * SetInformation fills one row's labels and picks its background by side. Each serialized
 * reference is checked for null, so a prefab can leave any of them out.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A row of the stats screens: a stat's name, its value now and its best value.
    /// </summary>
    public class StatEntry : KoBaseMonoBehaviour
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text currentLabel;
        [SerializeField] protected Text highestLabel;
        [SerializeField] protected Image background;
        [SerializeField] protected Sprite leftSideBackground;
        [SerializeField] protected Sprite rightSideBackground;

        public void SetInformation(string title, string current, string highest, bool leftSide)
        {
            if (titleLabel != null)
                titleLabel.text = title;
            if (currentLabel != null)
                currentLabel.text = current;
            if (highestLabel != null)
            {
                highestLabel.text = highest;
                // An empty or null best value hides the best label rather than showing it blank.
                highestLabel.gameObject.SetActive(!string.IsNullOrEmpty(highest));
            }
            if (background != null)
            {
                Sprite sprite = leftSide ? leftSideBackground : rightSideBackground;
                // A missing sprite for the side keeps whatever background the image already has.
                if (sprite != null)
                    background.sprite = sprite;
            }
        }
    }
}
