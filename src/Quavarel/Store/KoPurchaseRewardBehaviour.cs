namespace Quavarel.Store
{
    /// <summary>
    /// How a purchase item gives its rewards.
    /// </summary>
    public enum KoPurchaseRewardBehaviour
    {
        /// <summary>The rewards are given once, when the item is bought.</summary>
        Regular,

        /// <summary>The rewards can be claimed once a day for <see cref="KoPurchaseItem.Scope"/> days (<see cref="RepeatableRewardByDate"/>).</summary>
        RepeatableByDate,
    }
}
