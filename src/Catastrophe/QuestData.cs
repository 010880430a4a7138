using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/Quests: a run from a start location to an end location in its own world, with its rules
    /// (slot limit, cat levels, the cats that may fight), what unlocks it, how often it can be won and what each win gives.
    /// </summary>
    [Serializable]
    public class QuestData
    {
        /// <summary>The kind of quest; NavigationMenuManager and PopupVideoAds name it CatQuestEvent(Type) and ask of it
        /// the event kinds None and KillEnemy, which no quest of StaticData/Quests has.</summary>
        public enum QuestType
        {
            Campaign,
            Challenge,
            Event,
            Tutorial,
            None,
            KillEnemy,
        }

        public enum State
        {
            Locked,
            Open,
            InProgress,
            Complete,
            Awarded,
        }

        /// <summary>A reward of a win: every win (round 0) or only the win of one round (1 is the first win).</summary>
        [Serializable]
        public class QuestRewardInfo
        {
            public int round;
            public KoReward reward;
        }

        /// <summary>
        /// What a quest asks before it opens: other quests won, a location reached, a cat owned.
        /// A requirement can also cap how many times the quest can be won.
        /// </summary>
        [Serializable]
        public class Requirement
        {
            public string questID;
            public int timesCompleted = 1;
            public int? location;
            public ActorID? cat;
            public int? completionLimit;

            public bool IsMet()
            {
                if (!string.IsNullOrEmpty(questID))
                {
                    QuestData quest = CatQuestManager.Get.GetQuestData(questID);
                    if (quest == null || PlayerInfo.Get.GetQuestInstance(quest).timesCompleted < timesCompleted)
                        return false;
                }
                if (location.HasValue && KoStatManager.Get.GetStat(KoStatManager.SESSION_LIFETIME, "MAX_LOCATION_VISITED") < location.Value)
                    return false;
                if (cat.HasValue && PlayerInfo.Get.GetCatCount(cat.Value) == 0)
                    return false;
                return true;
            }
        }

        public string id;
        public QuestType eventType;
        public int startLocation = 1;
        public int endLocation;
        public KoTimeWindow timeWindow;
        public WorldData worldOverride;
        public List<SlotOverrideData> slotOverrides = new List<SlotOverrideData>();
        public int minCatLevel;
        public int maxCatLevel;
        /// <summary>The traits of the cats that may fight in the quest; empty: every cat.</summary>
        public List<ActorTrait> allowedTraits = new List<ActorTrait>();
        public List<Requirement> requirements = new List<Requirement>();
        public List<QuestRewardInfo> questRewards = new List<QuestRewardInfo>();

        public string titleLocalizationID;
        public string shortDescriptionID;
        public string fullDescriptionID;
        public string rulesID;
        public string winDescLoc;
        public string defeatedDescLoc;
        public string dpsOkLocKey;
        public string dpsLowLocKey;
        public string backgroundAtlas;
        public string fullBackgroundSprite;
        public string locationHeaderSprite;
        public string shortBgAtlas;
        public string shortBackgroundSprite;
        public List<string> requirementSprites = new List<string>();
        public string catAtlasId;
        public string catSpriteId;
        public string cat2AtlasId;
        public string cat2SpriteId;
        public string cat3SpriteId;
        public string bossAtlasId;
        public string bossSpriteId;

        public State GetState()
        {
            QuestInstance instance = PlayerInfo.Get.GetQuestInstance(this);
            if (PlayerInfo.Get.currentQuestInstance && PlayerInfo.Get.currentQuestInstance.Data == this)
                return State.InProgress;
            if (!AreAllRequirementsMet() || (timeWindow != null && !timeWindow.IsActive(MainGame.GameNow)))
                return State.Locked;
            if (instance.timesCompleted >= FindCompletionLimit())
                return State.Awarded;
            return instance.timesCompleted > 0 ? State.Complete : State.Open;
        }

        public bool AreAllRequirementsMet()
        {
            if (PlayerInfo.Get.debugAllQuestsUnlocked)
                return true;

            for (int i = 0; i < requirements.Count; i++)
            {
                if (!requirements[i].IsMet())
                    return false;
            }
            return true;
        }

        /// <summary>How many times the quest can be won (no cap: int.MaxValue).</summary>
        public int FindCompletionLimit()
        {
            for (int i = 0; i < requirements.Count; i++)
            {
                if (requirements[i].completionLimit.HasValue)
                    return requirements[i].completionLimit.Value;
            }
            return int.MaxValue;
        }

        /// <summary>Shown while its window is open; a tutorial only until it is won.</summary>
        public bool IsVisibleInQuestList()
        {
            if (timeWindow != null && !timeWindow.IsActive(MainGame.GameNow))
                return false;
            return eventType != QuestType.Tutorial || PlayerInfo.Get.GetQuestInstance(this).timesCompleted == 0;
        }

        public bool CanCatParticipateInQuest(CatInstance cat)
        {
            if (cat == null || cat.data == null)
                return false;
            if (allowedTraits.Count == 0)
                return true;

            for (int i = 0; i < allowedTraits.Count; i++)
            {
                if (cat.data.HasTrait(allowedTraits[i]))
                    return true;
            }
            return false;
        }

        /// <summary>The cats the quest asks the player to own.</summary>
        public List<ActorID> RequiredCats()
        {
            List<ActorID> cats = new List<ActorID>();
            for (int i = 0; i < requirements.Count; i++)
            {
                if (requirements[i].cat.HasValue && !cats.Contains(requirements[i].cat.Value))
                    cats.Add(requirements[i].cat.Value);
            }
            return cats;
        }

        /// <summary>
        /// The values the quest's texts name: its locations, the location reached, the round, the rounds it can be won,
        /// its limits, and when its window ends.
        /// </summary>
        public void ConstructReplacements(ref Dictionary<string, string> strings, ref Dictionary<string, double> numbers, ref HashSet<string> scaledKeys)
        {
            QuestInstance instance = PlayerInfo.Get.GetQuestInstance(this);
            int highestLocation;
            PlayerInfo.Get.highestLocationReachedByEventID.TryGetValue(id, out highestLocation);
            int limit = FindCompletionLimit();

            numbers["startLocation"] = startLocation;
            numbers["endLocation"] = endLocation;
            numbers["location"] = Math.Max(highestLocation, startLocation);
            numbers["round"] = instance.timesCompleted + 1;
            numbers["timesCompleted"] = instance.timesCompleted;
            numbers["minCatLevel"] = minCatLevel;
            numbers["maxCatLevel"] = maxCatLevel;
            numbers["maxCompletionCount"] = limit;
            if (limit != int.MaxValue)
                numbers["rounds"] = limit;

            // The team's damage per second against what beating the boss of the end location within the boss timer takes.
            double bossTime = StaticVariables.Get.GetDouble("bossTime");
            numbers["currentDPS"] = PlayerInfo.Get.RosterStats(PopupStats.Rosters.Current)[PopupStats.RosterStats.BuffedDPS];
            numbers["neededDPS"] = bossTime > 0 ? ModifierManager.Get.GetCurveValue("WaveHealth", endLocation) * StaticVariables.Get.GetDouble("bossHealthModifier") / bossTime : 0;
            if (worldOverride != null && worldOverride.slotLimit.HasValue)
                numbers["slotLimit"] = worldOverride.slotLimit.Value;

            strings["startLocation"] = startLocation.ToString();
            strings["endLocation"] = endLocation.ToString();
            if (timeWindow != null && timeWindow.endDate.HasValue)
                strings["endDate"] = timeWindow.endDate.Value.ToString("MMM dd");
        }
    }
}
