/*
 * Drives one cat card in a scrolling list of tickers. It shows the name, portrait, level, stars,
 * rarity border, damage and health, and puts the upgrade button into one of several display modes
 * (active, inactive, buff purchase, maxed, dead) that CalcUIMode derives from cached state. Clicks
 * are forwarded to the handler held in ButtonHandler, and values arrive through property setters
 * and per-scale setters that cache costs, DPS gains and enabled flags by PurchaseScaleMode. A long
 * press clones the upgrade button into x10 and xMax buttons held in static fields, so only one
 * card at a time owns them; the owner is tracked in a static GameObject, a shared timer closes
 * them, and LateUpdate keeps them level with the owner's button. Event listeners registered in
 * Start close those buttons, open or close the card popup, track the bonus popout and hide the
 * card when it scrolls out of a vertical band.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Quavarel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Quavarel.UI;
using HolyIslandSafe;

using Quavarel.Managers;
using Catastrophe;
using System.Linq;
using Quavarel.UI.Tutorials;

namespace Catastrophe
{
	/// <summary>
	/// UI element that's basically a Cat card.
	/// </summary>
	public class CatUI : KoBaseMonoBehaviour, ICatUI, IEventListener, IWidgetUI, IListIndex
	{
		#region Interface
		/// <summary>
		/// Event name that makes a card with slot bonuses open its bonus panel through
		/// FTUEPopoutOpenBonuses; every card registers for it in Start.
		/// </summary>
		public const string DIALOGUE_POPOUT_OPEN_BONUSES = "dialoguePopoutOpenBonuses";
		/// <summary>
		/// Tag passed to GOTweaker for the resize of the shared button parent and its delayed
		/// reparent action, so ClearAllTweaksWithID cancels only these tweaks on that object.
		/// </summary>
		private const int tweakID_GrowMulti = 0x4c;        // random number to serve as our uinque tweak key

        /// <summary>
        /// Atlas that the Rarity setter loads the crit notifier sprite from.
        /// </summary>
        protected const string ATLAS_PATH = "Art/UI Atlas/ui_atlas_main";
        private const string LEVEL = "ticker_cat_level";
        private const string AMOUNT = "amount";
        private const string DEAD_TIME_LOC = "dead_time_label";
        private const string TICKER_UNLOCK_SKILL_TEXT = "ticker_unlock_skill";
		private const string TICKER_MOD = "ticker_mod_text";
		/// <summary>
		/// Dispatched after every upgrade click that reaches ButtonHandler, with CurrencyType.Null
		/// and 0f as parameters.
		/// </summary>
		public const string UPGRADE_CAT = "upgrade_cat";
		private const string REVIVE_TITLE = "revive_title";
		private const string REVIVE_DESC = "revive_cost";
		public const string OPEN_CAT_CARD = "open_cat_card";
		/// <summary>
		/// Dispatched once the cat card popup has been spawned; every card listens for it and
		/// switches its background back to unselected in TurnOffOutline.
		/// </summary>
		public const string OPENED_CAT_CARD = "opened_cat_card";

        public Text catName;
        public Text upgradeCost;
        public Text starsNeeded;
        public Text timerText;
		public Animator anim;
		public GameObject statObject;
        public Text damageLabel;
        public GameObject swordIcon;
        public Text levelText;
		public Text faceLevel;
		public Text dpsDiffText;
		public Text dpsHeaderText;
		public GameObject dpsReadout;
		public Button upgradeButton;
		public Image critNotifier;
		public Image border;
		public Image frame;
		public Image ribbonImage;
		public Image dpsSword;
		public Toggle bonusToggle;
		public Image catFaceImage;
		public Image catTypeIcon;
		public Transform powerTimerRoot;
		public Image powerTimerIcon;
		public Text powerTimerText;
		public GameObject scaleRoot;
		public Text scaleText;
		public Text idealScaleText;
        /// <summary>
        /// Star images; the Stars setter activates the first N of them, so the array length caps
        /// how many stars can be shown.
        /// </summary>
        public Image[] stars;
        /// <summary>
        /// Fill images driven by OutputProgress, each filled to 1 minus the progress value.
        /// </summary>
        public Image[] timer;
		public GameObject sideA;
		public GameObject sideB;
		public Sprite deadIcon;
        public Text cornerIndex;
		public Sprite upgradeButtonSprite;
		public Sprite slotUpgadeSprite;
		public Image buttonImage;
		public Text healthText;
		public Animator animator;
		public Image coin;
        public Image joule;
        public Text upgradeText;
        public Image[] abilityIcons;
        public Text abilityText;
        public Image buffIcon;
        public Text levelRequirement;
		public Image swordArt;
		public Sprite activeSword;
		public Sprite inactiveSword;
		public Sprite activeCoin;
		public Sprite inactiveCoin;
		/// <summary>
		/// Tint colours swapped by RefreshLevelUpButtonForActive; the dps and upgrade texts are
		/// only written when their colour actually differs.
		/// </summary>
		public Color32 activeCostColor = Color.white;
		public Color32 activeColor = Color.white;
		public Color32 inactiveColor = Color.white;
		public Color32 upgradeActiveColor = Color.white;
		public Color32 upgradeInactiveColor = Color.white;

		#endregion
        // Use to show weak selection through tickers

        public Sprite selectedBackground;
        /// <summary>
        /// Backgrounds swapped to mark this card as selected while its cat card popup is open, and
        /// swapped back when it closes or another card opens.
        /// </summary>
        public Sprite unselectedBackground;
		public Image background;

		public Image notifier;
		public Button popoutButton;
		public GameObject costObject;
		public Image costBG;

		/// <summary>
		/// Faded in or out by UpdateVisibility instead of deactivating the card, so it keeps
		/// receiving events while hidden.
		/// </summary>
		[SerializeField] private CanvasGroup canvasGroup;

		public GameObject catCardPanel;
		public GameObject rootObject;


        public GameObject nextUpgradeText;
		#region Tooltip stuff
		[Header("Tooltips")]
		[SerializeField]
		protected ContextualTooltip damageTooltip;
		#endregion Tooltip stuff

		#region Tutorials

		/// <summary>
		/// The alternate popout button is tagged by SetupForSkillTutorial so a tutorial can locate
		/// it.
		/// </summary>
		[Header("Tutorial")]
        /// <summary>
        /// An alternate popout button to use when the tutorial needs to
        /// be guided to the popout button
        /// </summary>
        public Button alternatePopoutButton;

		#endregion Tutorials


		#region Private Variables
		string mName;
		/// <summary>
		/// Gates ClickForAttack and decides whether a face tap is an attack or opens the bonus
		/// panel; written through ReadyForTapAction.
		/// </summary>
		bool mReadyForAttack = false;
		private double health;
		private double curHealth;
		/// <summary>
		/// A value above zero means the cat is dead: ClickForUpgrade then opens the revive popup
		/// instead of upgrading.
		/// </summary>
		private double deadTime = 0;
		private Sprite savedFace;
		private double reviveCost;
		private bool mIsDead = false;
		private bool mIsInDuel = false;
		/// <summary>
		/// Tracks whether this card's bonus popout is open; flipped by the click handlers and by
		/// the popout open and close events.
		/// </summary>
		private bool isSlotOpen = false;
		private bool mHasSlotBonuses = false;
		int mLevel = 0;
		int mStars = 0;
		/// <summary>
		/// True only while ButtonHandler.ClickForUpgrade runs, so a popout open event raised during
		/// an upgrade keeps isSlotOpen true in PopoutActioned.
		/// </summary>
		bool upgradedRecently = false;
		/// <summary>
		/// When true, the x1 button becomes a buff purchase button instead of a level up button
		/// (see CalcUIMode).
		/// </summary>
		bool isUpgrade = false;
		CatData curCat;
		/// <summary>
		/// Starts at int.MaxValue, so the card can never count as maxed until MaxLevel is set.
		/// </summary>
		int mMaxLevel = int.MaxValue;
		CatRarity rarity;
		private IWidgetContainerUI mWidgetContainer;
		public Material GreyscaleAbilitiesMaterial;

		/// <summary>
		/// FriendlyNum formatters remember the last value they formatted; IsCached lets setters
		/// skip rebuilding a Text when the value has not changed.
		/// </summary>
		private FriendlyNum mNextDPSText = new FriendlyNum(false);
		private FriendlyNum upgradeCostText = new FriendlyNum(false);
		private FriendlyNum mOutputText = new FriendlyNum(false);
		private FriendlyNum mHealthText = new FriendlyNum(false);

		private List<CatBonus> catBonuses = new List<CatBonus>();
		/// <summary>
		/// Last whole-second value shown by UpdatePowerTimer; -1 makes the first call with a
		/// non-negative time always write the text.
		/// </summary>
		private int mPowerSecondsRemaining = -1;

		/// <summary>
		/// Read with the indexer in GetUpgradeCost and the push methods, so reading a scale that
		/// SetUpgradeCost has not stored yet throws KeyNotFoundException.
		/// </summary>
		Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
		/// <summary>
		/// Seeded for all three scales in Awake, so GetDPSDiff cannot miss a key.
		/// </summary>
		Dictionary<PurchaseScaleMode, double> mDPSDiffs = new Dictionary<PurchaseScaleMode, double>();
		/// <summary>
		/// Read with TryGetValue, so a scale that was never set counts as disabled.
		/// </summary>
		Dictionary<PurchaseScaleMode, bool> mUpgradeButtonEnabled = new Dictionary<PurchaseScaleMode, bool>();
		/// <summary>
		/// Sprite cache shared by every card, keyed by icon name; created lazily on the first
		/// UpdatePowerTimer call that has a timer root.
		/// </summary>
		private static Dictionary<string, Sprite> mPowerIcons;
		private string mCurrentPowerIconName;

		/// <summary>
		/// The x10 and xMax button clones exist once for all cards; mPurchaseButtonOwnerGO records
		/// the card currently using them, and mPurchaseButtonTimer counts down until they collapse.
		/// </summary>
		private static UpgradeButtonRefs mPurchaseButtonRefsX10 = new UpgradeButtonRefs();
		private static UpgradeButtonRefs mPurchaseButtonRefsMax = new UpgradeButtonRefs();
		/// <summary>
		/// This card's own upgrade widgets wrapped in the same shape as the clones, built lazily by
		/// InitThisButtonRefs.
		/// </summary>
		private        UpgradeButtonRefs mThisButtonRefs;
		private static GameObject        mPurchaseButtonRootGO = null;
		private static GameObject        mPurchaseButtonOwnerGO = null;
		private static GameObject mPurchaseButtonParent = null;
		private static float             mPurchaseButtonTimer = 0.0f;

		/// <summary>
		/// Last value given to the Stars setter; -1 makes the first assignment always refresh the
		/// star images.
		/// </summary>
		private int _currentStarCount = -1;

		private RectTransform rectT;

		/// <summary>
		/// Key used in WaitToOpenCatCard to find this ticker's save data.
		/// </summary>
		private CatSlotID slotID = CatSlotID.Null;

		/// <summary>
		/// Display state of the upgrade button. Extended means the x1 button belongs to a card that
		/// owns the expanded x10 and xMax buttons (or the scale is not x1); NonExtended means it
		/// stands alone.
		/// </summary>
		private enum CatUIMode
		{
			None = 0,
			NonExtendedButtonActive,
			ExtendedButtonActive,
			BuffPurchaseActive,
			NonExtendedButtonInactive,
			ExtendedButtonInactive,
			BuffPurchaseInactive,
			Maxed,
			Dead,
		}
		/// <summary>
		/// None matches no real mode, so the first SetUIMode call always applies a full refresh.
		/// </summary>
		CatUIMode mCatUIMode = CatUIMode.None;

		double mNormalDamage;
		double mCritDamage;
		double mNormalDps;

		ActorID mActorID;
		#endregion Private Variables

		#region ICatUI Implementation

		#region Movement of Actor Related facilities
		/// <summary>
		/// A single card holds no child UIs; adding or removing one only logs an error.
		/// </summary>
		public void AddUI(ICatUI ui)
		{
			Debug.LogError("CatUI is not a compound ICatUI, use CatList");
		}

		public void RemoveUI(ICatUI ui)
		{
			Debug.LogError("CatUI is not a compound ICatUI, use CatList");
		}


		public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim)
		{
			// No Actors on screen for this UI implementation
		}

		// To satisfy ICatUI
		public ActorPosition ActorPos { get; set; }
		#endregion Movement of Actor Related facilities


		/***********************MONOBEHAVIOUR CALLBACKS ******************************/

		protected override void Start()
		{
			// Start registers this card for shared events, numbers the card, sets the first button
			// mode and resets the press handler to its collapsed sibling.
			base.Start();

            // The root that holds the expanded buttons is looked up once and shared by every card
            // through the static field.
            if (mPurchaseButtonRootGO == null)
            {
                mPurchaseButtonRootGO = GOTarget.Find("ExtraPurchaseButtonRoot").gameObject;
            }
			KoEvents.RegisterEventListener("slot popout Close", this, PopoutClosed);
			KoEvents.RegisterEventListener(DIALOGUE_POPOUT_OPEN_BONUSES, this, FTUEPopoutOpenBonuses);
			KoEvents.RegisterEventListener("ui_slot_popout_is_open", this, PopoutActioned);
			KoEvents.RegisterEventListener("update_ticker", this, UpdateAppearance);
            KoEvents.RegisterEventListener("buffsReconstructed", this, RebuildTickerUpgradeButton);
            KoEvents.RegisterEventListener(OPENED_CAT_CARD, this, TurnOffOutline);
			KoEvents.RegisterEventListener("ACTIVE_TICKER_CHANGED", this, OnTickerUpdated);
			KoEvents.RegisterEventListener("BACKGROUND_CLICKED", this, OnBackgroundClicked);
            KoEvents.RegisterEventListener("questEnded", this, OnQuestEnded);
			KoEvents.RegisterEventListener(CatSlotUI.SCROLLED_TICKERS, this, UpdateVisibility);

            // Shows the 1-based position among siblings, so the first child shows "1".
            if (cornerIndex != null)
            {
                cornerIndex.text = (transform.GetSiblingIndex() + 1).ToString();
            }
			// mCatUIMode is still None here, so SetUIMode always runs its full refresh.
			SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
			
            // Only the first OnButtonHeld component is reset to the NotExpanded sibling; the card
            // logs an error when the button has none.
            OnButtonHeld[] onButtonHeldComponents = this.upgradeButton.gameObject.GetComponents<OnButtonHeld>();
            if (onButtonHeldComponents.Length > 0)
            {
                onButtonHeldComponents[0].SetActiveSibling("NotExpanded");
            }
            else
            {
                Debug.LogError("There are no OnButtonHeld components on " + GOTweaker.FullGOName(this.upgradeButton.transform));
            }

			// Refreshes the x1 scale label with the mode that was just set.
			this.ShowPurchaseScale(PurchaseScaleMode.x1, false, 0);

			if(idealScaleText)
			{
				idealScaleText.text = CatLocalizationManager.Get.Translate("ui_scale_x1");
			}
			
		}
		
		private void InitThisButtonRefs()
		{
			// Own widgets are copied into the refs so SetButtonUIMode and the price text code can
			// treat this button exactly like a clone; buttonGO stays null because this button is
			// not a clone.
			if(mThisButtonRefs == null)
			{
				mThisButtonRefs = new UpgradeButtonRefs();
				mThisButtonRefs.buttonGO = null;
				mThisButtonRefs.upgradeButton = this.upgradeButton;
				mThisButtonRefs.upgradeCost = this.upgradeCost;
				mThisButtonRefs.upgradeText = this.upgradeText;
				mThisButtonRefs.coin = this.coin;
				mThisButtonRefs.starsNeeded = this.starsNeeded;
				mThisButtonRefs.swordArt = this.swordArt;
				mThisButtonRefs.dpsDiffText = this.dpsDiffText;
				mThisButtonRefs.dpsHeaderText = this.dpsHeaderText;
				mThisButtonRefs.dpsReadout = this.dpsReadout;
				mThisButtonRefs.dpsSword = this.dpsSword;
				
				mThisButtonRefs.buttonImage = this.buttonImage;
				mThisButtonRefs.upgradeCostText = this.upgradeCostText;
				
				mThisButtonRefs.scaleRoot = this.scaleRoot;
				mThisButtonRefs.scaleText = this.scaleText;
				mThisButtonRefs.idealScaleText = this.idealScaleText;
			}
		}

        /// <summary>
        /// Awake clears the tap-ready flag, which hides the crit notifier without starting any
        /// dialogue, and seeds every DPS gain with zero.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            ReadyForTapAction = false;
			
			mDPSDiffs[PurchaseScaleMode.x1] = 0;
			mDPSDiffs[PurchaseScaleMode.x10] = 0;
			mDPSDiffs[PurchaseScaleMode.xMax] = 0;
        }

		protected override void OnDestroy()
		{
			// Releases the shared expanded buttons if this card owns them, before the base class
			// tears down.
			ShutDown();
			base.OnDestroy();
		}

		private void CloseMyPurchaseButtons()
		{
			// Only the owning card closes the buttons, so scroll, background and quest events
			// received by every card close them once.
			if(mPurchaseButtonOwnerGO != null)
			if(mPurchaseButtonOwnerGO == this.gameObject)
			{
				ClosePurchaseButtons(this);
			}
		}

		private void UpdateVisibility(EventParamsInfo epi)
		{
			// The RectTransform is fetched on the first call and cached.
			if (!rectT)
			{
				rectT = gameObject.GetComponent<RectTransform>();
			}

			// Only cards whose world y lies between -7 and 6 inclusive are drawn; at y = 6.5 alpha
			// drops to 0 but the object stays active.
			if(rectT.position.y >= -7 && rectT.position.y <= 6)
			{
				canvasGroup.alpha = 1;
			}
			else
			{
				canvasGroup.alpha = 0;
			}
		}
			
		public Vector2 FlatPosition { get { return new Vector2(); } }
		public bool IsAllowedToPerformTapAction { get; set; }
		public string UnlockedLabelText { get { return null; } set { return; } }
		public bool HasSlotBonuses { get { return mHasSlotBonuses; } set { } }

		/// <summary>
		/// Setting a time of zero or less stores it but leaves the timer text as it was.
		/// </summary>
		public double DeadTime
		{
			get
			{
				return deadTime;
			}
			set
			{
				deadTime = value;
				if (deadTime > 0)
				{
					if (timerText != null)
					{
                        int hours;
						int minutes;
						int seconds;
						UITools.EncodeTime(value, out hours, out minutes, out seconds);
						// Each part is padded to two digits, so 1 hour, 2 minutes and 5 seconds
						// show as 01:02:05 before being placed into the localized label.
						string temp = string.Format ("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
						temp = CatLocalizationManager.Get.Translate(DEAD_TIME_LOC, new Dictionary<string, string>{{"time", temp}});
                        timerText.text = temp;
					}
				}
			}
		}
		public double ReviveCost
		{
			get
			{
				return reviveCost;
			}
			set
			{
				reviveCost = value;
			}
		}
		public double FirstPurchaseCost
		{
			set
			{
			}
		}
		
		private static void RefreshButtonForStandard(UpgradeButtonRefs buttonRefs)
		{
			// Restores the parts of a button that the Dead and Maxed modes hide: cost, coin, DPS
			// header, sword and readout, while the stars-needed label is hidden.
			if(buttonRefs.upgradeCost != null)
			{
				buttonRefs.upgradeCost.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				Debug.LogError("buttonRefs.upgradeCost is NULL");
			}

			buttonRefs.coin.gameObject.SetActive(true);
			buttonRefs.dpsHeaderText.gameObject.SetActive(true);
			buttonRefs.dpsSword.gameObject.SetActive(true);

			if(buttonRefs.starsNeeded != null)
			{
				buttonRefs.starsNeeded.gameObject.SetActive(false);
			}
			else
			{
				Debug.LogError("starsNeeded is NULL");
			}

			// swordArt is checked because clones built by InitButtonClone leave it null.
			if(buttonRefs.swordArt != null)
				{
					buttonRefs.swordArt.transform.parent.gameObject.SetActive(true);
				}
			buttonRefs.upgradeCost.gameObject.SetActive(true);
			buttonRefs.coin.gameObject.SetActive(true);
			buttonRefs.dpsReadout.SetActive(true);
		}


        private void RefreshButtonForStandard()
        {
			// Card-level counterpart: with no portrait the face and stats stay hidden, the ribbon
			// shows only when cat data is set, and the button gets the standard sprite in white,
			// clearing the red tint of Dead mode.
			if(catFaceImage.sprite == null)
			{
				catFaceImage.gameObject.SetActive(false);
				if(statObject != null)
				{
					statObject.SetActive(false);
				}	
				else
				{
					Debug.LogError("statObject is NULL");
				}
			}

			if(this.curCat == null)
			{
				ribbonImage.gameObject.SetActive(false);
			}
			else
			{
				ribbonImage.gameObject.SetActive(true);
			}
					
			buttonImage.sprite = upgradeButtonSprite;
			buttonImage.color = Color.white;

			costObject.SetActive(true);

			damageLabel.gameObject.SetActive(true);
			if(swordIcon != null)
			{
				swordIcon.SetActive(true);
			}
			
        }
		
		private void RefreshButtonForActive(UpgradeButtonRefs buttonRefs, bool active)
		{
			// Saturates or desaturates every image under the button and sets whether it can be
			// pressed.
			Image[] buttonImages = buttonRefs.upgradeButton.GetComponentsInChildren<Image>();
			for(int i = 0; i < buttonImages.Length; ++i)
			{
				buttonImages[i].SaturateSprite(active);
			}

			buttonRefs.upgradeButton.interactable = active;
		}
		
		private void RefreshLevelUpButtonForActive(UpgradeButtonRefs buttonRefs, bool active)
		{
			// Adds text tints and sword sprites on top of RefreshButtonForActive; the inactive
			// branch leaves the upgrade text colour unchanged.
			ProfilerRef.Begin("RefreshButtonForActive");
            RefreshButtonForActive(buttonRefs, active);

			if (active)
			{
                if (buttonRefs.dpsDiffText != null)
                {
                    if (buttonRefs.dpsDiffText.color != activeColor)
                    {
                        buttonRefs.dpsDiffText.color = activeColor;
                    }
                }
				if(buttonRefs.swordArt != null)
                {
                    buttonRefs.swordArt.sprite = activeSword;
                }
                if (buttonRefs.upgradeText != null)
                {
                    if (buttonRefs.upgradeText.color != upgradeActiveColor)
                    {
                        buttonRefs.upgradeText.color = upgradeActiveColor;
                    }
                }
				

			} 
			else 
			{
                if (buttonRefs.dpsDiffText != null)
                {
                    if (buttonRefs.dpsDiffText.color != inactiveColor)
                    {
                        buttonRefs.dpsDiffText.color = inactiveColor;
                    }
				}
				if(buttonRefs.swordArt != null)
                {
                    buttonRefs.swordArt.sprite = inactiveSword;
                }
			}	
			ProfilerRef.End();
		}

		private void SetUIMode(CatUIMode newMode)
		{
			// Nothing happens when the mode is unchanged. Button-level state is applied first
			// through SetButtonUIMode, then the card-level parts.
			if(this.mCatUIMode != newMode)
			{
				InitThisButtonRefs();
				SetButtonUIMode(mThisButtonRefs, newMode);

				switch(newMode)
				{
				case CatUIMode.NonExtendedButtonActive:
				case CatUIMode.ExtendedButtonActive:
				case CatUIMode.NonExtendedButtonInactive:
				case CatUIMode.ExtendedButtonInactive:
					// Moving between the four level-up modes needs no card refresh; coming from
					// None, Dead, Maxed or a buff mode first undoes the dead greying and restores
					// the standard card.
					switch(mCatUIMode)
					{
					case CatUIMode.NonExtendedButtonActive:
					case CatUIMode.ExtendedButtonActive:
					case CatUIMode.NonExtendedButtonInactive:
					case CatUIMode.ExtendedButtonInactive:
						break;

					default:
						RefreshButtonForDeath(false);
						RefreshButtonForStandard();
						break;
					}
				
					break;

				case CatUIMode.Maxed:
		
					break;

				case CatUIMode.BuffPurchaseActive:
				case CatUIMode.BuffPurchaseInactive:
					RefreshButtonForDeath(false);
					dpsHeaderText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_unlock_buff");
					costObject.SetActive(true);
					buttonImage.sprite = slotUpgadeSprite;
					buttonImage.color = Color.white;
					break;

				case CatUIMode.Dead:
					RefreshButtonForDeath(true);
					break;
					
				default:
					Debug.LogError("unhandled case " + newMode);
					break;
				}
				// Assigned only after the switch, because the nested switch reads the previous
				// mode.
				mCatUIMode = newMode;
			}
		}
		
		private void SetButtonUIMode(UpgradeButtonRefs buttonRefs, CatUIMode newMode)
		{
			// Applies a mode to one button, either this card's own or one of the shared clones, so
			// the same code styles all three.
			if(buttonRefs == null)
			{
				Debug.LogError("buttonRefs is NULL");
				return;
			}
			
			switch(newMode)
			{
			case CatUIMode.Dead:
				// A dead cat's button stays pressable, tinted red and labelled for revive, because
				// ClickForUpgrade turns a press into the revive popup.
				RefreshLevelUpButtonForActive(buttonRefs, true);
                buttonRefs.dpsDiffText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_cat");
				buttonRefs.dpsDiffText.gameObject.SetActive(true);
				buttonRefs.dpsHeaderText.gameObject.SetActive(false);
				buttonRefs.dpsSword.gameObject.SetActive(false);
				buttonRefs.dpsDiffText.alignment = TextAnchor.LowerCenter;
				buttonRefs.buttonImage.color = Color.red;
				buttonRefs.buttonImage.sprite = slotUpgadeSprite;
				buttonRefs.dpsReadout.SetActive(true);
				break;
				
			case CatUIMode.NonExtendedButtonInactive:
			case CatUIMode.ExtendedButtonInactive:
				RefreshLevelUpButtonForActive(buttonRefs, false);
				RefreshButtonForStandard(buttonRefs);
				break;

			case CatUIMode.NonExtendedButtonActive:
			case CatUIMode.ExtendedButtonActive:
				RefreshLevelUpButtonForActive(buttonRefs, true);
				RefreshButtonForStandard(buttonRefs);
				break;

			case CatUIMode.BuffPurchaseActive:
			case CatUIMode.BuffPurchaseInactive:
				dpsReadout.SetActive(false);
				dpsHeaderText.gameObject.SetActive(true);
				RefreshButtonForActive(buttonRefs, CatUIMode.BuffPurchaseActive == newMode);
				break;

			case CatUIMode.Maxed:
				// Maxed greys the button, hides cost, coin, stars needed and the sword parent, and
				// shows the xMax label text instead of a DPS gain.
				this.RefreshLevelUpButtonForActive(buttonRefs, false);

				if(buttonRefs.swordArt != null)
				{
					buttonRefs.swordArt.transform.parent.gameObject.SetActive(false);
				}
                buttonRefs.dpsDiffText.text = CatLocalizationManager.Get.Translate("ui_scale_xMax");
				buttonRefs.dpsHeaderText.gameObject.SetActive(false);
				buttonRefs.dpsSword.gameObject.SetActive(false);
				buttonRefs.buttonImage.sprite = slotUpgadeSprite;
				buttonRefs.buttonImage.color = Color.white;
				Image buttonImage = buttonRefs.buttonImage;
				buttonImage.SaturateSprite(false);
				buttonRefs.dpsDiffText.alignment = TextAnchor.LowerCenter;
				
                buttonRefs.upgradeCost.transform.parent.gameObject.SetActive(false);
				buttonRefs.coin.gameObject.SetActive(false);
				buttonRefs.starsNeeded.gameObject.SetActive(false);
				break;

			default:
				Debug.LogError("unhandled case " + newMode);
				break;
			}
		}

		public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled)
        {
            // The cost is cached per scale first; the x10 and xMax pushes only touch the clones
            // when this card owns them, and the scale tab is shown only when the caller asks for
            // it.
            mUpgradeCosts[scaleMode] = cost;

            switch(scaleMode)
            {
                case PurchaseScaleMode.x1:
                    PushUpgradeCostx1();
                    break;

                case PurchaseScaleMode.x10:
                    PushUpgradeCostsForButton(mPurchaseButtonRefsX10, scaleMode);
                    break;

                case PurchaseScaleMode.xMax:
                    PushUpgradeCostsForButton(mPurchaseButtonRefsMax, scaleMode);
                    break;

                default:
                    Debug.LogError("unhandled case " + scaleMode);
                    break;
            }

			if(scaleTabEnabled)
			{
				ShowPurchaseScale(scaleMode, true, numLevels);
			}

        }

        private void PushUpgradeCosts()
        {
            PushUpgradeCostx1();
        }

        private void PushUpgradeCostx1()
        {
            // The mode is recomputed before the price is written, so Maxed and Dead never show a
            // cost; the cost for x1 must already be cached by this point.
            SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
           
            switch(mCatUIMode)
            {
                case CatUIMode.NonExtendedButtonActive:
                case CatUIMode.ExtendedButtonActive:
                case CatUIMode.BuffPurchaseActive:
                case CatUIMode.NonExtendedButtonInactive:
                case CatUIMode.ExtendedButtonInactive:
                case CatUIMode.BuffPurchaseInactive:
					SetUpgradeButtonPurchaseText(this.upgradeCost, this.upgradeCostText, this.curCat, this.mLevel, this.Stars, mUpgradeCosts[PurchaseScaleMode.x1]);
                    break;

                case CatUIMode.Maxed:
                case CatUIMode.Dead:
                    break;

                case CatUIMode.None:
                    Debug.LogError("unexpected case " + mCatUIMode);
                    break;

                default:
                    Debug.LogError("unhandled case " + mCatUIMode);
                    break;
            }
        }

        private void PushUpgradeCostsForButton(UpgradeButtonRefs buttonRefs, PurchaseScaleMode scaleMode)
        {
            // Only the owner updates the shared clones. If the mode for this scale turns Maxed or
            // Dead, the expanded buttons are collapsed instead of styled.
            if(buttonRefs.upgradeButton != null && mPurchaseButtonOwnerGO == this.gameObject)
            {
                CatUIMode newMode = CalcUIMode(scaleMode);
                switch (newMode)
                {
                    case CatUIMode.NonExtendedButtonActive:
                    case CatUIMode.ExtendedButtonActive:
                    case CatUIMode.BuffPurchaseActive:
                    case CatUIMode.NonExtendedButtonInactive:
                    case CatUIMode.ExtendedButtonInactive:
                    case CatUIMode.BuffPurchaseInactive:
                        SetButtonUIMode(buttonRefs, newMode);
						SetUpgradeButtonPurchaseText(buttonRefs.upgradeCost, buttonRefs.upgradeCostText, this.curCat, this.mLevel, this.Stars, mUpgradeCosts[scaleMode]);
                        break;

                    case CatUIMode.Maxed:
                    case CatUIMode.Dead:
                        this.ClosePurchaseButtons();
                        break;

                    case CatUIMode.None:
                        Debug.LogError("unexpected case " + mCatUIMode);
                        break;

                    default:
                        Debug.LogError("unhandled case " + mCatUIMode);
                        break;
                }
            }
        }
		
		private static void SetUpgradeButtonPurchaseText(Text upgradeCost, FriendlyNum upgradeCostText, CatData curCat, int mLevel, int Stars, double value)
		{
			// The price is written when there is no cat data, or when the level does not exceed
			// the limit for the current star count, indexed by stars minus one: with 3 stars and
			// maxLevelForStar[2] = 50, level 50 still shows a price and level 51 does not. The
			// method is static so each clone can use its own formatter.
			if (curCat == null || mLevel <= curCat.maxLevelForStar[Stars - 1])
			{
				if(!upgradeCostText.IsCached(value))
				{
					upgradeCost.text = upgradeCostText.CreateString(value);
					upgradeCost.alignment = TextAnchor.MiddleLeft;
				}
			}
		}
		
		public double GetUpgradeCost(PurchaseScaleMode scaleMode)
        {
			// Throws KeyNotFoundException for a scale whose cost was never set.
			return mUpgradeCosts[scaleMode];
        }

        public bool IsUpgrade
        {
            set
            {
                isUpgrade = value;
				// Changing between level up and buff purchase immediately restyles the x1 button.
				SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
            }
        }

        private CatUIMode CalcUIMode(PurchaseScaleMode scaleMode)
        {
            // Checks run in priority order: dead, then maxed, then buff purchase on x1, then plain
            // level up. Maxed needs all three: level at or over MaxLevel, this card's own button
            // not pressable, and no buff purchase pending.
            if (mIsDead)
            {
                return CatUIMode.Dead;
            }

            bool isMaxed = mLevel >= MaxLevel && !upgradeButton.interactable && !isUpgrade;
            if (isMaxed)
            {
                return CatUIMode.Maxed;
            }

            // Buff purchase applies only to the x1 scale; x10 and xMax fall through to the level
            // up modes.
            if (isUpgrade && scaleMode == PurchaseScaleMode.x1)
            {
                return IsBuffUpgradeEnabled(scaleMode) ? CatUIMode.BuffPurchaseActive : CatUIMode.BuffPurchaseInactive;
            }

            bool active = GetUpgradeButtonEnabled(scaleMode);
            // Only x1 on a card that does not own the expanded buttons counts as NonExtended; x10
            // and xMax always count as Extended.
            if (scaleMode == PurchaseScaleMode.x1 && mPurchaseButtonOwnerGO != this.gameObject)
			{
				return active ? CatUIMode.NonExtendedButtonActive : CatUIMode.NonExtendedButtonInactive;
            }

            return active ? CatUIMode.ExtendedButtonActive : CatUIMode.ExtendedButtonInactive;
        }

        public void ShowAbility(int index)
        {
            // An index at or past the bonus count is ignored and leaves the text unchanged.
            if (catBonuses.Count > index)
            {
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                // Fills the amount and value keys (plain, absolute and compound forms) and two
                // fixed-decimal forms, so 0.5 gives amountd1 "0.5" and amountd2 "0.50", then
                // translates the bonus description with them.
                CatLocalizationManager.AddAmountReplacements(catBonuses[index].value, ref replacements, AMOUNT, "absAmount", "compound", "absCompound", true);
                CatLocalizationManager.AddAmountReplacements(catBonuses[index].value, ref replacements, "value", "absValue", "compound", "absCompound", false);
                replacements["amountd1"] = catBonuses[index].value.ToString("0.0");
                replacements["amountd2"] = catBonuses[index].value.ToString("0.00");
                abilityText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(catBonuses[index].descID, replacements);
            }

        }

        public void RebuildTickerUpgradeButton(EventParamsInfo epi)
        {
            // Handler for buffsReconstructed; re-pushes only the x1 cost and mode.
            PushUpgradeCosts();
        }
		
		private void TurnOffOutline(EventParamsInfo epi)
		{
			background.sprite = unselectedBackground;
		}
		
		public static void OnScreenStartMoving(string posName, GameObject sideA, GameObject sideB, string name, bool thisIsGlobalTicker)
        {
			// Both sides are required; if either is missing the card logs an error and changes
			// nothing.
			if(sideA == null)
			{
				Debug.LogError("sideA is NULL on " + name);
				return;
			}
			if(sideB == null)
			{
				Debug.LogError("sideB is NULL on " + name);
				return;
			}
				
            switch (posName)
            {
                case "SCROLL_PART_TICKERS":
                case "SCROLL_FULL_TICKERS":
						// While tickers scroll, sideA always shows and sideB shows only for a
						// non-global ticker.
						sideA.SetActive(true);
						sideB.SetActive(!thisIsGlobalTicker);
					break;
                case "SCROLL_NO_TICKERS":
						sideA.SetActive(true);
						sideB.SetActive(false);
                    break;

                default:
                    Debug.LogError("unhandled case " + posName);
                    break;
            }
        }

        public static void OnScreenFinishedMoving(string posName, GameObject sideA, GameObject sideB, string name, bool thisIsGlobalTicker)
        {
			if(sideA == null)
			{
				Debug.LogError("sideA is NULL on " + name);
				return;
			}
			if(sideB == null)
			{
				Debug.LogError("sideB is NULL on " + name);
				return;
			}
            // When the move finishes, only the full ticker view shows sideB (for a non-global
            // ticker); the no-ticker view shows sideA only for the global ticker.
            switch (posName)
            {
                    
                case "SCROLL_FULL_TICKERS":
                    {
						sideA.SetActive(true);
						sideB.SetActive(!thisIsGlobalTicker);
                        break;
                    }
                case "SCROLL_PART_TICKERS":
					{
						sideA.SetActive(true);
						sideB.SetActive(false);
                        break;
                    }

                case "SCROLL_NO_TICKERS":
					{
						sideA.SetActive(thisIsGlobalTicker);
						sideB.SetActive(false);
                        break;
                    }

                default:
                    Debug.LogError("unhandled case " + posName);
                    break;
            }
			
        }
		#endregion

        public void TickersStartedScrolling()
		{
            // Scrolling, background clicks, quest end and shutdown all collapse the expanded
            // buttons, but only on the owning card.
            CloseMyPurchaseButtons();
        }

		public void OnBackgroundClicked(EventParamsInfo epi)
		{
			CloseMyPurchaseButtons();
		}

        public void OnQuestEnded(EventParamsInfo epi)
        {
            CloseMyPurchaseButtons();
        }

		public void OnTickerUpdated(EventParamsInfo epi)
		{
			Ticker  ticker = null;
			
			// The ticker is read from event parameter 1 only when that parameter is a Ticker.
			if(epi[1] is Ticker)
			{
				ticker = epi.GetParameter<Ticker>(1, null);
			}
			
			// Acts only while a cat card popup is open: it reopens the popup for this card when
			// the new ticker uses this UI, and closes it when no ticker came with the event;
			// another ticker's UI leaves it as it is.
			bool cardOpen = KoSingletonManager<GlobalUI>.Get.IsCatCardOpen();
			if(cardOpen && ticker != null && ticker.HasUI(this))
			{
				OpenCard(ticker.IsCatOnLeftOfArena());
			}
			
			if(cardOpen && ticker == null)
			{
				CloseCard();
			}
		}

		void OnScreenStartMoving(EventParamsInfo epi)
		{
			if (epi[0] is string)
			{
                // These instance wrappers always pass false for the global-ticker flag.
                bool thisIsGlobalTicker = false;
				
                OnScreenStartMoving(epi.GetParameter<string>(0, null), this.sideA, this.sideB, this.gameObject.name, thisIsGlobalTicker);
			}
			else
			{
				Debug.LogError("EPI Param 0 is not a string");
			}
		}
		
		void OnScreenFinishedMoving(EventParamsInfo epi)
		{
			if (epi[0] is string)
			{
                bool thisIsGlobalTicker = false;
				OnScreenFinishedMoving(epi.GetParameter<string>(0, null), this.sideA, this.sideB, this.gameObject.name, thisIsGlobalTicker);
			}
			else
			{
				Debug.LogError("EPI Param 0 is not a string");
			}
		}

        public double Timer
		{
			set
			{
			}
		}

		public float AbilityTimePercent
		{
            set
            {
            }
		}

		public CatSlotID SlotID
		{
			set
			{
				slotID = value;
			}
		}

        /// <summary>
        /// Passes in the current DPS to the UI
        /// </summary>
		public double OutputAmount
		{
			set
			{
                // The damage label is rebuilt only when the value differs from the last one
                // formatted.
                if(!mOutputText.IsCached(value))
                {
				    damageLabel.text = mOutputText.CreateString(value);
                }
			}
		}
		
		public double TimeRemaining
		{
			set
			{
			}
		}

		public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff)
		{
			// The gain is cached for every scale. x1 uses the mode already applied to this card;
			// x10 and xMax compute theirs.
			mDPSDiffs[scaleMode] = diff;
			CatUIMode calcMode = (scaleMode == PurchaseScaleMode.x1) ? mCatUIMode : CalcUIMode(scaleMode);

            switch(calcMode)
            {
                case CatUIMode.NonExtendedButtonActive:
                case CatUIMode.ExtendedButtonActive:
			    case CatUIMode.NonExtendedButtonInactive:
                case CatUIMode.ExtendedButtonInactive:
					
                    if((calcMode == CatUIMode.NonExtendedButtonActive) ||
					   (calcMode == CatUIMode.NonExtendedButtonInactive))
                    {
                        // The x1 header is reset only when this card does not own the expanded
                        // buttons.
                        if(mPurchaseButtonOwnerGO != this.gameObject)
                        {
                            dpsHeaderText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header");
                        }
                    }

                    Text output = dpsDiffText;
                    switch(scaleMode)
                    {
                        case PurchaseScaleMode.x1:
                            output = dpsDiffText;
                            break;

                        case PurchaseScaleMode.x10:
                            output = mPurchaseButtonRefsX10.dpsDiffText;
                            break;

                        case PurchaseScaleMode.xMax:
                            output = mPurchaseButtonRefsMax.dpsDiffText;
                            break;
                    }

					Dictionary<string, string> replacements = new Dictionary<string, string>();
					string newAmount = null;
					string unitScale = null;
					// The formatter splits the gain into an amount and a unit scale, which fill
					// separate keys of the localized label.
					mNextDPSText.CreateString(diff, out newAmount, out unitScale);
					replacements[AMOUNT] = newAmount;
					replacements["scale"] = unitScale;
					
					string output3 = CatLocalizationManager.Get.Translate("dps_diff_label", replacements);

                    UITools.SetUIText(output, output3, this.name);
					output.alignment = TextAnchor.MiddleCenter;
                    break;

                // In buff, maxed and dead modes the gain is stored but not shown.
                case CatUIMode.BuffPurchaseActive:
                case CatUIMode.BuffPurchaseInactive:
                case CatUIMode.Maxed:
                case CatUIMode.Dead:
                    break;

                case CatUIMode.None:
                    Debug.LogError("unexpected case " + mCatUIMode);
                    break;

                default:
                    Debug.LogError("unhandled case " + mCatUIMode);
                    break;
            }
		}

		public double GetDPSDiff(PurchaseScaleMode scaleMode)
		{
			// Never throws, because Awake seeds every scale.
			return mDPSDiffs[scaleMode];
		}

		/// <summary>
        /// Passes in the normal damage number to the UI.
        /// </summary>
		public double NormalDamage
		{
            get
            {
                return mNormalDamage;
            }
			set
			{
                mNormalDamage = value;
            }
		}

		/// <summary>
        ///  That sets the CritDamage from an external source
        /// </summary>
		public double CritDamage
		{
            get
            {
                return mCritDamage;
            }
			set
			{
                mCritDamage = value;
            }
		}

		/// <summary>
        /// Pushes in the value of the Cat's normal DPS, used displaying 
        /// damage in various places
        /// </summary>
		public double NormalDPS
		{
            get
            {
                return mNormalDps;
            }
			set
			{
                mNormalDps = value;
                // Also rewrites the damage label through OutputAmount.
                this.OutputAmount = value;
            }
		}

        public bool CanPerformTutorials { get; set; }

		public void SetupAbilites(List<CatBonus> bonuses, TickerSave save)
		{
		}

        public bool IsInDuel
        {
            set
            {
                mIsInDuel = value;
            }
            get
            {
                return mIsInDuel;
            }
        }

		public Dictionary<string, string> ModifierSourceTooltipReplacements
		{
			get
			{
				// Reads and writes the replacement map of the damage tooltip itself, so the
				// tooltip field must be assigned.
				return damageTooltip.replacements;
			}

			set
			{
				damageTooltip.replacements = value;
			}
		}

		public void FTUEPopoutOpenBonuses(EventParamsInfo epi)
		{
			// Opens the bonus panel only for cards that report slot bonuses.
			if (mHasSlotBonuses)
			{
				ClickForBonusPanel();
			}
		}

		public void AbilityAffordable(bool affordable)
		{
		}

        public void SetupForSkillTutorial()
        {
			if (alternatePopoutButton != null)
			{
				// Tagging the alternate button lets a tutorial locate it by tag.
				alternatePopoutButton.gameObject.tag = "SlotBonusButton";
            }
        }

		// Handlers that proxy the button on this object to the ButtonHandler for this instance
		public void ClickForProfit()
		{
			// The click proxies below forward to ButtonHandler and log an error naming the method
			// when no handler is connected.
			if (ButtonHandler != null)
			{
				ButtonHandler.ClickForProfit();
			}
			else
			{
				Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
			}
		}
        public void ClickForCatEject(out CatInstance ejectedCatInstance)
        {
            // The out value is set to null first, so an unconnected card still hands back a
            // defined result.
            ejectedCatInstance = null;
            if (ButtonHandler != null)
            {
                ButtonHandler.ClickForCatEject(out ejectedCatInstance);
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickToSelect()
        {
            if (ButtonHandler != null)
            {
                ButtonHandler.ClickToSelect();
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
            }
        }

		public void ClickForUpgrade()
		{
			ClickForUpgrade(PurchaseScaleMode.x1, false);
		}

		public void ClickForUpgradeAutoRepeat()
		{
			ClickForUpgrade(PurchaseScaleMode.x1, true);
		}
		
		private void CancelAutoRepeat()
		{
			// Only active and enabled press handlers have their auto-repeat cancelled.
			OnButtonHeld[] buttons = this.upgradeButton.gameObject.GetComponents<OnButtonHeld>();
			for(int i = 0; i < buttons.Length; ++i)
			{
				if(buttons[i].isActiveAndEnabled)
				{
					buttons[i].CancelAutoRepeat();
				}
			}
			
		}

        public void ClickOnPointerDown()
        {
            // Pressing a card that does not own the expanded buttons collapses them on whichever
            // card does.
            if(mPurchaseButtonOwnerGO != this.gameObject)
            {
                this.ClosePurchaseButtons();
            }
        }

		/// <summary>
		/// A click on the upgrade button to levelUp the cat.
		/// </summary>
		public void ClickForUpgrade(PurchaseScaleMode scaleMode, bool autoRepeat)
		{
			// A dead cat (deadTime above zero) gets the revive popup instead of an upgrade.
			// upgradedRecently is true only around the handler call, and the handler's return
			// value decides whether auto-repeat stops.
			bool cancelAutoRepeat = false;
			if (deadTime <= 0)
			{
				if (ButtonHandler != null)
				{
					if (anim)
					{
						anim.SetTrigger("Upgrade");
					}
					upgradedRecently = true;
					cancelAutoRepeat = ButtonHandler.ClickForUpgrade(scaleMode, autoRepeat);
					upgradedRecently = false;
					KoEvents.DispatchEvent(UPGRADE_CAT, new object[] { CurrencyType.Null, 0f });
				}
				else
				{
					Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
				}
			}
			else
			{
				StartCoroutine(PopupRevive());
			}
			
			// While the expanded buttons are counting down, any upgrade press resets the countdown
			// to the full configured duration.
			if(mPurchaseButtonTimer > 0.0f)
			{
				mPurchaseButtonTimer = KoSingletonManager<StaticVariables>.Get.GetFloat("expandedUpgradeButtonDuration");
			}

			if(cancelAutoRepeat)
			{
				this.CancelAutoRepeat();
			}
		}
        public void SetUniqueArt(string icon, bool isAbility)
        {
        }
        public void SetNextBonus(string icon, bool isLast, int nextLevel, int mod)
        {
        }


		private IEnumerator PopupRevive()
		{
			// Spawns the revive popup with the current cost, remaining dead time and handler; the
			// coroutine ends right away.
			KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_revive", reviveCost, deadTime, ButtonHandler);
			yield break;
		}

		private void CloseCard()
		{
			// Removes the first child under both card anchors, whichever side the popup was placed
			// on.
			background.sprite = unselectedBackground;
			if (KoSingletonManager<GlobalUI>.Get.catCardTransform.childCount > 0)
			{
				Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransform.GetChild(0).gameObject);
			}
			if (KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.childCount > 0)
			{
				Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.GetChild(0).gameObject);
			}
		}

		public void OpenCard()
        {
			// Ignored while the global UI is disabled.
			if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled)
			{
                bool thisIsGlobalTicker = false;
                bool anchorRightSide = thisIsGlobalTicker
                ? ButtonHandler.GetTicker().IsCatOnLeftOfArena()
                : true;
				
				OpenCard(anchorRightSide);
			}
        }
		
		public void OpenCard(bool anchorRightSide)
		{
			// Opening is delayed to the end of the frame by the coroutine.
			StartCoroutine(WaitToOpenCatCard(curCat));
		}
		
		IEnumerator WaitToOpenCatCard(CatData newCat)
		{
			// Waits for the end of the frame, then finds this slot's save, clears any card already
			// shown on either anchor and spawns the popup for the saved cat instance.
			yield return new WaitForEndOfFrame();
			TickerSave save = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(this.slotID);
			if (KoSingletonManager<GlobalUI>.Get.catCardTransform.childCount > 0)
			{
				Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransform.GetChild(0).gameObject);
			}
			if(KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.childCount > 0)
			{
				Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.GetChild(0).gameObject);
			}

			if (save != null)
			{
				KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_cat_card", save.catInstance, this);
                KoEvents.DispatchEvent(OPENED_CAT_CARD);
                // The selected background is set after the dispatch, so a handler run during the
                // dispatch cannot override it.
                background.sprite = selectedBackground;
			}
			else
			{
				Debug.LogError("invalid slotID on ticker");
			}
		}
		
        public void Update()
        {
			// Only the owning card counts the shared timer down; at 60 frames per second a 1
			// second duration closes the buttons after about 60 frames.
			if(mPurchaseButtonOwnerGO == gameObject && mPurchaseButtonTimer > 0.0f)
			{
				mPurchaseButtonTimer -= Time.deltaTime;
				if(mPurchaseButtonTimer <= 0.0f)
				{
					this.ClosePurchaseButtons();
				}
			}
        }

		/// <summary>
		/// Closes the purchase buttons; the easy way.
		/// </summary>
		private void ClosePurchaseButtons()
		{
			// Finds the CatUI that owns the buttons, which may be another card, and closes through
			// it.
			CatUI expandedCatUI = this;
			if(mPurchaseButtonOwnerGO != null && mPurchaseButtonOwnerGO != this.gameObject)
			{
				expandedCatUI = mPurchaseButtonOwnerGO.GetComponent<CatUI>();
			}
            ClosePurchaseButtons(expandedCatUI);
		}
		
		/// <summary>
		/// Closes the purchase buttons; the general method.
		/// </summary>
		private static void ClosePurchaseButtons(CatUI expandedCatUI)
		{
			// Does nothing when no card owns the buttons. The owner's press handler returns to
			// NotExpanded, and the timer and owner are cleared.
			if(mPurchaseButtonOwnerGO != null)
			{
				OnButtonHeld onButtonHeld = expandedCatUI.upgradeButton.gameObject.GetComponent<OnButtonHeld>();
				if(onButtonHeld != null)
				{
					onButtonHeld.SetActiveSibling("NotExpanded");
				}
				else
				{
					Debug.LogErrorFormat("{0} does not have have a {1} component",
						expandedCatUI.upgradeButton.gameObject.name, typeof(OnButtonHeld));
				}
				mPurchaseButtonTimer = 0.0f;
				mPurchaseButtonOwnerGO = null;


				// The owner is already cleared, so the x1 mode comes back as a NonExtended one;
				// the switch below logs an Extended result as unexpected.
				CatUIMode mode = expandedCatUI.CalcUIMode(PurchaseScaleMode.x1);
				// Tells the handler it no longer needs x10 and xMax values, then restyles the
				// owner's own button.
				expandedCatUI.ButtonHandler.NeedAllPurchaseScale(false);
				expandedCatUI.SetUIMode(mode);
				switch(mode)
				{
				case CatUIMode.NonExtendedButtonActive:
				case CatUIMode.NonExtendedButtonInactive:
                    expandedCatUI.dpsHeaderText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header");
					break;
					
				case CatUIMode.BuffPurchaseActive:
				case CatUIMode.BuffPurchaseInactive:
				case CatUIMode.Maxed:
				case CatUIMode.Dead:
					break;
					
				case CatUIMode.None:
				case CatUIMode.ExtendedButtonActive:
				case CatUIMode.ExtendedButtonInactive:
					Debug.LogError("unexpected case " + mode);
					break;
					
				default:
					Debug.LogError("unhandled case " + mode);
					break;
				}
				
				float time = QuickTuner.Get("expandTime", 0.2f);
				// The clones are hidden at once; the parent rect shrinks back with the reverse of
				// the values used to expand it.
				if(mPurchaseButtonRefsX10.buttonGO != null)
				{
				
					GameObject buttonGO = expandedCatUI.upgradeButton.gameObject;
					Vector3 startPos = buttonGO.transform.position;
					OutroAnimateButton(mPurchaseButtonRefsX10, startPos, mPurchaseButtonRefsX10.buttonGO.transform.position, time);
					OutroAnimateButton(mPurchaseButtonRefsMax, startPos, mPurchaseButtonRefsMax.buttonGO.transform.position, time);
				}
				
				if(mPurchaseButtonParent != null)
				{
					float dx = QuickTuner.Get<float>("expandSize", -360.0f);
					GOTweaker.ClearAllTweaksWithID(mPurchaseButtonParent, tweakID_GrowMulti, true);
					GOTweaker.AdjustRect(mPurchaseButtonParent, dx, 0.0f, GOTweaker.RectVar.Left, time, GOTweaker.MoveStyle.AccAndDec, tweakID_GrowMulti);
					
                    GameObject pbpGO = mPurchaseButtonParent;
					// After the shrink time the clones move back under the shared root and all
					// tweaks on the old parent are cleared; the parent is captured in pbpGO
					// because the static field is cleared right after.
					GOTweaker.PerformActionInSeconds(mPurchaseButtonParent, time, tweakID_GrowMulti, 
                        new System.Action<GameObject>( go =>
                        { 
                            mPurchaseButtonRefsX10.buttonGO.transform.SetParent(mPurchaseButtonRootGO.transform);
                            mPurchaseButtonRefsMax.buttonGO.transform.SetParent(mPurchaseButtonRootGO.transform);
                            GOTweaker.ClearAllTweaks(pbpGO, true);
                        }));
					mPurchaseButtonParent = null;
				}
			}
		}
		
		public void LateUpdate()
		{
			// Keeps both clones at the owner button's world height every frame, so they follow the
			// card while the list scrolls.
			if(mPurchaseButtonOwnerGO == this.gameObject)
			{
				float yPos = this.upgradeButton.transform.position.y;
				mPurchaseButtonRefsX10.buttonGO.transform.position = new Vector3(mPurchaseButtonRefsX10.buttonGO.transform.position.x, yPos, mPurchaseButtonRefsX10.buttonGO.transform.position.z);
				mPurchaseButtonRefsMax.buttonGO.transform.position = new Vector3(mPurchaseButtonRefsMax.buttonGO.transform.position.x, yPos, mPurchaseButtonRefsMax.buttonGO.transform.position.z);
			}
		}

		/// <summary>
		/// Toggle the bonus panel between show/hide.
		/// </summary>
		public void ClickForBonusPanel()
		{
			// Toggles the bonus panel. On open, any open panel is closed first, which clears
			// isSlotOpen, so the flag is set back to true only afterwards.
			if(ButtonHandler != null)
			{
				if (!isSlotOpen)
				{
					Debug.LogFormat("<b>ClickForBonusPanel</b> for cat {0} on object {1}, slot was closed.", mActorID, GOTweaker.FullGOName(transform));
					KoEvents.DispatchEvent("dialogueOpenPanel", new object[] { "0" });
					// Auto-close any other slot that is open
					ClickForCloseBonusPanel();
					isSlotOpen = true;
					ButtonHandler.ClickForBonusPanel();
				}

				else
				{
					Debug.LogFormat("<b>ClickForBonusPanel</b> for cat {0} on object {1}, slot was open.", mActorID, GOTweaker.FullGOName(transform));
					ClickForCloseBonusPanel();
				}
			}
			else
			{
				Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Close the bonus panel that was opened by ClickForBonusPanel().
		/// </summary>
		public void ClickForCloseBonusPanel()
		{
			// Clears the open flag before asking the handler to close.
			if (ButtonHandler != null)
			{
				isSlotOpen = false;
				ButtonHandler.ClickForCloseBonusPanel();
			}
			else
			{
				Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
			}
		}



        /// <summary>
        /// Click that is solely handled via scripting. Can now be used with tutorials
        /// to generate clicks.
        /// </summary>
		public void ClickForAttack()
		{
			// Ignored during a duel or when the cat is not ready to attack.
			if (!mIsInDuel && mReadyForAttack)
			{
				if (ButtonHandler != null)
				{
					ButtonHandler.ClickForTapAction();
				}
				else
				{
					Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
				}
			}
		}

        /// <summary>
        /// Handle the fact that the player has clicked on the actual face of a cat
        /// </summary>
        public void ClickOnCatFace( )
        {
            // A ready cat attacks; otherwise the tap opens the bonus panel through the handler
            // without touching isSlotOpen.
            if ( ButtonHandler != null )
            {
				UnityEngine.Debug.Log("ClickOnCatFace");
                if ( mReadyForAttack )
                {
                    ButtonHandler.ClickForTapAction();
                }
                else
                {
                    ButtonHandler.ClickForBonusPanel();
                }
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", MethodBase.GetCurrentMethod().Name));
            }
        }

        public int Level
        {
			get
			{
				return mLevel;
			}
            set
            {
				// Level 0 clears the level text but leaves the face level as it was; the value is
				// stored after the texts are updated.
				if(value == 0)
				{
				   UITools.SetUIText(levelText, string.Empty, this.gameObject.name);
				}
				else
				{
					if(levelText)
					{
                         UITools.SetUIText(levelText, CatLocalizationManager.Get.Translate(LEVEL, new Dictionary<string, string>{{AMOUNT, value.ToString()}}), this.gameObject.name);
					}
					if(faceLevel)
					{
						faceLevel.text = value.ToString();
					}
				}

				mLevel = value;
            }
        }

		public int MaxLevel
		{
			get
			{
				return mMaxLevel;
			}
			set
			{
				mMaxLevel = value;
			}

		}

		public CatRarity Rarity
		{
			get
			{
				return rarity;
			}
			set
			{
				// Loads the crit notifier sprite whose name is configured per rarity; Epic uses
				// the heroic key, Invalid the empty icon, and any other value falls back to the
				// common sprite.
				rarity = value;
				
				Sprite newCritSprite = null;

				// Identifiers need to match names and relationships in atlas
				switch (value)
                {
                    case CatRarity.Common:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("commonCritAsset"));
                        break;
					}
                    case CatRarity.Uncommon:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("unCommonCritAsset"));
                        break;
					}
                    case CatRarity.Rare:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("rareCritAsset"));
                        break;
					}
                    case CatRarity.Epic:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("heroicCritAsset"));
						break;
					}
                    case CatRarity.Legendary:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("legendaryCritAsset"));
                        break;
					}
                    case CatRarity.Invalid:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("emptyIcon"));
						break;
					}		
					default:
					{
						newCritSprite = KoAssetLoader.LoadSpriteFromAtlas( ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("commonCritAsset"));
	                    break;
					}
                }



				if (border != null)
				{
					// The border and the frame are recoloured for the rarity through the same
					// helper; the frame call passes an extra true flag.
					CatabasePanel.ChangeBorder(value, border);
				}
				
				if (frame)
				{
				    CatabasePanel.ChangeBorder(value, frame, true);
				}
				
				if (critNotifier != null)
				{
					critNotifier.sprite = newCritSprite;
				}
		       
			}
		}

		public CatType CatType { get; set; }

        /// <summary>
        /// Actively sets the amount of stars that you see on the ticker, there are
        /// 5 game objects there if you want to add more it will display more stars.
        /// </summary>
		public int Stars
		{
			get
			{
				return mStars;
			}
			set
			{
				/***
				 *  Don't modify this code flow until it's truly understood;
				 *  this has some significance in the way that ticker and 
				 *  catUI are currently working and which kind of Star 
				 *  buttons they are showing
				 */
				if(_currentStarCount != value && stars != null)
				{
					// Runs only when the count changes and star images exist; with value 3 and
					// five images, images 0 to 2 show. When the array is missing, mStars keeps its
					// earlier value but the change is still recorded.
					for(int i = 0; i < stars.Length; i++)
					{
						stars[i].gameObject.SetActive(i < value);
					}

					mStars = value;
				}
				_currentStarCount = value;
			}
		}


        private void UpgradeButtonDialog(bool active)
        {
			
            // Runs only when the x1 button becomes enabled and tutorials are allowed.
            if (active)
            {
				ProfilerRef.Begin("Dialogue");
                
				if (CanPerformTutorials)
                {
                    // Outside a tutorial quest the first upgrade dialogue is treated as already
                    // played.
                    bool upgradeDialogHasPlayed = CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001");
                    // If the player is not just in the early tutorial they don't want to see the tutorial
                    if (!upgradeDialogHasPlayed
                        && KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null
                        && !KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.id.Contains("tutorial"))
                    {
                        upgradeDialogHasPlayed = true;
                    }
					
					
					if(!CatDialogueManager.Get.IsDialogueRunning)
					{
						// With no dialogue running, three outcomes are possible: nothing happens
						// between the trapped-cat and second upgrade dialogues, the card closes
						// after the second upgrade dialogue until the core tutorial completes, or
						// the card is selected and the first upgrade dialogue starts.
						if(upgradeDialogHasPlayed && CatDialogueManager.Get.IsDialogueCompleted("dialogue_trapped_cat_final") && !CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002"))
						{
						}
						else if (CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002") && !CatDialogueManager.Get.IsCoreTutorialComplete)
						{
							CloseCard();
						}
				        else if(!upgradeDialogHasPlayed)
                        {
							ClickToSelect();
                            CatDialogueManager.Get.TriggerDialogue("dialogue_upgrade_001");
                        }
					}
                }
				ProfilerRef.End();
            }
            
        }


		public void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active)
        {
			// Only the flag is stored; the button mode is recomputed by the next push or SetUIMode
			// call, and only x1 can start the tutorial dialogue.
			mUpgradeButtonEnabled[scaleMode] = active;
            switch(scaleMode)
            {
                case PurchaseScaleMode.x1:
                    UpgradeButtonDialog(active);
                    break;
            }
        }
		
		private bool IsBuffUpgradeEnabled(PurchaseScaleMode scaleMode)
		{
			// Only the x1 scale can have an enabled buff purchase; other scales return false.
			bool enabled = false;
			if(scaleMode == PurchaseScaleMode.x1)
			{
				mUpgradeButtonEnabled.TryGetValue(PurchaseScaleMode.x1, out enabled);
			}
			return enabled;
        }

		public bool GetUpgradeButtonEnabled(PurchaseScaleMode scaleMode)
		{
			bool enabled = false;
			mUpgradeButtonEnabled.TryGetValue(scaleMode, out enabled);
			return enabled;
		}

        public bool IsDead
        {
			set
			{
                // A change of state restyles the x1 button and rebuilds equipped buffs and
                // abilities.
                if(mIsDead != value)
                {
					mIsDead = value;
					this.SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
					
					//for now, we will reconstruct equipped items while an actor is dead
					CatInventoryManager.Get.ReconstructBuffsAndAbilities();
				}
			}
		}
		
		private void RefreshButtonForDeath(bool isDead)
		{
			// Greys the face, ribbon, border and stars while dead, hides the cost and shows the
			// dead timer text.
			catFaceImage.SaturateSprite(isDead == false);
			ribbonImage.SaturateSprite(isDead == false);
			border.SaturateSprite(isDead == false);
			for (int i = 0; i < stars.Length; i++) 
			{
				stars[i].SaturateSprite(isDead == false);
			}
			
			costObject.SetActive(!isDead);
			
			timerText.gameObject.SetActive(isDead);
		}

        /// <summary>
        /// Setting the name of the cat, which typically happens when
        /// the UI gets moved around
        /// </summary>
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				// The name is a localization key; an empty name shows blank text, and no text is
				// written when the localization manager is missing.
				mName = value;
				
				if (catName != null)
				{
					if(CatLocalizationManager.Get == null)
					{
						Debug.LogError("CatLocalizationManager.Get is null. Check bootstrap.unity to see if CatLocalizationManager is present in StaticUtils");
					}
					else
					{
						string temp = string.Empty;
						if(!string.IsNullOrEmpty(mName))
						{
							temp = CatLocalizationManager.Get.Translate(mName);
						}
                        UITools.SetUIText(catName, temp, this.gameObject.name);
					}
				}
            }
		}

        public bool IsTickerVisible
        {
            get
            {
                // Checks only this object's own active flag, not whether its parents are active.
                return this.transform.gameObject.activeSelf;
            }
        }

        public ITickerButtonHandler ButtonHandler { get; set; }
		
		public float OutputProgress
		{
			get
			{
				return 0;
			}
			set
			{
				// Timer images fill in reverse: progress 0.25 leaves each image 0.75 full. The
				// getter always returns 0.
				for(int i = 0; i < timer.Length; ++i)
				{
					timer[i].fillAmount = 1 - value;
				}
			}
		}

        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
		{
			mWidgetContainer = widgetContainer;
		}
		
		public void RemoveFromContainer()
		{
			if(mWidgetContainer != null)
			{
				// Does nothing until SetWidgetContainer has supplied a container.
				mWidgetContainer.Remove(this);
			}
		}

		/// <summary>
		/// Abrupt change the text of a cost UI element.
		/// </summary>
        private void ReplaceCost(Text costText, string replaceStr)
        {
            UITools.SetUIText(costText, replaceStr, this.gameObject.name);
        }



        public bool ReadyForTapAction
        { 
            get{ return mReadyForAttack; }
            set
            {
		
                // Shows the crit notifier only when its state changes. The first time the cat
                // becomes ready the crit intro dialogue plays; later, once the second upgrade
                // dialogue is done, each ready state starts the delayed crit hint.
                mReadyForAttack = value;
                
				if(critNotifier != null)
				if(critNotifier.gameObject.activeSelf != value)
				{
					critNotifier.gameObject.SetActive(value);
				}
				
                if (mReadyForAttack && !CatDialogueManager.Get.IsDialogueCompleted("dialogue_crit_000"))
				{
					CatDialogueManager.Get.TriggerDialogue("dialogue_crit_000");
				}
				else if(mReadyForAttack && CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002"))
				{
					StartCoroutine(StartCritTutorialTimer());
				}
			}
		}
		private IEnumerator StartCritTutorialTimer()
		{
			// After two seconds the hint plays only if the cat is still ready to attack.
			yield return new WaitForSeconds(2f);
			if (ReadyForTapAction)
			{
				CatDialogueManager.Get.TriggerDialogue("dialogue_crit_004");
			}
		}

		public void PerformZeroAttacks()
		{
		}

		public void PerformAction(ActionID action, ITriggerDamage trigger, IActionComplete actionEnder)
		{
			// Only HoldReadyForCrit has an effect here, hiding the crit notifier; the listed
			// attack and damage actions are accepted without change, and any other action throws.
			switch (action)
			{
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.FirstStrike:
				case ActionID.NormalAttack:
				case ActionID.SmallDamageShake:
				case ActionID.LargeDamageShake:
				case ActionID.ReceiveHealth:
					break;
					
				case ActionID.HoldReadyForCrit:
					if(critNotifier != null && critNotifier.gameObject.activeSelf)
					{
						critNotifier.gameObject.SetActive(false);
					}
					break;
					
				case ActionID.MissTimedAttackInput:
					break;
					
				default:
					throw new System.NotImplementedException("unknown case " + action);
			}
		}

        public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
        {
            
        }

        public void ForgetAbout(ITriggerDamage triggerDamage)
        {
            
        }

        public CatData CurCat
        {
            set
            {
                curCat = value;    
            }
        }
		
        public void SetTickerInit(TickerInit init)
		{ 
		    // A null init blanks the card: no name, no cat data and an Invalid border and ribbon.
		    bool hasCat = (init != null);
			Sprite catFace = null;
			if (hasCat)
			{
				// The portrait sprite name is the cat's portrait ID with an "s" suffix; it is kept
				// in savedFace so SetActorID can restore it after showing the dead icon.
				catFace = KoAssetLoader.LoadSpriteFromAtlas(init.catData.catPortraitAtlas, init.catData.portraitSpriteID + "s");
				Name = init.name;
				curCat = init.catData;

                // We still want ot show the rarity border on inactive tickers
				CatabasePanel.ChangeBorder(init.catData.defaultRarity, border);
			}
			else
			{
				Name = string.Empty;
				curCat = null;
                CatabasePanel.ChangeBorder(CatRarity.Invalid, border);
			}
		    catFaceImage.sprite = catFace;
			savedFace = catFace;
		    catFaceImage.gameObject.SetActive(hasCat);
		    if (statObject != null)
		    {
		        statObject.SetActive(hasCat);
		    }
		    else
		    {
		        Debug.LogError("statObject is NULL");
		    }
		    
		    if(ribbonImage != null)
		    {
		        if (hasCat)
		        {
		            CatabasePanel.ChangeIcon(init.catData.FindTypeTrait(), init.catData.defaultRarity, ribbonImage);
		        }
		        else
		        {
		            CatabasePanel.ChangeIcon(ActorTrait.None, CatRarity.Invalid, ribbonImage);
		        }
			}
		}
		
		public void SetBonusActive(int bonusIndex, bool active)
		{
		}
		
        public void SetActorID(ActorID actorID)
        {
			mActorID = actorID;
			// Empty shows the dead icon; the enemy and special IDs are logged as wrong for a cat,
			// and any other ID restores the saved portrait.
			switch (actorID)
            {
                case ActorID.Empty: // In case if cat is dead
				{

                    if(catFaceImage)
                    {
						catFaceImage.sprite = deadIcon;
					}
					break;
				}
                case ActorID.UniversalManager:
                case ActorID.EnemyDog1:
                case ActorID.EnemyDog2:
                case ActorID.EnemyDog3:
                case ActorID.EnemyDog4:
                case ActorID.EnemyRat1:
                case ActorID.EnemyRat2:
                case ActorID.EnemyRat3:
                case ActorID.EnemyBird1:
                case ActorID.EnemyBird2:
                case ActorID.EnemyBird3:
                case ActorID.Null:
                case ActorID.EnemyReptile1:
                case ActorID.EnemyBear1:
				{
                    Debug.LogError("Not expecting Cat actor ID to be set to " + actorID);
                    break;
				}

                default:
				{
                    catFaceImage.sprite = savedFace;
					break;
				}
            }

        }

		public ActorID GetActorID()
		{
			return mActorID;
		}

        public void PresentDuel(System.Action callback)
        {

		}

        public void UpdateAppearance(EventParamsInfo epi)
        { }
		public void PopoutActioned(EventParamsInfo epi)
		{
			// The popout counts as open only when it opened during an upgrade click; the flag is
			// consumed either way.
			if (upgradedRecently)
			{
				isSlotOpen = true;
			}
			else
			{
				isSlotOpen = false;
			}
			upgradedRecently = false;
		}
		public void PopoutClosed(EventParamsInfo epi)
		{
			isSlotOpen = false;
		}
		public void PopoutHandler()
		{
			// Toggles the bonus panel from the tracked open state.
			if (!isSlotOpen)
			{
				ClickForBonusPanel();
			}
			else
			{
				ClickForCloseBonusPanel();
			}
		}

		public float GetCritAnimDuration()
		{
			return -1;
		}

		public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex)
		{
		}

        /// <summary>
        /// Closes this cat's purchase buttons when it shuts down.
        /// </summary>
		public void ShutDown()
		{
			// Called from OnDestroy so a destroyed owner does not leave the shared buttons
			// expanded.
			CloseMyPurchaseButtons();
		}

		public void MoveToUserPosition(float x, float y)
		{
			
		}

		/// <summary>
        /// Really messy way to set back all the things in the UI off, but it works
        /// so we can actually dismantle it.
        /// </summary>
		public void SetToBlank()
		{
			// Resets values through their setters so the attached texts update too.
			// SetTickerInit(null) clears the name and portrait, then SetActorID(Empty) puts the
			// dead icon on the hidden face; the handler is dropped last among the state resets.
			FirstPurchaseCost = 0;
			OutputAmount = 0;
			NormalDamage = 0;
			Level = 0;
			Stars = 0;
			SetUpgradeButtonEnabled(PurchaseScaleMode.x1, false);
			SetUpgradeButtonEnabled(PurchaseScaleMode.x10, false);
			SetUpgradeButtonEnabled(PurchaseScaleMode.xMax, false);
			UITools.SetUIText(catName, string.Empty, this.gameObject.name);
			IsAllowedToPerformTapAction = false;
			OutputProgress = 0;
			ReadyForTapAction = false;
			SetTickerInit(null);
			SetActorID(ActorID.Empty);
			ButtonHandler = null;
			curCat = null;
			starsNeeded.gameObject.SetActive(false);
            upgradeCost.transform.parent.gameObject.SetActive(false);
            damageLabel.gameObject.SetActive(false);
			coin.gameObject.SetActive(false);
            if(swordIcon != null)
			{
				swordIcon.SetActive(false);
			}
			
            if (statObject != null)
            {
                statObject.SetActive(false);
            }
            else
            {
                Debug.LogError("statObject is NULL");
            }
		}

		public void SetDamagedEnemies(List<IDogUI> damagedEnemies)
		{

		}

		public bool CatSelected { get; set; }

		public int SlotIndex1 { get; set; }

		public int ListIndex { get; set; }

        public double MaxHealth
        {
            get
            {
                return health;
            }

            set
            {
				
                // Only stored; no text is updated for the maximum.
                health = value;
            }
        }
        public double CurrHealth
        {
            get
            {
                return curHealth;
            }
            set
            {
                curHealth = value;
                // Rebuilt on every set, without the cache check the other formatters use.
                healthText.text = mHealthText.CreateString(curHealth);
            }
        }
        public void Kill()
		{

		}
	    public bool HasUI(ICatUI catUI)
		{
		    // Matches only this exact instance.
		    return object.ReferenceEquals(this, catUI);
		}

		public void UpdatePowerTimer(string powerIconName, double secondsRemaining)
		{
			// Cards without a timer root ignore power updates.
			if(powerTimerRoot != null)
			{
				if(mPowerIcons == null)
				{
					mPowerIcons = new Dictionary<string, Sprite>();
				}
				
				if(mCurrentPowerIconName != powerIconName)
				{
					mCurrentPowerIconName = powerIconName;
					Sprite sprite;
					// Icons are cached across all cards; a failed load is cached as null too, so
					// it is logged once and not retried.
					if(!mPowerIcons.TryGetValue(powerIconName, out sprite))
					{
						sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/New UI Atlas", powerIconName);
						if(sprite == null)
						{
							Debug.LogErrorFormat("Could not find {0} sprite in atlas {1}", powerIconName, "Art/UI Atlas/New UI Atlas");
						}
						mPowerIcons[powerIconName] = sprite;
					}
					
					powerTimerIcon.sprite = sprite;
				}
				
				// The text changes only when the whole-second count changes. Hours give "1h 02m
				// 05s", minutes "1m 05s", seconds "5s", and zero shows the ready label.
				if((int)secondsRemaining != mPowerSecondsRemaining)
				{
					mPowerSecondsRemaining = (int)secondsRemaining;
					int hours;
					int minutes;
					int seconds;
					UITools.EncodeTime(secondsRemaining, out hours, out minutes, out seconds);
					string temp = string.Empty;
					if(hours > 0)
					{
						temp = string.Format("{0}h {1:D2}m {2:D2}s", hours, minutes, seconds);
					}
					else if(minutes > 0)
					{
						temp = string.Format("{0}m {1:D2}s", minutes, seconds);
					}
					else if(seconds > 0)
					{
						temp = string.Format("{0}s", seconds);
					}
					else
					{
						temp = CatLocalizationManager.Get.Translate("ui_ready");
					}
					powerTimerText.text = temp;
				}
			}
		}
        
        public void UpdatePowerTimer(double secondsRemaining)
        {
            // Uses the cat's own power icon; a card without cat data ignores the update.
            if(curCat != null)
			{
				UpdatePowerTimer(curCat.powerIcon, secondsRemaining);
			}
        }

		// Not required for UI version
		public void UpgradePurchased()
		{
		}
		public void StartDead(bool isDead)
		{
		}

        public bool IsReady
        {
            get { return true; }
        }
		
		private void ReInitButtonClone(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
		{
			// Reuses existing clones: they move back to the start, get the standard sprite, lose
			// any leftover tweaks and slide out again.
			buttonRefs.buttonGO.transform.position = startPos;
			buttonRefs.buttonImage.sprite = upgradeButtonSprite;
            GOTweaker.ClearAllTweaks(buttonRefs.buttonGO, true);
			
			buttonRefs.buttonGO.SetActive(true);
			IntroAnimateButton(buttonRefs, startPos, endPos, duration);
		}
		
		private static void IntroAnimateButton(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
		{
			// Clears only the slide tweak before starting a new one, so repeated expands do not
			// stack.
			GOTweaker.ClearAllTweaksWithID(buttonRefs.buttonGO, 0x4d, true);
			GOTweaker.Move(buttonRefs.buttonGO, startPos, endPos, duration, true, false, GOTweaker.MoveStyle.AccAndDec, "slide", 0x4d);
		}
		
		private static void OutroAnimateButton(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
		{
			// Collapsing hides the clone at once after cancelling its slide; no reverse animation
			// runs.
			GOTweaker.ClearAllTweaksWithID(buttonRefs.buttonGO, 0x4d, true);
            buttonRefs.buttonGO.SetActive(false);
		}

		private void InitButtonClone(UpgradeButtonRefs buttonRefs, GameObject newButtonGO, Transform buttonParent, Vector3 startPos, Vector3 endPos, string idealScaleLoc, float duration)
		{
            // The clone must contain these named children; Transform.Find returns null for a
            // missing one and the following GetComponent call throws. scaleText and dpsHeaderText
            // both point at the same Header text.
            Transform buttonContentRoot = newButtonGO.transform;                    // UpgradeButton_Purchase10
            Transform costRoot = buttonContentRoot.Find("Cost");                    //   |-- Cost
            Transform dpsReadoutRoot = buttonContentRoot.Find("DPSLabel");          //   |-- DPSLabel
            buttonRefs.buttonImage = buttonContentRoot.Find("Image").GetComponent<Image>();                                     //       |-- Image
            buttonRefs.scaleRoot = buttonContentRoot.Find("ScaleTab").gameObject;                                               //       |-- ScaleTab
            buttonRefs.scaleText = dpsReadoutRoot.Find("Header").GetComponent<Text>();                                          
            buttonRefs.idealScaleText = buttonRefs.scaleRoot.transform.Find("IdealScaleText").GetComponent<Text>();
            
			buttonRefs.coin = costRoot.Find("Icon").GetComponent<Image>();                                                      //       |-- Icon  
            buttonRefs.dpsReadout = dpsReadoutRoot.Find("Panel").gameObject;                                                    //       |-- Panel
            buttonRefs.dpsDiffText = buttonRefs.dpsReadout.transform.Find("Readout").GetComponent<Text>();
            buttonRefs.dpsHeaderText = dpsReadoutRoot.Find("Header").GetComponent<Text>();
            buttonRefs.dpsSword = dpsReadoutRoot.Find("Panel").Find("DPSSword").GetComponent<Image>();
            // Each clone gets its own formatter, so its cost cache is separate from this card's.
            buttonRefs.upgradeCostText = new FriendlyNum(false);
			buttonRefs.starsNeeded = costRoot.Find("StarsNeeded").GetComponent<Text>();
			buttonRefs.swordArt = null;
			buttonRefs.upgradeButton = buttonContentRoot.GetComponent<Button>();
		    buttonRefs.upgradeCost = costRoot.Find("Text").GetComponent<Text>();
			buttonRefs.upgradeText = null;
			
			
			buttonRefs.buttonImage.sprite = upgradeButtonSprite;
			buttonRefs.idealScaleText.text = CatLocalizationManager.Get.Translate(idealScaleLoc);
			
			// Parenting with worldPositionStays false adopts the parent's local position and
			// scale; the clone is then moved under the shared root keeping its world transform,
			// and starts sliding from the press point.
			newButtonGO.transform.SetParent(buttonParent, false);
			newButtonGO.transform.localPosition = buttonParent.localPosition;
            newButtonGO.transform.localScale = buttonParent.localScale;
            
            newButtonGO.transform.SetParent(mPurchaseButtonRootGO.transform, true);
			newButtonGO.transform.position = startPos;
			IntroAnimateButton(buttonRefs, startPos, endPos, duration);
		}
		
		private void ConnectButtonEvents(UpgradeButtonRefs buttonRefs, PurchaseScaleMode scaleMode)
		{
			GameObject buttonGO = buttonRefs.buttonGO;
			OnButtonHeld[] buttons = buttonGO.GetComponents<OnButtonHeld>();
            // The first press handler switches to the Expanded sibling, and the component whose
            // sibling is Expanded receives the new listeners.
            buttons[0].SetActiveSibling("Expanded");
            OnButtonHeld onButtonHeld = null;
			for(int i = 0; i < buttons.Length; ++i)
			{
				if(buttons[i].SiblingName == "Expanded")
				{
					onButtonHeld = buttons[i];
				}
			}
			if(onButtonHeld != null)
			{
                Animator buttonAnim = buttonRefs.buttonGO.GetComponent<Animator>();
				if(buttonAnim == null)
				{
				  Debug.LogError("could not find Animator on " + buttonRefs.buttonGO.name);
				}

                UnityAction shortAction = () =>
				{
                    ClickForUpgrade(scaleMode, false);
					GOTweaker.PerformActionInSeconds(buttonAnim.gameObject, 0.1f, 0x4e,
					     new Action<GameObject>((go) =>
					     {
                             buttonAnim.SetTrigger("Highlighted");
					     }) );
				};

				UnityAction holdAction = () =>
				{
					ClickForUpgrade(scaleMode, true);
				};

				// Fresh UnityEvents replace the old ones, dropping listeners from the previous
				// owner, since the clones are shared. Short and long presses both perform a single
				// upgrade and flash the highlight after 0.1 s; auto-repeat upgrades with repeat
				// enabled.
				onButtonHeld.ShortPressEvent = new UnityEvent();
				onButtonHeld.ShortPressEvent.AddListener(shortAction);
				onButtonHeld.LongPressEvent = new UnityEvent();
				onButtonHeld.LongPressEvent.AddListener(shortAction);
				onButtonHeld.AutoRepeatPressEvent = new UnityEvent();
				onButtonHeld.AutoRepeatPressEvent.AddListener(holdAction);
			}

			// Styles the clone for its own scale once the events are wired.
			SetButtonUIMode(buttonRefs, CalcUIMode(scaleMode));
		}

		public bool IsAllowedToExpandButtons
        {
            get
            {
                bool isAllowedToExpandButtons = false;
				// Expanding is allowed only in the level up and buff purchase modes, never when
				// maxed, dead or not yet set.
				switch(mCatUIMode)
				{
				case CatUIMode.NonExtendedButtonActive:
				case CatUIMode.ExtendedButtonActive:
				case CatUIMode.BuffPurchaseActive:
				case CatUIMode.NonExtendedButtonInactive:
				case CatUIMode.ExtendedButtonInactive:
				case CatUIMode.BuffPurchaseInactive:
					isAllowedToExpandButtons = true;
					break;
					
				case CatUIMode.None:
				case CatUIMode.Maxed:
				case CatUIMode.Dead:
					break;
					
				default:
					Debug.LogError("Unknown case " + mCatUIMode);
					break;
				}
                return isAllowedToExpandButtons;
            }
        }

		/// <summary>
        /// On Long Press is obviously expanding the buttons. It's a pretty beautiful
        /// function actually, it really is.
        /// </summary>
		public void OnLongPressExpandButtons()
		{
            // Widens the list parent (the parent of sideA) and slides the two clones out to the
            // left of this button.
            if(IsAllowedToExpandButtons)
            {
                mPurchaseButtonParent = sideA.transform.parent.gameObject;
                float time = QuickTuner.Get("expandTime", 0.2f);
                float dx = QuickTuner.Get<float>("expandSize", -360.0f);
                GOTweaker.ClearAllTweaksWithID(mPurchaseButtonParent, tweakID_GrowMulti, true);
                GOTweaker.AdjustRect(mPurchaseButtonParent, 0.0f, dx, GOTweaker.RectVar.Left, time, GOTweaker.MoveStyle.AccAndDec, tweakID_GrowMulti);
                
                GameObject buttonGO = this.upgradeButton.gameObject;
                Vector3 startPos = buttonGO.transform.position;
                Vector3 endPos = startPos;
                
                RectTransform buttonRT = (RectTransform)buttonGO.transform;
                float buttonWidth = buttonRT.rect.width;
                // The offset scales with button width and screen aspect: a 110-wide button on a
                // 1920 x 1080 screen gives ratio 1.111 and offset 0.88, so x10 ends 0.88 and xMax
                // 1.76 left of the start.
                float ratio = ((float)Screen.width/(float)Screen.height)/1.6f;
                float offset = buttonWidth * 1.0f/110.0f * ratio * 0.792f;
                int tickerNum = this.SlotIndex1;
                KoEvents.DispatchEvent("BRING_TICKER_INTO_VIEW", tickerNum);
				
				// The clones are instantiated from this card's button on first use and reused
				// afterwards.
				if (mPurchaseButtonRefsX10.buttonGO == null) // First time init
				{
					
                    Transform newPBParent = mPurchaseButtonParent.transform;
					GameObject newButtonGO = mPurchaseButtonRefsX10.buttonGO = GameObject.Instantiate(buttonGO) as GameObject;
					
					endPos.x -= offset;
					InitButtonClone(mPurchaseButtonRefsX10, newButtonGO, newPBParent, startPos, endPos, "ui_scale_x10", time);
					
					newButtonGO = mPurchaseButtonRefsMax.buttonGO = GameObject.Instantiate(buttonGO) as GameObject;
					endPos.x -= offset;
					InitButtonClone(mPurchaseButtonRefsMax, newButtonGO, newPBParent, startPos, endPos, "ui_scale_xMax", time);
				}
				else
				{
					endPos.x -= offset;
					ReInitButtonClone(mPurchaseButtonRefsX10, startPos, endPos, time);
					
					endPos.x -= offset;
					ReInitButtonClone(mPurchaseButtonRefsMax, startPos, endPos, time);
				}
				
				ConnectButtonEvents(mPurchaseButtonRefsX10, PurchaseScaleMode.x10);
				ConnectButtonEvents(mPurchaseButtonRefsMax, PurchaseScaleMode.xMax);
				
				// Ownership is set before NeedAllPurchaseScale, so the x10 and xMax costs the
				// handler pushes pass the owner check. The countdown runs for the configured
				// duration or the tuner value, whichever is larger.
				mPurchaseButtonOwnerGO = this.gameObject;
				mPurchaseButtonTimer = Mathf.Max(KoSingletonManager<StaticVariables>.Get.GetFloat("expandedUpgradeButtonDuration"), QuickTuner.Get<float>("multiTimer", 1f));
				
				ButtonHandler.NeedAllPurchaseScale(true);
			}
		}

		public void ShowPurchaseScale(PurchaseScaleMode scaleMode, bool active, int purchaseScale)
		{
			// The x1 label always refreshes; the clones' labels refresh only on the owning card.
			bool needToRefresh = (mPurchaseButtonOwnerGO == this.gameObject || scaleMode == PurchaseScaleMode.x1);
			if(needToRefresh)
			{
				switch(scaleMode)
				{
				case PurchaseScaleMode.x1:
					ShowPurchaseScale(mCatUIMode, active, purchaseScale, this.scaleRoot, this.dpsHeaderText);
					break;
					
				case PurchaseScaleMode.x10:
					ShowPurchaseScale(CalcUIMode(scaleMode), active, purchaseScale, mPurchaseButtonRefsX10.scaleRoot, mPurchaseButtonRefsX10.scaleText);
					break;
					
				case PurchaseScaleMode.xMax:
					ShowPurchaseScale(CalcUIMode(scaleMode), active, purchaseScale, mPurchaseButtonRefsMax.scaleRoot, mPurchaseButtonRefsMax.scaleText);
					break;
				}
			}
		}
		
		private void ShowPurchaseScale(CatUIMode catUIMode, bool active, int purchaseScale, GameObject scaleRoot, Text scaleText)
		{
			// Extended modes show the number of levels bought, such as 10 for purchaseScale 10;
			// NonExtended modes show the DPS header; other modes leave the label unchanged.
			if(scaleText != null)
			{
				switch(catUIMode)
				{
				case CatUIMode.ExtendedButtonActive:
				case CatUIMode.ExtendedButtonInactive:
					scaleText.text = CatLocalizationManager.Get.Translate("ui_level_scale", new Dictionary<string, string>{{"level", purchaseScale.ToString()}});
				 	break;

				case CatUIMode.NonExtendedButtonActive:
				case CatUIMode.NonExtendedButtonInactive:
					scaleText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header");
					break;

				case CatUIMode.BuffPurchaseActive:
				case CatUIMode.BuffPurchaseInactive:
				case CatUIMode.Maxed:
				case CatUIMode.Dead:
					break;
				
				case CatUIMode.None:
					Debug.LogError("unexpected case " + mCatUIMode);
					break;
					
				default:
					Debug.LogError("unhandled case " + mCatUIMode);
					break;
				}
			}
		}
	}
}
