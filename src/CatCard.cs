/*
 * Drives a Unity card panel that shows one cat's name, rarity, stats, selected star tier, bonuses
 * and abilities, plus an animated prefab of the cat spawned under the `cat` image. Initialize and
 * RebuildCard store the cat and its optional on-field UI handle, call ChangeStars to set
 * `starTabOpen` and run the text-only refresh RebuildCardSpineSafe, then start BuildCard, which
 * repeats that refresh and, one frame after destroying the old prefab, instantiates, positions,
 * scales and animates a new one. `starTabOpen` (read through StarTab) is shared state that decides
 * which tier every count, stat, bonus and ability reflects. Event listeners hide or show the cat
 * model as other popups appear, and button handlers favourite, equip, eject or promote the cat.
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

/// <summary>
/// Registers itself as an IEventListener in Initialize so popup spawn, popup close and buff-popup
/// close events can toggle the spawned cat model's visibility.
/// </summary>
public class CatCard : KoBaseMonoBehaviour, IEventListener {

    /// <summary>
    /// Dispatched by ClickFavorite with the cat's actorID after it is added to the favourites list.
    /// </summary>
    public const string CAT_FAVOURITED = "catFavourited";
    /// <summary>
    /// Dispatched by ClickFavorite with the cat's actorID after it is removed from the favourites
    /// list.
    /// </summary>
    public const string CAT_UNFAVOURITED = "catUnfavourited";
    /// <summary>
    /// Event name TurnOnCat is registered for; OpenBuffs hides the cat model, and this event brings
    /// it back.
    /// </summary>
    public const string close_buff_popup = "CLOSE_BUFF_POPUP";
    /// <summary>
    /// Tweak id passed to both GOTweaker calls in BuildCard, so the layer change and the idle
    /// animation are tracked under the same id.
    /// </summary>
    private const int tweakID_Card = 29;

    [SerializeField]
    private Image cat;
    /// <summary>
    /// Texture found by CatPrefabLoader in BuildCard and put on the prefab's shared material;
    /// DestroyCat unloads it unless the cat is on the battlefield or the summon tab is open.
    /// </summary>
    private Texture2D catSpineTexture;

    [Header("Colored Objects")]
    [SerializeField]
    private Image frameWHeader;
    [SerializeField]
    private Image frameWOHeader;
    [SerializeField]
    private Image abilityTabSwitch;
    [SerializeField]
    private Image buffTabSwitch;
    [SerializeField]
    private Image dividerBar;
    [SerializeField]
    private Image catGradient;
    [SerializeField]
    private Image rarityGradient;
    [SerializeField]
    private Image catBackground;

    [Header("Cat Info")]
    [SerializeField]
    private Text catName;
    [SerializeField]
    private Text catLevel;
    [SerializeField]
    private Image factionImage;
    [SerializeField]
    private Image type;
    [SerializeField]
    private Text rarity;
    [SerializeField]
    private Text dps;
    [SerializeField]
    private Text attackSpeed;
    [SerializeField]
    private Text hp;
    [SerializeField]
    private Text crit;
    /// <summary>
    /// The first `starTabOpen` entries are activated in both refresh coroutines; the rest are
    /// hidden.
    /// </summary>
    [SerializeField]
    private GameObject[] stars;
    /// <summary>
    /// Only the entry for the tier above the selected one (capped at 5) is active; ChangeStars
    /// drives this.
    /// </summary>
    [SerializeField]
    private GameObject[] nextStars;
    /// <summary>
    /// Only the entry for the tier below the selected one (floored at 1) is active; ChangeStars
    /// drives this.
    /// </summary>
    [SerializeField]
    private GameObject[] prevStars;
    [SerializeField]
    private Image nextArrow;
    [SerializeField]
    private Image prevArrow;
    [SerializeField]
    private Image heart;
    [SerializeField]
    private Text catCount;
    [SerializeField]
    private GameObject catCountBanner;

    [Header("Tabs")]
    [SerializeField]
    private GameObject abilityTab;
    [SerializeField]
    private GameObject buffTab;
    [SerializeField]
    private GameObject abilityContainer;
    [SerializeField]
    private GameObject abilityQVContainer;
    [SerializeField]
    private GameObject buffContainer;

    [Header("Sprites")]
    [SerializeField]
    private Sprite heartInactive;
    [SerializeField]
    private Sprite heartActive;
    [SerializeField]
    private Sprite hardCurrency;
    [SerializeField]
    private Sprite mediaAvailable;
    /// <summary>
    /// Images under `cardRoot` that keep their material when the card swaps every other image to
    /// `bwMaterial` or `defaultMaterial`.
    /// </summary>
    [SerializeField]
    private List<Image> ignoreDesaturationImages;

    [Header("State Components")]
    [SerializeField]
    private GameObject bottomRoot;
    [SerializeField]
    private GameObject topSpacer;
    [SerializeField]
    private GameObject mergeButtons;
    [SerializeField]
    private Button abilityTabButton;
    [SerializeField]
    private Button buffTabButton;
    [SerializeField]
    private Button hireButton;
    [SerializeField]
    private Button ejectButton;
    [SerializeField]
    private Button promoteButton;
    [SerializeField]
    private Image ejectButtonPriceImage;
    [SerializeField]
    private Text ejectButtonPriceText;
    [SerializeField]
    private GameObject caturdayButton;
    [SerializeField]
    private Button increaseButton;
    [SerializeField]
    private Button decreaseButton;
    [SerializeField]
    private Image increaseButtonSprite;
    [SerializeField]
    private Image decreaseButtonSprite;

    [Header("Entries")]
    [SerializeField]
    private GameObject buffEntry;
    [SerializeField]
    private GameObject abilityEntry;
    [SerializeField]
    private GameObject abilityQVEntry;

    [Header("CatCard Sliding Objects")]
    public GameObject cardRoot;
    public GameObject catAnimMiddle;
    public Material catCardMaterial;
    public Material bwMaterial;
    public Material defaultMaterial;
    /// <summary>
    /// Both DragResizeCat (through the y of its first grandchild) and Snap (which resets it to the
    /// top) read from this scroll view.
    /// </summary>
    public ScrollRect cardScrollRect;

    private CatInstance catInstance;
    /// <summary>
    /// Non-null when the card was opened for a cat already placed; it decides hire versus eject
    /// buttons, whether live stats are shown, and whether bonuses can be marked owned.
    /// </summary>
    private ICatUI catUI;
    /// <summary>
    /// Set through InPromote; it chooses between opening the merge popup and merging directly in
    /// ClickPromote, and limits when live catUI stats are used.
    /// </summary>
    private bool promote;
    /// <summary>
    /// Slot the card acts on; CatSlotID.Null means none, and EquipCat then tries the first free
    /// slot.
    /// </summary>
    private CatSlotID currentSlot;
    /// <summary>
    /// The instantiated cat prefab, or null; DestroyCat is the only place it is released.
    /// </summary>
    private GameObject gObject;
    /// <summary>
    /// Last saturation state applied to the prefab's skeleton; SetDesaturated skips work when asked
    /// for the state it already holds.
    /// </summary>
    private bool mDesaturated;
    /// <summary>
    /// Cached result of IsCatInBattlefield, read by DestroyCat to decide whether the spine texture
    /// may be unloaded.
    /// </summary>
    private bool isActiveInBattlefield;
    private CatabasePanel catabase;
    /// <summary>
    /// Final uniform scale of the `cat` transform, computed anew on each DragResizeCat call.
    /// </summary>
    private float scrollScale;
    /// <summary>
    /// A value of -1 means the size range over all cats has not been computed yet; FindRangeOfSizes
    /// fills both bounds on first use.
    /// </summary>
    private float largestSize = -1f;
    private float smallestSize = -1f;
    /// <summary>
    /// Currently selected star tier, normally kept within 1–5 by ChangeStars callers; most readers
    /// go through StarTab.
    /// </summary>
    private int starTabOpen = 1;
    /// <summary>
    /// Entry pools that grow as needed and are reused across rebuilds; extra entries are hidden
    /// rather than destroyed.
    /// </summary>
    private List<CatCardBuffEntry> buffs = new List<CatCardBuffEntry>();
    private List<CatCardAbility> abilities = new List<CatCardAbility>();
    /// <summary>
    /// Parallel to `abilities`: index i in both lists belongs to the same ability, which
    /// FillAbilities relies on.
    /// </summary>
    private List<CatCardAbility> abilitiesQV = new List<CatCardAbility>();
    /// <summary>
    /// Token tables refilled by InitializeReplacement for each ability and handed to Translate;
    /// keys not rewritten keep their previous value.
    /// </summary>
    private Dictionary<string, string> mReplacementTable = new Dictionary<string, string>();
    private Dictionary<string, double> mScalerTable = new Dictionary<string, double>();

    /// <summary>
    /// Clamps the tier to at least 1, so a stored 0 reads as 1 and array indexes such as StarTab -
    /// 1 stay non-negative.
    /// </summary>
    public int StarTab { get { return Mathf.Max(starTabOpen, 1); } }

    public CatInstance Cat { get { return catInstance; } }
    public bool InPromote { set { promote = value; } }
    /// <summary>
    /// Assigning a panel shows the bottom section and hides the owned-count banner only when the
    /// panel's last sorting is the in-battle list; the value must be non-null because its sorting
    /// is read.
    /// </summary>
    public CatabasePanel Catabase {
        get { return catabase; }
        set {
            catabase = value;
            bottomRoot.SetActive(true);
            ChangeOwnedBannerState(catabase.LastViewedSorting != (int)CatabasePanel.ListSortType.inBattle);
        }
    }
    /// <summary>
    /// When true, ejecting costs watching an ad rather than hard currency; it needs a ready ad and
    /// some network reachability.
    /// </summary>
    public bool IsEjectCostAds { get { return KoSingletonManager<CatAds>.Get.IsAdReady && Application.internetReachability != NetworkReachability.NotReachable; } }
    /// <summary>
    /// False until the CatAds singleton exists and the core tutorial is done; after that, an
    /// available ad is enough, otherwise the player must afford the `ejectCostHC` hard-currency
    /// price.
    /// </summary>
    public bool CanEjectCat {
        get {
            var canEject = false;
            if(KoSingletonManager<CatAds>.Exists && CatDialogueManager.Get.IsCoreTutorialComplete) {
                if(IsEjectCostAds) {
                    canEject = true;
                }
                else {
                    canEject = KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC"));
                }
            }
            return canEject;
        }
    }
    /// <summary>
    /// ChangeStars runs before BuildCard so `starTabOpen` is set before the build reads it; both
    /// coroutines write the same UI fields, and the prefab work happens only in BuildCard.
    /// </summary>
    public void Initialize(CatInstance catI, ICatUI catU, int state = 0, CatSlotID slot = CatSlotID.Null) {
        KoEvents.RegisterEventListener(close_buff_popup, this, TurnOnCat);
        KoEvents.RegisterEventListener("uiEntitySpawned", this, PopupCat);
        KoEvents.RegisterEventListener("uiEntityTerminated", this, PopupCat);

        catInstance = catI;
        catUI = catU;
        currentSlot = slot;

        // Starts on the cat's boosted star count, or tier 1 when no cat is given.
        ChangeStars(catInstance != null ? catInstance.NumberOfBoostedStars : 1);

        StartCoroutine(BuildCard());

        abilityContainer.SetActive(true);
        buffContainer.SetActive(true);

        // The eject button is optional in some layouts, so its setup is skipped when unassigned.
        if(ejectButton) {
            var canEject = CanEjectCat;
            ejectButton.interactable = canEject;

            // Ad-paid ejects show the media icon with no price; otherwise the hard-currency icon
            // and the `ejectCostHC` amount are shown.
            ejectButtonPriceImage.sprite = IsEjectCostAds ? mediaAvailable : hardCurrency;
            ejectButtonPriceText.text = IsEjectCostAds ? string.Empty : KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC").ToString();

            if(ejectButton.targetGraphic) {
                KoImageTools.SaturateSprite(ejectButton.targetGraphic, canEject);
            }

            // Applied after the affordability styling so that an unfinished tutorial always wins,
            // leaving the button disabled and greyed.
            if(!CatDialogueManager.Get.IsCoreTutorialComplete) {
                ejectButton.interactable = false;
                KoImageTools.SaturateSprite(ejectButton.targetGraphic, false);
            }
        }
    }

    private void TurnOnCat(EventParamsInfo epi) {
        cat.gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts spawned popups, leaving out the card itself and the summon and catabase tabs, and
    /// hides the model while any other popup remains; for example, with the card and catabase
    /// spawned and a popup count of 2, 2 − 2 = 0, so the cat stays visible.
    /// </summary>
    private void PopupCat(EventParamsInfo epi) {
        int toIgnore = 0;
        if(KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_popup_cat_card"))
            toIgnore++;
        if(KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_tab_summon"))
            toIgnore++;
        if(KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_tab_catabase"))
            toIgnore++;
        if(KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetSpawnedEntityCount(UIEntityType.Popup) - toIgnore > 0) {
            cat.gameObject.SetActive(false);
        }
        else {
            cat.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the Caturday popup for this cat's data.
    /// </summary>
    public void ShowInCaturday() {
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_caturdays", catInstance.data);

    }

    /// <summary>
    /// Unlike Initialize, falls back to tier 1 when the cat has zero boosted stars as well as when
    /// it is null.
    /// </summary>
    public void RebuildCard(CatInstance catI, ICatUI catU = null) {
        catInstance = catI;
        catUI = catU;
        // The old prefab is destroyed right away here, and BuildCard destroys it again before
        // spawning the new one.
        DestroyCat();
        ChangeStars(catInstance != null && catInstance.NumberOfBoostedStars > 0 ? catInstance.NumberOfBoostedStars : 1);
        StartCoroutine(BuildCard());
    }

    public void RebuildCard() {
        DestroyCat();
        ChangeStars(catInstance != null && catInstance.NumberOfBoostedStars > 0 ? catInstance.NumberOfBoostedStars : 1);
        StartCoroutine(BuildCard());
    }

    protected override void OnDestroy() {
        DestroyCat();
        base.OnDestroy();
    }

    /// <summary>
    /// Resets desaturation before destroying so `mDesaturated` goes back to false; otherwise the
    /// next prefab's SetDesaturated(true) would be skipped as a no-op and the new model would stay
    /// in colour.
    /// </summary>
    private void DestroyCat() {
        if(gObject) {
            SetDesaturated(false);
            GOTweaker.ForgetAbout(gObject);
            Destroy(gObject);
            gObject = null;
            // The texture is unloaded only when the cat is not on the battlefield and the summon
            // tab is not open.
            if (isActiveInBattlefield == false && !KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_tab_summon"))
            {
                Resources.UnloadAsset(catSpineTexture);
            }
        }
    }

    /// <summary>
    /// Needs a spawned prefab; the flag is inverted because SaturateSkeletonMaterial takes
    /// "saturated", not "desaturated".
    /// </summary>
    public void SetDesaturated(bool desaturated) {
        if(desaturated != mDesaturated && gObject != null) {
            var mr = gObject.GetComponentInChildren<MeshRenderer>();
            mr.SaturateSkeletonMaterial(!desaturated);
            mDesaturated = desaturated;
        }
    }
    /// <summary>
    /// Text and state refresh used by ChangeStars; it never spawns a prefab, only rescales and
    /// re-saturates an existing one, and because its one yield is at the end, the whole body runs
    /// at once when started.
    /// </summary>
    IEnumerator RebuildCardSpineSafe()
    {
        catName.text = CatLocalizationManager.Get.Translate(catInstance.data.name);
        CatabasePanel.ChangeIcon(catInstance.data.FindTypeTrait(), catInstance.data.defaultRarity, type);
        rarity.text = GetRarity(catInstance).ToUpper();

        CalulateStats();

        var starCount = starTabOpen;
        if(catabase == null) {
            ChangeOwnedBannerState(false);
        }

        for(var i = 0; i < stars.Length; i++) {
            stars[i].SetActive(i < starCount);
        }

        // These two counts differ only in the second GetCatCount flag; `ownedCat` drives the
        // banner, image greying and hire button, while `hasCat` drives the skeleton greying.
        var ownedCat = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID, false, true, StarTab);
        catCount.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_buy_amount", new Dictionary<string, string> { { "amount", ownedCat.ToString() } });

        var hasCat = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID, true, true, StarTab);

        // With the promote button hidden, the model is greyed when `hasCat` is 0; with it shown,
        // the model is greyed when the cat cannot merge to the selected tier.
        var desat = !promoteButton.gameObject.activeSelf ? hasCat == 0 : !CatabasePanel.CanMergeToLevel(catInstance.data, StarTab);


        // Same rule as the skeleton but using `ownedCat`, so the card images and the model can
        // differ in saturation.
        if(!promoteButton.gameObject.activeSelf ? ownedCat == 0 : !CatabasePanel.CanMergeToLevel(catInstance.data, StarTab)) {
            var images = cardRoot.GetComponentsInChildren<Image>();
            for(int i = 0; i < images.Length; i++) {
                if(!ignoreDesaturationImages.Contains(images[i])) {
                    images[i].material = bwMaterial;
                }
            }
        }
        else {
            var images = cardRoot.GetComponentsInChildren<Image>();
            for(int i = 0; i < images.Length; i++) {
                if(!ignoreDesaturationImages.Contains(images[i])) {
                    images[i].material = defaultMaterial;
                }
            }
        }
        // The heart is visible when any copy is counted or when the card belongs to a placed cat.
        heart.gameObject.SetActive(hasCat > 0 || ownedCat > 0 || catUI != null);
        heart.sprite = KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;

        // GetFactionIcon returns null for some factions (e.g. Military); the common faction icon
        // is then used instead.
        var factIcon = GetFactionIcon(catInstance.data);

        if(factIcon != null) {
            factionImage.sprite = factIcon;
        }
        else {
            factionImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }

        ChangeButtonState();

        // Hiring requires an owned copy at this tier, a chosen slot, an active quest instance, a
        // current quest, and that quest allowing this cat.
        var hireActive = ownedCat > 0 && ((currentSlot != CatSlotID.Null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null));
        hireActive &= KoSingletonManager<CatQuestManager>.Get.CurrentQuest && KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.CanCatParticipateInQuest(Cat);
        // The promote button is greyed and disabled together whenever the cat cannot merge to
        // `starTabOpen`.
        KoImageTools.SaturateSprite(promoteButton.image, CatabasePanel.CanMergeToLevel(Cat.data, starTabOpen));
        promoteButton.interactable = CatabasePanel.CanMergeToLevel(Cat.data, starTabOpen);
        ColorImages();
        FillBuffs();
        FillAbilities();
        isActiveInBattlefield = IsCatInBattlefield();

        // Resets scale with z = 0; DragResizeCat recomputes the real scale in BuildCard.
        cat.gameObject.transform.localScale = new Vector3(1f, 1f, 0f);
        SetDesaturated(desat);
        Snap();
        KoImageTools.SaturateSprite(hireButton.image, hireActive);
        hireButton.interactable = hireActive;
        yield return null;
    }
    /// <summary>
    /// First half mirrors RebuildCardSpineSafe; after DestroyCat it yields a frame, then spawns,
    /// places, scales, textures and animates the new prefab.
    /// </summary>
    IEnumerator BuildCard()
    {
        catName.text = CatLocalizationManager.Get.Translate(catInstance.data.name);
        CatabasePanel.ChangeIcon(catInstance.data.FindTypeTrait(), catInstance.data.defaultRarity, type);
        rarity.text = GetRarity(catInstance).ToUpper();

        CalulateStats();

        if(catabase == null) {
            ChangeOwnedBannerState(false);
        }

        // Shown only on a Caturday, for a cat purchasable then, when the player owns no copy.
        if(caturdayButton) {
            caturdayButton.SetActive(TabShop.IsCaturday && catInstance.data.IsPurchasableOnCaturdays() && KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID) == 0);
        }

        var starCount = starTabOpen;

        for(var i = 0; i < stars.Length; i++) {
            stars[i].SetActive(i < starCount);
        }

        var ownedCat = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID, false, true, StarTab);
        catCount.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_buy_amount", new Dictionary<string, string> { { "amount", ownedCat.ToString() } });

        var hasCat = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID, true, true, StarTab);

        var canMerge = CatabasePanel.CanMergeToLevel(catInstance.data, StarTab);
        var desat = !promoteButton.gameObject.activeSelf ? hasCat == 0 : !canMerge;

        // Image greying here shares the `desat` rule used for the skeleton, unlike
        // RebuildCardSpineSafe.
        if(desat) {
            var images = cardRoot.GetComponentsInChildren<Image>();
            for(int i = 0; i < images.Length; i++) {
                if(!ignoreDesaturationImages.Contains(images[i])) {
                    images[i].material = bwMaterial;
                }
            }
        }
        else {
            var images = cardRoot.GetComponentsInChildren<Image>();
            for(int i = 0; i < images.Length; i++) {
                if(!ignoreDesaturationImages.Contains(images[i])) {
                    images[i].material = defaultMaterial;
                }
            }
        }

        heart.gameObject.SetActive(hasCat > 0 || ownedCat > 0 || catUI != null);
        heart.sprite = KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;

        var factIcon = GetFactionIcon(catInstance.data);

        if(factIcon != null) {
            factionImage.sprite = factIcon;
        }
        else {
            factionImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }

        ColorImages();
        FillBuffs();
        FillAbilities();
        ChangeButtonState();

        var hireActive = ownedCat > 0 && ((currentSlot != CatSlotID.Null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null));
        hireActive &= KoSingletonManager<CatQuestManager>.Get.CurrentQuest && KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.CanCatParticipateInQuest(Cat);
        KoImageTools.SaturateSprite(promoteButton.image, CatabasePanel.CanMergeToLevel(Cat.data, starTabOpen));
        promoteButton.interactable = CatabasePanel.CanMergeToLevel(Cat.data, starTabOpen);
        KoImageTools.SaturateSprite(hireButton.image, hireActive);
        hireButton.interactable = hireActive;
        isActiveInBattlefield = IsCatInBattlefield();

        // Unity's Destroy takes effect at the end of the frame, so the yield below lets the old
        // prefab go before the new one is parented.
        DestroyCat();

        yield return null;

        // Recomputed after the yield so a tier change made during that frame is reflected in the
        // prefab's saturation.
        canMerge = CatabasePanel.CanMergeToLevel(catInstance.data, StarTab);
        desat = !promoteButton.gameObject.activeSelf ? hasCat == 0 : !canMerge;

        cat.gameObject.transform.localScale = new Vector3(1f, 1f, 0f);

        gObject = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catInstance.data.actorID.ToString()), cat.transform.position, Quaternion.identity);

        gObject.transform.localScale = Vector3.one;
        // World position is kept while parenting so the prefab stays where it was instantiated, at
        // the `cat` image's position.
        gObject.transform.SetParent(cat.transform, true);

        // Lifts the model by its bottom bound: with boundsBottom −0.5 and the default boundScale
        // of 45, local y = 0.5 × 45 = 22.5.
        gObject.transform.localPosition = new Vector3(0f, -catInstance.data.boundsBottom * QuickTuner.Get("boundScale", 45f), 0f);

        SetDesaturated(desat);

        DragResizeCat();

        // Swaps in the resolved spine texture one frame later, checking the renderer again in case
        // it was destroyed while waiting.
        var mr = gObject.GetComponentInChildren<MeshRenderer>();
        if(mr && mr.material) {
            catSpineTexture = CatPrefabLoader.GetCatTexturePath(catInstance.data, mr.sharedMaterial.mainTexture.name);
            yield return null;
            if(catSpineTexture && mr != null) {
                mr.sharedMaterial.mainTexture = catSpineTexture;
            }
        }

        // Moves the prefab to the Popups layer and starts a looping Idle animation, both under
        // `tweakID_Card`.
        if(gObject) {
            GOTweaker tweeker = GOTweaker.ChangeLayerInSeconds(gObject, 0f, "Popups", 1, tweakID_Card);
            tweeker.TriggerAnimInSeconds(0f, "Idle", true, null, null, 0f, false, tweakID_Card);
        }
        Snap();
    }

    /// <summary>
    /// Matches by actorID, so any placed cat of the same kind counts; the field is set here only on
    /// a match, but callers assign the return value anyway.
    /// </summary>
    private bool IsCatInBattlefield()
    {
        for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; i++)
        {
            if (KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data.actorID == catInstance.data.actorID)
            {
                isActiveInBattlefield = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills level, HP, DPS, crit and attack speed; placed cats show current/max level and total
    /// health, while others show the tier's maximum level and unmodified health.
    /// </summary>
    private void CalulateStats() {
        var dpsValue = 0.0;
        var critValue = catInstance.data.critMultiplier;

        if(catInstance.tickerSave != null) {
            // Level plus extra levels, capped to MaxLevel when above the cap for the boosted star
            // count: 40 + 15 = 55 over a cap of 50 shows MaxLevel.
            var currLevel = catInstance.tickerSave.level + catInstance.tickerSave.extraLevels;
            // Indexes with NumberOfBoostedStars − 1, so a placed cat needs at least one boosted
            // star.
            if(currLevel > catInstance.tickerSave.catInstance.data.maxLevelForStar[catInstance.NumberOfBoostedStars - 1]) {
                currLevel = catInstance.MaxLevel;
            }

            catLevel.text = CatLocalizationManager.Get.Translate("ui_level_progress_cat_card", new Dictionary<string, string> { 
                { "current", CatLocalizationManager.Get.FormatNumber(currLevel, "N0")},
                { "max", CatLocalizationManager.Get.FormatNumber(catInstance.MaxLevel, "N0")}
            });
            if(hp)
                hp.text = catInstance.TotalHealth.ToString("F0");
        }
        else {
            // Shows the cap for the selected tier: StarTab 3 reads maxLevelForStar[2].
            if(promote) {
                catLevel.text = CatLocalizationManager.Get.Translate("cat_card_max", new Dictionary<string, string> { 
                    { "amount", CatLocalizationManager.Get.FormatNumber(catInstance.data.maxLevelForStar[Mathf.Max(StarTab - 1, 0)], "N0")}
                });
            }
            else {
                catLevel.text = CatLocalizationManager.Get.Translate("cat_card_max", new Dictionary<string, string> { 
                    { "amount", CatLocalizationManager.Get.FormatNumber(catInstance.data.maxLevelForStar[Mathf.Max(StarTab - 1, 0)], "N0")}
                });
            }
            if(hp)
                hp.text = catInstance.data.GetUnmodifiedHealth(Mathf.Max(starTabOpen, 0)).ToString("f0");
        }

        // Live catUI values are used unless promoting to a tier other than the placed cat's; crit
        // is then a ratio, e.g. 300 crit / 100 normal damage shows "3.00".
        if(catUI != null) {
            if(!promote || (catUI != null && catUI.Stars == starTabOpen)) {
                dpsValue = catUI.NormalDPS;
                critValue = catUI.CritDamage/catUI.NormalDamage;
            }
            else {
                dpsValue = catInstance.data.InitialNormalDPS(Mathf.Max(starTabOpen, 1));
                critValue = catInstance.data.damageMultiplier;
            }
        }
        else {
            dpsValue = catInstance.data.InitialNormalDPS(Mathf.Max(starTabOpen, 1));
            critValue = catInstance.data.damageMultiplier;
        }
        if(dpsValue == 0) {
            Debug.LogError("cat damage is 0 for cat with ID" + catInstance.data.actorID);
        }

        var attkDelay = catInstance.data.attackDelay;

        var attackSpeedStr = "";

        // Maps attack delay to a label: for example 2.0 is fast, 3.0 medium, 5.0 slow and 7.0 very
        // slow.
        if(attkDelay < 2.26f) {
            attackSpeedStr = CatLocalizationManager.Get.Translate("ui_card_fast");
        }
        else if(attkDelay > 2.26 && attkDelay < 3.75f) {
            attackSpeedStr = CatLocalizationManager.Get.Translate("ui_card_med");
        }
        else if(attkDelay > 3.76f && attkDelay < 6f) {
            attackSpeedStr = CatLocalizationManager.Get.Translate("ui_card_slow");
        }
        else if(attkDelay > 6f) {
            attackSpeedStr = CatLocalizationManager.Get.Translate("ui_card_very_slow");
        }
        var friendlynumber = new FriendlyNum(false);

        if(crit) {
            // The "#.00" format keeps two decimals and drops a leading zero: 2.5 becomes "2.50"
            // and 0.5 becomes ".50".
            crit.text = critValue.ToString("#.00");
        }
        if(attackSpeed) {
            attackSpeed.text = attackSpeedStr;
        }
        if(dps) {
            dps.text = friendlynumber.CreateString(dpsValue);
        }
    }

    /// <summary>
    /// Tints frames, tab switches, divider, rarity gradient and each pooled buff's level text with
    /// the rarity colour; the cat gradient and background use their own colours from the data.
    /// </summary>
    private void ColorImages() {
        Color32 color = catInstance.data.rarityColor;
        frameWHeader.color = color;
        frameWHeader.color = color;
        frameWOHeader.color = color;

        abilityTabSwitch.color = color;
        buffTabSwitch.color = color;
        dividerBar.color = color;

        catGradient.color = catInstance.data.gradientColor;
        catBackground.color = catInstance.data.backgroundColor;

        rarityGradient.color = color;

        // Only entries already in the pool are tinted; FillBuffs runs after this call.
        for(int i = 0; i < buffs.Count; i++) {
            buffs[i].level.color = color;
        }
    }

    /// <summary>
    /// Scales the cat model by scroll position and by its size relative to all cats, so small and
    /// large cats end up within the configured on-card size range.
    /// </summary>
    public void DragResizeCat() {
        var yPos = cardScrollRect.transform.GetChild(0).GetChild(0).localPosition.y;
        const float initalY = 62f;
        const float finalY = 433f;

        // Maps the content y from 62 (1) down to 433 (0): y = 247.5 gives (247.5 − 433) / (62 −
        // 433) = 0.5, clamped to 0–1.
        var progress = (yPos - finalY) / (initalY - finalY);

        scrollScale = Mathf.Clamp01(progress);
     
        var currentSize = catInstance.data.boundsTop - catInstance.data.boundsBottom;

        if(smallestSize < 0 || largestSize < 0) {
            FindRangeOfSizes();
        }

        // This cat's height normalised over all cats: 0 for the smallest, 1 for the largest.
        var newSize = (currentSize - smallestSize) / (largestSize - smallestSize);
        var maxSize = KoSingletonManager<StaticVariables>.Get.GetFloat("catCardLargestCatSize");
        var minSize = KoSingletonManager<StaticVariables>.Get.GetFloat("catCardSmallestCatSize");

        //Adjust cat sizes for wider resolutions
        var screenProportion = (float)Screen.width / (float)Screen.height;
        // Widens both limits by the aspect ratio against 16:9; a 2:1 screen multiplies them by 2 /
        // 1.778 ≈ 1.125.
        maxSize *= (screenProportion / (16f / 9f));
        minSize *= (screenProportion / (16f / 9f));

        var lerp = minSize + newSize * (maxSize - minSize);
        // The target size is divided by the cat's own height so the final scale brings it to that
        // size, then multiplied by scroll progress.
        scrollScale *= lerp * catInstance.data.catCardScale / currentSize;

        cat.gameObject.transform.localScale = new Vector3(scrollScale, scrollScale, 0f);

        // The model object is re-enabled only when the `cat` Image component is enabled.
        if(cat.enabled) {
            cat.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Scans every cat definition once and keeps the min and max of boundsTop − boundsBottom for
    /// DragResizeCat's normalisation.
    /// </summary>
    void FindRangeOfSizes() {
        var cats = KoSingletonManager<CharacterManager>.Get.GetAllCatData();
        largestSize = float.MinValue;
        smallestSize = float.MaxValue;

        for(int i = 0; i < cats.Count; i++) {
            var data = cats[i];
            var currentSize = data.boundsTop - data.boundsBottom;
            if(currentSize > largestSize) {
                largestSize = currentSize;
            }
            if(currentSize < smallestSize) {
                smallestSize = currentSize;
            }

            largestSize = Mathf.Max(largestSize, currentSize);
            smallestSize = Mathf.Min(smallestSize, currentSize);
        }
    }

    public void SnapToTop() {
    }

    /// <summary>
    /// A normalised position of 1 puts the scroll view at its top.
    /// </summary>
    public void Snap() {
        cardScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// One pooled entry per bonus, created on demand; bonuses count as owned only for a placed cat
    /// viewed at its own tier, and pooled entries beyond the bonus count, or for bonuses above
    /// MaxLevel, are hidden.
    /// </summary>
    void FillBuffs() {
        for(int i = 0; i < catInstance.data.bonuses.Count; i++) {
            CatCardBuffEntry be = null;
            if(i < buffs.Count) {
                be = buffs[i];
            }
            else {
                GameObject obj = (GameObject)Instantiate(buffEntry, Vector3.zero, Quaternion.identity);
                obj.transform.SetParent(buffContainer.transform);
                obj.transform.localScale = Vector3.one;
                obj.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                be = obj.GetComponent<CatCardBuffEntry>();
                buffs.Add(be);
            }

            var owned = false;
            if(catUI != null && catUI.Stars == StarTab) {
                owned = catInstance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned;
            }
            be.SetData(catInstance.data.bonuses[i], owned);
        }

        for(int i = 0; i < buffs.Count; i++) {
            if(catInstance.data.bonuses.Count > i) {
                buffs[i].gameObject.SetActive(catInstance.data.bonuses[i].level <= catInstance.MaxLevel);
            }
            else {
                buffs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Creates a main entry and a quick-view entry per ability in lockstep, fills the text from the
    /// token tables, then shows only abilities with a non-zero value at the tier, greyed by the
    /// same rule as the model.
    /// </summary>
    void FillAbilities() {
        for(int i = 0; i < catInstance.data.catBuffs.Count; i++) {
            CatCardAbility a = null;
            CatCardAbility b = null;
            if(i < abilities.Count) {
                a = abilities[i];
                b = abilitiesQV[i];
            }
            else {
                GameObject obj = (GameObject)Instantiate(abilityEntry, Vector3.zero, Quaternion.identity);
                obj.transform.SetParent(abilityContainer.transform);
                obj.transform.localScale = Vector3.one;
                obj.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                a = obj.GetComponent<CatCardAbility>();
                abilities.Add(a);

                GameObject obj2 = (GameObject)Instantiate(abilityQVEntry, Vector3.zero, Quaternion.identity);
                obj2.transform.SetParent(abilityQVContainer.transform);
                obj2.transform.localScale = Vector3.one;
                obj2.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                b = obj2.GetComponent<CatCardAbility>();
                abilitiesQV.Add(b);

            }

            // Must run before each Translate so the tokens hold this ability's values at StarTab.
            InitializeReplacement(catInstance.data.catBuffs[i]);

            a.abilityDesc.text = CatLocalizationManager.Get.Translate(catInstance.data.catBuffs[i].descriptionLoc, mReplacementTable, mScalerTable);

            a.bg.color = new Color32(catInstance.data.rarityColor.r,catInstance.data.rarityColor.g,catInstance.data.rarityColor.b, 56);

            a.title.text = CatLocalizationManager.Get.Translate(catInstance.data.catBuffs[i].titleLoc, mReplacementTable, mScalerTable);

            // The icon loads even when spriteID is empty; only a non-empty id also sets the
            // quick-view icon.
            a.icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(catInstance.data.catBuffs[i].atlasID, catInstance.data.catBuffs[i].spriteID);

            if(!string.IsNullOrEmpty(catInstance.data.catBuffs[i].spriteID)) {
                var sprite = KoAssetLoader.LoadSpriteFromAtlas(catInstance.data.catBuffs[i].atlasID, catInstance.data.catBuffs[i].spriteID);
                a.icon.sprite = sprite;
                b.icon.sprite = sprite;
            }
        }

        var ownedCat = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catInstance.data.actorID, true, true, StarTab);

        var desat = !promoteButton.gameObject.activeSelf ? ownedCat == 0 : !CatabasePanel.CanMergeToLevel(catInstance.data, StarTab);
        for(int i = 0; i < abilities.Count; i++) {
            var tabIdex = StarTab - 1;
            if (tabIdex < 0)
            {
                tabIdex = 1;
            }

            // An ability is shown when its value at the tier is positive with a non-null level
            // entry, or negative; a zero value hides both its entries.
            if (catInstance.data.catBuffs.Count > i && ((catInstance.data.catBuffs[i].buffValueAtLevel[tabIdex] != null && catInstance.data.catBuffs[i].GetBuffValueByStars(tabIdex) > 0) || catInstance.data.catBuffs[i].GetBuffValueByStars(tabIdex) < 0))
            {
                if (desat)
                {
                    abilities[i].gameObject.GetComponent<Image>().material = bwMaterial;
                    abilities[i].icon.material = bwMaterial;
                    abilitiesQV[i].icon.material = bwMaterial;
                }
                else
                {
                    abilities[i].gameObject.GetComponent<Image>().material = defaultMaterial;
                    abilities[i].icon.material = defaultMaterial;
                    abilitiesQV[i].icon.material = defaultMaterial;
                }
                abilities[i].gameObject.SetActive(true);
                abilitiesQV[i].gameObject.SetActive(true);
            }
            else
            {
                abilities[i].gameObject.SetActive(false);
                abilitiesQV[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds translation tokens from the ability's value at StarTab: with amount 1.25, "amount" is
    /// "1", "amountd2" "1.25", "compound" (amount − 1) 0.25 gives "compoundx100" "25", and
    /// "absAmountx10" "13" (12.5 rounded by N0).
    /// </summary>
    public void InitializeReplacement(CatBuff newBuff) {
        var buff = newBuff;

        var amount = buff.GetBuffValueByStars(StarTab);
        var abs = Math.Abs(amount);

        var compound = amount - 1;
        var absCompound = Math.Abs(compound);

        mReplacementTable["amount"] = amount.ToString("N0" );
        mReplacementTable["amountx1"] = (amount * 1).ToString("N0" );
        mReplacementTable["amountx10"] = (amount * 10).ToString("N0" );
        mReplacementTable["amountx100"] = (amount * 100).ToString("N0" );
        mReplacementTable["absAmount"] = abs.ToString("N0" );
        mReplacementTable["absAmountx1"] = (abs * 1).ToString("N0" );
        mReplacementTable["absAmountx10"] = (abs * 10).ToString("N0" );
        mReplacementTable["absAmountx100"] = (abs * 100).ToString("N0" );
        mReplacementTable["compound"] = compound.ToString("N0" );
        mReplacementTable["compoundx1"] = (compound * 1).ToString("N0" );
        mReplacementTable["compoundx10"] = (compound * 10).ToString("N0" );
        mReplacementTable["compoundx100"] = (compound * 100).ToString("N0" );
        mReplacementTable["absCompound"] = absCompound.ToString("N0" );
        mReplacementTable["absCompoundx1"] = (absCompound * 1).ToString("N0" );
        mReplacementTable["absCompoundx10"] = (absCompound * 10).ToString("N0" );
        mReplacementTable["absCompoundx100"] = (absCompound * 100).ToString("N0");
        mReplacementTable["absAmountd1"] = abs.ToString("0.0");
        mReplacementTable["absAmountd2"] = abs.ToString("0.00");
        mReplacementTable["amountd1"] = amount.ToString("0.0");
        mReplacementTable["amountd2"] = amount.ToString("0.00");
        
        // Every scaler key gets the same raw amount for Translate's numeric substitution.
        mScalerTable["scalerBird"] = amount;
        mScalerTable["scalerDog"] = amount;
        mScalerTable["scalerReptile"] = amount;
        mScalerTable["scalerVermin"] = amount;
        mScalerTable["scalerRacoon"] = amount;
        mScalerTable["ScalerGroupCanine"] = amount;
        
        // "current" is only rewritten for placed cats; otherwise the table keeps whatever value it
        // held before.
        if (catUI != null)
        {
            mReplacementTable["current"] = catUI.Level.ToString();
        }

        // "max" follows the cat's boosted stars, not the selected tier, with the index clamped at
        // 0.
        var starRequirement = Mathf.Max(0, catInstance.NumberOfBoostedStars - 1);
        mReplacementTable["max"] = catInstance.data.maxLevelForStar[starRequirement].ToString();

        mReplacementTable["numCats"] = newBuff.Buff.MaxAffectedCount(catInstance.NumberOfBoostedStars).ToString();
    }

    /// <summary>
    /// Hides the model under the buff popup; the close-popup event handled by TurnOnCat shows it
    /// again.
    /// </summary>
    public void OpenBuffs() {
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_buff", catInstance);
        cat.gameObject.SetActive(false);
    }



    /// <summary>
    /// Both tabs keep the buff container visible; only the abilities tab shows the ability
    /// container, and other values change nothing.
    /// </summary>
    public void ChangeTab(int tab) {
        switch(tab) {
            case 0: //Abilities
                abilityContainer.SetActive(true);
                buffContainer.SetActive(true);
                break;
            case 1: //Buffs
                abilityContainer.SetActive(false);
                buffContainer.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Toggles the cat's actorID in the favourites list, dispatches the matching event, then
    /// redraws the heart from the list.
    /// </summary>
    public void ClickFavorite() {
        if(KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(catInstance.data.actorID)) {
            KoSingletonManager<PlayerInfo>.Get.favoriteCats.Remove(catInstance.data.actorID);
            KoEvents.DispatchEvent(CAT_UNFAVOURITED, catInstance.data.actorID);
        }
        else {
            KoSingletonManager<PlayerInfo>.Get.favoriteCats.Add(catInstance.data.actorID);
            KoEvents.DispatchEvent(CAT_FAVOURITED, catInstance.data.actorID);
        }
        heart.sprite = KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;
    }

    /// <summary>
    /// Sets the tier and refreshes the card, then enables the arrows for 1–5 and shows the
    /// neighbouring tier markers; at tier 1, prevStars[0] shows greyed and nextStars[1] in colour,
    /// and at tier 5, nextStars[4] shows greyed.
    /// </summary>
    public void ChangeStars(int starTab) {
        starTabOpen = starTab;

        StartCoroutine(RebuildCardSpineSafe());

        // Lets the catabase panel rebuild its promote view for the new tier when one is attached.
        if(Catabase) {
            Catabase.RebuildPromote(false);
        }

        increaseButton.interactable = starTab < 5;
        KoImageTools.SaturateSprite(increaseButtonSprite, starTab < 5);
        decreaseButton.interactable = starTab > 1;
        KoImageTools.SaturateSprite(decreaseButtonSprite, starTab > 1);
        KoImageTools.SaturateSprite(prevArrow, starTab > 1);
        KoImageTools.SaturateSprite(nextArrow, starTab < 5);

        for (int i = 1; i <= prevStars.Length; ++i) {
            prevStars[i - 1].SetActive(i == Mathf.Max(starTab - 1, 1));
            if (i == Mathf.Max(starTab - 1, 1)) {
                var starImages = prevStars[i - 1].GetComponentsInChildren<Image>();
                for(var j = 0; j < starImages.Length; j++) {
                    KoImageTools.SaturateSprite(starImages[j], starTab > 1);
                }
            }
        }

        for (int i = 1; i <= nextStars.Length; ++i) {
            nextStars[i - 1].SetActive(i == Mathf.Min(starTab + 1, 5));
            if (i == Mathf.Min(starTab + 1, 5)) {
                var starImages = nextStars[i - 1].GetComponentsInChildren<Image>();
                for(var j = 0; j < starImages.Length; j++) {
                    KoImageTools.SaturateSprite(starImages[j], starTab < 5);
                }
            }
        }
    }

    /// <summary>
    /// Steps up one tier, with no effect at 5.
    /// </summary>
    public void IncreaseStars() {
        var currentStar = starTabOpen;

        if(currentStar < 5) {
            currentStar++;
            ChangeStars(currentStar);
        }
    }

    /// <summary>
    /// Steps down one tier, with no effect at 1.
    /// </summary>
    public void DecreaseStars() {
        var currentStar = starTabOpen;
        if(currentStar > 1) {
            currentStar--;
            ChangeStars(currentStar);
        }
    }

    /// <summary>
    /// Only placed cats (catUI set) can be ejected.
    /// </summary>
    public void EjectCat() {
        if(catUI != null) {
            StartCoroutine(EjectCatConfirm());
        }
    }

    /// <summary>
    /// Asks for confirmation, pays with an ad or hard currency, refuses when the cat is the last
    /// equipped copy of a quest-required kind, ejects through the main game and returns to tab 0; a
    /// dead cat only gets an explanation popup.
    /// </summary>
    protected IEnumerator EjectCatConfirm() {
        var title = CatLocalizationManager.Get.Translate("ui_eject_title");
        var desc = CatLocalizationManager.Get.Translate("ui_eject_description");
        var yes = CatLocalizationManager.Get.Translate("ui_eject");
        
        if(!Cat.IsAlive) {
            title = CatLocalizationManager.Get.Translate("ui_cant_eject_title");
            desc = CatLocalizationManager.Get.Translate("ui_cant_eject_desc");
            yes = CatLocalizationManager.Get.Translate("welcome_okay");
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc, yes);
            yield break;
        }

        var protoID = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno") as IUIPrototype;
        //Yoink the yes/no popup
        var yesNoPopupHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(protoID, title, desc,  yes);

        // Keeps the model hidden every frame while the yes/no popup is alive.
        while(yesNoPopupHandle.isAlive) {
            cat.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
        }

        cat.gameObject.SetActive(true);

        //Verify yes/no response
        var yesNo = yesNoPopupHandle.Entity.GetReturnValue<bool>(0);
        if(yesNo) {
            var spendHardToEject = false;
            var isWaiting = true;
            var isSuccessful = false;

            if(IsEjectCostAds) {
                // The ad callback releases the wait below and records success; ad-paid ejects
                // never spend hard currency.
                KoSingletonManager<CatAds>.Get.ShowAd((successful) => {
                    isSuccessful = successful;
                    isWaiting = false;
                    spendHardToEject = false;
                    KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
                }, GetType().Name);
                yield return new WaitWhile(() => isWaiting);
            }
            else {
                // Success means the price is affordable, and CatEject is then told to spend it.
                spendHardToEject = isSuccessful = KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC"));
            }

            if(isSuccessful) {
                var canTickerEject = true;
                if(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance) {
                    var required = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.RequiredCats();
                    var actorID = catInstance.data.actorID;
                    for(int i = 0; i < required.Count; i++) {
                        if(actorID == required[i]) {
                            var amountEquipped = KoSingletonManager<PlayerInfo>.Get.FindTickerSaveIDAmount(actorID);
                            // Blocked only when exactly one copy of a required kind is equipped.
                            if(amountEquipped == 1) {
                                canTickerEject = false;
                            }
                        }
                    }
                }

                // Prefers the instance's own ticker save and falls back to the one in the current
                // slot; without either, the required-cat popup is shown.
                var tickerSave = catInstance.tickerSave != null ? catInstance.tickerSave : KoSingletonManager<PlayerInfo>.Get.FindTickerSave(currentSlot);
                if(canTickerEject && tickerSave != null)
                {
                    CatInstance removed;
                    KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CatEject(tickerSave.catSlot, true, false, spendHardToEject, out removed);
                }
                else
                {
                    title = CatLocalizationManager.Get.Translate("required_cat_title");
                    desc = CatLocalizationManager.Get.Translate("required_cat_desc");
                    KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc);
                }

                // Runs after any successful payment, whether or not the eject went through.
                KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs(0);
            }
            else {
                cat.gameObject.SetActive(false);
                title = CatLocalizationManager.Get.Translate("adWatch_ttl");
                desc = CatLocalizationManager.Get.Translate("adWatch_body");
                var  popup = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay_medium", title, desc);
                yield return popup;
                cat.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Equips a copy at the selected tier and kind into the chosen or first free slot, respecting
    /// the quest's participation rules and slot limit, and dispatches both equip events.
    /// </summary>
    public void EquipCat() {

        var repl = new Dictionary<string, double>();

        if(KoSingletonManager<CatQuestManager>.Get.CurrentQuest == null || KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.CanCatParticipateInQuest(catInstance)) {
            if(currentSlot == CatSlotID.Null && KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot() != null)
                currentSlot = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot().ID;

            if(currentSlot != CatSlotID.Null) {
                var availableCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(StarTab), new CatActorIDRestriction(catInstance.data.actorID));

                if(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit != null && availableCats.Count > 0) {
                    var tswLimit = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;
                    var tickerCount = KoSingletonManager<PlayerInfo>.Get.GetTickerCount;

                    var found = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);
                    // The slot must be within the quest limit: with a limit of 3, slot 4 shows the
                    // limit popup with "limit" set to 3.
                    if(tswLimit >= (int)currentSlot) {
                        var cat = availableCats[0];
                        found.UseCat(new NewCatData(cat));
                        KoEvents.DispatchEvent("equipped_cat");
                        KoEvents.DispatchEvent("cat_equipped", cat, (int)currentSlot);
                    }
                    else {
                        repl["limit"] = (double)KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;
                        var slotTitle = CatLocalizationManager.Get.Translate("cat_limit_title");
                        var slotBody = CatLocalizationManager.Get.Translate("cat_limit_desc", null, repl);
                        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", slotTitle, slotBody);
                    }
                }
                else if(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null) {
                    // Without a quest the first matching copy is used directly, so at least one
                    // must exist.
                    var found = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);
                    var cat = availableCats[0];

                    found.UseCat(new NewCatData(cat));

                    KoEvents.DispatchEvent("equipped_cat");
                    KoEvents.DispatchEvent("cat_equipped", cat, (int)currentSlot);
                }
                else if(availableCats.Count > 0) {
                    var cat = availableCats[0];
                    var found = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);
                    found.UseCat(new NewCatData(cat));
                    KoEvents.DispatchEvent("equipped_cat");
                    KoEvents.DispatchEvent("cat_equipped", cat, (int)currentSlot);
                }
            }
            else {
                var titleLoc = CatLocalizationManager.Get.Translate("catabase_full_slots_title");
                var descLoc = CatLocalizationManager.Get.Translate("catabase_full_slots_desc");
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", titleLoc, descLoc);
            }

            isActiveInBattlefield = IsCatInBattlefield();
        }
    }

    /// <summary>
    /// Outside promote mode opens the catabase merge popup; in promote mode merges right away.
    /// </summary>
    public void ClickPromote() {
        if(!promote) {
            catabase.OpenMergePopup();
        }
        else {
            Catabase.MergeClicked();
        }
    }

    public void CatState(bool state) {
        cat.gameObject.SetActive(state);
    }

    /// <summary>
    /// Only with a catabase attached: merge sorting shows just promote; otherwise unplaced cats get
    /// hire and placed cats eject, and the star buttons show whenever eject is hidden.
    /// </summary>
    public void ChangeButtonState() {
        if(Catabase) {
            var isPromote = false;
            isPromote = Catabase.LastViewedSorting == (int)CatabasePanel.ListSortType.Merge;
            hireButton.gameObject.SetActive(catUI == null && !isPromote);
            ejectButton.gameObject.SetActive(catUI != null && !isPromote);
            promoteButton.gameObject.SetActive(isPromote);
            increaseButton.gameObject.SetActive(!ejectButton.gameObject.activeSelf);
            decreaseButton.gameObject.SetActive(!ejectButton.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Layout presets: 0 full with merge buttons, 1 full without them and reset to the cat's stars,
    /// 2 compact with no bottom or spacer and the header-less frame, 3 full with promote hidden;
    /// other values change nothing.
    /// </summary>
    public void ChangeConfig(int state) {
        switch(state) {
            case 0:
                bottomRoot.SetActive(true);
                topSpacer.SetActive(true);
                mergeButtons.SetActive(true);
                frameWHeader.gameObject.SetActive(true);
                frameWOHeader.gameObject.SetActive(false);
                break;
            case 1:
                bottomRoot.SetActive(true);
                topSpacer.SetActive(true);
                ChangeStars(catInstance != null ? catInstance.NumberOfBoostedStars : 1);
                mergeButtons.SetActive(false);
                frameWHeader.gameObject.SetActive(true);
                frameWOHeader.gameObject.SetActive(false);
                break;
            case 2:
                bottomRoot.SetActive(false);
                topSpacer.SetActive(false);
                mergeButtons.SetActive(false);
                frameWHeader.gameObject.SetActive(false);
                frameWOHeader.gameObject.SetActive(true);
                break;
            case 3:
                bottomRoot.SetActive(true);
                topSpacer.SetActive(true);
                mergeButtons.SetActive(true);
                promoteButton.gameObject.SetActive(false);
                frameWHeader.gameObject.SetActive(true);
                frameWOHeader.gameObject.SetActive(false);
                break;
        }
    }

    public void ChangeOwnedBannerState(bool state) {
        catCountBanner.SetActive(state);
    }

    /// <summary>
    /// Checks factions in a fixed order and returns the first match's icon; Military and unmatched
    /// factions give null, which callers replace with the common icon.
    /// </summary>
    public static Sprite GetFactionIcon(CatData data) {
        Sprite icon = null;
        if (data.IsFaction(CatFaction.None))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }
        else if (data.IsFaction(CatFaction.Greek))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }
        else if (data.IsFaction(CatFaction.Halloween))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_halloween");
        }
        else if (data.IsFaction(CatFaction.Thanksgiving))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_thanksgiving");
        } 
        else if (data.IsFaction(CatFaction.Holiday))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_christmas");
        }
        else if (data.IsFaction(CatFaction.Medieval))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }
        else if (data.IsFaction(CatFaction.Meme))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }
        else if (data.IsFaction(CatFaction.Military))
        {
            icon = null;
        }
        else if (data.IsFaction(CatFaction.Norse))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_norse");
        }
        else if (data.IsFaction(CatFaction.Scifi))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
        }
        else if(data.IsFaction(CatFaction.Prestige))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "prestige_tag");
        }
        else if(data.IsFaction(CatFaction.Media))
        {
            icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_media");
        }

        return icon;
    }

    /// <summary>
    /// Localised rarity label, or an empty string for a rarity not listed.
    /// </summary>
    public static string GetRarity(CatInstance instance) {
        var rarity = string.Empty;
        switch(instance.Rarity) {
            case CatRarity.Common:
                rarity = CatLocalizationManager.Get.Translate("rarity_common");
                break;
            case CatRarity.Uncommon:
                rarity = CatLocalizationManager.Get.Translate("rarity_uncommon");
                break;
            case CatRarity.Rare:
                rarity = CatLocalizationManager.Get.Translate("rarity_rare");
                break;
            case CatRarity.Epic:
                rarity = CatLocalizationManager.Get.Translate("rarity_epic");
                break;
            case CatRarity.Legendary:
                rarity = CatLocalizationManager.Get.Translate("rarity_legendary");
                break;
        }

        return rarity;
    }

    /// <summary>
    /// Localised type label for assault, economy or support cats, or an empty string otherwise.
    /// </summary>
    public static string GetCatType(CatInstance instance) {
        var type = string.Empty;

        switch(instance.data.Type) {
            case CatType.Assault:
                type = CatLocalizationManager.Get.Translate("catabase_assault");
                break;
            case CatType.Economy:
                type = CatLocalizationManager.Get.Translate("catabase_economy");
                break;
            case CatType.Support:
                type = CatLocalizationManager.Get.Translate("catabase_support");
                break;
        }

            return type;
    }
}
