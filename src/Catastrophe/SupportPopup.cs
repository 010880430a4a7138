/*
 * Handles the support popup's actions: sending a ticket email with player, build and device
 * details plus a saved log attachment, restoring purchases, and wiping the save after
 * confirmation. The delete button is shown only when the "isSaveClearEnabled" static variable is
 * true. The restore button is hidden on every initialization.
 */
using Quavarel.Debugging;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Catastrophe
{
	public class SupportPopup : UIPopupBase
	{
		[SerializeField] private Button restorePurchasesButton;
		[SerializeField] private Button deleteSaveButton;

		public override void OnInitialize(object[] args)
		{
			deleteSaveButton.gameObject.SetActive(KoSingletonManager<StaticVariables>.Get.GetBool("isSaveClearEnabled"));
			if (restorePurchasesButton)
			{
				restorePurchasesButton.gameObject.SetActive(false);
			}
		}

		public void ClickTicket()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("\n\n-------------\n");
			// The PlayFab ID is left empty when no KoPlayFabManager singleton exists.
			sb.AppendFormat("PID: {0}\n", KoSingletonManager<Quavarel.Utils.KoPlayFabManager>.Exists ? CatPlayFabManager.Get.ClientAPI.PlayFabID : string.Empty);
			sb.AppendFormat("Version: {0}\n", BuildConstants.buildVersion.AsString);
			sb.AppendFormat("Device Type: {0}\n", SystemInfo.deviceType.ToString());
			sb.AppendFormat("Device OS: {0}\n", SystemInfo.operatingSystem);

			StringBuilder sbAtt = new StringBuilder();
			sbAtt.AppendFormat("\n\n====LOG====\n\n{0}", KoSingletonManager<KoLogToFile>.Get.GetSaveContent());
			// The log is written to a file under persistentDataPath, which the email composer then
			// attaches; each ticket overwrites the previous file.
			File.WriteAllText(Application.persistentDataPath + "/attachment.txt", sbAtt.ToString());

			// Opens the Android email composer with the details as the body and the log file
			// attached.
			EtceteraAndroid.showEmailComposer("support@studio.example", "Tap Cats - Ticket", sb.ToString(), false, Application.persistentDataPath + "/attachment.txt");
		}

		public void ClickRestore()
		{
			// Starts an inventory-based restore coroutine and also asks the IAP store to restore
			// purchases, passing no callback.
			StartCoroutine(CatPurchaseManager.Get.RestorePurchasesFromInventory());
			CatPurchaseManager.Get.IAPStore.RestorePurchases(null);
		}

		public void ClickClearSave()
		{
			StartCoroutine(PresentClearSave());
		}

		/// <summary>
		/// Waits frame by frame for the yes/no confirmation to close. It restarts the game with
		/// true only if the confirmation's first return value is true.
		/// </summary>
		protected IEnumerator PresentClearSave()
		{
			IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
			string title = CatLocalizationManager.Get.Translate("ui_clear_save_title");
			string desc = CatLocalizationManager.Get.Translate("ui_clear_save_body");
			string button = CatLocalizationManager.Get.Translate("ui_clear_save_confirmation");
			UITHandle<UIPopupBase> handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>(prototype, title, desc, button);
			handle.Entity.gameObject.name = "ClearSavePopUp";
			while (handle.isAlive)
			{
				yield return new WaitForEndOfFrame();
			}

			if (handle.Entity.GetReturnValue<bool>(0))
			{
				MainGameBehaviour.Get.RestartGame(true);
			}
		}
	}
}
