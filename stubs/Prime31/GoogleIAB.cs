// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB): billing is supported; inventory queries answer empty; every purchase fails unpaid; nothing is owned, so consuming fails. Answers come through GoogleIABManager's events on a later frame.
using StandIns;
using UnityEngine;

public static class GoogleIAB
{
    /// <summary>
    /// Google Play's response code for a failed billing request (BILLING_RESPONSE_RESULT_ERROR).
    /// </summary>
    private const int ResponseError = 6;

    public static void enableLogging(bool shouldEnable)
    {
    }

    public static void init(string publicKey)
    {
        Debug.Log("[Prime31 GoogleIAB stand-in] init");
        StandInLoop.Later(GoogleIABManager.billingSupported);
    }

    public static void queryInventory(string[] skus)
    {
        Debug.Log("[Prime31 GoogleIAB stand-in] queryInventory: " + string.Join(", ", skus));
        StandInLoop.Later(GoogleIABManager.queryInventorySucceeded);
    }

    public static void purchaseProduct(string sku)
    {
        Debug.Log("[Prime31 GoogleIAB stand-in] purchaseProduct " + sku + ": payment declined");
        StandInLoop.Later(() => GoogleIABManager.purchaseFailed("Payment declined", ResponseError));
    }

    public static void consumeProduct(string sku)
    {
        StandInLoop.Later(() => GoogleIABManager.consumePurchaseFailed("Item not owned: " + sku));
    }
}
