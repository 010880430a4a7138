/*
 * Lists every cat whose data says it can be bought on Caturdays, shows details for the selected
 * one, and buys it through the purchase system. OnInitialize creates one CaturdayEntry per
 * eligible cat and subscribes OnCaturdayEntryClicked to each. It then clicks the entry matching
 * the optional CatData argument, or the first entry. OnCaturdayEntryClicked keeps selectedEntry
 * and updates the preview, cost, title and description. ClickPurchase buys the selected cat and
 * shows a wait popup until the purchase callback reports success or a localized failure.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Store;

public class PopupCaturday : UIPopupBase {

  [SerializeField]
  [Header("Scroll Area")]
  protected Transform scrollContainer;
  [SerializeField]
  protected GameObject scrollItemPrefab;
  [SerializeField]
  protected ScrollRect scrollRect;
  [SerializeField]
  protected GridLayoutGroup grid;

  [SerializeField]
  [Header("Details Area")]
  protected Transform previewContainer;
  [SerializeField]
  protected GameObject previewPrefab;
  [SerializeField]
  protected Text catTitleLabel;
  [SerializeField]
  protected Text catDescriptionLabel;
  [SerializeField]
  protected CostComponent costComponent;

  /// <summary>
  /// Created once in OnInitialize only when both the preview container and prefab are assigned, so
  /// it can stay null.
  /// </summary>
  protected ShopCatPreview preview;
  protected CaturdayEntry selectedEntry;
  /// <summary>
  /// Handle to the wait popup shown during a purchase, cleared when the purchase callback runs.
  /// </summary>
  protected UIHandle waitHandle;
  protected List<CaturdayEntry> entries;

  public PopupCaturday() : base() {}

  public override void OnInitialize(object[] args) {
    base.OnInitialize(args);

    CatData thisCatData = null;
    // An optional CatData argument chooses which cat starts selected; anything else leaves the
    // first entry selected.
    if (args.Length > 0 && args[0] is CatData) {
      thisCatData = args[0] as CatData;
    }

    List<CatData> catDatas = CharacterManager.Get.GetAllCatData();
    entries = new List<CaturdayEntry>(catDatas.Count);
    // Indexes the filtered entries list, not catDatas; e.g. catDatas [A not buyable, B, C] with C
    // passed gives entries [B, C] and index 1.
    int startSelectIndex = 0;
    if (previewContainer && previewPrefab) {
      GameObject prefab = GameObject.Instantiate(previewPrefab);
      prefab.transform.SetParent(previewContainer, false);
      preview = prefab.GetComponent<ShopCatPreview>();
    }

    for (int i = 0; i < catDatas.Count; ++i) {
      CatData catData = catDatas[i];
      if (catData != null && catData.IsPurchasableOnCaturdays()) {
        GameObject prefab = GameObject.Instantiate(scrollItemPrefab);
        prefab.transform.SetParent(scrollContainer, false);
        CaturdayEntry entry = prefab.GetComponent<CaturdayEntry>();
        entry.Initialize(catData);
        entry.onClickEntry += OnCaturdayEntryClicked;
        entries.Add(entry);

        // Matched by reference, so only the same CatData object picked from the list selects its
        // entry.
        if (catData == thisCatData) {
          startSelectIndex = entries.Count - 1;
        }
      }
    }

    // With no eligible cats nothing is selected and the details area is left unset.
    if (entries.Count > 0) {
      entries[startSelectIndex].ClickEntry();
    }
  }

  public void ClickPurchase() {
    // The eligibility check is repeated at purchase time, so a selected cat that is no longer
    // buyable is ignored.
    if (selectedEntry && (selectedEntry.catData.IsPurchasableOnCaturdays())) {
      // Records which cat is being bought on the purchase manager before the purchase request
      // starts.
      CatPurchaseManager.Get.caturdayCatToPurchase = selectedEntry.catData.actorID;
      waitHandle = Manager.Spawn("ui_popup_simple_wait", CatLocalizationManager.Get.Translate("ui_please_wait"));

      KoPurchaseItem PurchaseItem = CatPurchaseManager.Get.GetPurchaseItem(selectedEntry.catData.caturdayPurchaseItemID);
      // The delegate runs when the purchase finishes and always removes the wait popup first,
      // whether or not the purchase succeeded.
      KoPurchaseManager.Get.PurchaseItem(PurchaseItem, GetType().Name, delegate(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar) {
        Manager.DespawnHandle(waitHandle);
        waitHandle = null;

        if (result.IsSuccessful) {
          preview.Refresh(ActorID.Null);
          selectedEntry.Refresh();
          Manager.Spawn("ui_popup_new_cat_in_inventory");
        } else {
          Dictionary<string, double> data = new Dictionary<string, double>();
          data["resultCode"] = (double)result.resultCode;

          // The result code is padded to four digits, e.g. code 7 becomes the key
          // purchase_failed_code_0007.
          string code = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
          // Codes without a translation fall back to a generic failure message.
          if (!CatLocalizationManager.Get.HasKey(code)) {
            code = "purchase_failed_unknown_code";
          }

          string title = CatLocalizationManager.Get.Translate("shop_result");
          string message = CatLocalizationManager.Get.Translate(code, null, data);
          Manager.Spawn("ui_popup_simple_okay", title, message);
        }
      }, 1.0);
    }
  }

  /// <summary>
  /// Moves the highlight from the previous entry to this one, then rebuilds every assigned part of
  /// the details area from the entry's CatData.
  /// </summary>
  protected void OnCaturdayEntryClicked(CaturdayEntry entry) {
    if (selectedEntry) {
      selectedEntry.SetSelected(false);
    }

    selectedEntry = entry;
    selectedEntry.SetSelected(true);

    if (preview) {
      preview.Refresh(entry.catData.actorID);
      // The preview's saturation follows whether the cat is currently purchasable on Caturdays.
      preview.SaturateImages(entry.catData.IsPurchasableOnCaturdays());
    }

    if (costComponent) {
      KoPurchaseItem item = CatPurchaseManager.Get.GetPurchaseItem(entry.catData.caturdayPurchaseItemID);
      // The cost comes from the cat's Caturday purchase item at a scalar of 1.0.
      costComponent.SetCost(item, 1.0);
    }

    if (catTitleLabel) {
      catTitleLabel.text = CatLocalizationManager.Get.Translate(entry.catData.name);
      catTitleLabel.color = entry.catData.rarityColor;
    }

    if (catDescriptionLabel) {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      // The faction key is the faction enum name in lowercase after a faction_ prefix, and its
      // translation fills the faction placeholder.
      replacements["faction"] = CatLocalizationManager.Get.Translate("faction_" + entry.catData.Faction.ToString().ToLower());
      catDescriptionLabel.text = CatLocalizationManager.Get.Translate("cat_faction", replacements);
    }
  }
}
