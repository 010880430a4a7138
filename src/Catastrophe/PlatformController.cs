/*
 * Places a platform prefab at a named cat position and shows it only while its position counts as
 * in the air, between the ledges or above them. CreateGOWrapper makes the host object. SetActorPos
 * reparents that host under the CatPosLookup marker, instantiates the prefab named by the
 * BackgroundSwitcher's current platform ID and applies the user offset, which decides visibility
 * through IsInAir. Update then corrects drift in the instance's active state and swaps the prefab
 * whenever the background's platform ID changes. The ledge bounds and the cached ScreenShifter are
 * static and shared by every instance, while most cat ticker members only store values or do
 * nothing.
 */
using Quavarel;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PlatformController to deal with allowing cats to only track in particular places. 
/// This Controller will set off screen cats off screen.
/// </summary>
namespace Catastrophe
{
    public class PlatformController : MonoBehaviour, ICatUI, IEventListener, IWidgetUI, IListIndex
    {
        /// <summary>
        /// Starts as the enum default and counts as off screen until a first spawn.
        /// </summary>
        ActorPosition mCurrPos;
        /// <summary>
        /// Spawned prefab instance, kept as a child of this wrapper object.
        /// </summary>
        GameObject mPlatformInstance;
        BackgroundSwitcher mBackgroundSwitcher;
        IWidgetContainerUI mWidgetContainer;
        /// <summary>
        /// Marker used for the first spawn. ChangePrefab reuses its position, so prefab swaps wait
        /// until it is set.
        /// </summary>
        Transform mInitTrans;
        /// <summary>
        /// Whether the platform should be visible, as last decided by IsInAir. Update enforces it
        /// and PerformAction checks it.
        /// </summary>
        bool mIsActive;
        bool mIsDead;
        bool mIsInDuel;
        bool mIsSilhouette;
        PrefabID mCurrentPlatformID;
        /// <summary>
        /// Ledge bounds in world units for 4:3 and 16:9 screens. CalcEdges interpolates between the
        /// two sets, and UpdateStatics can overwrite them for all instances.
        /// </summary>
        static float heightAboveLedges16_9 = 0.75f;
        static float heightBetweenLedges16_9 = -2;
        static float leftLedge16_9 = -2.5f;
        static float rightLedge16_9 = 2.5f;
        static float heightAboveLedges4_3 = 0.75f;
        static float heightBetweenLedges4_3 = -1.7f;
        static float leftLedge4_3 = -1.7f;
        static float rightLedge4_3 = 1.7f;
        /// <summary>
        /// Sorting layer from the last spawn, reused when ChangePrefab rebuilds the instance.
        /// </summary>
        string mSortingLayerName;
        Vector3 mUserOffset;
        ActorID mActorID;
        /// <summary>
        /// Shared by all instances and set on the first IsInAir call that locates a shifter.
        /// </summary>
        static ScreenShifter mScreenShifter;

        private void Awake()
        {
        }

        private void Start()
        {
            if (mCurrPos == ActorPosition.Undefined)
            {
                mCurrPos = ActorPosition.OffScreen;
            }
            mBackgroundSwitcher = FindObjectOfType<BackgroundSwitcher>();

        }

        private void Update()
        {
            // Excluding OffScreen lets the delayed deactivation from SetActorPos run without being
            // reverted. The implicit bool test also treats a destroyed instance as absent.
            if (mPlatformInstance && mPlatformInstance.activeSelf != mIsActive && mCurrPos != ActorPosition.OffScreen)
            {
                Debug.LogWarningFormat("{0}{1} was active={2} when it should be {3}. Fixing", name, name, mPlatformInstance.activeSelf, mIsActive);
                mPlatformInstance.SetActive(mIsActive);
            }

            PrefabID platformID = GetBackgroundSwitcher().GetPlatformID();
            // Swaps only after a first spawn has set mInitTrans. The new ID is recorded before
            // ChangePrefab, so a failed load is not retried every frame.
            if (mCurrentPlatformID != platformID && mInitTrans != null)
            {
                mCurrentPlatformID = platformID;
                ChangePrefab();
            }
        }

        #region ICatUI
        public bool IsTickerVisible
        {
            get { return true; }
        }

        public void AddUI(ICatUI ui)
        {
            Debug.LogError("PlatformController is not a compound ICatUI, use CatList");
        }

