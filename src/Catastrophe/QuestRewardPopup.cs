/*
 * Builds the quest reward popup from a QuestData passed as its first argument. It lays out the
 * quest instance's rewards and the quest's location milestone rewards as grids of entries, four
 * per row. For each reward it resolves a prefab path from the reward category, instantiates the
 * prefab under the current row, and lets the entry's QuestRewardEntry subclass fill itself.
 * Milestones are gathered from every location and round of the quest's world override, filtered by
 * repeat rules against the instance's claimed rewards, then ordered by location. Either section is
 * skipped when its container is not assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Quavarel.Extensions;

namespace Catastrophe {
  public class QuestRewardPopup : UIPopupBase {

    [SerializeField] protected GameObject rowPrefab;
    [Header("Event Rewards")]
    [SerializeField] protected Transform eventRewardsContainer;
    [Header("Milestones")]
    [SerializeField] protected Transform milestoneContainer;

    /// <summary>
    /// Holds the entries created for each section, in display order.
    /// </summary>
    protected List<QuestRewardEntry> milestoneEntries = new List<QuestRewardEntry>();
    protected List<QuestRewardEntry> questRewardEntries = new List<QuestRewardEntry>();

    protected List<QuestData.QuestRewardInfo> questRewardInfos = new List<QuestData.QuestRewardInfo>();
    protected List<Milestone> milestones = new List<Milestone>();
    protected List<GameObject> milestoneRows = new List<GameObject>();
    /// <summary>
    /// Collects every row object instantiated for either section.
    /// </summary>
    protected List<GameObject> questRows = new List<GameObject>();
    private QuestData data;
    private QuestInstance instance;
    /// <summary>
    /// Pairs a milestone reward with the location key it came from, which serves as the sort key.
    /// </summary>
    public struct Milestone {
      public int location;
      public LocationData.LocationReward reward;
    }

    public override void OnInitialize(params object[] args) {
      base.OnInitialize(args);
      data = args[0] as QuestData;
      // The quest instance supplies both the reward list and the claimed-reward sets used to
      // filter milestones.
      instance = PlayerInfo.Get.GetQuestInstance(data);

      if (eventRewardsContainer) {
        questRewardInfos = instance.GetRewards();

        GameObject row = null;

        // initialize row
        for (int i = 0; i < questRewardInfos.Count; i++) {
          // A new row starts for the first entry and whenever the current row already holds four
          // children, so nine rewards produce rows of four, four and one.
          if (row == null || row.transform.childCount >= 4) {
            row = GameObject.Instantiate(rowPrefab);
            questRows.Add(row);
            row.transform.SetParent(eventRewardsContainer, false);
          }

          QuestData.QuestRewardInfo rewardData = questRewardInfos[i];

          // A category with no mapped prefab gives an empty path here, after PrefabForRewardType
          // logs an error.
          GameObject prefab = Resources.Load<GameObject>(PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(rewardData.reward.Category, null)));
          GameObject entryObject = GameObject.Instantiate(prefab);
          entryObject.transform.SetParent(row.transform, false);
          QuestRewardEntry entry = entryObject.GetComponent<QuestRewardEntry>();
          entry.InitializeWithIAwardable(rewardData.reward);

          questRewardEntries.Add(entry);
        }
      }

      if (milestoneContainer) {
        this.data.worldOverride.locationOverrides.ForEach(delegate(int location, Dictionary<int, LocationData> roundList) {
          // Inside this delegate, data is the LocationData parameter, not the popup's QuestData
          // field.
          roundList.ForEach(delegate(int round, LocationData data) {
            data.rewards.ForEach(
              delegate(LocationData.LocationReward reward) {
                // milestone is applicable if repeatable or quest instance has not had this milestone complete yet
                bool shouldBeAdded = false;
                switch (reward.Repeatability) {
                  case LocationData.LocationReward.RepeatType.Repeatable:
                  case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
                    shouldBeAdded = true;
                    break;
                  case LocationData.LocationReward.RepeatType.OneTimePerQuest:
                    // A one-time-per-quest reward is shown if it has never been claimed for this
                    // quest, or if it was claimed during the current playthrough. Repeat types not
                    // listed in this switch are never shown.
                    shouldBeAdded = !instance.claimedLocationRewards.Contains(reward.ID)
                        || instance.claimedLocationRewardsThisPlaythrough.Contains(reward.ID);
                    break;
                  default:
                    break;
                }
                if (shouldBeAdded) {
                  milestones.Add(new Milestone { location = location, reward = reward });
                }
              }
            );
          });
        });

        // List.Sort is not stable, so milestones at the same location may appear in any order.
        milestones.Sort(delegate(Milestone lhs, Milestone rhs) {
          return lhs.location.CompareTo(rhs.location);
        });

        GameObject row = null;
        // intialize milestone rows
        for (int i = 0; i < milestones.Count; i++) {
          if (row == null || row.transform.childCount >= 4) {
            row = GameObject.Instantiate(rowPrefab);
            questRows.Add(row);
            row.transform.SetParent(milestoneContainer, false);
          }

          Milestone rewardData = milestones[i];

          GameObject prefab = Resources.Load<GameObject>(PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(rewardData.reward.Category, null)));
          GameObject entryObject = GameObject.Instantiate(prefab);
          entryObject.transform.SetParent(row.transform, false);
          QuestRewardEntry entry = entryObject.GetComponent<QuestRewardEntry>();
          entry.InitializeWithIAwardable(rewardData.reward);
          milestoneEntries.Add(entry);
        };  // end milestone reward generation
      }  // end if milestone container

    } // end init with args

    /// <summary>
    /// Maps a reward category to a Resources path. Cat tiers, currency, buffs and gacha boxes each
    /// have one prefab, and any other category logs an error and returns an empty string.
    /// </summary>
    public static string PrefabForRewardType(RewardCategory category) {
      string prefab = string.Empty;
      switch (category) {
        case RewardCategory.CatTier1:
        case RewardCategory.CatTier2:
        case RewardCategory.CatTier3:
        case RewardCategory.CatTier4:
        case RewardCategory.CatTier5:
          prefab = "Prefabs/newUI/QuestCatReward";
          break;
        case RewardCategory.Currency:
          prefab = "Prefabs/newUI/QuestCurrencyReward";
          break;
        case RewardCategory.QuestBuff:
          prefab = "Prefabs/newUI/QuestBuffReward";
          break;
        case RewardCategory.Gachapon:
          prefab = "Prefabs/newUI/QuestGachaReward";
          break;
        default:
          Debug.LogError("Prefab missing for category: " + category);
          break;
      }
      return prefab;
    }
  }
}
