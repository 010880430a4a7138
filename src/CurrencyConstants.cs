/// <summary>
/// String keys for each currency kind; MEDIA's value is AdCurrency, so text comparisons must use
/// that spelling.
/// </summary>
public static class CurrencyConstants {
    public const string SOFT = "Soft";
    public const string HARD = "Hard";
    public const string PRESTIGE = "Prestige";
    public const string DAMAGE = "Damage";
    public const string MEDIA = "AdCurrency";
    public const string EVENT = "Event";
}
