/*
 * Drives a popup card that shows one cat's stats, buffs, bonuses and per-star owned counts. From
 * it the player can preview star tiers, toggle a favourite, merge copies, equip, eject, upgrade,
 * and page through neighbouring cats. OnInitialize unpacks positional arguments, registers event
 * listeners and calls CreateCatCard, which runs CalculateInfoV2 to refill texts, icons and buttons
 * from controller.Instance. Most actions call CalculateInfoV2 again afterwards, so the card stays
 * in step with the inventory and player data. The shown tier is the instance's stars plus StarMod,
 * unless MergeStarBox has pinned Stars. Update runs the timers, watches the fusion-animation
 * popup, and turns swipes or arrow keys into NextEntry and PrevEntry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Quavarel.UI;
using Facebook.Unity;
using Catastrophe;
using System;
using Quavarel;
using Quavarel.Managers;
using System.Linq;

/// <summary>
/// Popup for a single cat. It listens for game events so it can redraw itself when the cat is
/// enhanced, upgraded or a bonus is clicked.
/// </summary>
public class CatCardEntry : UIPopupBase, IEventListener
{

    [Header("Text Objects")]
    [SerializeField]
    Text CatTrait;
    [SerializeField]
    Text catRarity;
    /// <summary>
    /// Formatter for the upgrade cost shown by CalculateInfo; it is kept as a field and reused on
    /// each refresh.
    /// </summary>
    FriendlyNum mUpgradeCostText = new FriendlyNum();
    [SerializeField]
    Text upgradeCritText;
    [SerializeField]
    Text upgradeDpsNum;
    [SerializeField]
    Text upgradeDamageText;
    [SerializeField]
    KoLocalizableText Level;
    [SerializeField]
    Text OwnedNumber;
    public Text upgradeCost;
    public GameObject costObject;
    public Image upgradeButton;
    [Header("Prefab Objects")]
    public GameObject CatImage;
    [SerializeField]
    GameObject AbilityEntry;
    public Image classIcon;
    public GameObject uniqueText;
    public GameObject mergableIcon;
    public Text[] abilityDesc;
    [SerializeField]
    [Header("Containers")]
    GameObject AbilitiesArea;
    [SerializeField]
    Image Portrait;
    [SerializeField]
    [Header("Buttons")]
    Button LeftArrow;
    [SerializeField]
    Button RightArrow;
    [SerializeField]
    Button FavoriteButton;
    [SerializeField]
    Button mergeButton;
    [SerializeField]
    Button mergeAllButton;
    [SerializeField]
    GameObject prevArrow;
    [SerializeField]
    GameObject nextArrow;
    [SerializeField]
    Button enhanceButton;
    public List<Animator> starAnims;
    public List<GameObject> starsList;
    public GameObject blackground;
    [SerializeField]
    [Header("MiscObjects")]
    Image FavouriteImage;
    [SerializeField]
    Sprite GreyHeart;
    [SerializeField]
    Sprite RedHeart;
    [Header("Purchasing")]
    ICatUI catUI;
    /// <summary>
    /// Handle of the fusion-animation popup that Merge or MergeAll spawned. Update closes the card
    /// once this handle is no longer alive.
    /// </summary>
    UIHandle handle;
    /// <summary>
    /// Star tier the card is currently displaying. It starts at 1 and is recomputed in
    /// CalculateInfoV2, except while isMerging holds it fixed.
    /// </summary>
    int Stars = 1;
    /// <summary>
    /// Offset added to the instance's real star count so the player can preview other tiers.
    /// AddStarArrow and SubStarArrow keep the sum within 1 to 5.
    /// </summary>
    private int StarMod = 0;
    /// <summary>
    /// Seconds left before a background click may close the card. OnInitialize sets it and Update
    /// counts it down.
    /// </summary>
    private float mAllowEarlyTerminateTimer;
    /// <summary>
    /// Countdown in seconds before the card closes by itself. Update only runs it when multiSummon
    /// is set.
    /// </summary>
    private float summonTimer;
    string trait;
    string rarity;
    float initTime;
    /// <summary>
    /// Shown by CalculateInfo when the cat has a ticker save; objectsOnInventory is shown in the
    /// opposite case.
    /// </summary>
    public List<GameObject> objectsOnOwned = new List<GameObject>();
    public List<GameObject> objectsOnInventory = new List<GameObject>();
    [Header("FusionCompenents")]
    public List<GameObject> objectsThatCanBeTurnedOff = new List<GameObject>();

    /// <summary>
    /// Source of the displayed cat instance. NextEntry and PrevEntry replace it with its Next or
    /// Previous neighbour.
    /// </summary>
    protected ICatIterator controller;
    public static bool isFusion = false;
    bool multiSummon = false;

    /// <summary>
    /// Event name dispatched after a merge, carrying the actor ID as its only parameter.
    /// </summary>
    public static string MERGED = "merged";
    /// <summary>
    /// Event name dispatched by CalculateInfoV2 and handled by UpdateBonusDesc, which fills
    /// bonusDesc.
    /// </summary>
    public static string BONUS_CLICKED = "bonusClicked";

    /// <summary>
    /// Placeholder values for localized strings. It is rebuilt at the start of CalculateInfoV2 and
    /// filled by InitializeReplacement, so it holds entries from the last buff shown.
    /// </summary>
    Dictionary<string, string> mReplacementTable;
    Dictionary<string, double> mScalerTable;

    public MultiButtonSelect selector;
    /// <summary>
    /// Pool of ability rows. SpawnAbility reuses an inactive row before it creates a new one.
    /// </summary>
    protected List<CatCardAbilityEntry> catBuffEntries = new List<CatCardAbilityEntry>();
    public List<Image> imagesToGrey = new List<Image>();

    CatSlotUpdate currentSlot;

    Color curColor = new Color();
    public GameObject equipButton;

    // New Stuff

    [SerializeField]
    [Header("New Stuff")]
    protected GameObject abilityEntry;
    [SerializeField]
    protected Text catName;
    [SerializeField]
    protected Text levelText;
    [SerializeField]
    protected Text abiltyText;
    [SerializeField]
    protected Text bonusDesc;
    [SerializeField] Text healthText;
    [SerializeField] Text ASText;
    [SerializeField] Text CritText;
    [SerializeField] Text DpsText;
    [SerializeField] Text BuffTitle;
    [SerializeField] Image catFace;
    [SerializeField] Transform bonusContainer;
    [SerializeField]
    protected Text toolTipDesc;
    [SerializeField]
    protected GameObject toolTip;
    [SerializeField]
    protected Text oneStarAmount;
    [SerializeField]
    protected Text twoStarAmount;
    [SerializeField]
    protected Text threeStarAmount;
    [SerializeField]
    protected Text fourStarAmount;
    [SerializeField]
    protected Text fiveStarAmount;
    [SerializeField]
    protected Text curMaxLevelText;
    [SerializeField]
    protected GameObject ejectButton;

    public GameObject[] selectedBox;

    [SerializeField]
    protected Image blurredBackground;
    public Transform root;
    /// <summary>
    /// Set by MergeStarBox. While true, CalculateInfoV2 keeps the Stars value chosen from the star
    /// boxes instead of deriving it.
    /// </summary>
    bool isMerging = false;
    bool isCombatCat = false;

    public Color common;
    public Color uncommon;
    public Color rare;
    public Color epic;
    public Color legendary;

    /// <summary>
    /// Blurred backdrop passed in args[6]. SetBlurTexture applies it every frame once it is
    /// present.
    /// </summary>
    Texture blurredTexture;

    /// <summary>
    /// Positional args: 0 the ICatIterator, 1 a bool enabling the in and out animations, 2 a bool
    /// that runs MergeAll at once, 3 the multi-summon flag, 4 a CatSlotUpdate for equipping, 5 the
    /// combat-cat flag, 6 a blurred Texture. When args is not null, entries 0 and 1 must be
    /// present, because they are read without a length check.
    /// </summary>
    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);
        initTime = Time.timeSinceLevelLoad;
        if (args != null)
        {
            if (args.Length >= 7)
            {
                // The blurred image and the black backdrop are collapsed to zero scale here.
                // SetBlurTexture restores the blurred image to full scale once its texture is
                // assigned.
                blurredTexture = (Texture)args[6];
                if (blurredBackground != null && blurredTexture != null)
                {
                    blurredBackground.transform.localScale = Vector3.zero;
                    blackground.SetActive(false);
                    blackground.transform.localScale = Vector3.zero;
                }
            }
        }

        // Two listeners are registered on "enhance_cat": one recalculates the card, the other
        // steps the star preview up through AddStarArrow, which recalculates again.
        KoEvents.RegisterEventListener("enhance_cat", this, delegate (EventParamsInfo epi)
        {

            CalculateInfoV2();
        });

        KoEvents.RegisterEventListener("enhance_cat", this, delegate (EventParamsInfo epi)
        {
            AddStarArrow();
        });

        KoEvents.RegisterEventListener("upgrade_cat", this, delegate (EventParamsInfo epi)
        {
            CalculateInfoV2();
        });

        KoEvents.RegisterEventListener(BONUS_CLICKED, this, UpdateBonusDesc);
        // Any screen transition closes the card so it does not stay over the next screen.
        KoEvents.RegisterEventListener("SCREEN_START_MOVING", this, (ep) =>
        {
            CloseCard();
        });


        mAllowEarlyTerminateTimer = 0.25f;

        if (args != null)
        {
            // The controller has to be assigned before the MergeAll call below, because MergeAll
            // reads the actor data from it.
            controller = args[0] as ICatIterator;
            summonTimer = 10;
            bool isAnimationEnabled = (bool)args[1];
            if (args.Length >= 3 && (bool)args[2] == true)
                MergeAll();
            if (args.Length >= 4)
                multiSummon = (bool)args[3];

            if (args.Length >= 5 && args[4] is CatSlotUpdate)
                currentSlot = (CatSlotUpdate)args[4];

            if (args.Length >= 6 && args[5] is bool)
            {
                isCombatCat = (bool)args[5];
            }


            if (controller.catUI != null)
                catUI = controller.catUI;

            // Animations are dropped when they are disabled, or when the card is not tied to a cat
            // in a slot.
            if (isAnimationEnabled == false || catUI == null)
            {
                inAnimation = outAnimation = null;
            }

            CreateCatCard();

            if (selector != null)
            {
                // Selects the selector button that matches the game's current purchase scale: x1
                // is 0, x10 is 1, x100 is 2, xMax is 3. Any other mode keeps index 0.
                PurchaseScaleMode pScaleMode = Quavarel.Managers.KoSingletonManager<Catastrophe.MainGameBehaviour>.Get.mMainGame.ScaleMode;

                int buttonIndex = 0;
                switch (pScaleMode)
                {
                    case PurchaseScaleMode.x1:
                        {
                            buttonIndex = 0;
                            break;
                        }
                    case PurchaseScaleMode.x10:
                        {
                            buttonIndex = 1;
                            break;
                        }
                    case PurchaseScaleMode.x100:
                        {
                            buttonIndex = 2;
                            break;
                        }
                    case PurchaseScaleMode.xMax:
                        {
                            buttonIndex = 3;
                            break;
                        }
                }

                selector.OnClickChangButton(buttonIndex);
            }
            // When the purchase scale changes, the card waits a frame and then redraws its
            // numbers.
            Quavarel.KoEvents.RegisterEventListener(MultiButtonSelect.CHANGESCALER, this, ScalerChanged);
        }

        root.localScale = new Vector3(0.8f, 0.8f, 1);
        for (int i = 0; i < starAnims.Count; i++)
        {
            starAnims[i].SetBool("Active", true);
        }

    }

    /// <summary>
    /// Closing the card also despawns the reroll panel by its ID.
    /// </summary>
    public override void OnTerminate()
    {
        base.OnTerminate();
        Manager.DespawnID("ui_panel_reroll");
    }

    void ScalerChanged(EventParamsInfo epi)
    {
        StartCoroutine(WaitForUpdateCat());
    }

    /// <summary>
    /// Starts the introductory dialogue for three specific cats. Any other actor ID triggers
    /// nothing.
    /// </summary>
    public static void StartTutorialsForCard(ActorID actorID)
    {
        var _Get = KoSingletonManager<CatDialogueManager>.Get;
        switch (actorID)
        {
            case ActorID.Cat0019:
                {
                    _Get.TriggerDialogue("dialogue_economy_cat_001");
                    break;
                }
            case ActorID.Cat0005:
                {
                    _Get.TriggerDialogue("dialogue_assault_cat_001");
                    break;
                }
            case ActorID.Cat0054:
                {
                    _Get.TriggerDialogue("dialogue_support_cat_000");
                    break;
                }
        }
    }

    /// <summary>
    /// The stats are filled first, then SpawnCat starts any tutorial dialogue for this cat.
    /// </summary>
    protected void CreateCatCard()
    {
        CalculateInfoV2();
        SpawnCat(controller.Instance.data);
    }

    /// <summary>
    /// Raises the previewed tier by one, but only while the total stays below 5. Example: a 3-star
    /// instance allows StarMod to reach 2, which gives 5 stars.
    /// </summary>
    public void AddStarArrow()
    {
        if (controller.Instance.Stars + StarMod < 5)
        {
            StarMod++;
        }
        CalculateInfoV2();
    }

    /// <summary>
    /// Lowers the previewed tier by one, but never below 1. The card is redrawn even when the limit
    /// blocks the change.
    /// </summary>
    public void SubStarArrow()
    {
        if (controller.Instance.Stars + StarMod > 1)
        {
            StarMod--;
        }
        CalculateInfoV2();
    }

    /// <summary>
    /// All boxes are cleared first. An index from 1 to 5 then pins Stars to that value, highlights
    /// box index - 1 and turns on isMerging, so later redraws keep that tier.
    /// </summary>
    public void MergeStarBox(int index)
    {
        for (int i = 0; i < selectedBox.Length; i++)
        {
            selectedBox[i].SetActive(false);
        }

        if (index < 6)
        {
            Stars = index;
            selectedBox[index - 1].SetActive(true);
            isMerging = true;
        }

        CalculateInfoV2();
    }

    // Check what the new favorite status should be, and update the cat on the list of favorite cats.
    public void Favourite()
    {
        // Toggles membership: a cat already in the list is removed, otherwise it is added. The
        // break after Remove stops the loop from continuing over a list that has just changed.
        List<ActorID> currentList = KoSingletonManager<PlayerInfo>.Get.favoriteCats;

        bool addToList = true;
        for (int i = 0; i < currentList.Count; i++)
        {
            if (currentList[i] == controller.Instance.data.actorID)
            {
                KoSingletonManager<PlayerInfo>.Get.favoriteCats.Remove(currentList[i]);
                addToList = false;
                break;
            }
        }

        if (addToList == true)
        {
            KoSingletonManager<PlayerInfo>.Get.favoriteCats.Add(controller.Instance.data.actorID);
        }

        CalculateInfoV2();
    }

    /// <summary>
    /// True when the inventory holds two or more copies of this actor at the displayed tier and
    /// that tier is not 5. Example: three 2-star copies with Stars 2 gives true; two 5-star copies
    /// gives false. Merge relies on this to be sure two copies exist to remove.
    /// </summary>
    public bool IsFusable()
    {
        int currentAmount = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(controller.Instance.data.actorID), new CatStarRestriction(Stars));
        if ((currentAmount >= 2) && Stars != 5)
            return true;
        return false;
    }

    /// <summary>
    /// Same query as IsFusable, but one copy is enough, and 5-star copies still count as
    /// unavailable.
    /// </summary>
    public bool IsCatAvailable()
    {
        int currentAmount = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(controller.Instance.data.actorID), new CatStarRestriction(Stars));
        if ((currentAmount >= 1) && Stars != 5)
            return true;
        return false;
    }

    /// <summary>
    /// Handles BONUS_CLICKED. Parameter 0 is the localization key and parameter 1 the amount.
    /// Example: amount 0.25 gives amountd1 "0.3" with rounding and amountd2 "0.25".
    /// </summary>
    protected void UpdateBonusDesc(EventParamsInfo epi)
    {
        string bonusDescLoc = epi.GetObjectAtIndex<string>(0);
        float amount = epi.GetObjectAtIndex<float>(1);

        Dictionary<string, string> replacementTable = new Dictionary<string, string>();
        replacementTable["numCats"] = controller.Instance.data.supportCount.ToString();
        // The two AddAmountReplacements calls use different key names, amount and value, and a
        // different final flag, but both write the compound keys, so the second call's compound
        // entries take their place.
        CatLocalizationManager.AddAmountReplacements(amount, ref replacementTable, "amount", "absAmount", "compound", "absCompound", true);
        CatLocalizationManager.AddAmountReplacements(amount, ref replacementTable, "value", "absValue", "compound", "absCompound", false);
        replacementTable["amountd1"] = amount.ToString("0.0");
        replacementTable["amountd2"] = amount.ToString("0.00");

        bonusDesc.gameObject.SetActive(true);
        bonusDesc.text = CatLocalizationManager.Get.Translate(bonusDescLoc, replacementTable);
    }

    /// <summary>
    /// Rebuilds the whole card from the current instance and the displayed tier. It is called after
    /// nearly every state change.
    /// </summary>
    protected void CalculateInfoV2()
    {
        mReplacementTable = new Dictionary<string, string>();
        mScalerTable = new Dictionary<string, double>();
        if (!isMerging)
            Stars = controller.Instance.Stars + StarMod;
        double dps = controller.Instance.data.InitialNormalDPS(Stars);
        float interval = controller.Instance.data.attackDelay;
        // Level falls back to 1 when the cat is not in a live slot. Health is then computed for
        // level 1 at the displayed tier.
        int level = (catUI == null ? 1 : catUI.Level);
        double health = controller.Instance.data.GetUnmodifiedHealth(Stars, level);
        double critMult = controller.Instance.data.critMultiplier;

        if (selectedBox.Length > 0 && Stars > 0)
        {
            for (int i = 0; i < selectedBox.Length; i++)
            {
                selectedBox[i].SetActive(false);
            }

            // Highlights the star box for the current tier. Example: Stars 3 lights
            // selectedBox[2].
            selectedBox[Stars - 1].SetActive(true);
        }

        // A cat in a live slot shows its running DPS instead of the tier's base value.
        if (catUI != null)
        {
            dps = catUI.NormalDPS;
        }
        FriendlyNum myReturn = new FriendlyNum();
        myReturn.CreateString(dps);

        DpsText.text = myReturn.CreateString(dps);
        ASText.text = myReturn.CreateString(interval);
        healthText.text = myReturn.CreateString(health);
        CritText.text = myReturn.CreateString(critMult);

        // The three description rows are hidden first. The loop below turns on only the rows whose
        // buff is shown at this tier.
        abilityDesc[0].gameObject.SetActive(false);
        abilityDesc[1].gameObject.SetActive(false);
        abilityDesc[2].gameObject.SetActive(false);

        catName.text = CatLocalizationManager.Get.Translate(controller.Instance.data.name);

        // Display for the buffs that the cat card have
        for (int i = 0; i < controller.Instance.data.catBuffs.Count; i++)
        {
            abilityDesc[i].gameObject.SetActive(false);
            if (controller.Instance.data.catBuffs[0].titleLoc != null)
            {
                abiltyText.text = CatLocalizationManager.Get.Translate(controller.Instance.data.catBuffs[0].titleLoc);
                CatBuff catBuff = controller.Instance.data.catBuffs[i];
                // The buff's placeholders are built into the shared tables just before its
                // description is translated, so each row uses its own numbers.
                if (catBuff.ShowBuff(Stars))
                {
                    InitializeReplacement(controller.Instance.data.catBuffs[i]);
                    abilityDesc[i].text = CatLocalizationManager.Get.Translate(controller.Instance.data.catBuffs[i].descriptionLoc, mReplacementTable, mScalerTable);
                    abilityDesc[i].gameObject.SetActive(true);
                }
            }
            else
            {
                abiltyText.text = string.Empty;
            }
        }

        // Set the base info for the cat card
        catFace.sprite = KoAssetLoader.LoadSpriteFromAtlas(controller.Instance.data.catPortraitAtlas, controller.Instance.data.portraitSpriteID);

        if (Portrait != null)
        {
            Portrait.sprite = CatabasePanel.ChangeBorder(controller.Instance.Rarity);
        }

        // Turns on the first Stars star icons and turns off the rest. Example: Stars 2 shows
        // indices 0 and 1.
        for (int i = 0; i < starsList.Count; i++)
        {
            if (i < Stars)
            {
                starsList[i].SetActive(true);
            }
            else
            {
                starsList[i].SetActive(false);
            }
        }

        // Bonuses Section
        int bonuses = controller.Instance.data.bonuses.Count;

        // Delete old elements
        for (var i = 0; i < bonusContainer.childCount; ++i)
            Destroy(bonusContainer.GetChild(i).gameObject);
        // Create the new descriptions
        bonusDesc.gameObject.SetActive(false);
        bool isFirstAbilityToGetDescription = true;
        // Each bonus gets a fresh entry. buffBefore holds whether the next bonus is owned. The
        // first bonus whose next one is not owned, or the last bonus, becomes the one described.
        // Example: owned states true, true, false pick index 1, which is owned, so it gets the
        // border.
        for (int i = 0; i < bonuses; i++)
        {
            var box = Instantiate(abilityEntry);
            bool buffBefore = false;
            var currentOwned = controller.Instance.GetBonusIndexOwnedState(i);
            if (controller.Instance.data.bonuses.Count > (i + 1))
            {
                buffBefore = controller.Instance.GetBonusIndexOwnedState(i + 1);
            }
                bool isAfterMaxLevel = false;

                // Stays false for a zero-star instance. Otherwise it is true when this bonus's
                // level is below the instance's MaxLevel.
                if (controller.Instance.Stars > 0)
                {
                    isAfterMaxLevel = controller.Instance.data.bonuses[i].level < controller.Instance.MaxLevel;
                }
            box.GetComponent<CatCardBuffEntry>().SetData(controller.Instance.data.bonuses[i], i == 0, currentOwned, isAfterMaxLevel);

            box.transform.SetParent(bonusContainer, false);
            // Set the border
            if (!buffBefore && isFirstAbilityToGetDescription)
            {
                isFirstAbilityToGetDescription = false;
                // Sends value - 1 as the amount to UpdateBonusDesc. For example, a value of 1.2 is
                // sent as 0.2.
                KoEvents.DispatchEvent(BONUS_CLICKED, new object[] { controller.Instance.data.bonuses[i].descID, controller.Instance.data.bonuses[i].value - 1 });
                if (currentOwned)
                {
                    box.GetComponent<CatCardBuffEntry>().SetBorder();
                    bonusDesc.gameObject.SetActive(true);
                }
                else
                {
                    bonusDesc.gameObject.SetActive(false);
                }
            }
        }

        // Number of owned copies at the displayed tier. It decides the greying, the equip button
        // and the merge button below.
        int numOwned = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, Stars);
        bool mergeAllValid = false;
        for (int i = 0; i < 5; i++)
        {
            // Merge-all is offered when any star count from 0 to 4 has more than one copy.
            if (KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, i) > 1)
            {
                mergeAllValid = true;
                break;
            }
        }
        bool isTickerCat = false;
        if (controller.Instance.tickerSave != null)
            isTickerCat = true;
        for (int i = 0; i < imagesToGrey.Count; i++)
        {
            // Images keep full colour when a copy at this tier is owned, or when the cat has a
            // ticker save and the preview matches its real tier.
            imagesToGrey[i].SaturateSprite((numOwned > 0 || (isTickerCat && Stars == controller.Instance.Stars)));
        }

        if (numOwned > 0)
        {
            // Equipping only makes sense when the cat is not already in a slot and a slot to fill
            // was passed in args[4].
            equipButton.SetActive(catUI == null && currentSlot != null);
            mergeButton.gameObject.SetActive(IsFusable());
        }
        else
        {
            mergeButton.gameObject.SetActive(false);
            equipButton.SetActive(false);
        }
        mergeAllButton.gameObject.SetActive(mergeAllValid);

        if (isCombatCat)
            mergeButton.gameObject.SetActive(false);

        // A cat taken from a live slot can never be merged or equipped from this card.
        if (controller.catUI != null)
        {
            TurnOffMerge();
            equipButton.SetActive(false);
        }

        ChangeIcon(controller.Instance.GetTraits(), controller.Instance.Rarity, classIcon);

        oneStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 1).ToString();
        twoStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 2).ToString();
        threeStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 3).ToString();
        fourStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 4).ToString();
        fiveStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 5).ToString();

        if (catUI != null)
        {
            curMaxLevelText.gameObject.SetActive(true);
            // Reads the "current" and "max" entries that InitializeReplacement put in
            // mReplacementTable. Those keys exist only if at least one buff was shown in this
            // redraw.
            curMaxLevelText.text = CatLocalizationManager.Get.Translate("ui_level_progress", mReplacementTable);
            if (ejectButton)
            {
                ejectButton.SetActive(true);
            }
        }
        else
        {
            curMaxLevelText.gameObject.SetActive(false);
            if (ejectButton)
            {
                ejectButton.SetActive(false);
            }
        }

        if (catUI != null && catUI.CurrHealth <= 0)
        {
            ejectButton.SetActive(false);
        }
        // Rarity Color
        switch (controller.Instance.Rarity)
        {
            case (CatRarity.Common):
                rarity = CatLocalizationManager.Get.Translate("rarity_common");
                curColor = Color.white;
                break;
            case (CatRarity.Uncommon):
                rarity = CatLocalizationManager.Get.Translate("rarity_uncommon");
                curColor = uncommon;
                break;
            case (CatRarity.Rare):
                rarity = CatLocalizationManager.Get.Translate("rarity_rare");
                curColor = rare;
                break;
            case (CatRarity.Epic):
                rarity = CatLocalizationManager.Get.Translate("rarity_epic");
                curColor = epic;
                break;
            case (CatRarity.Legendary):
                rarity = CatLocalizationManager.Get.Translate("rarity_legendary");
                curColor = legendary;
                break;
        }
        // Trait Color
        switch (controller.Instance.data.Type)
        {
            case (CatType.Assault):

                trait = CatLocalizationManager.Get.Translate("catabase_assault");
                break;
            case (CatType.Economy):
                trait = CatLocalizationManager.Get.Translate("catabase_economy");
                break;
            case (CatType.Support):
                trait = CatLocalizationManager.Get.Translate("catabase_support");
                break;
        }
        mReplacementTable["Faction"] = trait.ToUpper();
        mReplacementTable["Rarity"] = rarity.ToUpper();
        CatTrait.text = CatLocalizationManager.Get.Translate("ui_faction", mReplacementTable);
        catRarity.text = CatLocalizationManager.Get.Translate("ui_rarity", mReplacementTable);
        CatTrait.color = curColor;



        // Card Element Hider.
        if (!KoSingletonManager<CatDialogueManager>.Get.IsDialogueCompleted("dialogue_blimp_summon_014"))
        {
            ejectButton.SetActive(false);
        }
    }

    /// <summary>
    /// Ejecting is only possible for a cat in a live slot. It is confirmed through a yes/no popup
    /// first.
    /// </summary>
    public void EjectCat()
    {
        if (catUI != null)
        {
            StartCoroutine(EjectCatConfirm());
        }
    }
    protected IEnumerator EjectCatConfirm()
    {
        string title = CatLocalizationManager.Get.Translate("ui_eject_title");
        string desc = CatLocalizationManager.Get.Translate("ui_eject_description");
        string buttonText = CatLocalizationManager.Get.Translate("ui_eject");

        IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
        UITHandle<PopupSimpleYesNo> handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype, title, desc, buttonText);
        // Polls each frame until the popup closes. Return value 0 holds the player's yes or no
        // answer.
        while (handle.isAlive == true)
        {
            yield return new WaitForEndOfFrame();
        }

        if (handle.Entity.GetReturnValue<bool>(0))
        {
            // Looks up the ticker that holds this instance and ejects through it. The out
            // parameter is not used, and the card closes afterwards.
            Ticker catTicker = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance);
            CatInstance dummyCatInstance;
            catTicker.ClickForCatEject(out dummyCatInstance);
            CloseCard();
        }
    }


    /// <summary>
    /// Builds the sprite name from the rarity and the first matching type trait, checked in the
    /// order Assault, Support, Economy. Example: Rare with Type_Assault gives "Icon_Rare_Assault".
    /// The icon is hidden when the atlas has no sprite by that name.
    /// </summary>
    public static void ChangeIcon(List<ActorTrait> traits, CatRarity curRarity, Image icon)
    {
        string newIcon = "Icon";
        icon.gameObject.SetActive(true);

        switch (curRarity)
        {
            case (CatRarity.Common):
                {
                    newIcon += "_Common";
                    break;
                }
            case (CatRarity.Uncommon):
                {
                    newIcon += "_Uncommon";
                    break;
                }
            case (CatRarity.Rare):
                {
                    newIcon += "_Rare";
                    break;
                }
            case (CatRarity.Epic):
                {
                    newIcon += "_Epic";
                    break;
                }
            case (CatRarity.Legendary):
                {
                    newIcon += "_Legendary";
                    break;
                }
        }

        if (traits != null && traits.Count > 0)
        {
            if (traits.Contains(ActorTrait.Type_Assault))
            {
                newIcon += "_Assault";
            }
            else if (traits.Contains(ActorTrait.Type_Support))
            {
                newIcon += "_Support";
            }
            else if (traits.Contains(ActorTrait.Type_Economy))
            {
                newIcon += "_Economy";
            }
        }


        Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/New UI Atlas", newIcon);

        if (sprite != null)
        {
            icon.sprite = sprite;
            icon.gameObject.SetActive(true);
        }
        else
        {
            icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Earlier refresh path that fills the level, upgrade, favourite, owned and navigation widgets.
    /// Nothing in this class calls it.
    /// </summary>
    protected void CalculateInfo()
    {

        mReplacementTable = new Dictionary<string, string>();
        switch (controller.Instance.Rarity)
        {
            case (CatRarity.Common):
                {
                    rarity = CatLocalizationManager.Get.Translate("rarity_common");
                    break;
                }
            case (CatRarity.Uncommon):
                {
                    rarity = CatLocalizationManager.Get.Translate("rarity_uncommon");
                    break;
                }
            case (CatRarity.Rare):
                {
                    rarity = CatLocalizationManager.Get.Translate("rarity_rare");
                    break;
                }
            case (CatRarity.Epic):
                {
                    rarity = CatLocalizationManager.Get.Translate("rarity_epic");
                    break;
                }
            case (CatRarity.Legendary):
                {
                    rarity = CatLocalizationManager.Get.Translate("rarity_legendary");
                    break;
                }
        }
        switch (controller.Instance.data.Type)
        {
            case (CatType.Assault):
                {
                    trait = CatLocalizationManager.Get.Translate("catabase_assault");
                    break;
                }
            case (CatType.Economy):
                {
                    trait = CatLocalizationManager.Get.Translate("catabase_economy");
                    break;
                }
            case (CatType.Support):
                {
                    trait = CatLocalizationManager.Get.Translate("catabase_support");
                    break;
                }
        }
        mReplacementTable["Faction"] = trait.ToUpper();
        mReplacementTable["Rarity"] = rarity.ToUpper();
        CatTrait.text = CatLocalizationManager.Get.Translate("ui_faction", mReplacementTable);
        catRarity.text = CatLocalizationManager.Get.Translate("ui_rarity", mReplacementTable);

        Stars = controller.Instance.Stars + StarMod;
        double dps = 0;
        double normalDamage = 0;
        double crit = 0;

        // Clamps the tier to 1 to 5 and resets StarMod to match the edge it hit.
        if (Stars <= 0)
        {
            Stars = 1;
            StarMod = 0;
        }
        else if (Stars > 5)
        {
            Stars = 5;
            StarMod = 4;
        }

        for (int i = 0; i < starsList.Count; i++)
        {
            starsList[i].SetActive(i < Stars);
        }



        Modifier mod = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("BaseDamage");
        // The flat part of the global BaseDamage modifier is set to 1 before its Result is used.
        // Example: damage 10, multiplier 2, Result 1.5 and delay 0.5 give 10 × 2 × 1.5 / 0.5 = 60
        // DPS.
        mod.Flat = 1;
        dps = controller.Instance.data.InitialNormalDamage(Stars) * controller.Instance.data.damageMultiplier * mod.Result / controller.Instance.data.attackDelay;
        normalDamage = controller.Instance.data.InitialNormalDamage(Stars) * controller.Instance.data.damageMultiplier;
        crit = controller.Instance.data.critMultiplier;
        float interval = controller.Instance.data.attackDelay;
        string name = controller.Instance.data.name;
        int numOwned = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, Stars);


        int level = 0;
        bool isActive = false;
        // A ticker save means the cat is placed. Its saved level and the cap for its real tier
        // fill the level text.
        if (controller.Instance.tickerSave != null)
        {
            level = controller.Instance.tickerSave.level;
            isActive = true;
            Level.text = CatLocalizationManager.Get.TranslateWithReplacements("ui_level_progress", "current", CatLocalizationManager.Get.FormatNumber(level), "max", CatLocalizationManager.Get.FormatNumber(controller.Instance.data.maxLevelForStar[controller.Instance.Stars - 1]));
        }
        Level.gameObject.SetActive(isActive);

        for (int i = 0; i < imagesToGrey.Count; i++)
            imagesToGrey[i].SaturateSprite(numOwned > 0 || (isActive == true && Stars == controller.Instance.Stars));

        if (isActive == true)
        {
            // Once the saved level reaches MaxLevel, the upgrade button is greyed, its cost hidden
            // and its click disabled.
            if (controller.Instance.tickerSave.level >= controller.Instance.MaxLevel)
            {
                upgradeButton.SaturateSprite(false);
                costObject.SetActive(false);
                upgradeButton.GetComponent<Button>().enabled = false;
            }
            // Update costs
            if (catUI != null)
            {
                upgradeCost.text = mUpgradeCostText.CreateString(catUI.NextPurchaseCost);
                normalDamage = catUI.NormalDamage * controller.Instance.data.damageMultiplier;
                dps = catUI.NormalDPS * controller.Instance.data.damageMultiplier;
                double nextDmg = (catUI.NormalDamage + catUI.NextNormalDamageDiff) * controller.Instance.data.damageMultiplier;
                double nextDPS = catUI.NormalDamage + (catUI.NextDPSDifference * mod.Result);
                upgradeCritText.text = MathTools.CreateFriendlyNumString(crit);
                upgradeDamageText.text = MathTools.CreateFriendlyNumString(nextDmg);
                upgradeDpsNum.text = MathTools.CreateFriendlyNumString(nextDPS);

                // With a live slot, the button's look, cost and click all follow catUI's
                // NextPurchaseButtonEnabled.
                upgradeButton.SaturateSprite(catUI.NextPurchaseButtonEnabled);
                costObject.SetActive(catUI.NextPurchaseButtonEnabled);
                upgradeButton.GetComponent<Button>().enabled = catUI.NextPurchaseButtonEnabled;
            }
        }
        CritText.text = MathTools.CreateFriendlyNumString(crit);
        OwnedNumber.text = CatLocalizationManager.Get.FormatNumber(numOwned);

        mergeButton.gameObject.SetActive(IsFusable());
        mergableIcon.SetActive(IsFusable() && !isActive);
        mergeAllButton.gameObject.SetActive(IsFusable());
        List<ActorID> currentList = KoSingletonManager<PlayerInfo>.Get.favoriteCats;
        bool addToList = true;
        for (int i = 0; i < currentList.Count; i++)
        {
            if (currentList[i] == controller.Instance.data.actorID)
            {
                FavouriteImage.sprite = RedHeart;
                addToList = false;
                break;
            }
        }
        if (addToList == true)
        {
            FavouriteImage.sprite = GreyHeart;
        }

        Portrait.sprite = CatabasePanel.ChangeBorder(controller.Instance.Rarity);

        //Saturate
        for (int i = 0; i < catBuffEntries.Count; i++)
        {
            catBuffEntries[i].GetComponentInChildren<Image>().SaturateSprite(numOwned > 0 || (isActive == true && Stars == controller.Instance.Stars));
        }

        //Card Element Hider.
        for (int i = 0; i < objectsOnOwned.Count; i++)
        {
            objectsOnOwned[i].SetActive(isActive);
        }
        for (int i = 0; i < objectsOnInventory.Count; i++)
        {
            objectsOnInventory[i].SetActive(!isActive);
        }
        // The navigation arrows appear only when the iterator has a neighbour in that direction.
        nextArrow.SetActive(controller.Next == null ? false : true);
        prevArrow.SetActive(controller.Previous == null ? false : true);

    }

    /// <summary>
    /// Hides every pooled ability row, then shows one row for each buff that is active with the
    /// alive, in-combat and in-inventory flags at the displayed tier.
    /// </summary>
    protected void RefreshAbilities()
    {
        for (int i = 0; i < catBuffEntries.Count; ++i)
        {
            catBuffEntries[i].gameObject.SetActive(false);
        }

        List<CatBuff> catBuffs = controller.Instance.GetCatBuffsAfterModifications(new BuffArguments() { isAlive = true, isInCombat = true, isInInventory = true, stars = Stars });
        for (int i = 0; i < catBuffs.Count; ++i)
        {
            SpawnAbility(catBuffs[i]);
        }
    }

    /// <summary>
    /// Uses the first inactive pooled row, or creates one under AbilitiesArea and adds it to the
    /// pool, then fills its description for the buff at the current tier.
    /// </summary>
    protected void SpawnAbility(CatBuff catBuff)
    {
        GameObject abilityObject = null;
        CatCardAbilityEntry catCardAbilityEntry = null;

        for (int i = 0; i < catBuffEntries.Count; ++i)
        {
            GameObject abilityEntryGameObject = catBuffEntries[i].gameObject;
            if (abilityEntryGameObject != null && abilityEntryGameObject.activeSelf == false)
            {
                abilityObject = abilityEntryGameObject;
                abilityObject.SetActive(true);
                catCardAbilityEntry = abilityObject.GetComponent<CatCardAbilityEntry>();
                break;
            }
        }

        if (abilityObject == null)
        {
            abilityObject = GameObject.Instantiate(AbilityEntry);
            abilityObject.transform.SetParent(AbilitiesArea.transform, false);
            catCardAbilityEntry = abilityObject.GetComponent<CatCardAbilityEntry>();
            catBuffEntries.Add(catCardAbilityEntry);
        }

        double buffAmount = catBuff.GetBuffValueByStars(Stars);

        Dictionary<string, string> replacementTable = new Dictionary<string, string>();
        Dictionary<string, double> scalerTable = new Dictionary<string, double>() { { "amount", buffAmount }, { "buffAmount", buffAmount } };
        // Adds one scaler per faction entry, keyed "scaler" plus the faction name. For example, a
        // Bird entry becomes "scalerBird".
        var iter = controller.Instance.data.factionScaler.GetEnumerator();
        while (iter.MoveNext())
        {
            EnemyFaction faction = iter.Current.Key;
            double amount = iter.Current.Value;
            scalerTable[string.Format("scaler{0}", faction)] = amount;
        }
        CatLocalizationManager.AddAmountReplacements(buffAmount, ref replacementTable, "amount", "absAmount", "compound", "absCompound", false);
        replacementTable["numCats"] = controller.Instance.data.supportCount.ToString();

        Text text = catCardAbilityEntry.description;
        if (text)
        {
            string filledText = CatLocalizationManager.Get.Translate(catBuff.descriptionLoc, replacementTable, scalerTable);
            text.text = filledText;
        }

        text = catCardAbilityEntry.levelDescription;
        string desc = string.Empty;
        if (text && string.IsNullOrEmpty(desc) == false)
        {
            string filledText = CatLocalizationManager.Get.TranslateWithReplacements("ui_ability_level_requ", "level", desc);
            text.text = filledText;
            text.gameObject.SetActive(true);
        }
        else
        {
            text.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only starts the tutorial dialogues for the instance's actor; the data argument and the
    /// sprite ID are not used further.
    /// </summary>
    protected void SpawnCat(CatData data)
    {
        StartTutorialsForCard(controller.Instance.data.actorID);
        string sprite = controller.Instance.data.portraitSpriteID;
    }

    /// <summary>
    /// Creates one copy at the next tier, then removes two copies at the current tier. The new copy
    /// is added first; having Stars + 1, it does not match the removal query. Two matching copies
    /// must exist, which IsFusable checks before the merge button is shown.
    /// </summary>
    public void Merge()
    {
        CatInstance newInstance = new CatInstance(controller.Instance.data);
        newInstance.Stars = Stars + 1;
        CatInventoryManager.Get.AddItem(newInstance);

        //Remove old instances from the inventory
        List<CatInstance> itemsToRemove = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(controller.Instance.data.actorID), new CatStarRestriction(Stars));
        CatInventoryManager.Get.RemoveItem(itemsToRemove[1]);
        CatInventoryManager.Get.RemoveItem(itemsToRemove[0]);

        KoEvents.DispatchEvent(MERGED, new object[] { controller.Instance.data.actorID });
        KoEvents.DispatchEvent("INCREMENT_STAT", new object[] { "CATS_MERGED", 1d });
        KoEvents.DispatchEvent("CatsFused", new object[] { newInstance, 0d });
        // Moves the preview up to the new tier. The cat image is hidden while the fusion animation
        // plays, and Update watches its handle.
        AddStarArrow();
        ToggleCatState(false);
        handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", newInstance);
        Close();
    }

    /// <summary>
    /// Merges tier by tier from 1 to 4. Each tier's count is read again when that tier starts, so
    /// copies made at a lower tier can merge again higher up.
    /// </summary>
    public void MergeAll()
    {
        int youPick1 = 0;
        int youPick2 = 0;
        int youPick3 = 0;
        int youPick4 = 0;
        int highestFusion = 0;
        // Each merge at tier i adds one to that tier's counter and removes up to two from the tier
        // below. Example: four 1-star copies make two 2-stars, then one 3-star, leaving counters
        // 0, 1, 0, 0 and highestFusion 2.
        for (int i = 1; i <= 4; i++)
        {
            int currentAmount = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(controller.Instance.data.actorID), new CatStarRestriction(i));
            while (currentAmount >= 2)
            {
                switch (i)
                {
                    case 1:
                        {
                            youPick1++;
                            break;
                        }
                    case 2:
                        {
                            youPick2++;
                            break;
                        }
                    case 3:
                        {
                            youPick3++;
                            break;
                        }
                    case 4:
                        {
                            youPick4++;
                            break;
                        }
                }
                highestFusion = i;
                CatInstance newInstance = new CatInstance(controller.Instance.data);
                newInstance.Stars = i + 1;
                CatInventoryManager.Get.AddItem(newInstance);

                //Remove old instances from the inventory
                List<CatInstance> itemsToRemove = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(controller.Instance.data.actorID), new CatStarRestriction(i));
                CatInventoryManager.Get.RemoveItem(itemsToRemove[1]);
                CatInventoryManager.Get.RemoveItem(itemsToRemove[0]);
                // Decreasing the local count by 2 ends the while loop without querying the
                // inventory again.
                currentAmount -= 2;
                if (i > 1)
                {
                    switch (i)
                    {
                        case 2:
                            {
                                youPick1 -= Math.Min(2, youPick1);
                                break;
                            }
                        case 3:
                            {
                                youPick2 -= Math.Min(2, youPick2);
                                break;
                            }
                        case 4:
                            {
                                youPick3 -= Math.Min(2, youPick3);
                                break;
                            }
                    }
                }
                KoEvents.DispatchEvent("INCREMENT_STAT", new object[] { "CATS_MERGED", 1d });
            }
        }
        // The result shown has one star more than the highest tier merged. If nothing merged,
        // highestFusion stays 0 and the result is a 1-star cat.
        CatInstance complete = new CatInstance(controller.Instance.data);
        complete.Stars = highestFusion + 1;
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_merge_result", complete.data, youPick1, youPick2, youPick3, youPick4);
        handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", complete);
        ToggleCatState(false);
        Quavarel.KoEvents.DispatchEvent(MERGED, new object[] { controller.Instance.data.actorID });
        Close();
    }

    public void HideCard()
    {
        for (int i = 0; i < objectsThatCanBeTurnedOff.Count; i++)
        {
            objectsThatCanBeTurnedOff[i].SetActive(false);
        }
    }

    public void RevealCard()
    {
        for (int i = 0; i < objectsThatCanBeTurnedOff.Count; i++)
        {
            objectsThatCanBeTurnedOff[i].SetActive(true);
        }
        // Revealing the card leaves both merge buttons hidden.
        mergeButton.gameObject.SetActive(false);
        mergeAllButton.gameObject.SetActive(false);
    }

    public void ShowToolTip()
    {
        toolTip.SetActive(true);
    }

    public void HideToolTip()
    {
        toolTip.SetActive(false);
    }

    public void TurnOffMerge()
    {
        mergeButton.gameObject.SetActive(false);
        mergeAllButton.gameObject.SetActive(false);
    }

    public void ToggleCatState(bool state)
    {
        CatImage.SetActive(state);
    }

    /// <summary>
    /// Clicks on the background are ignored during the first 0.25 seconds after opening.
    /// </summary>
    public void OnBackgroundClick()
    {
        if (mAllowEarlyTerminateTimer <= 0f)
        {
            AnimateAndClose();
        }
    }

    /// <summary>
    /// Runs every frame. It applies the blurred texture and restores the zero scale set in
    /// OnInitialize.
    /// </summary>
    void SetBlurTexture()
    {
        if (blurredTexture != null && blurredBackground != null)
        {
            blurredBackground.canvasRenderer.SetTexture(blurredTexture);
            blurredBackground.transform.localScale = Vector3.one;
        }
    }

    void Update()
    {
        SetBlurTexture();

        if (mAllowEarlyTerminateTimer > 0f)
        {
            mAllowEarlyTerminateTimer -= Time.deltaTime;
        }

        // When the fusion animation popup has closed, the cat image is restored and the card
        // closes.
        if (handle != null && handle.isAlive == false)
        {
            ToggleCatState(true);
            handle = null;
            AnimateAndClose();
        }

        // Navigate Cards
        if (KoSingletonManager<CatDialogueManager>.Get.GetActiveDialogueData() == null && catUI == null)
        {
            SwipeState state = SwipeDetector.GetState();
            switch (state)
            {
                case SwipeState.NoTouch:
                case SwipeState.Touching:
                case SwipeState.SwipeUp:
                case SwipeState.SwipeDown:
                case SwipeState.TinySwipe:
                    break;
                case SwipeState.SwipeLeft:
                    PrevEntry();
                    break;
                case SwipeState.SwipeRight:
                    NextEntry();
                    break;
                default:
                    Debug.LogError("unhandled case " + SwipeDetector.GetState());
                    break;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PrevEntry();
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                NextEntry();
            }
        }

        // A multi-summon card closes itself after summonTimer runs out, 10 seconds from
        // OnInitialize.
        if (multiSummon == true)
        {
            summonTimer -= Time.deltaTime;
            if (summonTimer <= 0)
            {
                AnimateAndClose();

            }
        }



    }

    /// <summary>
    /// Moves to the next cat and rebuilds the card. catUI is only replaced when the new controller
    /// has one, so an earlier catUI stays otherwise.
    /// </summary>
    public void NextEntry()
    {
        if (controller.Next != null)
        {
            KoEvents.DispatchEvent("INFO_SLOT_OPENED");
            controller = controller.Next;
            if (controller.catUI != null)
                catUI = controller.catUI;
            CreateCatCard();
        }
    }

    /// <summary>
    /// Mirror of NextEntry for the previous cat.
    /// </summary>
    public void PrevEntry()
    {
        if (controller.Previous != null)
        {
            KoEvents.DispatchEvent("INFO_SLOT_OPENED");
            controller = controller.Previous;
            if (controller.catUI != null)
                catUI = controller.catUI;
            CreateCatCard();
        }
    }

    /// <summary>
    /// Upgrades the slotted cat through its button handler. The redraw is delayed a frame so it
    /// reads the values after the upgrade.
    /// </summary>
    public void ClickForPurchase()
    {
        if (catUI != null)
        {
            catUI.ButtonHandler.ClickForUpgrade();
            StartCoroutine(WaitForUpdateCat());
        }
    }

    /// <summary>
    /// Waits until the end of the current frame before recalculating, so the card reflects changes
    /// made during that frame.
    /// </summary>
    IEnumerator WaitForUpdateCat()
    {
        yield return new WaitForEndOfFrame();
        CalculateInfoV2();
    }

    public void Enhance()
    {
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_enhance", controller.Instance.data);
    }

    /// <summary>
    /// Equips the first inventory copy with this actor at the displayed tier into the slot passed
    /// in args[4]. The card closes whenever a slot exists, even when no copy was found.
    /// </summary>
    public void EquipCat()
    {
        if (currentSlot != null)
        {
            List<CatInstance> myInstance = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(Stars), new CatActorIDRestriction(controller.Instance.data.actorID));
            if (myInstance.Count > 0)
            {
                CatInstance cidInstance = myInstance[0];
                currentSlot.UseCat(new NewCatData(cidInstance));
                KoEvents.DispatchEvent("equipped_cat");
            }
            AnimateAndClose();
        }
    }

    /// <summary>
    /// Fills mReplacementTable and mScalerTable for one buff at the displayed tier. A Stars of 0 is
    /// raised to 1 first, so that maxLevelForStar[Stars - 1] stays in range.
    /// </summary>
    public void InitializeReplacement(CatBuff newBuff)
    {
        // CatBuff
        CatBuff catBuff = newBuff;
        // CatBuff float calculations

        if (Stars == 0)
            Stars = 1;
        // Example with a buff value of 1.25: "amount" uses N0 and gives "1", amountx100 gives
        // "125", compound is 0.25, so compoundx100 gives "25", and amountd2 gives "1.25".
        double buffAmount = catBuff.GetBuffValueByStars(Stars);
        double absBuffAmount = Math.Abs(buffAmount);
        double compoundBuff = buffAmount - 1;
        double absCompoundBuff = Math.Abs(compoundBuff);

        // Original returns original number
        mReplacementTable["amount"] = buffAmount.ToString("N0");
        mReplacementTable["amountx1"] = (buffAmount * 1).ToString("N0");
        mReplacementTable["amountx10"] = (buffAmount * 10).ToString("N0");
        mReplacementTable["amountx100"] = (buffAmount * 100).ToString("N0");

        // Returns the absolute buff amount
        mReplacementTable["absAmount"] = absBuffAmount.ToString("N0");
        mReplacementTable["absAmountx1"] = (absBuffAmount * 1).ToString("N0");
        mReplacementTable["absAmountx10"] = (absBuffAmount * 10).ToString("N0");
        mReplacementTable["absAmountx100"] = (absBuffAmount * 100).ToString("N0");

        // Returns the raw compound value which doesn't do any absolute value operation and use that.
        mReplacementTable["compound"] = compoundBuff.ToString("N0");
        mReplacementTable["compoundx1"] = (compoundBuff * 1).ToString("N0");
        mReplacementTable["compoundx10"] = (compoundBuff * 10).ToString("N0");
        mReplacementTable["compoundx100"] = (compoundBuff * 100).ToString("N0");

        // Returns the absolute compound value which will do an absolute value operation onto the compound values.
        mReplacementTable["absCompound"] = absCompoundBuff.ToString("N0");
        mReplacementTable["absCompoundx1"] = (absCompoundBuff * 1).ToString("N0");
        mReplacementTable["absCompoundx10"] = (absCompoundBuff * 10).ToString("N0");
        mReplacementTable["absCompoundx100"] = (absCompoundBuff * 100).ToString("N0");

        mReplacementTable["absAmountd1"] = absBuffAmount.ToString("0.0");
        mReplacementTable["absAmountd2"] = absBuffAmount.ToString("0.00");

        mReplacementTable["amountd1"] = buffAmount.ToString("0.0");
        mReplacementTable["amountd2"] = buffAmount.ToString("0.00");

        // Setup Ability Description Scaler
        mScalerTable["scalerBird"] = buffAmount;
        mScalerTable["scalerDog"] = buffAmount;
        mScalerTable["scalerReptile"] = buffAmount;
        mScalerTable["scalerVermin"] = buffAmount;
        mScalerTable["scalerRacoon"] = buffAmount;
        mScalerTable["ScalerGroupCanine"] = buffAmount;

        if (catUI != null)
        {
            // "current" is only set for a slotted cat. "max" is the level cap for the displayed
            // tier.
            mReplacementTable["current"] = catUI.Level.ToString();
        }

        mReplacementTable["max"] = controller.Instance.data.maxLevelForStar[Stars - 1].ToString();
        mReplacementTable["numCats"] = controller.Instance.data.supportCount.ToString();
    }

    /// <summary>
    /// Dispatches "opened_cat_card", destroys the GameObject outright when no Handle exists, and
    /// then calls AnimateAndClose in either case.
    /// </summary>
    public void CloseCard()
    {
        KoEvents.DispatchEvent("opened_cat_card");
        if (Handle == null) { Destroy(gameObject); }
        AnimateAndClose();
    }
}
