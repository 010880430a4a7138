/*
 * Builds a support email after a failed save check. The body gets a separator, the player ID
 * (empty when its manager singleton does not exist), the build version, and the device type and
 * OS. The saved log is written to attachment.txt under the persistent data path, and that path is
 * passed as the attachment to the Android email composer.
 */
using System.IO;
using System.Text;
using Quavarel.Debugging;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;
using UnityEngine;

public class PopupSaveValidationFailed : KoSimpleYesNoPopup
{
	public void CreateTicket()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("\n\n-------------\n");
		stringBuilder.AppendFormat("PID: {0}\n", (!KoSingletonManager<KoPlayFabManager>.Exists) ? string.Empty : CatPlayFabManager.Get.ClientAPI.PlayFabID);
		stringBuilder.AppendFormat("Version: {0}\n", BuildConstants.buildVersion.AsString);
		stringBuilder.AppendFormat("Device Type: {0}\n", SystemInfo.deviceType);
		stringBuilder.AppendFormat("Device OS: {0}\n", SystemInfo.operatingSystem);
		StringBuilder stringBuilder2 = new StringBuilder();
		stringBuilder2.AppendFormat("\n\n====LOG====\n\n{0}", KoSingletonManager<KoLogToFile>.Get.GetSaveContent());
		// WriteAllText replaces any earlier attachment, so each call attaches only the current
		// log.
		File.WriteAllText(Application.persistentDataPath + "/attachment.txt", stringBuilder2.ToString());
		EtceteraAndroid.showEmailComposer("support@studio.example", "Tap Cats - Failed To Save", stringBuilder.ToString(), isHTML: false, Application.persistentDataPath + "/attachment.txt");
	}
}
