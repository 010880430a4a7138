using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;

namespace Catastrophe
{
	/// <summary>
	/// The UI over the whole game: the UI managers that spawn the panels and popups (MainUI, FullscreenUI, CombatUI,
	/// AllUI), the enemy group's health bars, the wallets, the duel and welcome back screens, and the state that says
	/// whether the player may use the UI and see the arena.
	/// </summary>
	public class GlobalUI : KoSingletonManager<GlobalUI>, IGlobalUI, IEventListener
	{
		public const string WELCOME_BACK_PROTOTYPE = "ui_popup_welcome_back";
		public const string DUEL_PROTOTYPE = "ui_panel_duel";
		public const string CAT_CARD_PROTOTYPE = "ui_popup_cat_card";
		public const string SHOP_PROTOTYPE = "ui_tab_shop";
		public const string PIR_PROTOTYPE = "ui_panel_pir";
		public const string LOCATION_HUD_PROTOTYPE = "ui_panel_location_hud";
		public const string DUEL_STARTED = "DUEL_STARTED";
		public const string DUEL_FINISHED = "duel_finished";
		public const float cDuelOutroDuration = 1.5f;

		[Header("UI Managers")]
		public CatUIManager mainUI;
		public CatUIManager fullscreenUI;
		public CatUIManager combatUI;
		public CatUIManager allUI;

		[Header("Cat Cards")]
		public Transform catCardTransform;
		public Transform catCardTransformLeft;
		public Transform catabaseEntryCacheRoot;
		public KoBaseMonoBehaviour slotPopout;

		[Header("Targets")]
		public GameObject coinTarget;
		public Transform boxTarget;

		[Header("Enemy Group")]
		public DogHPController groupHPBar;
		public DogTimerController groupTimerBar;
		public Image duelTimerBar;
		public GameObject duelButton;

		[Header("Notifications")]
		public GameObject noInternetIcon;
		public GameObject offlineEarningsButton;

		[Header("Layout")]
		[SerializeField] protected bool smallTickersAlwaysShow;

		public bool openShopFromCatabase;

		IGame mGame;
		HPBarMode mHPMode = HPBarMode.Normal;
		float mDuelTimePercentage;
		float mBossTimeRemaining;
		bool mShowNoInternet;
		bool mShowOfflineEarningsButton;
		GameObject mNotificationLens;
		readonly HashSet<string> mUIDisablers = new HashSet<string>();

		#region Lifetime
		protected override void Awake()
		{
			base.Awake();
			KoEvents.RegisterEventListener(CatPurchaseManager.NOT_ENOUGH_CURRENCY_EVENT, this, OnNotEnoughCurrency);

			if (slotPopout)
			{
				slotPopout.gameObject.SetActive(false);
			}

			KoEvents.RegisterEventListener("slot popout Open", this, epi => SetSlotPopoutOpen(true));
			KoEvents.RegisterEventListener("slot popout Close", this, epi => SetSlotPopoutOpen(false));
			KoEvents.RegisterEventListener(PanelSelector2.CLOSE_POPOUTS, this, epi => SetSlotPopoutOpen(false));
		}

		/// <summary>The location HUD is the main UI's first panel, shown from the start.</summary>
		protected override void Start()
		{
			base.Start();

			if (mainUI && !mainUI.IsIDSpawned(LOCATION_HUD_PROTOTYPE))
			{
				mainUI.Spawn(LOCATION_HUD_PROTOTYPE);
			}
			if (combatUI && !combatUI.IsIDSpawned(PIR_PROTOTYPE))
			{
				StartCoroutine(SpawnPIRPanel());
			}
		}

		/// <summary>The blimp cat's panel reads the cats' buffs as it opens, which needs the running game.</summary>
		IEnumerator SpawnPIRPanel()
		{
			yield return new WaitUntil(() => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized);
			if (!combatUI.IsIDSpawned(PIR_PROTOTYPE))
			{
				combatUI.Spawn(PIR_PROTOTYPE);
			}
		}

