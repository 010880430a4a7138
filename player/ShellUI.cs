// The main scene's UI shell, as its scene file holds it: the labels and tutorial locks of the navigation tabs, the
// settings menu, the tooltip, the ticker list's scroller and the shifter of the ticker side bar (CatDragBlockersWide).
using System.Collections.Generic;
using System.Reflection;
using Catastrophe;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	static class ShellUI
	{
		public static void Build(GameObject gui)
		{
			// the navigation tabs: each named on screen; all but Battle stay locked while the core tutorial plays
			Transform navigation = gui.transform.Find("NavigationMenu");
			for (int i = 0; navigation != null && i < navigation.childCount; i++)
			{
				GameObject tab = navigation.GetChild(i).gameObject;
				Label(tab, "ui_nav_" + tab.name.Replace("Tab", "").ToLowerInvariant());
				if (i == 0) continue;
				TutorialLock tutorialLock = tab.AddComponent<TutorialLock>();
				tutorialLock.criteria = new string[0];
				Set(tutorialLock, "button", tab.GetComponent<Button>());
				Set(tutorialLock, "lockImage", Child(tab, "Lock"));
				Set(tutorialLock, "buttonIcon", Child(tab, "Icon"));
			}

			// the settings menu: the settings popup, the achievements and the video ads button
			GameObject settings = Child(gui, "SettingsMenu");
			settings.SetActive(false);
			SettingsMenuButton menuButton = settings.AddComponent<SettingsMenuButton>();
			settings.AddComponent<Button>().onClick.AddListener(menuButton.Clicked);
			menuButton.Icon = Child(settings, "Icon").AddComponent<Image>();
			GameObject settingsButton = Child(settings, "SettingsButton");
			Label(settingsButton, "ui_settings_title");
			settingsButton.AddComponent<Button>().onClick.AddListener(settingsButton.AddComponent<SettingsButton>().Clicked);
			GameObject achievements = Child(settings, "AchievementsButton");
			menuButton.achievementsButton = achievements.AddComponent<AchievementsButton>();
			achievements.AddComponent<Button>().onClick.AddListener(menuButton.achievementsButton.Achievements);
			Child(Child(settings, "AdButton"), "AdButtonContents");
			settings.SetActive(true);

			// the tooltip that a pressed Tooltip shows beside itself (it finds the one in the scene); the gold's tooltip
			GameObject tooltip = Child(gui, "Tooltip");
			PopupTooltip popupTooltip = tooltip.AddComponent<PopupTooltip>();
			foreach (string field in new[] { "title", "desc" })
			{
				GameObject text = Child(tooltip, field);
				text.SetActive(false);
				Set(popupTooltip, field, text.AddComponent<Text>());
			}
			Set(popupTooltip, "image", Child(tooltip, "image").AddComponent<Image>());
			Transform gold = gui.transform.Find("Wallet/Soft");
			if (gold != null) gold.gameObject.AddComponent<Tooltip>().ToolTipID = "tooltip_shop_gold";

			// the ticker list scrolls to the ticker the game brings into view
			GameObject tickers = GameObject.Find("Game/TickerScroll");
			if (tickers != null) tickers.AddComponent<TickerList>().ScrollListGO = tickers;

			// the side bar's shifter: the arena's width follows the tickers shown (none, part, full)
			GameObject blockers = GameObject.Find("Game/CatDragBlockersWide");
			if (blockers != null)
			{
				ScreenShifter shifter = blockers.AddComponent<ScreenShifter>();
				shifter.positions = new List<ScreenPosDef>
				{
					new ScreenPosDef { EventName = MainGame.SCROLL_NO_TICKERS, Position4_3 = 0f, Position16_10 = 0f, Position16_9 = 0f, extent = 0f },
					new ScreenPosDef { EventName = MainGame.SCROLL_PART_TICKERS, Position4_3 = -150f, Position16_10 = -150f, Position16_9 = -150f, extent = 1f },
					new ScreenPosDef { EventName = MainGame.SCROLL_FULL_TICKERS, Position4_3 = -400f, Position16_10 = -400f, Position16_9 = -400f, extent = 2f },
				};
			}
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static void Label(GameObject parent, string localizationID)
		{
			KoLocalizableText text = Child(parent, "Label").AddComponent<KoLocalizableText>();
			text.LocalizationID = localizationID;
		}

		static void Set(Component component, string field, object value)
		{
			component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
		}
	}
}
