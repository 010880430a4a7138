using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A reward shown in the quest screens (a milestone or a win reward). Each kind of reward fills
    /// <see cref="labelValue"/> and <see cref="image"/> in its override; the base shows the label.
    /// </summary>
    public abstract class QuestRewardEntry : KoBaseMonoBehaviour
    {
        [SerializeField] protected Text label;
        public Image image;
        public Image bg;
        public Sprite locked;
        public Sprite unlocked;
        public Sprite current;
        public Slider progress;
        public GameObject completedRoot;
        public GameObject lockObject;
        public Text roundWithoutSlider;
        public Text roundOnSlider;

        /// <summary>The text that describes the reward.</summary>
        public string labelValue;

        public virtual void InitializeWithIAwardable(IAwardable reward)
        {
            if (label)
            {
                label.text = labelValue;
            }
        }
    }
}
