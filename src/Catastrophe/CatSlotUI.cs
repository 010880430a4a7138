/*
 * Drives the on-screen widget for one purchasable cat slot, choosing a CatSlotMode from tutorial
 * progress, the current quest, ownership, the quest's slot limit and the slot's discount location.
 * Start subscribes to ticker, currency, quest, unlock-number and scroll events, and each of them
 * re-runs UpdateAppearance, UpdateDiscountLocationText or UpdateVisibility. UpdateAppearance
 * rebuilds the layout (sibling order, tutorial objects, button label) only when the computed mode
 * differs from mCatSlotMode. For unpurchased slots it still re-checks affordability and world text
 * on every call. Purchases go through ButtonHandler, either directly or after a yes/no popup, and
 * the Owned setter checks out or destroys the handler's handle whenever ownership changes.
 */
namespace Catastrophe
{
    using System.Collections;
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Quavarel;
    using Quavarel.UI;
    using Quavarel.Managers;

    internal class CatSlotUI : KoBaseMonoBehaviour, ICatSlotUI, Quavarel.IEventListener, IWidgetUI, IListIndex
    {
        /// <summary>
        /// Event name that Start subscribes to UpdateVisibility, so each time it is raised the slot
        /// re-checks whether it sits inside the visible band.
        /// </summary>
        public static string SCROLLED_TICKERS = "Scrolled_Tickers";
        private string mName;
        private bool mVisible;

        /// <summary>
        /// Reactivated by ResetSlotLimits and by SetLimited(false).
        /// </summary>
        public GameObject[] questOverLimitObjects;

        public Image catImage;
        public Image bg;
        public Text worldText;
        public Button purchaseButton;
        public Text purchaseCost;
        public GameObject sideA;
        public GameObject sideB;
        public Image coin;

        [SerializeField]
        private Text buttonText;

        [SerializeField]
        private GameObject purchaseReadout;

        [SerializeField]
        private Image buttonImage;

        [SerializeField]
        private Sprite buttonActiveImage;

        [SerializeField]
        private Sprite buttonInActiveImage;

        [SerializeField]
        private KoLocalizableText InactiveSlotText;
        
        [SerializeField]
        private CanvasGroup canvasGroup;

        [Header("Tutorial")]
        [SerializeField]
        protected Text tutorialLabel;

        [SerializeField]
        protected List<GameObject> disableObjectsForTutorial = new List<GameObject>();
        [SerializeField]
        protected List<GameObject> activeObjectsForTutorial = new List<GameObject>();

        /// <summary>
        /// Formats the purchase cost shown in purchaseCost; the FirstPurchaseCost setter recreates
        /// it if it is null.
        /// </summary>
        FriendlyNum mPurchaseCostText = new FriendlyNum(false);
        private bool isLimited = true;

        /// <summary>
        /// Backing field of DiscountLocation; it holds the selected slot override's
        /// discountLocation once UpdateAppearance or UpdateDiscountLocationText has read it.
        /// </summary>
        private int location;

        protected override void Start()
        {
            base.Start();

            // Ticker and currency events can change the player's location and affordability
            // without changing the mode, and UpdateAppearance re-reads both on every call for
            // unpurchased modes.
            KoEvents.RegisterEventListener("update_ticker", this, (epi) => { UpdateAppearance(true); });

            KoEvents.RegisterEventListener("earnedCurrency", this, (epi) => { UpdateAppearance(true); });

            KoEvents.RegisterEventListener("questStarted", this, (epi) => { UpdateAppearance(true); });

            // questEnded passes false, which forces NoQuest even if PlayerInfo still holds a quest
            // instance. ResetSlotLimits, registered separately for the same event, clears
            // mCatSlotMode so that a later UpdateAppearance reapplies the whole layout.
            KoEvents.RegisterEventListener("questEnded", this, (epi) => { UpdateAppearance(false); });
            KoEvents.RegisterEventListener("questEnded", this, ResetSlotLimits);

            KoEvents.RegisterEventListener("UNLOCK_NUMBERS_UPDATED", this, (epi) => { UpdateDiscountLocationText(); });
        
            KoEvents.RegisterEventListener(SCROLLED_TICKERS, this, UpdateVisibility);
            // mCatSlotMode starts as None and UpdateAppearance never computes None, so this first
            // refresh always counts as a mode change and applies the full layout.
            UpdateAppearance(true);
        }

