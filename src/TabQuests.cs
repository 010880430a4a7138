/*
 * Runs the quest tab: it creates one list entry per visible quest, picks a quest to showcase, and
 * fills a detail view for the selected quest with its rounds, DPS warning, next rewards and a
 * layout that depends on the quest type. OnInitialize registers for quest start and end events and
 * starts SlowLoadComponents, which builds the entries and then calls SelectCategory and
 * SelectQuest. SelectQuest stores CurrentData, clears the reward list and calls Refresh, which
 * reads CurrentData and finishes with SetConfigState. A second panel lists reward milestones.
 * BuildRewards fills the milestones, rewards and instance fields that RefreshRewards reads, and
 * ClearRewards empties them again.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabQuests : UIPopupBase, IEventListener
{
    /// <summary>
    /// Reward entries spawned by BuildRewards, kept index-parallel with milestones so that
    /// rewards[i] shows milestones[i]; ClearRewards destroys and empties them.
    /// </summary>
    protected List<QuestRewardEntry> rewards = new List<QuestRewardEntry>();
    /// <summary>
    /// Location/reward pairs collected by BuildRewards and sorted ascending by location.
    /// </summary>
    protected List<QuestRewardPopup.Milestone> milestones = new List<QuestRewardPopup.Milestone>();
    /// <summary>
    /// The selected quest, set by SelectQuest and nulled by ClearCurrentQuest; while it is null,
    /// Refresh only updates entries and the start button.
    /// </summary>
    public QuestData CurrentData { get; protected set; }

    [SerializeField]
    protected Transform eventEntryContainer;

    [SerializeField]
    protected GameObject noEventRoot;

    [SerializeField]
    protected GameObject catPost;
    [SerializeField]
    protected GameObject questInfo;
    [SerializeField]
    protected GameObject questScroll;
    [SerializeField]
    protected GameObject categoryScroll;
    [SerializeField]
    protected Text categoryBackText;
    [SerializeField]
    protected Image categoryBackBG;

    [SerializeField]
    protected Text startButtonText;
    [SerializeField]
    protected Button startButton;

    [SerializeField, Header("Prefabs")]
    protected GameObject eventEntryPrefab;
    [SerializeField]
    protected GameObject campaignEntryPrefab;
    [SerializeField]
    protected GameObject challengeEntryPrefab;

    [SerializeField, Header("Rewards")]
    GameObject rewardContainer;
    [SerializeField]
    GameObject rewardPanel;
    [SerializeField]
    KoLocalizableText rewardButtonText;

    /// <summary>
    /// Entry components in display order: the showcased quest is inserted at the front and every
    /// other entry is appended.
    /// </summary>
    protected List<EventEntry> eventEntries = new List<EventEntry>();
    [SerializeField]
    GameObject infoPanel;

    [SerializeField, Header("QuestInfo")]
    Text title;
    [SerializeField]
    GameObject stats;
    [SerializeField]
    Text dpsWarning;
    [SerializeField]
    Image dpsCatHead;
    [SerializeField]
    Image dpsGradient;
    [SerializeField]
    Color dpsLow;
    [SerializeField]
    Color dpsOK;
    [SerializeField]
    Color dpsLowSprite;
    [SerializeField]
    Color dpsOKSprite;
    /// <summary>
    /// Round slot widgets; Refresh numbers them from a block offset that is a multiple of ten.
    /// </summary>
    [SerializeField]
    QuestRoundInfo[] rounds;
    [SerializeField]
    Image backgrounds;
    [SerializeField]
    Image catImage;
    [SerializeField]
    Image catImage2;
    [SerializeField]
    Image bossImage;
    [SerializeField]
    Text description;

    [SerializeField, Header("challengeButton")]
    GameObject lockedObject;
    [SerializeField]
    Button challengeButton;
    [SerializeField]
    Image challengeButtonIcon;


    [SerializeField, Header("StateObjects")]
    GameObject spacer;
    [SerializeField]
    GameObject verticleSpacer;
    [SerializeField]
    GameObject tip;
    [SerializeField]
    GameObject banner;
    [SerializeField]
    GameObject topBar;
    [SerializeField]
    GameObject rewardSpacer;
    [SerializeField]
    GameObject rules;
    [SerializeField]
    GameObject[] rulesEntries;
    [SerializeField]
    Text[] rulesText;

    [SerializeField]
    Text rewardTitle;
    [SerializeField, Space]
    GameObject nextRoundRewardRoot;
    [SerializeField]
    Text nextRoundRewardLabel;
    [SerializeField]
    GameObject nextRoundRewardContainer;
    /// <summary>
    /// The single live next-round reward preview; Refresh destroys it before creating a new one so
    /// repeated refreshes don't stack previews.
    /// </summary>
    GameObject nextRoundRewardObject;
    [SerializeField, Space]
    GameObject nextRewardRoot;
    [SerializeField]
    Text nextRewardLabel;
    [SerializeField]
    GameObject nextRewardContainer;
    GameObject nextRewardObject;

    /// <summary>
    /// Set from the first OnInitialize argument; when present, the first visible quest of this type
    /// is showcased instead of the running quest.
    /// </summary>
    protected QuestData.QuestType? questTypeToShowcase;

    /// <summary>
    /// Found lazily on the first Refresh; if the scene has none it stays null and the switching
    /// check is skipped.
    /// </summary>
    BackgroundSwitcher switcher;

    /// <summary>
    /// True while the reward panel is showing; OpenRewards flips it and ClearRewards resets it to
    /// false.
    /// </summary>
    bool inRewards;
    /// <summary>
    /// The player's instance for CurrentData, captured by BuildRewards; RefreshRewards compares it
    /// with the running quest instance to decide which milestones are locked.
    /// </summary>
    QuestInstance instance;

    #region IUIPrototype implementation

    protected override void Awake()
    {
        HideCanvasGroup();
        base.Awake();
    }

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        // Only a QuestType in the first argument is used; any other argument leaves the showcase
        // type unset.
        if (args.Length > 0 && args[0] is QuestData.QuestType)
            questTypeToShowcase = (QuestData.QuestType)args[0];

        // Starting a quest closes this tab, and ending one refreshes entries and details in place.
        KoEvents.RegisterEventListener("questStarted", this, delegate(EventParamsInfo epi)
        {
            AnimateAndClose();
        });
        KoEvents.RegisterEventListener("questEnded", this, delegate(EventParamsInfo epi)
        {
            Refresh();
        });

        inAnimation = null;
        outAnimation = null;
        // StartCoroutine runs the body up to its first yield at once, so every entry exists before
        // the Refresh below; only the showcase selection waits a frame. Switching to the category
        // scroll while CurrentData is null also shows the cat post.
        StartCoroutine(SlowLoadComponents());
        ChangeQuestScrollState(false);

        infoPanel.SetActive(true);
        rewardPanel.SetActive(false);

        Refresh();
    }

    /// <summary>
    /// Instantiates an entry per visible quest with a prefab chosen by quest type, counts
    /// challenges that can be played, then selects a quest. If the showcase quest can't be
    /// selected, it falls back to the last played quest, then to a fixed quest ID. The fallbacks
    /// run only once the core tutorial is done and no dialogue is running.
    /// </summary>
    IEnumerator SlowLoadComponents()
    {
        List<QuestData> sortedQuests = new List<QuestData>(KoSingletonManager<CatQuestManager>.Get.Quests);

        QuestData questToShowcase = null;
        int challengesAvailable = 0;

        for (int i = 0; i < sortedQuests.Count; i++)
        {
            QuestData data = sortedQuests[i];

            if (data == null || !data.IsVisibleInQuestList()) continue;

            GameObject prefab = null;

            switch (data.eventType)
            {
                case QuestData.QuestType.Challenge:
                    prefab = challengeEntryPrefab;
                    break;
                case QuestData.QuestType.Campaign:
                case QuestData.QuestType.Tutorial:
                    prefab = campaignEntryPrefab;
                    break;
                case QuestData.QuestType.Event:
                    prefab = eventEntryPrefab;
                    break;
            }

            var go = Instantiate(prefab);
            go.transform.SetParent(eventEntryContainer, false);
            var entry = go.GetComponent<EventEntry>();
            entry.Initialize(data, this);

            // A challenge counts as available only while it is Open or InProgress; the count
            // drives the challenge button below.
            if (data.eventType == QuestData.QuestType.Challenge)
            {
                if (data.GetState() == QuestData.State.InProgress || data.GetState() == QuestData.State.Open)
                    challengesAvailable++;
            }

            // The first match wins. With a requested type, that is the first visible quest of the
            // type. Without one, it is the quest of the running instance, unless that quest is a
            // tutorial.
            if (questToShowcase == null && data.IsVisibleInQuestList())
            {
                if (questTypeToShowcase != null)
                {
                    if (data.eventType == questTypeToShowcase)
                        questToShowcase = data;
                }
                else if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == data && data.eventType != QuestData.QuestType.Tutorial)
                    questToShowcase = data;
            }

            // The showcased entry goes to sibling index 1 and to the front of eventEntries;
            // entries that come after it in the loop still go to the end.
            if (questToShowcase == data)
            {
                go.transform.SetSiblingIndex(1);
                eventEntries.Insert(0, entry);
            }
            else
            {
                go.transform.SetAsLastSibling();
                eventEntries.Add(entry);
            }
        }

        // With zero available challenges the button is disabled, its icon is desaturated and the
        // lock overlay is shown.
        challengeButton.interactable = challengesAvailable > 0;
        KoImageTools.SaturateSprite(challengeButtonIcon, challengesAvailable > 0, true);
        lockedObject.SetActive(challengesAvailable <= 0);

        // The showcase also has to meet all its requirements; otherwise control passes to the
        // fallback branch. The quest's eventType is cast to int because SelectCategory takes the
        // category as an int.
        if (questToShowcase != null && questToShowcase.AreAllRequirementsMet() && questToShowcase.IsVisibleInQuestList())
        {
            yield return null;
            SelectCategory((int)questToShowcase.eventType);
            SelectQuest(questToShowcase);
        }
        else if (CatDialogueManager.Get.IsCoreTutorialComplete && !CatDialogueManager.Get.IsDialogueRunning)
        {
            if (KoSingletonManager<PlayerInfo>.Get.lastQuestInstance && KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.eventType != QuestData.QuestType.Tutorial
                && KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.AreAllRequirementsMet() && KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.IsVisibleInQuestList())
            {
                yield return null;
                SelectCategory((int)KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.eventType);
                SelectQuest(KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data);
            }
            else
            {
                yield return null;
                // Last fallback: a fixed quest looked up by ID, selected in its own category the
                // same way.
                questToShowcase = KoSingletonManager<CatQuestManager>.Get.GetQuestData("quest_location_1_100");
                SelectCategory((int)questToShowcase.eventType);
                SelectQuest(questToShowcase);
            }
        }
        yield break;
    }

    /// <summary>
    /// Compares two quests by startLocation, and pushes a quest past all others by adding 100000
    /// once its instance has been completed at least as often as the first completionLimit among
    /// its requirements. If no requirement has a limit, that limit is 0, so any quest with an
    /// instance gets the offset. Example: lhs starts at 5 and is completed 3 times with limit 3,
    /// giving 100005; rhs starts at 20 with no limit reached, giving 20. The result is positive, so
    /// lhs sorts after rhs.
    /// </summary>
    int QuestSort(QuestData lhs, QuestData rhs)
    {
        int val1 = lhs.startLocation;
        int val2 = rhs.startLocation;

        if (KoSingletonManager<PlayerInfo>.Exists)
        {
            var leftInstance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(lhs);

            if (leftInstance != null)
            {
                int endLocation = 0;

                for (int i = 0; i < lhs.requirements.Count; i++)
                {
                    var requirement = lhs.requirements[i];

                    if (requirement.completionLimit != null)
                    {
                        endLocation = requirement.completionLimit.Value;
                        break;
                    }
                }

                val1 += leftInstance.timesCompleted >= endLocation ? (100000) : 0;
            }

            var rightInstance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(rhs);

            if (rightInstance != null)
            {
                int endLocation = 0;

                for (int i = 0; i < rhs.requirements.Count; i++)
                {
                    var requirement = rhs.requirements[i];

                    if (requirement.completionLimit != null)
                    {
                        endLocation = requirement.completionLimit.Value;
                        break;
                    }
                }

                val2 += rightInstance.timesCompleted >= endLocation ? (100000) : 0;
            }
        }

        return val1 - val2;
    }

    /// <summary>
    /// Refreshes every entry and the start button, then, if a quest is selected, rebuilds the
    /// detail view: title, round slots, DPS state, description, background, the two reward previews
    /// and the rewards button label.
    /// </summary>
    public void Refresh()
    {
        var stringReplacements = new Dictionary<string, string>();
        var doubleReplacements = new Dictionary<string, double>();
        var replacementKeys = new HashSet<string>();

        for (int i = 0; i < eventEntries.Count; i++)
        {
            eventEntries[i].Refresh();
        }

        // The "no events" root is shown only when no entry was created.
        if (noEventRoot)
            noEventRoot.SetActive(eventEntries.Count == 0);

        if (switcher == null)
            switcher = FindObjectOfType<BackgroundSwitcher>();
        // The start button shows only when no quest is running or the running quest is the
        // selected one, and no tutorial quest is active. When a BackgroundSwitcher exists, it also
        // has to not be switching.
        if (switcher)
            startButton.gameObject.SetActive((!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData) && !switcher.IsSwitching && !CatDialogueManager.IsInTutorialQuest);
        else
            startButton.gameObject.SetActive((!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData) && !CatDialogueManager.IsInTutorialQuest);

        if (CurrentData != null)
        {
            // The lookups below index the double dictionary with fixed keys, so
            // ConstructReplacements must supply timesCompleted, maxCompletionCount, neededDPS and
            // currentDPS; a missing key makes the indexer throw.
            CurrentData.ConstructReplacements(ref stringReplacements, ref doubleReplacements, ref replacementKeys);

            // While any quest is running the label reads as in progress, even when a different
            // quest is selected.
            startButtonText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null ? "quest_play" : "event_status_in_progress");

            title.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(CurrentData.titleLocalizationID) ?? string.Empty;

            // Round slots show completions in blocks of ten. With 23 completions the offset is 20,
            // so slots are numbered 20, 21 and up: 20 to 22 are marked completed, slot 23 is
            // current, and only slots below maxCompletionCount are flagged as available. Below 10
            // completions the offset stays 0.
            var offset = 0;

            if (doubleReplacements["timesCompleted"] >= 10)
            {
                offset = (int)(doubleReplacements["timesCompleted"] / 10) * 10;
            }

            for (int i = 0; i < rounds.Length; i++)
            {
                rounds[i].Initialize(i + offset, i + offset < doubleReplacements["timesCompleted"], i + offset == doubleReplacements["timesCompleted"], i + offset < doubleReplacements["maxCompletionCount"]);
            }

            // True only when current DPS is strictly greater than the needed DPS; equal values
            // count as low. When true, the stats object is hidden and the OK colours and text key
            // are used.
            var toggle = doubleReplacements["neededDPS"] < doubleReplacements["currentDPS"];

            if (stats)
                stats.SetActive(!toggle);

            dpsGradient.color = toggle ? dpsOK : dpsLow;
            dpsCatHead.color = toggle ? dpsOKSprite : dpsLowSprite;

            var localizationID = toggle ? CurrentData.dpsOkLocKey : CurrentData.dpsLowLocKey;
            dpsWarning.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(localizationID, stringReplacements, doubleReplacements, replacementKeys);

            // This local shadows the instance field; RefreshRewards reads the field set by
            // BuildRewards, not this value. Only the first entry of GetRewards is previewed below.
            QuestInstance instance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(CurrentData);
            var nextRoundRewards = instance.GetRewards();
            LocationData.LocationReward nextReward = new LocationData.LocationReward();
            bool foundEntry = false;
            // Finds the next location reward from round lists keyed 0 or timesCompleted + 1.
            // Repeatable and OneTimePerPlaythrough rewards always qualify. A OneTimePerQuest
            // reward qualifies if it was never claimed or was claimed in this playthrough. Inside
            // the first round list with a match, the last qualifying reward wins, and later lists
            // are skipped. Example: A is OneTimePerQuest and was claimed in an earlier
            // playthrough, B is Repeatable; A is skipped and B becomes nextReward.
            CurrentData.worldOverride.locationOverrides.ForEach((location, roundList) =>
            {
                roundList.ForEach((round, data) =>
                {
                    if (round == 0 || round == instance.timesCompleted + 1)
                    {
                        if (!foundEntry)
                        {
                            for (int i = 0; i < data.rewards.Count; i++)
                            {
                                bool checkForReward = false;

                                switch (data.rewards[i].Repeatability)
                                {
                                    case LocationData.LocationReward.RepeatType.Repeatable:
                                    case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
                                        checkForReward = true;
                                        break;
                                    case LocationData.LocationReward.RepeatType.OneTimePerQuest:
                                        checkForReward = !instance.claimedLocationRewards.Contains(data.rewards[i].ID) || instance.claimedLocationRewardsThisPlaythrough.Contains(data.rewards[i].ID);
                                        break;
                                }

                                if (checkForReward)
                                {
                                    nextReward = data.rewards[i];
                                    foundEntry = true;
                                }
                            }
                        }
                    }
                });
            });

            if (nextRoundRewardObject != null)
            {
                Destroy(nextRoundRewardObject);
                nextRoundRewardObject = null;
            }

            if (description)
                description.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(CurrentData.fullDescriptionID);

            if (backgrounds)
                backgrounds.sprite = Resources.Load<Sprite>(CurrentData.fullBackgroundSprite);

            if (nextRewardObject != null)
            {
                Destroy(nextRewardObject);
                nextRewardObject = null;
            }

            if (foundEntry)
            {
                nextRewardRoot.SetActive(true);
                // The preview prefab path is the reward type's prefab name plus "Preview", loaded
                // from Resources; the reward's Category string is parsed into RewardCategory
                // first.
                var prefab = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(nextReward.Category.ParseEnum<RewardCategory>()) + "Preview");
                var go = Instantiate(prefab);
                go.transform.SetParent(nextRewardContainer.transform, false);
                var questRewardEntry = go.GetComponent<QuestRewardEntry>();
                questRewardEntry.InitializeWithIAwardable(nextReward);
                nextRewardLabel.text = questRewardEntry.labelValue;
                nextRewardObject = go;
            }
            else
            {
                nextRewardRoot.SetActive(false);
            }

            // Only the first next-round reward gets a preview; with none, its root is hidden.
            if (nextRoundRewards.Count > 0)
            {
                nextRoundRewardRoot.SetActive(true);
                var prefab = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(nextRoundRewards[0].reward.Category.ParseEnum<RewardCategory>()) + "Preview");
                var go = Instantiate(prefab);
                go.transform.SetParent(nextRoundRewardContainer.transform, false);
                var questRewardEntry = go.GetComponent<QuestRewardEntry>();
                questRewardEntry.InitializeWithIAwardable(nextRoundRewards[0].reward);
                nextRoundRewardLabel.text = questRewardEntry.labelValue;
                nextRoundRewardObject = go;
            }
            else
            {
                nextRoundRewardRoot.SetActive(false);
            }

            // The label names the view the button switches to, so it reads ui_rewards_quest while
            // the reward panel is open.
            if (rewardButtonText)
                rewardButtonText.LocalizationID = inRewards ? "ui_rewards_quest" : "ui_rewards_all";

            SetConfigState(CurrentData.eventType);
        }
    }

    /// <summary>
    /// Toggles layout pieces for the quest type and needs CurrentData set. Cat images are hidden
    /// for challenges. The boss image, along with the spacer that follows it, is hidden for
    /// challenges and events; that spacer is toggled only when bossImage is assigned. Challenges
    /// show the rules list and top bar instead of the banner.
    /// </summary>
    public void SetConfigState(QuestData.QuestType type)
    {
        if (catImage)
        {
            var state = !string.IsNullOrEmpty(CurrentData.catSpriteId) && type != QuestData.QuestType.Challenge;
            catImage.gameObject.SetActive(state);
            if (state)
                catImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(CurrentData.catAtlasId, CurrentData.catSpriteId);
        }

        if (catImage2)
        {
            var state2 = !string.IsNullOrEmpty(CurrentData.cat2SpriteId) && type != QuestData.QuestType.Challenge;
            catImage2.gameObject.SetActive(state2);
            if (state2)
                catImage2.sprite = KoAssetLoader.LoadSpriteFromAtlas(CurrentData.cat2AtlasId, CurrentData.cat2SpriteId);
        }

        if (bossImage)
        {
            var state = !string.IsNullOrEmpty(CurrentData.bossSpriteId) && type != QuestData.QuestType.Challenge && type != QuestData.QuestType.Event;
            bossImage.gameObject.SetActive(state);
            spacer.SetActive(state);
            if (state)
                bossImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(CurrentData.bossAtlasId, CurrentData.bossSpriteId);
        }

        verticleSpacer.SetActive(type == QuestData.QuestType.Challenge || type == QuestData.QuestType.Tutorial);
        rewardSpacer.SetActive(type == QuestData.QuestType.Event);
        tip.SetActive(type == QuestData.QuestType.Event);
        rules.SetActive(type == QuestData.QuestType.Challenge);
        banner.SetActive(type != QuestData.QuestType.Challenge);
        topBar.SetActive(type == QuestData.QuestType.Challenge);

        // The translated rules are split on newlines, one line per rules entry. Entries without a
        // line are hidden, and lines beyond the number of entries are dropped; rulesText needs a
        // Text at every index of an active entry.
        if (type == QuestData.QuestType.Challenge)
        {
            var stringReplacements = new Dictionary<string, string>();
            var doubleReplacements = new Dictionary<string, double>();
            var replacementKeys = new HashSet<string>();

            CurrentData.ConstructReplacements(ref stringReplacements, ref doubleReplacements, ref replacementKeys);

            var lines = CatLocalizationManager.Get.Translate(CurrentData.rulesID, stringReplacements, doubleReplacements, replacementKeys).Split('\n');

            for (int i = 0; i < rulesEntries.Length; i++)
            {
                bool toggle = lines.Length > i;
                rulesEntries[i].SetActive(toggle);

                if (toggle)
                {
                    rulesText[i].text = lines[i];
                }
            }
        }

        title.alignment = type == QuestData.QuestType.Challenge ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;

        // The key comes from the lowercased type name, so a Challenge looks up
        // challenge_complete_reward.
        rewardTitle.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(type.ToString().ToLower() + "_complete_reward");
    }

    /// <summary>
    /// CurrentData is set before ChangeQuestScrollState, so the quest info is shown rather than the
    /// cat post. ClearRewards resets inRewards before Refresh so the panel starts on quest info.
    /// The start button logic below then overrides Refresh's result. With a running quest, the
    /// button shows only for that quest; with none, it shows while completions are below the
    /// completion limit. An Awarded quest hides it unless it is the running one.
    /// </summary>
    public void SelectQuest(QuestData data)
    {
        CurrentData = data;
        ChangeQuestScrollState(true);
        ClearRewards();
        Refresh();
        if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance)
            startButton.gameObject.SetActive(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData);
        else
            startButton.gameObject.SetActive(KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(CurrentData).timesCompleted < CurrentData.FindCompletionLimit());
        if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData)
        {
            // OpenRewards flips the inRewards flag that ClearRewards just set to false, so
            // selecting the running quest opens directly on its reward panel.
            OpenRewards();
        }

        if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data != CurrentData && CurrentData.GetState() == QuestData.State.Awarded)
        {
            startButton.gameObject.SetActive(false);
        }
        else if (!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance && CurrentData.GetState() == QuestData.State.Awarded)
        {
            startButton.gameObject.SetActive(false);
        }
    }

    public void OpenStats()
    {
        var prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_stat_popup");
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(prototype);
    }

    public void ClickStart()
    {
        StartCoroutine(ForfeitStartQuest());
    }

    /// <summary>
    /// Asks the player to confirm with a yes/no popup when a quest is already running, polling each
    /// frame until the popup is gone and reading its bool return value at index 0. On yes, or at
    /// once when no quest is running, it calls EventEntry.EventClickAction with the reason
    /// "forfeited" and switches to tab 0 without animation.
    /// </summary>
    protected IEnumerator ForfeitStartQuest()
    {
        UITHandle<PopupSimpleYesNo> handle = null;

        if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null)
        {
            string title = CatLocalizationManager.Get.Translate("ui_forfeit_title");
            string desc = CatLocalizationManager.Get.Translate("ui_forfeit_desc");
            var prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
            handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype, title, desc);
        }

        string endReason = "forfeited";

        if (handle != null)
        {
            while (handle.isAlive)
            {
                yield return null;
            }

            if ((handle.entity as UIPopupBase).GetReturnValue<bool>(0))
            {
                EventEntry.EventClickAction(CurrentData, endReason);
                KoSingletonManager<NavigationMenuManager>.Get.ChangeTabsWithoutAnim(0);
            }
        }
        else
        {
            EventEntry.EventClickAction(CurrentData, endReason);
            KoSingletonManager<NavigationMenuManager>.Get.ChangeTabsWithoutAnim(0);
        }
    }
    

    /// <summary>
    /// Casts the index to a QuestType and shows only entries of that type; tutorial entries also
    /// show under Campaign. Challenges must be Open or InProgress and are capped by the
    /// challengesToShow static value, which the debug unlock replaces with -1, meaning no cap.
    /// Example: with a cap of 3 and 5 open challenges, the first 3 in eventEntries order are shown.
    /// </summary>
    public void SelectCategory(int categoryIndex)
    {
        ChangeQuestScrollState(true);

        var type = (QuestData.QuestType)categoryIndex;

        int spawnedCountForCategory = 0;
        int maxToSpawnForCategory = KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked ? -1 : KoSingletonManager<StaticVariables>.Get.GetInt("challengesToShow");

        for (int i = 0; i < eventEntries.Count; i++)
        {
            bool active = eventEntries[i].Event.eventType == type || (eventEntries[i].Event.eventType == QuestData.QuestType.Tutorial && type == QuestData.QuestType.Campaign);

            if (eventEntries[i].Event.eventType == type && type == QuestData.QuestType.Challenge)
            {
                var toggle = eventEntries[i].Event.GetState() == QuestData.State.Open || eventEntries[i].Event.GetState() == QuestData.State.InProgress;

                active = toggle && (maxToSpawnForCategory > spawnedCountForCategory || maxToSpawnForCategory < 0);
                if (active)
                    spawnedCountForCategory++;
            }

            eventEntries[i].gameObject.SetActive(active);
        }

        // Both the text key and the banner sprite name are built from the lowercased type name.
        categoryBackText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("quest_category_" + type.ToString().ToLower());
        categoryBackBG.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/quest_banner_atlas_03", type.ToString().ToLower() + "_banner_small");
    }

    /// <summary>
    /// True shows the quest scroll, false shows the category scroll. The quest info replaces the
    /// cat post only when the scroll is shown and a quest is selected.
    /// </summary>
    public void ChangeQuestScrollState(bool state)
    {
        catPost.SetActive(!state || CurrentData == null);
        questInfo.SetActive(state && CurrentData != null);
        questScroll.SetActive(state);
        categoryScroll.SetActive(!state);
    }

    /// <summary>
    /// Only drops the selection; nothing is refreshed, so the next Refresh skips the detail view.
    /// </summary>
    public void ClearCurrentQuest()
    {
        CurrentData = null;
    }

    /// <summary>
    /// Swaps between info and reward panels based on the old flag value. Rewards are refreshed only
    /// when opening the reward panel, before the flag flips.
    /// </summary>
    public void OpenRewards()
    {
        infoPanel.SetActive(inRewards);
        rewardPanel.SetActive(!inRewards);
        if (!inRewards)
            RefreshRewards();

        inRewards = !inRewards;

        if (rewardButtonText)
            rewardButtonText.LocalizationID = inRewards ? "ui_rewards_quest" : "ui_rewards_all";
    }

    /// <summary>
    /// Forces the navigation menu to tab index 4.
    /// </summary>
    public void GoToStore()
    {
        KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs(4);
    }

    /// <summary>
    /// Builds the list on first use; while no reward qualifies, BuildRewards runs again on each
    /// call. Milestone i is complete once its reward was awarded for instance. It is locked unless
    /// complete, and locked when the previous one isn't awarded, no quest is running, or the
    /// running quest isn't instance.
    /// </summary>
    public void RefreshRewards()
    {
        if (rewards.Count <= 0)
            BuildRewards();

        for (int i = 0; i < rewards.Count; i++)
        {
            var entry = rewards[i];

            bool previousAwarded = true;

            if (i > 0)
            {
                var lastMilestone = milestones[i - 1];
                previousAwarded = lastMilestone.reward.HasBeenAwardedAlready(instance);
            }

            bool completeToggle = milestones[i].reward.HasBeenAwardedAlready(instance);
            bool lockedToggle = (!previousAwarded || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != instance) && !completeToggle;

            if (entry.completedRoot)
                entry.completedRoot.SetActive(completeToggle);

            if (entry.progress)
            {
                entry.progress.gameObject.SetActive(!completeToggle && !lockedToggle && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == instance);
                // Progress is player location over milestone location with a divisor of at least
                // 1; location 30 toward a milestone at 120 gives 0.25.
                if (!completeToggle && !lockedToggle)
                    entry.progress.value = (float)KoSingletonManager<PlayerInfo>.Get.location / Mathf.Max(1, (float)milestones[i].location);
            }

            if (entry.roundWithoutSlider)
            {
                entry.roundWithoutSlider.gameObject.SetActive(completeToggle || lockedToggle);

                entry.roundWithoutSlider.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(completeToggle ? "quest_reward_stage_unlocked" : "quest_reward_stage_locked", new Dictionary<string, string>() { { "stage", lockedToggle ? milestones[i].location.ToString() : milestones[i].location.ToString() } });
            }

            if (entry.roundOnSlider)
                entry.roundOnSlider.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(completeToggle ? "quest_reward_stage_unlocked" : "quest_reward_stage_locked", new Dictionary<string, string>() { { "stage", lockedToggle ? milestones[i].location.ToString() : milestones[i].location.ToString() } });

            if (entry.lockObject)
                entry.lockObject.SetActive(lockedToggle);

            // Locked takes precedence over unlocked, which takes precedence over the current
            // sprite.
            if (entry.bg)
                entry.bg.sprite = lockedToggle ? entry.locked : completeToggle ? entry.unlocked : entry.current;
        }
    }

    /// <summary>
    /// Uses the same round filter as Refresh, but collects every qualifying reward across all
    /// location overrides instead of stopping at the first. It then sorts them by location and
    /// spawns one entry per milestone, keeping rewards and milestones index-aligned. It appends
    /// without clearing, so a second call without ClearRewards adds duplicates; RefreshRewards
    /// calls it only when rewards is empty.
    /// </summary>
    public void BuildRewards()
    {
        instance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(CurrentData);

        CurrentData.worldOverride.locationOverrides.ForEach((location, roundList) =>
        {
            roundList.ForEach((round, data) =>
            {
                if (round == 0 || round == instance.timesCompleted + 1)
                {
                    data.rewards.ForEach(reward =>
                    {
                        bool checkForReward = false;

                        switch (reward.Repeatability)
                        {
                            case LocationData.LocationReward.RepeatType.Repeatable:
                            case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
                                checkForReward = true;
                                break;
                            case LocationData.LocationReward.RepeatType.OneTimePerQuest:
                                checkForReward = !instance.claimedLocationRewards.Contains(reward.ID) || instance.claimedLocationRewardsThisPlaythrough.Contains(reward.ID);
                                break;
                        }

                        if (checkForReward)
                        {
                            milestones.Add(new QuestRewardPopup.Milestone() { location = location, reward = reward });
                        }
                    });
                }
            });
        });

        // List.Sort is not stable, so milestones at the same location may come out in any order.
        milestones.Sort((QuestRewardPopup.Milestone lhs, QuestRewardPopup.Milestone rhs) => { return lhs.location.CompareTo(rhs.location); });

        for (int i = 0; i < milestones.Count; i++)
        {
            var milestone = milestones[i];

            // Uses the full reward prefab, without the Preview suffix used by Refresh.
            var prefab = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(milestone.reward.Category.ParseEnum<RewardCategory>()));
            var go = Instantiate(prefab);
            go.transform.SetParent(rewardContainer.transform, false);
            var questRewardEntry = go.GetComponent<QuestRewardEntry>();
            questRewardEntry.InitializeWithIAwardable(milestone.reward);
            rewards.Add(questRewardEntry);
        }
    }

    /// <summary>
    /// The index never advances because RemoveAt shifts the list down; each entry's GameObject is
    /// destroyed after removal. Milestones are cleared alongside so both lists stay aligned, and
    /// the view returns to the info panel. The instance field is not reset here; BuildRewards sets
    /// it again.
    /// </summary>
    public void ClearRewards()
    {
        for (int i = 0; i < rewards.Count;)
        {
            var go = rewards[i].gameObject;
            rewards.RemoveAt(i);
            Destroy(go);
        }

        milestones.Clear();

        infoPanel.SetActive(true);
        rewardPanel.SetActive(false);
        inRewards = false;
    }
    #endregion
}
