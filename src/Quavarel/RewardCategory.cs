namespace Quavarel
{
    /// <summary>
    /// The kinds of rewards (<see cref="IAwardable.Category"/>). The cat tiers are in order of rarity.
    /// </summary>
    public enum RewardCategory
    {
        NotAwardable,
        CatTier1,
        CatTier2,
        CatTier3,
        CatTier4,
        CatTier5,
        Gachapon,
        Currency,
        SoftCurrency,
        HardCurrency,
        PrestigeCurrency,
        QuestBuff,
        PermanentBuff,
        NonrenewingAbility,

        /// <summary>Another name of <see cref="CatTier1"/>.</summary>
        Tier1 = CatTier1,
    }
}
