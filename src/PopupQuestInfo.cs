/*
 * Fills a quest popup in one of two modes chosen by its arguments: an info view with milestone
 * rewards, event rewards, requirement images and rules, or a result view with a win or lose mark
 * and the rewards from the last playthrough. OnInitialize takes the QuestData from args[0] and
 * optional result flags from args[1] and args[2], builds localization replacement tables, and
 * spawns entries into the containers. Only the info view starts Heartbeat, which calls Refresh
 * every 0.25 seconds to update completion marks, time left, the progress bar, status text and
 * button visibility. Refresh pairs milestones and milestoneEntries by index, so both lists must be
 * built in the same order. ClickStart may first ask the player to confirm forfeiting the quest
 * that is already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;

using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.UI;

public class PopupQuestInfo : UIPopupBase
{
	[SerializeField] protected Image background;
	[SerializeField] protected Text titleLabel;
	[SerializeField] protected Text fullDescription;
	[SerializeField] protected Text statusLabel;
	[SerializeField] protected Button startButton;
	[SerializeField] protected Text timeLeftLabel;
	[SerializeField] protected Text rulesLabel;

	/// <summary>
	/// Refresh shows or hides this root on every tick, using the quest in progress and the
	/// background switcher.
	/// </summary>
	[SerializeField] protected GameObject interactButtonRoot;
	/// <summary>
	/// Refresh activates this only while a different quest's instance is the player's current
	/// quest.
	/// </summary>
	[SerializeField] protected GameObject leaveQuestText;

	[Header( "Progress" )]
	[SerializeField] protected RectTransform progressMask;

	[Header( "Milestones" )]
	[SerializeField] protected GameObject milestonePrefab;
	[SerializeField] protected Transform milestoneContainer;

	[Header( "Event Rewards" )]
	[SerializeField] protected GameObject eventRewardsPrefab;
	[SerializeField] protected Transform eventRewardsContainer;
	[SerializeField] protected ScrollRect eventRewardsScrollRect;

	[Header( "Requirements" )]
	[SerializeField] protected GameObject requirementPrefab;
	[SerializeField] protected Transform requirementContainer;

	[Header( "Results" )]
	[SerializeField] protected GameObject resultRoot;
	[SerializeField] protected GameObject infoRoot;
	[SerializeField] protected Image resultMark;
	[SerializeField] protected Sprite winMark;
	[SerializeField] protected Sprite loseMark;
	[SerializeField] protected Text rounds;
	[SerializeField] protected Text resultDescription;
	[SerializeField] protected Text resultTitle;
	[SerializeField] protected GameObject resultContainer;

	/// <summary>
	/// Set from args[1] and args[2]. isResult selects the layout and also decides whether Refresh
	/// marks event rewards as completed.
	/// </summary>
	protected bool isResult = false;
	protected bool isWin = false;

	/// <summary>
	/// In the info view, entry i is built from milestones[i]; Refresh depends on that pairing.
	/// </summary>
	protected List<QuestRewardEntry> milestoneEntries = new List<QuestRewardEntry>();
	protected List<QuestRewardEntry> questRewardEntries = new List<QuestRewardEntry>();	//	Event rewards
	protected List<QuestRewardEntry> requirements = new List<QuestRewardEntry>();

	protected List<QuestData.QuestRewardInfo> questRewardInfos = new List<QuestData.QuestRewardInfo>();
	protected List<Milestone> milestones = new List<Milestone>();

	/// <summary>
	/// Links a location reward to the location key it was found under, so the list can be sorted by
	/// location.
	/// </summary>
	protected struct Milestone
	{
		public int location;
		public LocationData.LocationReward reward;
	}

	public PopupQuestInfo() { }

	public QuestInstance Instance { get; protected set; }
	public QuestData Data { get; protected set; }

	protected Catastrophe.BackgroundSwitcher switcher;

	public override void OnInitialize( params object[] args )
	{
		base.OnInitialize( args );

		Dictionary<string, string> stringReplacements = new Dictionary<string, string>();
		Dictionary<string, double> numberReplacements = new Dictionary<string, double>();
		HashSet<string> scaleReplacements = new HashSet<string>();

		// The 'as' cast gives null if args[0] is not a QuestData.
		Data = args[ 0 ] as QuestData;
		Instance = KoSingletonManager<PlayerInfo>.Get.GetQuestInstance( Data );

		// Any call with more than one argument must pass three, with args[1] and args[2] as bools,
		// or the unboxing casts throw.
		if( args.Length > 1 )
		{
			isResult = (bool) args[ 1 ];
			isWin = (bool) args[ 2 ];
		}
		//****************************************
		//	Construct Replacements
		//****************************************
		Data.ConstructReplacements( ref stringReplacements, ref numberReplacements, ref scaleReplacements );

		//****************************************
		//	Background
		//****************************************
		if( background )
		{
			// The ?? keeps the sprite already set on the Image when the atlas lookup returns null.
			background.sprite = KoAssetLoader.LoadSpriteFromAtlas( Data.backgroundAtlas, Data.fullBackgroundSprite ) ?? background.sprite;
		}

		//****************************************
		//	Static Text
		//****************************************
		if( titleLabel )
		{
			titleLabel.text = KoLocalizationManager.Get.Translate( Data.titleLocalizationID, stringReplacements, numberReplacements, scaleReplacements ) ?? String.Empty;
		}

		if( !isResult )
		{
			if( infoRoot )
			{
				infoRoot.SetActive( true );
			}

			if( resultRoot )
			{
				resultRoot.SetActive( false );
			}

			if( fullDescription )
			{
				fullDescription.text = KoLocalizationManager.Get.Translate( Data.fullDescriptionID, stringReplacements, numberReplacements, scaleReplacements );
			}

			//****************************************
			//	Milestones
			//****************************************
			if( milestonePrefab && milestoneContainer )
			{
				// Walks location, then round, then reward, collecting each reward that should be
				// shown, tagged with its location.
				Data.worldOverride.locationOverrides.ForEach
				(
					( location, roundList ) =>
					{
						roundList.ForEach
						(
							( round, data ) =>
							{
								data.rewards.ForEach
								(
									( reward ) =>
									{
										//	only show one time rewards for last playthrough
										bool shouldDisplay = false;
										// Repeatable and per-playthrough rewards are always
										// listed. A once-per-quest reward is listed if it was
										// never claimed, or if it was claimed in this playthrough.
										// So a reward claimed in an earlier playthrough only is
										// hidden. Any other RepeatType keeps shouldDisplay false.
										switch( reward.Repeatability )
										{
											case LocationData.LocationReward.RepeatType.Repeatable:
											case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
												shouldDisplay = true;
												break;

											case LocationData.LocationReward.RepeatType.OneTimePerQuest:
												shouldDisplay = ( !Instance.claimedLocationRewards.Contains( reward.ID ) ) || Instance.claimedLocationRewardsThisPlaythrough.Contains( reward.ID );
												break;
										}

										if( shouldDisplay )
										{
											milestones.Add
											(
												new Milestone
												{
													location = location,
													reward = reward
												}
											);
										}
									}
								);
							}
						);
					}
				);

				// Orders milestones by location, ascending. List.Sort is not stable, so rewards at
				// the same location may end up in any order.
				milestones.Sort( ( Milestone lhs, Milestone rhs ) =>
				{
					return lhs.location.CompareTo( rhs.location );
				} );

				// One entry is spawned per milestone in sorted order, which keeps
				// milestoneEntries[i] matched to milestones[i] for Refresh.
				for( int i = 0; i < milestones.Count; ++i )
				{
					Milestone milestone = milestones[ i ];
					GameObject go = GameObject.Instantiate( milestonePrefab );
					go.transform.SetParent( milestoneContainer, false );

					QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
					entry.InitializeWithIAwardable( milestone.reward );

					milestoneEntries.Add( entry );
				}
			}

			if( eventRewardsPrefab && eventRewardsContainer )
			{
				// Replaces the field with the instance's current reward list, and one event-reward
				// entry is spawned per item.
				questRewardInfos = Instance.GetRewards();

				for( int i = 0; i < questRewardInfos.Count; ++i )
				{
					QuestData.QuestRewardInfo info = questRewardInfos[ i ];
					GameObject go = GameObject.Instantiate( eventRewardsPrefab );
					go.transform.SetParent( eventRewardsContainer, false );

					QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
					entry.InitializeWithIAwardable( info.reward );

					questRewardEntries.Add( entry );
				}
			}

			if( eventRewardsScrollRect )
			{
				// Zero in normalized position is the bottom-left of the scroll content.
				eventRewardsScrollRect.normalizedPosition = Vector2.zero;
			}

			if( requirementPrefab && requirementContainer )
			{
				for( int i = 0; i < Data.requirementSprites.Count; ++i )
				{
					GameObject go = GameObject.Instantiate( requirementPrefab );
					go.transform.SetParent( requirementContainer, false );

					QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
					// Requirement entries use QuestRewardEntry only for its image. Each sprite
					// comes from the quest's background atlas, and the prefab's sprite is kept
					// when the lookup fails.
					entry.image.sprite = KoAssetLoader.LoadSpriteFromAtlas( Data.backgroundAtlas, Data.requirementSprites[ i ] ) ?? entry.image.sprite;

					requirements.Add( entry );
				}
			}

			if( rulesLabel )
			{
				rulesLabel.text = KoLocalizationManager.Get.Translate( Data.rulesID, stringReplacements, numberReplacements, scaleReplacements ) ?? String.Empty;
			}

			// The periodic Refresh runs only in the info view. The result view is built once and
			// never refreshed.
			StartCoroutine( Heartbeat() );
		}
		else
		{
			infoRoot.SetActive( false );
			resultRoot.SetActive( true );

			// Reuses the title translated above as the locationName placeholder in the result
			// texts.
			stringReplacements.Add( "locationName", titleLabel.text );
			if( resultMark )
			{
				resultMark.sprite = isWin ? winMark : loseMark;
			}
			if( resultTitle )
			{
				// The win flag picks the localization key pair for both the title and the
				// description.
				resultTitle.text = CatLocalizationManager.Get.Translate( isWin ? "quest_complete_title" : "quest_failed_title" );
			}
			if( resultDescription )
			{
				resultDescription.text = CatLocalizationManager.Get.Translate( isWin ? "quest_complete_desc" : "quest_failed_desc", stringReplacements );
			}
			if( rounds )
			{
				rounds.text = CatLocalizationManager.Get.Translate( "quest_round_colored", stringReplacements, numberReplacements, scaleReplacements );
			}

			if( milestonePrefab && resultContainer )
			{
				Data.worldOverride.locationOverrides.ForEach
				(
					( location, roundList ) =>
					{
						roundList.ForEach
						(
							( round, data ) =>
							{
								data.rewards.ForEach
								(
									( reward ) =>
									{
										//	only show one time rewards for last playthrough
										bool shouldDisplay = false;
										switch( reward.Repeatability )
										{
											case LocationData.LocationReward.RepeatType.Repeatable:
											case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
												shouldDisplay = true;
												break;

											case LocationData.LocationReward.RepeatType.OneTimePerQuest:
												shouldDisplay = ( !Instance.claimedLocationRewards.Contains( reward.ID ) ) || Instance.claimedLocationRewardsThisPlaythrough.Contains( reward.ID );
												break;
										}

										if( shouldDisplay )
										{
											milestones.Add
											(
												new Milestone
												{
													location = location,
													reward = reward
												}
											);
										}
									}
								);
							}
						);
					}
				);

				milestones.Sort( ( Milestone lhs, Milestone rhs ) =>
				{
					return lhs.location.CompareTo( rhs.location );
				} );

				for( int i = 0; i < milestones.Count; ++i )
				{
					Milestone milestone = milestones[ i ];
					// Only rewards claimed in this playthrough are shown here, so in this view
					// milestoneEntries may hold fewer items than milestones.
					if( Instance.claimedLocationRewardsThisPlaythrough.Contains( milestone.reward.ID ) )
					{
						GameObject go = GameObject.Instantiate( milestonePrefab );
						go.transform.SetParent( resultContainer.transform, false );

						QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
						entry.InitializeWithIAwardable( milestone.reward );

						milestoneEntries.Add( entry );
					}
				}
			}

			if( eventRewardsPrefab && resultContainer && isWin )
			{
				// Requests rewards for one less than timesCompleted; for example, a count of 3
				// asks for index 2.
				var timesComplete = Instance.timesCompleted - 1;
				List<QuestData.QuestRewardInfo> resultRewardInfos = Instance.GetRewards( timesComplete );

				for( int i = 0; i < resultRewardInfos.Count; ++i )
				{
					QuestData.QuestRewardInfo info = resultRewardInfos[ i ];
					GameObject go = GameObject.Instantiate( eventRewardsPrefab );
					go.transform.SetParent( resultContainer.transform, false );

					QuestRewardEntry entry = go.GetComponent<QuestRewardEntry>();
					entry.InitializeWithIAwardable( info.reward );

					questRewardEntries.Add( entry );
				}
			}
		}
	}

	/// <summary>
	/// Recomputes all the time-dependent parts of the info view. Heartbeat calls it repeatedly, so
	/// every step overwrites its previous state.
	/// </summary>
	public void Refresh()
	{
		//	Find current location, check each milestone and fill accordingly
		int highestLocation = 0;
		KoSingletonManager<PlayerInfo>.Get.highestLocationReachedByEventID.TryGetValue( Data.id, out highestLocation );

		for( int i = 0; i < milestoneEntries.Count; ++i )
		{
			// Reads milestones by the entry index, which assumes the one-to-one order built in the
			// info view.
			Milestone milestone = milestones[ i ];
			QuestRewardEntry entry = milestoneEntries[ i ];
			bool hasBeenAwarded = milestone.reward.HasBeenAwardedAlready( Instance );
			if( entry.completedRoot )
			{
				entry.completedRoot.SetActive( hasBeenAwarded );
			}
		}

		for( int i = 0; i < questRewardEntries.Count; ++i )
		{
			QuestRewardEntry entry = questRewardEntries[ i ];
			if( entry.completedRoot )
			{
				// Event rewards show as completed only in the result view.
				entry.completedRoot.SetActive( isResult );
			}
		}		

		if( timeLeftLabel )
		{
			if( Data.timeWindow != null )
			{
				Dictionary<string, string> text = new Dictionary<string, string>();
				HashSet<string> scales = new HashSet<string>();

				// Example: 2 days, 3 hours and 5 minutes left gives "2", "03" and "05". TotalDays
				// is at least 1, so SCALE_DAYS is added to the scale set.
				TimeSpan remains = Data.timeWindow.GetCurrentPeriodEnd( DateTime.Now ) - DateTime.Now;
				text[ "days" ] = remains.Days.ToString();
				text[ "hours" ] = remains.Hours.ToString( "D2" );
				text[ "min" ] = remains.Minutes.ToString( "D2" );

				if( remains.TotalDays >= 1 )
				{
					scales.Add( "SCALE_DAYS" );
				}

				timeLeftLabel.text = KoLocalizationManager.Get.Translate( "event_info_time_left", text, null, scales );
			}
			else
			{
				timeLeftLabel.text = String.Empty;
			}
		}

		//	Progress
		if( progressMask )
		{
			float progress = 0.0f;
			if( Data.GetState() == QuestData.State.InProgress )
			{
				// Fraction of the way from startLocation to endLocation. For example, start 10,
				// end 20 and current 15 gives 0.5. Values outside that range are clamped to 0 or
				// 1.
				progress = Mathf.Clamp01( ( (float) KoSingletonManager<LocationManager>.Get.LocationNumber - (float) Data.startLocation ) / ( (float) Data.endLocation - (float) Data.startLocation ) );
			}
			else if( Data.GetState() == QuestData.State.Complete )
			{
				progress = 1.0f;
			}

			// Height always matches the parent. Only the width follows progress.
			progressMask.sizeDelta = new Vector2
			{
				x = ( ( progressMask.transform.parent as RectTransform ).sizeDelta.x ) * progress,
				y = ( ( progressMask.transform.parent as RectTransform ).sizeDelta.y )
			};
		}

		if( statusLabel )
		{
			statusLabel.text = EventEntry.GetLocalizedEventStatus( Data );
		}

		if( startButton )
		{
			// Tutorial quests hide the button after interactability is set, so they can't be
			// started from this popup.
			startButton.interactable = EventEntry.IsEventInteractable( Data );

			//	Tutorial is never allowed through here
			if( Data.eventType == QuestData.QuestType.Tutorial )
			{
				startButton.gameObject.SetActive( false );
			}
		}

		if( interactButtonRoot )
		{
			interactButtonRoot.SetActive( EventEntry.IsEventInteractable( Data ) );
		}

		// When a different quest is running, the note about leaving it is shown.
		if( KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data != Data )
		{
			leaveQuestText.SetActive( true );
		}
		else
		{
			leaveQuestText.SetActive( false );
		}

		//	Switching background; we have to wait
		if( KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data != Data )
		{
			interactButtonRoot.SetActive( false );
		}
		else
		{
			if( switcher == null )
			{
				// The lookup result is cached. While no switcher exists, the search runs again on
				// every refresh.
				switcher = FindObjectOfType<Catastrophe.BackgroundSwitcher>();
			}

			if( switcher )
			{
				interactButtonRoot.SetActive( !switcher.IsSwitching );
			}
			else
			{
				interactButtonRoot.SetActive( true );
			}
		}
	}

	public void ClickStart()
	{
		// Runs as a coroutine because it may need to wait for the player to answer a confirmation
		// popup.
		StartCoroutine( ForfeitStartQuest() );
	}

	/// <summary>
	/// With a current quest, shows a yes/no popup and yields each frame until it closes. It then
	/// acts only if return value 0 is true; otherwise the popup stays open. With no current quest
	/// it acts at once. Either way the action is passed the end reason "forfeited".
	/// </summary>
	protected IEnumerator ForfeitStartQuest()
	{
		UITHandle<PopupSimpleYesNo> handle = null;

		if( KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null )
		{
			string title = CatLocalizationManager.Get.Translate( "ui_forfeit_title" );
			string description = CatLocalizationManager.Get.Translate( "ui_forfeit_desc" );
			IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype( "ui_popup_simple_yesno" );

			handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>( prototype, title, description );
		}

		string endReason = "forfeited";

		if (handle != null)
		{
			while( handle.isAlive )
			{
				yield return null;
			}

			if( ( handle.entity as UIPopupBase ).GetReturnValue<bool>( 0 ) )
			{
				EventEntry.EventClickAction( Data, endReason );

				AnimateAndClose();
			}
		}
		else
		{
			EventEntry.EventClickAction( Data, endReason );

			AnimateAndClose();
		}
	}

	/// <summary>
	/// Loops for as long as the coroutine runs. Unity stops it when this object is deactivated or
	/// destroyed, so closing the popup ends the refresh.
	/// </summary>
	protected IEnumerator Heartbeat()
	{
		while( true )
		{
			Refresh();
			yield return new WaitForSeconds( 0.25f );
		}
	}

	/// <summary>
	/// The result view closes without taking any other action.
	/// </summary>
	public void ClickedResultButton()
	{
		AnimateAndClose();
	}
}
