/*
 * Unless the global UI is disabled, a click dispatches a dialogue-open event with argument "0" and
 * spawns the fullscreen UI prototype looked up by prototypeID.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

namespace Catastrophe
{
    public class FullscreenUIButton : MonoBehaviour
    {
        public string prototypeID;
        
        public void Clicked()
        {
            if(!GlobalUI.Get.IsUIDisabled) // Don't open if UI is closed.
            {
                //Kick in scene dialogue
                KoEvents.DispatchEvent("dialogueOpenPanel", "0");

                IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype(prototypeID);
                GlobalUI.Get.FullscreenUI.Spawn(proto);
            }
        }
    }
}
