/*
 * Shows one QuestData as a row in TabQuests. Initialize stores the tab and the quest and calls
 * Refresh. Refresh builds replacement values from the quest and fills each assigned label, image
 * and state root from the quest's state; every view reference is optional. A click forwards the
 * quest to the tab's SelectQuest, and static helpers give a quest's status text and
 * interactability and start or end it.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections.Generic;
using Quavarel.UI;
using Catastrophe;

public class EventEntry : KoBaseMonoBehaviour
{
    public const string LOCATION_LOC_KEY = "quest_location";
    public const string ROUND_LOC_KEY = "quest_round_label";
    [Header("General")]
    [SerializeField]
    protected Text titleLabel;
    [SerializeField]
    protected Text descLabel;
    [SerializeField]
    protected Text requirementLabel;
    [SerializeField]
    protected Text locationLabel;
    [SerializeField]
    protected Text roundLabel;
    [SerializeField]
    protected Image eventImage;
    [SerializeField]
    protected GameObject roundObject;

    [Header("States")]
    [SerializeField]
    protected GameObject inProgressRoot;
    [SerializeField]
    protected GameObject lockedRoot;
    [SerializeField]
    protected GameObject completedRoot;
    [SerializeField]
    protected GameObject playRoot;
    [SerializeField]
    protected Image bg;
    [SerializeField]
    protected Sprite selectedBG;
    [SerializeField]
    protected Sprite normalBG;

    [Header("events")]
    [SerializeField]
    protected GameObject timerRoot;
    [SerializeField]
    protected Text timer;

    [Header("Misc")]
    [SerializeField]
    protected Button button;
    [SerializeField]
    protected Text buttonLabel;




    /// <summary>
    /// Set in Initialize. Refresh reads it only when bg is assigned, and OnClickEventButton always
    /// uses it.
    /// </summary>
    private TabQuests manager;

    public QuestData Event
    {
        get;
        protected set;
    }

    public void Initialize(QuestData eventData, TabQuests eventPopup)
    {
        manager = eventPopup;
        this.Event = eventData;
        Refresh();
    }

    public void Refresh()
    {
        if (Event != null)
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            Dictionary<string, double> numericalReplacements = new Dictionary<string, double>();
            HashSet<string> specialVarsToSkip = new HashSet<string>();

            // These dictionaries feed every Translate call below. The timer branch adds a "date"
            // key, so later translations also see it.
            Event.ConstructReplacements(ref replacements, ref numericalReplacements, ref specialVarsToSkip);

            button.interactable = Event.GetState() != QuestData.State.Locked;
            
            if (timerRoot)
            {
                timerRoot.SetActive(Event.timeWindow != null);

                if (timerRoot.activeSelf && timer)
                {
                    // "MMM dd" gives the abbreviated month name followed by the two-digit day of
                    // the end date.
                    replacements.Add("date", Event.timeWindow.endDate.Value.ToString("MMM dd"));
                    timer.text = KoLocalizationManager.Get.Translate("event_expiry", replacements);
                }
            }
            
            if (titleLabel)
            {
                titleLabel.text = KoLocalizationManager.Get.Translate(Event.titleLocalizationID, replacements, numericalReplacements, specialVarsToSkip);
            }
            
            if (descLabel)
            {
                descLabel.text = KoLocalizationManager.Get.Translate(Event.shortDescriptionID, replacements, numericalReplacements, specialVarsToSkip);
            }
            
            if (eventImage)
            {
                // If the sprite cannot be loaded, the current one is kept.
                eventImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(Event.shortBgAtlas, Event.shortBackgroundSprite) ?? eventImage.sprite;
            }

            if (roundLabel)
                roundLabel.text = KoLocalizationManager.Get.Translate(ROUND_LOC_KEY, replacements, numericalReplacements, specialVarsToSkip);
            
            if (locationLabel)
            {
                locationLabel.text = KoLocalizationManager.Get.Translate(LOCATION_LOC_KEY, replacements, numericalReplacements, specialVarsToSkip);
                locationLabel.gameObject.SetActive(Event.GetState() != QuestData.State.Locked);
            }

            if (buttonLabel)
            {
                buttonLabel.text = GetLocalizedEventStatus(Event);
            }
            if (button) {
                button.interactable = IsEventInteractable(Event);
            }

            if (requirementLabel)
            {
                requirementLabel.text = KoLocalizationManager.Get.Translate("event_requirement", replacements, numericalReplacements, specialVarsToSkip);
            }
            
            // Each state root follows one state: completed for Complete, in-progress for
            // InProgress, locked for Locked. The play root and round object show for every state
            // other than Locked.
            if (completedRoot)
                completedRoot.SetActive(Event.GetState() == QuestData.State.Complete);
            
            if (inProgressRoot)
                inProgressRoot.SetActive(Event.GetState() == QuestData.State.InProgress);
            
            if (playRoot)
                playRoot.SetActive(Event.GetState() != QuestData.State.Locked);
            
            if (lockedRoot)
                lockedRoot.SetActive(Event.GetState() == QuestData.State.Locked);

            if (roundObject)
                roundObject.SetActive(Event.GetState() != QuestData.State.Locked);
            
            // Highlighted when the tab's CurrentData equals this quest under ==.
            if (bg)
                bg.sprite = (manager.CurrentData == Event) ? selectedBG : normalBG;
        }
    }

    private void AssignIcon(Sprite image)
    {
        // A null image keeps the current sprite; saturation is passed as false for locked quests.
        this.eventImage.sprite = image ?? this.eventImage.sprite;
        this.eventImage.SaturateSprite(Event.GetState() != QuestData.State.Locked);
    }

    public void OnClickEventButton()
    {
        manager.SelectQuest(Event);
    }

    /// <summary>
    /// Copies only Event, not the manager or view references. A component of another type makes the
    /// cast throw, which is caught and logged.
    /// </summary>
    public void CloneComponent(Component otherComp)
    {
        try
        {
            EventEntry e = (EventEntry)otherComp;
            Event = e.Event;
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("other component is a {0} when we were expecting a {1}. {2}", otherComp.GetType(), GetType(), e);
        }
    }

    public static void EventClickAction(QuestData _event, string endReason)
    {
        // Acts as a toggle: the quest that is currently running is ended with endReason, and any
        // other quest is started.
        if (PlayerInfo.Get.currentQuestInstance && PlayerInfo.Get.currentQuestInstance.Data == _event)
        {
            CatQuestManager.Get.EndQuest(endReason);
        }
        else
        {
            CatQuestManager.Get.StartQuest(_event);   
        }
    }

    public static bool IsEventInteractable(QuestData _event)
    {
        // Starts true and is narrowed by &=, so the result is true for Open, InProgress and Locked
        // and false for Complete or any other state.
        bool flag = true;
        flag &= _event.GetState() == QuestData.State.Open || _event.GetState() == QuestData.State.InProgress || _event.GetState() == QuestData.State.Locked;

        return flag;
    }

    public static string GetLocalizedEventStatus(QuestData _event)
    {
        // States without a case return the empty string; Complete shows the replay text.
        string result = string.Empty;
        switch( _event.GetState() )
        {
            case QuestData.State.Locked:
                result = KoLocalizationManager.Get.Translate("event_status_locked");
                break;
                
            case QuestData.State.Open:
                result = KoLocalizationManager.Get.Translate("event_status_start");
                break;

            case QuestData.State.InProgress:
                result = KoLocalizationManager.Get.Translate("event_status_in_progress");
                break;

            case QuestData.State.Complete:
                result = KoLocalizationManager.Get.Translate("event_replay");
                break;
        }

        return result;
    }
}
