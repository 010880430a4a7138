/*
 * A dialogue panel with no visuals of its own that holds the global UI state and then closes
 * itself. It waits meta1 seconds, then until UI animations stop, then meta2 extra frames.
 */
using UnityEngine;
using System.Collections;
using Quavarel.UI;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;

public class DialogueWaitEntity : KoDialoguePanelBase {

	public GameObject blockingRoot;

	public override void OnInitialize (object[] args) {
		base.OnInitialize (args);
		KoSingletonManager< GlobalUI >.Get.SetUIState( true, this.GetType().Name );


		if( data != null ) {

			float t;
			float.TryParse( data.meta1, out t);
			int f;
			int.TryParse( data.meta2, out f );
			// Started even when both values are 0, so it still closes after one short wait and any
			// running animations.
			StartCoroutine( CloseAfterTime( t, f ) );
		}
	}


	protected IEnumerator CloseAfterTime( float seconds, int frames ) {
		yield return new WaitForSeconds( seconds );
		while( KoSingletonManager< GlobalUI >.Get.FullscreenUI.AnimationCount > 0 
			|| KoSingletonManager< GlobalUI >.Get.MainUI.AnimationCount > 0 
			) {
			yield return new WaitForFixedUpdate();
		}
		while( frames-- > 0 ) {
			yield return new WaitForEndOfFrame();
		}
		AnimateAndClose();
	}

	/// <summary>
	/// Releases the global UI state under the same type name used in OnInitialize, however the
	/// close was triggered.
	/// </summary>
	public override void AnimateAndClose() {

		KoSingletonManager< GlobalUI >.Get.SetUIState( false, this.GetType().Name );
		base.AnimateAndClose();
	}
}
