using UnityEngine;
using Quavarel;

namespace Catastrophe
{
	/// <summary>Hides its object's renderers while a condition holds: whenMainPanelIsActive, while a panel covers the combat screen.</summary>
	public class DisableMeWhen : KoBaseMonoBehaviour
	{
		public bool whenMainPanelIsActive;

		void LateUpdate()
		{
			bool hide = whenMainPanelIsActive && GlobalUI.Exists && !GlobalUI.Get.IsCombatScreenInFocus;
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = !hide;
			}
		}
	}
}
