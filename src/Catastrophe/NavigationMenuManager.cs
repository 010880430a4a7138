/*
 * Drives the tab menu: buttons found under this object are tabs numbered in hierarchy order, and
 * selecting a tab spawns its fullscreen screen and highlights the button. Tab requests from button
 * calls or the "k101" event go through ChangeTabsWithArgs, which starts the Transition coroutine.
 * currentTab and inTransition are the shared state that gate further requests. Tab 0 has no screen
 * of its own and instead despawns every spawned screen listed in prototypes. The class also keeps
 * a free-gacha badge, a boss badge and a pulsing ad highlight in step with game events and
 * per-frame polling.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections.Generic;
using CatQuestEvent = Catastrophe.QuestData.QuestType;

namespace Catastrophe
{
    /// <summary>
    /// Handles tab changing and instantiating of the 'screen' UI's
    /// </summary>
    public class NavigationMenuManager : KoSingletonManager<NavigationMenuManager>, IEventListener
    {
        #region Public Variables
        /// <summary>
        /// Shown at full alpha only while the tab whose button is DefaultButton is active, and
        /// hidden for every other tab.
        /// </summary>
        [Header("Ticker List Canvas Group Component")]
        public CanvasGroup TickerGroup;

        [Header("The Button selected by Default")]
        public Button DefaultButton;

        [Header("The GameObject.name of the 'selected' sprite")]
        public string SelectImageObjectName = "Braces";

        [Header("Size to expand selected button")]
        public float SelectedSize = 95;
        #endregion Public Variables

        #region Protected Variables
        /// <summary>
        /// Filled in Awake from child buttons in hierarchy order, so a button's index here is its
        /// tab number; SelectImages and LayoutElements use the same indices.
        /// </summary>
        protected List<Button> MenuButtons = new List<Button>();
        protected GameObject[] SelectImages;
        protected LayoutElement[] LayoutElements;
        /// <summary>
        /// Screen spawned by the last non-zero tab, despawned when the next spawned screen replaces
        /// it.
        /// </summary>
        protected UITHandle<UIEntityBase> currentHandle;
        /// <summary>
        /// True from the start of a transition until it finishes; requests that arrive in the
        /// meantime are dropped, not queued.
        /// </summary>
        protected bool inTransition;
        #endregion Protected Variables

        #region Private Variables
        [SerializeField]
        private string[] prototypes;

        [SerializeField]
        private Animator anim;

        [SerializeField]
        private GameObject notification;

        [SerializeField]
        private GameObject bossNotification;

        [SerializeField]
        private CanvasGroup adFlash;
        #endregion Private Variables

        #region Properties
        /// <summary>
        /// Starts at 0, so a request for tab 0 is ignored until another tab has been opened.
        /// </summary>
        public int currentTab { get; private set; }
        #endregion Properties

        #region Unity Overrides
        protected override void Awake()
        {
            base.Awake();
	
			// Rebuilt from the children, replacing the empty list from the field initializer.
			MenuButtons = new List<Button>(gameObject.GetComponentsInChildren<Button>());

			SelectImages = new GameObject[MenuButtons.Count];
            LayoutElements = new LayoutElement[MenuButtons.Count];

			for (int i = 0; i < MenuButtons.Count; i++)
			{
				Transform t = MenuButtons[i].gameObject.transform.Find(SelectImageObjectName);
				if(t != null)
				{
					SelectImages[i] = t.gameObject;
				}
				
				LayoutElements[i] = MenuButtons[i].GetComponent<LayoutElement>();
			}
			
			// The event's first parameter is the tab number; OnKTPlayChangeTab checks it before
			// changing tabs.
			KoEvents.RegisterEventListener("k101", this, OnKTPlayChangeTab);
			
			// Purchases and earned free gachas can both change the free-gacha count, so the badge
			// is rechecked on each.
			KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, epi => CheckFreeGachas());
			KoEvents.RegisterEventListener("EARNED_FREE_GACHA", this, epi => CheckFreeGachas());

            KoEvents.RegisterEventListener("bossFightStarted", this, epi => { CheckBossBattle(); });
			
			resetAllButtons();
            // Highlights the default button without running a transition, so currentTab stays 0.
            ActivateButton(DefaultButton);
            StartCoroutine(CheckGachasAvailable());
            StartCoroutine(CheckIfAdAvailable());
        }
        #endregion Unity Overrides

        #region Private Methods
        IEnumerator CheckGachasAvailable()
        {
            // After a half-second delay, runs the same badge check as CheckFreeGachas.
            yield return new WaitForSeconds(0.5f);
            if (CatDialogueManager.Get.IsCoreTutorialComplete)
            {
                notification.SetActive(KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable() > 0);
            }
            else
            {
                notification.SetActive(false);
            }
        }

        /// <summary>
        /// Pulses the ad highlight while an ad is ready, a quest is current and that quest's
        /// rewards are ready; for a KillEnemy quest the heal reward is left out of the check. The
        /// loop ends once the core tutorial is not complete, including when it is already
        /// incomplete at the first check, and nothing here restarts it.
        /// </summary>
        public IEnumerator CheckIfAdAvailable()
        {
            var multiplier = 1.0f;
            while (CatDialogueManager.Get.IsCoreTutorialComplete)
            {
                if (KoSingletonManager<CatAds>.Get.IsAdReady && KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null)
                {
                    if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.eventType == CatQuestEvent.KillEnemy && KoSingletonManager<CatAds>.Get.AreRewardsReadyExcludingHeal ||
                        KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.eventType != CatQuestEvent.KillEnemy && KoSingletonManager<CatAds>.Get.AreRewardsReady)
                    {
                        // Alpha moves by deltaTime each frame, and the direction flips at either
                        // bound. For example, at 0.98 with a 0.03 step it reaches 1.01, the
                        // multiplier becomes -1, and the following frames fade it back toward 0.
                        adFlash.alpha += Time.deltaTime * multiplier;
                        if(adFlash.alpha >= 1 || adFlash.alpha <=0)
                        {
                            multiplier = -multiplier;
                        }
                        yield return new WaitForEndOfFrame();
                    }
                }
                yield return null;
            }
        }

        public void CheckFreeGachas()
        {
            if (CatDialogueManager.Get.IsCoreTutorialComplete)
            {
                notification.SetActive(KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable() > 0);
            }
            else
            {
                notification.SetActive(false);
            }
        }

        IEnumerator CheckBossNotification()
        {
            bossNotification.SetActive(true);
            // The badge stays on until the combat screen is in focus, there is no current quest,
            // or the location number no longer equals the quest's end location.
            while (!KoSingletonManager<GlobalUI>.Get.IsCombatScreenInFocus && KoSingletonManager<CatQuestManager>.Get.CurrentQuest && KoSingletonManager<LocationManager>.Get.LocationNumber == KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.endLocation)
            {
                yield return null;
            }
            bossNotification.SetActive(false);
        }
        public void CheckBossBattle()
        {
            // Started on the KoLoader singleton, so the coroutine belongs to that object rather
            // than to this menu.
            KoSingletonManager<KoLoader>.Get.StartCoroutine(CheckBossNotification());
        }

        private void setTickerGroupAlpha(int tab)
        {
            setTickerGroupAlpha(MenuButtons[tab]);
        }

        private void setTickerGroupAlpha(Button b)
        {
            if (b == DefaultButton)
			{
                TickerGroup.alpha = 1;
			}
			else
			{
                TickerGroup.alpha = 0;
			}
        }

		void resetAllButtons()
		{
			for (int i = 0; i < MenuButtons.Count; i++)
			{
				SelectImages[i].SetActive(false);
                LayoutElements[i].flexibleHeight = 1;
                LayoutElements[i].preferredHeight = 0;
			}
		}

		void ActivateButton(Button b)
		{
			resetAllButtons();

			// A button that is not in MenuButtons gives -1 and leaves every button in the reset
			// state.
			int index = MenuButtons.IndexOf(b);
			if (index > -1)
			{
				SelectImages[index].SetActive(true);
                LayoutElements[index].preferredHeight = SelectedSize;
			}	
		}
        #endregion Private Methods

        #region Public Methods
        public void ChangeTabs(int tab)
        {
            ChangeTabsWithArgs(tab);
        }

        public void ForceChangeTabs(int tab, params object[] args)
        {
            ChangeTabsWithArgs(tab, args);
        }

        public void ChangeTabsWithArgs(int tab, params object[] args)
        {
            // Drops the request when the tab is already current or another transition is still
            // running.
            if (currentTab != tab && !inTransition)
            {
                inTransition = true;

                StartCoroutine(Transition(tab, args));
            }
        }

        /// <summary>
        /// Takes the same path, with the same guards, as ChangeTabs.
        /// </summary>
        public void ChangeTabsWithoutAnim(int tab)
        {
            ChangeTabsWithArgs(tab);
        }

        IEnumerator Transition(int tab, params object[] args)
        {
            // Set before any spawning, so repeat requests for this tab are rejected while its
            // screen is still being built.
            currentTab = tab;


			UITHandle<UIEntityBase> handle = null;
			if (tab != 0)
			{
				// For example, tab 2 spawns prototypes[1], and the new entity is placed at its
				// parent's origin.
				handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(prototypes[tab-1], args);
				handle.Entity.transform.localPosition = Vector3.zero;
			}


			if (tab == 0)
			{
				// Returning to tab 0 despawns each listed screen ID that is currently spawned,
				// skipping empty IDs.
				for (int i = 0; i < prototypes.Length; i++)
				{
					if (!string.IsNullOrEmpty(prototypes[i]) && GlobalUI.Get.FullscreenUI.IsIDSpawned(prototypes[i]))
					{
						if (i == (tab - 1))
						{
							continue;
						}

						GlobalUI.Get.FullscreenUI.DespawnID(prototypes[i]);
					}
				}

                setTickerGroupAlpha(tab);
			}
				
			if (handle != null)
			{
                // The previous screen is despawned only after its replacement has been spawned.
                if (currentHandle != null)
                {
                    GlobalUI.Get.fullscreenUI.DespawnHandle(currentHandle);
                }
				currentHandle = handle;

                // Waits until the end of the frame before showing the new screen's canvas group
                // and updating the ticker.
                yield return new WaitForEndOfFrame();

				handle.Entity.ShowCanvasGroup();

                setTickerGroupAlpha(tab);
	        }

            // Cleared before the highlight moves; from here on a new request can be accepted.
            inTransition = false;

			ActivateButton(MenuButtons[tab]);
        }

		void OnKTPlayChangeTab(EventParamsInfo epi) 
		{
			int tab = epi.GetParameter<int>(0);

            // Out-of-range tab numbers, and requests made while GlobalUI blocks navigation or does
            // not exist, are ignored silently.
            if (tab >= 0 && tab < MenuButtons.Count && GlobalUI.Exists && GlobalUI.Get.CanNavigateAway)
			{
				ChangeTabs(tab);
			}
		}
    #endregion Public Methods
        
    }
}
