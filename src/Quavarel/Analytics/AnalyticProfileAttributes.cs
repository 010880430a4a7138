namespace Quavarel.Analytics
{
    /// <summary>
    /// The standard attributes of the player's analytics profile.
    /// </summary>
    public enum AnalyticProfileAttributes
    {
        ID,
        Age,
        Gender,
        BirthYear,
    }
}
