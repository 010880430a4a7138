/*
 * Runs one cat on the battle field. A wrapper GameObject carries this component, spawns a Spine or
 * Animator cat instance at a named arena position (or a tombstone while dead), plays its attacks,
 * and turns the animations' Strike events into hit effects and damage callbacks. It also shows
 * pooled extras on the cat: health bar, tap-action badges, level-up bursts, buff glow and buff
 * arrows. Game logic pushes state in through setters and PerformAction; Update, UpdateTimers and
 * the Spine callbacks count down attack, effect and priority timers every frame. Pointer handlers
 * drag a ghost copy, snap the wrapper to the nearest free slot and, on release, work out which
 * nearby cats buff or are buffed. Effect pools, the damage-number limiter and the cached hit-area
 * corners are static and shared through reference counts, so Awake/OnDestroy and Start/ShutDown
 * must stay paired.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Spine;
using Quavarel.Utils;

namespace Catastrophe {
	/// <summary>
	/// Cat controller reference to the UI, it's separate game object and any input.
	/// </summary>
	public class CatController : KoBaseMonoBehaviour, ICatUI, IEventListener, IWidgetUI, IListIndex
	{
		/// <summary>
		/// Counts lingering-electricity effects spawned by any cat. Its two lowest bits choose the
		/// X and Y mirroring of the next effect in CreateLingeringElectricity, so four spawns in a
		/// row cover all four flip combinations.
		/// </summary>
		private static int electricitySpawnCount;
		/// <summary>
		/// World corners of the DogFXArea1 rect, shared by every cat. They are filled lazily on the
		/// first hit effect or damage number, and set back to null so the next use measures the
		/// rect again.
		/// </summary>
		private static Vector3[] fourCornersArray;
		/// <summary>
		/// Ranks used with TryTweakPriority. A tween request is refused while the newest active
		/// entry has a higher rank. For example, a drag (90) blocks a small damage shake (50) until
		/// ClearTweakPriority removes the drag entry.
		/// </summary>
		private const int tweakPriority_HoldReadyForCrit = 5;
		private const int tweakPriority_MissTimedAttack = 10;
		private const int tweakPriority_CatBuffOn = 12;
		private const int tweakPriority_CatBuffOff = 13;
		private const int tweakPriority_CatSilhouette = 14;
		private const int tweakPriority_CatCrit = 15;
		private const int tweakPriority_DeadOn = 20;
		private const int tweakPriority_DeadOff = 30;
		private const int tweakPriority_ReceiveHealth = 45;
		private const int tweakPriority_SmallDamageShake = 50;
		private const int tweakPriority_LargeDamageShake = 55;
		private const int tweakPriority_CatDrag = 90;
		private const int tweakPriority_FinalDrag = 100;
		/// <summary>
		/// GOTweaker ID shared by the crit badge grow and position tweens. ShowCritScale clears it
		/// before each replay so repeated calls restart rather than stack.
		/// </summary>
		private const int tweakID_CritShow = 16;
		public const string CRIT_ICON_CONTAINER_NAME = "CritIconContainer";
		public const string PERFORM_CAT_DRAG_RECALC = "stoppedDraggingCat";
		public const string SHOW_UPGRADE_ICON = "showupgradeicon";
		public const string CHECK_UPGRADE_ICON = "checkupgradeicon";
		/// <summary>
		/// Normal and Silhouette show the cat instance; FlyingTombstone and GroundedTombstone show
		/// a tombstone prefab instead. SetNewDisplayMode treats None like a tombstone state when
		/// leaving it.
		/// </summary>
		public enum DisplayMode
		{
			None,
			Normal,
			Silhouette,
			FlyingTombstone,
			GroundedTombstone
		}
		
		/// <summary>
		/// Number of live CatControllers. Awake creates the shared limiter when the count goes from
		/// 0 to 1, and OnDestroy drops it when the count returns to 0.
		/// </summary>
		private static int mDamageNumberLimiterRefCount = 0;
		private static DamageNumberLimiter mDamageNumberLimiter;
		/// <summary>
		/// Tap-action badge scale, read from StaticVariables once for all cats. A negative value
		/// means it has not been read yet.
		/// </summary>
		private static float mTapActionIconScale = -1f;
		
		public CatSlotID SlotID { set {} }
		public bool CanPerformTutorials { get; set; }
		
		/// <summary>
		/// Reusable floating damage number for one strike index. It holds the GameObject, its Text,
		/// the cached colour setters and a FriendlyNum, so a repeated value is not reformatted.
		/// </summary>
		private class DamageNumberInfo
		{
			public UnityEngine.GameObject mGO;
			public Text mText;
			public List<GOTweaker.IColorSetter> mColCache;
			public FriendlyNum mfriendlyNum;
			
			public DamageNumberInfo()
			{
				mfriendlyNum = new FriendlyNum(false);
			}

			/// <summary>
			/// Destroys the number object and drops its references. The owner then nulls the array
			/// slot, so a later CreateDamageNumber builds a fresh one.
			/// </summary>
			public void ShutDown()
			{
				GOTweaker.DestroyGO(ref mGO);
				mColCache.Clear();
		        mfriendlyNum = null;
		        mText = null;
			}
		}
		
		public void SetupForSkillTutorial(){}
		
		public const string cNormalAttack = "Attack";
		public const string cCritAttack = "Crit";
		public const string cIdleAnimName = "Idle";
		public const string cStrikeTrigger = "Strike";
		public const string DIALOGUE_SHOW_CRIT_ICON = "dialogueShowCritIcon";
		public const string EXTRA_STARS_GIVEN = "extra_stars_crit_badge";
		public const string PORTAL_IN = "portal_in";
		public const string PORTAL_OUT = "portal_out";
		public const string REVERSE_PORTAL = "reverse_portal";
		public const string TOGGLE_CAT = "toggle_cats";
		
		/// <summary>
		/// Side of the square BoxCollider2D that Update adds when the wrapper has none. Update also
		/// offsets any collider it finds or adds by 100 units upward.
		/// </summary>
		private const float BOX_COLLIDER_SIZE = 200.0f;
		private const float CRIT_FX_Y = 0.0f;
		private const float UP_ICON_X = -0.5f;
		private const float SCALE_UP_10_PERCENT = 1.10f;
		private const float NUM_SECONDS_TO_LEAVE_UPGRADE_ARROWS_ON_SCREEN = 4.0f;
		
		/// <summary>
		/// Base multiplier for every spawned cat and tombstone. SetCatInstance multiplies it with
		/// the prefab's own Y scale and the cat data's catScale: for example 26.4 × 0.05 × 1.5 =
		/// 1.98.
		/// </summary>
		public float catScale = 26.400002f;
		/// <summary>
		/// Mode entered on death. SetTickerInit overwrites the inspector value with FlyingTombstone
		/// or GroundedTombstone, chosen by the cat data's IsFlying.
		/// </summary>
		[SerializeField] private CatController.DisplayMode mDisplayModeWhenDead = CatController.DisplayMode.GroundedTombstone;
		
		private int mStars = 1;
		public int mLevel;
		
		private ActorPosition mCurrPos;
		private Animator mAnimator = null;
		/// <summary>
		/// A null mCatInstance means no cat is on screen. ActivateCat compares it with the
		/// requested state to decide whether to spawn or remove, and Update stops early when it is
		/// null. mDragCatInstance is the ghost copy that exists only while dragging.
		/// </summary>
		private UnityEngine.GameObject mCatInstance = null;
		private UnityEngine.GameObject mDragCatInstance = null;
		private UnityEngine.GameObject mTombstoneInstance = null;
		private UnityEngine.GameObject mCatPrefab = null;
		private UnityEngine.GameObject mNumberPrefab = null;
		/// <summary>
		/// mDragCatSnapPos is the world point of the slot the wrapper last snapped to during a drag
		/// and becomes the drop target. mDragCatFloatPos is where the ghost follows the pointer.
		/// </summary>
		private UnityEngine.Vector3 mDragCatSnapPos;
		private UnityEngine.Vector3 mDragCatFloatPos;		

		/// <summary>
		/// Seconds left on the current crit and normal attack. Either one above zero blocks
		/// TriggerNormalAttack, and a running crit also blocks tap actions and a second crit.
		/// </summary>
		private float mCritAttackTimer = 0.0f;
		private float mNormalAttackTimer = 0.0f;
		private IWidgetContainerUI mWidgetContainer = null;
		private UnityEngine.BoxCollider2D mCollider = null;
		
		//former locals
		private bool mReadyForTapAction = false;
		private UnityEngine.GameObject mUpgradeGO = null;
		private List<UnityEngine.GameObject> mTapActionIconGOs = null;
		private List<UnityEngine.GameObject> mCleanUpOnEnemyDeath = null;
		private Transform mInitTrans = null;
		private TickerInit mTickerInit = null;
		/// <summary>
		/// Mirrors GlobalUI.CalcIsArenaObstructed. While it is true, the cat and tombstone are
		/// hidden, TriggerAnim refuses to play, and the crit lock timer stops counting down.
		/// </summary>
		private bool mCurrentlyObstructed = false;
		private bool mTapActionIconActive = false;
		/// <summary>
		/// Set to a crit animation's length plus 0.05 s. While it is positive, TriggerAnim refuses
		/// every new animation, so a crit is never cut short by a normal attack.
		/// </summary>
		private float mLetAnimFinishTimer = 0.0f;
		private SkeletonAnimation mSkeletonAnim = null;
		
		/// <summary>
		/// Final uniform scales given to the tombstone and the cat instance. Spawn, despawn and
		/// shrink tweens and overlay scaling reuse them so every effect matches the on-screen size.
		/// </summary>
		private float mCombinedTombstoneScale;
		private float mCombinedCatScale;
		
		private float mShutOffBuffFXTimer = 0.0f;

		ActorPosition mDragCatActorPos;

		/// <summary>
		/// Death and duel flags feed AllowedToPerformTapAction; mDisplayMode decides whether a cat
		/// or a tombstone is shown.
		/// </summary>
		private bool mIsDead = false;
		private bool mIsInDuel = false;
		private CatController.DisplayMode mDisplayMode;
		private bool mDemoModeActive = false;
		
		private ActorID mActorID;
		private PlatformController mPlatformController = null;
		private ActionID mLastActionPerformed;
		private ITriggerDamage mTriggerDamage = null;
		private IActionComplete mActionComplete = null;
		/// <summary>
		/// Strike event count per action, read from the Spine animations. A value of 0 means
		/// FailSafeDamageIfNoTriggersOrAnimSkipped must deal damage at once; MissTimedAttackInput
		/// is stored as -1.
		/// </summary>
		private Dictionary<ActionID, int> mNumTriggers = null;
		private List<float> mCritAttackTriggerTimes = null;
		private List<float> mNormalAttackTriggerTimes = null;
		private string mSortingLayerName;
		private int mSortingWithinLayer = 0;
		/// <summary>
		/// Strike number within the current attack. PerformAction resets it to 0 for each attack,
		/// and OnSpineEvent adds lingering electricity only while it is 0.
		/// </summary>
		private int mTriggerIndex = 0;
		private float mCritAnimDuration;
		private float mNormalAnimDuration;
		
		/// <summary>
		/// Set from the x1 purchase mode in SetUpgradeCost. Update shows or hides the upgrade icon
		/// from it every frame.
		/// </summary>
		private bool mUpgradeAvailable = false;
		private DamageType mDamageType = DamageType.None;
		/// <summary>
		/// One DamageNumberInfo slot per strike index. SetCatInstance sizes it to the larger of the
		/// crit and normal strike counts.
		/// </summary>
		private DamageNumberInfo[] mDamageInfos;
		Color mDamageNumberCol;

		// Dragging
		private bool mDragging;
		/// <summary>
		/// -1 when the cat is not pressed. A press sets it to 0 and it then grows by the frame time
		/// while held; CatHasBeenClicked reads it, and after 0.5 s it starts a drag.
		/// </summary>
		private float mDragSeconds;
		private bool mShowBuffFX = false;
		private Vector3 mStartDragMousePos = Vector3.zero;
		private Vector3 mLastValidWorldPos = Vector3.zero;
		/// <summary>
		/// Screen-space gap between the press point and the wrapper's projected position. It is
		/// added to every later pointer position so the cat keeps its grab point instead of jumping
		/// under the finger.
		/// </summary>
		private Vector3 mScreenSpaceMouseOffset = Vector3.zero;
		/// <summary>
		/// Player-chosen offset inside the current slot. MoveToUserPosition reapplies it whenever
		/// the cat or tombstone is respawned or moved, and PerformStopDrag stores a new one.
		/// </summary>
		private Vector3 mUserOffset = Vector3.zero;
		/// <summary>
		/// Cats collected when a press began. A non-null array marks a drag in progress for the
		/// buff calculation; PerformStopDrag clears it.
		/// </summary>
		private CatController[] mFilteredCatControllers = null;
		
		/// <summary>
		/// Effective buff radius for this drag. -1 means not yet computed (DiscoverNearCats uses
		/// this to find an unprocessed cat), 0 means this cat buffs nobody, and a positive value is
		/// the reach other cats test against.
		/// </summary>
		private float mCurrentNearCatThreshold = -1.0f;
		/// <summary>
		/// Active tween priorities, newest first. TryTweakPriority inserts at index 0 and compares
		/// only against that entry; UpdateTweakPriorities expires entries as their timers run out.
		/// </summary>
		private List<PriorityTimer> mPriorities = new List<PriorityTimer>();
		private List<IDogUI> mDamagedEnemies = null;
		private bool mShouldBuffNearbyDeadCats = false;
		
		private ActorCenterOfMass mCenterOfMass = null;
		private UnityEngine.GameObject mBuffFXGO = null;
		/// <summary>
		/// Number of cats using the static effect pools. Start increments it and prefills the pools
		/// for the first user; ReleasePools clears the pools when the last user leaves.
		/// </summary>
		private static int numPoolUsers = 0;
		private const int dogHitFXPoolSize = 50;
		private static GOPool mDogHitFXPool;
		private static GOPool mBuffFXPool;
		private static GOPool mBuffArrowFXPool;
		private static GOPool mHealthBarPool;

		// Cat Selected
		private bool mCatCurrentlySelected;
		/// <summary>
		/// One selection marker shared by every cat. CatSelected reparents it onto whichever cat is
		/// selected and hides it on deselect.
		/// </summary>
		private static UnityEngine.GameObject mCatCurrentlySelectedGO = null;

		// OTHER FXs

		private GOPool mCatLevelUpFXGOPool = null;
		/// <summary>
		/// Level-up bursts still playing, oldest first. UpdateTimers returns the front one to the
		/// pool when the recycle timer runs out.
		/// </summary>
		private List<UnityEngine.GameObject> mCatLevelUpFXGOs = new List<UnityEngine.GameObject>();
		private float mCatLevelUpFXSpawnTimer = 0.0f;
		private float mCatLevelUpFXRecycleTimer = 0.0f;
		
		// Tracking GOs for recycling
		private Dictionary<uint, UnityEngine.GameObject> mCurrentlyBuffedBy = null;
		/// <summary>
		/// Pooled objects parented under the cat instance. RemoveAttachments must hand them back to
		/// their pools before the instance is destroyed.
		/// </summary>
		private List<UnityEngine.GameObject> mAttachedGOs;

		/// <summary>
		/// Attack overlays keyed by animation name (Attack or Crit). They are loaded in
		/// SetTickerInit and switched on only while their animation plays.
		/// </summary>
		private Dictionary<string, UnityEngine.GameObject> mOverlayLookup = null;

		private bool _isUpgradeAllowed;
		private bool _isAllowedToPerformTapAction = true;
		
		// Ticker UI population with attributes, sourced from CatData / ProgressData
		private Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
		private Dictionary<PurchaseScaleMode, double> mDPSDiffs = new Dictionary<PurchaseScaleMode, double>();
		private Dictionary<PurchaseScaleMode, bool> mUpgradeButtonEnabled = new Dictionary<PurchaseScaleMode, bool>();
		
		public float CurrentNearCatThreshold {
			get {
				return mCurrentNearCatThreshold;
			}
		}
		
		/// <summary>
		/// Unregisters every event listener and drops references. It also nulls the shared corner
		/// cache, so every cat measures the rect again next time.
		/// </summary>
		public void Dispose()
		{
			KoEvents.RemoveListener(this);
			fourCornersArray = null;
			mCatInstance = null;
			mTombstoneInstance = null;
			mCatPrefab = null;
			mNumberPrefab = null;
			mWidgetContainer = null;
			mCollider = null;
			mTapActionIconGOs = null;
			mCleanUpOnEnemyDeath = null;
			mInitTrans = null;
			mTickerInit = null;
			mSkeletonAnim = null;
			mTriggerDamage = null;
			mActionComplete = null;
			mNumTriggers = null;
			mDamageInfos = null;
		}
		
		protected override void Awake()
		{
			// The post-increment tests the count before it rises, so only the first live cat
			// creates the shared DamageNumberLimiter.
			if(mDamageNumberLimiterRefCount++ == 0)
			{
				mDamageNumberLimiter = new DamageNumberLimiter();
			}
			mCritAnimDuration = 1.0f;
			mNormalAnimDuration = 1.0f;
			mReadyForTapAction = false;
			mNumTriggers = new Dictionary<ActionID,int>();
			// Tags the wrapper as an in-combat cat. Lists and event parameters are created here
			// because event handlers registered below may touch them before Start runs.
			gameObject.tag = "InCombatCat";
			mCleanUpOnEnemyDeath = new List<UnityEngine.GameObject>();
			mAttachedGOs = new List<UnityEngine.GameObject>();
			mCatCurrentlySelected = false;
			
			// Each handler is bound to this instance. KoEvents.RemoveListener(this) in ShutDown
			// and Dispose removes all of them together.
			KoEvents.RegisterEventListener(DIALOGUE_SHOW_CRIT_ICON, this, delegate(EventParamsInfo epi) {
				ActivateTapAction(true);
			});
			
			KoEvents.RegisterEventListener("questEnded", this, delegate(EventParamsInfo epi) {
				ActivateTapAction(false);
			});
			KoEvents.RegisterEventListener("ENEMY_DIED", this, OnEnemyDeath);
			KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestigeCompleted);
			KoEvents.RegisterEventListener("dogExited", this, OnDogExited);
			KoEvents.RegisterEventListener(CatController.PORTAL_OUT, this, PortalOut);
			KoEvents.RegisterEventListener(CatController.REVERSE_PORTAL, this, ReversePortalIn);
			KoEvents.RegisterEventListener("CAT_DRAG_FINISHED", this, OnCatDragFinished);
			KoEvents.RegisterEventListener(CatController.SHOW_UPGRADE_ICON, this, ActivateUpgrade);
		}

		protected override void Start()
		{
			base.Start();
			mShouldBuffNearbyDeadCats = KoSingletonManager<StaticVariables>.Get.GetBool("shouldBuffNearbyDeadCats");
			// Each pool is created once and then shared by every cat, so only the first Start
			// after a ReleasePools reloads its prefab.
			if (mDogHitFXPool == null) {
				mDogHitFXPool = new GOPool(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.DogDamageFX.ToString()));
			}
			if (mBuffFXPool == null) {
				mBuffFXPool = new GOPool(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.NearbyCatFX.ToString()));
			}
			if (mBuffArrowFXPool == null) {
				mBuffArrowFXPool = new GOPool(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.NearbyCatArrowFX.ToString()));
			}
			if (mHealthBarPool == null) {
				mHealthBarPool = new GOPool(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CatHealthBar.ToString()));
			}
			// A cat that was never positioned counts as off screen, so the first SetActorPos call
			// takes the spawn branch.
			if (mCurrPos == ActorPosition.NotSet) {
				mCurrPos = ActorPosition.OffScreen;
				mTombstoneInstance = null;
			}
			mCritAttackTimer = 0.0f;
			mNormalAttackTimer = 0.0f;
			mShowBuffFX = false;
			mDragSeconds = -1.0f;
			// Only the first user prefills the pools: 50 hit effects and 24 each of buff glows and
			// buff arrows. The health bar pool is not prefilled.
			if (numPoolUsers == 0) {
				mDogHitFXPool.Prefill(dogHitFXPoolSize);
				mBuffFXPool.Prefill(24);
				mBuffArrowFXPool.Prefill(24);
			}
			numPoolUsers++;
			mNumberPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.DamageNumber.ToString());
			StartCoroutine(WaitToLoad());
			
			// Writing a different value and then the original forces the CurrHealth setter to run
			// its health bar logic for the current value, instead of being skipped by its equality
			// check.
			double currHealth = CurrHealth;
			if (currHealth > 0 || currHealth < MaxHealth) {
				CurrHealth = currHealth + 1;
				CurrHealth = currHealth;
			}
			// The starting mode is chosen from the health read above: a cat with health left shows
			// normally, otherwise it uses its configured dead mode.
			mDisplayMode = currHealth > 0 ? CatController.DisplayMode.Normal : mDisplayModeWhenDead;
		}
		
		/// <summary>
		/// Defers upgrade-icon setup to the end of the frame, giving the cat instance time to be
		/// spawned first; InitUpgradeGO does nothing without one.
		/// </summary>
		private IEnumerator WaitToLoad()
		{
			yield return new WaitForEndOfFrame();
			InitUpgradeGO();
		}
		
		public void SetPlatformGO(UnityEngine.GameObject platformGO)
		{
			mPlatformController = platformGO.GetComponent<PlatformController>();
		}
		
		/// <summary>
		/// Each lingering electricity effect is released from GOTweaker and destroyed. The list is
		/// then emptied, so the next enemy starts with no leftovers.
		/// </summary>
		private void OnEnemyDeathCleanUpGOs()
		{
			for (int i = 0; i < mCleanUpOnEnemyDeath.Count; i++) 
			{
				if(mCleanUpOnEnemyDeath[i] != null)
				{
					GOTweaker.ForgetAbout(mCleanUpOnEnemyDeath[i]);
					GameObject.Destroy(mCleanUpOnEnemyDeath[i]);
				}
			}
			mCleanUpOnEnemyDeath.Clear();
		}
		
		private void OnEnemyDeath(EventParamsInfo epi)
		{
			OnEnemyDeathCleanUpGOs();
		}
		
		private void OnPrestigeCompleted(EventParamsInfo epi)
		{
			ClearThePools();
		}
		
		/// <summary>
		/// Stops recoil and hit effects from targeting a dog that has left, by removing it from the
		/// shared damaged-enemy list when present.
		/// </summary>
		private void OnDogExited(EventParamsInfo epi)
		{
			DogController dog = epi.GetParameter<DogController>(0, null);
			if(dog && mDamagedEnemies != null && mDamagedEnemies.Contains(dog))
			{
				mDamagedEnemies.Remove(dog);	
			}
		}
		
		/// <summary>
		/// Empties the three shared effect pools but keeps the pool objects, so later cats can
		/// still create from them.
		/// </summary>
		private void ClearThePools()
		{
			if(mDogHitFXPool != null)
			{
				mDogHitFXPool.Clear();
			}
			if(mBuffFXPool != null)
			{
				mBuffFXPool.Clear();
			}
			if(mBuffArrowFXPool != null)
			{
				mBuffArrowFXPool.Clear();
			}
		}
	
		/// <summary>
		/// Guarded so an extra call cannot drive the count below zero. The last user clears the
		/// three effect pools and nulls them, so the next Start rebuilds them.
		/// </summary>
		private void ReleasePools()
		{
			if (numPoolUsers > 0) {
				if(--numPoolUsers == 0) {
					//last cat out the gate. Clean up for system shutdown
					ClearThePools();				
					mBuffFXPool = null;
					mBuffArrowFXPool = null;
					mDogHitFXPool = null;
				}
			}			
		}
		
		/// <summary>
		/// Called once per frame from Update. The crit lock pauses while the arena is obstructed,
		/// so a crit hidden behind UI still blocks animations once it is visible again.
		/// </summary>
		private void UpdateTimers()
		{
			if(!mCurrentlyObstructed)
			{
				mLetAnimFinishTimer -= Time.deltaTime;
			}
			mCritAttackTimer -= Time.deltaTime;
			mNormalAttackTimer -= Time.deltaTime;
			// The timer is armed by ShutOffCloseCatFX. When it reaches zero it removes the buff
			// glow and arrows in one step and then stays at 0.
			if (mShutOffBuffFXTimer > 0.0f) {
				mShutOffBuffFXTimer -= Time.deltaTime;
				if(mShutOffBuffFXTimer <= 0.0f) {
					mShutOffBuffFXTimer = 0.0f;
					ShowBuffFX = false;
					ClearArrowBuffs();
				}
			}
			
			// Level-up bursts are returned oldest first. After the first one (2 s), each further
			// burst waits another 0.5 s, so overlapping level-ups clear in the order they started.
			mCatLevelUpFXSpawnTimer -= Time.deltaTime;
			if (mCatLevelUpFXRecycleTimer > 0.0f) {
				mCatLevelUpFXRecycleTimer -= Time.deltaTime;
				if(mCatLevelUpFXRecycleTimer <= 0.0f) {
					GameObject go = mCatLevelUpFXGOs[0];
					go.transform.SetParent(gameObject.transform.parent, false);
					RemoveAttachment(go);
					mCatLevelUpFXGOPool.Recycle(go);
					mCatLevelUpFXGOs.RemoveAt(0);
					if(mCatLevelUpFXGOs.Count > 0) {
						mCatLevelUpFXRecycleTimer = 0.5f;
					}
				}
			}
			
			UpdateTweakPriorities(Time.deltaTime);
		}
		
		/// <summary>
		/// Applies the current health to the bar again when health is below max but no bar is
		/// visible. It only acts when bar data exists.
		/// </summary>
		private void CheckForMissingHealthBar()
		{
			if(mCurrHealth < MaxHealth) {
				if(mHealthBarInstance == null || !mHealthBarInstance.transform.GetChild(0).gameObject.activeSelf) {
					if(mHPBarData != null) {
						GOPool pool = null;
						mHPBarData.SetIndividualHP(pool, mHPBar, mHealthBarInstance.transform, mCurrHealth, MaxHealth, HPAnimStyle.Slide, 100.0f);
					}
				}
			}
		}
		
	    private void Update()
	    {
	        // If the owner reads as destroyed, the component removes itself at once and skips the
	        // rest of the frame.
	        if(!gameObject)
	        {
	            Object.DestroyImmediate(this);
	            return;
	        }
			
			UpdateTimers();
			
			// Demo mode plays a normal attack every 3.5 to 5 seconds at random, using the normal
			// attack timer as its countdown.
			if(mDemoModeActive && mNormalAttackTimer < 0.0f) {
				mNormalAttackTimer = UnityEngine.Random.Range(3.5f, 5.0f);
				TriggerAnim(cNormalAttack);
			}
			
			// The collider is fetched or created lazily, then re-enabled on every later frame. A
			// newly added collider is 200×200.
			if(mCollider == null) 
			{
				mCollider = GetComponent<BoxCollider2D>();
				if(mCollider == null) 
				{
					mCollider = gameObject.AddComponent<BoxCollider2D>();
					mCollider.size = new Vector2(CatController.BOX_COLLIDER_SIZE, BOX_COLLIDER_SIZE);
				}
				mCollider.offset = new Vector2(0.0f, 100.0f);
			}
			else 
			{
				mCollider.enabled = true;				
			}
			
			// Everything below works on the spawned cat, so a wrapper with no cat instance does
			// nothing more this frame.
			if(mCatInstance == null)
			{
				// we do not have a cat instance so there's no use in any extra updating
				return;
			}
			
			CheckForMissingHealthBar();
			
			// The instances are only toggled when obstruction changes, not every frame. A null
			// GlobalUI counts as not obstructed.
			bool arenaObstructed = (KoSingletonManager<GlobalUI>.Get != null && KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed());
			if(arenaObstructed != mCurrentlyObstructed)
			{
				mCurrentlyObstructed = arenaObstructed;
				if(arenaObstructed)
				{
					if(mCatInstance != null)
					{
						mCatInstance.SetActive(false);
					}
					if(mTombstoneInstance != null)
					{
						mTombstoneInstance.SetActive(false);
					}
				}
				else
				{
					if(mCatInstance != null)
					{
						mCatInstance.SetActive(true);
					}
					if(mTombstoneInstance != null)
					{
						mTombstoneInstance.SetActive(true);
					}
				}
			}
			
			// Advances the health bar's slide animation. A bar data object without a bar instance
			// only logs an error.
			if (mHPBarData != null) {
				if(mHealthBarInstance != null) {
					mHPBarData.Update(Time.deltaTime, mHPBar, mHealthBarInstance.transform, false);
				}
				else {
					Debug.LogError("mHealthBarInstance is NULL");
				}
			}
			
			if(mUpgradeGO) mUpgradeGO.SetActive(mUpgradeAvailable);
	    }
		
		/// <summary>
		/// Starts a crit unless one is already running. Any normal attack still in progress is cut
		/// short so it cannot block later normal attacks. It returns false when no animation was
		/// started (no instance, obstructed, or previous crit still locked); PerformAction then
		/// deals damage directly.
		/// </summary>
		public bool TriggerCritAttack(ActionID actionID)
		{
			bool attackPerformed = false;
			bool auto = actionID == ActionID.AutoCrit || actionID == ActionID.AutoSuperCrit;
			if(mCritAttackTimer <= 0.0f) 
			{
				if(mNormalAttackTimer > 0.0f) 
				{
					mNormalAttackTimer = 0.0f;
				}
				// Arming the timer before the animation means a refused animation still blocks
				// another crit for the full crit length.
				mCritAttackTimer = mCritAnimDuration;
				if(mCatInstance != null) 
				{
					KoEvents.DispatchEvent("CAT_CRIT", gameObject, mTickerInit.catData, auto);
					if(IsAnimAvailable(cCritAttack)) 
					{
						attackPerformed = TriggerAnim(cCritAttack);
					}
					else 
					{
						Debug.LogError(Name + " does not have a CRIT anim");
						attackPerformed = TriggerAnim(cNormalAttack);
					}
				}
			}
			return attackPerformed;
		}

		/// <summary>
		/// Plays a normal attack only when neither the crit nor the normal timer is running. The
		/// normal timer is set to the animation's length even if the animation itself is refused.
		/// </summary>
		public bool TriggerNormalAttack()
		{
			bool attackPerformed = false;
			if(mCritAttackTimer <= 0.0f && mNormalAttackTimer <= 0.0f) 
			{
				mNormalAttackTimer = mNormalAnimDuration;
				if(mCatInstance != null) 
				{
					KoEvents.DispatchEvent("CAT_ATTACK", gameObject, mTickerInit.catData);
					attackPerformed = TriggerAnim(cNormalAttack);
				}
			}
			return attackPerformed;
		}
		
		/// <summary>
		/// Only Spine cats can be checked, by looking the name up in the skeleton data. Animator
		/// cats always report false with a warning.
		/// </summary>
		private bool IsAnimAvailable(string animName)
		{
			bool available = false;
			if(mAnimator != null) 
			{
				Debug.LogWarning("IsAnimAvailable is not implemented for Animator cats");
				available = false;
			}
			else if(mSkeletonAnim != null) 
			{
				available = null != mSkeletonAnim.state.Data.skeletonData.FindAnimation(animName);
			}
			else 
			{
				Debug.LogErrorFormat("Trying to find anim '{0}' on cat '{1}' without an Animator or SkeletonAnimation", animName, name);
			}
			return available;
		}
		
		/// <summary>
		/// Plays an animation on the cat and returns to Idle afterwards. It returns false only when
		/// the arena is obstructed or a crit lock is running; otherwise it returns true, even if no
		/// animator was found and only an error was logged.
		/// </summary>
		private bool TriggerAnim(string animName)
		{
			if(mCurrentlyObstructed)
			{
				return false;
			}
			if (mLetAnimFinishTimer > 0.0f) 
			{
				return false;
			}
			
			if(mSkeletonAnim != null) 
			{
				float animDuration = SpineTools.CalcAnimDuration(mSkeletonAnim, animName);
				// Only crits set the lock, for their own length plus 0.05 s. Normal attacks and
				// Idle can be replaced at any time.
				switch (animName) {
					case cCritAttack:
						mLetAnimFinishTimer = animDuration + 0.05f;
						break;
					case cNormalAttack:
					case cIdleAnimName:
						break;
					default:
						Debug.LogError("Unhandled case " + animName);
						break;
				}
				// Tweens with ID 83 hold the pending return to Idle. Clearing them first keeps an
				// earlier attack's timer from switching back to Idle in the middle of this one.
				GOTweaker.ClearAllTweaksWithID(mSkeletonAnim.gameObject, 83, true);
				SpineTools.TriggerAnim(mSkeletonAnim.gameObject, animName);
				GOTweaker.TriggerAnimInSeconds(mSkeletonAnim.gameObject, animDuration + 0.05f, cIdleAnimName, true, null, null, 0.0f, false, 83);

				// An overlay registered under the same name is switched on, plays once, and then
				// deactivates itself through a sequence tweened under ID 40.
				if(mOverlayLookup != null)
				{
					UnityEngine.GameObject overlayGO = null;
					if(mOverlayLookup.TryGetValue(animName, out overlayGO))
					{
						overlayGO.SetActive(true);
						// play anim, then deactivate
						GOTweaker.ClearAllTweaksWithID(overlayGO, 40, true)
							.Sequence(40, new List<GOTweaker.GOTweakerUpdate>() {
							new GOTweaker.GOTweakerTriggerAnimInSeconds(overlayGO, 0.0f, animName, false, null, null, 0.0f, true, 0, 40),
							new GOTweaker.GOTweakerDeactivate(overlayGO, 0.0f, 40)});
						
						// A crit hides the normal attack overlay so the two do not play together.
						if(animName == cCritAttack)
						{
							// disable the normal attack overlay
							if(mOverlayLookup.TryGetValue(cNormalAttack, out overlayGO))
							{
								overlayGO.SetActive(false);
							}
						}
					}
				}
			}
			else if(mAnimator != null) 
			{
				if(mAnimator.avatar != null && mAnimator.avatar.isValid) {
					mAnimator.SetTrigger(animName);
				}
				else {
					Debug.LogWarning("invalid avatar on " +gameObject.name);
				}
			}
			else 
			{
				Debug.LogErrorFormat("Trying to trigger anim '{0}' on cat '{1}' without an Animator or SkeletonAnimation", animName, name);
			}
			return true;
		}
		
		/// <summary>
		/// Adds hit effects for one strike. The random spark is skipped on low-end devices.
		/// Lingering electricity also needs a known dog position and a live cleanup list, and is
		/// tracked so it is destroyed when the enemy dies. Recoil is then requested for every
		/// damaged enemy.
		/// </summary>
		private void CreateHitFXOnDog(float destroyInSeconds, bool recoil, bool backgroundFX, bool lingeringElectricity, ActorPosition dogPos)
		{
			string sortLayerName = "Layer04";
			int sortingWithinLayer = 0;
			// The corners are read once and cached statically for every cat; Dispose, OnDestroy
			// and OnScreenFinishedMoving set them back to null so they are measured again.
			if(fourCornersArray == null) {
				// calc corners one time
				fourCornersArray = new Vector3[4];
				RectTransform objToScaleTransform = (RectTransform)CatPosLookup.GetObj(ActorPosition.DogFXArea1);
				objToScaleTransform.GetWorldCorners(fourCornersArray);
			}
			if(!LowEndDeviceManager.instance.isLowEndDevice()) {
				CreateKapow(fourCornersArray, destroyInSeconds, sortLayerName, sortingWithinLayer);
			}
			if(lingeringElectricity && !LowEndDeviceManager.instance.isLowEndDevice() && mCleanUpOnEnemyDeath != null && dogPos != ActorPosition.OffScreen) {
				Transform dogFXAreaTrans = CatPosLookup.GetObj(dogPos);
				GameObject electricGO = CreateLingeringElectricity(destroyInSeconds, dogFXAreaTrans.position, sortLayerName, sortingWithinLayer);
				mCleanUpOnEnemyDeath.Add(electricGO);
			}
			TriggerDogRecoilAnim(recoil, backgroundFX);
		}

		/// <summary>
		/// Returns the world position where it placed a pooled hit spark, or zero when the pool no
		/// longer exists. A positive lifetime sends the spark back to the pool after that many
		/// seconds.
		/// </summary>
		private Vector3 CreateKapow(Vector3[] fourCornersArray, float destroyInSeconds, string sortLayerName, int sortingWithinLayer)
		{
			if(mDogHitFXPool == null) {
				return Vector3.zero;
			}
			// GetWorldCorners gives bottom-left at index 0 and top-right at 2, so these ranges
			// pick a random point inside the rect.
			float hitFXX = UnityEngine.Random.Range(fourCornersArray[0].x, fourCornersArray[2].x);
			float hitFXY = UnityEngine.Random.Range(fourCornersArray[0].y, fourCornersArray[2].y);
			Vector3 fxPos = new Vector3(hitFXX, hitFXY, fourCornersArray[0].z);
			bool created;
			GameObject effectGameObject = mDogHitFXPool.Create(out created);
			effectGameObject.transform.parent = null;
			effectGameObject.transform.localPosition = fxPos;
			effectGameObject.transform.localRotation = Quaternion.identity;
			effectGameObject.SetActive(true);
			if (!string.IsNullOrEmpty(sortLayerName)) 
			{
				UITools.SetSpriteLayer(effectGameObject, sortLayerName, sortingWithinLayer);
			}
			if(destroyInSeconds > 0.0f)
			{
				mDogHitFXPool.RecycleInSeconds(effectGameObject, destroyInSeconds, 79);
			}
			return fxPos;
		}
		
		private void TriggerDogRecoilAnim(bool recoil, bool backgroundFX)
		{
			// On devices rated Low, only crit recoils are played; other devices play both kinds.
			// Every crit recoil also dispatches ENEMY_FLINCH with the dog's ActorID.
			DogController.RecoilType recoilType = recoil ? DogController.RecoilType.Crit : DogController.RecoilType.Normal;
			// low end device won't show normal recoils
			if((KoHardwareCaps.CurrentDevicePerformance != KoHardwareCaps.DevicePerformance.Low) || (KoHardwareCaps.CurrentDevicePerformance == KoHardwareCaps.DevicePerformance.Low && recoilType == DogController.RecoilType.Crit))
			{
				if(mDamagedEnemies != null) 
				{
					for (int i = 0; i < mDamagedEnemies.Count; i++) 
					{
						IDogUI dogUI = mDamagedEnemies[i];
						if(dogUI != null) 
						{
							dogUI.Recoil(recoilType, backgroundFX);
							if(recoilType == DogController.RecoilType.Crit) 
							{
								KoEvents.DispatchEvent("ENEMY_FLINCH", backgroundFX, dogUI.ActorID);
							}
						}
					}
				}
			}
		}
		
		private GameObject CreateLingeringElectricity(float destroyInSeconds, Vector3 fxPos, string sortLayerName, int sortingWithinLayer)
		{
			GameObject electricGO = UnityEngine.GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.DogElectrifiedFX.ToString()), fxPos, Quaternion.identity);
			electricitySpawnCount++;
			// Bit 0 of the counter mirrors X and bit 1 mirrors Y. Count 1 gives (1, -1), 2 gives
			// (-1, 1), 3 gives (1, 1), 4 gives (-1, -1). A Y-flipped effect is raised by 2.5
			// units.
			Vector3 localScale = new Vector3((electricitySpawnCount & 1) == 0 ? -1 : 1, (electricitySpawnCount & 2) == 0 ? -1 : 1, 1);
			if(localScale.y < 0) {
				fxPos.y += 2.5f;
			}
			electricGO.transform.parent = null;
			electricGO.transform.localPosition = fxPos;
			electricGO.transform.localScale = localScale * 0.5f;
			electricGO.transform.localRotation = Quaternion.identity;
			if (!string.IsNullOrEmpty(sortLayerName)) 
			{
				UITools.SetSpriteLayer(electricGO, sortLayerName, sortingWithinLayer);
			}
			// The effect is created inactive and appears after a random 0 to 0.5 s delay. Its
			// lifetime is extended by the same delay so the visible duration stays the same.
			float randomDelay = UnityEngine.Random.Range(0.0f, 0.5f);
			GOTweaker.SetActiveInSeconds(electricGO, randomDelay, true, 3);
			if(destroyInSeconds > 0.0f)
			{
				GOTweaker.DestroyInSeconds(electricGO, destroyInSeconds + randomDelay);
			}
			electricGO.SetActive(false);
			return electricGO;
		}
		
		public double DeadTime { get; set; }
		public double ReviveCost { get; set; }
		
		/// <summary>
		/// Only the x1 mode decides whether the upgrade icon shows: any positive affordable level
		/// count turns it on.
		/// </summary>
		public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled)
		{
			mUpgradeCosts[scaleMode] = cost;
			if(scaleMode == PurchaseScaleMode.x1)
			{
				mUpgradeAvailable = numLevels > 0;
			}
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
		
		public void SetupAbilites(List<CatBonus> bonuses, TickerSave save) {}

		public double OutputAmount { get; set; }
		public double TimeRemaining { get; set; }
		public double NormalDamage { get; set; }
		public double CritDamage { get; set; }
		public double NormalDPS { get; set; }
		public double Timer { get; set; }
		public float AbilityTimePercent { get; set; }
		public int MaxLevel { get; set; }
		public bool HasSlotBonuses { get; set; }
		public string Name { get; set; }
		public string UnlockedLabelText { get; set; }
		public ITickerButtonHandler ButtonHandler { get; set; }
		public float OutputProgress { get; set; }
		
		public void SetUniqueArt(string icon, bool isAbility) {}
		
		public void SetNextBonus(string icon, bool isLast, int nextLevel, int mod) {}
			
		
		public void AbilityNotchCount(List<int> notchList, int max, bool affordable) {}
		
		
		public void AbilityAffordable(bool affordable) {}

		
		public bool IsUpgrade { set {} }
		public bool IsUpgradeAllowed
		{
			get {
				return this._isUpgradeAllowed;
			}
			set {
				_isUpgradeAllowed = value;
			}
		}
		
		public bool IsAllowedToPerformTapAction
		{
			get 
			{
				return this._isAllowedToPerformTapAction;
			}
			set 
			{
				_isAllowedToPerformTapAction = value;
			}
		}
		
		public CatRarity Rarity { get; set; }
		public CatType CatType { get; set; }
		/// <summary>
		/// Changing stars while a tap action is ready rebuilds the badge objects from scratch by
		/// hiding, discarding and re-showing them.
		/// </summary>
		public int Stars {
			get {
				return mStars;					
			}
			set {
				if(mStars != value)
				{
					mStars = value;
					if(mReadyForTapAction) 
					{
						ActivateTapAction(false);
						ClearCritAssets();
						ActivateTapAction(true);
					}
				}
			}
		}
		
		public CatData CurCat { set {} }
		
		public void PresentDuel(System.Action callback) {}

		public void SetWidgetContainer(IWidgetContainerUI widgetContainer) {
			mWidgetContainer = widgetContainer;
		}
		
		/// <summary>
		/// Needs SetWidgetContainer to have been called first, because the container reference is
		/// used without a null check.
		/// </summary>
		public void RemoveFromContainer() {
			mWidgetContainer.Remove(this);
		}
		
		public Dictionary<string, string> ModifierSourceTooltipReplacements { get; set; }

		public bool IsTickerVisible {
			get {
				return true;
			}
		}

		/// <summary>
		/// Prefers the ActorCenterOfMass child found in SetCatInstance, falling back to the
		/// wrapper's own position.
		/// </summary>
		public Vector2 FlatPosition {
			get  {
				return mCenterOfMass ? (Vector2)mCenterOfMass.transform.position : (Vector2)transform.position;
			}
		}
		
		public void DebugSetCatInstance(GameObject go)
		{
			mCatInstance = go;
		}
		
		public void AddUI(ICatUI ui)
		{
			Debug.LogError("CatController is not a compound ICatUI, use CatList");
		}
		
		public void RemoveUI(ICatUI ui)
		{
			Debug.LogError("CatController is not a compound ICatUI, use CatList");
		}
		
		/// <summary>
		/// The user offset is recorded before anything else, so spawns made below already use it.
		/// Nothing happens when the position is unchanged.
		/// </summary>
		public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim)
		{
			mUserOffset = new Vector3(x, y, 0);
			bool showCat = (mDisplayMode == CatController.DisplayMode.Normal || mDisplayMode == CatController.DisplayMode.Silhouette);
			if(actorPos != mCurrPos) 
			{
				// Coming from off screen (or never placed), the cat or tombstone is spawned fresh:
				// the cat when the display mode is Normal or Silhouette, otherwise the tombstone.
				if(mCurrPos == ActorPosition.OffScreen || mCurrPos == ActorPosition.NotSet) 
				{
					mCurrPos = actorPos;
					ActivateCat(showCat);
					ActivateTombstone(!showCat);
				}
				else if(actorPos == ActorPosition.OffScreen) 
				{
					// Leaving the field removes both the cat and the tombstone with their shrink
					// tweens.
					mCurrPos = actorPos;
					ActivateCat(false);
					ActivateTombstone(false);
				}
				else 
				{
					// Moving between two on-field slots reparents the wrapper onto the new slot
					// and re-layers the existing instance; the instance is not recreated.
					mCurrPos = actorPos;
					Transform objToScaleTransform = CatPosLookup.GetObj (mCurrPos);
					if(objToScaleTransform == null)
					{
						Debug.LogError("There is no point of interest defined for " + mCurrPos);
					}
					else
					{
						// Sorting order drops as the slot goes higher: a slot at world y 3.7 gets
						// order 2000 - 3 = 1997.
						int renderOrder = 2000 - (int)objToScaleTransform.position.y;
						string sortingLayerName = CatPosLookup.GetString(mCurrPos);
						gameObject.transform.SetParent(objToScaleTransform, false);
						gameObject.transform.localPosition = Vector3.zero;
						MoveCatInstance(objToScaleTransform, sortingLayerName, renderOrder);
						MoveToUserPosition(mUserOffset.x, mUserOffset.y);
						if(performPortAnim)
						{
							PerformCatSpawnFX(mCatInstance, mCurrPos);
						}
					}
				}
			}
		}

		public ActorPosition ActorPos {
			get {
				return mCurrPos;
			}
		}
		
		/// <summary>
		/// Each change of level, up or down, plays the level-up burst.
		/// </summary>
		public int Level
		{
			get {
				return mLevel;
			}
			set {
				if(value != mLevel) 
				{
					mLevel = value;
					ShowCatLevelUpFX();
				}
			}
		}
		
		
		/// <summary>
		/// Uses instance presence as the current state, so asking for the state the cat is already
		/// in does nothing. Spawning needs a slot transform for the current position.
		/// </summary>
		private void ActivateCat(bool active) 
		{
			bool isActive = mCatInstance != null;
			if(isActive != active) 
			{
				if(active) 
				{
					ICatUI widgetUI = null;
					mInitTrans = CatPosLookup.GetObj (mCurrPos); 
					if(mInitTrans == null)
					{
						Debug.LogError("There is no point of interest defined for " + mCurrPos);
					}
					else
					{
						gameObject.transform.SetParent(mInitTrans, false);
						gameObject.transform.localPosition = Vector3.zero;
						// The cat prefab is instantiated under the wrapper, then scaled, layered
						// and offset. SetCatInstance hooks up its Spine events and trigger
						// timings.
						UnityEngine.GameObject widgetGO = UIPopulator.AddAtPosition<ICatUI, CatController>(mCatPrefab, gameObject.transform, mInitTrans.position, false, out widgetUI);
						int renderOrder = 2000 - (int)mInitTrans.position.y;
						string sortLayerName = CatPosLookup.GetString(mCurrPos);
						SetCatInstance(widgetGO, sortLayerName, renderOrder);
						MoveToUserPosition(mUserOffset.x, mUserOffset.y);
						PerformCatSpawnFX(widgetGO, mCurrPos);
					}
				}
				else 
				{
					// Removal shrinks the cat to 0.02 over 0.7 s and destroys it after 2 s.
					// Attached pooled objects are handed back first so they are not destroyed with
					// it.
					GOTweaker.GrowScale(mCatInstance, mCombinedCatScale * UnityEngine.Vector3.one, UnityEngine.Vector3.one * 0.02f, 0.7f, 4);
					GOTweaker.DestroyInSeconds(mCatInstance, 2.0f);
					RemoveAttachments();
					mCatInstance = null; 
					mAnimator = null;
				}
			}
		}

		private void RemoveAttachment(UnityEngine.GameObject go) {
			mAttachedGOs.Remove(go);
		}
		
		/// <summary>
		/// Returns each attached object to the pool it came from (health bar, buff glow, level-up
		/// burst or buff arrow) and reparents it to the wrapper's parent, so destroying the cat
		/// instance does not take pooled objects with it.
		/// </summary>
		private void RemoveAttachments() {
			for (int i = 0; i < mAttachedGOs.Count; i++) {
				GameObject go = mAttachedGOs[i];
				if(go != null) {
					if(go == mHealthBarInstance) {
						mHealthBarPool.Recycle(mHealthBarInstance);
						mHealthBarInstance = null;
						mHPBarData = null;
						mHPBar = null;
					}
					else if(go == mBuffFXGO) {
						mBuffFXPool.Recycle(mBuffFXGO);
						mBuffFXGO = null;
					}
					else if(mCatLevelUpFXGOs.Contains(go)) {
						mCatLevelUpFXGOPool.Recycle(go);
						mCatLevelUpFXGOs.Remove(go);
					}
					else if(mCurrentlyBuffedBy != null && mCurrentlyBuffedBy.Count > 0) {
						// Only the first arrow matching this object is removed, and the loop stops
						// right after the removal.
						Dictionary<uint, UnityEngine.GameObject>.KeyCollection keys = mCurrentlyBuffedBy.Keys;
						foreach (uint key in keys) {
							UnityEngine.GameObject val = mCurrentlyBuffedBy[key];
							if(val == go) {
								mCurrentlyBuffedBy.Remove(key);
								mBuffArrowFXPool.Recycle(val);
								break;
							}
						}
					}
					go.transform.SetParent(gameObject.transform.parent, true);
				}
			}
			mAttachedGOs.Clear();
		}

		private void AddAttachment(UnityEngine.GameObject go) {
			mAttachedGOs.Add(go);
		}

		/// <summary>
		/// Works like ActivateCat, but for tombstones. It loads the flying or grounded prefab from
		/// the current display mode and throws for any mode that is not a tombstone.
		/// </summary>
		private void ActivateTombstone(bool active) 
		{
			bool isActive = mTombstoneInstance != null;
			if(isActive != active) 
			{
				if(active) 
				{
					ICatUI widgetUI = null;
					mInitTrans = CatPosLookup.GetObj (mCurrPos); 
					if(mInitTrans == null)
					{
						Debug.LogError("There is no point of interest defined for " + mCurrPos);
					}
					else
					{
						gameObject.transform.SetParent(mInitTrans, false);
						gameObject.transform.localPosition = Vector3.zero;
						UnityEngine.GameObject tombstonePrefab = null;
						switch(mDisplayMode)
						{
							case CatController.DisplayMode.FlyingTombstone:
								tombstonePrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.FlyingTombstone.ToString());
								break;
							case CatController.DisplayMode.GroundedTombstone:
								tombstonePrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.GroundedTombstone.ToString());
								break;
							default:
								throw new System.NotImplementedException("Unexpected case " + mDisplayMode);
						}
						UnityEngine.GameObject tombstoneGO = UIPopulator.AddAtPosition<ICatUI, CatController>(tombstonePrefab, gameObject.transform, gameObject.transform.position, false, out widgetUI);
						string sortLayerName = CatPosLookup.GetString(mCurrPos);
						// Tombstones get a fixed sorting order of 2002 instead of the height-based
						// order cats get.
						SetTombstoneInstance(tombstoneGO, sortLayerName, 2002);
						MoveToUserPosition(mUserOffset.x, mUserOffset.y);
						PerformCatSpawnFX(tombstoneGO, mCurrPos);
					}
				}
				else 
				{
					// Removal mirrors ActivateCat: shrink to 0.02 over 0.7 s, then destroy after 2
					// s.
					GOTweaker.GrowScale(mTombstoneInstance, mCombinedTombstoneScale * UnityEngine.Vector3.one, UnityEngine.Vector3.one * 0.02f, 0.7f, 5);
					GOTweaker.DestroyInSeconds(mTombstoneInstance, 2.0f);
					mTombstoneInstance = null;
				}
			}
		}

		/// <summary>
		/// Plays the despawn shrink and ends any drag in progress, so the ghost copy does not
		/// outlive the portal.
		/// </summary>
		private void PortalOut(EventParamsInfo epi)
		{
			PerformCatSpawnFX(mCatInstance, mCurrPos, true);
			PerformStopDrag();
		}
		
		private void PortalIn(EventParamsInfo epi)
		{
			PerformCatSpawnFX(mCatInstance, mCurrPos);
		}
		
		private void ReversePortalIn(EventParamsInfo epi)
		{
			PerformCatSpawnFX(mCatInstance, mCurrPos, false, true);
		}

		/// <summary>
		/// Every cat listens for CAT_DRAG_FINISHED, so one drag ending schedules every cat's buff
		/// glow to switch off after the configured delay.
		/// </summary>
		private void OnCatDragFinished(EventParamsInfo epi)
		{
			float secondsDelayForNearbyCatFX = KoSingletonManager<StaticVariables>.Get.GetFloat("SecondsDelayForNearbyCatFX");
			ShutOffCloseCatFX(secondsDelayForNearbyCatFX);
		}

		/// <summary>
		/// Drops the shared corner cache because the hit rect has moved, and re-checks which way
		/// the cat faces.
		/// </summary>
		private void OnScreenFinishedMoving(EventParamsInfo epi)
		{
			// clear corners
			fourCornersArray = null;
			CheckCatFacingDirection();
		}

		private void ShutOffCloseCatFX(float seconds)
		{
			mShutOffBuffFXTimer = seconds;
		}
		
		/// <summary>
		/// Always dispatches FIELD_PORTAL, but adds the portal effect and scale tween only for
		/// on-field positions. Despawn shrinks from full size to 10%; spawn grows from 10% to full
		/// over 0.4 s.
		/// </summary>
		private void PerformCatSpawnFX(UnityEngine.GameObject catGO, ActorPosition actorPos, bool despawn = false, bool useLastScale = false)
		{
			KoEvents.DispatchEvent("FIELD_PORTAL");
			if(actorPos == ActorPosition.OffScreen)
			{
				return;
			}
			
			GameObject newFX = UIPopulator.CreateAndForget(PrefabID.CatSpawnFX, transform.position, actorPos, 3f, true, "Effects", 0);
			// Animation speed grows with the position's integer value: a value of 21 gives 0.8 +
			// 0.4 × 20 / 40 = 1.0, and values 1 to 41 span 0.8 to 1.2.
			float animMod = 0.8f + 0.4f * (((int)actorPos - 1) / 40f);
			GOTweaker.SetAnimSpeed(newFX, animMod);
			
			float scaleGrowSpeed = .4f;
			
			switch (mDisplayMode) {
				case CatController.DisplayMode.None:
				case CatController.DisplayMode.Normal:
				case CatController.DisplayMode.Silhouette:
					PortScaleGO(catGO, despawn, mCombinedCatScale, scaleGrowSpeed);
					break;
				case CatController.DisplayMode.FlyingTombstone:
				case CatController.DisplayMode.GroundedTombstone:
					PortScaleGO(mTombstoneInstance, despawn, mCombinedTombstoneScale, scaleGrowSpeed);
					break;
				default:
					throw new System.NotImplementedException("Unhandled case " + mDisplayMode);
			}
		}

		private Vector3 CalcCatScale()
		{
			Vector3 catScale = UnityEngine.Vector3.one * mCombinedCatScale;
			return catScale;
		}

		/// <summary>
		/// Scales between 10% and 100% of the given size; despawn runs the tween in reverse. A null
		/// target only logs an error.
		/// </summary>
		private void PortScaleGO(GameObject go, bool despawn, float scale, float scaleGrowSpeed)
		{
			if(go != null) 
			{
				Vector3 setScale = scale * UnityEngine.Vector3.one;
				if(despawn) 
				{
					GOTweaker.GrowScale(go, setScale, setScale * 0.1f, scaleGrowSpeed, 6);
				}
				else 
				{
					GOTweaker.GrowScale(go, setScale * 0.1f, setScale, scaleGrowSpeed, 6);				
				}
			}
			else 
			{
				Debug.LogError("GO is NULL");
			}
		}
	
		/// <summary>
		/// Takes ownership of a freshly spawned tombstone: sets its layer, computes its combined
		/// scale from catScale and the prefab's own Y scale, and parents it under the wrapper.
		/// Flying tombstones get two vertical oscillation tweens of amplitude 0.1, one with a
		/// random 3 to 4 factor.
		/// </summary>
		public void SetTombstoneInstance(UnityEngine.GameObject go, string sortingLayerName, int sortingWithinLayer)
		{
			mTombstoneInstance = go;
			mSortingLayerName = sortingLayerName;
			mSortingWithinLayer = sortingWithinLayer;
			UITools.SetSpriteLayer(go, sortingLayerName, sortingWithinLayer);
			mCombinedTombstoneScale = catScale * go.transform.localScale.y;
			go.transform.localScale = UnityEngine.Vector3.one * mCombinedTombstoneScale;
			go.transform.SetParent(gameObject.transform, true);
			switch(mDisplayMode)
			{
				case CatController.DisplayMode.None:
				case CatController.DisplayMode.Normal:
				case CatController.DisplayMode.Silhouette:
					Debug.LogError("Display mode should not be " + mDisplayMode);
					break;
				case CatController.DisplayMode.FlyingTombstone:
					float oscillatePeriod = 86400f;
					float oscillateAmp = .1f;
					float randFloat = UnityEngine.Random.Range(3f, 4f);
					GOTweaker.Oscillate(go, oscillatePeriod * randFloat, 0, oscillatePeriod, UnityEngine.Vector3.zero, UnityEngine.Vector3.up * oscillateAmp, true, 7);
					GOTweaker.Oscillate(go, oscillatePeriod * 8, 0, oscillatePeriod, UnityEngine.Vector3.zero, UnityEngine.Vector3.up * oscillateAmp, false, 7);
					break;
				case CatController.DisplayMode.GroundedTombstone:
					// nothing special for this type
					break;
				default:
					throw new System.NotImplementedException("Unhandled case " + mDisplayMode);
			}
		}

		/// <summary>
		/// Keeps every overlay one sorting step above the cat, at the same scale and position. It
		/// is called whenever the cat moves or changes layer.
		/// </summary>
		private void MoveOverlays()
		{
			if(mOverlayLookup != null && mOverlayLookup.Count > 0)
			{
				List<UnityEngine.GameObject> overlayGOList = new List<UnityEngine.GameObject>(mOverlayLookup.Values);
				for (int i = 0; i < overlayGOList.Count; i++) 
				{
					UnityEngine.GameObject overlayGO = overlayGOList[i];
					UITools.SetSpriteLayer(overlayGO, mSortingLayerName, mSortingWithinLayer + 1);
					overlayGO.transform.localScale = UnityEngine.Vector3.one * mCombinedCatScale;
					overlayGO.transform.position = mCatInstance.transform.position;
					overlayGO.transform.SetParent(gameObject.transform, true);
				}
			}
		}
		
		/// <summary>
		/// Adopts a spawned cat object. It sets layering and combined scale, finds its Animator or
		/// SkeletonAnimation, and for Spine cats reads strike timings, subscribes to events and
		/// sizes the damage-number slots. It then applies the silhouette tint when that mode is
		/// active.
		/// </summary>
		public void SetCatInstance(UnityEngine.GameObject go, string sortingLayerName, int sortingWithinLayer)
		{
			if(mNumTriggers == null)
			{
				mNumTriggers = new Dictionary<ActionID, int>();
			}
			mCatInstance = go;
			mSortingLayerName = sortingLayerName;
			mSortingWithinLayer = sortingWithinLayer;
			UITools.SetSpriteLayer(mCatInstance, sortingLayerName, sortingWithinLayer);
			// The cat data's own catScale is applied only when a TickerInit has already been set;
			// otherwise it counts as 1.
			mCombinedCatScale = catScale * mCatInstance.transform.localScale.y * (mTickerInit == null ? 1 : mTickerInit.catData.catScale);
			mCatInstance.transform.localScale = UnityEngine.Vector3.one * mCombinedCatScale;
			mCatInstance.transform.SetParent(gameObject.transform, true);
			MoveOverlays();
			
			// Only the first Animator and the first SkeletonAnimation found are used as the cat's
			// animators.
			Animator[] animArray = mCatInstance.GetComponentsInChildren<Animator>(true);
			if(animArray.Length > 0)
			{
				mAnimator = animArray[0];
			}
			SkeletonAnimation[] skelAnimArray = mCatInstance.GetComponentsInChildren<SkeletonAnimation>(true);
			if(skelAnimArray.Length > 0) 
			{
				mSkeletonAnim = skelAnimArray[0];
				if(SpineTools.HasAnimation(mSkeletonAnim, cIdleAnimName)) 
				{
					mSkeletonAnim.state.SetAnimation(0, cIdleAnimName, true);
				}
				else 
				{
					Debug.LogErrorFormat("{0} does not have a {1} animation", go.name, cIdleAnimName);
				}
				// Strike events are taken from every skeleton under the cat, not only the one
				// being animated.
				for (int i = 0; i < skelAnimArray.Length; i++) 
				{
					Spine.AnimationState animState = skelAnimArray[i].state;
					animState.Event += OnSpineEvent;
				}

				// Strike times are the offsets of the Strike event inside each attack animation. A
				// missing list counts as zero strikes.
				mCritAttackTriggerTimes = SpineTools.ExtractTriggerTimesFromAnim(mSkeletonAnim, cCritAttack, cStrikeTrigger);
				mNormalAttackTriggerTimes = SpineTools.ExtractTriggerTimesFromAnim(mSkeletonAnim, cNormalAttack, cStrikeTrigger);
				
				int numCritAttackTriggerTimes = mCritAttackTriggerTimes != null ? mCritAttackTriggerTimes.Count : 0;
				int numNormalAttackTriggerTimes = mNormalAttackTriggerTimes != null ? mNormalAttackTriggerTimes.Count : 0;
				
				// FirstStrike copies the normal attack count. MissTimedAttackInput is -1 so the
				// zero-trigger failsafe never treats it as an attack.
				mNumTriggers[ActionID.Crit] = numCritAttackTriggerTimes;
				mNumTriggers[ActionID.NormalAttack] = mNumTriggers[ActionID.FirstStrike] = numNormalAttackTriggerTimes;
				mNumTriggers[ActionID.MissTimedAttackInput] = -1;
				
				if(numNormalAttackTriggerTimes == 0) 
				{
					Debug.LogErrorFormat("There are no '{0}' triggers in the '{1}' anim for '{2}'", cStrikeTrigger, cNormalAttack, mActorID);
				}
				if(numCritAttackTriggerTimes == 0) 
				{
					Debug.LogErrorFormat("There are no '{0}' triggers in the '{1}' anim for '{2}'", cStrikeTrigger, cCritAttack, mActorID);
				}
				SetUpDamageTrigger(mTriggerDamage);
				mSkeletonAnim.state.End += OnAnimEnd;

				mCritAnimDuration = SpineTools.CalcAnimDuration(mSkeletonAnim, cCritAttack);
				mNormalAnimDuration = SpineTools.CalcAnimDuration(mSkeletonAnim, cNormalAttack);
				
				// For example, 3 crit strikes and 2 normal strikes give 3 damage-number slots.
				int maxTriggerCount = mNumTriggers[ActionID.Crit];
				maxTriggerCount = Mathf.Max(maxTriggerCount, mNumTriggers[ActionID.NormalAttack]);
				mDamageInfos = new DamageNumberInfo[maxTriggerCount];
			}
			
			// Logs when neither kind of animator is present exactly once.
			if(animArray.Length != 1 && skelAnimArray.Length != 1)
			{
				Debug.LogError(string.Format("Was expecting {0} to have 1 Animator or 1 SkeletonAnimation but it has {1} animators, {2} SkeletonAnimations", mCatInstance.name, animArray.Length, skelAnimArray.Length));
			}
			
			switch (mDisplayMode) {
				case CatController.DisplayMode.None:
					Debug.LogError("Display mode should not be " + mDisplayMode);
					break;
				case CatController.DisplayMode.FlyingTombstone:
				case CatController.DisplayMode.GroundedTombstone:
				    break;
				case CatController.DisplayMode.Silhouette:
					if(TryTweakPriority(tweakPriority_CatSilhouette, 0.2f)) 
					{
						GOTweaker.LerpColour(mCatInstance, 0.2f, UnityEngine.Color.white, UnityEngine.Color.black, GOTweaker.ColorSetterMode.ColorOnly, 1u, 8);
					}
					break;
				case CatController.DisplayMode.Normal:
					break;
				default:
					throw new System.NotImplementedException("Unhandled case " + mDisplayMode);
			}
			mCenterOfMass = GetComponentInChildren<ActorCenterOfMass>();
		}
		
		/// <summary>
		/// Handles Spine animation events. Only Strike is handled: for an attacking action it
		/// spawns hit effects on every damaged enemy (skipped on low-end devices). Auto and super
		/// crits are treated as plain crits here.
		/// </summary>
		void OnSpineEvent (Spine.AnimationState state, int trackIndex, Spine.Event e) 
		{
			if(!gameObject || !gameObject.transform) //if the battle cat is no longer here, but this still tried to fire, OUTTA HERE!!!
			{
				return;
			}
			
			if(e.Data.name == CatController.cStrikeTrigger) 
			{
				if(mTriggerDamage != null)
				{
					switch(mLastActionPerformed) {
						case ActionID.Crit:
						case ActionID.AutoCrit:
						case ActionID.SuperCrit:
						case ActionID.AutoSuperCrit:
						case ActionID.FirstStrike:
						case ActionID.NormalAttack:
									ActionID actionID = mLastActionPerformed;
									if(actionID == ActionID.AutoSuperCrit || actionID == ActionID.AutoCrit || actionID == ActionID.SuperCrit) 
									{
										actionID = ActionID.Crit;
									}
									bool firstTrigger = mTriggerIndex == 0;									
									// Recoil needs both a crit action and a crit timer that is
									// still running.
									bool recoil = mCritAttackTimer > 0.0f && actionID == ActionID.Crit;
									bool withElectricity = firstTrigger && mDamageType == DamageType.Electricity;
									
									if(LowEndDeviceManager.instance.isLowEndDevice() == false && mDamagedEnemies != null)
									{
										for (int i = 0; i < mDamagedEnemies.Count; i++)
										{
											CreateHitFXOnDog(1, recoil, false, withElectricity, mDamagedEnemies[i].ActorPos);
										}
									}
							break;
						case ActionID.ZeroDamageAttack:
							break;
						case ActionID.MissTimedAttackInput:
						case ActionID.HoldReadyForCrit:
							Debug.LogError("mLastActionPerformed should not be " + mLastActionPerformed);
							break;
						default:
							throw new System.NotImplementedException("unknown cast " + mLastActionPerformed);
					}
				}
			}
			else
			{
				Debug.LogWarningFormat("Unhandled OnSpineEvent: eventName={0}, e={1}", e.Data.name, e);
			}
		}
		
		/// <summary>
		/// If a crit or super crit animation ends before its timer runs out, the timer is cleared
		/// early and the action-complete callback fires with the performed action.
		/// </summary>
		private void OnAnimEnd(Spine.AnimationState state, int trackIndex)
		{
			if(mCritAttackTimer < mCritAnimDuration && mCritAttackTimer > 0.0f)
			{
				if(mLastActionPerformed == ActionID.Crit || mLastActionPerformed == ActionID.SuperCrit) 
				{
					mCritAttackTimer = 0.0f;
					if(mActionComplete != null) 
					{
						mActionComplete.Trigger(mLastActionPerformed);
					}
				}
			}
		}
		
		/// <summary>
		/// Re-layers the existing cat for a new slot and resets its local position and scale. The
		/// upgrade icon goes to order 0 on the same layer.
		/// </summary>
		public void MoveCatInstance(Transform newTrans, string sortingLayerName, int sortingWithinLayer) 
		{
			mSortingLayerName = sortingLayerName;
			mSortingWithinLayer = sortingWithinLayer;
			if(mUpgradeGO != null)
			{
				UITools.SetSpriteLayer(mUpgradeGO, mSortingLayerName, 0);
			}
			UITools.SetSpriteLayer(mCatInstance, sortingLayerName, sortingWithinLayer);
			mCatInstance.transform.localScale = UnityEngine.Vector3.one * mCombinedCatScale;
			mCatInstance.transform.localPosition = Vector3.zero;
			MoveOverlays();
		}

		/// <param name='wrapperName'>The gameobject will get this name.</param>
		/// <param name='blockPrefab'>The animation prefab.</param>
		/// <param name='parentTransform'>The point of interest for lowest left corner of the cat wrapper... OR to which the parent to.</param>
		public static UnityEngine.GameObject CreateGOWrapper(string wrapperName, UnityEngine.GameObject blockPrefab, Transform parentTransform, ActorID actorID)
		{
			UnityEngine.GameObject spriteWrapper = new UnityEngine.GameObject();
			spriteWrapper.name = wrapperName;
			spriteWrapper.transform.SetParent(parentTransform, false);
			spriteWrapper.transform.localPosition = Vector3.zero;
			spriteWrapper.transform.localScale = UnityEngine.Vector3.one;
			// The prefab is stored but not spawned here; its presence alone makes IsReady true.
			// The dialogue tag combines InCombat with the actor ID.
			CatController sw = spriteWrapper.AddComponent<CatController>();
			sw.mCatPrefab = blockPrefab;
			sw.mActorID = actorID;
			KoDialogueTag.AddDialogueTag(sw.gameObject, "InCombat" + actorID.ToString());
			return spriteWrapper;
		}
		
		/// <summary>
		/// A tap action needs a live cat, no duel, no crit still running, and the external
		/// permission flag.
		/// </summary>
		public bool AllowedToPerformTapAction()
		{
			return (!mIsDead && !mIsInDuel && mCritAttackTimer <= 0.0f && IsAllowedToPerformTapAction);
		}
		
		/// <summary>
		/// Selection goes through the button handler, but is blocked while any dialogue runs, and
		/// after a TrappedCat1 dialogue until its final dialogue has completed.
		/// </summary>
		public void PerformSelect()
		{
			if(ButtonHandler != null)
			{
				if(KoSingletonManager<KoDialogueManager>.Exists)
				{
					CatDialogueManager cdm = CatDialogueManager.Get;
					if(cdm.IsDialogueRunning)
					{
						return;
					}
					else if(cdm.LastCompletedDialogue != null && cdm.LastCompletedDialogue.family == "TrappedCat1" && cdm.LastCompletedDialogue.id != "dialogue_trapped_cat_final")
					{
						return;
					}
				}
				ButtonHandler.ClickToSelect();
			}
		}

		/// <summary>
		/// A tap only reaches the handler when the cat is allowed to act and the arena is not
		/// covered by UI.
		/// </summary>
		public void PerformTapAction()
		{
			if(ButtonHandler != null)
			{
				if(AllowedToPerformTapAction())
				{
					if(!KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed()) 
					{
						ButtonHandler.ClickForTapAction();
					}
				}
			}
		}
		
		/// <summary>
		/// Desaturates the cat's mesh material and restores it one second later through a delayed
		/// action on the cat instance.
		/// </summary>
		public void TurnGreyForASecond()
		{
			MeshRenderer meshRend = mCatInstance.GetComponentInChildren<MeshRenderer>();
			SpineTools.SaturateSkeletonMaterial(meshRend, false);
			GOTweaker.PerformActionInSeconds(mCatInstance, 1f, 0, (go) => {
				SpineTools.SaturateSkeletonMaterial(meshRend, true);
			});
		}
		
		public bool IsInDuel {
			get {
				return mIsInDuel;
			}
			set {
				mIsInDuel = value;
			}
		}
		
		/// <summary>
		/// Re-applies when either the flag or the resulting mode differs, so a cat already dead but
		/// shown in the wrong mode is corrected. Dying lerps the cat to black and reviving back to
		/// white, each under its own priority.
		/// </summary>
		public bool IsDead {
			set {
				CatController.DisplayMode newDisplayMode = value ? mDisplayModeWhenDead : CatController.DisplayMode.Normal;
				if(mIsDead != value || mDisplayMode != newDisplayMode) {
					mIsDead = value;
					SetNewDisplayMode(newDisplayMode);
					if(mIsDead) {
						if(mCatInstance != null && TryTweakPriority(tweakPriority_DeadOn, 0.2f)) 
						{
							GOTweaker.LerpColour(mCatInstance, 0.2f, Color.white, Color.black, GOTweaker.ColorSetterMode.ColorOnly, 8u, 9);
						}
					}
					else if(mCatInstance != null && TryTweakPriority(tweakPriority_DeadOff, 0.2f)) 
					{
						GOTweaker.LerpColour(mCatInstance, 0.2f, Color.black, Color.white, GOTweaker.ColorSetterMode.ColorOnly, 8u, 9);
					}
				}
			}
		}
		
		/// <summary>
		/// Chooses the transition by the current mode's family: leaving a tombstone state spawns
		/// the cat, leaving a cat state spawns the tombstone. Modes inside the same family only
		/// update the field.
		/// </summary>
		public void SetNewDisplayMode(CatController.DisplayMode newDisplayMode)
		{
			if (newDisplayMode != mDisplayMode) {
				switch(mDisplayMode) {
					case CatController.DisplayMode.None:
					case CatController.DisplayMode.FlyingTombstone:
					case CatController.DisplayMode.GroundedTombstone:
						SetNewDisplayModeFromTombStone(newDisplayMode);
						break;
					case CatController.DisplayMode.Normal:
					case CatController.DisplayMode.Silhouette:
						SetNewDisplayModeFromCat(newDisplayMode);
						break;
					default:
						throw new System.NotImplementedException("unhandled cast " + mDisplayMode);
				}
			}
		}
		
		public void SetNewDisplayModeFromTombStone(CatController.DisplayMode newDisplayMode)
		{
			mDisplayMode = newDisplayMode;
			switch(newDisplayMode) {
				case CatController.DisplayMode.None:
				case CatController.DisplayMode.FlyingTombstone:
				case CatController.DisplayMode.GroundedTombstone:
					// do nothing
					break;
				case CatController.DisplayMode.Normal:
				case CatController.DisplayMode.Silhouette:
					ActivateTombstone(false);
					ActivateCat(true);
					break;
				default:
					throw new System.NotImplementedException("unhandled cast " + mDisplayMode);
			}
		}
		
		public void SetNewDisplayModeFromCat(CatController.DisplayMode newDisplayMode)
		{
			mDisplayMode = newDisplayMode;
			switch(newDisplayMode) {
				case CatController.DisplayMode.FlyingTombstone:
				case CatController.DisplayMode.GroundedTombstone:
					ActivateCat(false);
					ActivateTombstone(true);
					break;
				case CatController.DisplayMode.None:
				case CatController.DisplayMode.Normal:
				case CatController.DisplayMode.Silhouette:
					// do nothing
					break;
				default:
					throw new System.NotImplementedException("unhandled cast " + mDisplayMode);
			}
		}
		
		/// <summary>
		/// Also re-runs when the badge state disagrees with the flag. While the UI is disabled or
		/// time is stopped the flag is left unchanged, so a later set can still apply it.
		/// </summary>
		public bool ReadyForTapAction { 
			get {
				return mReadyForTapAction;
			}
			set 
			{
				if(mReadyForTapAction != value || mReadyForTapAction != mTapActionIconActive) 
				{
					if(KoSingletonManager<GlobalUI>.Get == null || !KoSingletonManager<GlobalUI>.Get.IsUIDisabledOrTimeStopped)
					{
						mReadyForTapAction = value;
						ActivateTapAction(mReadyForTapAction);
					}
				}
			}
		}
		
		public void PerformZeroAttacks()
		{
			// these get triggered if the dog is dead and also when a tutorial begins
			mLastActionPerformed = ActionID.ZeroDamageAttack;
		}
		
		/// <summary>
		/// Deals damage without waiting for Spine events when forced (the attack animation was
		/// refused) or when the attack has no Strike events. Auto and super crits have no entry in
		/// mNumTriggers, so they are never treated as having zero strikes.
		/// </summary>
		public void FailSafeDamageIfNoTriggersOrAnimSkipped(ActionID action, bool forceDamage)
		{
			if(forceDamage)
			{
				mTriggerDamage.Trigger(action, 0, 1);
			}
			else
			{
				switch(action) {
					case ActionID.Crit:
					case ActionID.AutoCrit:
					case ActionID.SuperCrit:
					case ActionID.AutoSuperCrit:
					case ActionID.FirstStrike:
					case ActionID.NormalAttack:
						if(mNumTriggers.ContainsKey(action) && mNumTriggers[action] == 0)
						{
							mTriggerDamage.Trigger(action, 0, 1);
							Debug.LogWarningFormat("Performing damage now as there a no {0} anim triggers for {1}", action, mActorID);
						}
						break;
					default:
						throw new System.NotImplementedException("Unknown case " + action);
				}
			}
		}
		
		/// <summary>
		/// Every crit-style action, including FirstStrike, uses the crit strike times because those
		/// actions play the crit animation; only NormalAttack uses the normal ones.
		/// </summary>
		public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
		{
			mTriggerDamage = damageTrigger;
			if(mTriggerDamage != null) {
				mTriggerDamage.SetTriggerTimings(ActionID.AutoCrit, mCritAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.AutoSuperCrit, mCritAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.Crit, mCritAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.FirstStrike, mCritAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.SuperCrit, mCritAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.NormalAttack, mNormalAttackTriggerTimes);
			}
		}
		
		/// <summary>
		/// Entry point for combat actions. Attacks record the action and reset the strike index
		/// before animating, and a refused animation falls back to direct damage. The other actions
		/// only play colour, scale and shake tweens when the priority allows.
		/// </summary>
		public void PerformAction(ActionID action, ITriggerDamage damageTrigger, IActionComplete actionComplete)
		{
			if(damageTrigger != null) 
			{
				mTriggerDamage = damageTrigger;
			}
						
			mActionComplete = actionComplete;
			switch(action) {
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.FirstStrike:
					mLastActionPerformed = action;
					mTriggerIndex = 0;
					// The grow-and-pulse tint (green for FirstStrike, cyan otherwise) is
					// decoration only; the attack below runs whether or not it was allowed.
					if(mCatInstance != null && !mCurrentlyObstructed) 
					{
                        if (TryTweakPriority(tweakPriority_CatCrit, 0.26f))
                        {
                            GOTweaker.GrowScale(mCatInstance, UnityEngine.Vector3.one * mCombinedCatScale * 0.9f, UnityEngine.Vector3.one * mCombinedCatScale, 0.8f, tweakPriority_MissTimedAttack).PulseColour(0.25f, action == ActionID.FirstStrike ? UnityEngine.Color.green : UnityEngine.Color.cyan, GOTweaker.ColorSetterMode.ColorOnly, 8u, tweakPriority_MissTimedAttack);
                        }
					}
					bool attackSuccess = TriggerCritAttack(action);
					FailSafeDamageIfNoTriggersOrAnimSkipped(action, !attackSuccess);
					break;
				case ActionID.NormalAttack:
					mLastActionPerformed = action;
					mTriggerIndex = 0;
					attackSuccess = TriggerNormalAttack();
					FailSafeDamageIfNoTriggersOrAnimSkipped(action, !attackSuccess);
					break;
				// A missed timing input flashes the cat red and shakes it 5 units sideways.
				case ActionID.MissTimedAttackInput:
					if(!mCurrentlyObstructed) 
					{
						if(TryTweakPriority(tweakPriority_MissTimedAttack, 0.26f))
						{
							GOTweaker.PulseColour(mCatInstance, 0.25f, UnityEngine.Color.red, GOTweaker.ColorSetterMode.ColorOnly, 8u, 11).Oscillate(0.15f, 0, 2, UnityEngine.Vector3.zero, new UnityEngine.Vector3(5f, 0f, 0f), false, 11);
							GOTweaker.Move(mCatInstance, Vector3.zero, new Vector3(-5f, 0, 0), 0.01f, false, true, GOTweaker.MoveStyle.Linear, "MissTimed", 11);
						}
					}
					break;

				// Holding for a crit hides the tap badges first, then pulses the cat unless the
				// arena is covered.
				case ActionID.HoldReadyForCrit:
					if(mCatInstance != null) 
					{
						ActivateTapAction(false);
						if(!mCurrentlyObstructed)
						{
							if(TryTweakPriority(CatController.tweakPriority_HoldReadyForCrit, 0.26f)) {
								GOTweaker.GrowScale(mCatInstance, UnityEngine.Vector3.one * mCombinedCatScale * 0.9f, UnityEngine.Vector3.one * mCombinedCatScale, 0.8f, tweakPriority_CatBuffOn).PulseColour(0.25f, action == ActionID.FirstStrike ? UnityEngine.Color.green : UnityEngine.Color.cyan, GOTweaker.ColorSetterMode.ColorOnly, 8u, tweakPriority_CatBuffOn);
							}
						}
					}
					break;

				case ActionID.ZeroDamageAttack:
					mLastActionPerformed = action;
					break;

				case ActionID.SmallDamageShake:
					if(mCatInstance != null && !mCurrentlyObstructed && TryTweakPriority(tweakPriority_SmallDamageShake, 0.26f)) {
						float smallDamageShakeAmount = 10f;
						GOTweaker.PulseColour(mCatInstance, 0.25f, UnityEngine.Color.red, GOTweaker.ColorSetterMode.ColorOnly, 8u, tweakPriority_CatBuffOff).Oscillate(0.15f, 0, 2, UnityEngine.Vector3.zero, new UnityEngine.Vector3(smallDamageShakeAmount, 0f, 0f), false, tweakPriority_CatBuffOff);
						GOTweaker.Move(mCatInstance, Vector3.zero, new Vector3(-smallDamageShakeAmount, 0, 0), 0.01f, true, true, GOTweaker.MoveStyle.Linear, "SmallDMG", tweakPriority_CatBuffOff);
					}
					break;

				case ActionID.LargeDamageShake:
					if(mCatInstance != null && !mCurrentlyObstructed && TryTweakPriority(tweakPriority_LargeDamageShake, 0.26f)) {
						float largeDamageShakeAmount = 10f;
						GOTweaker.PulseColour(mCatInstance, 0.25f, UnityEngine.Color.red, GOTweaker.ColorSetterMode.ColorOnly, 8u, tweakPriority_CatSilhouette).Oscillate(0.30f, 0, 4, UnityEngine.Vector3.zero, new UnityEngine.Vector3(largeDamageShakeAmount, 0f, 0f), false, tweakPriority_CatSilhouette);
						GOTweaker.Move(mCatInstance, Vector3.zero, new Vector3(-largeDamageShakeAmount, 0, 0), 0.01f, true, true, GOTweaker.MoveStyle.Linear, "LargeDMG", tweakPriority_CatSilhouette);
					}
					break;

				// Receiving health pulses green and grows the cat to 1.2× over half a second, then
				// shrinks it back after a one-second delay.
				case ActionID.ReceiveHealth:
					if(mCatInstance != null) 
					{
						float animDuration = 1f;
						if(!mCurrentlyObstructed && TryTweakPriority(tweakPriority_ReceiveHealth, animDuration + 0.01f)) 
						{
							Vector3 startScale = mCombinedCatScale * UnityEngine.Vector3.one;
							Vector3 endScale = startScale * 1.2f;
							
							GOTweaker.PulseColour(mCatInstance, animDuration, UnityEngine.Color.green, GOTweaker.ColorSetterMode.ColorOnly, 8u, 15).MoveScale(startScale, endScale, animDuration * 0.5f, GOTweaker.MoveStyle.AccAndDec, 15);
							GOTweaker.StartLater(mCatInstance, animDuration, new GOTweaker.GOTweakerMoveScale(mCatInstance, endScale, startScale, animDuration * 0.5f, GOTweaker.MoveStyle.AccAndDec, 15));
						}
					}
					break;

				default:
					throw new System.NotImplementedException("Unknown case " + action);
			}
		}
		
		public void ForgetAbout(ITriggerDamage damageTrigger)
		{
			mTriggerDamage = null;
		}
		
		/// <summary>
		/// Builds the upgrade arrow under a container on the cat, only when StaticVariables enables
		/// upgrade arrows and a cat instance exists. It starts hidden; Update then shows it
		/// whenever an upgrade is available.
		/// </summary>
		private void InitUpgradeGO() {
			if(KoSingletonManager<StaticVariables>.GetAsIs != null && KoSingletonManager<StaticVariables>.Get.GetBool("showUpgradeArrows"))
			{
				UnityEngine.GameObject upgradePrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.UpgradeReadyIcon.ToString());

				if(upgradePrefab != null && mCatInstance != null)
				{
					mUpgradeGO = GameObject.Instantiate(upgradePrefab, Vector3.zero, Quaternion.identity) as UnityEngine.GameObject;
					UnityEngine.GameObject crit2Container = new GameObject();
					crit2Container.transform.SetParent(mCatInstance.transform, false);
					mUpgradeGO.transform.SetParent(crit2Container.transform, false);
					float catScale = mTickerInit != null ? mTickerInit.catData.catScale : 1.0f;
					// Dividing by the cat data scale cancels that part of the cat's scale so the
					// icon keeps the same size on every cat. SetTickerInit later resets it to 2 /
					// catScale.
					mUpgradeGO.transform.localScale = UnityEngine.Vector3.one * (1.0f/catScale);
					Vector3 upgradePos = Vector3.zero;
					upgradePos.x = UP_ICON_X;
					mUpgradeGO.transform.localPosition = upgradePos;
					// The badge prefab's local position divided by 2.3 gives the icon anchor on
					// the cat. Without a badge prefab the container stays at the origin.
					UnityEngine.GameObject badgePrefab = CatPrefabLoader.Get.LoadPrefabDirect(mActorID.ToString() + "Badge");

					Vector3 critBadgePos = UnityEngine.Vector3.zero;

					if(badgePrefab != null) {
						//using pixel data to position things
						critBadgePos = badgePrefab.transform.localPosition / 2.3f;
					}
					else {
						Debug.LogWarning("No BadgePos found for " + mActorID + " " + mCatInstance.name);
						critBadgePos.y = CRIT_FX_Y;
					}
					
					crit2Container.transform.localPosition = critBadgePos;
					crit2Container.name = CRIT_ICON_CONTAINER_NAME;
					mUpgradeGO.SetActive(false);	
					mUpgradeGO.name = "UpgradeIcon";
				}
			}
		}
	
		private void ActivateUpgrade(EventParamsInfo e) {
		}

		/// <summary>
		/// Restarts the badge pop: both badges grow from 5 to the final size over 0.5 s.
		/// </summary>
		private void ShowCritScale(UnityEngine.GameObject crit1, UnityEngine.GameObject crit2, float finalSize)
		{
			Vector3 critStart = UnityEngine.Vector3.one * 5.0f;
			Vector3 critEnd = UnityEngine.Vector3.one * finalSize;
			GOTweaker.ClearAllTweaksWithID(crit1, tweakID_CritShow, true);
			GOTweaker.ClearAllTweaksWithID(crit2, tweakID_CritShow, true);
			GOTweaker.GrowScale(crit1, critStart, critEnd, 0.5f, tweakID_CritShow);
			GOTweaker.GrowScale(crit2, critStart, critEnd, 0.5f, tweakID_CritShow);
		}
		
		/// <summary>
		/// Builds the tap-action badge objects. The optional power pillar goes first in the list
		/// and the badge container goes last; inside the container, child 0 is the rarity icon and
		/// child 1 the secondary container. ActivateTapAction relies on this order.
		/// </summary>
		private void InitTapActionGOs()
		{
			//map the Rarity to the PrefabIDs of the crit art for instantiation
			PrefabID critArt = PrefabID.CritReadyIconCommon;
			// The icon prefab depends on rarity and on whether the cat is Assault (every other
			// type uses the Tank art). An unknown rarity logs an error and keeps the common
			// Assault icon.
			switch(Rarity) 
			{
				case CatRarity.Common:
					critArt = (CatType == CatType.Assault ? PrefabID.CritReadyIconCommon : PrefabID.CritReadyIconTank);
					break;
				case CatRarity.Uncommon:
					critArt = (CatType == CatType.Assault ? PrefabID.CritReadyIconUncommon : PrefabID.CritReadyIconTankUncommon);
					break;
				case CatRarity.Rare:
					critArt = (CatType == CatType.Assault ? PrefabID.CritReadyIconRare : PrefabID.CritReadyIconTankRare);
					break;
				case CatRarity.Epic:
					critArt = (CatType == CatType.Assault ? PrefabID.CritReadyIconEpic : PrefabID.CritReadyIconTankEpic);
					break;
				case CatRarity.Legendary:
					critArt = (CatType == CatType.Assault ? PrefabID.CritReadyIconLegendary : PrefabID.CritReadyIconTankLegendary);
					break;
				default:
					Debug.LogError("incorrect number of stars assigned: " + Rarity.ToString());
					break;
			}
			
			mTapActionIconGOs = new List<UnityEngine.GameObject>();
			
			//power pillar FX under the cat that is clickable
			UnityEngine.GameObject critPillarFXPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CritPowerFX.ToString());
			if(critPillarFXPrefab != null) {
				UnityEngine.GameObject critPillarFXGO = GameObject.Instantiate(critPillarFXPrefab, Vector3.zero, Quaternion.identity) as UnityEngine.GameObject;
				critPillarFXGO.transform.SetParent(mCatInstance.transform, false);
				mTapActionIconGOs.Add(critPillarFXGO);
				Vector3 pos = UnityEngine.Vector3.zero;
				pos.y = CRIT_FX_Y;
				critPillarFXGO.transform.localPosition = pos;
				critPillarFXGO.SetActive(IsAllowedToPerformTapAction);
			}
						
			UnityEngine.GameObject critIconPrefab = CatPrefabLoader.Get.LoadPrefabDirect(critArt.ToString());
			if(critIconPrefab == null) 
			{
				Debug.LogError("PrefabLookup has null entry for " + critArt);
				return;
			}
			
			// Two extra objects are created: an outer container that holds both badges and is
			// placed at the badge anchor, and an inner container beside the rarity icon.
			UnityEngine.GameObject baseCritIconGo = GameObject.Instantiate(critIconPrefab, Vector3.zero, Quaternion.identity) as UnityEngine.GameObject;
			//the '2nd' is new CONTAINER for the Cat-specific crit artifact for the action button
			UnityEngine.GameObject crit2Container = new UnityEngine.GameObject();
			UnityEngine.GameObject crit2ContainerContainer = new UnityEngine.GameObject();
			crit2ContainerContainer.transform.SetParent(mCatInstance.transform, false);
			baseCritIconGo.transform.SetParent(crit2ContainerContainer.transform, false);
			crit2Container.transform.SetParent(crit2ContainerContainer.transform, false);		
			mTapActionIconGOs.Add(crit2ContainerContainer);

			float[] randomOffsets = new float[4];
			for (int i = 0; i < randomOffsets.Length; i++) 
			{
				randomOffsets[i] = (float)KoRandomizer.NextDouble();
			}
		
			Vector3 criticalBadgePos = UnityEngine.Vector3.zero;
			UnityEngine.GameObject badgePrefab = CatPrefabLoader.Get.LoadPrefabDirect(mActorID.ToString() + "Badge");

			if(badgePrefab != null) {
				//using pixel data to position things
				criticalBadgePos = badgePrefab.transform.localPosition / 2.3f;
			}
			else {
				Debug.LogWarning("No BadgePos found for " + mActorID + " " + mCatInstance.name);
				criticalBadgePos.y = CRIT_FX_Y;
			}

			// Example: a cat with data scale 2 gets icons at scale 4 / 2 = 2, so they look the
			// same size after the cat's scale is applied.
			float critIconScale = 4.0f/(mTickerInit != null ? mTickerInit.catData.catScale : 1.0f);
			crit2ContainerContainer.transform.localPosition = criticalBadgePos;
			if(IsAllowedToPerformTapAction) 
			{
				ShowCritScale(baseCritIconGo, crit2Container, critIconScale);
				GOTweaker.SetColor(crit2Container, Color.white * 0.5f, true, 1u);
			}
			
			UITools.SetSpriteLayer(crit2Container, "Effects", 9000);
			UITools.SetSpriteLayer(baseCritIconGo, "Effects", 10000);
			
			crit2ContainerContainer.transform.localPosition = criticalBadgePos;
			
			crit2ContainerContainer.name = CRIT_ICON_CONTAINER_NAME;
			crit2ContainerContainer.SetActive(IsAllowedToPerformTapAction); 
		}

		/// <summary>
		/// Shows or hides the tap-action badges. Showing needs the permission flag, (re)builds the
		/// badges when any has been destroyed, and replays the pop only when no crit is running.
		/// Hiding clears every badge tween, and discards the list if one is gone so the next show
		/// rebuilds it.
		/// </summary>
		private void ActivateTapAction(bool readyToAttack) 
		{
			if(readyToAttack && IsAllowedToPerformTapAction)
			{
				mTapActionIconActive = true;
				if(mCatInstance != null) {
					//first get the crit-icon GOs, the container containing 2 icons
					if(mTapActionIconGOs == null) 
					{
						InitTapActionGOs();
					} 
					else 
					{
						bool hasMissing = false;
						for (int i = 0; i < mTapActionIconGOs.Count; i++) 
						{
							if(mTapActionIconGOs[i] == null)
							{
								hasMissing = true;
								break;
							}
						}
						
						if(hasMissing) 
						{
							InitTapActionGOs();
						}
					}
					
					if(mTapActionIconGOs != null && mCritAttackTimer <= 0.0f) 
					{
						//the last container is the new 2nd container created and attached
						UnityEngine.GameObject critContainerContainer = mTapActionIconGOs[mTapActionIconGOs.Count-1];
						if(mTapActionIconScale < 0 && KoSingletonManager<StaticVariables>.Get != null) {
							mTapActionIconScale = KoSingletonManager<StaticVariables>.Get.GetFloat("tapActionIconScale");
						}
						// Example: a stored scale of 3 on a cat with data scale 1.5 gives 3 / 1.5
						// = 2.
						float critIconScale = mTapActionIconScale/(mTickerInit != null ? mTickerInit.catData.catScale : 1.0f);
						float critIconYOffset = KoSingletonManager<StaticVariables>.Get.GetFloat("tapActionIconYOffset");
						GameObject tapActionCritBadgeGO = critContainerContainer.transform.GetChild(0).gameObject;
						GameObject normalAttackCritBadgeGO = critContainerContainer.transform.GetChild(1).gameObject;
						ShowCritScale(tapActionCritBadgeGO, normalAttackCritBadgeGO, critIconScale);
						GOTweaker.SetColor(normalAttackCritBadgeGO, Color.white * 0.5f, true, 1u);
						
						GOTweaker.SetPos(tapActionCritBadgeGO, new UnityEngine.Vector3(0f, critIconYOffset, 0f), true, tweakID_CritShow);
						
						// The sign of the cat's world X scale mirrors the second badge's small
						// offset, so it stays on the same side when the cat faces the other way.
						float mod = Mathf.Sign(mCatInstance.transform.lossyScale.x);
						GOTweaker.SetPos(normalAttackCritBadgeGO, new UnityEngine.Vector3(-0.05f * mod, critIconYOffset - 0.05f, 0f), true, tweakID_CritShow);
						
						critContainerContainer.SetActive(true);
					}
				}
			} 
			else 
			{
				mTapActionIconActive = false;	
				if(mTapActionIconGOs != null) 
				{
					bool hasMissing = false;
					for (int i = 0; i < mTapActionIconGOs.Count; i++) 
					{
						if(mTapActionIconGOs[i] != null) 
						{
							GOTweaker.ClearAllTweaks(mTapActionIconGOs[i], true);
							mTapActionIconGOs[i].SetActive(false);
						}
						else 
						{
							hasMissing = true;
							break;
						}
					}
					
					// One destroyed badge stops the loop early, so the remaining badges are not
					// hidden before the list is dropped.
					if(hasMissing)
					{
						mTapActionIconGOs.Clear();
						mTapActionIconGOs = null;
					}
				}
			}
		}

		/// <summary>
		/// Hides and forgets every tap badge without checking for destroyed ones. It is called only
		/// right after ActivateTapAction(false), which has already handled those.
		/// </summary>
		private void ClearCritAssets() {
			if(mTapActionIconGOs != null) {
				for (int i = 0; i < mTapActionIconGOs.Count; i++) {
					GOTweaker.ClearAllTweaks(mTapActionIconGOs[i], true);
					mTapActionIconGOs[i].SetActive(false);
				}
				mTapActionIconGOs.Clear();
			}
			mTapActionIconGOs = null;
		}

		/// <summary>
		/// Applies only when a different TickerInit object is passed. It derives the damage type
		/// and dead display mode, rescales the upgrade icon and shared selection marker, and starts
		/// loading the attack overlays.
		/// </summary>
		public void SetTickerInit(TickerInit init) {
			if(!System.Object.ReferenceEquals(mTickerInit, init)) 
			{
				mTickerInit = init;
				mDamageType = DeduceDamageType(mTickerInit);
				mDisplayModeWhenDead = mTickerInit.catData.IsFlying ? CatController.DisplayMode.FlyingTombstone : CatController.DisplayMode.GroundedTombstone;
				if(mUpgradeGO != null) 
				{
					float catScale = mTickerInit != null ? mTickerInit.catData.catScale : 1.0f;
					mUpgradeGO.transform.localScale = UnityEngine.Vector3.one * (2.0f/catScale);
				}
				
				// The selection marker is static and shared, so this rescales it for whichever cat
				// currently holds it.
				if(mCatCurrentlySelectedGO != null) {
					mCatCurrentlySelectedGO.transform.localScale = UnityEngine.Vector3.one / mTickerInit.catData.catScale;
					mCatCurrentlySelectedGO.transform.localPosition = new Vector3(0, mTickerInit.catData.hoverHeight, 0) / (2.3f * mTickerInit.catData.catScale);
				}
				
				LoadOverlayPrefab(mTickerInit.catData.attackPrefab, cNormalAttack);
				LoadOverlayPrefab(mTickerInit.catData.critPrefab, cCritAttack);
			}
		}

		/// <summary>
		/// Loads asynchronously through a coroutine on the prefab loader; the overlay is registered
		/// later in OverlayPrefabAvailableCallback. An empty name skips loading.
		/// </summary>
		private void LoadOverlayPrefab(string prefabName, string overlayType)
		{
			if(!string.IsNullOrEmpty(prefabName)) 
			{
				System.Action<GameObject> prefabAvailableCallback = delegate(UnityEngine.GameObject prefab) {
					this.OverlayPrefabAvailableCallback(prefab, prefabName, overlayType);
				};
				CatPrefabLoader.Get.StartCoroutine(CatPrefabLoader.Get.LoadPrefab(prefabName, prefabAvailableCallback));
			}
		}
		
		private void OverlayPrefabAvailableCallback(UnityEngine.GameObject overlayPrefab, string prefabName, string overlayType)
		{
			if(overlayPrefab == null) {
				Debug.LogError("Failed to load prefab " + prefabName);
			}
			else 
			{
				UnityEngine.GameObject go = GameObject.Instantiate(overlayPrefab) as UnityEngine.GameObject;
				if(go != null) 
				{
					if(mOverlayLookup == null)
					{
						mOverlayLookup = new Dictionary<string, UnityEngine.GameObject>();
					}
					// A second overlay of the same type takes the dictionary entry; the earlier
					// object is not destroyed here.
					mOverlayLookup[overlayType] = go;
				}
				UITools.SetSpriteLayer(go, mSortingLayerName, mSortingWithinLayer + 1);
				go.transform.localScale = UnityEngine.Vector3.one * mCombinedCatScale;
				go.transform.SetParent(gameObject.transform, true);
				switch(mDisplayMode) 
				{
					case CatController.DisplayMode.None:
						Debug.LogError("Display mode should not be " + mDisplayMode);
						break;
					case CatController.DisplayMode.FlyingTombstone:
					case CatController.DisplayMode.GroundedTombstone:
						break;
					case CatController.DisplayMode.Silhouette:
						if(TryTweakPriority(tweakPriority_CatSilhouette, 0.2f)) 
						{
							GOTweaker.LerpColour(go, 0.2f, UnityEngine.Color.white, UnityEngine.Color.black, GOTweaker.ColorSetterMode.ColorOnly, 1u, 8);
						}
						break;
					case CatController.DisplayMode.Normal:
						break;
					default:
						throw new System.NotImplementedException("Unhandled case " + mDisplayMode);
				}
				// Overlays start hidden; TriggerAnim switches them on while the matching animation
				// plays.
				go.SetActive(false);
			}
		}

		/// <summary>
		/// Picks the first non-None DamageType, in the order Enum.GetValues returns them, whose
		/// value cast to ActorTrait is a trait of the cat, so the two enums must share numeric
		/// values. No match gives None.
		/// </summary>
		public static DamageType DeduceDamageType(TickerInit tickerInit) {
			DamageType damageType = DamageType.None;
			foreach(DamageType dt in System.Enum.GetValues(typeof(DamageType))) {
				if (dt != DamageType.None && tickerInit.catData.HasTrait((ActorTrait) dt)) {
					damageType = dt;
					break;
				}
			}
			return damageType;
		}

		public void SetBonusActive(int bonusIndex, bool active)
		{
			
		}
		
		public ActorID GetActorID() {
			return mActorID;
		}
		
		/// <summary>
		/// Empty moves the cat off screen. Enemy and other non-cat IDs are stored anyway, with an
		/// error logged.
		/// </summary>
		public void SetActorID(ActorID actorID) 
		{
			mActorID = actorID;
			
			switch(actorID) {
				case ActorID.Empty:
					// initial state, move off screen
					SetActorPos(ActorPosition.OffScreen, mUserOffset.x, mUserOffset.y, true);
					break;
				case ActorID.UniversalManager:
				case ActorID.EnemyDog1:
				case ActorID.EnemyDog2:
				case ActorID.EnemyDog3:
				case ActorID.EnemyDog4:
				case ActorID.EnemyRat1:
				case ActorID.EnemyRat2:
				case ActorID.EnemyRat3:
				case ActorID.EnemyBird1:
				case ActorID.EnemyBird2:
				case ActorID.EnemyBird3:
				case ActorID.Null:
				case ActorID.EnemyReptile1:
				case ActorID.EnemyBear1:
					Debug.LogError("Not expecting Cat actor ID to be set to " + actorID);
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Setting the timer to 4 delays the first demo attack by four seconds; Update then repeats
		/// attacks at random intervals.
		/// </summary>
		public void DemoMode(bool active)
		{
			mDemoModeActive = active;
			mNormalAttackTimer = 4f;
		}
		
		public float GetCritAnimDuration()
		{
			return mCritAnimDuration;
		}

		public float GetNormalAnimDuration()
		{
			return mNormalAnimDuration;
		}
		
		/// <summary>
		/// Tears down the cat: full health removes the bar through the CurrHealth setter, pooled
		/// attachments are returned, damage numbers and the cat instance are destroyed, the pool
		/// count is released and every listener is removed before the wrapper is destroyed.
		/// </summary>
		public void ShutDown()
		{
			CurrHealth = MaxHealth;
			RemoveAttachments();
			if(mDamageInfos != null)
			{
				for (int i = 0; i < mDamageInfos.Length; i++) 
				{
					if(mDamageInfos[i] != null)
					{
						mDamageInfos[i].ShutDown();
						mDamageInfos[i] = null;
					}
				}
				mDamageInfos = null;
			}
			GOTweaker.DestroyGO(ref mCatInstance);
			ReleasePools();
			KoEvents.RemoveListener(this);
			GOTweaker.ForgetAbout(gameObject);
			Destroy(gameObject);
		}
		
		/// <summary>
		/// Releases the shared limiter when the last cat is destroyed, and clears static position
		/// lists and the shared corner cache.
		/// </summary>
		protected override void OnDestroy()
		{
			ShutDown();
			if(--mDamageNumberLimiterRefCount == 0)
			{
				mDamageNumberLimiter = null;
			}
			ActorPositions.DestroyLists();
			if(mDamagedEnemies != null)
			{
				mDamagedEnemies.Clear();
			}
			fourCornersArray = null;
			base.OnDestroy();
		}
		
		/// <summary>
		/// Throws only for an ActionID outside the listed cases; every listed case returns without
		/// drawing anything.
		/// </summary>
		public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex)
		{
			switch(actionID) {
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.ZeroDamageAttack:
					break;
				case ActionID.NormalAttack:
				case ActionID.FirstStrike:
				case ActionID.None:
				case ActionID.MissTimedAttackInput:
				case ActionID.HoldReadyForCrit:
					// do nothing
					break;
				default:
					throw new System.NotImplementedException("unknown case " + actionID);
			}		
		}
		
		/// <summary>
		/// Shows a floating number for one strike, reusing the slot for that strike index. Returns
		/// early when a zero-damage number would go past the limiter, or when the cat has no slots.
		/// </summary>
		private void CreateDamageNumber(double damage, int triggerIndex, ActionID actionID)
		{
			if(damage == 0 && mDamageNumberLimiter.AtLimit || mDamageInfos.Length == 0)
			{
				return;
			}
			bool superCrit = actionID == ActionID.SuperCrit || actionID == ActionID.AutoSuperCrit;
			string sortLayerName = "Effects";
			int sortingWithinLayer = 0;
			if(fourCornersArray == null) {
				// calc corners one time
				fourCornersArray = new Vector3[4];
				RectTransform objToScaleTransform = (RectTransform)CatPosLookup.GetObj(ActorPosition.DogFXArea1);
				objToScaleTransform.GetWorldCorners(fourCornersArray);
			}
			float destroyInSeconds = 2.0f;
			float alphaFadeSeconds = 0.5f;
			UnityEngine.GameObject damageNumberGO = null;
			// Strike indexes beyond the slots sized in SetCatInstance produce no number.
			if(triggerIndex >= mDamageInfos.Length) 
			{
				return;
			}
			DamageNumberInfo info = mDamageInfos[triggerIndex];
			// The first use of a slot instantiates the number under the DogFXArea1 rect and caches
			// its colour setters and base colour. Later uses reset the same object.
			if(info == null)
			{
				info = new DamageNumberInfo();
				mDamageInfos[triggerIndex] = info;
				damageNumberGO = GameObject.Instantiate(mNumberPrefab) as UnityEngine.GameObject;
				info.mGO = damageNumberGO;
				damageNumberGO.name = "DamageNum" + mActorID;
				RectTransform objToScaleTransform = (RectTransform)CatPosLookup.GetObj(ActorPosition.DogFXArea1);
				damageNumberGO.transform.SetParent(objToScaleTransform.transform, false);
				UITools.SetSpriteLayer(damageNumberGO, sortLayerName, sortingWithinLayer);
				info.mText = damageNumberGO.GetComponent<Text>();
				info.mColCache = GOTweaker.GetColorCache(damageNumberGO, GOTweaker.ColorSetterMode.ColorAndAlpha, 16);
				mDamageNumberCol = GOTweaker.FindCol(damageNumberGO, 16);
			}
			else 
			{
				damageNumberGO = info.mGO;
				GOTweaker.ClearAllTweaks(damageNumberGO, true);
				damageNumberGO.SetActive(true);
				damageNumberGO.transform.localRotation = Quaternion.identity;
			}
			damageNumberGO.transform.localScale = UnityEngine.Vector3.one;
			Color numColor = mDamageNumberCol;
			// Super crits turn yellow and pop from 1.2× to 1.5× scale, and are not counted by the
			// limiter below.
			if(superCrit) 
			{
				numColor = Color.yellow;
				GOTweaker.GrowScale(damageNumberGO, UnityEngine.Vector3.one * 1.2f, UnityEngine.Vector3.one * 1.5f, 0.1f, 18);
			}
			
			GOTweaker.SetColor(info.mColCache, numColor);
			// The text is rebuilt only when the FriendlyNum cache does not already hold this
			// value.
			if(!info.mfriendlyNum.IsCached(damage)) 
			{
				info.mText.text = info.mfriendlyNum.CreateString(damage);
			}
			
			// Each number starts at a random point inside the hit rect, using the same corner rule
			// as CreateKapow.
			Vector3 startPos = new Vector3(UnityEngine.Random.Range(fourCornersArray[0].x, fourCornersArray[2].x), UnityEngine.Random.Range(fourCornersArray[0].y, fourCornersArray[2].y), fourCornersArray[0].z);
			damageNumberGO.transform.position = startPos;
			UnityEngine.Vector3 finalPos = damageNumberGO.transform.localPosition; 
			float offset = .5f * 100;
			uint colorSetterID = 20u;
			UnityEngine.Vector3 offsetUpAmount = new UnityEngine.Vector3(0, offset, 0);
			// Over 2 s the number drifts on a 50-unit vertical oscillation, tilts by a random
			// angle of up to ±10° and jitters sideways. It fades to clear during the last 0.5 s
			// and is deactivated at 2 s.
			GOTweaker.Move(damageNumberGO, finalPos + offsetUpAmount, finalPos + offsetUpAmount, destroyInSeconds, true, true, GOTweaker.MoveStyle.Linear, "DMGNum", 18).Oscillate(destroyInSeconds, 0.25f, 0.25f, Vector3.zero, -offsetUpAmount, true, 18).ZRotate(destroyInSeconds, 0, UnityEngine.Random.Range(-10f, 10f), true, 18).Oscillate(0.3f, 0f, 2f, Vector3.zero, new UnityEngine.Vector3(-5, 0, 0), false, 18);
			GOTweaker.StartLater(damageNumberGO, destroyInSeconds - alphaFadeSeconds, new GOTweaker.GOTweakerLerpColour(damageNumberGO, alphaFadeSeconds, numColor, new Color(1,1,1,0), GOTweaker.ColorSetterMode.ColorAndAlpha, colorSetterID, 18));
			GOTweaker.SetActiveInSeconds(damageNumberGO, destroyInSeconds, false, 18);
			// Ordinary numbers count toward the limiter until they are deactivated at 2 s, when
			// they are removed again.
			if(!superCrit)
			{
				GOTweaker.PerformActionInSeconds(damageNumberGO, destroyInSeconds, 18, delegate (GameObject go) {
					mDamageNumberLimiter.Remove(go);
				});
				mDamageNumberLimiter.Add(damageNumberGO);
			}
		}
		
		// For the game settings option: show all crit badges at the same time in sequence
		private void DupeCritIconAt(Vector3 startPos, float scale)
		{
			if(mTapActionIconGOs != null && mTapActionIconGOs.Count > 0) 
			{
				// Copies the first tap badge and places it at another cat's badge anchor, scaled
				// by that cat's data scale over this cat's. For example, an anchor (20, 40) with
				// scale 2 on a cat of scale 1 lands at (40, 80).
				UnityEngine.GameObject critGO = GameObject.Instantiate(mTapActionIconGOs[0]) as UnityEngine.GameObject;
				critGO.transform.SetParent(mCatInstance.transform, false);
				float catScale = mTickerInit.catData.catScale;
				critGO.transform.localScale = UnityEngine.Vector3.one;
				critGO.transform.localPosition = (startPos* (scale/catScale)); // also need to mod by their scale
			}
		}
		
		/// <summary>
		/// Walks the cat IDs in a cycle starting after Cat0001 until it comes back to the start,
		/// skipping excluded IDs. For each ID with a badge prefab, every cat in the scene gets a
		/// badge copy at that anchor.
		/// </summary>
		public static void AddAllCritIcons()
		{
			CatController[] catArray = GameObject.FindObjectsOfType<CatController>();
			
			ActorID firstCat = ActorIDConst.GetNextCat(ActorID.Cat0001);
			ActorID actorID = firstCat;
			do 
			{
				if(!ActorIDConst.IsCatExcluded((int)actorID))
				{
					UnityEngine.GameObject badgePrefab = CatPrefabLoader.Get.LoadPrefabDirect(actorID.ToString() + "Badge");
					Vector3 criticalBadgePos = UnityEngine.Vector3.zero;
					float scale = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID).catScale;
					if(badgePrefab != null) 
					{
						//using pixel data to position things
						criticalBadgePos = badgePrefab.transform.localPosition / 2.3f;
						for (int i = 0; i < catArray.Length; i++) 
						{
							catArray[i].DupeCritIconAt(criticalBadgePos, scale);
						}
					}
					else 
					{
						Debug.LogWarning("No BadgePos found for " + actorID);
					}
				}
				actorID = ActorIDConst.GetNextCat(actorID);
			} 
			while(actorID != firstCat);
		}
		
		/// <summary>
		/// Cat dragging is only allowed once the player has got particular dialogue out the way
		/// </summary>
		private bool IsCatDragAllowed()
		{
			if(mIsDead) {
				return false;
			}
			// Before the core tutorial and dialogue_support_017 are complete, dragging depends
			// only on the blocking component's canDrag flag. After that it needs an uncovered
			// arena, enabled UI and no open slot popout.
			if(CatDialogueManager.Get.IsCoreTutorialComplete == false && CatDialogueManager.Get.IsDialogueCompleted("dialogue_support_017") == false)
			{
				KoDialogueActiveBlockingObject dialogueControl = GetComponent<KoDialogueActiveBlockingObject>();
				return dialogueControl && dialogueControl.canDrag;
			}
			return KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed() == false && KoSingletonManager<GlobalUI>.Get.IsUIDisabledOrTimeStopped == false && KoSingletonManager<GlobalUI>.Get.slotPopout.isActiveAndEnabled ==false;
		}

		/// <summary>
		/// The first touch, when present, replaces the mouse position. A press that may drag also
		/// selects the cat.
		/// </summary>
		public void HandleOnMouseDown()
		{			
			if(IsCatDragAllowed()) {
				Vector3 mousePos = Input.mousePosition;
				if(Input.touchCount > 0) {
					mousePos = Input.GetTouch(0).position;
				}
				PerformStartDrag(mousePos);
				ButtonHandler.ClickToSelect();
			}
		}
		
		/// <summary>
		/// True from press to release, whether or not the press became a drag.
		/// </summary>
		public bool CatHasBeenClicked {
			get {
				return mDragSeconds >= 0.0f;
			}
		}

		public bool IsDragging {
			get {
				return mDragging;
			}
		}
		
		private void PerformStartDrag(Vector3 mousePos) 
		{
			mousePos.x = Mathf.Clamp(mousePos.x, 0, Screen.width);
			mousePos.y = Mathf.Clamp(mousePos.y, 0, Screen.height);
			ActorPositions.ClearActorPosList();
			mStartDragMousePos = mousePos; //do not pass the ref, the ref gets changed
			mLastValidWorldPos = transform.position;
			// Records the offset between the press point and the wrapper's screen position, using
			// the first camera, so later pointer positions keep the same grab point.
			mScreenSpaceMouseOffset = Camera.allCameras[0].WorldToScreenPoint(transform.position) - mousePos;
			mScreenSpaceMouseOffset.z = 0;
			
			mDragSeconds = 0.0f;
			
			// Every cat's buff radius is reset to -1 so this drag's buff calculation recomputes
			// each one.
			CatController[] allCats = GameObject.FindObjectsOfType<CatController>();
			List<CatController> catControllers = new List<CatController>();
			for (int i = 0; i < allCats.Length; i++) 
			{
				CatController cat = allCats[i];
				catControllers.Add(cat);
				cat.mCurrentNearCatThreshold = -1.0f;
			}
			mFilteredCatControllers = catControllers.ToArray();
		}
		
		/// <summary>
		/// Clones the cat as the drag ghost on the Effects layer and strips the crit badge
		/// containers and health bar from the copy.
		/// </summary>
		private void CreateDragCat()
		{
			mDragCatInstance = UnityEngine.GameObject.Instantiate(mCatInstance) as UnityEngine.GameObject;
			mDragCatInstance.transform.SetParent(mCatInstance.transform.parent, false);
			mDragCatInstance.transform.localScale = mCatInstance.transform.localScale;
			mDragCatInstance.transform.position = mCatInstance.transform.position;
			UITools.SetSpriteLayer(mDragCatInstance, "Effects", 0);
			// remove critbadge bone gameobject from cat (contains attached UI prefabs)
			Transform tombstoneCritBadge = SpineTools.FindBone(mDragCatInstance.transform, "CritIconContainer");
			// Destroy only takes effect at the end of the frame, so each found container is
			// renamed first; otherwise FindBone would return the same one forever.
			while(tombstoneCritBadge != null) {
				tombstoneCritBadge.gameObject.name = "Deleted";
				GameObject.Destroy(tombstoneCritBadge.gameObject);
				tombstoneCritBadge = SpineTools.FindBone(mDragCatInstance.transform, "CritIconContainer");
			}
			// remove health bar 
			Transform healthBar = SpineTools.FindBone(mDragCatInstance.transform, "HealthBar2(Clone)");
			if(healthBar != null) {
				GameObject.Destroy(healthBar.gameObject);
			}
			
			// Starts the drop target at the cat's current position, so a drag that never snaps
			// drops back where it began.
			mDragCatSnapPos = mCatInstance.transform.position;
		}

		/// <summary>
		/// Clamps the pointer to the screen so dragging off the edge cannot carry the cat outside
		/// it.
		/// </summary>
		public void HandleOnMouseDrag()
		{
			if(IsCatDragAllowed()) 
			{
				Vector3 mousePos = Input.mousePosition;
				if(Input.touchCount > 0) {
					mousePos = Input.GetTouch(0).position;
				}
				mousePos.x = Mathf.Clamp(mousePos.x, 0, Screen.width);
				mousePos.y = Mathf.Clamp(mousePos.y, 0, Screen.height);
				PerformContinueDrag(mousePos);
			}
		}
		
		public void HandleOnMouseUp()
		{
			PerformStopDrag();
		}
		
		/// <summary>
		/// Ends a drag. The wrapper commits to the free slot nearest its last snap point, the
		/// handler and listeners are told, and the ghost glides to the slot and is destroyed. Buff
		/// effects are then shown for a press even if it never became a drag.
		/// </summary>
		private void PerformStopDrag()
		{
			if(mDragging) 
			{
				mDragging = false;
				// The drop slot comes from the last snap point, not from the ghost's float
				// position.
				ActorPosition newActorPos = FindClosestCatPos(mDragCatSnapPos);
				Vector3 modifiedPos = CatPosLookup.GetObj(newActorPos).position;
				ButtonHandler.Moved(newActorPos, 0.0f, 0.0f);
				ButtonHandler.DragCompleted();
				
				// remember user offset
				mUserOffset.x = transform.localPosition.x*transform.parent.transform.localScale.x;
				// The stored X is multiplied by the parent's X scale, the same factor
				// MoveToUserPosition multiplies by when it applies the offset.
				mUserOffset.y = transform.localPosition.y;
				KoEvents.DispatchEvent("CAT_DRAG_FINISHED");
				KoEvents.DispatchEvent(CatController.PERFORM_CAT_DRAG_RECALC);
				KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
				// fade drag cat instance
				GOTweaker.SetColor(mCatInstance, Color.white, true, 8u);
				// The drag priority is cleared first so the final fade, which holds priority 100
				// for 0.21 s, cannot be refused by the drag's own entry.
				float snapTime = 0.2f;
				GOTweaker.Sequence(mDragCatInstance, 70, new List<GOTweaker.GOTweakerUpdate>() {
					new GOTweaker.GOTweakerMove(mDragCatInstance.transform.position, modifiedPos, snapTime, false, GOTweaker.MoveStyle.Deceleration, "finalSnap", 70),
					new GOTweaker.GOTweakerDestroy(mDragCatInstance, 0.0f, 70)
				});
				ClearTweakPriority(tweakPriority_CatDrag);
				if(TryTweakPriority(tweakPriority_FinalDrag, snapTime + 0.01f)) 
				{
					GOTweaker.Sequence(mCatInstance, 71, new List<GOTweaker.GOTweakerUpdate>() {
						new GOTweaker.GOTweakerLerpColour(mCatInstance, snapTime, Color.black, new Color(0, 0, 0, 0), GOTweaker.ColorSetterMode.ColorAndAlpha, 8u, 71),
						new GOTweaker.GOTweakerLerpColour(mCatInstance, 0.01f, Color.white, Color.white, GOTweaker.ColorSetterMode.ColorAndAlpha, 8u, 71)
					});
				}
			}
			
			// A non-null array means a press happened, so buff highlighting runs even after a
			// plain tap.
			if(mFilteredCatControllers != null) 
			{
				ShowCatBuffFX();
				mFilteredCatControllers = null;
			}
			mDragSeconds = -1.0f;
			ClearArrowBuffs();
		}
		
		/// <summary>
		/// Works out which cats this one buffs: the nearby cats, plus every cat when the buff
		/// reaches all, or every cat with the target trait. Those cats glow and are scheduled to
		/// stop; every other cat, including this one, has its glow and arrows cleared.
		/// </summary>
		private void ShowCatBuffFX()
		{
			List<CatController> highlightedCats = HighlightCloseCats(false);
			List<CatController> allCats = new List<CatController>(GameObject.FindObjectsOfType<CatController>());
			bool canBuffCats, buffAffectsAll, severalTraitsAffect;
			ActorTrait traitToBuff, anyCatTrait;
			ButtonHandler.GetTicker().CalcBuffTargets(out canBuffCats, out buffAffectsAll, out traitToBuff, out severalTraitsAffect, out anyCatTrait);
			if(buffAffectsAll) 
			{
				if(traitToBuff == ActorTrait.All) {
					highlightedCats = new List<CatController>(GameObject.FindObjectsOfType<CatController>());
				}
				else {
					allCats = new List<CatController>(GameObject.FindObjectsOfType<CatController>());
					for (int i = 0; i < allCats.Count; i++)
					{
						CatController cc = allCats[i];
						if(cc.HasTrait(traitToBuff) && !highlightedCats.Contains(cc)) 
						{
							highlightedCats.Add(cc);
						}
					}
				}
			}
			
			if(allCats != null && allCats.Count > 0) {
				float secondsDelayForNearbyCatFX = KoSingletonManager<StaticVariables>.Get.GetFloat("SecondsDelayForNearbyCatFX");
				for(int i = 0; i < allCats.Count; i++) {
					CatController cat = allCats[i];
					if(cat != this && highlightedCats.Contains(cat)) {
						//show arrow buff fx
						cat.ShowBuffFX = true;
						cat.ShutOffCloseCatFX(secondsDelayForNearbyCatFX);
					}
					else {
						cat.ShowBuffFX = false;
						cat.ClearArrowBuffs();
					}
				}
			}
		}

		/// <summary>
		/// Turns a press into a drag after 0.5 s or once the pointer moves more than 40 pixels, for
		/// example (30, 30) from the start gives 1800 &gt; 1600. While dragging, the ghost follows
		/// the pointer and the wrapper snaps to the nearest free slot whenever the pointer slows
		/// down.
		/// </summary>
		private void PerformContinueDrag(Vector3 mousePos)
		{			
			if(mDragSeconds >= 0.0f) 
			{
				mDragSeconds += Time.deltaTime;
			}
			float threshold = 0.5f;
			if(mDragSeconds > threshold) 
			{
				mDragging = true;
			}
			if(!mDragging) 
			{
				Vector3 diff = mStartDragMousePos - mousePos;
				int maxDragThreshold = 40;
				if(diff.sqrMagnitude > maxDragThreshold*maxDragThreshold) 
				{
					mDragging = true;
				}	
			}
			if(mDragging) 
			{
				CatSelected = false;
				if(mCatInstance == null) {
					PerformStopDrag();
					return;
				}
				// The first drag frame creates the ghost, blackens the real cat and holds the drag
				// priority for 60000 s until PerformStopDrag clears it.
				if(mDragCatInstance == null) 
				{
					CreateDragCat();
					GOTweaker.SetColor(mCatInstance, Color.black, true, 8u);
					TryTweakPriority(tweakPriority_CatDrag, 60000f);
				}
				Vector3 newWorldPos = mousePos + mScreenSpaceMouseOffset;
				Vector3 constrainedPos = CalcMoveOffsetAndFlipCat(newWorldPos);
				
				// the float pos is where the cat will stop moving after it has been placed
				Vector3 diff = (constrainedPos - mDragCatFloatPos) / Time.deltaTime;
				mDragCatFloatPos = constrainedPos;
				// velocity for snapping
				float dragThreshold = QuickTuner.Get("dragThreshold", 3f);
				// Speed is in world units per second. With the default threshold of 3, moving 0.02
				// units in a 1/60 s frame (1.2 per second) counts as slow enough to snap.
				if(diff.sqrMagnitude < dragThreshold * dragThreshold) 
				{
					ActorPosition nextDragCatActorPos = FindClosestCatPos(mDragCatFloatPos);
					if(mDragCatActorPos != nextDragCatActorPos) {
						mDragCatActorPos = nextDragCatActorPos;
						Transform objToScaleTransform = CatPosLookup.GetObj(nextDragCatActorPos);
						mDragCatSnapPos = objToScaleTransform.position;
						float snapTime = QuickTuner.Get("snapTime", 0.15f);
						GOTweaker.Move(gameObject, transform.position, mDragCatSnapPos, snapTime, true, false, GOTweaker.MoveStyle.Deceleration, "dragCat", 69);
						if(mPlatformController != null) 
						{
							GOTweaker.Move(mPlatformController.gameObject, transform.position, mDragCatSnapPos, snapTime, true, false, GOTweaker.MoveStyle.Deceleration, "dragCat", 69);
						}
					}
				}
				else 
				{
					// Fast movement forgets the snapped slot, so slowing down over the same slot
					// again re-runs the snap tween.
					mDragCatActorPos = ActorPosition.OffScreen;
				}
				mDragCatInstance.transform.position = mDragCatFloatPos;
				
				// The sorting layer follows the wrapper's snapped height, so the cat is re-layered
				// as it moves between slots.
				mSortingLayerName = SetLayerFromHeight(mCatInstance, transform.position.y);
				MoveOverlays();
				
				HighlightCloseCats(true);

				if(mCatCurrentlySelectedGO != null) {
					SetFrontBackLayersOfChildGO(mCatCurrentlySelectedGO);
				}
				
				GOTweaker.SetColor(mCatInstance, Color.black, true, 8u);
			}
		}

		/// <summary>
		/// Re-applies the ghost position after tweens have run this frame, so nothing else can pull
		/// the ghost away from the pointer.
		/// </summary>
		void LateUpdate () {
			if(mDragging) 
			{
				mDragCatInstance.transform.position = mDragCatFloatPos;	
			}
		}

		private void SetFrontBackLayersOfChildGO(UnityEngine.GameObject childGO) 
		{
			Renderer[] renderers = childGO.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderers.Length; i++) 
			{	
				renderers[i].sortingLayerName = mSortingLayerName;
				// Each renderer gets its own sorting step starting at 1998 (1998, 2002, 2006,
				// ...), so the marker's parts can sit behind and in front of the cat, whose orders
				// stay near 2000.
				renderers[i].sortingOrder = 1998 + (i* 4);
			}
		}
				
		/// <summary>
		/// Returns the slot whose anchor is nearest (by squared distance) among the free slots plus
		/// the cat's own current slot, so staying put is always an option.
		/// </summary>
		private ActorPosition FindClosestCatPos(Vector3 newPos)
		{
			// Workout which cat position already has a cat or none
			List<ActorPosition> availablePlayerCatPos = new List<ActorPosition>(KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GetAvailableCatPositions());
			availablePlayerCatPos.Add(mCurrPos);
			ActorPosition nextDragCatActorPos = ActorPosition.NotSet;
			float minDistance = float.MaxValue;
			for (int i = 0; i < availablePlayerCatPos.Count; i++) 
			{
				ActorPosition catPos = availablePlayerCatPos[i];
				Transform objToScaleTransform = CatPosLookup.GetObj(catPos);
				Vector3 posCat = objToScaleTransform.position;
				float distance = (posCat - newPos).sqrMagnitude;
				if(distance < minDistance)
				{
					nextDragCatActorPos = catPos;
					minDistance = distance;
				}
			}
			return nextDragCatActorPos;
		}
		
		/// <summary>
		/// Puts every renderer of the object at order 2008 on the cat's layer.
		/// </summary>
		private void SetChildGOLayersToFront(UnityEngine.GameObject childGO) 
		{
			Renderer[] renderers = childGO.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderers.Length; i++) 
			{	
				renderers[i].sortingLayerName = mSortingLayerName;
				renderers[i].sortingOrder = 2008;
			}
		}

		/// <summary>
		/// Inserts another cat into this cat's list of nearest buff targets, a list sorted by
		/// distance and capped at maxCloseCats. It skips cats without the needed trait, and dead
		/// cats unless the setting allows them. The reach is this cat's near radius plus the other
		/// cat's size radius.
		/// </summary>
		private void ConsiderIfOtherCatIsBuffed(ref int numCatFound, float[] sqrDistances, CatController[] otherNearCats, CatController otherCat, int maxCloseCats, ActorTrait nearbyCatTrait)
		{
			Ticker otherTicker = otherCat.ButtonHandler.GetTicker();
			if(nearbyCatTrait != ActorTrait.All && !otherTicker.HasTrait(nearbyCatTrait))
			{
				// If it's a buff from specific traits then it must match buff with other traits
				return;
			}
			if(otherTicker.IsDead && !mShouldBuffNearbyDeadCats)
			{
				return;
			}
			// Squared reach: a near radius of 3 and a size radius of 1 give 16, so a cat 3.5 away
			// (12.25) is in range.
			float threshold = mTickerInit.catData.nearRadius + otherCat.mTickerInit.catData.sizeRadius;
			threshold *= threshold;
			Vector3 nearbyCatBuffOffset = otherCat.transform.position - transform.position;
			nearbyCatBuffOffset.z = 0.0f;
			float sqrDist = nearbyCatBuffOffset.sqrMagnitude;
			if(sqrDist < threshold)
			{
				if(numCatFound == 0) 
				{
					// first one found
					sqrDistances[numCatFound] = sqrDist;
					otherNearCats[numCatFound] = otherCat;
					numCatFound++;
				}
				else 
				{
					// Insertion sort: later entries shift right (the last one drops out when the
					// list is full) and the new cat takes the first slot with a larger distance.
					bool inserted = false;
					for (int j = 0; j < numCatFound; j++) 
					{
						if(sqrDist < sqrDistances[j]) 
						{
							// insert new cat at j
							for (int k = Mathf.Min(numCatFound, maxCloseCats-1); k > j; k--) 
							{
								sqrDistances[k] = sqrDistances[k-1];
								otherNearCats[k] = otherNearCats[k-1];
							}
							sqrDistances[j] = sqrDist;
							otherNearCats[j] = otherCat;
							numCatFound = Mathf.Min(numCatFound+1, maxCloseCats);
							inserted = true;
							break;
						}
					}
					if(!inserted && numCatFound < maxCloseCats) 
					{
						// add new cat at the end
						sqrDistances[numCatFound] = sqrDist;
						otherNearCats[numCatFound] = otherCat;
						numCatFound++;
					}
					// With the list full, this cat's reach shrinks to the furthest kept cat's
					// distance minus that cat's size radius, never below 0. Example: squared
					// distance 9 and size 1 give 3 - 1 = 2.
					if(numCatFound == maxCloseCats) 
					{
						int lastElementIndex = sqrDistances.Length-1;
						mCurrentNearCatThreshold = Mathf.Max(0, Mathf.Sqrt(sqrDistances[lastElementIndex]) - otherNearCats[lastElementIndex].mTickerInit.catData.sizeRadius);
					}
				}
			}
		}
		
		/// <summary>
		/// Adds the other cat to buffedBy when that cat's computed reach, plus this cat's size
		/// radius, covers the distance between them. It needs a positive reach, a matching trait,
		/// and a living buffer unless dead cats may be buffed.
		/// </summary>
		private void ConsiderIfThisCatIsBuffedByOtherCat(List<CatController> buffedBy, CatController otherCat) 
		{
			float otherThreshold = otherCat.CurrentNearCatThreshold;
			if(otherThreshold > 0.0f)
			{
				Ticker otherTicker = otherCat.ButtonHandler.GetTicker();
				if(otherTicker.IsDead && !mShouldBuffNearbyDeadCats)
				{
					return;
				}
				ActorTrait traitInRadius = otherTicker.CloseCatTrait;
				if(traitInRadius != ActorTrait.All && !HasTrait(traitInRadius)) 
				{
					return;
				}
				float threshold = mTickerInit.catData.sizeRadius + otherCat.CurrentNearCatThreshold;
				threshold *= threshold;
				Vector3 nearbyCatBuffOffset = otherCat.transform.position - transform.position;
				nearbyCatBuffOffset.z = 0.0f;
				float sqrDist = nearbyCatBuffOffset.sqrMagnitude;
				if(sqrDist < threshold)
				{
					buffedBy.Add(otherCat);
				}
			}
		}
		
		/// <summary>
		/// Runs both neighbour checks for thisCat against every other cat. It reports how many
		/// targets were found and the first cat whose reach is still -1, and returns the targets
		/// furthest first so closer arrows draw on top.
		/// </summary>
		private static List<CatController> DiscoverNearCats(out CatController unprocessedCat, out int numCatFound, List<CatController> buffedBy, CatController[] catArray, CatController thisCat, int maxCloseCats, ActorTrait nearbyCatTrait)
		{
			List<CatController> res = new List<CatController>();
			unprocessedCat = null;
			numCatFound = 0;
			if(catArray == null) 
			{
				return res;
			}
			
			// Unused slots hold distance -1 and no cat.
			CatController[] otherNearCats = new CatController[maxCloseCats];
			float[] sqrDistances = new float[maxCloseCats];
			for (int i = 0; i < sqrDistances.Length; i++) 
			{
				sqrDistances[i] = -1;
				otherNearCats[i] = null;
			}
			for (int i = 0; i < catArray.Length; i++) 
			{
				CatController otherCat = catArray[i];
				if(otherCat != thisCat) 
				{
					thisCat.ConsiderIfOtherCatIsBuffed(ref numCatFound, sqrDistances, otherNearCats, otherCat, maxCloseCats, nearbyCatTrait);
					thisCat.ConsiderIfThisCatIsBuffedByOtherCat(buffedBy, otherCat);
					// Only one unprocessed cat is reported, and the caller handles it one level
					// deep.
					if(unprocessedCat == null && otherCat.CurrentNearCatThreshold < 0)
					{
						// otherwise infinite recursion!
						unprocessedCat = otherCat;
					}
				}
			}
			// sorted closest -> furthest, add the furthest first so the closer are drawn on top of them
			for (int i = Mathf.Min(maxCloseCats, numCatFound)-1; i >= 0; i--) 
			{
				res.Add(otherNearCats[i]);
			}
			return res;
		}
		
		/// <summary>
		/// Works out this cat's buff targets and what buffs it, updates glows and arrows on the
		/// involved cats, and returns the targets. It gives an empty list without a TickerInit and
		/// changes nothing when no drag started.
		/// </summary>
		private List<CatController> HighlightCloseCats(bool dragging)
		{
			List<CatController> highlightedCats = new List<CatController>();
			
			if(mTickerInit == null)
			{
				return highlightedCats;
			}
			int maxCloseCats = ButtonHandler.GetTicker().MaxCloseCats;
			if(mFilteredCatControllers != null && mFilteredCatControllers.Length > 0) 
			{
				ActorTrait nearbyCatTrait = ButtonHandler.GetTicker().CloseCatTrait;
				List<CatController> buffedBy = new List<CatController>();
				CatController unprocessedCat = null;
				if(maxCloseCats > 0) 
				{
					// given the provided range return the closest maxCloseCats
					mCurrentNearCatThreshold = mTickerInit.catData.nearRadius;
					maxCloseCats = maxCloseCats >= 0 ? maxCloseCats : mFilteredCatControllers.Length;
					int numCatFound = 0;
					highlightedCats = DiscoverNearCats(out unprocessedCat, out numCatFound, buffedBy, 
					                                   mFilteredCatControllers, this, 
					                                   maxCloseCats, nearbyCatTrait);
					// Each target gets a single arrow pointing back to this cat.
					List<CatController> buffedByParam = new List<CatController>(){this};
					for (int i = 0; i < mFilteredCatControllers.Length; i++) {
						CatController otherCat = mFilteredCatControllers[i];
						bool found = false;
						// numCatFound counts down as targets are matched, so the Contains check
						// stops once all of them have been found.
						if(numCatFound > 0) {
							found = highlightedCats.Contains(otherCat);
							if(found) {
								numCatFound--;
							}
						}						
						// While dragging, every cat's glow is set to whether it is a target; after
						// a drop only targets are switched on.
						if(dragging || found) 
						{
							otherCat.ShowBuffFX = found;
						}
						if(found) {
							otherCat.ShowBuffedBy(buffedByParam);
						}
						else {
							otherCat.ShowBuffedBy(null);
						}
					}
				}
				else 
				{
					// A cat that buffs nobody gets a reach of 0 so the others never count it as a
					// buffer, but it can still be buffed.
					mCurrentNearCatThreshold = 0.0f;
					for (int i = 0; i < mFilteredCatControllers.Length; i++) 
					{
						CatController otherCat = mFilteredCatControllers[i];
						if(otherCat != this) 
						{
							ConsiderIfThisCatIsBuffedByOtherCat(buffedBy, otherCat);
							if(unprocessedCat == null && otherCat.CurrentNearCatThreshold < 0)
							{
								// otherwise infinite recursion!
								unprocessedCat = otherCat;
							}
						}
					}
				}
				// The first cat whose reach is still unknown gets its own reach computed, so this
				// cat's buffed-by test against it is valid next time. This goes one level deep
				// only.
				if(unprocessedCat != null) 
				{
					
					int maxCloseCatCount = unprocessedCat.ButtonHandler.GetTicker().MaxCloseCats;
					if(maxCloseCatCount > 0) 
					{
						// populate near list for unprocessed cat
						ActorTrait otherNearbyCatTrait = unprocessedCat.ButtonHandler.GetTicker().CloseCatTrait;
						int otherNumCatFound = 0;
						CatController unprocessedCat2Iedit = null;
						List<CatController> buffedByDummy = new List<CatController>();
						unprocessedCat.mCurrentNearCatThreshold = unprocessedCat.mTickerInit.catData.nearRadius;
						DiscoverNearCats(out unprocessedCat2Iedit, out otherNumCatFound, buffedByDummy, 
							mFilteredCatControllers, unprocessedCat, maxCloseCatCount,
							otherNearbyCatTrait);
						// NOTE: only go 1 level deep not recursive
					}
					else 
					{
						unprocessedCat.mCurrentNearCatThreshold = 0.0f;
					}
				}
				// This cat glows and shows arrows when anything buffs it, otherwise both are
				// cleared.
				if(buffedBy.Count > 0) 
				{
					ShowBuffFX = true;
					ShowBuffedBy(buffedBy);
				}
				else 
				{
					ShowBuffFX = false;
					ShowBuffedBy(null);
				}
			}
			return highlightedCats;
		}
		
		/// <summary>
		/// Acts only on a change. Turning the buff effect on tints the cat cyan and attaches a
		/// pooled glow at the cat's hover height; turning it off tints back to white and returns
		/// the glow. The flag still changes when no cat instance exists.
		/// </summary>
		private bool ShowBuffFX {
			get {
				return mShowBuffFX;
			}
			set {
				if(mShowBuffFX != value) 
				{
					if (value) 
					{ 
						//show buff fx
						if(mCatInstance != null) 
						{
							if(TryTweakPriority(tweakPriority_CatBuffOn, 0.2f)) {
								GOTweaker.LerpColour(mCatInstance, 0.2f, Color.white, Color.cyan, GOTweaker.ColorSetterMode.ColorOnly, 8u, 1);
							}
							
							// create buff fx gameObject
							bool found = false;
							if(mBuffFXGO == null) 
							{
								if(mBuffFXPool != null) 
								{
									mBuffFXGO = mBuffFXPool.Create(out found);
									mBuffFXGO.transform.SetParent(mCatInstance.transform, false);
									// The hover height is divided by 2.3 × the data scale to
									// convert it into the cat instance's local units; without a
									// TickerInit the glow sits at the origin.
									mBuffFXGO.transform.localPosition = mTickerInit != null ? new UnityEngine.Vector3(0, mTickerInit.catData.hoverHeight / (2.3f * mTickerInit.catData.catScale), 0) : Vector3.zero;
									mBuffFXGO.transform.localScale = UnityEngine.Vector3.one;
									SetFrontBackLayersOfChildGO(mBuffFXGO);
									mAttachedGOs.Add(mBuffFXGO);
								}
								else 
								{
									Logger.Error(string.Format("Cat {0} has a null mBuffFXPool", mActorID));
								}
							}
						}
					}
					else 
					{
						//do not show
						if(mCatInstance != null) 
						{
							if(TryTweakPriority(tweakPriority_CatBuffOff, 0.2f)) {
								GOTweaker.LerpColour(mCatInstance, 0.2f, Color.cyan, Color.white, GOTweaker.ColorSetterMode.ColorOnly, 8u, 1);
							}
							if(mBuffFXGO != null) {
								RemoveAttachment(mBuffFXGO);
								mBuffFXGO.transform.SetParent(gameObject.transform.parent, false);
								mBuffFXPool.Recycle(mBuffFXGO);
								mBuffFXGO = null;
							}
						}
					}
					mShowBuffFX = value;
				}
			}
		}

		/// <summary>
		/// Returns every buff arrow to the pool and empties the map.
		/// </summary>
		private void ClearArrowBuffs() {
			if(mCurrentlyBuffedBy != null && mCurrentlyBuffedBy.Count > 0) {
				Dictionary<uint, UnityEngine.GameObject>.ValueCollection arrowGOList = mCurrentlyBuffedBy.Values;
				foreach (UnityEngine.GameObject val in arrowGOList) {
					RemoveAttachment(val);
					mBuffArrowFXPool.Recycle(val);
					val.transform.SetParent(gameObject.transform.parent, false);
				}
				mCurrentlyBuffedBy.Clear();
			}
		}
		
		/// <summary>
		/// Keeps one arrow per buffing cat, keyed by that cat's guid. New buffers get a pooled
		/// arrow parented to them, every arrow is re-aimed and stretched to the current distance,
		/// and arrows for buffers no longer listed are recycled. An empty or null list clears all
		/// arrows.
		/// </summary>
		private void ShowBuffedBy(List<CatController> buffedBy) {
			if(mCurrentlyBuffedBy == null) {
				mCurrentlyBuffedBy = new Dictionary<uint, UnityEngine.GameObject>();
			}
			if(buffedBy == null || buffedBy.Count == 0) {
				ClearArrowBuffs();
			}
			else {
				
				// This first scale uses this cat's own data to turn its hover height into local
				// units; the loop then reuses the variable for each buffing cat.
				float localScale = 1.0f/(2.3f * mTickerInit.catData.catScale);
				float arrowXPos = 120.0f;
				float arrowScaleYMag = 60.0f;
				List<uint> keyList = new List<uint>();
				// set arrows up for showing
				float buffedHover = ButtonHandler.GetTicker().Cat.data.hoverHeight * localScale;
				for (int i = 0; i < buffedBy.Count; i++) {
					CatController buffer = buffedBy[i];
					UnityEngine.GameObject val;
					uint key = buffer.ButtonHandler.GetTicker().Cat.guid;
					keyList.Add(key);
					bool added = false;
					if(!mCurrentlyBuffedBy.TryGetValue(key, out val)) {
						bool found = true;
						val = mBuffArrowFXPool.Create(out found);
						mCurrentlyBuffedBy[key] = val;
						mAttachedGOs.Add(val);
						added = true;
					}

					// The arrow's direction includes the hover height difference, so it runs
					// between the two cats' hover points rather than between their anchors.
					localScale = 1.0f/(2.3f * buffer.mTickerInit.catData.catScale);
					float bufferHover = buffer.ButtonHandler.GetTicker().Cat.data.hoverHeight * localScale;
					Vector3 parentRelativePos = buffer.transform.position - transform.position;
					parentRelativePos.z = 0;
					parentRelativePos.y += bufferHover - buffedHover;
					if(added) {
						val.transform.SetParent(buffer.transform, false);
						val.transform.localPosition = new Vector3(0, bufferHover + arrowXPos, 0);
					}
					// The arrow is stretched along Y by 60 per unit of distance, so it spans the
					// gap whatever the spacing.
					val.transform.localScale = new Vector3(100.0f, parentRelativePos.magnitude * arrowScaleYMag, 100.0f);
					// When the buffing cat's wrapper is mirrored relative to its parent, X is
					// negated so the arrow still aims at the right side.
					if((val.transform.parent.transform.parent.transform.localScale.x < 0.0f) != (val.transform.parent.localScale.x < 0.0f))
					{
						parentRelativePos.x = -parentRelativePos.x;
					}
					val.transform.localRotation = Quaternion.FromToRotation(Vector3.up, parentRelativePos);
				}
				
				// Stale keys are collected first and removed after the loop, because the
				// dictionary cannot change while it is being enumerated.
				List<uint> removeList = new List<uint>();
				foreach (KeyValuePair<uint, UnityEngine.GameObject> item in mCurrentlyBuffedBy) {
					if(!keyList.Contains(item.Key)) {
						// not found, remove
						RemoveAttachment(item.Value);
						mBuffArrowFXPool.Recycle(item.Value);
						item.Value.transform.SetParent(gameObject.transform.parent);
						removeList.Add(item.Key);
					}
				}
				
				for (int i = 0; i < removeList.Count; i++) {
					mCurrentlyBuffedBy.Remove(removeList[i]);
				}
			}
		}

		/// <summary>
		/// Multiplies the X scales from the bar up to the root. A negative product means the bar is
		/// mirrored, so its own X is negated to make it read normally again.
		/// </summary>
		private void CheckHealthBarFlip() {
			if(mHealthBarInstance != null) {
				float parentScale = mHealthBarInstance.transform.localScale.x;
				Transform curTrans = mHealthBarInstance.transform.parent;
				while(curTrans != null) {
					parentScale *= curTrans.localScale.x;
					curTrans = curTrans.parent;
				}
				if(parentScale < 0) {
					Vector3 localScale = mHealthBarInstance.transform.localScale;
					localScale.x = -localScale.x;
					mHealthBarInstance.transform.localScale = localScale;
				}
			}
		}
		
		/// <summary>
		/// A cat at or to the right of the DogPos1_1 anchor should face left (negative combined X
		/// scale). When the facing disagrees, the wrapper's X scale is negated: a cat at x 2,
		/// anchor at 0 and scale +1 becomes -1.
		/// </summary>
		public void CheckCatFacingDirection()
		{
			float parentScale = transform.parent.transform.localScale.x;
			float catScale = transform.localScale.x;
			Transform objToScaleTransform = CatPosLookup.GetObj (ActorPosition.DogPos1_1);
			bool catRightOfScreenCentre = transform.position.x >= objToScaleTransform.transform.position.x;
			bool facingLeft = (parentScale*catScale) < 0.0f;
			if(catRightOfScreenCentre != facingLeft) {
				catScale = -catScale;
				transform.localScale = new Vector3(catScale, transform.localScale.y, transform.localScale.z);
			}
		}

		/// <summary>
		/// Converts the pointer to world space with the main camera, keeping the wrapper's Z. The
		/// position is written to the wrapper and read back, then the wrapper is restored. The
		/// result is also stored as the last valid position.
		/// </summary>
		private Vector3 CalcMoveOffsetAndFlipCat(Vector3 mousePos)
		{
			CheckCatFacingDirection();
			CheckHealthBarFlip();
			int styleOffset = 5;
			Vector3 worldPosBefore = transform.position;
			Vector3 worldPosAfter = Camera.main.ScreenToWorldPoint(mousePos);
			worldPosAfter.z = transform.position.z;
			transform.position = worldPosAfter;
			Vector3 constrainedPos = transform.position;
			transform.position = worldPosBefore;
			if(styleOffset == 0) 
			{
				constrainedPos = mLastValidWorldPos;
			}
			else 
			{
				mLastValidWorldPos = constrainedPos;
			}
			constrainedPos.z = transform.position.z;
			return constrainedPos;
		}
		
		public void MoveToUserPosition(float x, float y) 
		{
			if(mCatInstance != null) 
			{
				MoveToUserPosition(mCatInstance, x, y);
			}
			if(mTombstoneInstance != null)
			{
				MoveToUserPosition(mTombstoneInstance, x, y);
			}
		}
		
		/// <summary>
		/// Sets the wrapper's local offset in the slot, with X multiplied by the parent's X scale,
		/// then fixes the facing and picks a height-based layer for the given object.
		/// </summary>
		public void MoveToUserPosition(UnityEngine.GameObject go, float x, float y)
		{
			float mod = transform.parent.transform.localScale.x;
			transform.localPosition = new Vector3(mod*x, y, transform.localPosition.z);
			CheckCatFacingDirection();
			mSortingLayerName = CatController.SetLayerFromHeight(go, transform.position.y);
			MoveOverlays();
		}
		
		public static string SetLayerFromHeight(UnityEngine.GameObject go, float y)
		{
			int maxIndex = 34;
			int minIndex = 1; //below this level there is no 'layerXX' (found in Unity Tags and Layers)
			float maxScreenPos = 4.5f; //on idle cat line...
			float minScreenPos = -5.0f; //at it's lowest y pos, bottom of screen
			//clamp between [0,1]
			float heightMod = Mathf.Clamp01((y-minScreenPos)/(maxScreenPos-minScreenPos));
			// Maps world y from -5 to 4.5 onto Layer01 to Layer34: y 0 gives 1 + (int)(33 × 0.526)
			// = 18, that is Layer18. Values outside the range are clamped to the end layers.
			int layerIndex = minIndex + (int)((maxIndex - minIndex)*heightMod);
			string layerName = "Layer" + layerIndex.ToString("00");
			int orderInLayer = 0;
			UITools.SetSpriteLayer(go, layerName, orderInLayer);
			return layerName;
		}

		/// <summary>
		/// Stores the caller's list itself, not a copy; OnDogExited removes entries from it and
		/// OnDestroy clears it.
		/// </summary>
		public void SetDamagedEnemies(List<IDogUI> damagedEnemies)
		{
			mDamagedEnemies = damagedEnemies;
		}
		
		/// <summary>
		/// Parents the shared selection marker to the cat instance, or to the wrapper when only a
		/// tombstone is shown, and places it at the hover height. A tombstone gets a fixed tuned
		/// scale, 64 by default.
		/// </summary>
		public bool CatSelected {
			get {
				return mCatCurrentlySelected;
			}
			set {
				if(value != mCatCurrentlySelected) 
				{
					if(value) {
						Transform parentTrans = mCatInstance != null ? mCatInstance.transform : transform;
						// The marker is created on first use and then moved between cats rather
						// than recreated.
						if(mCatCurrentlySelectedGO == null) {
							mCatCurrentlySelectedGO = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SelectedCatFX.ToString())) as UnityEngine.GameObject;
						}
						mCatCurrentlySelectedGO.transform.SetParent(parentTrans, false);
						mCatCurrentlySelectedGO.SetActive(true);
						SetFrontBackLayersOfChildGO(mCatCurrentlySelectedGO);
						// set at the cats hover height scaled to fit cat
						if(mTickerInit != null) {
							// On a live cat the marker's scale is divided by the data scale, so it
							// has the same size on every cat.
							if(mCatInstance != null) {
								mCatCurrentlySelectedGO.transform.localScale = UnityEngine.Vector3.one / mTickerInit.catData.catScale;
							}
							else {
								mCatCurrentlySelectedGO.transform.localScale = UnityEngine.Vector3.one * QuickTuner.Get("tombScale", 64f);
							}
							mCatCurrentlySelectedGO.transform.localPosition = new Vector3(0, mTickerInit.catData.hoverHeight, 0) / (2.3f * mTickerInit.catData.catScale);
						}
					}
					else {
						if(mCatCurrentlySelectedGO != null) {
							mCatCurrentlySelectedGO.SetActive(false);
						}
					}
					mCatCurrentlySelected = value;
				}
			}
		}

		public bool HasTrait(ActorTrait trait) {
			return ButtonHandler.GetTicker().HasTrait(trait);
		}
		
		// Global Tracking Variables

		// Used to maintain cat positions between saves. A cat's position is important
		// and the previous version of the game may have depended on the position being
		// persisted. Persisting this within the cat controller and relying on CatList
		// to restore/save it works.
		public int SlotIndex1 { get; set; } // 1->n

		public int ListIndex { get; set; } // 0->n-1

		// Global Status Variables

		private UnityEngine.GameObject mHealthBarInstance = null;
		private HPBarData mHPBarData = null;
		private UnityEngine.UI.Image mHPBar = null;
		
		public double MaxHealth { get; set; }

		private double mCurrHealth = 0.0;
		/// <summary>
		/// A health bar exists only while the cat shows in Normal mode below max health. The first
		/// damage takes a bar from the pool; reaching max health or leaving Normal mode returns it.
		/// For example, max 100: setting 80 shows the bar and setting 100 recycles it.
		/// </summary>
		public double CurrHealth {
			get {
				return mCurrHealth;
			}
			set {
				if(value != mCurrHealth) {
					mCurrHealth = value;
					bool healthBarRemoved = true;
					// update hp bar, but not if dog is not alive
					if(mDisplayMode == CatController.DisplayMode.Normal && mCurrHealth < MaxHealth) {
						healthBarRemoved = false;
						// A new bar sits 0.4 below the badge anchor and is parented to the cat
						// instance, so a cat instance must exist at this point.
						if(mHealthBarInstance == null && mHealthBarPool != null) 
						{
							bool createdNew;
							mHealthBarInstance = mHealthBarPool.Create(out createdNew);
							if(mHealthBarInstance == null) 
							{
								Debug.LogError("Could not create a cat health bar");
								return;
							}
							UnityEngine.GameObject badgePrefab = CatPrefabLoader.Get.LoadPrefabDirect(mActorID.ToString() + "Badge");
							Vector3 critBadgePos = UnityEngine.Vector3.zero;
							if(badgePrefab != null) 
							{
								critBadgePos = badgePrefab.transform.localPosition / 2.3f;
							}
							float offset_y = -0.4f;
							float barWidth = 0.5f; // offset on the +/-, 0.5 works with cats with change of localScale
							float barHeight = 0.75f;
							mHealthBarInstance.transform.SetParent(mCatInstance.transform, false);
							// The bar's X sign follows the slot's mirroring and the cat's facing,
							// and dividing by the combined scale keeps the bar the same size on
							// every cat.
							float catScaleX = transform.parent.transform.localScale.x * (mCatInstance.transform.localScale.x < 0 ? -1f : +1f);
							mHealthBarInstance.transform.localScale = new Vector3(barWidth * catScaleX, barHeight, 1) / mCombinedCatScale;
							mHealthBarInstance.transform.localPosition = critBadgePos + new Vector3(0, offset_y, 0);
							AddAttachment(mHealthBarInstance);
							mHPBarData = new HPBarData();
							mHPBarData.mMaxHP = MaxHealth;
							mHPBarData.mVisible = true;
							mHPBarData.mLerpedHP = value;
							mHPBar = mHealthBarInstance.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>();
							if(mHPBar == null) {
								Debug.LogError("Could not find HPBar Image component");
							}
							CheckHealthBarFlip();
						}
						GOPool pool = null;
						if(mHPBarData != null) 
						{
							mHPBarData.SetIndividualHP(pool, mHPBar, mHealthBarInstance.transform, value, MaxHealth, HPAnimStyle.Slide, 100.0f);
						}
					}
					// Also reached when the early return above is skipped and health is at max or
					// the cat is not in Normal mode.
					if(healthBarRemoved && mHealthBarInstance != null) 
					{
						RemoveAttachment(mHealthBarInstance);
						mHealthBarInstance.transform.SetParent(gameObject.transform.parent,false);
						mHealthBarPool.Recycle(mHealthBarInstance);
						mHealthBarInstance = null;
						mHPBarData = null;
						mHPBar = null;
					}
				}
			}
		}

		/// <summary>
		/// Ends any drag in progress so the ghost and drag priority do not outlive the cat.
		/// </summary>
		public void Kill()
		{
			PerformStopDrag();
		}
		
		public bool HasUI(ICatUI catUI)
		{
			return System.Object.ReferenceEquals(this, catUI);
		}
		
		/// <summary>
		/// Plays a level-up burst at the hover height at most once every 0.5 s; faster calls are
		/// dropped. The per-cat pool holds two bursts so overlapping level-ups can show.
		/// </summary>
		public void ShowCatLevelUpFX() {
			if(mCatInstance != null) 
			{
				if(mCatLevelUpFXGOPool == null) {
					mCatLevelUpFXGOPool = new GOPool(GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.LevelUpCatFX.ToString())) as UnityEngine.GameObject);
					mCatLevelUpFXGOPool.Prefill(2); // normally we just have 1 in the pool, 2 is a buffer for concurrent level ups
				}
				if(mCatLevelUpFXSpawnTimer <= 0.0f) {
					bool found;
					UnityEngine.GameObject go = mCatLevelUpFXGOPool.Create(out found);
					go.transform.SetParent(mCatInstance.transform, false);
					go.SetActive(true);
					SetChildGOLayersToFront(go);
					SpineTools.TriggerAnim(go, "Level_Up_FX");
					if(mTickerInit != null) {
						go.transform.localScale = UnityEngine.Vector3.one / mTickerInit.catData.catScale;
						go.transform.localPosition = new Vector3(0, mTickerInit.catData.hoverHeight, 0) / (2.3f * mTickerInit.catData.catScale);
					}
					mCatLevelUpFXSpawnTimer = 0.5f;
					// The recycle countdown starts only when no burst is queued; UpdateTimers then
					// returns the bursts one by one.
					if(mCatLevelUpFXGOs.Count == 0) {
						mCatLevelUpFXRecycleTimer = 2.0f;
					}
					mCatLevelUpFXGOs.Add(go);
					mAttachedGOs.Remove(go);
				}
			}
		}

		// Used only by cat switcher panel
		public void UpdatePowerTimer(double secondsRemaining)
		{
		}

		public void UpgradePurchased()
		{
			ShowCatLevelUpFX();
		}	
		
		/// <summary>
		/// Sets the starting display mode without spawning or removing instances, unlike
		/// SetNewDisplayMode.
		/// </summary>
		public void StartDead(bool isDead)
		{
			mDisplayMode = isDead ? mDisplayModeWhenDead : CatController.DisplayMode.Normal;
		}
		
		// Prioritising UI Tweaks
		public bool TryTweakPriority(int priority, float duration)
		{
			// Only the newest entry is compared: a request of equal or higher rank succeeds and
			// becomes the new head for its duration, while a lower one is refused. When the head
			// expires, older entries still running decide again.
			bool success = true;
			if(mPriorities.Count > 0 && mPriorities[0].priority > priority) 
			{
				success = false;
			}
			if(success) 
			{
				PriorityTimer pt = new PriorityTimer();
				pt.priority = priority;
				pt.timer = duration;
				mPriorities.Insert(0, pt);
			}
			return success;
		}
		
		/// <summary>
		/// Iterates backwards so removing an expired entry does not skip the next one.
		/// </summary>
		private void UpdateTweakPriorities(float deltaTime)
		{
			for (int i = mPriorities.Count-1; i >= 0; i--) 
			{
				PriorityTimer pt = mPriorities[i];
				pt.timer -= deltaTime;
				if(pt.timer <= 0.0f) 
				{
					mPriorities.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Removes every entry with that rank, whatever its remaining time.
		/// </summary>
		private void ClearTweakPriority(int priority)
		{
			for (int i = mPriorities.Count-1; i >= 0; i--) 
			{
				PriorityTimer pt = mPriorities[i];
				if(pt.priority == priority) 
				{
					mPriorities.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// True once CreateGOWrapper has given the wrapper its cat prefab.
		/// </summary>
		public bool IsReady {
			get {
				return mCatPrefab != null;
			}
		}
	}
}
