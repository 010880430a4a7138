/*
 * Runs an in-game debug overlay whose controls are built at runtime from prefabs. Other code calls
 * the static Add, Set, Rename and Remove methods, which go through the single Instance recorded in
 * Awake. Those methods do nothing while no instance exists or the needed prefab and container are
 * unassigned. Whether the overlay and the category chooser are shown is held in Animator bool
 * parameters rather than in fields, and the Category property picks which serialized panel is
 * active. Buttons, option buttons, inventory rows and snapshot rows are kept in lists so they can
 * be filtered, renamed, removed or rebuilt, while sliders and console lines are created without
 * being tracked.
 */
namespace Quavarel {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    using Quavarel.Debugging;
    using Quavarel.Managers;

    public class KoDebugger : KoBaseMonoBehaviour {
        [Header("General")]
        [SerializeField] private Animator rootAnimator = null;
        /// <summary>
        /// Cloned once for each distinct title passed to SetLabel, and the clones are parented
        /// under infoLabelContainer.
        /// </summary>
        [SerializeField] private KoDebugLabel infoLabelPrefab = null;
        [SerializeField] private Transform infoLabelContainer = null;
        [Space]
        [SerializeField]private RectTransform debuggerRoot = null;
        [Header("Categories")]
        [SerializeField] private KoDebugCategory defaultCategory = KoDebugCategory.Buttons;
        [SerializeField] private Animator categoryAnimator = null;
        [SerializeField] private Text currentCategoryLabel = null;
        /// <summary>
        /// Indexed by the int value of Category: the panel at that index is activated and every
        /// other panel is deactivated.
        /// </summary>
        [SerializeField] private GameObject[] categoryPanels = null;
        [Header("Buttons")]
        [SerializeField] private KoDebugButton buttonPrefab = null;
        [SerializeField] private Transform buttonContainer = null;
        /// <summary>
        /// Cloned once per option each time a multi-select button is clicked, and the clones are
        /// placed under multiSelectButtonContainer.
        /// </summary>
        [SerializeField] private KoDebugButton multiSelectButtonPrefab = null;
        [SerializeField] private Transform multiSelectButtonContainer = null;
        [Header("Shop")]
        [SerializeField] private KoDebugSlider sliderPrefab = null;
        [SerializeField] private Transform sliderContainer = null;
        [Header("Console")]
        [SerializeField] private KoDebugLabel consolePrefab = null;
        [SerializeField] private Transform consoleContainer = null;
        [Header("Inventory")]
        [SerializeField] private KoDebugInventoryEntry inventoryEntryPrefab = null;
        [SerializeField] private Transform inventoryEntryContainer = null;
        [Header("Snapshots")]
        [SerializeField] protected KoDebugSnapshotEntry snapshotEntryPrefab = null;
        [SerializeField] protected Transform snapshotEntryContainer = null;
        [SerializeField] protected InputField newSnapshotNameInputField = null;
        [Space]
        public bool logInfos = false;
        public bool logWarnings;
        public bool logErrors;
        public bool logExceptions;
        public bool logAssertions;

        /// <summary>
        /// Assigned in Awake, so if several instances awaken the last one wins. All static helpers
        /// route through it and silently do nothing while it is null or destroyed.
        /// </summary>
        public static KoDebugger Instance { get; private set; }

        /// <summary>
        /// Touch count from the previous frame, which lets Update react only on the frame where a
        /// fourth finger lands.
        /// </summary>
        private int lastTouchCount = 0;
        private int category = 0;
        /// <summary>
        /// Holds only buttons created by AddGeneralButton. FilterButtons, RenameGeneralButton and
        /// RemoveGeneralButton search this list by initialTitle.
        /// </summary>
        private readonly List<KoDebugButton> debugButtons = new List<KoDebugButton>();
        private readonly List<KoDebugButton> multiSelectButtons = new List<KoDebugButton>();
        private readonly List<KoDebugInventoryEntry> inventoryEntries = new List<KoDebugInventoryEntry>();
        private readonly List<KoDebugSnapshotEntry> snapshotEntries = new List<KoDebugSnapshotEntry>();
        /// <summary>
        /// Keyed by the title given to SetLabel, so each title maps to a single label clone.
        /// </summary>
        private readonly Dictionary<HashedString, KoDebugLabel> infoLabels = new Dictionary<HashedString, KoDebugLabel>();
        public static IDebugSaveUtility DebugSaveUtility {
            // Null when the serialization manager does not exist, or when it does not implement
            // IDebugSaveUtility because of the as-cast. The snapshot methods check for null before
            // using it.
            get { return KoSingletonManager<KoSerializationManager>.Exists ? KoSingletonManager<KoSerializationManager>.Get as IDebugSaveUtility : null; }
        }

