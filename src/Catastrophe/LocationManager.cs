using System;
using System.Collections.Generic;

using UnityEngine;

using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	public class LocationManager : KoSingletonManager<LocationManager>, IEventListener
	{
		// Event Constants
		public const string LOCATION_MOVED = "LocationMoved";
		public const string WAVE_CHANGED = "WaveChanged";
		public const string SESSION_LOCATION = "Location";
		public const string EARNED_LOCATION_REWARDS = "EarnedLocationRewards";

		#region Static/SO Data

		protected const string WORLD_RESOURCE_PATH = "StaticData/Worlds";
		protected List<WorldData> _worlds;
		
		protected List<WorldData> worlds
		{
			get
			{
				if (_worlds == null)
				{
					_worlds = KoAssetLoader.LoadJSONList<WorldData>(WORLD_RESOURCE_PATH, true, true);
				}
				return _worlds;
			}
		}
		
		protected const string LOCATION_RESOURCE_PATH = "StaticData/Locations";
		protected List<LocationData> _locations;
		
		protected List<LocationData> locations
		{
			get
			{
				if (_locations == null)
				{
					_locations = KoAssetLoader.LoadJSONList<LocationData>(LOCATION_RESOURCE_PATH, true, true);
				}
				return _locations;
			}
		}
		
		private int enemyGoldStepsUpEveryNLevels = 0;
		private List<double> enemyGoldCompoundScales;
		private List<int> enemyGoldCompoundScalesStartLevels;
		private double enemyBaseGold;
		
		private LocationData mCachedLocationData;
		
		#endregion
		
		protected override void Awake()
		{
			base.Awake();

			KoEvents.RegisterEventListener("questStarted", this, (EventParamsInfo epi) => {
				// Force a recalculation of location gold and health
				ResetLocation();
			});
			KoEvents.RegisterEventListener("questEnded", this, (EventParamsInfo epi) => {
				// Force a recalculation of location gold and health
				ResetLocation();
			});
		}

		public int NumUniqueWorlds { get { return worlds.Count; } }

		protected bool isLocationGoalMet   = false;
		protected bool hasRegisteredLocationGoals = false;
		/// <summary>
		/// This value is not persisted and is used to track the fact that we've advanced to the next location because we've completed the previous location's goals.
		/// If goals can change then we may need to be more robust with this.
		/// </summary>
		public bool HasLocationsGoalBeenMet
		{
			protected set { isLocationGoalMet = value; }
			get
			{
				// Goals are registered lazily on the first read, so the stat goal exists before
				// anyone polls it.
				if (!hasRegisteredLocationGoals)
				{
					RegisterLocationGoal();
					hasRegisteredLocationGoals = true;
				}
				// The goal also counts as met on any location below the highest reached this
				// prestige, so locations that were already passed never block advancing.
				return isLocationGoalMet || LocationNumber < HighestLocationReachedThisPrestige;
			}
		}

		public bool RequiresUserManualLocationAdvance
		{
			get { return (LocationNumber <= PlayerInfo.Get.requireUserAdvanceAtLevel); }
		}

		public int WaveCountInLocation
		{
			//Notes:
			//-Actual Wave Count = wavesInLocation * WaveSizeIncrease
			get
			{
				Modifier waveCount = ModifierManager.Get.GetGlobalModifiers("WaveSizeIncrease");
				waveCount.Flat += StaticVariables.Get.GetInt("wavesInLocation");
				// The modifier result is truncated to int and never drops below
				// minimumWavesInLocation.
				return Math.Max((int)waveCount.Result, StaticVariables.Get.GetInt("minimumWavesInLocation"));
			}
		}
		
		public LocationData Location
		{
			get
			{
				if (mCachedLocationData == null)
				{
					// Round is timesCompleted + 1, so the first playthrough is round 1, matching
					// GetLocationData's expectation of a positive round.
					int locationRound = PlayerInfo.Get.currentQuestInstance != null ? PlayerInfo.Get.currentQuestInstance.timesCompleted : 0;
					mCachedLocationData = GetLocationData(LocationNumber, locationRound + 1);
				}
				return mCachedLocationData;
			}
		}

		public int LocationNumber
		{
			get
			{
				// Stored values of 0 or below read as location 1.
				int location = (int)Mathf.Max(PlayerInfo.Get.location, 1);
				return location;
			}
			//for some properties I don't want a public set (LocationNumber) because the only safe way to set it is through AdvanceLocation()
			//this is a "protected" version of a property that is only set in "safe ways". Normally you only set the location number through AdvanceLocation()
			protected set
			{
				// Captured before the write so that LOCATION_MOVED can report both the new and the
				// old location.
				int oldLocation = LocationNumber;
				PlayerInfo.Get.lastCompletedWave = PlayerInfo.Get.CurrentWave;
				// Location still resolves to the old location at this point, so it is the old cage
				// that gets unlocked.
				if(	Location.rewardInCage &&
				    AreThereActiveLocationRewards())
				{
					RewardCage.Unlock();
				}
				
				if (value != PlayerInfo.Get.location) {
					// if location number has changed, reset cached data
					mCachedLocationData = null;
					PlayerInfo.Get.location = value;
				}
				PlayerInfo.Get.waveNumber = 0;
				PlayerInfo.Get.bossFightAttemptsAtThisLevel = 0;
				// A direct set clears the whole wave cache, while AdvanceLocation and
				// ReverseLocation drop only its first entry.
				PlayerInfo.Get.waveCache.Clear();
				ResetLocationGoal();
				// By now the cache has been cleared, so this check and the cage it shows belong to
				// the new location.
				if(Location.rewardInCage && AreThereActiveLocationRewards())
				{
					RewardCage.Show(Location.rewards[0],Location.rewards[0].DoesRemain);
				}
				else
				{
				}
				KoEvents.DispatchEvent(LOCATION_MOVED, LocationNumber, oldLocation);
				KoEvents.DispatchEvent(WAVE_CHANGED);
			}
		}
		
		public int HighestLocationReached
		{
			get { return (int)KoStatManager.Get.GetStat("lifetime", "MAX_LOCATION_VISITED"); }
		}
		public int HighestLocationReachedThisPrestige
		{
			get
			{
				// The prestige session is created on demand, so the first read does not depend on
				// whether a session has been started yet.
				if (!KoStatManager.Get.DoesSessionExist("Prestige"))
				{
					KoStatManager.Get.BeginSession("Prestige", true);
				}

				return (int)KoStatManager.Get.GetStat("Prestige", "MAX_LOCATION_VISITED");
			}
		}

		/// <summary>
		/// Returns the current wave number at boss wave locations, a specific boss wave number for locations with a boss wave configured, or otherwise null (for normal waves)
		/// </summary>
		/// <value> The boss wave.</value>
		public int? BossWave { get {
				// At every-wave-boss locations the current wave number is returned, so the result
				// is non-null there.
				return Location.isEveryWaveBoss ? PlayerInfo.Get.waveNumber : Location.bossWave;
			} }

		public WorldInstance CurrentWorld
		{
			get
			{
				WorldInstance world = new WorldInstance();
				
				if (PlayerInfo.Get.currentQuestInstance && PlayerInfo.Get.currentQuestInstance.Data.worldOverride != null)
				{
					world.data = PlayerInfo.Get.currentQuestInstance.Data.worldOverride;
					// An override world always reports index 0 and clone 1, whatever the location.
					world.worldIndex = 0;
					world.worldCloneNumber = 1;
				}
				else
				{
					for (int i = 0; i < worlds.Count; i++)
					{
						if (worlds[i].id == "world_none")
						{
							world.worldIndex = i;
							world.worldCloneNumber = 1;
							world.data = worlds[i];
							break;
						}
					}
				}
				// if we have dynamic background, clear this cache

				mCachedLocationData = null;
				
				return world;
			}
		}
		
		public new static void Dump()
		{
			if (GetAsIs != null)
			{
				// Only this list is cleared, but the reload check in
				// CalcGoldAtLocationUsingStepCurve keys on it, so all four step-curve values are
				// reloaded on next use.
				GetAsIs.enemyGoldCompoundScales = null;
			}
			KoSingletonManager<LocationManager>.Dump();
		}



		// NOTE: round should be a positive integer
		public LocationData GetLocationData(int location, int round)
		{
			LocationData data = null;
			
			// Each read of CurrentWorld builds a new WorldInstance and clears mCachedLocationData,
			// so Location is re-resolved after any call to this method.
			if (CurrentWorld != null && CurrentWorld.data.locationOverrides != null)
			{
				// If there is no override for this exact location and round, the override stored
				// under (0, 0) is used as the world's default.
				if(!CurrentWorld.data.GetLocationOverride(location, round, out data))
					CurrentWorld.data.GetLocationOverride(0, 0, out data);
			}
			
			if (data == null)
			{
				// Locations past the end of the table wrap around. With 10 entries, location 12
				// uses index 1. Location must be 1 or more, and the table must not be empty.
				data = locations[(location - 1) % locations.Count];
			}
			
			return data;
		}
		
		/// <summary>
		/// Returns true if the location has rewards that can still be 
		/// </summary>
		/// <returns><c>true</c>, if there are active location rewards, <c>false</c> otherwise.</returns>
		public bool AreThereActiveLocationRewards()
		{
			if(Location.rewards != null)
			{
				for(int i = 0; i < Location.rewards.Count; i++)
				{
					LocationData.LocationReward reward = Location.rewards[i];
					// Repeatablity is NEVER or it is REPETITIVE or it has not been awarded.
					// The logic for reward visibility is slightly different
					if((reward.Repeatability == LocationData.LocationReward.RepeatType.Repeatable) ||
					   !reward.HasBeenAwardedAlready())
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Returns the number of active location rewards
		/// </summary>
		/// <returns>The count of active location rewards</returns>
		public int CountActiveLocationRewards()
		{
			int count = 0;
			if(Location.rewards != null)
			{
				for(int i = 0; i < Location.rewards.Count; i++)
				{
					LocationData.LocationReward reward = Location.rewards[i];
					// Repeatablity is NEVER or it is REPETITIVE or it has not been awarded.
					// The logic for reward visibility is slightly different
					if((reward.Repeatability == LocationData.LocationReward.RepeatType.Repeatable) ||
					   !reward.HasBeenAwardedAlready())
					{
						count++;
					}
				}
			}
			return count;
		}
		
		/// <summary>
		/// Logs the location rewards. Used for debugging.
		/// </summary>
		private void LogLocationRewards()
		{
			if(Location.rewards != null)
			{
				for(int i = 0; i < Location.rewards.Count; i++)
				{
					LocationData.LocationReward reward = Location.rewards[i];
					Debug.LogFormat("LocationReward[{0}] : rewarded={1}, repeatable={2}", i, reward.HasBeenAwardedAlready(), reward.Repeatability);
				}
			}
		}
		
		/// <summary>
		/// Returns a list of rewards that are active.
		/// This will be empty if no rewards are active.
		/// </summary>
		/// <returns>The location rewards.</returns>
		public IList<LocationData.LocationReward> GetActiveLocationRewards()
		{
			List<LocationData.LocationReward> outRewards = new List<LocationData.LocationReward>();
			if(Location.rewards != null)
			{
				for(int i = 0; i < Location.rewards.Count; i++)
				{
					LocationData.LocationReward reward = Location.rewards[i];
					// Repeatablity is NEVER or it is REPETITIVE or it has not been awarded.
					// The logic for reward visibility is slightly different
					if((reward.Repeatability == LocationData.LocationReward.RepeatType.Repeatable) ||
					   !reward.HasBeenAwardedAlready())
					{
						outRewards.Add(reward);
					}
				}
			}
			// This never returns null. With no active rewards it returns an empty read-only list.
			return outRewards.AsReadOnly();
		}

		public WorldData GetWorldData(int worldDataIndex)
		{
			return worlds[worldDataIndex];
		}
		public WorldInstance GetWorld(int locationOffset)
		{
			WorldInstance newWorld = null;
			
			// Calculate which world we are now in
			int locationsInWorld = StaticVariables.Get.GetInt("locationsInWorld");
			// Example with locationsInWorld 10, 3 worlds, LocationNumber 45 and offset 0: 44 / 10
			// = 4, world index 4 % 3 = 1, clone index 4 / 3 = 1, so worldCloneNumber is 2.
			int worldIndex = (LocationNumber - 1 + locationOffset) / locationsInWorld % worlds.Count;
			// This reads _worlds directly; it is only non-null because the line above has already
			// gone through the worlds property, so keep that order.
			int cloneIndex = ((LocationNumber - 1 + locationOffset) / locationsInWorld) / _worlds.Count;

			return new WorldInstance()
			{
				worldIndex = worldIndex,
				worldCloneNumber = cloneIndex + 1,
				data = worlds[worldIndex],
			};
		}
		
		public WaveInstance GetLocationsWaveData(int locationOffset)
		{
			WaveInstance wave = null;
			
			// A negative offset is logged and returns null.
			if (locationOffset < 0)
			{
				Debug.LogErrorFormat("[LocationManager] GetLocationsWaveData: Invalid offset {0}", locationOffset);
			} else if (wave == null) {
				int locationRound = PlayerInfo.Get.currentQuestInstance != null ? PlayerInfo.Get.currentQuestInstance.timesCompleted : 0;
				wave = ConstructWaveData(LocationNumber + locationOffset, locationRound + 1);
			}
			
			return wave;
		}
		
		/// <summary>
		/// Goals owned by this manager are removed and the location session is restarted, so
		/// progress counts from zero. Re-registering also fires tutorialOnStart again.
		/// </summary>
		public void ResetLocationGoal()
		{
			HasLocationsGoalBeenMet = false;
			mCachedLocationData = null;
			KoStatManager.Get.RemoveGoals(this);
			KoStatManager.Get.BeginSession(SESSION_LOCATION, true);
			RegisterLocationGoal();
		}
		
		public float GetLocationGoalProgress()
		{
			if (Location.goalValue != 0)
			{
				// Example: a stat of 30 against a goalValue of 120 gives 0.25. A goalValue of 0
				// counts as fully complete.
				return Mathf.Clamp01((float)(KoStatManager.Get.GetStat(SESSION_LOCATION, Location.goalStat, 0) / Location.goalValue));
			}
			
			return 1f;
		}
		
		public void AdvanceLocation(bool isUserRequest = false)
		{
			// User requests always advance. Automatic advances are refused at or below
			// requireUserAdvanceAtLevel.
			if (isUserRequest || !RequiresUserManualLocationAdvance)
			{
				PlayerInfo.Get.lastCompletedWave = PlayerInfo.Get.CurrentWave;
				// The active list is taken before awarding, and it is not re-read afterwards. The
				// cage check further down uses the count from before the awards.
				IList<LocationData.LocationReward> rewards = GetActiveLocationRewards();
				if(rewards !=null)
				{
					for(int i = 0; i < rewards.Count; i++)
					{
						LocationData.LocationReward reward = rewards[i];
						CatRewardManager.Get.Award(reward);

						//finally show the popup
						{
							var strParams = new Dictionary<string, string>();
							var numParams = new Dictionary<string, double>();
							numParams["quantity"] = reward.Quantity;
							string sentence = string.Empty; 

							Sprite icon = null;
							switch (StringTools.ParseEnum<RewardCategory>(reward.Category))
							{
								case RewardCategory.CatTier1:
								case RewardCategory.CatTier2:
								case RewardCategory.CatTier3:
								case RewardCategory.CatTier4:
								case RewardCategory.CatTier5: 
								{
									int inventoryId;
									ActorID characterID;
									CatRewardManager.ExtractCatFromReward(new KoReward(reward), out inventoryId, out characterID);
									CatData cat = CharacterManager.Get.GetCatData(characterID);
									if (cat == null) break;
									icon = KoAssetLoader.LoadSpriteFromAtlas(cat.catPortraitAtlas, cat.portraitSpriteID);
									
									if (reward.Quantity > 1 && !double.IsNaN(reward.Quantity))
									{
										strParams["item"] = CatLocalizationManager.Get.FormatNumber(reward.Quantity, "N0");
									}
									else
									{
										strParams["item"] = CatLocalizationManager.Get.Translate(cat.name);
									}
									break;
								}
								case RewardCategory.Currency:
									switch (StringTools.ParseEnum<CurrencyType>(reward.Item))
									{
										case CurrencyType.Soft:
											icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "gold_comp_1");
											break;
										case CurrencyType.Hard:
											icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "diamonds_2");
											break;
										case CurrencyType.Event:
											icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Event_Box", "event_stack");
											break;
										case CurrencyType.AdCurrency:
											icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "ad_currency");
											break;
										case CurrencyType.Prestige:
											icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "prestige_01");
											break;
									}
									FriendlyNum friendlyNum = new FriendlyNum(false);
									string convertedNum;
									string scale;
									friendlyNum.CreateString(reward.Quantity, out convertedNum, out scale);
									strParams.Add("currency", Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoLocalizationManager>.Get.Translate(reward.Item.ToLower() + "_currency"));
									strParams.Add("amount", convertedNum);
									strParams.Add("scale", scale);
									strParams["item"] = Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoLocalizationManager>.Get.Translate("currency_text", strParams);
									break;

								case RewardCategory.PermanentBuff:
								case RewardCategory.QuestBuff:
									PermanentBuffData buffData = ModifierManager.Get.GetPermanentBuffData(reward.Item);
									icon = KoAssetLoader.LoadSpriteFromAtlas(buffData.spriteAtlas, buffData.spriteID);

									numParams["buffAmount"] = buffData.ToStatBonus().value;
									strParams["item"] = CatLocalizationManager.Get.Translate(buffData.descriptionLocalizationID, null, numParams);
									break;
								case RewardCategory.Gachapon:
									GachaBoxData gachaBoxData = GachaponManager.Get.GetGachaBoxData(reward.Item);
									icon = KoAssetLoader.LoadSpriteFromAtlas(gachaBoxData.spriteAtlas, gachaBoxData.sprite);
									strParams.Add("amount", CatLocalizationManager.Get.FormatNumber(reward.Quantity, "N0"));
									strParams.Add("box", Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(gachaBoxData.id));
									strParams["item"] = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("gacha_box_quantity", strParams);
									break;
							}

							sentence = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("round_reward", strParams);
							GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", sentence.ToUpper(), icon, Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
						}
						// Inside a quest, claims are recorded on the quest instance in both lists.
						// Otherwise they go to the player's global list. Rewards without an ID are
						// never recorded, and duplicates are skipped.
						if(!string.IsNullOrEmpty(reward.ID) && PlayerInfo.Get.currentQuestInstance)
						{
							if(!PlayerInfo.Get.currentQuestInstance.claimedLocationRewards.Contains(reward.ID))
							{
								PlayerInfo.Get.currentQuestInstance.claimedLocationRewards.Add(reward.ID);
							}
							if(!PlayerInfo.Get.currentQuestInstance.claimedLocationRewardsThisPlaythrough.Contains(reward.ID))
							{
								PlayerInfo.Get.currentQuestInstance.claimedLocationRewardsThisPlaythrough.Add(reward.ID);
							}
						}
						else if(!string.IsNullOrEmpty(reward.ID) && !PlayerInfo.Get.claimedLocationRewards.Contains(reward.ID))
						{
							PlayerInfo.Get.claimedLocationRewards.Add(reward.ID);
						}
					}

					if (rewards.Count > 0)
					{
						KoEvents.DispatchEvent(LocationManager.EARNED_LOCATION_REWARDS, rewards);
					}
				}

				if (!string.IsNullOrEmpty(Location.tutorialOnEnd))
				{
					CatDialogueManager.Get.TriggerDialogue(Location.tutorialOnEnd);
				}

				if (Location.rewardInCage && rewards.Count > 0)
				{
					RewardCage.Unlock();
				}

				// The cache is cleared before the increment so that later reads of Location
				// resolve the new location.
				mCachedLocationData = null;
				PlayerInfo.Get.location ++;
				PlayerInfo.Get.bossFightAttemptsAtThisLevel = 0;
				PlayerInfo.Get.waveCache.RemoveFirst();
				KoStatManager.Get.IncrementStat("LOCATIONS_VISITED", 1);
				// This runs after the increment, so the stored maximum is the location just
				// entered.
				KoStatManager.Get.SetStatIf(KoStatManager.Operators.GreaterThan, "MAX_LOCATION_VISITED", Convert.ToDouble(LocationManager.Get.LocationNumber));
				if (PlayerInfo.Get.currentQuestInstance)
				{
					int prev = 0;
					PlayerInfo.Get.highestLocationReachedByEventID.TryGetValue(PlayerInfo.Get.currentQuestInstance.Data.id, out prev);
					PlayerInfo.Get.highestLocationReachedByEventID[PlayerInfo.Get.currentQuestInstance.Data.id] = (int)Mathf.Max(prev, LocationNumber);
				}
				ResetLocationGoal();
				if(Location.rewardInCage && AreThereActiveLocationRewards())
				{
					RewardCage.Show(Location.rewards[0],Location.rewards[0].DoesRemain);
				}
				else
				{
				}

				KoEvents.DispatchEvent("UPDATE_ROSTER_STATS");
			}
		}
		
		
		// Called when the user starts to remove a location
		public void ReverseLocation()
		{
			// The cage is dismissed before the decrement, while Location still refers to the
			// location being left.
			if(Location.rewardInCage && AreThereActiveLocationRewards())
			{
				RewardCage.Dismiss();
			}
			
			PlayerInfo.Get.lastCompletedWave = PlayerInfo.Get.CurrentWave;
			PlayerInfo.Get.location --;
			PlayerInfo.Get.bossFightAttemptsAtThisLevel = 0;
			PlayerInfo.Get.waveCache.RemoveFirst();
			ResetLocationGoal();
			
			// After stepping back, the threshold is raised to the current location. This makes
			// RequiresUserManualLocationAdvance true here, so automatic advancing stops until the
			// user requests it.
			if (LocationNumber > PlayerInfo.Get.requireUserAdvanceAtLevel)
			{
				KoLogger.Debug(string.Format("Setting requireUserAdvanceAtLevel from {0} to {1} because it's higher", PlayerInfo.Get.requireUserAdvanceAtLevel, LocationNumber));
				PlayerInfo.Get.requireUserAdvanceAtLevel = LocationNumber;
			}
		}
		
		public WaveInstance ConstructWaveData(int location, int round)
		{
			WaveInstance wave = new WaveInstance
			{
				// total gold is based on amount of enemies per level * gold per enemy * gold modifier
				totalGold = CalcGoldAtLocation(location, round),
				// total health is based on waves per location
				totalHealth = ModifierManager.Get.GetCurveValue("WaveHealth", location),
			};
			
			return wave;
		}
		
		public double CalcGoldAtLocationUsingStepCurve(int location)
		{
			// only pull out the static variables for this calc if needed
			// On standard products the only one that will be set is enemyGoldCompoundScales. All others will live off the StaticVariable
			if (enemyGoldCompoundScales == null || enemyGoldCompoundScales.Count == 0)
			{
				// do NOT use StaticVariablesManager as there are specific overrides for events that we want here
				enemyGoldCompoundScales = StaticVariables.Get.GetList<double>("enemyGoldCompoundScales");
				enemyGoldCompoundScalesStartLevels = StaticVariables.Get.GetList<int>("enemyGoldCompoundScalesStartLevels");
				enemyGoldStepsUpEveryNLevels = StaticVariables.Get.GetInt("enemyGoldStepsUpEveryNLevels");
				enemyBaseGold = StaticVariables.Get.GetInt("enemyBaseGold");
				// enemyGoldCompoundScalesStartLevels can not be set to 0 as this is NOT a location - the first location is 1 and as such the value must be set to 1
				if (enemyGoldCompoundScalesStartLevels[0] == 0)
				{
					Debug.LogError("enemyGoldCompoundScalesStartLevels[0] is 0. this should be 1 as the first location is 1");
				}
			}
			return MathTools.CalcStepValue(location, enemyGoldStepsUpEveryNLevels, enemyBaseGold, enemyGoldCompoundScales, enemyGoldCompoundScalesStartLevels); 
		}
		
		public double CalcGoldAtLocation(int location, int round)
		{
			double result = -1;
			//NOTE: Do we need to worry about locationNumber + round and world overrides???
			if(location > 0 && location < (locations.Count+1))
			{
				LocationData locationData = GetLocationData(location, round);
				// With no goldReward and no world goldPerEnemy, the result is 0.
				result = locationData.goldReward ?? CurrentWorld.data.goldPerEnemy.GetValueOrDefault();
			}
			else
			{
				result = CalcGoldAtLocationUsingStepCurve(location);
			}
			return result;
		}
		
		
		protected void OnLocationGoalMet(KoStatEvent statEvent)
		{
			HasLocationsGoalBeenMet = true;
		}
		
		protected void RegisterLocationGoal()
		{
			if (!KoStatManager.Get.DoesSessionExist(SESSION_LOCATION))
			{
				KoStatManager.Get.BeginSession(SESSION_LOCATION, true);
			}
			// The goal callback sets the met flag. Nothing clears it except ResetLocationGoal.
			KoStatManager.Get.RegisterGoal(SESSION_LOCATION, Location.goalStat, Location.goalValue, OnLocationGoalMet, this, 0, Location.goalOperator, false);
			if (!string.IsNullOrEmpty(Location.tutorialOnStart))
			{
				CatDialogueManager.Get.TriggerDialogue(Location.tutorialOnStart);
			}
		}

		protected void ResetLocation()
		{
			// Assigning the property to itself runs the setter's side effects without moving: wave
			// number, boss attempts and wave cache are reset, goals are re-registered and both
			// events fire. Because the getter clamps to at least 1, a stored location of 0 is
			// written back as 1 here.
			LocationNumber = LocationNumber;
			mCachedLocationData = null;
		}
	}
}
