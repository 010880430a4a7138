/*
 * Shows a popup listing the cats that pass every configured restriction, drawn from the player's
 * cat tickers, their inventory, or both, and reports the chosen cat. OnInitialize reads a Settings
 * value, builds one CatSelectEntry per usable cat into the entries list, and calls Refresh to sync
 * the buttons. Entries call back into ToggleCatEntry. That either closes at once with the cat or,
 * when confirmSelection is set, tracks a single selectedEntry that OnSelectClicked later returns.
 * Every close path passes the result to the Settings callback, and a chosen cat also goes into
 * returnValues.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.UI;

/// <summary>
/// A popup used for selecting a cat from a list of all cats in the player's inventory or cat tickers. Predominately used in battle.
/// </summary>
public class PopupCatSelect : UIPopupBase {

  /// <summary>
  /// Receives the chosen cat, or null when the popup closes without a selection.
  /// </summary>
  public delegate void Callback(CatInstance selectedCat);

  /// <summary>
  /// Picks which collections OnInitialize scans: ticker cats, inventory cats, or both, with ticker
  /// cats listed first.
  /// </summary>
  public enum Source {
    Inventory,
    Battle,
    InventoryAndBattle,
  }

  public struct Settings {
    public bool cancelable;
    public bool confirmSelection;
    public Source source;
    /// <summary>
    /// Every restriction must accept a cat for it to be listed; a null list lets every cat through.
    /// </summary>
    public List<IRestriction<CatInstance>> restrictions;

    /// <summary>
    /// Invoked exactly once per close, from whichever AnimateAndClose overload ends the popup.
    /// </summary>
    public Callback callback;
    public string title;
    public string description;
  }

  // General
  [Header("General")]
  [SerializeField]
  protected GameObject titleRoot;
  [SerializeField]
  protected Text titleLabel;
  [SerializeField]
  protected Text descLabel;
  [SerializeField]
  protected Text noUsableCatsLabel;
  [SerializeField]
  protected GameObject closeButton;
  [SerializeField]
  protected Button selectButton;

  // Content
  [Header("Content")]
  [SerializeField]
  protected GameObject entryPrefab;
  [SerializeField]
  protected Transform container;

  protected Settings settings;
  /// <summary>
  /// At most one entry is selected; it is only used when confirmSelection is on.
  /// </summary>
  protected CatSelectEntry selectedEntry;
  /// <summary>
  /// Order matches creation order, which GetNextEntry and GetPreviousEntry rely on for navigation.
  /// </summary>
  protected List<CatSelectEntry> entries = new List<CatSelectEntry>();

  public PopupCatSelect() : base() {}

  public override void OnInitialize(object[] args) {
    base.OnInitialize(args);

    // Without a Settings value in the first argument, the popup logs and closes, passing null to
    // no callback because settings is still default.
    if (args.Length > 0 && args[0] is Settings) {
      settings = (Settings)args[0];

      // general
      titleRoot.SetActive(!string.IsNullOrEmpty(settings.title));
      closeButton.SetActive(settings.cancelable);
      titleLabel.text = settings.title;
      descLabel.text = settings.description;

      // battle
      if ((settings.source == Source.Battle) || settings.source == Source.InventoryAndBattle) {
        // Ticker cats are added before inventory cats, so with InventoryAndBattle they appear
        // first in the list.
        for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; ++i) {
          CatInstance thisInstance = PlayerInfo.Get.tickerSaves[i].catInstance;
          if (CanUseCat(thisInstance)) {
            GameObject instance = GameObject.Instantiate(entryPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            instance.transform.SetParent(container, false);
            CatSelectEntry entry = instance.GetComponent<CatSelectEntry>();
            entry.Initialize(thisInstance, this);
            entries.Add(entry);
          }
        }
      }

      // inventory
      if ((settings.source == Source.Inventory) || (settings.source == Source.InventoryAndBattle)) {
        List<CatInstance> instances = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
        for (int i = 0; i < instances.Count; ++i) {
          CatInstance thisInstance = instances[i];

          if (CanUseCat(thisInstance)) {
            GameObject instance = GameObject.Instantiate(entryPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            instance.transform.SetParent(container, false);
            CatSelectEntry entry = instance.GetComponent<CatSelectEntry>();
            entry.Initialize(thisInstance, this);
            entries.Add(entry);
          }
        }
      }

      // Run after all entries exist so the empty-list label and the close button reflect the final
      // count.
      Refresh();
    } else {
      KoLogger.LogError("[PopupCatSelect] Initizalization settings not provided");
      AnimateAndClose();
    }
  }

  /// <summary>
  /// With confirmSelection off, a click closes immediately with that cat; a null entry always falls
  /// into the selection branch, so it just clears the current selection.
  /// </summary>
  public void ToggleCatEntry(CatSelectEntry entry) {
    if (settings.confirmSelection || (entry == null)) {
      if (selectedEntry != null) {
        selectedEntry.IsSelected = false;
      }

      selectedEntry = entry;
      if (selectedEntry != null) {
        selectedEntry.IsSelected = true;
      }

      Refresh();
    } else {
      // Closes through the CatInstance overload, so the callback receives the clicked cat rather
      // than null.
      AnimateAndClose(entry.Instance);
    }
  }

  /// <summary>
  /// Finds the entry showing this cat by reference; if none matches, the null entry clears the
  /// selection instead.
  /// </summary>
  public void ToggleCatEntry(CatInstance instance) {
    CatSelectEntry entry = null;
    for (int i = 0; i < entries.Count; ++i) {
      if (entries[i].Instance == instance) {
        entry = entries[i];
        break;
      }
    }

    ToggleCatEntry(entry);
  }

  public void Refresh() {
    selectButton.interactable = selectedEntry != null;
    noUsableCatsLabel.gameObject.SetActive(entries.Count <= 0);
    // The close button is forced on when no cat qualifies, so a non-cancelable popup can still be
    // left.
    closeButton.SetActive(settings.cancelable || entries.Count <= 0);
  }

  public void OnSelectClicked() {
    if (selectedEntry != null) {
      AnimateAndClose(selectedEntry.Instance);
    }
  }

  /// <summary>
  /// Closing without a choice reports null to the callback before the base close runs.
  /// </summary>
  public override void AnimateAndClose() {
    if (settings.callback != null) {
      settings.callback(null);
    }

    base.AnimateAndClose();
  }

  /// <summary>
  /// Calls the base close directly, not the override, so the callback runs once with the cat rather
  /// than again with null.
  /// </summary>
  public void AnimateAndClose(CatInstance catInstance) {
    if (settings.callback != null) {
      settings.callback(catInstance);
    }

    returnValues = new List<object>{ catInstance };

    base.AnimateAndClose();
  }

  protected bool CanUseCat(CatInstance catInstance) {
    bool canUse = true;
    if (settings.restrictions != null) {
      // The loop stops at the first restriction that rejects the cat, so later restrictions are
      // not evaluated.
      for (int i = 0; i < settings.restrictions.Count && canUse; ++i) {
        canUse = settings.restrictions[i].CanUseItem(catInstance);
      }
    }

    return canUse;
  }

  public CatSelectEntry GetNextEntry(CatSelectEntry entry) {
    CatSelectEntry nextEntry = null;
    // The loop stops one short of the end, so the last entry, or an entry not in the list, yields
    // null.
    for (int i = 0; i < entries.Count - 1; ++i) {
      if (entries[i] == entry) {
        nextEntry = entries[i + 1];
        break;
      }
    }

    return nextEntry;
  }

  public CatSelectEntry GetPreviousEntry(CatSelectEntry entry) {
    CatSelectEntry previousEntry = null;
    // Starting at index 1 means the first entry has no previous entry and yields null.
    for (int i = 1; i < entries.Count; ++i) {
      if (entries[i] == entry) {
        previousEntry = entries[i - 1];
        break;
      }
    }

    return previousEntry;
  }
}