        public void RemoveUI(ICatUI ui)
        {
            Debug.LogError("PlatformController is not a compound ICatUI, use CatList");
        }

        public CatSlotID SlotID
        {
            set
            {
            }
        }
        public bool CanPerformTutorials
        {
            set; get;
        }
        public Vector2 FlatPosition
        {
            get { return new Vector2();
            }
        }

        public bool IsAllowedToPerformTapAction { get; set; }
        public double DeadTime { get; set; }

        public double ReviveCost { get; set; }
        public double FirstPurchaseCost { get; set; }
        public double NextPurchaseCost { get; set; }

        /// <summary>
        /// Per-mode values. The getters use the indexer, so reading a mode that was never set
        /// throws KeyNotFoundException.
        /// </summary>
        Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();

        Dictionary<PurchaseScaleMode, double> mDPSDiffs = new Dictionary<PurchaseScaleMode, double>();

        Dictionary<PurchaseScaleMode, bool> mUpgradeButtonEnabled = new Dictionary<PurchaseScaleMode, bool>();

        public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled)
        {
            mUpgradeCosts[scaleMode] = cost;
        }

        public double GetUpgradeCost(PurchaseScaleMode scaleMode)
        {
            return mUpgradeCosts[scaleMode];
        }

        public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff)
        {
            mDPSDiffs[scaleMode] = diff;
        }

        public double GetDPSDiff(PurchaseScaleMode scaleMode)
        {
            return mDPSDiffs[scaleMode];
        }

        public void SetUpgradeButtonEnabled(PurchaseScaleMode scaleMode, bool active)
        {
            mUpgradeButtonEnabled[scaleMode] = active;
        }

        public bool GetUpgradeButtonEnabled(PurchaseScaleMode scaleMode)
        {
            return mUpgradeButtonEnabled[scaleMode];
        }

        public double OutputAmount { get; set; }
        public double TimeRemaining { get; set; }
        public double NormalDamage { get; set; }
        public double CritDamage { get; set; }
        public double NormalDPS { get; set; }
        public double Timer { get; set; }
        public float AbilityTimePercent { get; set; }
        public bool IsUpgrade
        {
            set
            {
            }
        }
        public Dictionary<string, string> ModifierSourceTooltipReplacements { get; set; }
        public int Level { get; set; }
        public int MaxLevel { get; set; }
        public int Stars { get; set; }
        public CatRarity Rarity { get; set; }
        public CatType CatType { get; set; }
        public bool HasSlotBonuses { get; set; }
        public bool NextPurchaseButtonEnabled { get; set; }
        public bool FirstPurchaseButtonEnabled { get; set; }
        public string Name { get; set; }
        public string UnlockedLabelText { get; set; }
        public ITickerButtonHandler ButtonHandler { get; set; }
        public float OutputProgress { set; get; }
        public void SetUniqueArt(string icon, bool isAbility)
        {
        }
        public void SetNextBonus(string icon, bool isLast, int nextLevel, int mod)
        {
        }
        public void AbilityNotchCount(List<int> notchList, int max, bool affordable)
        {
        }
        public void AbilityAffordable(bool affordable)
        {
        }

        public void PresentDuel(Action callback)
        {
        }

        public void SetupAbilites(List<CatBonus> bonuses, TickerSave save)
        {
        }
        #endregion

        public void SetupForSkillTutorial()
        {

        }

        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
        {
            mWidgetContainer = widgetContainer;
        }

        public void RemoveFromContainer()
        {
            // Without a container the platform cleans itself up by destroying its instance and its
            // own GameObject.
            if (mWidgetContainer != null)
            {
                mWidgetContainer.Remove(this);
            }
            else
            {
                GOTweaker.DestroyGO(ref mPlatformInstance);
                Destroy(gameObject);
                Debug.LogWarning(name + " doesn't have a widgetcontainer set");
            }  
        }

        private BackgroundSwitcher GetBackgroundSwitcher()
        {
            // Looks the switcher up again whenever the cached reference is null, for example after
            // it was destroyed.
            if (mBackgroundSwitcher == null)
            {
                mBackgroundSwitcher = FindObjectOfType<BackgroundSwitcher>();
            }

            return mBackgroundSwitcher;
        }

        public ActorPosition ActorPos
        {
            get { return mCurrPos; }
        }

        public CatData CurCat
        {
            set
            {
            }
        }

        public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim)
        {
            // The offset is stored on every call but is only applied when the position actually
            // changes.
            mUserOffset = new Vector3(x, y, 0);

            if (actorPos != mCurrPos)
            {
                // Coming from OffScreen or Undefined spawns a fresh instance. Moving to OffScreen
                // shrinks and hides it, and any other change reparents the existing one.
                if (mCurrPos == ActorPosition.OffScreen || mCurrPos == ActorPosition.Undefined)
                {
                    ICatUI catView;

                    mInitTrans = CatPosLookup.GetObj(actorPos);
                    if (mInitTrans == null)
                    {
                        Debug.LogError("There is no point of interest defined for " + actorPos);
                    }
                    else
                    {
                        mCurrentPlatformID = GetBackgroundSwitcher().GetPlatformID();
                        GameObject toInstantiate = CatPrefabLoader.Get.LoadPrefabDirect(mCurrentPlatformID.ToString());
                        if (toInstantiate != null)
                        {
                            // false keeps the local values, and the reset below then puts the
                            // wrapper exactly on the marker.
                            this.gameObject.transform.SetParent(mInitTrans, false);
                            this.gameObject.transform.localPosition = Vector3.zero;

                            // Destroys an instance left from an earlier spawn, so re-entering from
                            // OffScreen does not stack copies.
                            if (mPlatformInstance != null) UnityEngine.Object.Destroy(mPlatformInstance);
                            GameObject catView1 = UIPopulator.AddAtPosition<ICatUI, PlatformController>(toInstantiate, this.gameObject.transform, mInitTrans.position, false, out catView);
                            int sortingWithinLayer = 0;
                            mSortingLayerName = CatPosLookup.GetString(actorPos);
                            SetPlatformInstance(catView1, mInitTrans.localScale, mSortingLayerName, sortingWithinLayer);
                            // Applies the user offset, then sets mIsActive and the instance's
                            // active state from IsInAir.
                            MoveToUserPosition(mUserOffset.x, mUserOffset.y);
                            // Grows the instance from 10% to full scale over 0.8.
                            GOTweaker.GrowScale(catView1, catView1.transform.localScale * .1f, catView1.transform.localScale, 0.8f);
                        }
                        else
                        {
                            Debug.LogError(GetBackgroundSwitcher().GetPlatformID() + " has a NULL prefab in PrefabLookup");
                        }
                    }
                }
                else if (actorPos == ActorPosition.OffScreen)
                {
                    // Shrinks the instance to 2% over 0.7 and deactivates it after 2 seconds.
                    // mIsActive is cleared at once, so PerformAction ignores actions meanwhile.
                    GOTweaker.GrowScale(mPlatformInstance, mPlatformInstance.transform.localScale, mPlatformInstance.transform.localScale * 0.02f, 0.7f);
                    GOTweaker.SetActiveInSeconds(mPlatformInstance, 2.0f, false);
                    mIsActive = false;
                }
                else
                {
                    Transform newTrans = CatPosLookup.GetObj(actorPos);
                    if (newTrans == null)
                    {
                        Debug.LogError("There is no point of interest defined for " + actorPos);
                    }
                    else
                    {
                        // Lower markers sort in front. A y of 3.7 truncates to 3 and gives 1997,
                        // while -1.5 truncates to -1 and gives 2001.
                        int sortingWithinLayer = 2000 - (int)newTrans.position.y;
                        string sortingLayerName = CatPosLookup.GetString(actorPos);
                        this.gameObject.transform.SetParent(newTrans, false);
                        this.gameObject.transform.localPosition = Vector3.zero;
                        MovePlatformInstance(newTrans, sortingLayerName, sortingWithinLayer);
                        MoveToUserPosition(mUserOffset.x, mUserOffset.y);
                    }
                }
                mCurrPos = actorPos;
            }
        }

        public void ChangePrefab()
        {
            GameObject toInstantiate = CatPrefabLoader.Get.LoadPrefabDirect(mCurrentPlatformID.ToString());
            if (toInstantiate != null)
            {
                if (mPlatformInstance != null)
                {
                    // Get rid of current platform
                    UnityEngine.Object.Destroy(mPlatformInstance);
                    mPlatformInstance = null;
                }

                ICatUI catView;
                // The new instance takes the last spawn's marker position and sorting layer. It is
                // not given mIsActive here, so the active-state check in Update reconciles it on a
                // later frame.
                GameObject catView1 = UIPopulator.AddAtPosition<ICatUI, PlatformController>(toInstantiate, this.gameObject.transform, mInitTrans.position, false, out catView);
                int sortingWithinLayer = 0;
                SetPlatformInstance(catView1, mInitTrans.localScale, mSortingLayerName, sortingWithinLayer);
            }
            else
            {
                Debug.LogError(GetBackgroundSwitcher().GetPlatformID() + " has a NULL prefab in PrefabLookup");
            }
        }

        public void SetPlatformInstance(GameObject go, Vector3 localScale, string sortingLayerName, int sortingWithinLayer)
        {
            mPlatformInstance = go;
            UITools.SetSpriteLayer(mPlatformInstance, sortingLayerName, sortingWithinLayer);
            // Scale is reset to one, so the instance's size comes from the wrapper and the marker
            // above it.
            mPlatformInstance.transform.localScale = Vector3.one;
            mPlatformInstance.transform.SetParent(this.gameObject.transform, false);
            mPlatformInstance.transform.localPosition = Vector3.zero;
            // Sorting comes from the wrapper's world height at this moment, which is before any
            // user offset is applied.
            CatController.SetLayerFromHeight(mPlatformInstance, transform.position.y);
        }
        public void MovePlatformInstance(Transform newTrans, string sortingLayerName, int sortingWithinLayer)
        {
            // The instance stays a child of the wrapper, so reparenting the wrapper moves it. Only
            // sorting and the local transform are reset here.
            UITools.SetSpriteLayer(mPlatformInstance, sortingLayerName, sortingWithinLayer);
            mPlatformInstance.transform.localScale = Vector3.one;
            mPlatformInstance.transform.localPosition = Vector3.zero;
        }

        public static GameObject CreateGOWrapper(string wrapperName, Transform parentTransform)
        {
            GameObject wrapperGO = new GameObject();
            wrapperGO.name = wrapperName;
            wrapperGO.transform.SetParent(parentTransform, false);
            wrapperGO.transform.localPosition = Vector3.zero;
            wrapperGO.transform.localScale = Vector3.one;
            wrapperGO.AddComponent<PlatformController>();

            return wrapperGO;
        }

        #region CatUI

        public bool IsInDuel
        {
            get
            {
                return mIsInDuel;
            }
            set
            {
                mIsInDuel = value;
            }
        }

        public bool IsDead
        {
            set
            {
                // Both flags are set to the same value. The comparison only avoids redundant
                // writes.
                if (mIsDead != value || mIsSilhouette != value)
                {
                    mIsDead = value;
                    mIsSilhouette = value;
                }
            }
        }

        public bool ReadyForTapAction { get; set; }

        public void PerformZeroAttacks()
        {

        }
        public void PerformAction(ActionID action, ITriggerDamage damageTrigger, IActionComplete actionEnder)
        {
            // A platform hidden for not being in the air ignores every action, including unlisted
            // ones.
            if (!mIsActive)
            {
                return;
            }

            switch (action)
            {
                // Crit variants pulse green for 0.25. The null check lets a missing instance skip
                // the effect.
                case ActionID.Crit:
                case ActionID.AutoCrit:
                case ActionID.SuperCrit:
                case ActionID.AutoSuperCrit:
                    if (mPlatformInstance != null)
                    {
                        GOTweaker.PulseColour(mPlatformInstance, 0.25f, Color.green, GOTweaker.ColorSetterMode.ColorOnly);
                        mIsSilhouette = false;
                    }
                    break;

                case ActionID.HoldReadyForCrit:
                case ActionID.NormalAttack:
                case ActionID.ReceiveHealth:
                    break;

                // Pulses red and resets any local offset left on the instance.
                case ActionID.MissTimedAttackInput:
                    GOTweaker.PulseColour(mPlatformInstance, 0.25f, Color.red, GOTweaker.ColorSetterMode.ColorOnly);
                    mPlatformInstance.transform.localPosition = Vector3.zero;
                    mIsSilhouette = false;
                    break;

                case ActionID.FirstStrike:
                    GOTweaker.PulseColour(mPlatformInstance, 1.25f, Color.green, GOTweaker.ColorSetterMode.ColorOnly);
                    break;

                case ActionID.SmallDamageShake:
                    if (mPlatformInstance != null)
                    {
                        // The shake amplitude is 10 on the x axis. The large shake uses 0.3 and 4
                        // in place of 0.15 and 2.
                        float amp = 10;
                        GOTweaker.PulseColour(mPlatformInstance, 0.25f, Color.red, GOTweaker.ColorSetterMode.ColorOnly, 8).Oscillate(0.15f, 0, 2f, Vector3.zero, new Vector3(amp, 0, 0));
                        GOTweaker.Move(mPlatformInstance, Vector3.zero, new Vector3(-amp, 0, 0), 0.01f, false, true, GOTweaker.MoveStyle.Linear, "SmallDMG");
                    }
                    break;

                case ActionID.LargeDamageShake:
                    if (mPlatformInstance != null)
                    {
                        float amp = 10;
                        GOTweaker.PulseColour(mPlatformInstance, 0.25f, Color.red, GOTweaker.ColorSetterMode.ColorOnly, 8).Oscillate(0.3f, 0, 4f, Vector3.zero, new Vector3(amp, 0, 0));
                        GOTweaker.Move(mPlatformInstance, Vector3.zero, new Vector3(-amp, 0, 0), 0.01f, false, true, GOTweaker.MoveStyle.Linear, "LargeDMG");
                    }
                    break;

                // Any action not listed above throws when the platform is active.
                default: throw new NotImplementedException("Unknown case " + action);
            }
        }

        public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
        {
        }

        public void ForgetAbout(ITriggerDamage damageTrigger)
        {
        }

        public void SetTickerInit(TickerInit init)
        {
        }

        public void SetBonusActive(int bonusIndex, bool active)
        {
        }

        public void SetActorID(ActorID actorID)
        {
            mActorID = actorID;
        }

        public ActorID GetActorID()
        {
            return mActorID;
        }

        public float GetCritAnimDuration()
        {
            return -1f;
        }

        public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex)
        {
        }

        public void ShutDown()
        {
        }
        #endregion

        private static void UpdateStatics()
        {
            // Each value is replaced by its tuned entry, with the current value as the default.
            heightAboveLedges16_9 = QuickTuner.Get("AboveLedges16_9", heightAboveLedges16_9);
            heightBetweenLedges16_9 = QuickTuner.Get("BetweenLedges16_9", heightBetweenLedges16_9);
            leftLedge16_9 = QuickTuner.Get("LeftLedge16_9", leftLedge16_9);
            rightLedge16_9 = QuickTuner.Get("RightLedge16_9", rightLedge16_9);

            heightAboveLedges4_3 = QuickTuner.Get("AboveLedges4_3", heightAboveLedges4_3);
            heightBetweenLedges4_3 = QuickTuner.Get("BetweenLedges4_3", heightBetweenLedges4_3);
            leftLedge4_3 = QuickTuner.Get("LeftLedge4_3", leftLedge4_3);
            rightLedge4_3 = QuickTuner.Get("RightLedge4_3", rightLedge4_3);

        }

        public static bool IsInAir(Vector3 pos)
        {
            float middleOffset = 0;
            // The lookup runs only while no ScreenShifter is cached. If none is found, each call
            // searches again and uses the aspect's fixed offset in the meantime.
            if(mScreenShifter == null)
            {
                string panelName = "CatDragBlockersTall";
                switch(AspectRatioMover.CalcClosestAspect(0f))
                {
                case AspectRatio.Landscape_16_9:
                case AspectRatio.Landscape_16_10:
                case AspectRatio.Landscape_2_1:
                case AspectRatio.Landscape_37_18:
                    panelName = "CatDragBlockersWide";
                    middleOffset = -2.48f;
                    break;
                case AspectRatio.Landscape_3_2:
                case AspectRatio.Landscape_4_3:
                case AspectRatio.Landscape_5_4:
                    panelName = "CatDragBlockersTall";
                    middleOffset = -1.86f;
                    break;
                default:
                    Debug.LogError("unhandled aspect");
                    panelName = "CatDragBlockersWide";
                    middleOffset = -2.48f;
                    break;
                }
                
                // GameObject.Find matches by name among active objects only.
                GameObject goBlockers = GameObject.Find(panelName);
                mScreenShifter = goBlockers.GetComponent<ScreenShifter>();
            }

           // The shifter's world x moves both ledges sideways together.
           float sshifter = (mScreenShifter!=null) ?  mScreenShifter.transform.position.x : middleOffset;
            
            float leftLedge;
            float rightLedge;
            float heightBetweenLedges;
            float heightAboveLedges;
            CalcEdges(out leftLedge, out rightLedge, out heightBetweenLedges, out heightAboveLedges);
            leftLedge+=sshifter;
            rightLedge+=sshifter;
            
            // Example at exactly 16:9 with a shift of 0: the ledges sit at -2.5 and 2.5. The point
            // (0, -1) lies between them and above -2, so it is in the air. The point (3, 0.5) lies
            // outside them and below 0.75, so it is not.
            if (pos.x > leftLedge && pos.x < rightLedge)
            {
                if (pos.y > heightBetweenLedges)
                {
                    // is between platforms, allow for platform change if released
                    return true;
                }
            }
            else if (pos.y > heightAboveLedges)
            {
                // is above tall ledges
                return true;
            }

            return false;
        }
        private static void CalcEdges(out float leftLedge, out float rightLedge, out float heightBetweenLedges, out float heightAboveLedges)
        {
            const float cDesiredWidthOverHeight4_3 = 640f / 480f;
            const float cDesiredWidthOverHeight16_9 = 1920f / 1080f;
            float widthOverHeight = (float)Screen.width / (float)Screen.height;
            // The factor is 0 at 4:3 and 1 at 16:9, and wider screens extrapolate past 1. Example
            // at 16:10: (1.6 - 1.333) / (1.778 - 1.333) = 0.6, which gives a left ledge of -1.7 +
            // 0.6 * -0.8 = -2.18.
            float deltaFactor = (widthOverHeight - cDesiredWidthOverHeight4_3) / (cDesiredWidthOverHeight16_9 - cDesiredWidthOverHeight4_3);

            leftLedge = leftLedge4_3 + deltaFactor * (leftLedge16_9 - leftLedge4_3);
            rightLedge = rightLedge4_3 + deltaFactor * (rightLedge16_9 - rightLedge4_3);
            heightBetweenLedges = heightBetweenLedges4_3 + deltaFactor * (heightBetweenLedges16_9 - heightBetweenLedges4_3);
            heightAboveLedges = heightAboveLedges4_3 + deltaFactor * (heightAboveLedges16_9 - heightAboveLedges4_3);
        }
        public void MoveToUserPosition(float x, float y)
        {
            // x is multiplied by the marker's x scale, so a mirrored marker mirrors the offset: an
            // x of 1 under a scale of -1 becomes -1. y is not scaled.
            float scaleX = transform.parent.transform.localScale.x;
            this.transform.localPosition = new Vector3(x * scaleX, y, this.transform.localPosition.z);
            CatController.SetLayerFromHeight(mPlatformInstance, transform.position.y);
            // Visibility is decided from the resulting world position. A spawned instance must
            // already exist.
            mIsActive = IsInAir(transform.position);
            mPlatformInstance.SetActive(mIsActive);
        }
        public void SetPos(Vector3 dragPos)
        {
            // The drag keeps the wrapper's current z and replaces only x and y.
            transform.position = new Vector3(dragPos.x, dragPos.y, this.transform.position.z);
            CatController.SetLayerFromHeight(mPlatformInstance, transform.position.y);

            mIsActive = IsInAir(transform.position);
            mPlatformInstance.SetActive(mIsActive);
        }
        public void SetDamagedEnemies(List<IDogUI> damagedEnemies)
        {
        }

        public bool CatSelected { get; set; }
        public int SlotIndex1 { get; set; }
        public int ListIndex { get; set; }
        public double MaxHealth { get; set; }
        public double CurrHealth { get; set; }
        public void Kill()
        {
        }
        public bool HasUI(ICatUI catUI)
        {
            // Compares by reference only, because a platform holds no child cat UIs.
            return object.ReferenceEquals(this,catUI);
        }
        public void UpdatePowerTimer(double secondsRemaining) { }

        public void UpgradePurchased() { }

        public void StartDead(bool isDead)
        {
        }

        public bool IsReady
        {
            get
            {
                return true;
            }
        }
    }
}
