using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;


namespace Catastrophe
{
	/// <summary>
	/// Handles the application of the tabbing behavior in the UI.
	/// </summary>
	public class PanelSelector2 : MonoBehaviour, IEventListener
	{
		#region Editor References
		/// <summary>
		/// the string label representing the prefab or asset to instantiate when the panel is changed
		/// use Literator's label checker to narrow down the correct option here.
		/// </summary>
		public string[] prototypes;
		
		/// <summary>
		/// The UI button that are used to select the panel to show.
		/// </summary>
		public UnityEngine.UI.Button[] panelButtons;
		
		public Sprite[] panelImages;
		
		public Image panelImage;
		
		public Button equipButton;

		/// <summary>
		/// The event used to close popouts.  The BaseSlot class listens for this event.
		/// </summary>
		public const string CLOSE_POPOUTS = "closePopouts";
		
		/// <summary>
		/// the event used to close tab popups. The CanvasManager class listens for this event.
		/// </summary>
		public const string CLOSE_TAB_POPUPS = "closeTabs";
		#endregion Editor References
		
		
		#region Non Editor References
		
		
		/// <summary>
		/// current index of the currently active panel
		/// </summary>
		private int mPanelIndex;
		#endregion Non Editor References


		/// <summary>
		/// Emited when we want to change the panel from within a quest
		/// </summary>
		public const string DIALOGUE_OPEN_PANEL = "dialogueOpenPanel";

		
		public void Awake ()
		{
			// -1 marks "no panel" when there are no buttons; the first switch then finds no old
			// button to re-enable.
			mPanelIndex = (panelButtons.Length > 0) ? 0 : -1;
		}

		public void Start ()
		{
			KoEvents.RegisterEventListener(DIALOGUE_OPEN_PANEL, this, RemoteOpenPanel);
		}


		public void OnDestroy()
		{
			KoEvents.RemoveListener(this);
		}


		/// <summary>
		/// Returns which panel is currently displayed
		/// </summary>
		public int Panel
		{
			get { return mPanelIndex; }
		}
		
		
		public void SelectPanel(int panelIndex)
		{
			// close the popouts before switching panels
			KoEvents.DispatchEvent(CLOSE_POPOUTS);
			// allowDisabledUI is false here, so while the UI is disabled only the Inventory
			// despawn runs.
			SetPanelActive(panelIndex, mPanelIndex, false);
			// The stored index only changes when the UI is enabled, the same gate SetPanelActive
			// applies, so it stays in step with what is shown.
			if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled)
				mPanelIndex = panelIndex;
		}
		
		private void SetPanelActive(int index, int oldIndex, bool allowDisabledUI)
		{
			// destroy the inventory panel on switching
			KoSingletonManager<GlobalUI>.Get.MainUI.DespawnCategory("Inventory");
			// The Inventory category is despawned on all three UIs before the disabled-UI check,
			// so even a blocked or repeated switch closes it.
			KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnCategory("Inventory");
			KoSingletonManager<GlobalUI>.Get.CombatUI.DespawnCategory("Inventory");
			if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled || allowDisabledUI)
			{
				// Reselecting the current panel keeps the spawned MainPanel and the button states
				// as they are.
				if (index != oldIndex)
				{
					KoSingletonManager<GlobalUI>.Get.MainUI.DespawnCategory("MainPanel");
					
					KoEvents.DispatchEvent(CLOSE_TAB_POPUPS);
					KoEvents.DispatchEvent("slot popout Close");
				
					// load the new panel as a prototype
					if (String.IsNullOrEmpty(prototypes[index]) == false)
					{
                        // prototypes is indexed by panel, so it needs an entry, possibly empty,
                        // for every index passed in.
                        IUIPrototype panelToLoad = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype(prototypes[index]);
								
						KoSingletonManager<GlobalUI>.Get.MainUI.Spawn(panelToLoad);
                        KoEvents.DispatchEvent("PanelOpen", prototypes[index]);
					}
                    else
					{
                        // A panel with an empty prototype spawns nothing, and PanelOpen reports
                        // the HUD label.
                        KoEvents.DispatchEvent("PanelOpen", "ui_panel_location_hud");
					}
					
					if (oldIndex >= 0 && oldIndex < panelButtons.Length)
					{
						Button unpausedButton = panelButtons[oldIndex];
						if (unpausedButton != null)
							unpausedButton.interactable = true;
					}
					
					if (index >= 0 && index < panelButtons.Length)
					{
						Button pausedButton = panelButtons[index];
						if (pausedButton != null)
							pausedButton.interactable = false;
					}
					
					// set the image for the selected panel
					if (index >= 0
						&& index < panelImages.Length
						&& panelImage != null)
					{
						panelImage.sprite = panelImages[index];
					}
					
					//activate dialogues check when switching to map panel
					if (index == 0)
					{
					    // Index 0 is the map panel; the dialogue check only runs if the combat
					    // screen is in focus.
					    if (KoSingletonManager<GlobalUI>.Get.IsCombatScreenInFocus)
					    {
                            CatDialogueManager.Get.CheckForCompletedDialogues();
					    }
					}
				}
			}
		}

		/// <summary>
		/// Opens a panel from within a quest
		/// </summary>
		/// <param name="epi"></param>
		public void RemoteOpenPanel(EventParamsInfo epi)
		{
			int index = 0;
			// TryParse sets index to 0 when parsing fails, so a missing or unparsable parameter
			// opens panel 0.
			int.TryParse(epi.GetParameter<string>(0), out index);

			// Quests may switch panels even while the UI is disabled, so the index is stored
			// without the IsUIDisabled check.
			SetPanelActive(index, mPanelIndex, true);

			mPanelIndex = index;
		}
		
		public void SelectWelcomeBackPanel()
		{
			// do nothing atm but leave in incase we want to keep it
		}
		
		public void SetDiamondCategory()
		{
			throw new NotSupportedException("TabShop is no longer supported");
		}
	}
}
