using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A row of buttons of which one is selected (the purchase scale: x1, x10, ...); choosing one tells the listeners.
    /// </summary>
    public class MultiButtonSelect : KoBaseMonoBehaviour
    {
        public const string CHANGESCALER = "CHANGESCALER";

        [SerializeField] protected Button[] buttons;

        public int SelectedIndex { get; protected set; }

        public void OnClickChangButton(int index)
        {
            SelectedIndex = index;
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i] != null)
                        buttons[i].interactable = i != index;
                }
            }
            KoEvents.DispatchEvent(CHANGESCALER, index);
        }
    }
}
