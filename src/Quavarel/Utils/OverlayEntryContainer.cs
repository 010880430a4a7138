/*
 * Wraps one overlay entry with add and remove buttons that forward to the owning
 * KoDataOverlayManager, which calls Initialize on each container it creates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Utils
{
    public class OverlayEntryContainer : KoBaseMonoBehaviour
    {
        [SerializeField]
        protected Transform container;

        [SerializeField]
        protected Button addToOverlayButton;

        [SerializeField]
        protected Button removeFromOverlayButton;

        public IOverlayEntry entry;

        protected KoDataOverlayManager manager;

        /// <summary>
        /// Shows or hides the add button's object. The getter reads isActiveAndEnabled, so it also
        /// returns false while the container itself is inactive.
        /// </summary>
        public bool CanAddToOverlay
        {
            get { return this.addToOverlayButton.isActiveAndEnabled; }
            set { this.addToOverlayButton.gameObject.SetActive(value); }
        }

        public bool CanRemoveFromOverlay
        {
            get { return removeFromOverlayButton.isActiveAndEnabled; }
            set { this.removeFromOverlayButton.gameObject.SetActive(value); }
        }

        /// <summary>
        /// Checked every frame so the add button can be clicked only while the wrapped entry
        /// reports IsValid.
        /// </summary>
        public void Update()
        {
            if (addToOverlayButton)
            {
                addToOverlayButton.interactable = (entry != null && entry.IsValid);
            }
        }

        public void Initialize(KoDataOverlayManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The manager commits its current spare, which is this container, because the add button
        /// is shown only on the spare.
        /// </summary>
        public void AddToOverlayList()
        {
            if (manager)
            {
                manager.AddOverlayContainerToList();
            }
        }

        public void RemoveFromOverlayList()
        {
            if (manager)
            {
                manager.RemoveOverlayContainerFromList(this);
            }
        }
    }
}
