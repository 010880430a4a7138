using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Handles the display of the top HUD that shows what battle we're currently in and how close we are to the current boss.
/// </summary>
public class PanelLocationHUD : UIPanelBase, IEventListener
{
    /// <summary>
    /// The key to find the "Fight!" string in the localization table.
    /// </summary>
    private const string FIGHT_LOC = "ui_fight";

    /// <summary>
    /// The key to find the "Ready!" string in the localization table.
    /// </summary>
    private const string READY_LOC = "ui_ready";


    /// <summary>
    /// The gameobject that has the button on it to push to start the boss.
    /// </summary>
    public GameObject fightButton;

    /// <summary>
    /// The text used to display the current battle the player is on.
    /// </summary>
    public Text locLabel;

    /// <summary>
    /// The text used to display how much more you need to kill to get to the boss.
    /// </summary>
    public Text progressLabel;

    /// <summary>
    /// The image used to display how close you are to the current boss.
    /// </summary>
    public Image progress;

    /// <summary>
    /// The gameobject that contains the progressBarFilling and the progressBarContainer.
    /// </summary>
    public GameObject progressBar;

    /// <summary>
    /// The rect component of the image used to mask the progress bar.
    /// </summary>
    public RectTransform progressBarFilling;

    /// <summary>
    /// The container that contains the progressBarFilling.
    /// </summary>
    public RectTransform progressBarContainer;

    /// <summary>
    /// The container that holds all the BlimpCatBuff icons.
    /// </summary>
    public Transform blimpCatContainer;

    #pragma warning disable 0649
    [SerializeField] private Image         hudImage;
    [SerializeField] private GameObject   timerBG;
    [SerializeField] private GameObject locationBG;
    [SerializeField] private RectTransform      timerBar;
    [SerializeField] private RectTransform      timerBarFilling;

    [Header("Events")]
    [SerializeField] protected Image eventImage;

    [Header("Sprites")]
    [SerializeField] protected Sprite regularFillSprite;
    [SerializeField] protected Sprite bossFillSprite;
    [SerializeField] private   Sprite bossBG;
    [SerializeField] private   Sprite regularBG;
    [SerializeField] protected GameObject blimpCatBuffIcon;

    [SerializeField] private Text goldReadout;
    [SerializeField] private Text dpsReadout;
    #pragma warning restore 0649
    private BackgroundSwitcher switcher;
    
    /// <summary>
    /// The progress bar's fill level as a fraction of its maximum.
    /// </summary>
    private Vector2 targetFillDelta = new Vector2();
    
    /// <summary>
    /// The timer bar's fill level as a fraction of its maximum.
    /// </summary>
    private Vector2 timerTargetFillDelta = new Vector2();
    
    /// <summary>
    /// The speed of the progress bar lerp. Adjust this to make the bar go slower or faster.
    /// This does NOT adjust the movement speed, only how fast the movement is.
    /// </summary>
    [Range(.1f, 25f)]
    public float lerpFactor = 1f;


    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        KoEvents.RegisterEventListener("WaveChanged", this, (epi) => { Refresh(); });
        KoEvents.RegisterEventListener("LocationMoved", this, (epi) => { Refresh(); });
        KoEvents.RegisterEventListener("duel_finished", this, ActivateAfterDuel);
        KoEvents.RegisterEventListener("DUEL_STARTED", this, DeActivateAfterDuel);
        KoEvents.RegisterEventListener("blimp_buff", this, CreateBlimpCatBuff);

        // Looked up once; Refresh reads switcher.IsSwitching when showing the event image, so a
        // BackgroundSwitcher must exist in the scene.
        switcher = FindObjectOfType<BackgroundSwitcher>();

        string first; string second;
        // The number and its suffix come back separately and are joined for display.
        MathTools.CreateFriendlyNumFloorString(KoSingletonManager<PlayerInfo>.Get.SoftCurrency, out first, out second);
        UpdateGold(first + second);

