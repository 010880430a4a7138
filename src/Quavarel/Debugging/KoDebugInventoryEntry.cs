/*
 * Labels a row with an inventory item and keeps that item for later lookup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Debugging
{
    /// <summary>
    /// A row of the debugger's inventory panel.
    /// </summary>
    public class KoDebugInventoryEntry : KoBaseMonoBehaviour
    {
        [SerializeField]
        protected Text label;

        public IItem InventoryItem { get; protected set; }

        public void Initialize(IItem item)
        {
            InventoryItem = item;
            // An item named Sword of class Weapon shows "Sword (Weapon)".
            label.text = string.Format("{0} ({1})", item.Name, item.GetType().Name);
        }
    }
}