        /// <summary>
        /// Current inner category the debugger is displaying.
        /// </summary>
        public int Category {
            get { return category; }
            set {
                category = value;
                // Out-of-range values, such as -1 or a value at or past the array length, leave
                // every panel inactive because no index matches.
                if(categoryPanels != null) {
                    for(int i = 0; i < categoryPanels.Length; i++) {
                        GameObject panel = categoryPanels[i];
                        if(panel) {
                            panel.SetActive(i == category);
                        }
                    }
                }
                // Choosing a category always closes the chooser panel.
                IsCategoryPanelOpen = false;
                if(currentCategoryLabel) {
                    string value_string = "Unknown";
                    // Values outside KoDebugCategory show "Unknown" rather than the raw number.
                    if(Enum.IsDefined(typeof(KoDebugCategory), category)) {
                        value_string = ((KoDebugCategory)category).ToString();
                    }
                    currentCategoryLabel.text = value_string;
                }
            }
        }

        /// <summary>
        /// True if the category seletion panel is currently open.
        /// </summary>
        public bool IsCategoryPanelOpen {
            // The open state lives only in the animator's CategoriesVisible bool. Without an
            // animator it reads false and writes are ignored.
            get { return categoryAnimator ? categoryAnimator.GetBool("CategoriesVisible") : false; }
            set {
                if(categoryAnimator) {
                    categoryAnimator.SetBool("CategoriesVisible", value);
                }
            }
        }

        /// <summary>
        /// If true the debugger is open.
        /// </summary>
        public bool IsOpen {
            // Same pattern with IsDebuggerOpen: the animator parameter is the only record of
            // whether the overlay is shown.
            get { return rootAnimator ? rootAnimator.GetBool("IsDebuggerOpen") : false; }
            set {
                if(rootAnimator) {
                    rootAnimator.SetBool("IsDebuggerOpen", value);
                }
            }
        }

        /// <summary>
        /// Applies the default category and becomes the debugger that the game adds its buttons to.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            // Goes through the property setter, so panels, chooser and label are all synced at
            // start.
            Category = (int)defaultCategory;
            // Assigned after base.Awake and the category setup, so static calls made during those
            // steps find no instance and have no effect.
            Instance = this;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        protected void Update() {
			// Space toggles the overlay on key-down. The touch check fires only on the change into
			// exactly four touches. For example, counts of 3 then 4 toggle once, while 4, 4, 4
			// over later frames do not toggle again because lastTouchCount is already 4.
			if(Input.GetKeyDown(KeyCode.Space) || (lastTouchCount != 4 && Input.touchCount == 4)) {
                IsOpen = !IsOpen;
            }
            // Recorded after the check so that the comparison above always uses the previous
            // frame's count.
            lastTouchCount = Input.touchCount;
        }

        /// <summary>
        /// Parameters follow Unity's log callback shape: message, stack trace and type. LogType
        /// here is UnityEngine.LogType, because KoLogger.LogType is nested in KoLogger and is not
        /// in scope.
        /// </summary>
        protected void ErrorLogHandler(string logString, string stackTrace, LogType type) {
            if((type == LogType.Log && logInfos) ||
                (type == LogType.Warning && logWarnings) ||
                (type == LogType.Error && logErrors) ||
                (type == LogType.Exception && logExceptions) ||
                (type == LogType.Assert && logAssertions)) {
                // Each accepted message becomes a new console entry containing the message, a
                // blank line, a purple rich-text heading and then the stack trace.
                AddLogToConsole(string.Format("{0}\n\n<color=purple>Stacktrace:</color>\n{1}", logString, stackTrace));
            }
        }

        /// <summary>
        /// Creates a new save snapshot from the inputfield with the currently assigned name.
        /// </summary>
        public void CreateNewSnapshot() {
            if(newSnapshotNameInputField && DebugSaveUtility != null) {
                string name = newSnapshotNameInputField.text;
                // Only the first SnapshotInfo argument is percent-escaped, and the raw text is
                // passed as the second. For example, "my save" becomes "my%20save".
                name = Uri.EscapeUriString(name);
                DebugSaveUtility.SaveSnapshot(new SnapshotInfo(name, newSnapshotNameInputField.text));
            }
            // Runs even when nothing was saved, so the list reflects the utility's current
            // snapshots, or is emptied when the utility is absent.
            RefreshSnapshots();
        }

