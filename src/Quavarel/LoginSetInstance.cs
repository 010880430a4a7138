namespace Quavarel
{
    /// <summary>
    /// The player's progress through a daily login set: how many of its rewards were collected.
    /// </summary>
    public class LoginSetInstance
    {
        public LoginSetData Data;
        public int collectedRewards;
    }
}
