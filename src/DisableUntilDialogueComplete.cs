/*
 * Keeps its GameObject active only while the dialogue named by dialogueID counts as completed. It
 * checks again at Start and whenever a dialogue starts or is completed and saved.
 */
using System;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;

public class DisableUntilDialogueComplete : KoBaseMonoBehaviour, IEventListener
{
	[Header("Remember to have this object enabled by default")]
	public string dialogueID = String.Empty;

	/// <summary>
	/// Listeners are registered in Awake, which Unity runs only once the object is active, so a
	/// hidden object can still be shown again by these events.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		// Add Event Callback
		KoEvents.RegisterEventListener("dialogueEntityStarted", this, (EventParamsInfo epi) =>
		{
			RefreshState();
		});

		// Event Callback
		KoEvents.RegisterEventListener("dialogueCompletedAndSaved", this, (EventParamsInfo epi) =>
		{
			RefreshState();
		});
	}

	protected override void Start ()
	{
		// Update
		RefreshState();
	}

	/// <summary>
	/// Refreshs our gameObject's state
	/// </summary>
	public void RefreshState()
	{
		gameObject.SetActive (KoSingletonManager< CatDialogueManager >.Get.IsDialogueCompleted (dialogueID));
	}
}
