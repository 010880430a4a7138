/*
 * Shows one cat on a popup card: its model, name, rarity, unique badge, class, ability text and
 * attack figures. OnInitialize picks one of two modes from args[2]. In owned-cat mode the card
 * holds an ICatEntry and an ICatIterator. The iterator's Variations supply the star variants and
 * its Next and Previous drive arrow browsing, while Refresh rebuilds every field from catEntry. In
 * summon mode the card works from a bare CatData in the data field, and each star tab goes through
 * TabButtonClick to rewrite the ability text and damage figures for that star level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;
using Quavarel.UI;
using Quavarel;
using Quavarel.Managers;

/// <summary>
/// OnInitialize receives positional args whose meaning depends on args[2]. After that, either
/// Refresh or CreateSummonCard and SummonRefresh fill the serialized fields below, and
/// CloseWithResult hands the selection back through returnValues.
/// </summary>
public class PopupCatInfoCard : UIPopupBase
{
    protected const string ICON_PATH = "Art/CatSprite(NotAnim)/";
    protected const string CAT_IMAGE_PATH = "Art/UI Atlas/ui_atlas_portraits";
    /// <summary>
    /// Localization key for the attack-delay and crit-time labels, given the formatted seconds
    /// under the "time" placeholder.
    /// </summary>
    protected const string UI_CARD_ATTACK_TIMER = "ui_card_crit_attack_time_postfix";

	public const string CLOSE_TAB_POPUPS = "closeTabs";
    [Header("Cat Info")]
    [SerializeField]
    protected GameObject catImage;
    [SerializeField]
    protected Text catName;
    [SerializeField]
    protected Text catDescription;
    [SerializeField]
    protected GameObject fusableIcon;
    /// <summary>
    /// One image per star; code changes only their colour or alpha, so a star counts as shown when
    /// its alpha is 1 and hidden when it is 0.
    /// </summary>
    [SerializeField]
    protected Image[] stars;
    /// <summary>
    /// Variant tabs, each showing the current cat's portrait. Refresh hides a face when no
    /// variation has that star level.
    /// </summary>
    [SerializeField]
    protected Image[] starFaces;
    /// <summary>
    /// Highlight frames for the star faces; SetStarIndicator leaves only the one at the selected
    /// index active.
    /// </summary>
    [SerializeField]
    protected GameObject[] starFaceActiveBorders;
    /// <summary>
    /// Element i shows how many variations have i + 1 boosted stars, and its length sets the size
    /// of the counting arrays.
    /// </summary>
    [SerializeField]
    protected Text[] starCounts;
    [SerializeField]
    protected GameObject variationRoot;
    [SerializeField]
    protected Text variationRootLabel;
    public GameObject loreContainer;
    public GameObject abilityContainer;
    public GameObject nextRoot;
    public GameObject prevRoot;
    public GameObject starContainer;
    public GameObject speedContainer;
    public Text abilityDesc;
    public Text levelMax;
      [SerializeField]
    protected Button equipButton;
    [SerializeField]
    protected Text equipText;
    
    [Header("Attack Speed Numbers")]
    public Text attackDamageText;
    public Text attackSpeedText;
    public Text attackCritText;
    public Text attackCritSpeedText;
    public Text attackBaseDamageText;
    public Text attackModText;
    public Text attackCritModText;
    public Text classText;
    public Image classIcon;

    public GameObject abilityPrefab;

    public Image rarity;
    public Text rarityText;

	[SerializeField]
	protected Image unique;

	[SerializeField]
	protected Text uniqueText;
    
    public Color32 commonColor;
    public Color32 uncommonColor;
    public Color32 rareColor;
    public Color32 heroicColor;
    public Color32 legendaryColor;

    /// <summary>
    /// Iterator for the cat being shown; its Variations, Next and Previous feed Refresh and
    /// navigation, and it is unset in summon mode.
    /// </summary>
    protected ICatIterator controller;
    /// <summary>
    /// Cached from controller.Next and controller.Previous on each Refresh; when null, the matching
    /// arrow root is hidden and that direction falls back to the summon screen.
    /// </summary>
    protected ICatIterator nextCat;
    protected ICatIterator prevCat;
    /// <summary>
    /// The entry currently displayed; SelectStar and the navigation methods replace it before
    /// calling Refresh.
    /// </summary>
    protected ICatEntry catEntry;

    /// <summary>
    /// Number formatters for the damage labels, one per label.
    /// </summary>
    private FriendlyNum mDamageText = new FriendlyNum(false);
    private FriendlyNum mBaseDamageText = new FriendlyNum(false);
    private FriendlyNum mCritText = new FriendlyNum(false);

    /// <summary>
    /// Cat definition used in summon mode; TabButtonClick and SummonDamageTextChange read it, so it
    /// must be set before either runs.
    /// </summary>
    protected CatData data;
    /// <summary>
    /// Set only when the summon card's args[1] is a ShopGatchaEntry; it then supplies NextData and
    /// PrevData for browsing.
    /// </summary>
    private SummonEntryScreen screen;
    /// <summary>
    /// The cat model currently under catImage; SpawnCat destroys it and replaces it on every
    /// redraw.
    /// </summary>
    private GameObject catGO;

    /// <summary>
    /// When true, SelectStar sends star clicks to TabButtonClick even without a summon screen.
    /// </summary>
    private bool prestigeShopOn = false;
    
    /// <summary>
    /// With args[2] true, args[0] is the ICatEntry, args[1] the ICatIterator and an optional
    /// args[3] the equip-button text. With args[2] false, the whole array goes to CreateSummonCard.
    /// args[2] must be a boxed bool, otherwise the cast throws.
    /// </summary>
    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        if ((bool)args[2])
        {
            catEntry = args[0] as ICatEntry;
            controller = args[1] as ICatIterator;
            

            // Refresh runs first to set up the card and the cached iterators, so that SelectStar
            // below can then swap catEntry to the best variant.
            Refresh();
            // Counts variations per star level, each star count n landing in bucket n - 1, so
            // every NumberOfBoostedStars must lie between 1 and starCounts.Length. For example,
            // variations with 1, 1 and 3 stars and five counters give counts [2,0,1,0,0]. The
            // backward scan then stops at index 2 and calls SelectStar(3).
            if (controller.Variations != null && starCounts != null)
            {
                int[] counts = new int[starCounts.Length];
                for (int i = 0; i < controller.Variations.Count; i++)
                {
                    counts[controller.Variations[i].NumberOfBoostedStars - 1]++;
                }
                for (int i = counts.Length - 1; i >= 0; i--)
                {
                    if (counts[i] > 0)
                    {
                        SelectStar(i+1);
                        break;
                    }
                }
            }
            // Opens on the ability side whatever state ToggleInfo left the containers in.
            abilityContainer.SetActive(true);
            loreContainer.SetActive(false);

            // The equip label is replaced only when the caller passes a fourth argument.
            if (args.Length >= 4 && equipText != null)
                equipText.text = (string)args[3]; // main/supps equip text passed through
        }
        else
        {
            CreateSummonCard(args);
        }
    }

    /// <summary>
    /// Polls the arrow keys each frame. Acting on key-up means one step per press, even while the
    /// key is held.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            GoPrevious();
        }

        if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            GoNext();
        }
    }

    /// <summary>
    /// stars is 1-based here. The first variation with exactly that star count becomes catEntry,
    /// and if none matches nothing changes.
    /// </summary>
    public void SelectStar(int stars)
    {
        if (controller != null && controller.Variations != null)
        {
            for (int i = 0; i < controller.Variations.Count; i++)
            {
                CatInstance instance = controller.Variations[i];
                if (instance != null && instance.NumberOfBoostedStars == stars)
                {
                    catEntry = instance;
                    Refresh();
                    SetStarIndicator(stars - 1);
                    break;
                }
            }
        } else if (screen || prestigeShopOn)
        {
            TabButtonClick(stars - 1);
        }
    }

    /// <summary>
    /// args[0] is the CatData and args[3] the boosted star count as a boxed int. When args[1] is a
    /// ShopGatchaEntry, args[4] is read as the SummonEntryScreen and the arrows stay visible;
    /// otherwise both arrows are hidden.
    /// </summary>
    public void CreateSummonCard(object[] args)
    {
        data = args[0] as CatData;
        int boostedStars = (int)args[3];
        nextRoot.SetActive(true);
        prevRoot.SetActive(true);

        if (args[1] is ShopGatchaEntry)
        {
            screen = args[4] as SummonEntryScreen;
        }
        else
        {
            nextRoot.SetActive(false);
            prevRoot.SetActive(false);
        }

        equipButton.gameObject.SetActive(false);
        levelMax.gameObject.SetActive(true);
        starContainer.SetActive(true);
        fusableIcon.SetActive(false);

        // Keeps each star's RGB and sets alpha 1 for the first boostedStars stars. With
        // boostedStars 2 and five images, only the first two show.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].color = new Color(stars[i].color.r, stars[i].color.g, stars[i].color.b, i < boostedStars ? 1 : 0);
        }
        
        SpawnCat(data);

        catName.text = CatLocalizationManager.Get.Translate(data.name);

        // Rarity sets the name colour, badge colour and badge label together. Legendary gets white
        // label text, and every other listed rarity gets black.
        switch (data.defaultRarity)
        {
            case CatRarity.Common:
				catName.color = commonColor;
                rarityText.color = Color.black;
                rarity.color = commonColor;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_common");
                break;
            case CatRarity.Uncommon:
                catName.color = uncommonColor;
                rarity.color = uncommonColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                break;
            case CatRarity.Rare:
                catName.color = rareColor;
                rarity.color = rareColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_rare");
                break;
            case CatRarity.Epic:
                catName.color = heroicColor;
                rarity.color = heroicColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_epic");
                break;
            case CatRarity.Legendary:
                catName.color = legendaryColor;
                rarity.color = legendaryColor;
                rarityText.color = Color.white;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_legendary");
                break;
            default:
                catName.color = new Color(0.90196f, 0.90196f, 0.90196f);
                Debug.LogError("incorrect number of stars assigned: " + catEntry.Instance.NumberOfBoostedStars);
                break;
        }

        // The unique badge is touched only when both references are assigned; it reuses
        // heroicColor as its background.
        if (unique != null && uniqueText != null)
        {
            if (data.isUnique)
            {
                unique.gameObject.SetActive(true);
                unique.color = heroicColor;
                uniqueText.color = Color.black;
                uniqueText.text = CatLocalizationManager.Get.Translate("catabase_unique");
            }
            else
            {
                unique.gameObject.SetActive(false);
            }
        }

        string max = null;
        if (max != null)
        {
            string levelMaxText = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>() { { "amount", max } });
            levelMax.text = levelMaxText;
        }

        // The description's "target" placeholder takes the already translated name, so
        // catName.text must be set before this line.
        Dictionary<string, string> targetArg = new Dictionary<string, string>() { { "target", catName.text } };
        catDescription.text = CatLocalizationManager.Get.Translate(data.desc, targetArg);

        // Builds buff arguments for an out-of-combat inventory view and reads only the first buff,
        // so the list must have at least one element.
        BuffArguments args_1 = new BuffArguments() { stars = boostedStars, isAlive = true, isInCombat = false, isInInventory = true };
        BuffData buff = data.GetCatBuffsBeforeModifications(args_1)[0].Buff;
        double amount = data.GetCatBuffsBeforeModifications(args_1)[0].GetBuffValueByStars(boostedStars, 0);

        // Only AbilityData carries a duration; for any other buff the placeholder gets 0.
        double duration = 0;
        if (buff is AbilityData)
        {
            duration = (buff as AbilityData).effectDuration;
        }

        // N0 rounds the duration to a whole number with culture group separators.
        targetArg = new Dictionary<string, string>() { { "duration", duration.ToString("N0") } };
        // targetArg is passed by ref so the amount placeholders for catBuffDesc join the duration
        // entry.
        CatLocalizationManager.AddAmountReplacements(amount, ref targetArg);

        abilityDesc.text = CatLocalizationManager.Get.Translate(data.catBuffDesc, targetArg);

        SummonDamageTextChange(data, boostedStars);

        // Traits are checked in the order Assault, Economy, Support. A cat carrying several of
        // them shows the first match, and the atlas sprite name comes from a StaticVariables
        // lookup.
        if (data.traits.Contains(ActorTrait.Type_Assault))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassAssault"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_assault");
        }
        else if (data.traits.Contains(ActorTrait.Type_Economy))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassEcon"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_economy");
        }
        else if (data.traits.Contains(ActorTrait.Type_Support))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassMedic"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_support");
        }
        else
        {
            Debug.LogError("no valid class trait found");
        }

        // Summon cards have no variations, so the variation controls are hidden when assigned.
        if(variationRoot != null)
		{
			variationRoot.gameObject.SetActive(false);
			variationRootLabel.gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// In owned mode both catEntry and controller move to the next iterator before Refresh, so the
    /// next Refresh caches that iterator's own neighbours. Otherwise the summon screen supplies the
    /// next CatData, and with neither, nothing happens.
    /// </summary>
    public void GoNext()
    {
        if (nextCat != null)
        {
            catEntry = nextCat.Instance;
            controller = nextCat;
            Refresh();
        } else if (screen)
        {
            SummonRefresh(screen.NextData);
        }
    }

    /// <summary>
    /// catEntry and controller are swapped to the previous iterator only when no summon screen is
    /// set; the summon screen's PrevData is used only when there is no previous iterator.
    /// </summary>
    public void GoPrevious()
    {
        if (prevCat != null)
        {
            if (!screen)
            {
                catEntry = prevCat.Instance;
                controller = prevCat;
            }
            Refresh();
        } else if (screen)
        {
            SummonRefresh(screen.PrevData);
        }
    }

    /// <summary>
    /// data is assigned first because TabButtonClick, called further down, reads the field rather
    /// than newData.
    /// </summary>
    public void SummonRefresh(CatData newData)
    {
        data = newData;
        SpawnCat(newData);

        catName.text = CatLocalizationManager.Get.Translate(newData.name);

        switch (newData.defaultRarity)
        {
            case CatRarity.Common:
                catName.color = commonColor;
                rarityText.color = Color.black;
                rarity.color = commonColor;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_common");
                break;
            case CatRarity.Uncommon:
                catName.color = uncommonColor;
                rarity.color = uncommonColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                break;
            case CatRarity.Rare:
                catName.color = rareColor;
                rarity.color = rareColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_rare");
                break;
            case CatRarity.Epic:
                catName.color = heroicColor;
                rarity.color = heroicColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_epic");
                break;
            case CatRarity.Legendary:
                catName.color = legendaryColor;
                rarity.color = legendaryColor;
                rarityText.color = Color.white;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_legendary");
                break;
            default:
                Debug.LogError("incorrect number of stars assigned: " + newData.defaultRarity);
                break;
        }

		if (unique != null && uniqueText != null)
		{
			if(newData.isUnique)
			{
				unique.gameObject.SetActive(true);
				unique.color = heroicColor;
				uniqueText.color = Color.black;
				uniqueText.text = CatLocalizationManager.Get.Translate("catabase_unique");
			}
			else
			{
				unique.gameObject.SetActive(false);
			}
		}
        
		string max = null;
        if (max != null)
        {
            string levelMaxText = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>() { { "amount", max } });
            levelMax.text = levelMaxText;
        }

        Dictionary<string, string> targetArg = new Dictionary<string, string>() { { "target", catName.text } };
        catDescription.text = CatLocalizationManager.Get.Translate(newData.desc, targetArg);

		// Resets the display to a single visible star for the newly browsed cat.
		for(int i = 0; i < stars.Length; i++)
        {
            stars[i].color = new Color(stars[i].color.r, stars[i].color.g, stars[i].color.b, i < 1 ? 1 : 0);
        }

        // Buff lookup uses stars 0 with a star value of 1. TabButtonClick(0) then rewrites the
        // ability text, damage figures and star indicator for the first tab.
        BuffArguments args_1 = new BuffArguments() { stars = 0, isAlive = true, isInCombat = false, isInInventory = true };
        BuffData buff = newData.GetCatBuffsBeforeModifications(args_1)[0].Buff;
        double amount = newData.GetCatBuffsBeforeModifications(args_1)[0].GetBuffValueByStars(1, 0);
 
        double duration = 0;
        if (buff is AbilityData)
        {
            duration = (buff as AbilityData).effectDuration;
        }

        targetArg = new Dictionary<string, string>() { { "duration", duration.ToString("N0") } };
        CatLocalizationManager.AddAmountReplacements(amount, ref targetArg);

        abilityDesc.text = CatLocalizationManager.Get.Translate(newData.catBuffDesc, targetArg);

        TabButtonClick(0);

        if (newData.traits.Contains(ActorTrait.Type_Assault))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassAssault"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_assault");
        }
        else if (newData.traits.Contains(ActorTrait.Type_Economy))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassEcon"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_economy");
        }
        else if (newData.traits.Contains(ActorTrait.Type_Support))
        {
            classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassMedic"));
            classText.text = CatLocalizationManager.Get.Translate("ui_prestige_support");
        }
        else
        {
            Debug.LogError("no valid class trait found");
        }
    }
    /// <summary>
    /// Needs catEntry and controller set, since controller.Variations is read below without a null
    /// check. It rebuilds every part of the owned-cat card from catEntry.Instance.
    /// </summary>
    public void Refresh()
    {        
		SpawnCat(catEntry.Instance.data);

        // Loads the portrait once and assigns it to every star face, so all variant tabs show the
        // same picture.
        Sprite image = KoAssetLoader.LoadSpriteFromAtlas(catEntry.Instance.data.catPortraitAtlas, catEntry.Instance.data.portraitSpriteID);

		for(int i = 0; i < starFaces.Length; i++)
		{
			starFaces[i].sprite = image;
		}

        catName.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.name);

		switch(catEntry.Instance.data.defaultRarity)
		{
            case CatRarity.Common:
                catName.color = commonColor;
                rarityText.color = Color.black;
                rarity.color = commonColor;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_common");
                break;
            case CatRarity.Uncommon:
                catName.color = uncommonColor;
                rarity.color = uncommonColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                break;
            case CatRarity.Rare:
                catName.color = rareColor;
                rarity.color = rareColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_rare");
                break;
            case CatRarity.Epic:
                catName.color = heroicColor;
                rarity.color = heroicColor;
                rarityText.color = Color.black;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_epic");
                break;
            case CatRarity.Legendary:
                catName.color = legendaryColor;
                rarity.color = legendaryColor;
                rarityText.color = Color.white;
                rarityText.text = CatLocalizationManager.Get.Translate("rarity_legendary");
                break;
            default:
				Debug.LogError("incorrect number of stars assigned: " + catEntry.Instance.NumberOfBoostedStars);
				break;
		}
        
		if(unique != null && uniqueText != null)
		{
			if(catEntry.Instance.data.isUnique)
			{
				unique.gameObject.SetActive(true);
				unique.color = heroicColor;
				uniqueText.color = Color.black;
				uniqueText.text = CatLocalizationManager.Get.Translate("catabase_unique");
			}
			else
			{
				unique.gameObject.SetActive(false);
			}
		}
        
		string max = null;
        if (max != null)
        {
            string levelMaxText = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>() { { "amount", max } });
            levelMax.text = levelMaxText;
        }

        Dictionary<string, string> targetArg = new Dictionary<string, string>() { { "target", catName.text } };
        catDescription.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.desc, targetArg);

        // Counts owned copies matching both this star level and this actor ID. With
        // minCatMergeAmount 3 and maxStarLevel 5, three 2-star copies show the fusable icon, while
        // a 5-star cat never does.
        int count = CatInventoryManager.Get.GetItemCount(new CatInventoryManager.CatStarRestriction(catEntry.NumberOfBoostedStars), new CatInventoryManager.CatIDRestriction(catEntry.Instance.data.actorID));

        bool fusable = count >= KoSingletonManager<StaticVariables>.Get.GetInt("minCatMergeAmount") && catEntry.NumberOfBoostedStars < KoSingletonManager<StaticVariables>.Get.GetInt("maxStarLevel");
    
        fusableIcon.SetActive(fusable);

		// Finds the highest star count among the variations, never below 1; the local shadows the
		// field, hence this.stars below. Variations of 1 and 4 stars make four stars visible.
		int stars = 1;

		for(int i = 0; i < controller.Variations.Count; i++)
		{
			int foundStars = controller.Variations[i].NumberOfBoostedStars;
            if (foundStars > stars)
                stars = foundStars;
		}

        for(int i = 0; i < this.stars.Length; i++)
        {
            this.stars[i].color = new Color(this.stars[i].color.r, this.stars[i].color.g, this.stars[i].color.b, i < stars ? 1 : 0);
        }

        // Neighbours are re-cached on every Refresh so the arrows follow whichever iterator is now
        // current.
        nextCat = controller.Next;
        prevCat = controller.Previous;

        if (nextRoot != null)
        {
            nextRoot.SetActive(nextCat != null);
        }
        if (prevRoot != null)
        {
            prevRoot.SetActive(prevCat != null);
        }
        
        // The first amount comes from the instance's modified buff value and the duration from its
        // active buff.
        double amount = catEntry.Instance.ModifiedBuffValue;
        double duration = 0;

		if(catEntry.Instance.ActiveBuff is AbilityData)
		{
			duration = (catEntry.Instance.ActiveBuff as AbilityData).effectDuration;
		}
       
        targetArg = new Dictionary<string, string>() { { "duration", duration.ToString("N0") } };
        CatLocalizationManager.AddAmountReplacements(amount, ref targetArg);

        // Each active buff after modifications adds its own numbered placeholders, valued at the
        // entry's stars but never below 1. Two buffs yield buff0Amount and buff1Amount along with
        // their abs and comp variants.
        List<CatBuff> buffs = catEntry.Instance.GetActiveBuffsAfterModifications();

        for (int i = 0; i < buffs.Count; i++)
        {
            amount = buffs[i].GetBuffValueByStars(Mathf.Max(catEntry.NumberOfBoostedStars, 1), 0);
            CatLocalizationManager.AddAmountReplacements(amount, ref targetArg, "buff" + i + "Amount", "absBuff" + i + "Amount", "buff" + i + "CompAmount", "absBuff" + i + "CompAmount");
        }


        abilityDesc.text = CatLocalizationManager.Get.Translate(catEntry.Instance.data.catBuffDesc, targetArg);

		// Damage labels read catEntry directly, so this must follow any change to catEntry.
		DamageTextChange();

		if (catEntry.Instance.data.traits.Contains(ActorTrait.Type_Assault))
		{
			classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassAssault"));
			classText.text = CatLocalizationManager.Get.Translate("ui_prestige_assault");
		} 
		else if(catEntry.Instance.data.traits.Contains(ActorTrait.Type_Economy))
		{
			classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassEcon"));
			classText.text = CatLocalizationManager.Get.Translate("ui_prestige_economy");
		}
		else if(catEntry.Instance.data.traits.Contains(ActorTrait.Type_Support))
		{
			classIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", KoSingletonManager<StaticVariables>.Get.GetString("cardClassMedic"));
			classText.text = CatLocalizationManager.Get.Translate("ui_prestige_support");
		} 
		else
		{
			Debug.LogError("no valid class trait found");
		}

        if(controller != null && variationRoot != null)
		{
			bool rootActive = controller.Variations != null && controller.Variations.Count >= 0;

			variationRoot.SetActive(rootActive);
			variationRootLabel.gameObject.SetActive(rootActive);
		}

        // Refills the per-star counters and hides faces with no copies. It then highlights the
        // highest populated star. starFaces must not be longer than starCounts, since faces index
        // into the counts array.
        if (controller.Variations != null && starCounts != null)
        {
            int[] counts = new int[starCounts.Length];
            for (int i = 0; i < controller.Variations.Count; i++)
            {
                counts[controller.Variations[i].NumberOfBoostedStars - 1]++;
            }
            for (int i = 0; i < starCounts.Length; i++)
            {
                starCounts[i].text = counts[i].ToString();
            }
            for (int i = 0; i < starFaces.Length; i++)
            {
                starFaces[i].gameObject.SetActive(counts[i] > 0);
            }
            for (int i = counts.Length - 1; i >= 0; i--)
            {
                if (counts[i] > 0)
                {
                    SetStarIndicator(i);
                    break;
                }
            }
            // The equip button appears when the iterator has at least one variation.
            equipButton.gameObject.SetActive(controller.Variations.Count > 0);
        }

        // Runs after the variation check so it can override it: a unique cat already in the combat
        // team gets no equip button.
        if (catEntry.Instance.data.isUnique && equipButton != null)
        {
            List<ActorID> teamUniqueCats = PlayerInfo.Get.CalculateUniqueCatsInCombat();
            equipButton.gameObject.SetActive(!teamUniqueCats.Contains(catEntry.Instance.data.actorID));
        }
    }

    /// <summary>
    /// Floors stars at 1, runs the initial damage through an identity Modifier and then scales it.
    /// attackDamageText gets the value times damageMultiplier and attackBaseDamageText the unscaled
    /// one; with damage 10 and damageMultiplier 1.5 they read 15 and 10. Crit damage is the damage
    /// times the modifier result built from critMultiplier.
    /// </summary>
    void SummonDamageTextChange(CatData cat, int stars)
    {
        int starCount = Mathf.Max(stars, 1);
        float damage = cat.InitialNormalDamage(starCount);
        Modifier damageModifier = Modifier.Identity();
        damageModifier.Flat = damage;
        damage = (float)damageModifier.Result;

        damageModifier = Modifier.Identity();
        float baseDamage = damage * (float)(cat.damageMultiplier);
       
        damageModifier = Modifier.Identity();
        damageModifier.Flat = cat.critMultiplier;
        float critDamage = (damage * (float)damageModifier.Result);

        damageModifier.Flat = critDamage;
        critDamage = (float)damageModifier.Result;

        if (attackDamageText != null)
        {
            attackDamageText.text = mDamageText.CreateString(baseDamage);
        }
        if (attackBaseDamageText != null)
        {
            attackBaseDamageText.text = mBaseDamageText.CreateString(damage);
        }
        if (attackModText != null)
        {
            damageModifier = Modifier.Identity();
            damageModifier.Flat = cat.damageMultiplier;
            attackModText.text = damageModifier.Result.ToString("f2");
        }
        if (attackSpeedText != null)
        {
            damageModifier = Modifier.Identity();
            damageModifier.Flat = cat.attackDelay;
            attackSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string> { { "time", damageModifier.Result.ToString("n2") } });
        }
        if (attackCritText != null)
        {
            attackCritText.text = mCritText.CreateString(critDamage);
        }
        // Here the crit label shows the multiplier passed through a Modifier, not a ratio of two
        // damages.
        if (attackCritModText != null)
        {
            if (damage == 0)
            {
                damage = critDamage;
                Debug.LogError("base damage of cat is 0");
            }
            damageModifier = Modifier.Identity();
            damageModifier.Flat = cat.critMultiplier;
            attackCritModText.text = damageModifier.Result.ToString("n2");
        }
        if (attackCritSpeedText != null)
        {
            damageModifier = Modifier.Identity();
            damageModifier.Flat = cat.CritTime;
            attackCritSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string> { { "time", damageModifier.Result.ToString("n2") } });
        }
    }

	/// <summary>
	/// Owned-cat counterpart of SummonDamageTextChange, reading everything from catEntry. Crit
	/// damage comes from InitialCritDamage rather than from a multiplier.
	/// </summary>
	void DamageTextChange()
	{
        int starCount = Mathf.Max(catEntry.NumberOfBoostedStars, 1);
		float damage = catEntry.Instance.data.InitialNormalDamage(starCount);
		Modifier damageModifier = Modifier.Identity();
		damageModifier.Flat = damage;
		damage = (float)damageModifier.Result;

		float baseDamage = damage * (float)(catEntry.Instance.data.damageMultiplier);
       
		float critDamage = catEntry.Instance.data.InitialCritDamage(starCount);

        // Reuses the modifier created above with its Flat replaced by the crit damage.
        damageModifier.Flat = critDamage;
        critDamage = ((float)damageModifier.Result);

		if (attackDamageText != null)
		{
		    attackDamageText.text = mDamageText.CreateString(baseDamage);
		}
		if(attackBaseDamageText != null)
		{
		    attackBaseDamageText.text = mBaseDamageText.CreateString(damage);
		}
		if (attackModText != null)
		{
			damageModifier = Modifier.Identity();
			damageModifier.Flat = catEntry.Instance.data.damageMultiplier;
			attackModText.text = damageModifier.Result.ToString("f2");
		}
		if (attackSpeedText != null)
		{
			damageModifier = Modifier.Identity();
			damageModifier.Flat = catEntry.Instance.data.attackDelay;
			attackSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string> { { "time", damageModifier.Result.ToString("n2") } });
		}
		if (attackCritText != null)
		{
		    attackCritText.text = mCritText.CreateString(critDamage);
		}
		if (attackCritModText != null)
		{
			// The crit label shows critDamage / damage, so crit 30 over damage 10 reads "3.00". A
			// zero base damage is replaced by the crit damage, making the ratio 1 unless both are
			// zero.
			if(damage == 0)
			{
				damage = critDamage;
				Debug.LogError("base damage of cat is 0");
			}
			attackCritModText.text = (critDamage / damage).ToString("n2");
		}
		if (attackCritSpeedText != null)
		{
			damageModifier = Modifier.Identity();
			damageModifier.Flat = catEntry.Instance.data.CritTime;
			attackCritSpeedText.text = CatLocalizationManager.Get.Translate(UI_CARD_ATTACK_TIMER, new Dictionary<string, string> { { "time", damageModifier.Result.ToString("n2") } });
		}  
	}

    /// <summary>
    /// Destroys the previous model through the ref so the field is cleared, then spawns the prefab
    /// named by the actor ID under catImage on the UI sprite layer. The local controller shadows
    /// the iterator field, and the scale is multiplied by catCardScale before SetCatInstance.
    /// </summary>
    protected void SpawnCat(CatData data)
    {
        GOTweaker.DestroyGO(ref catGO);

		catGO = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect (data.actorID.ToString ()), catImage.transform.position, Quaternion.identity);
        catGO.transform.SetParent(catImage.transform, false);
        catGO.SetSpriteLayer("UI");

        CatController controller = catGO.AddComponent<CatController>();
		controller.catScale *= data.catCardScale;
        controller.SetCatInstance(catGO, "DialogLayer3", 0);
    }

    /// <summary>
    /// The ability panel takes the lore panel's old state and the lore panel flips, so exactly one
    /// shows as long as they start in opposite states.
    /// </summary>
    public void ToggleInfo()
    {
        abilityContainer.SetActive(loreContainer.activeSelf);
        loreContainer.SetActive(!loreContainer.activeSelf);
    }

    /// <summary>
    /// index is 0-based: stars 0 through index become opaque white and the rest transparent white,
    /// overwriting any earlier RGB. With index 2, three stars show and only the third border is
    /// active.
    /// </summary>
    void SetStarIndicator(int index)
    {
        Color transparent = Color.white;
        Color full = Color.white;

        transparent.a = 0;
        full.a = 1;

        for (int i = 0; i < stars.Length; i++)
        {
            if (i <= index)
            {
                stars[i].color = full;
            }
            else
            {
                stars[i].color = transparent;
            }
        }

        for (int i = 0; i < starFaceActiveBorders.Length; i++)
        {
            starFaceActiveBorders[i].SetActive(i == index);
        }
    }

    /// <summary>
    /// index is the 0-based tab and is used both as the BuffArguments star count and as the buff
    /// value index. Damage is then drawn for index + 1 stars.
    /// </summary>
    public void TabButtonClick(int index)
    {
        if (abilityDesc != null)
        {
            int boostedStars = index;
            BuffArguments args_1 = new BuffArguments() { stars = boostedStars, isAlive = true, isInCombat = false, isInInventory = true };
            BuffData buff = data.GetCatBuffsBeforeModifications(args_1)[0].Buff;
            double amount = data.GetCatBuffsBeforeModifications(args_1)[0].GetBuffValueByIndex(boostedStars, 0);

            double duration = 0;
            if (buff is AbilityData)
            {
                duration = (buff as AbilityData).effectDuration;
            }

            // comp is the amount minus 1. An amount of 1.25 gives amountx100 "125" and
            // compoundx100 "25". An amount of 0.8 gives compoundx100 "-20" and absCompoundx100
            // "20". The unformatted entries use the current culture's default ToString.
            double absAmount = Math.Abs(amount);
            double comp = amount - 1;
            double absComp = Math.Abs(comp);
            Dictionary<string, string> targetArg = new Dictionary<string, string>() { 
                                                                    { "absAmount", absAmount.ToString() }, { "absAmountx1", (absAmount*1).ToString("N0") }, { "absAmountx10", (absAmount*10).ToString("N0") }, { "absAmountx100", (absAmount*100).ToString("N0") }, 
                                                                    { "amount", amount.ToString() }, { "amountx1", (amount*1).ToString("N0") }, { "amountx10", (amount*10).ToString("N0") }, { "amountx100", (amount*100).ToString("N0") }, 
                                                                    { "absCompound", absComp.ToString() }, { "absCompoundx100", (absComp*100).ToString("N0") }, 
                                                                    { "compound", comp.ToString() }, { "compoundx100", (comp*100).ToString("N0") }, 
                                                                    { "duration", duration.ToString("N0") }};
            abilityDesc.text = CatLocalizationManager.Get.Translate(data.catBuffDesc, targetArg);
        }

        string max = null;
        if (max != null)
        {
            string levelMaxText = null;
            {
                levelMaxText = CatLocalizationManager.Get.Translate("ui_card_level_max", new Dictionary<string, string>() { { "amount", max } });
            }
            levelMax.text = levelMaxText;
        }
        
        SummonDamageTextChange(data, index + 1);
        SetStarIndicator(index);
    }

    /// <summary>
    /// With no entry it closes without return values. Otherwise it clears the instance's bonuses,
    /// records the actor as seen without adding a duplicate, and returns [selected, catEntry]
    /// through an animated close.
    /// </summary>
    public void CloseWithResult(bool selected)
    {
        Debug.Log("DAMAGE ON CARD = " + DebugManager.DamageValueOnCard);

        if (catEntry == null)
        {
            Close();
            return;
        }

        catEntry.Instance.ClearAllBonuses();

        if (!PlayerInfo.Get.seenCats.Contains(catEntry.Instance.data.actorID))
            PlayerInfo.Get.seenCats.Add(catEntry.Instance.data.actorID);

        returnValues = new List<object>() { selected, catEntry };
        AnimateAndClose();
    }

    /// <summary>
    /// The coroutine runs on the MainGameBehaviour singleton, so it does not depend on this popup
    /// staying active.
    /// </summary>
    public void OpenCatabase()
    {
        KoEvents.DispatchEvent("dialogueOpenPanel", "1");
        KoSingletonManager<MainGameBehaviour>.Get.StartCoroutine(WaitForCatabase());
    }

    /// <summary>
    /// Checks at the end of every frame and keeps waiting until the catabase tab is spawned. It
    /// then waits one fixed update before asking the merge screen to open on catEntry.
    /// </summary>
    protected IEnumerator WaitForCatabase()
    {
        while (!KoSingletonManager<GlobalUI>.Get.MainUI.IsIDSpawned("ui_tab_catabase"))
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForFixedUpdate();

        KoEvents.DispatchEvent("open_merge_screen_on_icon", new object[] { catEntry });
    }
}
