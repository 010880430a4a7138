namespace Quavarel
{
	/// <summary>
	/// Used to prohibit or allow repeatable rewards to be accessible
	/// based on whether they're claimable now or not.
	/// </summary>
	public class RepeatableRewardClaimableRestriction : IRestriction<IItem>
	{
		#region Properties
		/// <summary>
		/// Determines if the item needs to be claimable at this very moment to be claimed.
		/// </summary>
		public bool Claimable { get; protected set; }
		#endregion

		#region Public Constructors
		public RepeatableRewardClaimableRestriction(bool claimable = true)
		{
			this.Claimable = claimable;
		}
		#endregion

		#region Public Methods
		public bool CanUseItem(IItem item)
		{
			IRepeatableReward repeatable = item as IRepeatableReward;
			// Items that are not IRepeatableReward always fail. With Claimable false, only
			// repeatables not claimable now pass.
			return repeatable != null && repeatable.IsClaimableNow() == this.Claimable;
		}
		#endregion
	}
}
