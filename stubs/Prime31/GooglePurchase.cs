// Stand-in for Prime31's GooglePurchase: a purchase as Google Play reports it (the stand-in never reports one).
public class GooglePurchase
{
    public string originalJson { get; private set; }

    public string signature { get; private set; }

    public string productId { get; private set; }

    public string developerPayload { get; private set; }

    public string purchaseToken { get; private set; }
}
