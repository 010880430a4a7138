/*
 * Implements the same slot interfaces as CatSlotUI without any Unity objects. Every property only
 * stores its value, so setting Owned or FirstPurchaseCost triggers no handler calls or redraws.
 */
namespace Catastrophe
{
    using System.Collections.Generic;

    internal class CatSlotUIProxy : ICatSlotUI, IWidgetUI, IListIndex
    {
        private IWidgetContainerUI mContainer;

        public double FirstPurchaseCost { get; set; }
        public CatSlotID CornerSlotID { get; set; }
        public bool Owned { get; set; }
        public ICatSlotButtonHandler ButtonHandler { get; set; }
        public bool TutorialBoxActive { get; set; }
        public bool FirstPurchaseButtonEnabled { get; set; }
        public bool PurchaseButtonEnabled { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public Dictionary<string, string> Replacements { get; set; }

        public void SetWidgetContainer(IWidgetContainerUI container)
        {
            mContainer = container;
        }

        /// <summary>
        /// Requires SetWidgetContainer first; the stored container performs the removal.
        /// </summary>
        public void RemoveFromContainer()
        {
            mContainer.Remove(this);
        }

        public int DiscountLocation { get; set; }
        public int SlotIndex1 { get; set; }
        public int ListIndex { get; set; }
    }
}
