/// <summary>
/// Rarity tiers numbered 0 through 4 in declaration order, with Invalid set apart at 99.
/// </summary>
public enum CatRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
    Legendary,
    Invalid = 99,
}
