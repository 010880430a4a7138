using System.Collections.Generic;
using Newtonsoft.Json;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	/// <summary>
	/// A location of a world (a row of StaticData/Locations, or a location override of a world): its goal, its boss,
	/// the waves that replace the regular ones, its rewards and its tutorials.
	/// </summary>
	public class LocationData
	{
		/// <summary>A reward given when the location's goal is met.</summary>
		public class LocationReward : IAwardable
		{
			/// <summary>How often the reward can be claimed.</summary>
			public enum RepeatType
			{
				Repeatable = 0,
				OneTimePerPlaythrough,
				OneTimePerQuest,
			}

			public string ID { get; set; }
			public string Category { get; set; }
			public string Item { get; set; }
			public string Value { get; set; }
			public string Context { get; set; }
			public Dictionary<string, string> MetaData { get; set; }
			public RepeatType Repeatability { get; set; }

			/// <summary>A cat won in the cage stays on the field instead of going to the Catabase.</summary>
			public bool DoesRemain { get; set; }

			[JsonIgnore]
			public double Quantity
			{
				get
				{
					double quantity;
					return double.TryParse(Value, out quantity) ? quantity : double.NaN;
				}
				set { Value = value.ToString(); }
			}

			public string GetMetaData(string key)
			{
				string value = null;
				if (MetaData != null)
				{
					MetaData.TryGetValue(key ?? string.Empty, out value);
				}
				return value;
			}

			/// <summary>Whether the reward was already claimed in the current quest; outside a quest, whether a one-time
			/// reward was ever claimed outside one.</summary>
			public bool HasBeenAwardedAlready()
			{
				if (!PlayerInfo.Get.currentQuestInstance)
				{
					return Repeatability != RepeatType.Repeatable && PlayerInfo.Get.claimedLocationRewards.Contains(ID);
				}
				return HasBeenAwardedAlready(PlayerInfo.Get.currentQuestInstance);
			}

			/// <summary>Whether the reward was already claimed in the given quest, as its repeatability counts claims.</summary>
			public bool HasBeenAwardedAlready(QuestInstance instance)
			{
				if (instance == null || string.IsNullOrEmpty(ID))
				{
					return false;
				}

				switch (Repeatability)
				{
					case RepeatType.OneTimePerQuest:
						return instance.claimedLocationRewards.Contains(ID);
					case RepeatType.OneTimePerPlaythrough:
						return instance.claimedLocationRewardsThisPlaythrough.Contains(ID);
					default:
						return false;
				}
			}
		}

		/// <summary>A wave of enemies (StaticData/EnemyWaves) that replaces a regular wave of the location.</summary>
		public class WaveOverride
		{
			/// <summary>The wave number it replaces; below zero it is one of the location's regular waves.</summary>
			public int wave = -1;
			public string waveID;
		}

		public string descriptionLoc;

		public string goalStat;
		public double goalValue;
		public KoStatManager.Operators goalOperator;

		public int? bossWave;
		public bool isEveryWaveBoss;
		public bool canEnemiesAttack;
		public bool canBossesAttack;
		public double? goldReward;

		public List<WaveOverride> waveOverrides = new List<WaveOverride>();
		public List<LocationReward> rewards = new List<LocationReward>();
		public bool rewardInCage;

		public string tutorialOnStart;
		public string tutorialOnEnd;
	}
}
