/*
 * A popup that reveals the cats from a gacha purchase one at a time, then offers to buy another
 * box. OnInitialize reads the box from args, picks the wallet currency and starts a wallet count
 * animator that Update drives every frame. SetSummonedCats stores the results and calls NextCat.
 * NextCat starts a reveal animation whose callback, SummonCatAnimFinished, spawns the cat card and
 * sets the reroll, next and purchase controls. A "RerollResult" event leads to StartReroll, which
 * swaps the cat currently shown for a new roll. mCatIndex always points one past the cat on
 * screen.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SummonPagePopup : UIPopupBase, IEventListener
{
    #region Constants
    /// <summary>
    /// Dispatched from OnDestroy, so listeners learn when the summon page has gone away.
    /// </summary>
    public const string SUMMON_PAGE_COMPLETED = "summonPageCompleted";
    #endregion

    [SerializeField] protected CostComponent wallet;

    [Header("Gacha Box")]
    [SerializeField] protected Image boxImage;
    [SerializeField] protected Text boxName;
    [SerializeField] protected CostComponent cost;
    [SerializeField] protected GameObject gachaBoxObj;

    [Header("Cat Card Components")]
    [SerializeField] protected Transform cardArea;

    [Header("Buttons")]
    [SerializeField] protected GameObject rerollButton;
    [SerializeField] protected GameObject nextButton;

    [Header("Text")]
    [SerializeField] protected Text buySummonText;
    [SerializeField] protected Text summonAmountText;
    [SerializeField] protected Text costText;

    private GachaBoxData gachaBoxData;
    private ShopItemData item;
    /// <summary>
    /// Points one past the displayed cat. After each NextCat, the cat at mCatIndex - 1 is the one
    /// being revealed.
    /// </summary>
    private int mCatIndex;
    private List<CatInstance> summonedCats = new List<CatInstance>();
    private IShopManager manager;
    /// <summary>
    /// Set once a NextCat call comes while the CheckForSkip countdown is still running. Nothing in
    /// this class sets it back to false.
    /// </summary>
    private bool quickAnim;
    private bool canReroll = true;
    private bool firstPopup = true;
    private float time;
    /// <summary>
    /// Decremented on every NextCat, including the first call from SetSummonedCats. For example, 3
    /// cats leave 2 once the first reveal starts.
    /// </summary>
    private int summonsLeft;
    private WalletCountAnimator walletAnim;
    private CurrencyType curType;
    /// <summary>
    /// Numeric values for the "current" and "total" placeholders of the summons-left text.
    /// </summary>
    private Dictionary<string, double> mNumberReplacementTable;   // for replacing the numbers in CatLocalizationManager

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);
        
        // Registered with this popup as the listener. Each "RerollResult" event rerolls the cat
        // currently shown.
        KoEvents.RegisterEventListener("RerollResult", this, (EventParamsInfo epi) => {
            StartReroll();
        });
        // args[0] must be a GachaBoxData, or this cast throws.
        gachaBoxData = (GachaBoxData)args[0];
        item = CatPurchaseManager.Get.GetShopItemData(gachaBoxData.shopItemID);
        BoxChange(gachaBoxData);
        mNumberReplacementTable = new Dictionary<string, double>();

        // Buying another box stays disabled until every summoned cat has been shown.
        gachaBoxObj.GetComponent<ShopGachaBoxEntry>().AbleToPurchase(false);
        firstPopup = true;

        // The currency is picked in the order Event, Hard, Prestige. When the cost has none of
        // these, curType keeps its previous value.
        if (item.PurchaseItem.UnmodifiedCost.Currencies.ContainsKey(CurrencyType.Event.ToString()))
        {
            curType = CurrencyType.Event;
        }
        else if (item.PurchaseItem.UnmodifiedCost.Currencies.ContainsKey(CurrencyType.Hard.ToString()))
        {
            curType = CurrencyType.Hard;
        }
        else if (item.PurchaseItem.UnmodifiedCost.Currencies.ContainsKey(CurrencyType.Prestige.ToString()))
        {
            curType = CurrencyType.Prestige;
        }

        // Any earlier animator is shut down before it is replaced, so a repeated initialization
        // does not leave one running.
        if (walletAnim != null)
        {
            walletAnim.ShutDown();
            walletAnim = null;
        }

        walletAnim = new WalletCountAnimator();
        walletAnim.Init(wallet);
    }

    protected override void OnDestroy()
    {
        if (walletAnim != null)
        {
            walletAnim.ShutDown();
            walletAnim = null;
        }

        // The event is dispatched after the wallet animator is shut down and before the base
        // teardown.
        KoEvents.DispatchEvent(SUMMON_PAGE_COMPLETED);

        base.OnDestroy();
    }

    public void Update()
    {
        if (wallet != null && walletAnim != null)
        {
            // The wallet count animates each frame in the currency chosen in OnInitialize.
            walletAnim.Update(Time.deltaTime, curType);
        }
    }

    public void BoxChange(GachaBoxData boxData)
    {
        boxImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(boxData.spriteAtlas, boxData.sprite);
        boxName.text = CatLocalizationManager.Get.Translate(boxData.id);
        // The box cost stays hidden while summoning. SetUpBoxText shows it once no summons are
        // left.
        cost.gameObject.SetActive(false);
    }

    public void SpawnCard(CatInstance cat)
    {
        // The previous card is despawned first, so only one card is on screen at a time.
        KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");

        IUIPrototype cardPrototype = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype("ui_popup_cat_card_panel_no_blur");
        UITHandle<CatCardEntry> catCard = KoSingletonManager<GlobalUI>.Get.MainUI.SpawnEntityType<CatCardEntry>(cardPrototype, new object[] {
            new CatInstanceAsIterator(cat),
            true
        });

        catCard.Entity.HideExtraPieces();
        catCard.Entity.TurnOffArrows(false);
        catCard.Entity.blackground.SetActive(false);
        catCard.Entity.HideEquipButton(false);
        catCard.Entity.SetParent(cardArea);
    }

    public void SetSummonedCats(List<CatInstance> cats)
    {
        // Clear runs on the old list before the reference is replaced. The caller's list is then
        // stored and used directly, not copied.
        summonedCats.Clear();
        mCatIndex = 0;

        summonedCats = cats;
        canReroll = true;

        // summonsLeft starts at the full count, and the NextCat call right after decrements it.
        summonsLeft = summonedCats.Count;
        NextCat();
    }

    /// <summary>
    /// Update the UI on the popup, when the animation has finished
    /// </summary>
    private void SummonCatAnimFinished()
    {
        // The purchase entry is initialized with the shop manager and item only on the first
        // finished reveal.
        if (firstPopup)
        {
            gachaBoxObj.GetComponent<ShopGachaBoxEntry>().Initialize(manager, item);
            firstPopup = false;
        }

        // NextCat has already advanced mCatIndex, so the revealed cat is at mCatIndex - 1.
        SpawnCard(summonedCats[mCatIndex - 1]);
        // Rerolling is offered when there is no current quest or the quest is not a tutorial.
        // During a tutorial quest the button stays hidden.
        if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null)
        {
            rerollButton.SetActive(canReroll);
        }

        else if(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType != QuestData.QuestType.Tutorial)
        {
            rerollButton.SetActive(canReroll);
        }

        else
        {
            rerollButton.SetActive(false);
        }
        
        nextButton.SetActive(mCatIndex < summonedCats.Count);

        // display the buttons to buy another summons, or reel the next one in

        SetUpBoxText();
    }

    /// <summary>
    /// The reveal step advances mCatIndex and hides both buttons until the animation callback shows
    /// the right ones again.
    /// </summary>
    public void NextCat()
    {
        summonsLeft--;
        SummonCatAnim.Shutdown();

        // A second NextCat within the 0.5 second window of CheckForSkip switches all later reveals
        // to the quick animation.
        if (time > 0 && !quickAnim)
        {
            quickAnim = true;
        }

        // make sure theres more to show, since this function is called one more time
        // to set those buttons to false
        if (mCatIndex < summonedCats.Count)
        {
            // The animation gets the box's minimum rarity and the cat's own rarity, and calls
            // SummonCatAnimFinished when done.
            CatRarity minRarity = gachaBoxData.minimumRarity;
            SummonCatAnim.Create().StartAnim(summonedCats[mCatIndex].data.actorID, minRarity, summonedCats[mCatIndex].data.defaultRarity, quickAnim, SummonCatAnimFinished);
        }

        // The index is advanced even when no cat was left to show, so nextButton goes off when the
        // index passes the end.
        mCatIndex++;

        if (!quickAnim)
        {
            // The skip window only starts while the full animation is in use.
            StartCoroutine(CheckForSkip());
        }

        rerollButton.SetActive(false);
        nextButton.SetActive(mCatIndex < summonedCats.Count);
        canReroll = true;
    }

    public void ReRollNewCat(CatInstance reRolledCat)
    {
        // The cat at mCatIndex - 1 is replaced in place, so the summoned list keeps its length and
        // order.
        summonedCats[mCatIndex - 1] = reRolledCat;

        CatRarity minRarity = gachaBoxData.minimumRarity;
        SummonCatAnim.Create().StartAnim(reRolledCat.data.actorID, minRarity, reRolledCat.data.defaultRarity, quickAnim, SummonCatAnimFinished);
    }

    public void SetupShopManager(IShopManager newManager)
    {
        manager = newManager;
    }

    public override void AnimateAndClose()
    {
        KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");
        SummonCatAnim.Shutdown();
        base.AnimateAndClose();
    }

    public void PurchaseBox()
    {
        // Triggers the purchase through the box entry, then disables further buying and hides the
        // cost.
        gachaBoxObj.GetComponent<ShopGachaBoxEntry>().OnClickPurchase();
        gachaBoxObj.GetComponent<ShopGachaBoxEntry>().AbleToPurchase(false);
        cost.gameObject.SetActive(false);
    }

    public void StartReroll()
    {
        KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");

        // Only the cat currently shown is rerolled. It is announced with "CatReroll" and removed
        // from the inventory. Its replacement is the first result of a single "reroll" GachaRoll
        // that passes the old actor ID.
        CatInstance cat = summonedCats[mCatIndex - 1];
        KoEvents.DispatchEvent("CatReroll", new object[] { cat, 0 });

        KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_box_reveal");
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_cat_card_panel_no_blur");
        CatInventoryManager.Get.RemoveItem(cat);
        ReRollNewCat(KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GachaRoll(gachaBoxData, "reroll", false, 1, cat.data.actorID)[0]);

        gachaBoxObj.GetComponent<ShopGachaBoxEntry>().AbleToPurchase(false);

        // After a reroll the animation callback hides the reroll button. NextCat sets canReroll
        // back to true for the next cat.
        canReroll = false;
    }

    private IEnumerator CheckForSkip()
    {
        // Opens a 0.5 second window, counted down by frame time, during which a further NextCat
        // turns on quick animations.
        time = 0.5f;
        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    ///sets up the box text at the bottom
    /// </summary>
    private void SetUpBoxText()
    {   
        // For example, with 5 summoned cats and 3 summons left, "current" is 3 and "total" is 5.
        mNumberReplacementTable["current"] = summonsLeft;
        mNumberReplacementTable["total"] = summonedCats.Count;
        // While summons remain, the popup shows the remaining count and blocks purchase. At 0, it
        // shows the buy-another text and cost and enables the purchase.
        if (summonsLeft > 0)
        {
            summonAmountText.text = CatLocalizationManager.Get.Translate("summon_page_summons_left", null, mNumberReplacementTable);
            summonAmountText.gameObject.SetActive(true);
            buySummonText.text = CatLocalizationManager.Get.Translate("summon_page_summoning");
            cost.gameObject.SetActive(false);
            gachaBoxObj.GetComponent<ShopGachaBoxEntry>().AbleToPurchase(false);
        }

        else
        {
            buySummonText.text = CatLocalizationManager.Get.Translate("summon_page_buy_another");
            summonAmountText.gameObject.SetActive(false);
            cost.gameObject.SetActive(true);
            gachaBoxObj.GetComponent<ShopGachaBoxEntry>().AbleToPurchase(true);
        }
    }
}
