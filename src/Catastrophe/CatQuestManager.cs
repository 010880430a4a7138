/*
 * Loads the quest list once and runs the lifecycle of the quest in progress, which is stored on
 * PlayerInfo rather than here. StartQuest forfeits any running quest, resets the player's run to
 * the quest's start location, applies the quest's cat limits through the main game, announces the
 * start and saves. Every location move runs CheckForCompletion through the listener registered in
 * Start, and RefreshQuestState can also end the quest when its time window has closed. FinishQuest
 * is the single exit: it grants rewards when won, moves the instance to lastQuestInstance,
 * dispatches the end events, shows the result popup unless forfeited, and saves.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The quests (StaticData/Quests) and the one in progress: starting one moves the player to its first location,
    /// passing its end location wins it (its rewards are given), forfeiting or its window closing ends it.
    /// </summary>
    public class CatQuestManager : KoSingletonManager<CatQuestManager>, IEventListener
    {
        public const string QUESTS_RESOURCE_PATH = "StaticData/Quests";
        /// <summary>
        /// QUEST_STARTED and EVENT_STARTED are dispatched with the QuestData; QUEST_ENDED and
        /// EVENT_ENDED are dispatched with the data, the won flag and the end reason.
        /// </summary>
        public const string QUEST_STARTED = "questStarted";
        public const string QUEST_ENDED = "questEnded";
        public const string EVENT_STARTED = "eventStarted";
        public const string EVENT_ENDED = "eventEnded";
        public const string END_REASON_COMPLETED = "completed";
        public const string END_REASON_EXPIRED = "expired";

        /// <summary>
        /// Stays null until Quests is first read.
        /// </summary>
        protected List<QuestData> mQuests;

        public List<QuestData> Quests
        {
            get
            {
                if (mQuests == null)
                {
                    // A null result from the loader becomes an empty list, so the list is never
                    // null and the load is not retried.
                    mQuests = KoAssetLoader.LoadJSONList<QuestData>(QUESTS_RESOURCE_PATH, true, true) ?? new List<QuestData>();
                }
                return mQuests;
            }
        }

        /// <summary>The quest in progress, or null.</summary>
        public QuestInstance CurrentQuest
        {
            // Without a PlayerInfo singleton this is null, so callers must handle the no-quest
            // case.
            get { return PlayerInfo.Exists ? PlayerInfo.Get.currentQuestInstance : null; }
        }

        protected override void Start()
        {
            base.Start();
            // This listener makes walking past the end location win the quest without any other
            // call.
            KoEvents.RegisterEventListener(LocationManager.LOCATION_MOVED, this, epi => CheckForCompletion());
        }

        protected override void OnDestroy()
        {
            // Unregisters every listener of this manager, so location events stop reaching it once
            // it is destroyed.
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }

        public QuestData GetQuestData(string questID)
        {
            List<QuestData> quests = Quests;
            // Linear search by id; the first match wins if ids repeat, and an unknown id returns
            // null.
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].id == questID)
                    return quests[i];
            }
            return null;
        }

        /// <summary>Starts a quest (ending the one in progress): the player goes to its first location with its rules.</summary>
        public void StartQuest(QuestData data)
        {
            if (data == null)
                return;

            // The running quest is ended before the new one starts, so its end events fire first;
            // a forfeit shows no result popup.
            if (CurrentQuest)
            {
                EndQuest("forfeited");
            }

            PlayerInfo info = PlayerInfo.Get;
            QuestInstance instance = info.GetQuestInstance(data);
            // Clears this instance's per-playthrough record of claimed location rewards.
            instance.claimedLocationRewardsThisPlaythrough.Clear();
            info.currentQuestInstance = instance;
            // The start location is at least 1; for example, a startLocation of 0 or -3 puts the
            // player at location 1.
            info.location = Mathf.Max(1, data.startLocation);
            info.waveNumber = 0;
            info.bossFightAttemptsAtThisLevel = 0;
            info.waveCache.Clear();

            // Eject and level clamping only happen while the main game exists; otherwise they are
            // skipped.
            if (MainGameBehaviour.Exists && MainGameBehaviour.Get.mMainGame != null)
            {
                MainGameBehaviour.Get.mMainGame.QuestLimitEject(data);
                MainGameBehaviour.Get.mMainGame.ClampCatLevels(data.minCatLevel, data.maxCatLevel);
            }

            KoEvents.DispatchEvent(QUEST_STARTED, data);
            if (data.eventType == QuestData.QuestType.Event)
            {
                KoEvents.DispatchEvent(EVENT_STARTED, data);
            }
            CatSerializationManager.Get.Save();
        }

        /// <summary>Ends the quest in progress without winning it ("forfeited", "expired", ...).</summary>
        public void EndQuest(string endReason)
        {
            FinishQuest(false, endReason);
        }

        /// <summary>Ends the quest in progress when its window has closed, or wins it when its end location is passed.</summary>
        public void RefreshQuestState()
        {
            QuestInstance current = CurrentQuest;
            if (!current || current.Data == null)
                return;

            // A quest with no window never expires. When the window has closed, the quest ends as
            // expired with no rewards, even if the end location has also been passed.
            KoTimeWindow window = current.Data.timeWindow;
            if (window != null && !window.IsActive(MainGame.GameNow))
            {
                FinishQuest(false, END_REASON_EXPIRED);
            }
            else
            {
                CheckForCompletion();
            }
        }

        protected void CheckForCompletion()
        {
            QuestInstance current = CurrentQuest;
            // An endLocation of 0 or less means the quest has no end location. The location must
            // go strictly past it: with endLocation 10, location 10 does nothing and location 11
            // wins.
            if (current && current.Data != null && current.Data.endLocation > 0 && PlayerInfo.Get.location > current.Data.endLocation)
            {
                FinishQuest(true, END_REASON_COMPLETED);
            }
        }

        protected void FinishQuest(bool won, string endReason)
        {
            QuestInstance instance = CurrentQuest;
            // With no quest in progress this does nothing, so calling it again after an end has no
            // effect.
            if (!instance)
                return;

            QuestData data = instance.Data;
            if (won)
            {
                // The reward list is taken before timesCompleted goes up, and then each reward is
                // awarded in list order.
                List<QuestData.QuestRewardInfo> rewards = instance.GetRewards();
                instance.timesCompleted++;
                for (int i = 0; i < rewards.Count; i++)
                {
                    CatRewardManager.Get.Award(rewards[i].reward);
                }
            }

            // The current quest is cleared before the events are dispatched, so listeners see no
            // quest in progress; lastQuestInstance keeps the ended one.
            PlayerInfo.Get.lastQuestInstance = instance;
            PlayerInfo.Get.currentQuestInstance = null;
            PlayerInfo.Get.waveCache.Clear();

            // If the quest's data is missing, the log falls back to the instance's questID.
            KoLogger.Log(string.Format("[CatQuestManager] Quest \"{0}\" ended: {1}", data != null ? data.id : instance.questID, endReason));
            KoEvents.DispatchEvent(QUEST_ENDED, data, won, endReason);
            if (data != null && data.eventType == QuestData.QuestType.Event)
            {
                KoEvents.DispatchEvent(EVENT_ENDED, data, won, endReason);
            }

            // The popup needs the quest data and GlobalUI, and it is skipped for forfeits; the
            // expired flag lets the popup tell a closed window from a win or loss.
            if (data != null && GlobalUI.Exists && endReason != "forfeited")
            {
                Sprite background = KoAssetLoader.LoadSpriteFromAtlas(data.backgroundAtlas, data.fullBackgroundSprite);
                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_event_result", won, endReason == END_REASON_EXPIRED, background, data);
            }
            CatSerializationManager.Get.Save();
        }
    }
}
