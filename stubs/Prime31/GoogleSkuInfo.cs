// Stand-in for Prime31's GoogleSkuInfo: a product's listing as Google Play reports it (the stand-in's inventory queries list none).
public class GoogleSkuInfo
{
    public string productId { get; private set; }

    public string title { get; private set; }

    public string description { get; private set; }

    public string price { get; private set; }
}
