/*
 * Asks the player to rate the app with a row of stars. High ratings open the configured rating
 * link and stop future reminders, and low ratings open a feedback email. Close only skips the
 * reminder for this session. The popup also closes itself whenever a dialogue entity starts.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	public class RateReminderPopup : UIPopupBase, IEventListener
	{
		public const string APP_RATED = "APP_RATED";

		[SerializeField]
		private List<Image> _stars;

		[SerializeField]
		private int _rateAllowThreshold = 4;

		protected override void Start()
		{
			base.Start();
			KoEvents.RegisterEventListener("dialogueEntityStarted", (IEventListener)this, (KoEvents.EventWithMessage)(epi =>
			{
				this.AnimateAndClose();
			}));
		}

		public void StarPressed(Image star)
		{
			if (this._stars.Contains(star))
			{
				// Indices are zero-based, so with the default threshold of 4 the fourth and fifth
				// stars (index 3 and 4) go to Yes and lower stars go to No. A star that is not in
				// the list does nothing.
				int index = this._stars.IndexOf(star);

				if (index >= this._rateAllowThreshold - 1)
				{
					this.Yes();
				}
				else
				{
					this.No();
				}
			}
		}

		public void Close()
		{
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;
			this.AnimateAndClose();
		}

		public void Yes()
		{
			KoSingletonManager<PlayerInfo>.Get.showReminder = false;
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;
			// Setting remindersShown to the configured limit, along with clearing both flags,
			// keeps the reminder from showing again.
			KoSingletonManager<PlayerInfo>.Get.remindersShown = KoSingletonManager<StaticVariables>.Get.GetInt("reminderLimit");
			Application.OpenURL(KoSingletonManager<StaticVariables>.Get.GetString("androidRateUsLink"));
			KoEvents.DispatchEvent(RateReminderPopup.APP_RATED);
			this.AnimateAndClose();
		}

		public void No()
		{
			// Unlike Yes and Close, No leaves the popup open.
			KoSingletonManager<PlayerInfo>.Get.showReminderThisTime = false;
			Application.OpenURL("mailto:support@studio.example?subject=Feedback%20Tap%20Cats");
		}

		protected IEnumerator LeaveFeedback()
		{
			// Shows a yes/no prompt and waits frame by frame until it is gone. It opens the
			// feedback email only if the prompt's first return value is true, then closes.
			IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
			string title = CatLocalizationManager.Get.Translate("ui_leave_feedback_title");
			string desc = CatLocalizationManager.Get.Translate("ui_leave_feedback_desc");
			UITHandle<UIPopupBase> handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>(prototype, title, desc);
			while (handle.isAlive)
			{
				yield return new WaitForEndOfFrame();
			}

			if (handle.Entity.GetReturnValue<bool>(0))
			{
				Application.OpenURL("mailto:support@studio.example?subject=Feedback%20Tap%20Cats");
			}
			this.AnimateAndClose();
		}
	}
}
