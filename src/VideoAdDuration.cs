/*
 * Shows the remaining active time of one ad reward as localized hours and minutes, refreshed every
 * second from Start. When the time has run out, it hides the ad graphic and clears the text.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

public class VideoAdDuration : KoBaseMonoBehaviour
{
	#region Fields

#pragma warning disable 0649
	[SerializeField] private string      AdRewardId;
	[SerializeField] private GameObject  AdGraphic;
	[SerializeField] private Text        DurationText;
#pragma warning restore 0649
	
	private AdRewardData rewardData;
	#endregion

	#region Start
	protected override void Start()
	{
		if (!string.IsNullOrEmpty(this.AdRewardId))
		{
			this.rewardData = KoSingletonManager<CatAds>.Get.GetAdRewardData(this.AdRewardId);
			if (this.rewardData != null)
			{
				// Refresh is scheduled only when the id resolves to reward data, so Refresh can
				// rely on rewardData being set.
				this.InvokeRepeating("Refresh", 0, 1);
			}
		}
		base.Start();
	}
	#endregion

	#region Private Functions

	private void Refresh()
	{
		var timeSinceActivatation = CatAds.CalcTimeSinceActivation(this.rewardData.ID);
		var adDuration            = TimeSpan.FromSeconds(this.rewardData.duration);
		// Example: a duration of 7200 s with 30 minutes elapsed since activation gives 1:30:00,
		// shown as hour 1 and minute 30.
		var timeRemaining         = adDuration - timeSinceActivatation;

		if(timeRemaining.Ticks <= 0)
		{
			AdGraphic.SetActive(false);
			DurationText.text = string.Empty;
			return;
		}
		
		AdGraphic.SetActive(true);
		// Uses the Hours component rather than TotalHours, so a span of a day or more drops its
		// whole days.
		var replacements = new Dictionary<string, string>
		{
			{"hour", timeRemaining.Hours.ToString() },
			{"minute", timeRemaining.Minutes.ToString() },
		};
		DurationText.text = CatLocalizationManager.Get.Translate("ui_time_format", replacements);
		// The dialogue trigger is called on every one-second tick while time remains.
		CatDialogueManager.Get.TriggerDialogue("dialogue_ad_006");
	}
	#endregion
}
