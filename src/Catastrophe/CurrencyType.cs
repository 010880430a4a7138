namespace Catastrophe
{
    /// <summary>
    /// The wallet's currencies. The names are the keys of costs and rewards in the static data ("Soft", "Hard", ...).
    /// </summary>
    public enum CurrencyType
    {
        Null,
        Soft,
        Hard,
        Prestige,
        Event,
        AdCurrency,
        Enhance,
        TrampleDamage,
        OfflineSoft,
        OfflineHard,
    }
}
