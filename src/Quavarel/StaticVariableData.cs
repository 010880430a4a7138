/*
 * Applies named static variables to components at startup. StaticVariableConnect does this
 * immediately or each time a named event fires, and only on the listed platforms. The only
 * destination handled is the EventSystem drag threshold.
 */
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A serializable pair of key and value strings.
    /// </summary>
    [Serializable]
    public class KoStaticVariableData
    {
        public string key;
        public string value;
    }




	#region Staic Variable OMS.



	/// <summary>
	/// One binding: the static variable to read, an optional triggering event and the destination
	/// it is applied to.
	/// </summary>
	[Serializable]
	public class SVConnect
	{
		public string variableName;
		public string eventName;
		public DestinationType destination;
	}

	public class StaticVariableConnect : KoBaseMonoBehaviour, IEventListener
	{
		public List<SVConnect> connections;

		public GameObject destinationGO;

		public List<RuntimePlatform> validPlatforms;

		protected override void Start ()
		{
			base.Start ();

			// A null or empty platform list allows every platform.
			var validPlatform = validPlatforms == null || validPlatforms.Count==0 || validPlatforms.Contains(Application.platform);
			if (validPlatform) {
				var go = destinationGO == null ? gameObject : destinationGO;
				for (int i = 0; i < connections.Count; i++) {
					var svc = connections [i];

					// An empty event name applies the value once now; otherwise it is applied
					// every time the event fires.
					if (string.IsNullOrEmpty (svc.eventName)) {
						VarConnect(go, svc.variableName, svc.destination);
					} else {
						KoEvents.RegisterEventListener(
							eventName: svc.eventName, 
							this,
							new KoEvents.EventWithoutMessage(()=> {
								VarConnect(go, svc.variableName, svc.destination);
							}));
					}
				}
			} else {
				// validPlatforms is non-null here, since a null list counts as valid.
				Debug.LogFormat( "<b>VarConnect</b> {0} is not a valid platform on StaticVariableConnect on {1} with validPlatforms.Count={2}", Application.platform, gameObject.name,  validPlatforms.Count );
			}
		}

		public static void VarConnect( GameObject go, string variableName, DestinationType destination ) {
			switch (destination) {
			case DestinationType.Script_EventSystem_DragThreshold:
				VarConnect_EventSystem_DragThreshold(go, variableName);
				break;
			case DestinationType.Disabled:
				break;
			default:
				Debug.LogError("Unhandled case " + destination);
				break;
			}
		}

		/// <summary>
		/// A failed lookup logs an error but still sets the threshold, to the fallback of 10. Only
		/// a missing StaticVariables instance skips the assignment.
		/// </summary>
		public static void VarConnect_EventSystem_DragThreshold(GameObject go, string variableName ) {
			var eventSystem = go.GetComponent<UnityEngine.EventSystems.EventSystem>();
			int svalue = 10;

			if (StaticVariables.GetAsIs == null){
				Debug.LogError("Trying to use StaticVariables before it is initialized");
				return;
			}

			if (!StaticVariables.Get.TryGetInt(variableName, out svalue, 10)) {
				Debug.LogErrorFormat("Unknown Static Variable Constant '{0}'", variableName);
			}
			eventSystem.pixelDragThreshold = svalue;
		
		}
	}


	#endregion
}
