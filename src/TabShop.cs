using System;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class TabShop : UIPanelBase, IEventListener
{
    public static bool IsCaturday
    {
        get
        {
            KoTimeWindow window = CatPurchaseManager.Get.GetTimeWindow(KoSingletonManager<StaticVariables>.Get.GetString("caturday_time_window"));

            return window != null && window.IsActive(DateTime.Now);
        }
    }
}
