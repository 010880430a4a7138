namespace Quavarel
{
    /// <summary>
    /// A reward that can be claimed again and again, at certain times.
    /// </summary>
    public interface IRepeatableReward
    {
        bool IsClaimableNow();
    }
}
