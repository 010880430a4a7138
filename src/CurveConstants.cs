/// <summary>
/// Curve name keys held as string constants whose values match their field names exactly, so
/// nameof(SlotSpeed) and SlotSpeed give the same text. Being const, each value is copied into
/// compiled callers, so editing one needs those callers rebuilt. SlotDamage00100 and
/// SlotDamage00101 differ only in their last digit.
/// </summary>
public static class CurveConstants
{
    public const string SlotDamage00100 = "SlotDamage00100";
    public const string SlotDamage00101 = "SlotDamage00101";
    public const string SlotSpeed = "SlotSpeed";
    public const string WaveHealth = "WaveHealth";
    public const string WaveGold = "WaveGold";
    public const string PrestigeCurrency = "PrestigeCurrency";
    public const string PrestigeItemCost = "PrestigeItemCost";
    public const string PrestigeItemBreakCost = "PrestigeItemBreakCost";
    public const string PrestigeUpgradeCost = "PrestigeUpgradeCost";
    public const string WaveMinEnemies = "WaveMinEnemies";
    public const string WaveMaxEnemies = "WaveMaxEnemies";
    public const string PrestigeNodeUpgradeCost = "PrestigeNodeUpgradeCost";
    public const string DuelDeathTimeSeconds = "DuelDeathTimeSeconds";
    public const string DuelDeathCost = "DuelDeathCost";
    public const string CatLockInCost = "CatLockInCost";
    public const string HardToSoftCurrency = "HardToSoftCurrency";
    public const string FuseCostFromTier = "FuseCostFromTier";
}
