/*
 * Tells the player an update is needed, using the ServerMinimumVersion in args[0], and opens a
 * fixed store listing when they tap update.
 */
using UnityEngine;
using UnityEngine.UI;

using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;

public class PopupUpdateRequired : UIPopupBase
{
	[SerializeField]
	protected GameObject closeObject;

	[SerializeField]
	protected Text description;

	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);
		ServerMinimumVersion version = args[0] as ServerMinimumVersion;

		if (description)
		{
			// The message is used as a localization key when one exists; otherwise it is shown as
			// plain text.
			description.text = CatLocalizationManager.Get.HasKey(version.message) ? 
				CatLocalizationManager.Get.Translate(version.message) : version.message;
		}

		if (closeObject)
		{
			closeObject.SetActive(!version.required);
		}
	}

	public void ClickUpdate()
	{
		Application.OpenURL("market://details?id=com.sollenex.mobile.cats.google");
	}
}
