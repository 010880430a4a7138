/// <summary>
/// Dialogue mapping constants.
/// </summary>
public static class DialogueMappingConstants
{
    /// <summary>
    /// The intro sequence.
    /// </summary>
    public const string Intro = "Intro";

    /// <summary>
    /// The blocked sequence.
    /// </summary>
    public const string Blocked = "Blocked";

    /// <summary>
    /// The passed sequence.
    /// </summary>
    public const string Passed = "Passed";

    /// <summary>
    /// The rescued sequence.
    /// </summary>
    public const string Rescued = "Rescued";
}
