/*
 * Drives one tile on the landing screen from a LandingData record and its owning LandingPopup.
 * Initialize must run first, because every other method reads landingData. Refresh loads the
 * sprites, the rarity label and colour, the price and the button sprite, then calls Update to
 * refill the texts. Update and GetReplacements build the time-remaining strings from the data's
 * time window and switch the title and notifier when free summons exist. Click routes to the
 * overridable OnClick, which spawns the summon popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine.UI;

using Quavarel;
using Quavarel.UI;

using Catastrophe;


public class LandingEntityBase : KoBaseMonoBehaviour
{
	/// <summary>
	/// Each value's integer is used as an index into buttons: Blue is 0, Yellow 1 and Purple 2.
	/// </summary>
	public enum ButtonSize
	{
		Blue,
		Yellow,
		Purple
	}

	[SerializeField]
	[Header("General")]
	protected Text title;

	[SerializeField]
	protected Text desc;

	[SerializeField]
	protected Text button;

	[SerializeField]
	protected CostComponent priceLabel;

	[SerializeField]
	[Header("Appearance")]
	protected Image backgroundImage;

	[SerializeField]
	protected Image boxImage;

	[SerializeField]
	protected GameObject boxRoot;

	[SerializeField]
	protected Image iconImage;

	[SerializeField]
	protected Image freeNotifierIcon;

	[SerializeField]
	protected Image[] stars;

	[SerializeField]
	protected Text rarityText;

	/// <summary>
	/// Epic rarity takes heroicColor, since no field carries an epic colour name.
	/// </summary>
	public Color32 commonColor;
	public Color32 uncommonColor;
	public Color32 rareColor;
	public Color32 heroicColor;
	public Color32 legendaryColor;

	[SerializeField]
	protected Sprite[] buttons;


	public Button gatchaButton;

	protected LandingPopup owner;

	protected LandingData landingData;

	public const string TIME_REMAINING_LOC = "shop_time_remaining_label";
	public const string PROCESSING_LOC = "shop_processing";
	public const string SUCCESSFUL_LOC = "shop_successful";
	public const string FAILED_LOC = "shop_failed";
	public const string TITLE_LOC = "shop_result";

	public const string RARITY_COMMON = "rarity_commonbetter";
	public const string RARITY_UNCOMMON = "rarity_uncommonbetter";
	public const string RARITY_RARE = "rarity_rare";
	public const string RARITY_EPIC = "rarity_epic";
	public const string RARITY_LEGENDARY = "rarity_legendary";

	protected UIHandle processingHandle;
	protected Button activeButton;

	/// <summary>
	/// This only stores references; nothing is shown until Refresh runs.
	/// </summary>
	public virtual void Initialize( LandingData landingData, LandingPopup owner )
	{
		this.landingData = landingData;
		this.owner = owner;
	}

	public virtual void Refresh()
	{
		var background = KoAssetLoader.LoadSpriteFromAtlas( "Art/LandingScreen/ui_atlas_landing_screen", landingData.backgroundSprite );
		if( background != null )
		{
			backgroundImage.sprite = background;
		}
		else
		{
			// The old sprite stays in place when the background cannot be found.
			Debug.LogError("Null background sprite for "+landingData.backgroundSprite);
		}
		
		// Box and icon are optional references. When a sprite is missing, its object is hidden
		// rather than left showing a stale image.
		if( boxImage != null && boxRoot != null )
		{
			var box = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/ui_atlas_main", landingData.boxSprite );
			if( box != null )
			{
				boxImage.sprite = box;
				boxRoot.SetActive( true );
			}
			else
			{
				boxRoot.SetActive( false );
			}
		}
		
		if( iconImage != null )
		{
			var icon = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/ui_atlas_main", landingData.iconSprite );
			if( icon != null )
			{
				iconImage.sprite = icon;
				iconImage.gameObject.SetActive( true );
			}
			else
			{
				iconImage.gameObject.SetActive( false );
			}
		}

		if (rarityText != null) {

			// A rarity outside these five cases leaves the text and colour unchanged.
			switch (landingData.rarity) {

			case CatRarity.Common: 
				rarityText.text = CatLocalizationManager.Get.Translate (RARITY_COMMON);
				rarityText.color = commonColor;
				break;

			case CatRarity.Uncommon:
				rarityText.text = CatLocalizationManager.Get.Translate (RARITY_UNCOMMON);
				rarityText.color = uncommonColor;
				break;

			case CatRarity.Rare:
				rarityText.text = CatLocalizationManager.Get.Translate (RARITY_RARE);
				rarityText.color = rareColor;
				break;

			case CatRarity.Epic:
				rarityText.text = CatLocalizationManager.Get.Translate (RARITY_EPIC);
				rarityText.color = heroicColor;
				break;

			case CatRarity.Legendary:
				rarityText.text = CatLocalizationManager.Get.Translate (RARITY_LEGENDARY);
				rarityText.color = legendaryColor;
				break;

			default:
				break;
			}
			
		}

		if(priceLabel != null)
		{
			priceLabel.SetCost(landingData.SingleItem, 1);
		}

		if (buttons != null) {
			// This picks the sprite whose index equals buttonSize. If buttons is shorter, for
			// example Purple (2) with two sprites, the button keeps its current sprite.
			for (int i = 0; i < buttons.Length; i++) {
				if (i == (int) landingData.buttonSize) {
					gatchaButton.image.sprite = buttons [i];
				}
			}
		}

		// Refresh finishes with Update, so the texts reflect the current time and free-summon
		// state.
		Update();
	}

	public virtual void Update()
	{
		// All three strings are translated even when the matching Text field is null or the ID is
		// empty.
		Dictionary<string, string> replacements = GetReplacements();
		
		string titleStr = CatLocalizationManager.Get.TranslateWithReplacements( landingData.titleTextID, replacements );
		string descStr = CatLocalizationManager.Get.TranslateWithReplacements( landingData.descTextID, replacements );
		string buttonStr = CatLocalizationManager.Get.TranslateWithReplacements( landingData.buttonTextID, replacements );
		
		if( title != null )
		{
			// Free summons take priority over the configured title; an empty titleTextID blanks
			// the title.
			if( HasFreeGachas())
			{
				title.text = CatLocalizationManager.Get.TranslateWithReplacements( "landing_page_free_summon", replacements);
			}
			else if( !string.IsNullOrEmpty( landingData.titleTextID ) )
			{
				title.text = titleStr;
			}
			else
			{
				title.text = string.Empty;
			}
		}
		
		if( iconImage != null )
		{
			// This can override the icon visibility set in Refresh. The icon stays only while free
			// summons exist or a time window is set, and only if iconSprite is named.
			iconImage.gameObject.SetActive( ( HasFreeGachas() || landingData.Window != null ) && !string.IsNullOrEmpty( landingData.iconSprite ) );
		}

		// An empty description or button ID leaves whatever text is already there.
		if ( desc != null && !string.IsNullOrEmpty( landingData.descTextID ) ) 
		{
			desc.text = descStr;
		}
		
		if( button != null && !string.IsNullOrEmpty( landingData.buttonTextID ) )
		{
			button.text = buttonStr;
		}
		
		if( freeNotifierIcon != null )
		{
			freeNotifierIcon.gameObject.SetActive( HasFreeGachas() );
		}
	}

	public void Click()
	{
		OnClick();
	}

	protected bool HasFreeGachas()
	{
		// Free summons exist when PlayerInfo reports more than zero for this landing id.
		return KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable( landingData.id ) > 0;
	}

	protected virtual void OnClick()
	{
		IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype( "ui_summon_popup" );
		// The owner popup and this tile's data are passed as spawn arguments to the summon popup
		// prototype.
		KoSingletonManager<GlobalUI>.Get.MainUI.Spawn( prototype, owner, landingData);
	}

	protected virtual Dictionary<string, string> GetReplacements()
	{
		KoTimeWindow window = landingData.Window;
		// With no window, the span stays zero, so every unit formats as 0 or 00 and contextualTime
		// stays empty.
		TimeSpan timeRemaining = new TimeSpan();
		if(window != null)
		{
			timeRemaining = window.TimeRemaining(MainGame.GameNow);
		}

		// N0 rounds to a whole number with group separators, and D2 pads to two digits. For
		// example, 1 day 5 h 45 m 7 s gives days "1", hours "5", totalHours "30" (29.75 rounded),
		// minutes "45" and seconds "07".
		string days = timeRemaining.Days.ToString("N0");
		string hours = timeRemaining.Hours.ToString("N0");
		string totalHours = timeRemaining.TotalHours.ToString("N0");
		string minutes = timeRemaining.Minutes.ToString("D2");
		string seconds = timeRemaining.Seconds.ToString("D2");

		string contextualTime = string.Empty;

		// Only the largest nonzero unit is used. For example, 0 days, 0 hours and 12 minutes gives
		// the minutes string with "12".
		if(timeRemaining.Days > 0)
		{
			contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_days_remaining", "days", days);
		}
		else if(timeRemaining.Hours > 0)
		{
			contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_hours_remaining", "hours", hours);
		}
		else if(timeRemaining.Minutes > 0)
		{
			contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_minutes_remaining", "minutes", minutes);
		}
		else if(timeRemaining.Seconds > 0)
		{
			contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_seconds_remaining", "seconds", seconds);
		}
		
		Dictionary<string, string> replacements = new Dictionary<string, string>()
		{
			{"days", days},
			{"totalHours", totalHours},
			{"hours", hours},
			{"minutes", minutes},
			{"seconds", seconds},
			{"contextualTime", contextualTime}
		};

		return replacements;
	}
}
