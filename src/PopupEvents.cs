/*
 * Shows quests in a popup. Entries are built one per frame from a sorted copy of the quest list,
 * and the current quest's entry goes to the top. Refresh updates every entry built so far and
 * shows the empty placeholder when there are none. The popup closes when an event starts and
 * refreshes when one ends.
 */
using UnityEngine;
using System.Collections;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;
using System.Collections.Generic;

public class PopupEvents : UIPopupBase, IEventListener {

	[SerializeField]
	protected Transform eventEntryContainer;
	
	[SerializeField]
	protected GameObject noEventRoot;

	[Header("Prefabs")]
	[SerializeField]
	protected GameObject eventEntryPrefab;
	
	[SerializeField]
	protected GameObject campaignEntryPrefab;

	protected List<EventEntry> eventEntries = new List<EventEntry>();


	public override void OnInitialize (object[] args)
	{
		base.OnInitialize (args);

		KoEvents.RegisterEventListener("eventStarted", this, (EventParamsInfo epi) =>
     	{
			AnimateAndClose();
		});

		KoEvents.RegisterEventListener("eventEnded", this, (EventParamsInfo epi) =>
		{
			Refresh();
		});

		StartCoroutine( SlowLoadComponents() );
		// StartCoroutine runs up to the first yield, so at most one entry exists when this Refresh
		// runs.
		Refresh();
	}

	private IEnumerator SlowLoadComponents() {

		List<QuestData> sortedQuests = new List< QuestData >( KoSingletonManager< CatQuestManager >.Get.Quests );
		sortedQuests.Sort( QuestSort );

		for( int i = 0; i < sortedQuests.Count; i++) {	
			QuestData eventData = sortedQuests[i];

			if( eventData != null && eventData.IsVisibleInQuestList() ) {

				GameObject prefab = null;

				// Campaign and tutorial quests share the campaign prefab.
				switch( eventData.eventType ) {
				case QuestData.QuestType.Campaign:
				case QuestData.QuestType.Tutorial:
					prefab = campaignEntryPrefab;
					break;
				case QuestData.QuestType.Event:
					prefab = eventEntryPrefab;
					break;
				}

				GameObject obj = (GameObject)Instantiate( prefab );
				obj.transform.SetParent( eventEntryContainer, false );
				
				EventEntry entry = obj.GetComponent<EventEntry>();
				entry.Initialize( eventData, null );

				// The current quest's entry is moved first both in the hierarchy and in
				// eventEntries, so the two orders stay matched.
				if( KoSingletonManager< PlayerInfo >.Get.currentQuestInstance && KoSingletonManager< PlayerInfo >.Get.currentQuestInstance.Data == eventData ) {
					obj.transform.SetAsFirstSibling();
					eventEntries.Insert(0, entry );
				} else {
					obj.transform.SetAsLastSibling();
					eventEntries.Add(entry);
				}

				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Sorts by startLocation, ascending, and puts quests completed up to their limit 100000 later.
	/// The limit is the first requirement with a completionLimit, or 0, so any started quest
	/// without a limit counts as done. Example: startLocation 3, timesCompleted 1 and limit 1 give
	/// 100003, which sorts after an unfinished quest at 50.
	/// </summary>
	private int QuestSort( object a, object b ) {
		
		QuestData qa = (QuestData)a;
		QuestData qb = (QuestData)b;
		
		int result = qa.startLocation;
		int bResult = qb.startLocation;
		
		if( KoSingletonManager< PlayerInfo >.Exists ) {
			
			QuestInstance inst = KoSingletonManager< PlayerInfo >.Get.GetQuestInstance( qa );
			if( inst != null ) {
				
				int comp = 0;
				for( int i = 0; i < qa.requirements.Count; i++ ) {
					QuestData.Requirement req = qa.requirements[i];
					if( req.completionLimit.HasValue ) {
						comp = req.completionLimit.Value;
						break;
					}
				}
				result += inst.timesCompleted >= comp ? 100000 : 0;
			}
			
			QuestInstance bInst = KoSingletonManager< PlayerInfo >.Get.GetQuestInstance( qb );
			if( bInst != null ) {
				
				int bComp = 0;
				for( int i = 0; i < qb.requirements.Count; i++ ) {
					QuestData.Requirement req = qb.requirements[i];
					if( req.completionLimit.HasValue ) {
						bComp = req.completionLimit.Value;
						break;
					}
				}
				bResult += bInst.timesCompleted >= bComp ? 100000 : 0;
			}
			
		}
		return result - bResult;
	}

	public void Refresh() {

		for( int i = 0; i < eventEntries.Count; i++ ) {
			eventEntries[i].Refresh();
		}

		if( noEventRoot ) {
			// The placeholder shows only when no entry has been built.
			noEventRoot.SetActive( eventEntries.Count == 0 );
		}

	}
}
