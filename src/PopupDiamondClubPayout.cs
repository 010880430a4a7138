/*
 * Shows a repeatable reward's remaining time and amounts through localized text, then closes
 * itself after a delay. OnInitialize stores the reward from the first argument and fills the
 * labels with Refresh. It then starts a coroutine that waits the number of seconds given as the
 * second argument before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

public class PopupDiamondClubPayout : UIPopupBase {

	public PopupDiamondClubPayout() : base() {}

	[SerializeField]
	protected Text descriptionLabel;
	[SerializeField]
	protected Text timeLeftLabel;

	public Quavarel.RepeatableRewardByDate RepeatableReward {
		get;
		protected set;
	}

	public override void OnInitialize(object[] args) {
		base.OnInitialize(args);

		RepeatableReward = args[0] as RepeatableRewardByDate;

		Refresh();
		// The second argument must be a boxed float; the unboxing cast fails for any other numeric
		// type.
		StartCoroutine(CloseInSeconds((float)args[1]));
	}

	public void Refresh() {
		Dictionary<string, string> stringReplacer = null;
		Dictionary<string, double> replacer = new Dictionary<string, double>();
		HashSet<string> hideRef = null;

		if(RepeatableReward != null) {
			// The remaining time is measured against the device clock; e.g. 1 day 6 hours left
			// gives totalDays 1.25 and totalHours 30.
			TimeSpan diff = RepeatableReward.ExpireDate - DateTime.Now;
			replacer["totalDays"] = diff.TotalDays;
			replacer["totalHours"] = diff.TotalHours;
			replacer["totalMinutes"] = diff.TotalMinutes;
			replacer["totalSeconds"] = diff.TotalSeconds;

			for(int i = 0; i < RepeatableReward.Content.Length; i++) {
				// Each content item's quantity is exposed by position, e.g. the first one as
				// amount0.
				replacer["amount" + i.ToString()] = RepeatableReward.Content[i].Quantity;
			}
		}

		if(descriptionLabel) {
			descriptionLabel.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("diamondclub_desc", stringReplacer, replacer, hideRef);
		}

		if(timeLeftLabel) {
			timeLeftLabel.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("diamondclub_timeleft", stringReplacer, replacer, hideRef);
		}
	}

	protected IEnumerator CloseInSeconds(float seconds) {
		yield return new WaitForSeconds(seconds);
		AnimateAndClose();
	}
}
