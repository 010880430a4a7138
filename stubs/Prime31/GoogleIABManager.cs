// Stand-in for Prime31's GoogleIABManager: the billing events the game listens to, raised by the GoogleIAB stand-in.
using System;
using System.Collections.Generic;

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void billingSupported()
    {
        if (billingSupportedEvent != null)
        {
            billingSupportedEvent();
        }
    }

    internal static void queryInventorySucceeded()
    {
        if (queryInventorySucceededEvent != null)
        {
            // Every inventory query is answered with empty purchase and SKU lists, whereas the
            // Prime31 plugin reports what the account owns and the SKU details.
            queryInventorySucceededEvent(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
        }
    }

    internal static void purchaseFailed(string message, int response)
    {
        if (purchaseFailedEvent != null)
        {
            purchaseFailedEvent(message, response);
        }
    }

    internal static void consumePurchaseFailed(string error)
    {
        if (consumePurchaseFailedEvent != null)
        {
            consumePurchaseFailedEvent(error);
        }
    }
}
