using System.Collections.Generic;

namespace Catastrophe
{
	using Quavarel;
	using Quavarel.Managers;
	using UnityEngine;
	using System.Collections;

	public class WalletCountAnimator : IEventListener
	{
		public const string PAUSE_ANIM = "PAUSE_ANIM";
		public const string COUNT_ANIM = "COUNT_ANIM";

		private CostComponent mWallet;

        private float countingDownTimer;
        private float countingDownDuration;
		private CurrencyType countingCurrency;

        //Currency symbol switching handling
        private CurrencyType visibleCurrencyType;
        private float fadeAmount = 1;

        private bool pauseCountAnim = false;		//This is used to pause the count animation

        private Dictionary<CurrencyType, double> previousWalletAmount = new Dictionary<CurrencyType, double>();

		//Number of animation triggers per second
		private float triggersPerSecond = 2;

        // Stores the count animations to do in the form of originalValue - newValue. If you have 1000 PX and you need to add 50 then you should see PX: 1000 - 1050,
        // we store it inside the dictoionary as 50. When we are calling this class to update the wallet we should not be changing the text straight away as this is
        // correct. So what we do is we store the value we need to change the text by here, we activate the first trigger etc. 
        private Dictionary<CurrencyType, double> countAnims = new Dictionary<CurrencyType, double>();

		/// <summary>
		/// Call this before Update. Seeding from the current balances means the saved amounts do
		/// not count down on load.
		/// </summary>
		public void Init( CostComponent wallet )
		{
			mWallet = wallet;

			// This is to fix the issue where the wallet uses the initial values
			// when the game is loaded, so that it doesn't have to do the count down
			// when the game is loading.
			InitPreviousWalletAmounts(previousWalletAmount);

			KoEvents.RegisterEventListener( WalletCountAnimator.COUNT_ANIM, this, OnCountAnim );
			KoEvents.RegisterEventListener( WalletCountAnimator.PAUSE_ANIM, this, OnPauseAnim );
		}

		public void ShutDown()
		{
			KoEvents.RemoveListener( this );
		}

		public void Update( float deltaTime, CurrencyType walletType )
		{
			UpdateWallet(mWallet, walletType, pauseCountAnim, countAnims, previousWalletAmount, ref visibleCurrencyType, ref fadeAmount, ref countingCurrency, ref countingDownDuration, ref triggersPerSecond, ref countingDownTimer);
		}

		/// <summary>
		/// All five keys must be set, because the count-down scan indexes them directly and would
		/// throw on a missing key.
		/// </summary>
		public static void InitPreviousWalletAmounts(Dictionary<CurrencyType, double> previousWalletAmount)
		{
			previousWalletAmount[CurrencyType.Soft] = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
			previousWalletAmount[CurrencyType.Hard] = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
			previousWalletAmount[CurrencyType.Prestige] = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
			previousWalletAmount[CurrencyType.AdCurrency] = KoSingletonManager<PlayerInfo>.Get.AdCurrency;
			previousWalletAmount[CurrencyType.Event] = KoSingletonManager<PlayerInfo>.Get.EventCurrency;
		}