		protected override void OnDestroy()
		{
			KoEvents.RemoveListener(this);
			mGame = null;
			base.OnDestroy();
		}
		#endregion

		#region UI Managers
		public CatUIManager MainUI { get { return mainUI; } }
		public CatUIManager FullscreenUI { get { return fullscreenUI; } }
		public CatUIManager CombatUI { get { return combatUI; } }
		public CatUIManager AllUI { get { return allUI; } }
		#endregion

		#region UI State
		public IGlobalButtonHandler ButtonHandler { get; set; }
		public PurchaseScaleMode PurchaseScale { get; set; }
		public double SoftFunds { get; set; }
		public double HardFunds { get; set; }
		public double PrestigeFunds { get; set; }
		public int PurchasableSlots { get; set; }
		public double SecondsAway { get; set; }
		public bool HasSeenVideoAdScreen { get; set; }
		public bool SmallTickersAlwaysShow { get { return smallTickersAlwaysShow; } }

		public bool HasCatBooster
		{
			get { return KoSingletonManager<ModifierManager>.Exists && KoSingletonManager<ModifierManager>.Get.GetToggle("CatBooster", "Global"); }
		}

		public bool ShowNoInternet
		{
			get { return mShowNoInternet; }
			set
			{
				mShowNoInternet = value;
				if (noInternetIcon)
				{
					noInternetIcon.SetActive(value);
				}
			}
		}

		public bool ShowOfflineEarningsButton
		{
			get { return mShowOfflineEarningsButton; }
			set
			{
				mShowOfflineEarningsButton = value;
				if (offlineEarningsButton)
				{
					offlineEarningsButton.SetActive(value);
				}
			}
		}

		/// <summary>Disables or enables the UI for one source (a dialogue, ...): it stays disabled while any source holds it.</summary>
		public void SetUIState(bool disabled, string source)
		{
			source = source ?? string.Empty;
			if (disabled)
			{
				mUIDisablers.Add(source);
			}
			else
			{
				mUIDisablers.Remove(source);
			}
		}

		public bool IsUIDisabled { get { return mUIDisablers.Count > 0; } }

		public bool IsUIDisabledOrTimeStopped
		{
			get { return IsUIDisabled || (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.IsGamePaused); }
		}

		/// <summary>Whether anything of the fullscreen UI, or a popup, covers the arena.</summary>
		public bool CalcIsArenaObstructed()
		{
			return (fullscreenUI && fullscreenUI.GetSpawnedEntityCount() > 0)
				|| (mainUI && mainUI.GetSpawnedEntityCount(UIEntityType.Popup) > 0)
				|| (combatUI && combatUI.GetSpawnedEntityCount(UIEntityType.Popup) > 0);
		}

		public bool IsCombatScreenInFocus { get { return !CalcIsArenaObstructed(); } }

		/// <summary>The player may leave the current screen when the UI is enabled and no popup waits for an answer.</summary>
		public bool CanNavigateAway
		{
			get
			{
				return !IsUIDisabled
					&& (!fullscreenUI || fullscreenUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0)
					&& (!mainUI || mainUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0);
			}
		}

		/// <summary>A popup may open or close only when no UI is animating.</summary>
		public bool RequestSpawnPopupPermission()
		{
			return (!fullscreenUI || fullscreenUI.AnimationCount == 0) && (!mainUI || mainUI.AnimationCount == 0);
		}

		public bool IsCatCardOpen()
		{
			return (fullscreenUI && fullscreenUI.IsIDSpawned(CAT_CARD_PROTOTYPE))
				|| (catCardTransform && catCardTransform.childCount > 0)
				|| (catCardTransformLeft && catCardTransformLeft.childCount > 0);
		}

		void SetSlotPopoutOpen(bool open)
		{
			if (slotPopout)
			{
				slotPopout.gameObject.SetActive(open);
			}
		}
		#endregion

		#region Targets
		public GameObject GetCoinTarget()
		{
			return coinTarget;
		}

		public Vector2 GetBoxTargetPosition()
		{
			return boxTarget ? (Vector2)boxTarget.position : Vector2.zero;
		}
		#endregion

