/*
 * Unless the UI is disabled, dispatches dialogueOpenPanel with "0" and spawns the
 * ui_popup_settings prototype in the fullscreen UI.
 */
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    public class SettingsButton : MonoBehaviour
    {
        public void Clicked()
        {
            if (!GlobalUI.Get.IsUIDisabled)
            {
                KoEvents.DispatchEvent("dialogueOpenPanel", "0");

                IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_settings");
                
                GlobalUI.Get.FullscreenUI.Spawn(proto);
            }
        }
    }
}