        protected override void Awake()
        {
            // The Visible setter only acts on a change, so starting true means the first Visible =
            // false deactivates the GameObject.
            mVisible = true;
            worldText.text = "unset";
        }

        protected override void OnDestroy()
        {
            // Releases the handler's link to this UI before the base teardown runs.
            ButtonHandler.ForgetUI();
            base.OnDestroy();
        }

        void OnScreenStartMoving(EventParamsInfo epi)
        {
            // Expects the screen name as parameter 0. CatUI receives both sides and this slot's
            // name, with questRewardSlot always false.
            if (epi[0] is string)
            {
                bool questRewardSlot = false;
                
                CatUI.OnScreenStartMoving(epi.GetParameter<string>(0), sideA, sideB, this.name, questRewardSlot);
            }
            else
            {
                Debug.LogError("EPI Param 0 is not a string");
            }
        }

        private void UpdateVisibility(EventParamsInfo epi)
        {
            // The RectTransform is looked up once and then cached in rectT.
            if (!rectT)
            {
                rectT = gameObject.GetComponent<RectTransform>();
            }

            // Hides the slot through alpha instead of SetActive, so the GameObject stays active. A
            // world y below -7 or above 6 gives alpha 0: y = 6.5 hides the slot and y = 0 shows
            // it.
            canvasGroup.alpha = rectT.position.y < -7 || rectT.position.y > 6 ? 0 : 1;
        }
        

        /// <summary>
        /// Same parameter check as OnScreenStartMoving, forwarding to CatUI.OnScreenFinishedMoving
        /// instead.
        /// </summary>
        void OnScreenFinishedMoving(EventParamsInfo epi)
        {
            if (epi[0] is string)
            {
                bool questRewardSlot = false;

                CatUI.OnScreenFinishedMoving(epi.GetParameter<string>(0), sideA, sideB, name, questRewardSlot);
            }
            else
            {
                Debug.LogError("EPI Param 0 is not a string");
            }
        }

        private double mFirstPurchaseCost;

        public double FirstPurchaseCost
        {
            get { return mFirstPurchaseCost; }
            set
            {
                mFirstPurchaseCost = value;

                if (mPurchaseCostText == null)
                {
                    mPurchaseCostText = new FriendlyNum(false);
                }

                // The label is rewritten only when the formatter reports the value as not cached
                // and the Text exists. The refresh afterwards makes button affordability follow
                // the new cost.
                if (!mPurchaseCostText.IsCached(value) && purchaseCost != null && purchaseCost.text != null)
                {
                    purchaseCost.text = mPurchaseCostText.CreateString(value);
                }

                UpdateAppearance(true);
            }
        }

        private CatSlotID mCornerSlotID;

        public CatSlotID CornerSlotID
        {
            get{ return mCornerSlotID;}
            set
            {
                mCornerSlotID = value;
            }
        }

        private bool mOwned;

        public bool Owned
        {
            get { return mOwned; }
            set
            {
                // A false-to-true change checks out a handler handle and a true-to-false change
                // destroys it. Assigning the current value does neither and skips the refresh.
                if (value && !mOwned)
                {
                    ButtonHandler.CheckoutHandle();
                }

                if (!value && mOwned)
                {
                    ButtonHandler.DestroyHandle();
                }

                if (mOwned != value)
                {
                    mOwned = value;
                    UpdateAppearance(true);
                }
            }
        }

        public Dictionary<string, string> Replacements { get; set; }