		#region Game
		public void SetGame(IGame game)
		{
			mGame = game;
		}

		/// <summary>The boss button of the location HUD: the game starts the boss fight.</summary>
		public void ClickFightBoss()
		{
			if (!IsUIDisabled && ButtonHandler != null)
			{
				ButtonHandler.ClickFightBoss();
			}
		}
		#endregion

		#region Enemy Group
		public HPBarMode HPMode
		{
			get { return mHPMode; }
			set
			{
				mHPMode = value;
				if (groupHPBar)
				{
					groupHPBar.HPMode = value;
				}
				if (groupTimerBar)
				{
					groupTimerBar.HPMode = value;
				}
			}
		}

		/// <summary>The time left to beat the boss, shown on the group's timer bar.</summary>
		public float BossTimeRemaining
		{
			get { return mBossTimeRemaining; }
			set
			{
				mBossTimeRemaining = value;
				if (groupTimerBar)
				{
					groupTimerBar.BossTimeRemaining = value;
				}
			}
		}

		public void SetGroupHP(double current, double max, HPAnimStyle animStyle)
		{
			if (max <= 0)
			{
				return;
			}
			if (groupHPBar && groupHPBar.gameObject.activeSelf)
			{
				groupHPBar.SetHP(current, max);
			}
			if (groupTimerBar && groupTimerBar.gameObject.activeSelf)
			{
				groupTimerBar.SetHP(current, max);
			}
		}
		#endregion

		#region Duel
		public float DuelTimePercentage
		{
			get { return mDuelTimePercentage; }
			set
			{
				mDuelTimePercentage = Mathf.Clamp01(value);
				if (duelTimerBar)
				{
					duelTimerBar.fillAmount = mDuelTimePercentage;
				}
			}
		}

		/// <summary>The duel's button: each press pushes the duel's bar towards the cat.</summary>
		public void ClickDuelButton()
		{
			if (!IsUIDisabled && ButtonHandler != null)
			{
				ButtonHandler.HitQTButton();
			}
		}

		/// <summary>
		/// Opens the duel: the actors take their places at once (startSetup), and the duel starts (finishSetup) when the
		/// duel panel has played its intro.
		/// </summary>
		public void PresentDuel(Action startSetup, Action finishSetup, string catSpriteID, string dogSpriteID)
		{
			KoEvents.DispatchEvent(DUEL_STARTED);
			if (duelButton)
			{
				duelButton.SetActive(true);
			}

			if (startSetup != null)
			{
				startSetup();
			}

			UIHandle handle = combatUI ? combatUI.Spawn(DUEL_PROTOTYPE, finishSetup, catSpriteID, dogSpriteID) : null;
			if (handle == null && finishSetup != null)
			{
				finishSetup();
			}
		}

		/// <summary>Closes the duel and, after its outro, hands the outcome back to the game (finishOutro).</summary>
		public void FinishDuel(bool wonDuel, Action finishOutro)
		{
			if (duelButton)
			{
				duelButton.SetActive(false);
			}
			StartCoroutine(FinishDuelAfterOutro(wonDuel, finishOutro));
		}

		IEnumerator FinishDuelAfterOutro(bool wonDuel, Action finishOutro)
		{
			yield return new WaitForSeconds(cDuelOutroDuration);

			if (combatUI && combatUI.IsIDSpawned(DUEL_PROTOTYPE))
			{
				combatUI.DespawnID(DUEL_PROTOTYPE);
			}
			KoEvents.DispatchEvent(DUEL_FINISHED, wonDuel);

			if (finishOutro != null)
			{
				finishOutro();
			}
		}
		#endregion

		#region Screens
		/// <summary>Shows what the player earned while away, once no other popup is open.</summary>
		public void OpenWelcomeBackScreen()
		{
			if (fullscreenUI && !fullscreenUI.IsIDSpawned(WELCOME_BACK_PROTOTYPE))
			{
				fullscreenUI.SpawnWhenReady(WELCOME_BACK_PROTOTYPE, SpawnCriteria.OnlyPopupEntity, SecondsAway);
			}
		}