        /// <summary>
        /// Each later check overwrites the earlier ones, so when several currencies have dropped,
        /// the last one in this order is chosen.
        /// </summary>
        public static void UpdateCurrencyCountDownAnimation(CostComponent wallet, Dictionary<CurrencyType, double> previousWalletAmount, out double countingDownWalletAmount, out CurrencyType countingDownWalletType, ref CurrencyType countingCurrency, ref float countingDownDuration, ref float triggersPerSecond, ref float countingDownTimer)
        {
			// Handle currency count down animation.
			countingDownWalletType = CurrencyType.Null;
			double newWalletAmount = 0;

			// Find the first wallet that have counting down animation.
			if (previousWalletAmount[CurrencyType.Soft] > KoSingletonManager<PlayerInfo>.Get.SoftCurrency)
			{
				newWalletAmount = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
				countingDownWalletType = CurrencyType.Soft;
			}
			if (previousWalletAmount[CurrencyType.Hard] > KoSingletonManager<PlayerInfo>.Get.HardCurrency)
			{
				newWalletAmount = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
				countingDownWalletType = CurrencyType.Hard;
			}
			if (previousWalletAmount[CurrencyType.Prestige] > KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency)
			{
				newWalletAmount = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
				countingDownWalletType = CurrencyType.Prestige;
			}
			if (previousWalletAmount[CurrencyType.AdCurrency] > KoSingletonManager<PlayerInfo>.Get.AdCurrency)
			{
				newWalletAmount = KoSingletonManager<PlayerInfo>.Get.AdCurrency;
				countingDownWalletType = CurrencyType.AdCurrency;
			}
			if (previousWalletAmount[CurrencyType.Event] > KoSingletonManager<PlayerInfo>.Get.EventCurrency)
			{
				newWalletAmount = KoSingletonManager<PlayerInfo>.Get.EventCurrency;
				countingDownWalletType = CurrencyType.Event;
			}

			if (countingDownWalletType != countingCurrency)
			{
				countingCurrency = countingDownWalletType;	//Stays fixed till we have finished animating
				countingDownDuration = 0;					//Reset so we can start counting again on the next triger
			}

			if (countingDownDuration == 0 && countingCurrency != CurrencyType.Null)
			{
				//Can't use the old countingDownWalletType as this can be set to null if there is no anim needed
				if (newWalletAmount > previousWalletAmount[countingCurrency])
				{
					countingDownDuration = 2;

					double diff = newWalletAmount - previousWalletAmount[countingCurrency];

					triggersPerSecond = 2;

					// The trigger rate grows with the size of the change: a diff of 5000 gives 4
					// per second, and 20000 gives 6.
					if (diff > 1000)
						triggersPerSecond++;

					if (diff > 2000)
						triggersPerSecond++;

					if (diff > 10000)
						triggersPerSecond += 2;
				}
				else
				{
					countingDownDuration = 1;
					triggersPerSecond = 1;
				}

				countingDownTimer = 0;
			}

			countingDownWalletAmount = newWalletAmount;

			//Handle the animation (currency count down)
			if (countingDownDuration > 0 && countingDownTimer < countingDownDuration)
			{
				int prevTriggerCount = (int)(countingDownTimer * triggersPerSecond);
				bool isFlashyPositive = previousWalletAmount[countingCurrency] <= newWalletAmount;

				countingDownTimer += Time.deltaTime;
				// True only when the timer crosses a multiple of 1 / triggersPerSecond. At 4 per
				// second that is every 0.25 s, so AnimateCurrency fires once per step and not
				// every frame.
				bool inc = ((int)(countingDownTimer * triggersPerSecond) != prevTriggerCount);

				float t = Mathf.Clamp01(countingDownTimer / countingDownDuration);

				// Syncing the previous amount ends the drop, so the next scan finds nothing and
				// the count-down stops.
				if (t >= 1)
				{
					previousWalletAmount[countingCurrency] = newWalletAmount;
					countingDownDuration = 0;
				}

				// After the sync above, startPoint equals the new amount, so the shown value lands
				// exactly on it. Otherwise a previous 1000, new 600 and t 0.5 show 800.
				double startPoint = previousWalletAmount[countingCurrency];

				countingDownWalletAmount = startPoint + (newWalletAmount - startPoint) * t;

				if (inc)
				{
					wallet.AnimateCurrency(countingCurrency, isFlashyPositive);
				}
			}
		}

