/*
 * Runs a tap-to-catch bonus character on the combat screen. Update counts down a random delay;
 * when the screen allows it, ActivatePIRCat picks two weighted rewards from JSON data loaded at
 * initialization. Tap counts taps sent through a dialogue event, and at the required count the
 * GiveReward coroutine plays the exit animation, builds localized texts for both rewards, shows a
 * video popup or a side notification, grants the chosen currency or ability and reports analytics.
 * Each appearance ends in DeactivatePIRCat, caught or timed out, whose CalculateNextPIR call rolls
 * the next delay, tap count and idle limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Extensions;
using Catastrophe;
using Quavarel.UI;

public class PanelPIR : UIPanelBase, IEventListener
{
    public const string DIALOGUE_PIR_TAP = "dialoguePIRTap";

    protected const string PIR_RESOURCE_PATH = "StaticData/PIR";
    public const string FROM_BLIMP_CAT = "pir_from_blimp_cat";
    public const string BLIMP_BUFF = "blimp_buff";

    public const string DEBUG_SPAWN_BLIMP_CAT = "DEBUG_SPAWN_BLIMP_CAT";

    [SerializeField]
    protected Animator animator;

    [SerializeField]
    protected GameObject scalerObject;

    /// <summary>
    /// Reward definitions keyed by the hashed form of each entry's id; a later entry with the same
    /// id replaces the earlier one.
    /// </summary>
    protected Dictionary<uint, PIRData> pirData = new Dictionary<uint, PIRData>();

    /// <summary>
    /// True while GiveReward is running; Update does nothing in that time, so the cat can neither
    /// time out nor reappear mid-reward.
    /// </summary>
    protected bool isGivingReward = false;

    /// <summary>
    /// Taps still needed to catch the current cat; rolled per appearance and decremented by Tap.
    /// </summary>
    protected int pirTapsRequired;
    /// <summary>
    /// Seconds left before the next cat may appear; counts down only while no cat is active and
    /// CanShowPIR holds.
    /// </summary>
    protected float timeUntilNextPIR;
    /// <summary>
    /// Seconds the current cat has been shown without being caught; reset to zero on each
    /// activation.
    /// </summary>
    protected float activePIRIdleTime;

    /// <summary>
    /// Length of the animator's "Active" clip, used as the time limit before an uncaught cat
    /// leaves.
    /// </summary>
    private float minimumIdleTime;
    
    #region Spine Code
    [SerializeField]
    protected SkeletonAnimation blimpCatAnim;
    #endregion
    #region Friendly Num Vars
    /// <summary>
    /// Formatters for amounts written by GetReplacements; a separate one per multiplier so each
    /// keeps its own state.
    /// </summary>
    private FriendlyNum mAmountx1 = new FriendlyNum(false);
    private FriendlyNum mAmountx10 = new FriendlyNum(false);
    private FriendlyNum mAmountx100 = new FriendlyNum(false);

    /// <summary>
    /// Formatters for the raw reward values placed in the text replacements before GetReplacements
    /// refines them.
    /// </summary>
    private FriendlyNum mRewardx1 = new FriendlyNum(false);
    private FriendlyNum mRewardx10 = new FriendlyNum(false);
    private FriendlyNum mRewardx100 = new FriendlyNum(false);
    #endregion
    /// <summary>
    /// Global "PIRReward" modifier, refreshed at start and whenever buffs are reconstructed;
    /// applied to "EnemySoft" values in GiveReward.
    /// </summary>
    protected Modifier PIRModifier;
    /// <summary>
    /// The two rewards offered by the current appearance; the first one being null means no cat is
    /// active.
    /// </summary>
    protected PIRData activePIRData, activePIRData2;

    /// <summary>
    /// Duration of the last ability instance built by GetReplacements or GiveAbility; GiveReward
    /// falls back on it for analytics.
    /// </summary>
    private float pirDuration = 0f;

    public bool IsAdReady
    {
        get
        {
            return CatAds.Get.IsAdReady;
        }
    }

    public bool CanShowPIR
    {
        get
        {
            // A cat may count down only when the UI is active, the location has reached the
            // configured minimum, a non-tutorial quest is running and no popup is open.
            return !GlobalUI.Get.IsUIDisabledOrTimeStopped
                && LocationManager.Get.LocationNumber >= StaticVariables.Get.GetInt("pirMinimumLocation")
                && CatQuestManager.Get.CurrentQuest != null
                && CatQuestManager.Get.CurrentQuest.Data.eventType != QuestData.QuestType.Tutorial
                && GlobalUI.Get.AllUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0;
        }
    }

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        // Loading must come before scheduling so that the reward table is ready for the first
        // activation.
        LoadPIR();
        CalculateNextPIR();
        ValueModUpdate();



        // The dialogue event routes player taps to Tap, and the buffs event keeps PIRModifier up
        // to date.
        KoEvents.RegisterEventListener(DIALOGUE_PIR_TAP, this, eventInfo =>
        {
            Tap();
        });

        KoEvents.RegisterEventListener("buffsReconstructed", this, (eventInfo) => {
            ValueModUpdate();
        });

        KoEvents.RegisterEventListener(DEBUG_SPAWN_BLIMP_CAT, this, DebugSpawnBlimpCat);
    }

    private void DebugSpawnBlimpCat() {
        // Zeroing the countdown makes Update spawn the cat on the next frame where CanShowPIR
        // holds and the combat screen is in focus.
        timeUntilNextPIR = 0;
    }

    public override void OnTerminate()
    {
        base.OnTerminate();
    }

    public void Update()
    {
        if (!isGivingReward)
        {
            // The else branch runs both while a cat is shown and while no cat is shown but
            // CanShowPIR is false; in both cases idle time grows and, past the limit,
            // DeactivatePIRCat reschedules.
            if (activePIRData == null && CanShowPIR)
            {
                timeUntilNextPIR -= Time.deltaTime;

                // The countdown may go below zero while the combat screen is out of focus; the cat
                // then appears as soon as focus returns.
                if (timeUntilNextPIR <= 0 && GlobalUI.Get.IsCombatScreenInFocus)
                {
                    ActivatePIRCat();
                }
            }
            else if (!PlayerInfo.Get.IsGamePaused)
            {
                activePIRIdleTime += Time.deltaTime;
                if (activePIRIdleTime >= minimumIdleTime)
                {
                    DeactivatePIRCat(false);
                }
            }

            // If the player leaves the combat screen while the cat is alive, the cat is dismissed
            // at once instead of waiting out its idle time.
            if (animator != null && animator.GetBool("IsAlive") && !GlobalUI.Get.IsCombatScreenInFocus)
            {
                PlayerLeftScene();
            }
        }
    }

    public void Tap()
    {
        // Taps are ignored when no cat is active or the count already hit zero, so GiveReward
        // starts only once per appearance. With 3 taps required, the third tap brings the count to
        // 0 and starts the coroutine.
        if (activePIRData != null && pirTapsRequired > 0)
        {
            if (--pirTapsRequired <= 0)
            {
                StartCoroutine(GiveReward());
            }
        }
    }

    protected void LoadPIR()
    {
        // A null list means the resource failed to load; the table then stays empty and only an
        // error is logged.
        List<PIRData> playerItems = KoAssetLoader.LoadJSONList<PIRData>(PIR_RESOURCE_PATH, true, true);

        if (playerItems != null)
        {
            for (int i = 0; i < playerItems.Count; ++i)
            {
                PIRData temp = playerItems[i];

                pirData[HashedString.StringToUInt(temp.id)] = temp;
            }
        }
        else
        {
            Debug.LogError("[PanelPIR] Unable to load PIR data");
        }
    }

    protected void CalculateNextPIR()
    {
        float minTimeUntilNextPIR = StaticVariables.Get.GetFloat("pirMinimumSpawnTime");
        float maxTimeUntilNextPIR = StaticVariables.Get.GetFloat("pirMaximumSpawnTime");

        // Unity's float Random.Range includes both ends, so the delay can equal either configured
        // bound.
        timeUntilNextPIR = UnityEngine.Random.Range(minTimeUntilNextPIR, maxTimeUntilNextPIR);

        int minimumTaps = StaticVariables.Get.GetInt("pirMinimumTaps");
        int maximumTaps = StaticVariables.Get.GetInt("pirMaximumTaps");
        // The integer Random.Range excludes its upper bound: with minimum 3 and maximum 6 the cat
        // needs 3, 4 or 5 taps.
        pirTapsRequired = UnityEngine.Random.Range(minimumTaps, maximumTaps);

        minimumIdleTime = FindAnimationClipLength("Active");
        // Clearing both rewards marks the cat as gone, which lets Update resume the countdown.
        activePIRData = null;
        activePIRData2 = null;
    }

    private float FindAnimationClipLength(string name)
    {
        float length = 0f;
        RuntimeAnimatorController ac = animator.runtimeAnimatorController;
        // Scans every clip; the last one with a matching name wins, and no match gives 0, which
        // makes the idle limit expire on the first idle frame.
        for (int i = 0; i < ac.animationClips.Length; ++i)
        {
            if (ac.animationClips[i].name == name)
            {

                length = ac.animationClips[i].length;
            }
        }
        return length;
    }
    protected void ActivatePIRCat()
    {
        // sorting order 1 --> 0
        changeSpineLayerOrder(1);

        StartCoroutine(changeLayerOrderInSeconds(7.47f, 0));

        

        KoEvents.DispatchEvent("FAIRY_LAUNCHED");

        animator.SetBool("IsAlive", true);
        if (blimpCatAnim.state != null)
        {
            blimpCatAnim.state.SetAnimation(0, "Floating Idle", true);
        }

        

        List<PIRData> weightedOptions = new List<PIRData>();
        List<int> weights = new List<int>();

        // Only rewards still under their daily cap, or with no cap, join the draw, each keeping
        // its configured weight.
        pirData.ForEachValue(delegate (PIRData pir)
        {
            if (((pir.maxPerDay.HasValue == false) || (PlayerInfo.Get.GetTimesPIRAwarded(pir.id) < pir.maxPerDay.Value)))
            {
                weightedOptions.Add(pir);
                weights.Add(pir.weight);
            }
        });

        activePIRData = MathTools.GetRandom(weightedOptions, weights);

        // The index is taken before removal so the matching weight can be dropped and the two
        // lists stay aligned.
        int idx = weightedOptions.IndexOf(activePIRData);

        weightedOptions.Remove(activePIRData);
        weights.RemoveAt(idx);

        // Drops every other option in the same category as the first pick, so the second reward
        // always differs in category; i is stepped back after each removal so the next item is not
        // skipped.
        for (int i = 0; i < weightedOptions.Count; i++)
        {
            if (weightedOptions[i].category == activePIRData.category)
            {
                weightedOptions.RemoveAt(i);
                weights.RemoveAt(i);
                i--;
            }
        }

        activePIRData2 = MathTools.GetRandom(weightedOptions, weights);

        activePIRIdleTime = 0;

        KoStatManager.Get.IncrementStat("PIR_SHOWN", 1d);
    }

    protected IEnumerator GiveReward()
    {
        // The stat and event are sent before any waiting, so they count the catch even if the
        // coroutine stops early.
        KoEvents.DispatchEvent("INCREMENT_STAT", "FAIRIES_CAUGHT", 1d);
        KoEvents.DispatchEvent("FAIRY_CAUGHT");

        // Local references are kept because DeactivatePIRCat below clears both active reward
        // fields.
        PIRData reward = activePIRData;
        PIRData reward2 = activePIRData2;
        isGivingReward = true;

        blimpCatAnim.state.SetAnimation(0, "Disappear", false);
        float duration = SpineTools.CalcAnimDuration(blimpCatAnim, "Disappear");
        // The wait ends 0.1 s before the Disappear animation finishes. Time is summed from
        // deltaTime while yielding per physics step, so the length is in game time.
        duration -= 0.1f;
        float time = 0.0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        scalerObject.gameObject.SetActive(false);

        DeactivatePIRCat(true);

        // Granting waits until the animator has fully reached its "Inactive" state.
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Inactive"))
        {
            yield return new WaitForFixedUpdate();
        }

        // For "EnemySoft", the global modifier is copied, the reward's value is added as a flat
        // term, and the result replaces the value stored in the reward data, for both the full and
        // the consolation amount.
        if (PIRModifier.PercentIncrementing >= 0)
        {
            if (reward.rewardName == "EnemySoft")
            {
                Modifier modifier = new Modifier(PIRModifier);
                modifier.Flat += reward.RewardDoubleValue;
                reward.RewardDoubleValue = modifier.Result;

                modifier = new Modifier(PIRModifier);
                modifier.Flat += reward.ConsolationDoubleValue;
                reward.ConsolationDoubleValue = modifier.Result;
            }
        }

        KoStatManager.Get.IncrementStat("PIR_CLICKED", 1d);

        // The same replacement map is rewritten and reused for four texts: the first reward's full
        // and consolation text, then the same for the second reward.
        Dictionary<string, string> replacements = new Dictionary<string, string>();
        replacements["value"] = reward.rewardValue;
        replacements["amount"] = reward.rewardValue;
        replacements["amountx1"] = mRewardx1.CreateString(reward.RewardIntValue);
        replacements["amountx10"] = mRewardx10.CreateString(reward.RewardFloatValue * 10);
        replacements["amountx100"] = mRewardx100.CreateString(reward.RewardFloatValue * 100);
        replacements["rewardName"] = reward.rewardName;

        Dictionary<string, double> numbers = new Dictionary<string, double>
        {
            { "rewardAmount", reward.RewardDoubleValue }
        };

        // Adds the duration of the "_x2" buff and, for gold-based rewards, overwrites the amount
        // keys with the value scaled by the current gold source.
        GetReplacements(reward, ref replacements, false);
        
        // The modifier for the second reward is applied only here, so that reward's texts below
        // use the modified value.
        if (PIRModifier.PercentIncrementing >= 0)
        {
            if (reward2.rewardName == "EnemySoft")
            {
                Modifier modifier = new Modifier(PIRModifier);
                modifier.Flat += reward2.RewardDoubleValue;
                reward2.RewardDoubleValue = modifier.Result;

                modifier = new Modifier(PIRModifier);
                modifier.Flat += reward2.ConsolationDoubleValue;
                reward2.ConsolationDoubleValue = modifier.Result;
            }
        }

        string rarity = reward.rarity;
        string desc = CatLocalizationManager.Get.Translate(reward.desc, replacements, numbers);

        replacements["value"] = reward.consolationValue;
        replacements["amount"] = reward.consolationValue;
        replacements["amountx1"] = mRewardx1.CreateString(reward.ConsolationIntValue);
        replacements["amountx10"] = mRewardx10.CreateString(reward.ConsolationFloatValue * 10);
        replacements["amountx100"] = mRewardx100.CreateString(reward.ConsolationFloatValue * 100);

        numbers["rewardAmount"] = reward.ConsolationDoubleValue;

        // The consolation pass reads the base buff name, so "duration" now reflects the
        // non-doubled ability.
        GetReplacements(reward, ref replacements, true);
        
        string consolation = CatLocalizationManager.Get.Translate(reward.desc, replacements, numbers);

        replacements["value"] = reward2.rewardValue;
        replacements["amount"] = reward2.rewardValue;
        replacements["amountx1"] = mRewardx1.CreateString(reward2.RewardIntValue);
        replacements["amountx10"] = mRewardx10.CreateString(reward2.RewardFloatValue * 10);
        replacements["amountx100"] = mRewardx100.CreateString(reward2.RewardFloatValue * 100);
        replacements["rewardName"] = reward2.rewardName;

        numbers["rewardAmount"] = reward2.RewardDoubleValue;

        GetReplacements(reward2, ref replacements, false);
        
        string rarity2 = reward2.rarity;
        string desc2 = CatLocalizationManager.Get.Translate(reward2.desc, replacements, numbers);

        replacements["value"] = reward2.consolationValue;
        replacements["amount"] = reward2.consolationValue;
        replacements["amountx1"] = mRewardx1.CreateString(reward2.ConsolationIntValue);
        replacements["amountx10"] = mRewardx10.CreateString(reward2.ConsolationFloatValue * 10);
        replacements["amountx100"] = mRewardx100.CreateString(reward2.ConsolationFloatValue * 100);

        numbers["rewardAmount"] = reward2.ConsolationDoubleValue;
        
        GetReplacements(reward2, ref replacements, true);

        string consolation2 = CatLocalizationManager.Get.Translate(reward2.desc, replacements, numbers);

        bool passedAd = false;
        bool doubled = false;
        int entryIndex = 0;
        bool adAttempted = false;

        PIRData rewardAfter = null;
        if (reward.isAd)
        {
            Sprite icon = KoAssetLoader.LoadSpriteFromAtlas(reward.spriteAtlas, reward.sprite);
            Sprite icon2 = KoAssetLoader.LoadSpriteFromAtlas(reward2.spriteAtlas, reward2.sprite);

            // The popup gets both rewards' icons, texts and rarities, and the coroutine polls each
            // physics step until the popup is closed.
            UIHandle handle = GlobalUI.Get.FullscreenUI.Spawn("ui_popup_blimp_cat_video", icon, desc, rarity, consolation, icon2, desc2, rarity2, consolation2);

            while (handle.IsAliveOrWaiting)
            {
                yield return new WaitForFixedUpdate();
            }

            UIPopupBase popup = handle.entity as UIPopupBase;
            // Popup results by slot: 0 whether the doubled reward was earned, 1 which reward was
            // picked (0 or 1), 2 whether the ad passed, 3 whether an ad was tried.
            doubled = popup.GetReturnValue<bool>(0);
            entryIndex = popup.GetReturnValue<int>(1);
            passedAd = popup.GetReturnValue<bool>(2);
            adAttempted = popup.GetReturnValue<bool>(3);

            if (entryIndex == 0)
            {
                rewardAfter = reward;
            } else if (entryIndex == 1)
            {
                rewardAfter = reward2;
            } else
            {
                // Any other index leaves rewardAfter null, and it is still passed to the events
                // below.
                Debug.LogError("Unknown entry index " + entryIndex);
            }

            if(adAttempted)
                KoEvents.DispatchEvent("PirAdEnded", rewardAfter, "Rewarded Video", passedAd);
            KoEvents.DispatchEvent("FairyEnd", rewardAfter, passedAd, adAttempted);
        }
        else
        {
            // Without an ad, only the first reward is offered, as a side notification shown for 3
            // seconds, and doubled stays false so the consolation amount is granted.
            string name = CatLocalizationManager.Get.Translate(FROM_BLIMP_CAT);

            SideNotificationQueue.Get.Enqueue(desc, name, "Art/UI Atlas/newUI/main_atlas", reward.sprite, 3.0f, "ui_popup_notification");
            KoEvents.DispatchEvent("FairyEnd", reward, false, false);
            rewardAfter = reward;
        }

        // Both branches grant with the same calls, passing doubled so the full or consolation
        // value is used; only the doubled branch also counts the claim and catch stats.
        if (doubled)
        {
            switch (rewardAfter.rewardType)
            {
                case PIRType.Currency:
                    GiveCurrency(rewardAfter, passedAd, doubled);
                    break;
                case PIRType.Ability:
                    GiveAbility(rewardAfter, doubled);
                    break;
                default:
                    Debug.LogErrorFormat("[PanelPir] GiveReward: Unknown PIR type \"{0}\"", rewardAfter.rewardType);
                    break;
            }
            PlayerInfo.Get.IncrementTimesPIRAwarded(rewardAfter.id, 1);
            KoStatManager.Get.IncrementStat("PIR_CLAIMED", 1d);
            KoStatManager.Get.IncrementStat("FAIRIES_CAUGHT", 1d);
        }
        else
        {
            switch (rewardAfter.rewardType)
            {
                case PIRType.Currency:
                    GiveCurrency(rewardAfter, passedAd, doubled);
                    break;
                case PIRType.Ability:
                    GiveAbility(rewardAfter, doubled);
                    break;
                default:
                    Debug.LogErrorFormat("[PanelPir] GiveReward: Unknown PIR type \"{0}\"", rewardAfter.rewardType);
                    break;
            }

            PlayerInfo.Get.IncrementTimesPIRAwarded(rewardAfter.id, 1);
        }

        // Cleared before analytics so Update can resume scheduling; DeactivatePIRCat already
        // rolled the next delay.
        isGivingReward = false;

        float buffDuration = 0f;
        string buffID = null;
        double gold = 0;
        int hardCurrency = 0, eventCurrency = 0;

        if (rewardAfter.rewardType == PIRType.Ability)
        {
            buffID = rewardAfter.id;

            // Analytics duration comes from the base buff; when doubled it is replaced by
            // pirDuration, which GiveAbility has just set from the "_x2" instance.
            AbilityData data = ModifierManager.Get.GetBuffData(rewardAfter.rewardName) as AbilityData;
            if (data != null)
            {
                var instance = new AbilityInstance(data, 0u);
                buffDuration = (float)instance.Duration;
            }
            else
            {
                Debug.LogError("Could not get AbilityData from reward");
                buffDuration = pirDuration;
            }

            buffDuration = doubled ? pirDuration : buffDuration;
            // The buff event carries the full value text when doubled and the consolation text
            // otherwise.
            KoEvents.DispatchEvent(BLIMP_BUFF, rewardAfter.sprite, buffDuration, doubled ? rewardAfter.rewardValue : rewardAfter.consolationValue, rewardAfter.spriteAtlas);
        }
        else if (rewardAfter.rewardType == PIRType.Currency)
        {
            switch (rewardAfter.rewardName)
            {
                case "EnemySoft":
                    gold = PlayerInfo.Get.currentEnemyGroup.Gold;
                    break;
                case "RainGold2":
                    gold = MainGame.CalcNonPrestigeRainGold(LocationManager.Get.LocationNumber);
                    break;
                case "BlimpCatGold":
                    gold = MainGame.CalcBlimpCatGold(LocationManager.Get.LocationNumber);
                    break;
            }
            // Gold for analytics is the gold base times the chosen multiplier, e.g. blimp-cat gold
            // 2000 at multiplier 1.5 gives 3000; other currency names leave gold at 0. The hard
            // and event currency amounts stay 0.
            gold *= (doubled ? rewardAfter.RewardDoubleValue : rewardAfter.ConsolationDoubleValue);
        }
        else
        {
            buffID = "unhandled_reward_type";
            Debug.LogWarning("This reward type has not been handled for analytics, please decode");
        }

        AnalyticsManager.EconomyReward("blimp_cat", gold, hardCurrency, eventCurrency, 0, 0, 0, null, buffID, buffDuration, adAttempted, passedAd, null);
        yield break;

    }

    protected void GetReplacements(PIRData reward, ref Dictionary<string, string> replacements, bool isConsolation)
    {
        // The full amount pairs with the "_x2" buff name and the consolation amount with the base
        // name.
        double number = isConsolation ? reward.ConsolationDoubleValue : reward.RewardDoubleValue;
        double addition = 0;

        string rewardName = isConsolation ? reward.rewardName : reward.rewardName + "_x2";

        AbilityData data = ModifierManager.Get.GetBuffData(rewardName) as AbilityData;
        if (data != null)
        {
            var instance = new AbilityInstance(data, 0u);
            replacements["duration"] = instance.Duration.ToString("N0");
            // Sets pirDuration as a side effect, so the last call in GiveReward decides its value
            // until GiveAbility overwrites it.
            pirDuration = (float)instance.Duration;
        }
        // Gold-based rewards store a multiplier, which is turned into an amount here. With a value
        // of 2 and enemy-group gold of 500, "amount" becomes 1000, "amountx10" 10000 and
        // "amountx100" 100000; any other reward name keeps the raw values.
        switch (reward.rewardName)
        {
            case "EnemySoft":
                addition = PlayerInfo.Get.currentEnemyGroup.Gold;
                number *= addition;
                replacements["amountx1"] = replacements["amount"] = mAmountx1.CreateString(number);
                replacements["amountx10"] = mAmountx10.CreateString(number * 10);
                replacements["amountx100"] = mAmountx100.CreateString(number * 100);
                break;
            case "RainGold2":
                addition = MainGame.CalcNonPrestigeRainGold(LocationManager.Get.LocationNumber);
                number *= addition;
                replacements["amountx1"] = replacements["amount"] = mAmountx1.CreateString(number);
                replacements["amountx10"] = mAmountx10.CreateString(number * 10);
                replacements["amountx100"] = mAmountx100.CreateString(number * 100);
                break;
            case "BlimpCatGold":
                addition = MainGame.CalcBlimpCatGold(LocationManager.Get.LocationNumber);
                number *= addition;
                replacements["amountx1"] = replacements["amount"] = mAmountx1.CreateString(number);
                replacements["amountx10"] = mAmountx10.CreateString(number * 10);
                replacements["amountx100"] = mAmountx100.CreateString(number * 100);
                break;
        }
    }

    protected void GiveCurrency(PIRData reward, bool reportedAd, bool adSeen = true)
    {
        // adSeen chooses between the full and the consolation value; GiveReward passes its doubled
        // flag here.
        double number = adSeen ? reward.RewardDoubleValue : reward.ConsolationDoubleValue;
        switch (reward.rewardName)
        {
            case "Soft":
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, number);
                break;
            case "Hard":
                PlayerInfo.Get.AddCurrency(CurrencyType.Hard, number);

                // The hard and prestige gain events are sent only when passedAd is false.
                if (!reportedAd)
                    KoEvents.DispatchEvent("GainHC", number, "FairyCapture");
                break;
            case "Prestige":
                PlayerInfo.Get.AddCurrency(CurrencyType.Prestige, number);

                if (!reportedAd)
                    KoEvents.DispatchEvent("GainPC", number, "FairyCapture");
                break;
            case "Damage":
                PlayerInfo.Get.DealDamage(number, PreferredTarget.NoPreference, false, null, null);
                break;
            case "EnemySoft":
                // Relative rewards scale their value by a live quantity at grant time: 3 times an
                // enemy-group gold of 500 adds 1500 soft currency.
                number *= PlayerInfo.Get.currentEnemyGroup.Gold;
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, number);
                break;
            case "DamageRelative":
                number *= PlayerInfo.Get.AverageDPS;
                PlayerInfo.Get.DealDamage(number, PreferredTarget.NoPreference, false, null, null);
                break;
            case "RainGold2":
                double rainGold = MainGame.CalcNonPrestigeRainGold(LocationManager.Get.LocationNumber);
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, rainGold * number);
                break;
            case "BlimpCatGold":
                double blimpCatGold = MainGame.CalcBlimpCatGold(LocationManager.Get.LocationNumber);
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, blimpCatGold * number);
                break;
            default:
                Debug.LogErrorFormat("[PanelPIR] GiveCurrency: Unknown currency type \"{0}\"", reward.rewardName);
                break;
        }
    }

    protected void GiveAbility(PIRData reward, bool adSeen = true)
    {
        // The doubled grant uses the separate "_x2" buff definition instead of scaling the base
        // one.
        string rewardName = adSeen ? reward.rewardName + "_x2" : reward.rewardName;
        AbilityData data = ModifierManager.Get.GetBuffData(rewardName) as AbilityData;
        if (data != null)
        {
            PIRAbilityInstance instance = new PIRAbilityInstance()
            {
                data = data,
                value = adSeen ? reward.RewardDoubleValue : reward.ConsolationDoubleValue,
                lastTriggeredTime = MainGame.GameNow,
                guid = 0u
            };

            // The instance is stored on the player and stamped with the current game time before
            // its update loop starts.
            PlayerInfo.Get.nonrenewingAbilities.Add(instance);
            pirDuration = (float)instance.Duration;
            // The loop runs as a coroutine on MainGameBehaviour rather than on this panel, so it
            // keeps going while this panel is disabled.
            MainGameBehaviour.Get.StartCoroutine(AbilityUpdate(instance));
        }
        else
        {
            Debug.LogErrorFormat("[PanelPIR] GiveAbility: Could not find the ability data for \"{0}\"", reward.rewardName);
        }
    }

    protected IEnumerator AbilityUpdate(PIRAbilityInstance instance)
    {
        // Buffs are rebuilt once when the ability starts and once after it ends, so its effect is
        // applied and then removed.
        CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
        while (instance.IsActive)
        {
            // The buff is stopped early when no quest instance is active; the loop checks this
            // once per frame.
            if (PlayerInfo.Get.currentQuestInstance == null)
            {
                instance.StopBuff();
            }
            yield return new WaitForEndOfFrame();
        }
        CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
    }
    protected void ValueModUpdate()
    {
        this.PIRModifier = ModifierManager.Get.GetGlobalModifiers("PIRReward", default(ModifierSource?));
    }
    protected void DeactivatePIRCat(bool successful)
    {
        // ShootBall tells the animator whether the cat was caught; scheduling the next appearance
        // also clears the active rewards.
        animator.SetBool("IsAlive", false);
        animator.SetBool("ShootBall", successful);
        CalculateNextPIR();
    }

    protected void PlayerLeftScene()
    {
        DeactivatePIRCat(false);
        // Forces the animator to its "Inactive" state at once instead of waiting for the exit
        // transition.
        animator.Play("Inactive");
    }

    #region Spine Functions
    IEnumerator changeLayerOrderInSeconds(float t = 0f, int layer = 0)
    {

        yield return new WaitForSeconds(t);
        changeSpineLayerOrder(layer);
    }
    private void changeSpineLayerOrder(int layer = 0)
    {
        // Does nothing when the spine object has no Renderer.
        var renderer = blimpCatAnim.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.sortingOrder = layer;
        }
    }
    #endregion
}
