/*
 * Shows the best roster's unbuffed, buffed and total DPS as friendly numbers through a localized
 * amount/scale template, and offers a jump to the Battle tab. Refresh runs in both OnInitialize
 * and OnEnable, so the values are current whenever the popup appears.
 */
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	public class WaitingStatPopup : UIPopupBase
	{
		[SerializeField] private StatEntry unbuffedEntry;
		[SerializeField] private StatEntry buffedEntry;
		[SerializeField] private StatEntry totalDps;

		public override void OnInitialize(object[] args)
		{
			Refresh();
		}

		public void OnEnable()
		{
			Refresh();
		}

		public void GoToQuest()
		{
			NavigationMenuManager.Get.ForceChangeTabs((int)NavigationTabs.Battle);
		}

		void Refresh()
		{
			Dictionary<PopupStats.RosterStats, double> stats = PlayerInfo.Get.RosterStats(PopupStats.Rosters.Best);
			double unbuffed, buffed;
			string value, scale; 
			FriendlyNum num = new FriendlyNum(false);
			
			// A stat missing from the dictionary leaves its value at 0, and that 0 is what gets
			// displayed.
			stats.TryGetValue(PopupStats.RosterStats.UnbuffedDPS, out unbuffed);
			stats.TryGetValue(PopupStats.RosterStats.BuffedDPS, out buffed);

			num.CreateString(unbuffed, out value, out scale);
			// Each label is localized from "stat_" plus the enum member's name.
			unbuffedEntry.SetInformation(KoLocalizationManager.Get.Translate("stat_" + PopupStats.RosterStats.UnbuffedDPS.ToString()), 
				KoLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string, string>() { { "amount", value }, { "scale", scale } } ),
				string.Empty,
				true);

			num.CreateString(buffed, out value, out scale);
			buffedEntry.SetInformation(KoLocalizationManager.Get.Translate("stat_" + PopupStats.RosterStats.BuffedDPS.ToString()), 
				KoLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string, string>() { { "amount", value }, { "scale", scale } } ),
				string.Empty,
				false);

			// The total entry is built from the buffed value.
			num.CreateString(buffed, out value, out scale);
			totalDps.SetInformation(KoLocalizationManager.Get.Translate("stat_totaldps"),
				KoLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string, string>() { { "amount", value }, { "scale", scale } } ),
				string.Empty,
				true);
		}
	}
}