		public static void UpdateCurrencyCountAnimation(CostComponent wallet, Dictionary<CurrencyType, double> countAnims, out double countingUpWalletAmount, out CurrencyType countingUpWalletType, ref CurrencyType countingCurrency, ref float countingDownDuration,
		                                                ref float triggersPerSecond, ref float countingDownTimer)
		{
			// Handle currency count up animation.
			countingUpWalletType = CurrencyType.Null;
			countingUpWalletAmount = 0;

			double newWalletAmount = 0.0;
			double toAdd = 0;

			// Only the first entry the enumerator yields is animated, and Dictionary order is not
			// guaranteed. The others wait until this entry is removed when it finishes.
			if (countAnims.Count > 0)
			{
				IEnumerator<KeyValuePair<CurrencyType, double>> ee = countAnims.GetEnumerator();
				ee.MoveNext();
				toAdd = ee.Current.Value;
				countingUpWalletType = ee.Current.Key;

				switch (countingUpWalletType)
				{
					case CurrencyType.Soft:
					// Offline currencies animate against the soft and hard balances.
					case CurrencyType.OfflineSoft:
						newWalletAmount = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
						break;
					case CurrencyType.Hard:
					case CurrencyType.OfflineHard:
						newWalletAmount = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
						break;
					case CurrencyType.Prestige:
						newWalletAmount = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
						break;
					case CurrencyType.AdCurrency:
						newWalletAmount = KoSingletonManager<PlayerInfo>.Get.AdCurrency;
						break;
					case CurrencyType.Event:
						newWalletAmount = KoSingletonManager<PlayerInfo>.Get.EventCurrency;
						break;
					default:
						// An unknown type logs an error and counts toward 0.
						Debug.LogError("Unknown " + countingUpWalletType);
						break;
				}

				if (countingUpWalletType != countingCurrency)
				{
					//Remove the count down animation of old item.
					if (countingCurrency != CurrencyType.Null)
					{
						wallet.ClearAnim(countingCurrency);
					}

					countingCurrency = countingUpWalletType;	//Stays fixed till we have finished animating
					countingDownDuration = 0;					//Reset so we can start counting again on the next trigger
				}

				if (countingDownDuration == 0 && countingCurrency != CurrencyType.Null)
				{
					//Can't use the old countingDownWalletType as this can be set to null if there is no anim needed
					if (toAdd > 0)
					{
						countingDownDuration = 2;

						triggersPerSecond = 2;

						if (toAdd > 1000)
							triggersPerSecond++;

						if (toAdd > 2000)
							triggersPerSecond++;

						if (toAdd > 10000)
							triggersPerSecond += 2;
					}
					else
					{
						// A zero or negative queued amount still plays briefly: 0.5 s at 2
						// triggers per second.
						countingDownDuration = 0.5f;
						triggersPerSecond = 2;
					}

					countingDownTimer = 0;
				}

				countingUpWalletAmount = newWalletAmount;

				if (countingDownDuration > 0 && countingDownTimer < countingDownDuration)
				{
					int prevTriggerCount = (int)(countingDownTimer * triggersPerSecond);
					bool isFlashyPositive = toAdd > 0;

					countingDownTimer += Time.deltaTime;

					bool inc = ((int)(countingDownTimer * triggersPerSecond) != prevTriggerCount);

					float t = Mathf.Clamp01(countingDownTimer / countingDownDuration);
					// Removing the entry lets the next queued currency start on a later frame.
					if (t >= 1)	//We've finished animatng so remove the anim data so we can do it again next time
					{
						countingDownDuration = 0;
						countAnims.Remove(countingCurrency);
						wallet.ClearAnim(countingCurrency);
					}

					// Counts up to the live balance. With a live balance of 1050, toAdd 50 and t
					// 0.4, it shows 1050 - 0.6 * 50 = 1020. At t 0 it shows the value before the
					// add.
					countingUpWalletAmount = newWalletAmount - ((1 - t) * toAdd);

					// Skipped on the last frame because ClearAnim has just run.
					if (inc && t < 1)
					{
						wallet.AnimateCurrency(countingCurrency, isFlashyPositive);
					}
				}
			}
		}

