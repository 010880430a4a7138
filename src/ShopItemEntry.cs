/*
 * Shows and runs a single shop item. Initialize stores the manager and the item data, registers
 * Refresh to run when the IAP store is initialized, and then refreshes. Refresh fills in localized
 * text using values taken from the rewards, works out ownership and ad readiness (including a
 * per-item ad cooldown), and sets sprites, the button and the cost display. It then calls
 * RefreshAvailability, which hides the entry when the item is unavailable or when a rewarded cat
 * has reached its cap. A click records the interaction, shows an ad first if the item needs one,
 * and passes the purchase to the manager; OnPurchaseFinished counts the purchase and refreshes. A
 * dirty flag lets Update rerun Refresh for items gated by ads or hours played.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemEntry : KoBaseMonoBehaviour, IEventListener, IComparable, IComparable<ShopItemEntry>
{
	/// <summary>
	/// Event name dispatched at the start of every purchase click, before any checks on the data.
	/// </summary>
	public const string		CLOSE_INFO = "close info";

	[Header("Appearance")]
	[SerializeField]									protected	Image									icon;
	[SerializeField]									protected	Image									bg;
	[SerializeField]									protected	Text									titleLabel;
	[SerializeField]									protected	GameObject								notifier;
	[SerializeField]									protected	Text[]									descriptionLabels;

	[Header("Ads")]
	[SerializeField]									protected	GameObject								adUnavailableRoot;
	[SerializeField]									protected	Text									adUnavailableText;

	[Header("Cost")]
	[SerializeField]									protected	CostComponent							cost;
	[SerializeField]									protected	Button									purchaseButton;
	[SerializeField]									protected	Tooltip									toolTip;

	/// <summary>
	/// Static, so it is shared by all entries: it is set to this entry on a click that has purchase
	/// data and cleared on a click that has none.
	/// </summary>
	public static				ShopItemEntry							sLastItemClicked = null;

	protected													IShopManager							manager;
	protected													ShopItemData							data;
	/// <summary>
	/// Makes the icon load only on the first Refresh, while the background sprite is loaded again
	/// on every Refresh.
	/// </summary>
	protected				 									bool									setupSprites;
	/// <summary>
	/// Starts true so the first Update refreshes gated items; SetNotifier, WifiActive and
	/// OnClickPurchase set it again.
	/// </summary>
	private														bool									mDirty = true;

	//	Value should be set by any children that have some kind of limitation on the purchase size
	public		virtual				int										FreeCount						{ get { return 0; } }
	public							ShopItemData							Data							{ get { return data; } }

	/// <summary>
	/// The result turns true as soon as any reward's category string matches the name of QuestBuff,
	/// PermanentBuff or NonrenewingAbility, and the loop stops at that first match.
	/// </summary>
	public		virtual									bool									ShouldReconstructBuffsAndAbilitiesOnPurchase	{
		get
		{
			bool shouldRefreshBuffsAndAbilities = false;
			if( data == null || data.PurchaseItem == null )
			{
				return false;
			}
			for( int index = 0; index < data.PurchaseItem.Rewards.Count && !shouldRefreshBuffsAndAbilities; index++ )
			{
				KoReward reward = data.PurchaseItem.Rewards[index];
				shouldRefreshBuffsAndAbilities = reward.Category == RewardCategory.QuestBuff.ToString() ||
											     reward.Category == RewardCategory.PermanentBuff.ToString() ||
											     reward.Category == RewardCategory.NonrenewingAbility.ToString();
			}
			return shouldRefreshBuffsAndAbilities;	
		}
	}
		
	/// <summary>
	/// With no scale curve the value is 1.0; with a curve it is the curve value at the number of
	/// times the item was bought, for example GetCurveValue(scaleCurve, 3) after three purchases;
	/// any FreeCount above zero forces 0.0.
	/// </summary>
	protected					virtual		double									PurchaseScaler
	{
		get
		{
			double scaler = 1.0;
			//	If we have free counts we want to set the scaler to zero for this purchase
			if( FreeCount > 0 )
			{
				scaler = 0.0;
			}
			else if ( !string.IsNullOrEmpty( data.scaleCurve ) ) 
			{
				int itemCount = PlayerInfo.Get.GetShopItemContext( data ).timesPurchased;
				scaler = ModifierManager.Get.GetCurveValue( data.scaleCurve, itemCount );
			}			
			return scaler;
		}
	}

	/// <summary>
	/// Objects that are not a ShopItemEntry compare as equal (0).
	/// </summary>
	public								int										CompareTo( object other )
	{
		return ( other is ShopItemEntry ) ? CompareTo( other as ShopItemEntry ) : 0;
	}

	/// <summary>
	/// Entries are ordered by spreadsheetRow; if either side has no data, they compare as equal.
	/// </summary>
	public								int										CompareTo( ShopItemEntry other )
	{
		int result = 0;
		if( other != null && other.data != null && data != null )
		{
			result = data.spreadsheetRow.CompareTo( other.data.spreadsheetRow );
		}
		return result;
	}

	public		virtual					void									Initialize( IShopManager manager, ShopItemData data )
	{
		this.manager = manager;
		this.data = data;
		// Refresh runs again when the IAP store becomes ready, because ownership and the early
		// return below depend on IAPStore.
		KoEvents.RegisterEventListener( "iapStoreInitialized", this, Refresh );
		Refresh();
	}

	public		virtual					void									Update()
	{
		if( mDirty && data != null )
		{
			// Only items gated by ads or hours played refresh from Update; for other items the
			// flag is never cleared here.
			if( data.requiresAd || data.minimumHoursPlayed != null || data.maximumHoursPlayed != null )
			{
				Refresh();
				mDirty = false;
			}
		}
	}

	public		virtual					void									SetNotifier( bool hasSeen = false )
	{
		if( notifier != null )
		{
			// Shows the notifier when the argument is true.
			notifier.SetActive( hasSeen );
			mDirty = true;	//	If we show or hide the notifier something happened...
		}
	}

	public													bool									ButtonActive
	{
		set
		{
			purchaseButton.interactable = value;
		}
	}
	
	public													bool									WifiActive
	{
		set
		{
			cost.HideWifiSymbol( value );
			mDirty = true;
		}
	}

	public		virtual					void									Refresh()
	{
		if( data != null )
		{
			bool purchased = false;
			// Starts from whether any ad is loaded; the item's cooldown may still clear it below.
			bool adReady = CatAds.Get.IsAdReady;
			ShopItemContext itemContext = PlayerInfo.Get.GetShopItemContext( data );

			if( !string.IsNullOrEmpty( data.toolTipID ) && toolTip )
			{
				toolTip.ToolTipID = data.toolTipID;
			}

			Dictionary<string, string> replacements = new Dictionary<string, string>();

			Dictionary<string, double> numbers = null;
			if( data.PurchaseItem != null )
			{		
				if( CatPurchaseManager.Get.IAPStore == null )
				{
					Debug.LogError( "CatPurchaseManager.Get.IAPStore is NULL" );
					// Returning here skips every UI update and RefreshAvailability, so the entry
					// keeps its previous state.
					return;
				}

				if( data.PurchaseItem.UnmodifiedCost == null )
				{
					Debug.LogError( "data.PurchaseItem.UnmodifiedCost is NULL" );
					return;
				}

				KoIAPDefinition iapDef = CatPurchaseManager.Get.IAPStore.GetIAPDefinition( data.PurchaseItem.UnmodifiedCost.iapID );
				// Counts as owned only if the IAP definition is non-consumable and the item id is
				// in the purchased list.
				purchased = ( iapDef != null && iapDef.productType.Equals( KoIAPDefinition.ProductType.NonConsumable ) && CatPurchaseManager.Get.GetPurchasedItemIDs().Contains( data.purchaseItemID ) );
				if (iapDef == null)
				{
					// With no IAP definition, ownership falls back to the purchase item's own
					// PurchaseType string.
					purchased = ( CatPurchaseManager.Get.GetPurchasedItemIDs().Contains( data.purchaseItemID ) && data.PurchaseItem.PurchaseType == "NonConsumable");
				}
				
				numbers = CatRewardManager.GetNumberTableFromRewards( data.PurchaseItem.Rewards );
				replacements = CatRewardManager.GetReplacementTableFromRewards( data.PurchaseItem.Rewards );
			}

            if ( numbers != null )
			{
				// Each numeric value is also formatted with "N0" into the string replacements,
				// overwriting any entry with the same key.
				numbers.ForEach((key, value) => replacements[key] = CatLocalizationManager.Get.FormatNumber(value, "N0"));
			}
            if( titleLabel )
			{
				titleLabel.text = CatLocalizationManager.Get.Translate( data.titleLoc, replacements, numbers ).ToUpper();
			}

			if( descriptionLabels != null )
			{
				string desc = CatLocalizationManager.Get.Translate( data.descriptionLoc, replacements, numbers ).ToUpper();

				//	Broke description up into correct number of pieces based on how many description text labels we have
				string[] descriptionPieces = desc.Split( new char[]{'\n'}, descriptionLabels.Length );

				// Split caps the number of pieces at the label count, so with two labels "A\nB\nC"
				// yields "A" and "B\nC"; labels beyond the piece count get empty text.
				for( int index = 0; index < descriptionLabels.Length; index++ )
				{
					// All labels are hidden when descriptionLoc is empty, whatever the pieces are.
					descriptionLabels[ index ].gameObject.SetActive( !string.IsNullOrEmpty( data.descriptionLoc ) );
					if( index < descriptionPieces.Length )
					{
						descriptionLabels[ index ].text = descriptionPieces[ index ];
					}
					else
					{
						descriptionLabels[ index ].text = string.Empty;
					}
				}
			}			
			
			if ( data.adCooldownMinutes != null )
			{	//	Item has a cooldown between ad plays
				// The ad stays ready only if more than the cooldown has passed since the last
				// purchase: with a 30-minute cooldown and a purchase 10 minutes ago, 10 > 30 fails
				// and adReady becomes false.
				adReady &= ( MainGame.GameNow - itemContext.lastTimePurchased ).TotalMinutes > data.adCooldownMinutes.Value;
			}
			
			if( adUnavailableRoot )
			{
				// The overlay only ever shows for items that need an ad.
				adUnavailableRoot.SetActive( !adReady && data.requiresAd );
			}		

			if( adUnavailableText)
			{
				if( adReady )
				{
					adUnavailableText.text = string.Empty;
				}
				else
				{
					// Tells "no ad loaded" apart from "still on cooldown", because adReady can be
					// false for either reason.
					if ( !CatAds.Get.IsAdReady)
					{
						adUnavailableText.text = CatLocalizationManager.Get.Translate( "shop_ad_unavailable" ).ToUpper();
					}
					else
					{							
						//	Cool down time remaining
						TimeSpan timeRemaining = TimeSpan.FromMinutes( data.adCooldownMinutes.HasValue ? data.adCooldownMinutes.Value : 0 ) - ( MainGame.GameNow - itemContext.lastTimePurchased );

						// Continuing the 30-minute example with 10 minutes elapsed, 20 minutes
						// remain: minutes is 20, totalMinutes is 20 and totalSeconds is 1200, and
						// all are passed as numbers to the localized string.
						Dictionary<string, double> adTimeRemainingReplacements = new Dictionary<string, double>()
						{
							{ "hours", timeRemaining.Hours },
							{ "minutes", timeRemaining.Minutes },
							{ "seconds", timeRemaining.Seconds },
							{ "totalHours", timeRemaining.TotalHours },
							{ "totalMinutes", timeRemaining.TotalMinutes },
							{ "totalSeconds", timeRemaining.TotalSeconds }
						};

						adUnavailableText.text = CatLocalizationManager.Get.Translate( "shop_ad_time_remaining", null, adTimeRemainingReplacements ).ToUpper();		
					}
				}
			}
			
			if( icon && !setupSprites )
			{
				setupSprites = true;
				Sprite tpIcon = KoAssetLoader.LoadSpriteFromAtlas( data.atlasID, data.spriteID );
				if( tpIcon )
				{
					icon.sprite = tpIcon;
				}
			}
			if( bg )
			{
				Sprite tpBg = KoAssetLoader.LoadSpriteFromAtlas( data.bgAtlasID, data.bgSpriteID );
				if( tpBg )
				{
					bg.sprite = tpBg;
				}
			}
			
			// The button is disabled when the item is owned, or when it needs an ad and no ad is
			// ready.
			if( purchaseButton )
			{
				//interactable = false if they own it
				purchaseButton.interactable = !purchased && ( !data.requiresAd || adReady );
			}

			if( cost )
			{	//	Disable the cost component if we don't have data set
				if( data.PurchaseItem != null )
				{
					cost.gameObject.SetActive( true );

					// The cost display is chosen in priority order: owned first, then ad-based,
					// then a normal cost scaled by PurchaseScaler.
					if ( purchased )
					{
						cost.SetAsOwned();
					}					
			 		else if( data.requiresAd )
					{	//	If the ad is live, signal the cost that there is no cost but indicate that there is some sort of reward
						cost.SetCostForLiveAd( null );
					}
					else
					{	//	This covers the case where it's not an Ad tied to this and we don't consider it owned		
						cost.SetCost( data.PurchaseItem, PurchaseScaler );
					}
				}
				else
				{
					// The cost display is hidden when the item has no purchase item.
					cost.gameObject.SetActive( false );
				}
			}
			// Availability is applied last, so it can hide an entry that was just filled in.
			RefreshAvailability();
		}
	}

	public		virtual					void									RefreshAvailability()
	{
		//	Wire up time to unlock
		bool isAvailable = true;
		isAvailable = data.CalculateAvailability();

		// The cat cap check only runs for items that have a purchase item id.
		if ( !string.IsNullOrEmpty(data.purchaseItemID) )
		{
			for( int rewardIndex = 0; rewardIndex < data.PurchaseItem.Rewards.Count; rewardIndex++ )
			{
				// Rewards of any category other than the cat tiers do not affect availability.
				switch(StringTools.ParseEnum<RewardCategory>(data.PurchaseItem.Rewards[rewardIndex].Category, null))
				{
				case RewardCategory.CatTier1:
				case RewardCategory.CatTier2:
				case RewardCategory.CatTier3:
				case RewardCategory.CatTier4:
				case RewardCategory.CatTier5:
					CatData catData = CharacterManager.Get.GetCatData( StringTools.ParseEnum<ActorID>(data.PurchaseItem.Rewards[rewardIndex].Item, null) );
	                
					if (catData.countCap != null)
	                {
						int unitCount = PlayerInfo.Get.GetTotalCatUnits( catData.actorID, true, true );
	                    // A cap of 5 with 5 units owned gives 5 > 5 = false, which hides the
	                    // entry; a null cap sets no limit.
	                    isAvailable &= ( catData.countCap > unitCount );
	                }
					break;
				}
			}
		}
		
		gameObject.SetActive( isAvailable );
	}

	//	ButtonsXML -> PurchaseButton
	public		virtual					void									OnClickPurchase()
	{
		KoEvents.DispatchEvent( CLOSE_INFO );
		
		//	Call purchase item
		if( data != null && data.PurchaseItem != null )
		{
			sLastItemClicked = this;

			ShopItemContext itemContext = PlayerInfo.Get.GetShopItemContext( data );
			// The interaction is recorded before any ad or purchase, so it counts even if the ad
			// fails.
			itemContext.timesInteracted++;
			itemContext.lastTimeInteracted = MainGame.GameNow;

			if( data.requiresAd )
			{
				// The purchase only starts if the ad succeeded, but "AdEnded" is dispatched in
				// both cases; the runtime type name is passed to ShowAd.
				CatAds.Get.ShowAd( ( bool successful ) =>
				{
					if( successful )
					{
						// The manager flag is set just before StartPurchase so it describes this
						// item's rewards.
						manager.ShouldReconstructBuffsAndAbilitiesOnPurchase = ShouldReconstructBuffsAndAbilitiesOnPurchase;
						manager.StartPurchase( data, data.PurchaseItem, PurchaseScaler, OnPurchaseFinished );
					}
					
					KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
				}, GetType().Name );
			}
			else
			{
				manager.ShouldReconstructBuffsAndAbilitiesOnPurchase = ShouldReconstructBuffsAndAbilitiesOnPurchase;
				manager.StartPurchase( data, data.PurchaseItem, PurchaseScaler, OnPurchaseFinished );
			}
			// Marks the entry dirty so the next Update refreshes items gated by ads or hours
			// played.
			mDirty = true;
		}
		else
		{
			sLastItemClicked = null;
		}
	}

	protected	virtual					void									OnPurchaseFinished( KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scaler )
	{
		// A failed result leaves the purchase count and time unchanged.
		if( result.IsSuccessful )
		{
			//	Increment purchase count
			ShopItemContext itemContext = PlayerInfo.Get.GetShopItemContext( data );
			itemContext.timesPurchased ++;
			// This time is what the ad cooldown in Refresh measures from.
			itemContext.lastTimePurchased = System.DateTime.Now;

			Refresh();
		}
	}
}