        /// <summary>
        /// Branch order matters. An affordable, unowned slot with a handler always gets the
        /// confirmation popup, even during dialogue. Owned slots, and slots clicked during
        /// dialogue, go straight to the handler and then drop its handle. The failure popup appears
        /// only for an unowned, unaffordable click outside dialogue.
        /// </summary>
        public void ClickForPurchase()
        {
            var activeDialogueData = CatDialogueManager.Get.GetActiveDialogueData();
            bool inDialogue = activeDialogueData != null;

            if (ButtonHandler != null && !Owned && PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost))
            {
                // Runs as a coroutine because it has to wait for the popup to close.
                StartCoroutine(BuySlot());
            }
            else if (Owned)
            {
                ButtonHandler.ClickForPurchase();
                ButtonHandler.DestroyHandle();
            }
            else if (inDialogue)
            {
                ButtonHandler.ClickForPurchase();
                ButtonHandler.DestroyHandle();
            }
            else if (!PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost))
            {
                var title = CatLocalizationManager.Get.Translate("ui_slot_purchase_fail_title");
                var desc = CatLocalizationManager.Get.Translate("ui_slot_purchase_fail_desc");
                var pfb = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay");
                GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(pfb, title, desc);
            }
            else
            {
                Debug.LogError(string.Format("ClickForPurchase on {0} isn't connected to anything", name));
            }
        }

        protected IEnumerator BuySlot()
        {
            var title = CatLocalizationManager.Get.Translate("ui_purchase_slot_title");
            var desc = CatLocalizationManager.Get.Translate("ui_purchase_slot_desc");
            var buttonText = CatLocalizationManager.Get.Translate("ui_purchase").ToUpper();
            var prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
            var handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype, title, desc, buttonText);

            // Polls once per frame until the popup entity is gone, then reads its first return
            // value; true means the player confirmed.
            while(handle.isAlive)
            {
                yield return new WaitForEndOfFrame();
            }

            if (handle.Entity.GetReturnValue<bool>(0))
            {
                ButtonHandler.ClickForPurchase();
                ButtonHandler.DestroyHandle();
            }
        }

        /// <summary>
        /// Passing questActive false forces NoQuest. Otherwise the mode comes from tutorial state,
        /// ownership, the quest's slotLimit and the slot override's discountLocation. Example:
        /// tutorial done, quest running, slot not owned, slotLimit 3 and CornerSlotID as int 4
        /// gives QuestLimit.
        /// </summary>
        public void UpdateAppearance(bool questActive)
        {
            CatSlotMode mode = CatSlotMode.None;

            bool tutorialOn = !CatDialogueManager.Get.IsCoreTutorialComplete;
            bool questInProgress = questActive && null != PlayerInfo.Get.currentQuestInstance;

            if (!tutorialOn)
            {
                if (!questInProgress)
                {
                    mode = CatSlotMode.NoQuest;
                }
                else if (Owned)
                {
                    mode = CatSlotMode.Purchased;
                }
                else if (PlayerInfo.Get.currentQuestInstance != null && PlayerInfo.Get.currentQuestInstance.Data.worldOverride.slotLimit.HasValue && (int)mCornerSlotID > PlayerInfo.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value)
                {
                    mode = CatSlotMode.QuestLimit;
                }
                else
                {
                    var SlotIndex1 = this.SlotIndex1;

                    // Requires SlotIndex1 to be a valid index into the current quest's
                    // slotOverrides; the value read is also stored as DiscountLocation.
                    SlotOverrideData overrideData = CatQuestManager.Get.CurrentQuest.Data.slotOverrides[SlotIndex1];
                    DiscountLocation = overrideData.discountLocation;

                    // Example with endLocation 10 and player location 5: discountLocation 5 gives
                    // UnpurchasedCheap, 12 gives UnpurchasedAlwaysExpensive, and 8 gives
                    // UnpurchasedExpensive.
                    if (PlayerInfo.Get.location >= DiscountLocation)
                    {
                        mode = CatSlotMode.UnpurchasedCheap;
                    }
                    else if (DiscountLocation > CatQuestManager.Get.CurrentQuest.Data.endLocation)
                    {
                        mode = CatSlotMode.UnpurchasedAlwaysExpensive;
                    }
                    else
                    {
                        mode = CatSlotMode.UnpurchasedExpensive;
                    }
                }
            } 
            else if (Owned)
            {
                mode = CatSlotMode.TutorialPurchased;
            }
            else
            {
                mode = CatSlotMode.TutorialUnpurchased;
            }


            // The layout steps inside each case run only when the mode changed; the steps after a
            // case's if block run on every call.
            bool setAppearance = false;
            if (mode != mCatSlotMode)
            {
                mCatSlotMode = mode;
                setAppearance = true;
            }

            switch (mCatSlotMode)
            {
                // The no-quest and over-limit slots show the locked lobby face:
                // SetLobbyLocked(true) shows activeObjectsForTutorial, hides
                // disableObjectsForTutorial and moves sideB to first sibling; the cat and world
                // text are hidden.
                case CatSlotMode.NoQuest:
                case CatSlotMode.QuestLimit:
                    if (setAppearance)
                    {
                        SetTutorialOn(false);
                        SetLobbyLocked(true);
                        SetSideALast(true);
                        SetSideBLast(false);

                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(false);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }
                        worldText.gameObject.SetActive(false);
                    }
                    break;
                
                // Purchased and TutorialPurchased apply the same layout: cat shown, button enabled
                // with the hire label, cost readout hidden.
                case CatSlotMode.Purchased:
                    if (setAppearance)
                    {
                        SetSideALast(true);
                        SetSideBLast(true);
                        SetTutorialOn(false);
                        SetLobbyLocked(false);

                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(true);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }

                        worldText.gameObject.SetActive(false);


                        ActivatePurchaseButton(true);
                        buttonText.text = KoLocalizationManager.Get.Translate("slot_hire");
                        purchaseReadout.SetActive(false);
                    }
                    break;
                
                case CatSlotMode.TutorialPurchased:
                    if (setAppearance)
                    {
                        SetSideALast(true);
                        SetSideBLast(true);
                        SetTutorialOn(false);
                        SetLobbyLocked(false);

                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(true);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }

                        worldText.gameObject.SetActive(false);


                        ActivatePurchaseButton(true);
                        buttonText.text = KoLocalizationManager.Get.Translate("slot_hire");
                        purchaseReadout.SetActive(false);
                    }
                    break;

                // During the tutorial the button stays disabled even though the early-unlock label
                // and the cost readout are shown.
                case CatSlotMode.TutorialUnpurchased:
                    if (setAppearance)
                    {
                        
                        SetSideALast(true);
                        SetSideBLast(false);
                        SetTutorialOn(true);
                        SetLobbyLocked(false);

                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(false);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }

                        worldText.gameObject.SetActive(false);


                        ActivatePurchaseButton(false);
                        buttonText.text = KoLocalizationManager.Get.Translate("ui_early_unlock");
                        purchaseReadout.SetActive(true);
                    }
                    break;
                
                case CatSlotMode.UnpurchasedCheap:
                    if (setAppearance)
                    {
                        SetSideALast(true);
                        SetSideBLast(true);
                        SetTutorialOn(false);
                        SetLobbyLocked(false);

                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(false);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }

                        worldText.gameObject.SetActive(true);

                        buttonText.text = KoLocalizationManager.Get.Translate("ui_unlock");
                        purchaseReadout.SetActive(true);
                    }
                    // Re-run on every call because affordability and the player's location change
                    // between events without changing the mode.
                    ActivatePurchaseButton(PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost));
                    UpdateDiscountLocationText();
                    break;
                
                case CatSlotMode.UnpurchasedExpensive:
                case CatSlotMode.UnpurchasedAlwaysExpensive:
                    if (setAppearance)
                    {
                        SetSideALast(true);
                        SetSideBLast(true);
                        SetTutorialOn(false);
                        SetLobbyLocked(false);
                        if (catImage != null)
                        {
                            catImage.gameObject.SetActive(false);
                        }
                        else
                        {
                            Debug.LogError("catImage is NULL");
                        }

                        worldText.gameObject.SetActive(true);

                        // AlwaysExpensive shows the plain unlock label; Expensive shows the
                        // early-unlock label.
                        if (mCatSlotMode == CatSlotMode.UnpurchasedAlwaysExpensive)
                        {
                            buttonText.text = KoLocalizationManager.Get.Translate("ui_unlock");
                        }
                        else
                        {
                            buttonText.text = KoLocalizationManager.Get.Translate("ui_early_unlock");
                        }

                        purchaseReadout.SetActive(true);
                    }
                    ActivatePurchaseButton(PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost));
                    UpdateDiscountLocationText();
                    break;
                case CatSlotMode.None:
                default:
                    Debug.LogError("unexpected mode " + mCatSlotMode);
                    break;
            }
        }

        void SetSideALast(bool last)
        {
            if (sideA == null)
            {
                Debug.LogError("sideA is NULL");
                return;
            }
            SetTransLast(sideA.transform, last);
        }

        void SetSideBLast(bool last)
        {
            if (sideB == null)
            {
                Debug.LogError("sideB is NULL");
                return;
            }
            SetTransLast(sideB.transform, last);
        }

        /// <summary>
        /// Sibling order sets UI draw order, and later siblings draw on top. A move to last happens
        /// only from index 0, so a transform in a middle position stays where it is; a move to
        /// first happens from any nonzero index.
        /// </summary>
        void SetTransLast(Transform trans, bool last)
        {
            if (trans == null)
            {
                Debug.LogError("trans is NULL");
                return;
            }

            if (last)
            {
                if (trans.GetSiblingIndex() == 0)
                {
                    trans.SetAsLastSibling();
                }
            }
            else if (trans.GetSiblingIndex() != 0)
            {
                trans.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// Guarded by mDisplayLobbySlot, so repeated calls with the same value do nothing. It
        /// shares the tutorial object lists, sideB order and InactiveSlotText with SetTutorialOn.
        /// Each mode case calls it after SetTutorialOn, so when both flags change, this call sets
        /// the final state.
        /// </summary>
        private void SetLobbyLocked(bool inLobby)
        {
            if (inLobby != mDisplayLobbySlot)
            {
                mDisplayLobbySlot = inLobby;
                SetSideBLast(!inLobby);
                if (disableObjectsForTutorial != null)
                {
                    disableObjectsForTutorial.ForEach((go) => go.SetActive(!inLobby));
                }
                
                if (activeObjectsForTutorial != null)
                {
                    activeObjectsForTutorial.ForEach((go) => go.SetActive(inLobby));
                }

                InactiveSlotText.LocalizationID = "slot_inactive";
            }
        }

        /// <summary>
        /// Guarded by mDisplayTutorialSlot. Entering tutorial mode sends sideB to first sibling,
        /// swaps which of the two object lists is shown, and clears tutorialLabel if one is
        /// assigned.
        /// </summary>
        private void SetTutorialOn(bool tutorialMode)
        {
            if (tutorialMode != mDisplayTutorialSlot)
            {
                mDisplayTutorialSlot = tutorialMode;
                SetSideBLast(!tutorialMode);
                if (disableObjectsForTutorial != null)
                {
                    disableObjectsForTutorial.ForEach((go) => go.SetActive(!tutorialMode));
                }
                
                if (activeObjectsForTutorial != null)
                {
                    activeObjectsForTutorial.ForEach((go) => go.SetActive(tutorialMode));
                }

                InactiveSlotText.LocalizationID = "ui_slot_tutorial_text";

                if (tutorialMode && tutorialLabel)
                {
                    tutorialLabel.text = string.Empty;
                }

                Owned = mOwned;
            }
        }

        /// <summary>
        /// When limited is false, it reshows the over-limit objects and sideB, then sets isLimited
        /// back to true. When limited is true, &amp;&amp; binds tighter than ||, so the button is
        /// active if the slot is owned, or if it is affordable and the core tutorial is complete.
        /// For example, an unowned, affordable slot with the tutorial incomplete gives false.
        /// </summary>
        private void SetLimited(bool limited)
        {
            isLimited = limited;
            if (!isLimited)
            {
                if (questOverLimitObjects != null)
                {
                    for (int i = 0; i < questOverLimitObjects.Length; i++)
                    {
                        questOverLimitObjects[i].SetActive(true);
                    }
                }

                ActivatePurchaseButton(PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost) || Owned);
                purchaseCost.gameObject.SetActive(true);
                UpdateDiscountLocationText();
                Owned = mOwned;
                sideB.SetActive(true);
                isLimited = true;
            }
            else
            {
                UpdateDiscountLocationText();
                Owned = mOwned;
                ActivatePurchaseButton(Owned || PlayerInfo.Get.CanAfford(CurrencyType.Soft, mFirstPurchaseCost) && CatDialogueManager.Get.IsCoreTutorialComplete);
            }
        }

        /// <summary>
        /// Interactable is written only when it differs. The second check brings the sprite into
        /// line even when interactable already matched but the sprite did not.
        /// </summary>
        private void ActivatePurchaseButton(bool active)
        {
            if (purchaseButton.interactable != active)
            {
                purchaseButton.interactable = active;
                buttonImage.sprite = active ? buttonActiveImage : buttonInActiveImage;

            }

            Sprite sprite = active ? buttonActiveImage : buttonInActiveImage;
            if (buttonImage.sprite != sprite)
            {
                buttonImage.sprite = sprite;
            }
        }

        /// <summary>
        /// Set the text of the world slot based on the player's location and the
        /// discount threshold.
        /// </summary>
        private void UpdateDiscountLocationText()
        {
            int endLocation = int.MaxValue;
            if (CatQuestManager.Get.CurrentQuest != null)
            {
                var quest = CatQuestManager.Get.CurrentQuest.Data;
                endLocation = quest.endLocation;

                int SlotIndex1 = this.SlotIndex1;

                // A bad index logs an error and returns, leaving the current world text unchanged.
                if (SlotIndex1 < 0)
                {
                    Debug.LogErrorFormat("CornerSlotID is {0} which created a negative slot index", CornerSlotID);
                    return;
                }
                

                if (SlotIndex1 >= CatQuestManager.Get.CurrentQuest.Data.slotOverrides.Count)
                {
                    Debug.LogErrorFormat("CornerSlotID is {0} and there are only {1} slot overrides", CornerSlotID, CatQuestManager.Get.CurrentQuest.Data.slotOverrides.Count);
                    return;
                }

                var overrideData = CatQuestManager.Get.CurrentQuest.Data.slotOverrides[SlotIndex1];
                DiscountLocation = overrideData.discountLocation;

                // During the core tutorial the text is blanked. Afterwards, with endLocation 10
                // and player location 5: discountLocation 8 shows ticker_unlock_level with amount
                // 8, 3 shows ticker_reached_level, and 12 shows ticker_purchase_to_unlock.
                if (!CatDialogueManager.Get.IsCoreTutorialComplete)
                {
                    SetWorldText(string.Empty);
                }
                else if (DiscountLocation <= endLocation)
                {
                    if (DiscountLocation > PlayerInfo.Get.location)
                    {
                        SetWorldText(KoLocalizationManager.Get.Translate("ticker_unlock_level",new Dictionary<string, string>(){{"amount",DiscountLocation.ToString()}}));
                    }
                    else
                    {
                        SetWorldText(KoLocalizationManager.Get.Translate("ticker_reached_level",new Dictionary<string, string>(){{"amount",DiscountLocation.ToString()}}));
                    }
                }
                else
                {
                    SetWorldText(KoLocalizationManager.Get.Translate("ticker_purchase_to_unlock"));
                }
            }
            else
            {
                // With no current quest the slot is marked owned; if it was not owned before, this
                // checks out a handler handle and refreshes the appearance.
                Owned = true;
            }
        }

        void SetWorldText(string str)
        {
            // Text updates are suppressed while TutorialBoxActive is set.
            if (!mTutorialActive && worldText != null)
            {
                worldText.text = str;
            }
        }

        /// <summary>
        /// Handler for questEnded. It reshows the over-limit objects, cost and sideB, enables the
        /// button, and clears mCatSlotMode to None so the next UpdateAppearance treats any computed
        /// mode as a change and reapplies the full layout.
        /// </summary>
        public void ResetSlotLimits(EventParamsInfo epi)
        {
            if (questOverLimitObjects != null)
            {
                for (int i = 0; i < questOverLimitObjects.Length; i++)
                {
                    questOverLimitObjects[i].SetActive(true);
                }
            }

            ActivatePurchaseButton(true);
            DiscountLocation = location;

            Owned = mOwned;

            purchaseCost.gameObject.SetActive(true);
            sideB.SetActive(true);
            isLimited = false;
            mCatSlotMode = CatSlotMode.None;
        }

        public bool PurchaseButtonEnabled
        {
            get
            {
                return purchaseButton.interactable;
            }
            set
            {
            }
        }


        /// <summary>
        /// Only gates SetWorldText; changing it does not refresh the text already shown.
        /// </summary>
        public bool TutorialBoxActive
        {
            get
            {
                return mTutorialActive;
            }
            set
            {
                if (mTutorialActive != value)
                {
                    mTutorialActive = value;
                }
            }
        }

        public bool FirstPurchaseButtonEnabled
        {
            get
            {
                return purchaseButton.interactable;
            }
            set
            {
            }
        }

        public string Name { get => mName; set => mName = value; }

        private ICatSlotButtonHandler mButtonHandler;

        /// <summary>
        /// Should be set before ownership changes or purchase clicks, since those paths call into
        /// it.
        /// </summary>
        public ICatSlotButtonHandler ButtonHandler
        {
            get { return mButtonHandler; }
            set { mButtonHandler = value; }
        }

        private IWidgetContainerUI mWidgetContainer;
        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
        {
            mWidgetContainer = widgetContainer;
        }

        /// <summary>
        /// Requires SetWidgetContainer to have been called first.
        /// </summary>
        public void RemoveFromContainer()
        {
            mWidgetContainer.Remove(this);
        }

        public bool Visible
        {
            get
            {
                return mVisible;
            }
            // Toggles the whole GameObject, and only when the value changes.
            set
            {
                if (mVisible != value)
                {
                    mVisible = value;
                    gameObject.SetActive(value);
                }
            }
        }

        public int DiscountLocation { get => location; set => location = value; }
        /// <summary>
        /// Never assigned in this class; it selects which entry of the current quest's
        /// slotOverrides this slot reads.
        /// </summary>
        public int SlotIndex1 { get; set; }

        private int mListIndex;

        public int ListIndex
        {
            get { return mListIndex; }
            set { mListIndex = value; }
        }

        private bool mTutorialActive;
        /// <summary>
        /// The last flags applied by SetTutorialOn and SetLobbyLocked. Both start false, so a first
        /// call with false does nothing.
        /// </summary>
        private bool mDisplayTutorialSlot;
        private bool mDisplayLobbySlot;
        private CatSlotMode mCatSlotMode;

        private RectTransform rectT;



        /// <summary>
        /// Copies only CornerSlotID. A component of another type fails the cast, and the exception
        /// is logged along with both types.
        /// </summary>
        public void CloneComponent(Component otherComp)
        {
            try
            {
                CatSlotUI slotUI = (CatSlotUI)otherComp;
                CornerSlotID = slotUI.CornerSlotID;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("other component is a {0} when we were expecting a {1}. {2}", otherComp.GetType(), this.GetType(), e);
            }
        }
        
        /// <summary>
        /// None is the initial and reset value. UpdateAppearance never computes it, so it always
        /// differs from the first real mode.
        /// </summary>
        enum CatSlotMode { None, NoQuest, Purchased, UnpurchasedCheap, UnpurchasedExpensive, UnpurchasedAlwaysExpensive, TutorialPurchased, TutorialUnpurchased, QuestLimit };
    }
}
