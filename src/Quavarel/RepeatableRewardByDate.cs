using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Quavarel.Store;
using UnityEngine;

namespace Quavarel
{
	/// <summary>
	/// A reward that can be purchased and claimed multiple times in several days.
	/// For several days, claims will be available only once per day.
	/// These "days" are value that is set based on the type of IAP that unlocks this item. 
	/// 
	/// For $1.99 you can lock yourself to a 3-day period where rewards are repeatable over those 3 days
	/// For $3.99 you can lock yourself to a 7-day period where rewards are repeatable over those 7 days
	/// For $10.99 you can lock yourself to a 40-day period where rewards are repeatable over those ones.
	/// </summary>
	public class RepeatableRewardByDate : IRepeatableReward, IItem
	{
		#region Properties

		/// <summary>
		/// Unique identifier for this reward.
		/// </summary>
		public string ID { get; set; }
		
		/// <summary>
		/// The date of purchase. Typically it's "now" when purchased.
		/// </summary>
		public DateTime PurchaseDate { get; set; }
		
		/// <summary>
		/// The date of the last claim (if any)
		/// </summary>
		public DateTime LastClaimedDate { get; set; }
		
		/// <summary>
		/// Determines how long the purchase will last. After this date, no rewards will be claimed.
		/// </summary>
		public DateTime ExpireDate { get; set; }
		
		/// <summary>
		/// The actual reward content. The rewards here will be claimed 
		/// once per day until the ExpireDate
		/// </summary>
		public KoReward[] Content { get; set; }
		
		#endregion

		#region Constructors

		/// <summary>
		/// Public Constructor
		/// </summary>
		public RepeatableRewardByDate()
		{
			// Uses the internet-adjusted clock whenever an offset is known.
			this.PurchaseDate = KoTimeTools.Now(true);
			this.LastClaimedDate = new DateTime();
			this.ExpireDate = new DateTime();
		}

		/// <summary>
		/// Constructs this RepeatableReward using a Purchasable reward within the IAP system
		/// </summary>
		/// <param name="purchaseItem"></param>
		public RepeatableRewardByDate(KoPurchaseItem purchaseItem) : this()
		{
			this.ID = purchaseItem.ID;
			// Truncated to midnight. For example, buying at 15:00 with Scope 3 expires at 00:00
			// three days later, about 2.4 days on.
			this.ExpireDate = (KoTimeTools.Now(true) + TimeSpan.FromDays(purchaseItem.Scope)).Date;

			var rewards = new List<KoReward>(purchaseItem.Rewards.Count);
			for(int i = 0; i < purchaseItem.Rewards.Count; ++i)
			{
				KoReward reward = purchaseItem.Rewards[i];

				// Only the exact, case-sensitive value "TRUE" excludes a reward, and every other
				// value keeps it.
				if(reward.GetMetaData("NotRepeatable") != "TRUE")
				{
					rewards.Add(reward);
				}
			}
			this.Content = rewards.ToArray();

			// A wrong behaviour or a non-positive scope only logs a warning, and the object is
			// still built.
			if(purchaseItem.RewardBehaviour != KoPurchaseRewardBehaviour.RepeatableByDate)
			{
				KoLogger.LogWarning("RepeatableRewardByDate(KoPurchaseItem) : the provided purchase item's reward behaviour is not set to RepeatableByDate");
			}

			if(purchaseItem.Scope <= 0)
			{
				KoLogger.LogWarning(string.Format("RepeatableRewardByDate(KoPurchaseItem) : the provided purchase item's scope is set to {0:0.0}. This should be a positive non-zero value", 
					purchaseItem.Scope));
			}
		}

		#endregion

		#region IJSONSerializable

		/// <summary>
		/// Unique identifier for this reward.
		/// </summary>
		[JsonIgnore]
		public string Name { get { return ID; } }

		/// <summary>
		/// Size of the container (independent of how many uses remaining). For this object the Size doesn't mean anything
		/// because the container (this instance of RepeatableReward) is independent of its <see cref="RepeatableReward.Content"/>
		/// </summary>
		[JsonIgnore]
		public int Size { get { return 0; } }
		#endregion

		#region IRepeatableReward

		/// <summary>
		/// Tells how many days left until the ExpireDate.
		/// Note: The actual math here is not 100% accurate. Mathematically a single day is 24 hours exact. However
		///   the timecount shown to the player should be rounded upwards so that 23.9 hours show up as "1 day" instead
		///   of "0 days" to the player.
		/// </summary>
		[JsonIgnore]
		public int UsesRemaining
		{
			get
			{
				// Both values count days since year 1, rounded up. For example, now at 10:00 with
				// ExpireDate three midnights ahead gives 3 - 1 = 2, or 3 while today's claim is
				// still open.
				int daysIntoPurchase = (int)Math.Ceiling((KoTimeTools.Now(true) - new DateTime()).TotalDays);
				int totalNumberOfDays = (int)Math.Ceiling((ExpireDate - new DateTime()).TotalDays);

				int numberOfDaysRemaining = totalNumberOfDays - daysIntoPurchase;

				// If it's claimable now then this is just Math.Max(numberOfDaysRemaining, 0)
				if(IsClaimableNow())
					numberOfDaysRemaining++;

				// Also a ExpireDate of something like 11.40 should be included in the UsesRemaining
				if(ExpireDate.Ticks != ExpireDate.Date.Ticks)
					numberOfDaysRemaining++;

				// Never negative.
				return Math.Max(numberOfDaysRemaining, 0);
			}
		}

		/// <summary>
		/// States whether the purchase has expired (after the number of days specified at purchase ended).
		/// </summary>
		[JsonIgnore]
		public bool IsExpired
		{
			// The expiry instant itself already counts as expired, matching notExpired in
			// IsClaimableNow.
			get { return KoTimeTools.Now(true) >= this.ExpireDate; }
		}

		/// <summary>
		/// Determines whether this can be claimed.
		/// </summary>
		/// <returns>True if claimable. Otherwise false.</returns>
		public bool IsClaimableNow()
		{
			var now = KoTimeTools.Now(true);

			bool notExpired = now < ExpireDate;
			// Only the calendar day matters, so a claim just before midnight allows another just
			// after it.
			bool sameDay = KoTimeTools.IsSameDay(LastClaimedDate, now);
			// Blocks claims while the clock reads earlier than the last claim.
			bool afterClaimDay = now > LastClaimedDate;

			return notExpired && !sameDay && afterClaimDay;
		}

		/// <summary>
		/// Nothing changes, including LastClaimedDate, until the result is enumerated. Enumerating
		/// twice on one day yields the content only once.
		/// </summary>
		public IEnumerable<IAwardable> Claim()
		{
			if(IsClaimableNow() && Content != null)
			{
				LastClaimedDate = KoTimeTools.Now(true);

				for(int i = 0; i < Content.Length; ++i)
					yield return Content[i];
			}
		}

		#endregion
	}
}