        /// <summary>
        /// Filters all general buttons with the given filterString.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        public void FilterButtons(string filter) {
            // Lower-casing both sides makes the match case-insensitive. An empty filter matches
            // every button, since every string contains the empty string, while a null filter
            // throws here.
            filter = filter.ToLower();
            for(int i = 0; i < debugButtons.Count; i++) {
                KoDebugButton button = debugButtons[i];
                if(button) {
                    // Only visibility changes: hidden buttons stay in debugButtons and are still
                    // found by rename and remove.
                    button.gameObject.SetActive(button.initialTitle.ToLower().Contains(filter));
                }
            }
        }

        /// <summary>
        /// Filters all multi select buttons with the given filterString.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        public void FilterMultiSelectButtons(string filter) {
            // Same case-insensitive substring rule as FilterButtons, applied to the option buttons
            // of the most recently opened multi-select.
            filter = filter.ToLower();
            for(int i = 0; i < multiSelectButtons.Count; i++) {
                KoDebugButton button = multiSelectButtons[i];
                if(button) {
                    button.gameObject.SetActive(button.initialTitle.ToLower().Contains(filter));
                }
            }
        }

        /// <summary>
        /// Filters all inventory entries with the given filterString.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        public void FilterInventoryEntries(string filter) {
            filter = filter.ToLower();
            for(int i = 0; i < inventoryEntries.Count; i++) {
                KoDebugInventoryEntry entry = inventoryEntries[i];
                if(entry) {
                    // Name of item may be different from class name.
                    entry.gameObject.SetActive(entry.InventoryItem.Name.ToLower().Contains(filter) ||
                        entry.InventoryItem.GetType().Name.ToLower().Contains(filter));
                }
            }
        }

        /// <summary>
        /// Refreshes the current inventory entries.
        /// </summary>
        public void RefreshInventory() {
            // Old rows are destroyed and the list is cleared before rebuilding, so repeated
            // refreshes do not pile up rows.
            for(int i = 0; i < inventoryEntries.Count; i++) {
                Destroy(inventoryEntries[i].gameObject);
            }
            inventoryEntries.Clear();
            if(KoSingletonManager<KoInventoryManager>.Exists && inventoryEntryPrefab && inventoryEntryContainer) {
                // Called with an empty restriction array, and every non-null item returned gets
                // one row.
                List<IItem> items = KoSingletonManager<KoInventoryManager>.Get.GetItems(new IRestriction<IItem>[0]);
                for(int i = 0; i < items.Count; i++) {
                    IItem item = items[i];
                    if(item != null) {
                        // Activating the clone makes it visible even when the prefab template
                        // itself is inactive.
                        GameObject clone = Instantiate(inventoryEntryPrefab.gameObject);
                        clone.SetActive(true);
                        // Passing false makes the clone keep its local layout values instead of
                        // its world position, which suits UI placed under a container.
                        clone.transform.SetParent(inventoryEntryContainer, false);
                        KoDebugInventoryEntry entry = clone.GetComponent<KoDebugInventoryEntry>();
                        entry.Initialize(item);
                        inventoryEntries.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the current snapshots list.
        /// </summary>
        public void RefreshSnapshots() {
            // Same destroy, clear and rebuild cycle as RefreshInventory, driven by the snapshots
            // the save utility reports.
            for(int i = 0; i < snapshotEntries.Count; i++) {
                Destroy(snapshotEntries[i].gameObject);
            }
            snapshotEntries.Clear();
            // With no save utility, the list is only emptied.
            if(DebugSaveUtility != null) {
                IList<SnapshotInfo> snapshots = DebugSaveUtility.GetSaveSnapshots();
                for(int i = 0; i < snapshots.Count; i++) {
                    SnapshotInfo item = snapshots[i];
                    if(item != null) {
                        GameObject clone = Instantiate(snapshotEntryPrefab.gameObject);
                        clone.SetActive(true);
                        clone.transform.SetParent(snapshotEntryContainer, false);
                        KoDebugSnapshotEntry entry = clone.GetComponent<KoDebugSnapshotEntry>();
                        entry.Initialize(item);
                        snapshotEntries.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the button with the given inital label and renames it to the assigned value.
        /// </summary>
        /// <param name="buttonInitialLabel">Initial label of button.</param>
        /// <param name="newValue">New text value assigned to the label.</param>
        public static void RenameGeneralButton(string buttonInitialLabel, string newValue) {
            if(Instance) {
                for(int i = 0; i < Instance.debugButtons.Count; i++) {
                    KoDebugButton button = Instance.debugButtons[i];
                    // Compares against initialTitle rather than the visible text, so a button can
                    // be renamed again and again using its original label. Only the first match is
                    // changed.
                    if(button && buttonInitialLabel == button.initialTitle) {
                        button.label.text = newValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the button with thegiven initial label and destroys it.
        /// </summary>
        /// <param name="buttonInitialLabel">Initial label of button to be removed.</param>
        /// <returns>True, if the button was found.</returns>
        public static bool RemoveGeneralButton(string buttonInitialLabel) {
            bool result = false;
            if(Instance) {
                for(int i = 0; i < Instance.debugButtons.Count; i++) {
                    KoDebugButton button = Instance.debugButtons[i];
                    if(button && buttonInitialLabel == button.initialTitle) {
                        Destroy(button.gameObject);
                        // The list entry is removed together with the object so that later lookups
                        // do not see the destroyed button.
                        Instance.debugButtons.RemoveAt(i);
                        result = true;
                        break;
                    }
                }
            }
            // Also false when no instance exists.
            return result;
        }

        /// <summary>
        /// Adds a new "General" button with an action.
        /// </summary>
        /// <param name="buttonLabel">Name of the button.</param>
        /// <param name="action">Action called on click.</param>
        public static void AddGeneralButton(string buttonLabel, KoDebugButton.KoDebugButtonAction action) {
            if(Instance && Instance.buttonPrefab && Instance.buttonContainer) {
                KoDebugButton created = null;
                // Looks for an existing button with the same initial title, so registering a label
                // again rebinds its action instead of adding a second button.
                for(int i = 0; i < Instance.debugButtons.Count; i++) {
                    KoDebugButton button = Instance.debugButtons[i];
                    if(button && button.initialTitle == buttonLabel) {
                        created = button;
                        break;
                    }
                }
                if(created) {
                    created.Initialize(buttonLabel, action);
                }
                else {
                    GameObject clone = Instantiate(Instance.buttonPrefab.gameObject);
                    clone.SetActive(true);
                    clone.transform.SetParent(Instance.buttonContainer, false);
                    KoDebugButton button = clone.GetComponent<KoDebugButton>();
                    button.Initialize(buttonLabel, action);
                    Instance.debugButtons.Add(button);
                }
            }
        }

        /// <summary>
        /// Adds a new "General" button with an action (which allows to change its text later).
        /// </summary>
        /// <param name="buttonLabel">Name of the button.</param>
        /// <param name="action">Action called on click.</param>
        public static void AddGeneralButton(string buttonLabel, KoDebugButton.KoDebugButtonActionReplaceText action) {
            if(Instance && Instance.buttonPrefab && Instance.buttonContainer) {
                KoDebugButton created = null;
                // Same find-or-create logic as the other overload; only the delegate type handed
                // to Initialize differs.
                for(int i = 0; i < Instance.debugButtons.Count; i++) {
                    KoDebugButton button = Instance.debugButtons[i];
                    if(button && button.initialTitle == buttonLabel) {
                        created = button;
                        break;
                    }
                }
                if(created) {
                    created.Initialize(buttonLabel, action);
                }
                else {
                    GameObject clone = Instantiate(Instance.buttonPrefab.gameObject);
                    clone.SetActive(true);
                    clone.transform.SetParent(Instance.buttonContainer, false);
                    KoDebugButton button = clone.GetComponent<KoDebugButton>();
                    button.Initialize(buttonLabel, action);
                    Instance.debugButtons.Add(button);
                }
            }
        }

        /// <summary>
        /// Adds a new slider to the "Shop" panel to add arbitrary current values directly.
        /// </summary>
        /// <param name="currency">The currency type affected by this slider.</param>
        /// <param name="minValue">Minimum value for slider.</param>
        /// <param name="maxValue">Maximum value for slider.</param>
        public static void AddSlider(string currency, float minValue = 0, float maxValue = 1000000f) {
            if(Instance && Instance.sliderPrefab && Instance.sliderContainer) {
                // Sliders are not stored in any list, so each call adds another slider, and none
                // can be filtered or removed through this class.
                GameObject clone = Instantiate(Instance.sliderPrefab.gameObject);
                clone.SetActive(true);
                clone.transform.SetParent(Instance.sliderContainer, false);
                KoDebugSlider slider = clone.GetComponent<KoDebugSlider>();
                slider.Initialize(currency, minValue, maxValue);
            }
        }

        /// <summary>
        /// Adds a new multi select button to the "General" panel.
        /// </summary>
        /// <param name="buttonLabel">The button title.</param>
        /// <param name="options">Different options, which will replace the title text after a selection is made.</param>
        /// <param name="action">The action called when an option is selected.</param>
        /// <param name="closeOnSelection">If true, the panel containing the available options closes upon selection.</param>
        public static void AddMultiSelectButton(string buttonLabel, List<string> options, KoDebugButton.KoDebugMultiSelectButtonCallback action, bool closeOnSelection = true) {
            // Registers a general button whose click builds the option list. The closure captures
            // the options list itself, so entries added to it after this call appear on the next
            // click.
            AddGeneralButton(buttonLabel, new KoDebugButton.KoDebugButtonAction(delegate {
                if(Instance && Instance.multiSelectButtonPrefab && Instance.multiSelectButtonContainer) {
                    // Option buttons from the previously opened multi-select are destroyed first,
                    // so only the current button's options are shown.
                    Instance.multiSelectButtons.ForEach(delegate (KoDebugButton button) {
                        Destroy(button.gameObject);
                    });
                    Instance.multiSelectButtons.Clear();
                    for(int i = 0; i < options.Count; i++) {
                        GameObject clone = Instantiate(Instance.multiSelectButtonPrefab.gameObject);
                        clone.SetActive(true);
                        clone.transform.SetParent(Instance.multiSelectButtonContainer, false);
                        // Copied into a local for each iteration because the loop variable i is
                        // shared by all iterations. A closure reading options[i] would run after
                        // the loop with i equal to options.Count.
                        string optionLabel = options[i];
                        KoDebugButton button = clone.GetComponent<KoDebugButton>();
                        Instance.multiSelectButtons.Add(button);
                        button.Initialize(options[i], new KoDebugButton.KoDebugButtonAction(delegate {
                            if(action != null) {
                                action(optionLabel);
                            }
                            // On close, the view returns to the Buttons panel and the general
                            // button shows its title and the choice on two lines, so "Difficulty"
                            // and "Hard" become "Difficulty\nHard". Because renaming matches
                            // initialTitle, a later choice replaces the text rather than appending
                            // to it.
                            if(closeOnSelection) {
                                Instance.Category = (int)KoDebugCategory.Buttons;
                                RenameGeneralButton(buttonLabel, string.Format("{0}\n{1}", buttonLabel, optionLabel));
                            }
                        }));
                    }
                    // Setting Category writes the enum name into the label, so the label is
                    // overwritten with the button's title afterwards. Swapping these two steps
                    // would lose the title.
                    Instance.Category = (int)KoDebugCategory.MultiSelect;
                    if(Instance.currentCategoryLabel) {
                        Instance.currentCategoryLabel.text = buttonLabel;
                    }
                }
            }));
        }

        /// <summary>
        /// Creates a new spearated field for debug info, which can be set via script, using the labelTitle.
        /// </summary>
        /// <param name="labelTitle">Identifier for info label.</param>
        /// <param name="labelValue">Value of info label.</param>
        public static void SetLabel(string labelTitle, string labelValue) {
            if(Instance && Instance.infoLabelPrefab && Instance.infoLabelContainer) {
                KoDebugLabel label = null;
                // The title is written only when the label is first created. Later calls with the
                // same title update only the value.
                if(!Instance.infoLabels.TryGetValue(labelTitle, out label)) {
                    GameObject clone = Instantiate(Instance.infoLabelPrefab.gameObject);
                    clone.SetActive(true);
                    clone.transform.SetParent(Instance.infoLabelContainer, false);
                    label = clone.GetComponent<KoDebugLabel>();
                    label.label.text = labelTitle;
                    Instance.infoLabels[labelTitle] = label;
                }
                label.inputField.text = labelValue;
            }
        }

        /// <summary>
        /// Write directly to the debug console.
        /// </summary>
        /// <param name="log">Text to be written to console.</param>
        public static void AddLogToConsole(string log) {
            // Each call adds a new entry, and nothing in this class removes console entries.
            if(Instance && Instance.consolePrefab && Instance.consoleContainer) {
                GameObject clone = Instantiate(Instance.consolePrefab.gameObject);
                clone.SetActive(true);
                clone.transform.SetParent(Instance.consoleContainer, false);
                KoDebugLabel label = clone.GetComponent<KoDebugLabel>();
                label.label.text = log;
            }
        }
    }
}
