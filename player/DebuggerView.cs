// Stands in for the open and close animations of the game's debugger (its Animator's "IsDebuggerOpen"): the
// debugger's panels, the children of its object, show only while it is open; its templates (the button, the
// blank *Prefab objects) never show.
using Quavarel;
using UnityEngine;

namespace Player
{
	public class DebuggerView : MonoBehaviour
	{
		void LateUpdate()
		{
			KoDebugger debugger = GetComponent<KoDebugger>();
			bool open = debugger != null && debugger.IsOpen;
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				bool show = open && child.name != "Button" && !child.name.EndsWith("Prefab");
				if (child.activeSelf != show) child.SetActive(show);
			}
		}
	}
}
