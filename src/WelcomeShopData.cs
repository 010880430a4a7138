using System;
using Newtonsoft.Json;
using Quavarel;

/// <summary>
/// StaticData/WelcomeShop: the offer on the welcome-back screen, its texts and art, the landing entry it opens
/// and the window in which it runs.
/// </summary>
[Serializable]
public class WelcomeShopData
{
    public string id;
    public string landingBoxID;
    public string leftTextID;
    public string centerTextID;
    public string rightTextID;
    public string spriteID;
    public string windowID;

    [JsonIgnore]
    public KoTimeWindow TimeWindow
    {
        get { return CatPurchaseManager.Get.GetTimeWindow(windowID); }
    }
}
