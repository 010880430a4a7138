/*
 * Closes the UIEntityBase on the same object, but only when the UI is not disabled and popup
 * permission is granted. AnimateAndClose also reopens the catabase tab when openShopFromCatabase
 * is set and this panel is not the CatabasePanel, then clears the flag so it happens only once.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;

public class UICloseButton : KoBaseMonoBehaviour
{
    public void Close()
    {
        if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled && KoSingletonManager<GlobalUI>.Get.RequestSpawnPopupPermission())
        {
            UIEntityBase uiEntity = base.GetComponent<UIEntityBase>();
            if (uiEntity)
            {
                uiEntity.Close();
            }
        }
    }

    public void AnimateAndClose()
    {
        if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled && KoSingletonManager<GlobalUI>.Get.RequestSpawnPopupPermission())
        {
            UIEntityBase uiEntity = base.GetComponent<UIEntityBase>();
            if (uiEntity)
            {
                uiEntity.AnimateAndClose();
            }

            if (this.gameObject.GetComponent<CatabasePanel>() == null && KoSingletonManager<GlobalUI>.Get.openShopFromCatabase)
            {
                KoSingletonManager<GlobalUI>.Get.fullscreenUI.Spawn("ui_tab_catabase");
                KoSingletonManager<GlobalUI>.Get.openShopFromCatabase = false;
            }
        }
    }
}
