/*
 * Sends "PAUSE_ANIM" with true when this object awakes and false when it is destroyed, spanning
 * its lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Catastrophe;
using Quavarel.Managers;


public class PauseCountAnim : KoBaseMonoBehaviour
 {

	protected override void Awake()
  {
		base.Awake();
		KoEvents.DispatchEvent("PAUSE_ANIM", true);
	}


	protected override void OnDestroy()
  {
		KoEvents.DispatchEvent("PAUSE_ANIM", false);
		base.OnDestroy();
	}

	

	
}
