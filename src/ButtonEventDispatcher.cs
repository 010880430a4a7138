/*
 * Lets a UI button fire a named event on click, attaching the inspector-set integer only when
 * includeInt is checked.
 */
using UnityEngine;

public class ButtonEventDispatcher : MonoBehaviour {

    public string eventName;
    public bool includeInt;
    public int intParam;

    public void DispatchOnClick() {
        if (includeInt) {
            Quavarel.KoEvents.DispatchEvent(eventName, intParam);
        } else {
            Quavarel.KoEvents.DispatchEvent(eventName);
        }
    }
}
