/*
 * Drives one rewarded-video ad entry in the UI. Initialize stores the reward data, and Refresh
 * loads the icons, resolves the ability and restarts a coroutine. Every 0.2 s that coroutine
 * recomputes active and cooldown time and rewrites the labels, root visibility and button state.
 * OnClickPlay shows the ad only after the cooldown has elapsed. AdFinishedWithResult then
 * unpauses, awards the reward or shows a failure popup, dispatches AdEnded and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class VideoAdEntry : KoBaseMonoBehaviour
{
#region Serialized fields
	[SerializeField]
	protected Text notAvailableLabel;
	[SerializeField]
	protected Text activeTime;
	[SerializeField]
	protected Text[] effectLabels;
	[SerializeField]
	protected GameObject activeRoot;
	[SerializeField]
	protected GameObject inActiveRoot;
	[SerializeField]
	protected Image[] effectIcons;
	[SerializeField]
	private  Text abilityDesc;
	[SerializeField]
	private  Image buttonImage;
	[SerializeField]
	private  Button button;
#endregion

	/// <summary>
	/// Set by Initialize; it must be set before TimeRemaining or OnClickPlay run, because they
	/// dereference it.
	/// </summary>
	protected AdRewardData adData;
	protected AbilityInstance abilityInstance;

	protected Sprite activeSprite,
					 inactiveSprite;

	protected UIHandle waitHandle;

	/// <summary>
	/// Recomputed on every UpdateTextUI; when true, the button is desaturated and not interactable.
	/// </summary>
	private bool showNotAvailableLabel = false;

	public KoLocalizableText watchText;
	public Text lastsTime;

	public void Initialize( AdRewardData adData )
	{
		this.adData = adData;
		Refresh();
	}

	public void Refresh( )
	{
		for ( int i = 0; i < effectIcons.Length; i++ )
		{
			var image = effectIcons[i];
			if ( image )
			{
				// An empty SpriteID hides every icon instead of loading a sprite.
				if ( string.IsNullOrEmpty( this.adData.SpriteID ) )
				{
					image.gameObject.SetActive( false );
				}
				else
				{
					image.gameObject.SetActive( true );
					Sprite s;
					s = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/New UI Atlas 2", this.adData.SpriteID );
					image.sprite = s;
				}
			}
		}

		// A null instance leaves abilityDesc unchanged and leaves the ability amounts out of
		// UpdateTextUI's replacements.
		this.abilityInstance = KoSingletonManager<CatAds>.Get.GetAbilityInstance( this.adData );
		if ( this.abilityInstance != null )
			this.abilityDesc.text = KoSingletonManager<KoLocalizationManager>.Get.Translate( this.abilityInstance.data.boostData.desc );

		// Stopping by name first keeps only one timer loop running when Refresh is called again.
		// StopCoroutine with a string only stops coroutines that were started with a string, which
		// is why both calls use the name.
		StopCoroutine("doTimerUpdates");
		StartCoroutine("doTimerUpdates");
	}
	
	private IEnumerator doTimerUpdates()
	{
		while (true)
		{
			// The wait comes first, so the labels are first filled 0.2 s after Refresh.
			yield return new WaitForSeconds(0.2f);
			UpdateTextUI();
		}
	}

	private void UpdateTextUI()
	{
		if (this.adData != null)
		{
			var timeSinceActivatation = CatAds.CalcTimeSinceActivation(this.adData.ID);
			var adDuration            = TimeSpan.FromSeconds(this.adData.duration);
			var cooldown              = TimeSpan.FromSeconds(this.adData.cooldown);

			var timeRemainingOnActive = adDuration - timeSinceActivatation;
			var timeRemainingOnCooldown = cooldown - timeSinceActivatation;
			// Active time takes priority; once it is spent, the cooldown measured from the same
			// activation is used. Example: a 30 min duration, a 4 h cooldown and 45 min elapsed
			// give active −15 min, so the remaining time is 3 h 15 min.
			var timeRemaining = timeRemainingOnActive.Ticks > 0 ? timeRemainingOnActive : timeRemainingOnCooldown;

			Dictionary<string, double> replacementsDouble = new Dictionary<string, double>();
			// Uses Hours when it is nonzero and Minutes otherwise, matching the unit chosen for
			// inc; a duration of 5400 s gives 1, not 1.5.
			replacementsDouble["time"] = adDuration.Hours > 0? adDuration.Hours : adDuration.Minutes;
			Dictionary<string, string> replacementsString = new Dictionary<string, string>();
			replacementsString["remainingHours"] = timeRemaining.Hours.ToString();
			// D2 pads to two digits, so 5 minutes prints as 05.
			replacementsString["remainingMinutes"] = timeRemaining.Minutes.ToString("D2");
			replacementsString["remainingSeconds"] = timeRemaining.Seconds.ToString("D2");

			replacementsString["durationHours"] = adDuration.Hours.ToString();
			replacementsString["durationMinutes"] = adDuration.Minutes.ToString("D2");
			replacementsString["durationSeconds"] = adDuration.Seconds.ToString("D2");

			//Hour if the length is greater than or equal to an hour
			replacementsString["inc"] = adDuration.Hours > 0 ? CatLocalizationManager.Get.Translate("time_hour_short") : CatLocalizationManager.Get.Translate("time_minute_short");

			if(this.abilityInstance != null)
			{
				CatLocalizationManager.AddAmountReplacements( this.abilityInstance.ToStatBonus().value, ref replacementsString,
															  "abilityAmount", "absAbilityAmount",
															  "compound", "absCompound", false );
			}
			
			CatLocalizationManager.AddAmountReplacements( this.adData.Quantity, ref replacementsString, "rewardAmount", "absRewardAmount",
														  "compound", "absCompound", false );

			for ( int i = 0; i < effectLabels.Length; i++ )
			{
				var label = effectLabels[i];
				if ( label != null )
				{
					// Every label gets the same translated description.
					label.text = CatLocalizationManager.Get.Translate( adData.DescriptionID, replacementsString );
				}
			}

			if ( this.activeRoot != null )
				this.activeRoot.SetActive( timeRemaining.Ticks > 0 );
			
			if ( this.activeTime != null )
			{
				// Without active time, the cooldown text is shown even if the cooldown has also
				// run out.
				if(timeRemainingOnActive.Ticks > 0)
				{
					this.activeTime.text = CatLocalizationManager.Get.Translate( "video_ads_time_remaining", replacementsString );
					this.showNotAvailableLabel = false;
				}
				else
				{
					this.activeTime.text = CatLocalizationManager.Get.Translate( "video_ads_cooldown_remaining", replacementsString );
					this.showNotAvailableLabel = false;
				}
			}

			// The lasts text is written only when neither active nor cooldown time remains.
			if(this.lastsTime != null && timeRemaining.Ticks <= 0)
			{
				this.lastsTime.text = CatLocalizationManager.Get.Translate( "ads_lasts", replacementsString, replacementsDouble );
			}

			// This runs after the earlier activeRoot update, so with both roots assigned, this
			// state is the one that stays.
			if ( this.activeRoot && this.inActiveRoot )
			{
				this.activeRoot.SetActive( timeRemaining.Ticks <= 0);
				this.inActiveRoot.SetActive( timeRemaining.Ticks > 0 );
			}
			
			if(this.watchText != null)
			{
				this.watchText.LocalizationID = timeRemaining.Ticks > 0 ? "ui_watched" : "ui_watch";
			}

			this.showNotAvailableLabel = false;
			// && binds tighter than ||, so having no internet alone disables the button; otherwise
			// it is disabled only when no ad is ready and no active time remains.
			if ( !KoSingletonManager<CatAds>.Get.IsAdReady && timeRemainingOnActive.Ticks <= 0 || Application.internetReachability == NetworkReachability.NotReachable )
			{
				this.showNotAvailableLabel = true;
			}

			KoImageTools.SaturateSprite( this.buttonImage, !this.showNotAvailableLabel, true );
			this.button.interactable = !this.showNotAvailableLabel;
		}
	}

	public TimeSpan TimeRemaining()
	{
		var timeSinceActivatation = CatAds.CalcTimeSinceActivation(this.adData.ID);
		var adDuration            = TimeSpan.FromSeconds(this.adData.duration);
		var cooldown              = TimeSpan.FromSeconds(this.adData.cooldown);

		var timeRemainingOnActive   = adDuration - timeSinceActivatation;
		var timeRemainingOnCooldown = cooldown - timeSinceActivatation;
		var timeRemaining           = timeRemainingOnActive.Ticks > 0 ? timeRemainingOnActive : timeRemainingOnCooldown;
		
		return timeRemaining;
	}
	
	public void OnClickPlay()
	{
		var timeSinceActivatation = CatAds.CalcTimeSinceActivation( this.adData.ID );
		var cooldown              = TimeSpan.FromSeconds( this.adData.cooldown );
		var timeRemaining         = cooldown - timeSinceActivatation;

		// Only the cooldown is checked, so replay waits cooldown seconds from activation. ShowAd
		// receives the type name and the ad id joined by an underscore.
		if ( timeRemaining.Ticks <= 0 )
		{
			KoSingletonManager<CatAds>.Get.ShowAd( this.AdFinishedWithResult, GetType().Name + "_" + this.adData.ID);
		}
	}

	protected void AdCancelled( PopupSimpleWait waitEntity )
	{
		this.AdFinishedWithResult( false );
		// Also unpauses under the CatAds type name, in addition to the unpause under this type's
		// name inside AdFinishedWithResult.
		KoSingletonManager<PlayerInfo>.Get.SetPause( false, KoSingletonManager<CatAds>.Get.GetType().Name );
	}

	protected void AdFinishedWithResult( bool successful )
	{
		KoSingletonManager<PlayerInfo>.Get.SetPause( false, GetType().Name );

		if ( successful )
		{
			KoSingletonManager<CatAds>.Get.AwardAd( this.adData );
		}
		else
		{
			var titleText = CatLocalizationManager.Get.Translate( "adFail_ttl" );
			var bodyText  = CatLocalizationManager.Get.Translate( "adFail_body" );
			var popup     = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype( "ui_popup_simple_okay" );
			KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn( popup, titleText, bodyText );
		}

		// Dispatched for both outcomes, after the award or the failure popup, and followed by a
		// save.
		KoEvents.DispatchEvent( "AdEnded", this.adData, "Rewarded Video", successful );
		CatSerializationManager.Get.Save( 0 );
	}
}