		/// <summary>
		/// Convert the wallet amount into text and update the wallet text and animation if needed
		/// </summary>
        public static void UpdateWallet(CostComponent wallet, CurrencyType walletType, bool pauseCountAnim, Dictionary<CurrencyType, double> countAnims, Dictionary<CurrencyType, double> previousWalletAmount, 
			ref CurrencyType visibleCurrencyType, ref float fadeAmount, ref CurrencyType countingCurrency, ref float countingDownDuration, ref float triggersPerSecond, ref float countingDownTimer)
		{
			// Get current wallet amount first, so we can do animation based on this value.
			double actualWalletAmount = 0;
			switch (walletType)
			{
				case CurrencyType.Soft:
					actualWalletAmount = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
					break;
				case CurrencyType.Hard:
					actualWalletAmount = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
					break;
				case CurrencyType.Prestige:
					actualWalletAmount = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
					break;
				case CurrencyType.AdCurrency:
					actualWalletAmount = KoSingletonManager<PlayerInfo>.Get.AdCurrency;
					break;
				case CurrencyType.Event:
					actualWalletAmount = KoSingletonManager<PlayerInfo>.Get.EventCurrency;
					break;
			}

            if (walletType != CurrencyType.Null)
            {
                //Once any wallet has an animation that wallet soft/hard trigger an animation that influence both if there are currently no animations running and begin the animation as if they were both doing those same animations at the same time
                //Current wallet value we want in the wallet
				double currentWalletAmount = actualWalletAmount;

				//The wallet we want to display (This influences the colour)
				//This starts with the one triggering the anim on change but may be changed to any active wallet if one is doing a count down or up ani
				CurrencyType currentWalletType = walletType;

				if (!pauseCountAnim)
				{
					// Handle currency count up animation
					UpdateCurrencyCountAnimation(wallet, countAnims, out currentWalletAmount, out currentWalletType, ref countingCurrency,
						ref countingDownDuration, ref triggersPerSecond, ref countingDownTimer);
					if (currentWalletType == CurrencyType.Null)
					{
						// Handle currency count down animation.
						UpdateCurrencyCountDownAnimation(wallet, previousWalletAmount, out currentWalletAmount,
							out currentWalletType, ref countingCurrency, ref countingDownDuration, ref triggersPerSecond,
							ref countingDownTimer);

						if (currentWalletType == CurrencyType.Null)
						{
							// Finally, just set the currency as what it is.
							currentWalletType = walletType;
							currentWalletAmount = actualWalletAmount;
						}
					}
				}
				else
				{
					UpdateCurrencyCountDownAnimation(wallet, previousWalletAmount, out currentWalletAmount,
						out currentWalletType, ref countingCurrency, ref countingDownDuration, ref triggersPerSecond,
						ref countingDownTimer);

					if (currentWalletType == CurrencyType.Null)
					{
						// Only update the wallet with difference amount.
						double pendingToAdd;
						if (countAnims.TryGetValue(walletType, out pendingToAdd))
						{
							// With a live balance of 1050 and 50 pending, it shows 1000 until the
							// count-up runs.
							currentWalletAmount = actualWalletAmount - pendingToAdd;
						}
						else
						{
							currentWalletAmount = actualWalletAmount;
						}

						// Finally, just set the currency as what it is.
						currentWalletType = walletType;
					}
				}

                //Colour change animation
				float currentCurrencyChangeAnimDuration = 0.2f;

				// Alpha falls by 1 / 0.2 per second, so a fade takes 0.2 s. The visible type
				// switches only at zero alpha, and until then the old text stays.
				if (currentWalletType != visibleCurrencyType && fadeAmount > 0)
				{
                    fadeAmount = Mathf.Max(fadeAmount - Time.deltaTime / currentCurrencyChangeAnimDuration, 0);
                    
					GOTweaker.SetColor(wallet.gameObject, new Color(1, 1, 1, fadeAmount));
					
                    if(fadeAmount <= 0)
                    {
						visibleCurrencyType = currentWalletType;
                    }
				}

                //We've finished fading out so fade the new visible wallet back in as needed
                if(currentWalletType == visibleCurrencyType)
                {
                    if(fadeAmount < 1)
                    {
                        fadeAmount = Mathf.Min(fadeAmount+Time.deltaTime/currentCurrencyChangeAnimDuration, 1);
						GOTweaker.SetColor(wallet.gameObject, new Color(1, 1, 1, fadeAmount));
                    }
                    wallet.gameObject.SetActive(true);
					wallet.SetCost(0, MathTools.CreateFriendlyNumString(currentWalletAmount), currentWalletType, false);
                }
			}
			else
			{
                //No momentary currency just hide the currency symbol until something changes to require us to show it
				wallet.gameObject.SetActive(false);
			}
		}

		protected void OnPauseAnim( EventParamsInfo epi )
		{
			// A missing parameter unpauses.
			this.pauseCountAnim = epi.GetParameter<bool>( 0, false );
		}

		protected void OnCountAnim( EventParamsInfo epi )
		{
			// Parameter 0 is the currency and parameter 1 the amount to add.
			var currencyType = epi.GetParameter<CurrencyType>( 0 );
			double amount    = epi.GetParameter<double>( 1 );

			double existingAmount;
			if (countAnims.TryGetValue(currencyType, out existingAmount))
			{
				// Repeated events for one currency add up: 30 then 20 queue 50.
				amount += existingAmount;
			}

			countAnims[currencyType] = amount;

			// Update previous wallet amount.
			UpdatePreviousWalletAmount(currencyType, this.previousWalletAmount);
		}

		/// <summary>
		/// Sometimes we do transfer between currency, this function help us keep the previous amounts
		/// of the currency.
		/// </summary>
		public static void UpdatePreviousWalletAmount(CurrencyType currencyType, Dictionary<CurrencyType, double> previousWalletAmount)
		{
			// Update previous wallet amount.
			switch (currencyType)
			{
				case CurrencyType.Soft:
					previousWalletAmount[currencyType] = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
					break;

				case CurrencyType.Hard:
					previousWalletAmount[currencyType] = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
					break;

				case CurrencyType.Prestige:
					previousWalletAmount[currencyType] = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
					break;

				case CurrencyType.AdCurrency:
					previousWalletAmount[currencyType] = KoSingletonManager<PlayerInfo>.Get.AdCurrency;
					break;

				case CurrencyType.Event:
					previousWalletAmount[currencyType] = KoSingletonManager<PlayerInfo>.Get.EventCurrency;
					break;
			}
		}
	}
}
