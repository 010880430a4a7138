/*
 * Shows the changelog for the VersionData in args[0] and pauses the player while the popup is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;

using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;

public class PopupVersion : UIPopupBase
{
	[SerializeField]
	protected Text changelog;
	
	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);

		VersionData data = args[0] as VersionData;

		changelog.text = CatLocalizationManager.Get.Translate(data.changeListID);

		// Make sure the player can't play the idler whilst we're on this UI page
		PlayerInfo.Get.SetPause(true, GetType().Name);
	}

	public void OnClickClose()	
	{
		if (KoSingletonManager<KoPlayFabManager>.Exists)
		{
			// Stores the current build version under HighestVersion, only when the PlayFab manager
			// exists.
			CatPlayFabManager.Get.PushSaveAtPath("HighestVersion", BuildConstants.buildVersion.AsString);
		}
		
		AnimateAndClose();
	}

	public override void OnTerminate()
	{
		base.OnTerminate();

		// Unpauses with the same type-name tag that was used when pausing.
		PlayerInfo.Get.SetPause(false, GetType().Name);
	}
}
