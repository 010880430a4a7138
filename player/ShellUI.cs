// The main scene's UI shell, as its scene file holds it: the bottom navigation menu, the main panel selector, the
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
			// the navigation menu: Battle shows the arena, the others spawn their tab in the fullscreen UI
			GameObject menu = Child(gui, "NavigationMenu");
			menu.SetActive(false);
			NavigationMenuManager navigation = menu.AddComponent<NavigationMenuManager>();
			string[] tabs = { "Battle", "Heroes", "Quests", "Summon", "Store" };
			for (int i = 0; i < tabs.Length; i++)
			{
				GameObject tab = Child(menu, tabs[i]);
				tab.AddComponent<LayoutElement>();
				Child(tab, navigation.SelectImageObjectName);
				Label(tab, "ui_nav_" + tabs[i].ToLowerInvariant());
				int index = i;
				Button button = tab.AddComponent<Button>();
				button.onClick.AddListener(() => navigation.ChangeTabs(index));
				if (i == 0) navigation.DefaultButton = button;
				else
				{
					// the tabs stay locked while the core tutorial plays
					TutorialLock tutorialLock = tab.AddComponent<TutorialLock>();
					tutorialLock.criteria = new string[0];
					Set(tutorialLock, "button", button);
					Set(tutorialLock, "lockImage", Child(tab, "Lock"));
					Set(tutorialLock, "buttonIcon", Child(tab, "Icon"));
				}
			}
			Set(navigation, "prototypes", new[] { "ui_tab_catabase", "ui_tab_quests", "ui_tab_summon", GlobalUI.SHOP_PROTOTYPE });
			GameObject tickers = GameObject.Find("TickerScroll");
			if (tickers != null) navigation.TickerGroup = tickers.AddComponent<CanvasGroup>();
			menu.SetActive(true);

			// the main panel selector: its one panel is the arena with the location HUD
			GameObject selector = Child(gui, "PanelSelector");
			selector.SetActive(false);
			PanelSelector2 panels = selector.AddComponent<PanelSelector2>();
			panels.prototypes = new[] { "" };
			panels.panelButtons = new[] { Child(selector, "Map").AddComponent<Button>() };
			panels.panelImages = new Sprite[0];
			selector.SetActive(true);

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
			if (tickers != null && tickers.GetComponent<ScrollRect>() != null) tickers.AddComponent<TickerList>().ScrollListGO = tickers;

			// the side bar's shifter: the arena's width follows the tickers shown (none, part, full)
			GameObject blockers = Child(gui, "CatDragBlockersWide");
			blockers.AddComponent<RectTransform>();
			blockers.SetActive(false);
			ScreenShifter shifter = blockers.AddComponent<ScreenShifter>();
			shifter.positions = new List<ScreenPosDef>
			{
				new ScreenPosDef { EventName = MainGame.SCROLL_NO_TICKERS, Position4_3 = 0f, Position16_10 = 0f, Position16_9 = 0f, extent = 0f },
				new ScreenPosDef { EventName = MainGame.SCROLL_PART_TICKERS, Position4_3 = -150f, Position16_10 = -150f, Position16_9 = -150f, extent = 1f },
				new ScreenPosDef { EventName = MainGame.SCROLL_FULL_TICKERS, Position4_3 = -400f, Position16_10 = -400f, Position16_9 = -400f, extent = 2f },
			};
			blockers.SetActive(true);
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