        Refresh();
    }

    /// <summary>
    /// Creates a BlimpCatBuff from the first four parameters of the event.
    /// </summary>
    /// <param name="epi"></param>
    public void CreateBlimpCatBuff(EventParamsInfo epi)
    {
        // An event with no unnamed parameters is ignored; otherwise four are read: animation name,
        // time left as a float, and two strings.
        if (epi.UnnamedParameterCount == 0)
        {
            return;
        }

        GameObject buff = Instantiate(blimpCatBuffIcon);
        string animationName = epi.GetParameter<string>(0);
        float timeLeft = epi.GetParameter<float>(1);

        buff.GetComponent<BlimpBuff>().SetBuff(animationName, timeLeft, epi.GetParameter<string>(2), epi.GetParameter<string>(3));

        // worldPositionStays is false, so the icon takes its layout from the container instead of
        // keeping its spawn position.
        buff.transform.SetParent(blimpCatContainer, false);
    }


    public void Update()
    {
        // During a boss fight Refresh runs every frame so the bar follows boss HP; otherwise it
        // runs only on events.
        if (KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null && KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup.TotalBossHealth > 0)
        {
            Refresh();
        }

        // Eases toward the target by deltaTime * lerpFactor of the gap each frame: at 60 fps and
        // factor 1 about 1.7% per frame. Lerp clamps t at 1, so 25 at 20 fps jumps straight to the
        // target.
        progressBarFilling.sizeDelta = new Vector2(Mathf.Lerp(progressBarFilling.sizeDelta.x, targetFillDelta.x, Time.deltaTime * lerpFactor), progressBarFilling.sizeDelta.y);
        timerBarFilling.sizeDelta = new Vector2(Mathf.Lerp(timerBarFilling.sizeDelta.x, timerTargetFillDelta.x, Time.deltaTime * lerpFactor), timerBarFilling.sizeDelta.y);
    }

    /// <summary>
    /// Makes the panel visibly active after the dual is finished
    /// </summary>
    /// <param name="epi">Not used</param>
    private void ActivateAfterDuel(EventParamsInfo epi)
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the panel when a duel is started
    /// </summary>
    /// <param name="epi"></param>
    private void DeActivateAfterDuel(EventParamsInfo epi)
    {
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Tell MainGame that we clicked the fight boss button.
    /// </summary>
    public void ClickedBossButton()
    {
        KoSingletonManager<GlobalUI>.Get.ClickFightBoss();
    }

    /// <summary>
    /// Re-displays all the information to keep up to date.
    /// </summary>
	public void Refresh()
	{
		double curStat         = KoSingletonManager<KoStatManager>.Get.GetStat("Location", KoSingletonManager<LocationManager>.Get.Location.goalStat);
		double goalStat        = KoSingletonManager<LocationManager>.Get.Location.goalValue;
        float progressFraction = KoSingletonManager<LocationManager>.Get.GetLocationGoalProgress();

		// Goes negative if the stat passes the goal and is formatted as is.
		double remaining = goalStat - curStat;

        // The same boss test as in Update; a boss group with zero total health counts as a normal
        // wave.
        bool isBoss = KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null && KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup.TotalBossHealth > 0;
        if (KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null && KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup.TotalBossHealth > 0)
        {
            // In a boss fight the bar shows boss HP instead of location goal progress.
            progressFraction = MainGame.CalculateHPFillAmount();
        }

        var dict = new Dictionary<string, string>()
        {
            {"amount",    CatLocalizationManager.Get.FormatNumber(curStat, "N0")},
            {"max",       CatLocalizationManager.Get.FormatNumber(goalStat, "N0")},
            {"remains",   CatLocalizationManager.Get.FormatNumber(remaining, "N0")}
        };


        locLabel.text = KoSingletonManager<LocationManager>.Get.LocationNumber.ToString();
		progressLabel.text = CatLocalizationManager.Get.Translate(KoSingletonManager<LocationManager>.Get.Location.descriptionLoc, dict);




        // fill the progress bar to the correct level
        if (progressBarFilling && progressBarContainer)
        {
            // sizeDelta.x is set negative by the unfilled width: a 400-wide container at 0.25
            // progress gives -300, while 1 gives 0.
            Rect rect = progressBarContainer.rect;
            rect.width *= (1 - progressFraction);
            targetFillDelta = new Vector2(-rect.width, progressBarFilling.sizeDelta.y);
        }

        // change which progress bar color is used
        if (progress && bossFillSprite && regularFillSprite)
        {
            progress.sprite = isBoss ? bossFillSprite : regularFillSprite;
        }

        // change the HUD background
        if (hudImage && bossBG && regularBG)
        {
            hudImage.sprite = isBoss ? bossBG : regularBG;
        }

        if (timerBar)
        {
            // The timer bar is only shown during boss fights.
            timerBar.gameObject.SetActive(isBoss);
        }

        // make the fight button logic work
        if (fightButton)
        {
            fightButton.gameObject.SetActive(
                KoSingletonManager<LocationManager>.Get.RequiresUserManualLocationAdvance && !isBoss);

            // The progress label and the fight button are never shown together; the two
            // backgrounds swap the same way.
            progressLabel.gameObject.SetActive(!fightButton.activeSelf);

            timerBG.SetActive(!fightButton.activeSelf);
            locationBG.SetActive(fightButton.activeSelf);

            // Both branches show the location label's parent; only the progress bar differs.
            if (fightButton.activeSelf)
            {
                locLabel.transform.parent.gameObject.SetActive(true);
                progressBar.SetActive(false);
            }
            else
            {
                locLabel.transform.parent.gameObject.SetActive(true);
                progressBar.SetActive(true);
            }

            // With no active quest this overrides the layout above, so the fight button never
            // shows outside a quest.
            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null)
            {
                fightButton.gameObject.SetActive(false);
                locationBG.SetActive(true);
                timerBG.SetActive(false);
                progressBar.SetActive(true);
                locLabel.transform.parent.gameObject.SetActive(true);
            }
        }

        // sets the eventImage's artwork, otherwise hides it.
        if (eventImage)
        {
            QuestInstance instance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            // The sprite is only loaded when the image goes from hidden to shown, so a header
            // change while it is visible keeps the old sprite.
            if (!eventImage.gameObject.activeSelf)
            {
                if (instance && !string.IsNullOrEmpty(instance.Data.locationHeaderSprite))
                {
                    // Stays hidden during a background switch; because it is still inactive, a
                    // later Refresh tries again.
                    eventImage.gameObject.SetActive(!switcher.IsSwitching);
                    // If the atlas lookup returns null, the previous sprite is kept.
                    eventImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(instance.Data.backgroundAtlas, instance.Data.locationHeaderSprite) ?? eventImage.sprite;
                }
            } else if (!instance || string.IsNullOrEmpty(instance.Data.locationHeaderSprite))
            {
                eventImage.gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Sets the timer fill amount based on the percent of time has remaining for the stage
    /// </summary>
    /// <param name="timeProgress"></param>
    public void SetTimer(float timeProgress)
    {
        if (timerBar)
        {
            Rect rect = timerBar.rect;
            // Same scheme as the progress bar: 1 fills the bar and 0 empties it.
            rect.width *= (1 - timeProgress);
            // Update only uses the x component of this target.
            timerTargetFillDelta = new Vector2(-rect.width, timerBar.sizeDelta.y);
        }
    }

    public void UpdateGold(string gold)
    {
        goldReadout.text = gold; 
    }

    public void UpdateDPS(string dps)
    {
        dpsReadout.text = dps;
    }	

    /// <summary>
    /// A helper class to make working with the stats less tedious.
    /// </summary>
    [System.Serializable]
    protected class Entry
    {
        public Image background;
        public Image boss;
        public Image completedImage;
        public Text label;
    }
}
