/// <summary>
/// Enemy tiers numbered 0 to 3 in declaration order, Regular through HyperBoss.
/// </summary>
public enum EnemyType
{
    Regular,
    Boss,
    SuperBoss,
    HyperBoss,
}
