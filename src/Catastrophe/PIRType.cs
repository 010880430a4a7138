namespace Catastrophe
{
    /// <summary>
    /// What a blimp cat (PIR) reward gives: currency, or an ability that runs for a while.
    /// </summary>
    public enum PIRType
    {
        Currency,
        Ability,
    }
}