		/// <summary>Opens the shop, or scrolls the open shop, to a category.</summary>
		public IEnumerator OpenShopToCategoryCoroutine(ShopCategory category, string source, string item)
		{
			KoLogger.Log(string.Format("[GlobalUI] Opening the shop at {0} from {1} ({2})", category, source, item));

			int tab = ShopTab(category);
			if (!fullscreenUI.IsIDSpawned(SHOP_PROTOTYPE))
			{
				KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs((int)NavigationMenu.StoreSubPage, tab);
				yield return new WaitForEndOfFrame();
			}

			KoEvents.DispatchEvent(PopupShop.SHOP_OPEN_TAB, tab);
		}

		/// <summary>The tab of the shop (PopupShop) that holds a category, as PopupShop sorts its categories.</summary>
		static int ShopTab(ShopCategory category)
		{
			switch (category)
			{
				case ShopCategory.Hard:
				case ShopCategory.Soft:
				case ShopCategory.PermanentBuffs:
				case ShopCategory.Rainbow:
				case ShopCategory.ShopNoCategory:
					return PopupShop.TAB_SPECIAL;
				case ShopCategory.PrestigeBuffs:
				case ShopCategory.PrestigeCats:
					return 2;
				case ShopCategory.MediaCats:
					return 3;
				case ShopCategory.EventGeneral:
					return PopupShop.TAB_EVENT;
				default:
					return PopupShop.TAB_SHOP;
			}
		}

		/// <summary>A purchase failed for want of currency (CatPurchaseManager): says which and how much is missing.</summary>
		void OnNotEnoughCurrency(EventParamsInfo epi)
		{
			KoPurchaseItem item = epi.GetParameter<KoPurchaseItem>(0, null);
			if (item == null)
			{
				return;
			}

			Cost cost = CatPurchaseManager.Get.GetCostAfterModifiers(item, epi.GetParameter<double>(2, 1d));
			foreach (KeyValuePair<string, double> pair in cost.Currencies)
			{
				double missing = pair.Value - CatPurchaseManager.Get.GetCurrencyAmount(pair.Key);
				if (missing > 0d)
				{
					StartCoroutine(NotEnoughCurrency(pair.Key, missing));
					return;
				}
			}
		}

		/// <summary>Tells the player a currency is short by the given amount, and offers the shop where it is sold.</summary>
		public IEnumerator NotEnoughCurrency(string currency, double missingAmount)
		{
			string title = CatLocalizationManager.Get.Translate("ui_not_enough_currency_title");
			string desc = CatLocalizationManager.Get.Translate("ui_not_enouch_" + currency.ToLower() + "_currency",
				new Dictionary<string, string>() { { "amount", CatLocalizationManager.Get.FormatNumber(Math.Ceiling(missingAmount), "N0") } });
			string buttonText = CatLocalizationManager.Get.Translate("ui_shop_title");

			UITHandle<PopupSimpleYesNo> handle = fullscreenUI.SpawnEntityType<PopupSimpleYesNo>("ui_popup_simple_yesno", title, desc, buttonText);
			if (handle == null)
			{
				yield break;
			}

			while (handle.isAlive)
			{
				yield return new WaitForEndOfFrame();
			}

			if (handle.Entity.GetReturnValue<bool>(0))
			{
				yield return StartCoroutine(OpenShopToCategoryCoroutine(StringTools.ParseEnum<ShopCategory>(currency), "NotEnoughCurrency", currency));
			}
		}

		public void CreateNotificationLens()
		{
			if (mNotificationLens == null)
			{
				mNotificationLens = new GameObject("NotificationLens");
				mNotificationLens.transform.SetParent(transform, false);
				mNotificationLens.AddComponent<Lens>();
			}
		}

		public void DestroyNotificationLens()
		{
			if (mNotificationLens != null)
			{
				Destroy(mNotificationLens);
				mNotificationLens = null;
			}
		}
		#endregion
	}
}
