/*
 * Drives the visual for one enemy: CreateGOWrapper builds a wrapper object that holds this
 * controller, the prefab and a per-actor recoil length, and the first SetActorPosition call onto
 * the screen spawns the prefab under a looked-up point and tweens it in. Later position calls move
 * the wrapper or shrink the instance away. SetDogInstance finds the instance's Animator or
 * SkeletonAnimation, caches the anim lengths and strike-trigger times, and passes those times to
 * the damage trigger. PerformAction plays an attack anim, or a lunge tween when that anim is
 * missing, and deals damage at once if the anim has no strike triggers. Recoil picks a reaction by
 * severity, using two timers counted down in Update to throttle repeats and to keep attacks from
 * being cut off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;


namespace Catastrophe
{
	public class DogController : KoBaseMonoBehaviour, IDogUI, IEventListener, IWidgetUI
	{
		/// <summary>
		/// Both events are dispatched with this controller as the only argument.
		/// </summary>
		public const string DOG_PRESENT = "dogPresent";
		public const string DOG_EXITED = "dogExited";
		public const string cNormalAttack = "Attack";
		public const string cCritAttack = "Crit";
		public const string cRecoil = "Hit";
		public const string cIdleAnimName = "Idle";
		public const string cStrikeTrigger = "Strike";
		public const float UI_SCALE_FIX = 1.6f;

		/// <summary>
		/// Normal has the same value as HalfCrit, so every switch below handles Normal through the
		/// HalfCrit case.
		/// </summary>
		public enum RecoilType
		{
			None = 0,
			Quiver = 1,
			HalfCrit = 2,
			Crit = 3,
			Normal = HalfCrit,
		}

		private ActorPosition mCurrPos;
		private Animator mAnimator;
		private GameObject mDogInstance;
		private GameObject mDogPrefab;
		private IWidgetContainerUI mWidgetContainer;
		private Transform mInitTrans;
		private float mCombinedDogScale;
		private SkeletonAnimation mSkeletonAnim;
		/// <summary>
		/// Seconds left before another HalfCrit or Quiver recoil may start; UpdateTimers lowers it
		/// every frame, so it can go below zero.
		/// </summary>
		private float mNormalRecoilTimer;
		/// <summary>
		/// Seconds of the end of the recoil anim that a HalfCrit plays; CreateGOWrapper sets it per
		/// actor.
		/// </summary>
		private float mHalfRecoilDuration;
		/// <summary>
		/// Full length of the recoil anim, read in SetDogInstance and used as the lockout after a
		/// Crit recoil.
		/// </summary>
		private float mCritAnimDuration;
		private float mSizeScale;
		private ActorID mActorID;
		private ITriggerDamage mTriggerDamage;
		/// <summary>
		/// Strike-trigger counts per attack action; a zero count makes FailSafeDamageIfNoTriggers
		/// deal the damage immediately.
		/// </summary>
		private Dictionary<ActionID, int> mNumTriggers;
		private List<float> mNormalAttackTriggerTimes;
		private List<float> mCritAttackTriggerTimes;
		/// <summary>
		/// Seconds left in the current Spine attack anim; while it is positive, crit recoils are
		/// ignored.
		/// </summary>
		private float mAttackAnimTimer;

		/// <summary>
		/// Multiplied with the size scale and the prefab's own y scale to give mCombinedDogScale.
		/// </summary>
		public float dogScale = 56f;
		private bool mShow = true;

		public void SetSizeScale(float scale)
		{
			mSizeScale = scale;
		}

		protected override void Start()
		{
			base.Start();
			mNormalRecoilTimer = 0f;
			// Keeps a dictionary that SetDogInstance may already have filled if it ran before
			// Start.
			mNumTriggers = mNumTriggers ?? new Dictionary<ActionID, int>();
			// A position still at its default of zero is treated as off screen, the same way
			// SetActorPosition treats it.
			if (mCurrPos == 0)
			{
				mCurrPos = ActorPosition.OffScreen;
				mDogInstance = null;
			}
		}

		public ActorID ActorID
		{
			get { return mActorID; }
		}

		protected override void OnDestroy()
		{
			// Unity calls OnDisable before OnDestroy on an active object, so listeners can receive
			// DOG_EXITED twice for the same controller.
			KoEvents.DispatchEvent(DOG_EXITED, new object[] { this });
			GOTweaker.ForgetAbout(gameObject, false);
			base.OnDestroy();
		}

		void OnEnable()
		{
			KoEvents.DispatchEvent(DOG_PRESENT, new object[] { this });
		}

		void OnDisable()
		{
			KoEvents.DispatchEvent(DOG_EXITED, new object[] { this });
		}

		/// <summary>
		/// Timers keep running even before an instance exists; the instance's active state is
		/// re-applied from mShow every frame.
		/// </summary>
		void Update()
		{
			UpdateTimers();
			if (mDogInstance == null)
			{
				return;
			}
			mDogInstance.SetActive(mShow);
		}

		private void UpdateTimers()
		{
			mNormalRecoilTimer -= Time.deltaTime;
			mAttackAnimTimer -= Time.deltaTime;
		}

		public void SetHalfRecoilDuration(float duration)
		{
			mHalfRecoilDuration = duration;
		}

		public void Recoil(RecoilType recoilType)
		{
			Recoil(recoilType, false);
		}

		/// <summary>
		/// The first switch only classifies the type: HalfCrit, and Normal through it, and Crit
		/// count as crit recoils and are dropped while an attack anim is still running. Example: a
		/// Crit plays the whole recoil anim and sets the lockout to its length, so any HalfCrit or
		/// Quiver during it is ignored, while a HalfCrit with no lockout sets 0.3 s and plays only
		/// the last mHalfRecoilDuration seconds.
		/// </summary>
		public void Recoil(RecoilType recoilType, bool backgroundFX)
		{
			bool isCritRecoil = false;
			switch (recoilType)
			{
				case RecoilType.HalfCrit:
				case RecoilType.Crit:
					isCritRecoil = true;
					break;
				case RecoilType.None:
				case RecoilType.Quiver:
					break;
				default:
					throw new System.NotImplementedException("unknown case " + recoilType);
			}

			// don't interrupt an attack with a crit recoil
			if (isCritRecoil && mAttackAnimTimer > 0f)
			{
				return;
			}

			switch (recoilType)
			{
				case RecoilType.Crit:
					TriggerAnim(cRecoil);
					mNormalRecoilTimer = mCritAnimDuration;
					break;
				case RecoilType.HalfCrit:
					if (mNormalRecoilTimer <= 0f)
					{
						mNormalRecoilTimer = 0.3f;
						TriggerBriefAnim(cRecoil, mHalfRecoilDuration);
					}
					break;
				case RecoilType.Quiver:
					if (mNormalRecoilTimer <= 0f)
					{
						mNormalRecoilTimer = 0.15f;
						// A short shake tween on the instance; the 0.15 s lockout set above keeps
						// repeated quivers from stacking.
						GOTweaker.Move(mDogInstance, Vector3.zero, Vector3.zero, 0.01f, true, true, GOTweaker.MoveStyle.Linear, "DogShake", 19)
							.Oscillate(0.15f, 0f, 2f, Vector3.zero, new Vector3(3f, 0f, 0f), true, 19);
					}
					break;
				case RecoilType.None:
					break;
				default:
					throw new System.NotImplementedException("unknown case " + recoilType);
			}
		}

		/// <summary>
		/// The `this == null` test is Unity's check for a destroyed component. Spine is preferred
		/// over an Animator when both exist, and only the Spine path sets mAttackAnimTimer. So on
		/// Animator-only dogs, crit recoils are never blocked by an attack.
		/// </summary>
		private void TriggerAnim(string animName)
		{
			if (this == null)
			{
				return;
			}

			if (mSkeletonAnim != null)
			{
				if (animName == cNormalAttack || animName == cCritAttack)
				{
					if (mAttackAnimTimer > 0f)
					{
						Debug.LogWarning("triggering another attack anim before the previous one is finished on " + name);
					}
					// Warns on overlap but still restarts the timer from the new anim's full
					// length.
					mAttackAnimTimer = SpineTools.CalcAnimDuration(mSkeletonAnim, animName);
				}
				// Plays once and then returns to the idle anim.
				SpineTools.TriggerAnim(mSkeletonAnim.gameObject, animName, false, cIdleAnimName, null, 0f);
			}
			else if (mAnimator != null)
			{
				mAnimator.SetTrigger(animName);
			}
			else
			{
				Debug.LogErrorFormat("Trying to trigger anim '{0}' on dog '{1}' without an Animator or SkeletonAnimation", animName, name);
			}
		}

		/// <summary>
		/// Zero mix times make the anim snap in and out, and setting the track time to endTime
		/// minus duration skips to the last part. Example: with a 0.5 s recoil anim and a duration
		/// of 0.1 s, playback starts at 0.4 s, and the looping idle is queued right after.
		/// </summary>
		private void TriggerBriefAnim(string animName, float duration)
		{
			if (this == null)
			{
				Debug.LogWarningFormat("Trying to trigger anim '{0}' on a deleted dog", animName);
				return;
			}

			if (mSkeletonAnim != null)
			{
				// play only the tail end of the anim, then straight back to idle
				Spine.AnimationState animState = mSkeletonAnim.state;
				animState.Data.SetMix(animName, cIdleAnimName, 0f);
				animState.Data.SetMix(cIdleAnimName, cIdleAnimName, 0f);
				Spine.TrackEntry entry = animState.SetAnimation(0, animName, false);
				entry.Time = entry.endTime - duration;
				animState.AddAnimation(0, cIdleAnimName, true, 0f);
			}
			else if (mAnimator != null)
			{
				mAnimator.SetTrigger(animName);
			}
			else
			{
				Debug.LogErrorFormat("Trying to trigger anim '{0}' on dog '{1}' without an Animator or SkeletonAnimation", animName, name);
			}
		}

		/// <summary>
		/// Moves off screen, which starts the shrink and hide tweens, then detaches from the widget
		/// container.
		/// </summary>
		public void DespawnDeath()
		{
			ActorPos = ActorPosition.OffScreen;
			RemoveFromContainer();
		}

		/// <summary>
		/// Clearing tweens first cancels a pending hide from the earlier exit. The move then goes
		/// through the reveal branch of SetActorPosition, which reuses the cached instance.
		/// </summary>
		public void ReviveFromCache()
		{
			GOTweaker.ClearAllTweaks(mDogInstance, true);
			ActorPos = ActorPosition.DogPos1_1;
		}

		/// <summary>
		/// Coroutine; it must be run through StartCoroutine, and it appears at the first position
		/// after half a second.
		/// </summary>
		public IEnumerator TurnOnDog()
		{
			Debug.Log("Turning on dog in 0.5 seconds");
			yield return new WaitForSeconds(0.5f);
			ActorPos = ActorPosition.DogPos1_1;
		}

		public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
		{
			// A second container is logged as an error but still replaces the first.
			if (mWidgetContainer != null)
			{
				Logger.Error(string.Format("Dog '{0}' changing container? That doesn't sound right. Location='{1}.{2}'",
					name,
					KoSingletonManager<LocationManager>.Get.LocationNumber,
					KoSingletonManager<PlayerInfo>.Get.waveNumber));
			}
			mWidgetContainer = widgetContainer;
		}

		public void RemoveFromContainer()
		{
			if (mWidgetContainer != null)
			{
				mWidgetContainer.Remove(this);
				// Cleared so repeated calls, such as from DespawnDeath, do nothing.
				mWidgetContainer = null;
			}
		}

		public Vector2 FlatPosition
		{
			get
			{
				// Unity's overloaded null check returns zero once the object is destroyed.
				if (transform == null)
				{
					return Vector2.zero;
				}
				return transform.position;
			}
		}

		/// <summary>
		/// force re-applies the current position. NoAction only records the value with no visual
		/// change. mCurrPos is updated even when the point lookup fails.
		/// </summary>
		public void SetActorPosition(ActorPosition value, bool force)
		{
			if (value == mCurrPos && !force)
			{
				return;	// no change
			}

			if (value != ActorPosition.NoAction)
			{
				if (mCurrPos == ActorPosition.OffScreen || mCurrPos == 0)
				{
					// if current is off screen, we need to create or reveal the instance
					IDogUI unusedInterface = null;
					mInitTrans = CatPosLookup.GetObj(value);
					if (mInitTrans == null)
					{
						Debug.LogError("There is no point of interest defined for " + value);
					}
					else if (mDogInstance == null)
					{
						// The wrapper moves under the point first, so the instance created at the
						// point's position ends up at the wrapper's origin.
						gameObject.transform.SetParent(mInitTrans, false);
						gameObject.transform.localPosition = Vector3.zero;
						GameObject go = UIPopulator.AddAtPosition<IDogUI, DogController>(mDogPrefab, gameObject.transform, mInitTrans.position, false, out unusedInterface);

						// Lower points draw in front. Example: a point at y = 350 gets order 1650,
						// and one at y = 100 gets 1900.
						int sortingOrder = 2000 - (int)mInitTrans.position.y;
						string sortingLayerName = CatPosLookup.GetString(value);

						SetDogInstance(go, mSizeScale, sortingLayerName, sortingOrder);
						CatController.SetLayerFromHeight(mDogInstance, transform.position.y);

						// Grows from a tenth of the scale just set by SetDogInstance, over 0.6 s.
						GOTweaker.GrowScale(go, go.transform.localScale * 0.1f, go.transform.localScale, 0.6f, 20);
						GOTweaker.SetActiveInSeconds(mDogInstance, 0f, true, 20);
					}
					else
					{
						GOTweaker.SetActiveInSeconds(mDogInstance, 0f, true, 20);
						// The instance already exists from an earlier visit, so it is re-activated
						// and grown back to the cached combined scale.
						GOTweaker.GrowScale(mDogInstance, Vector3.one * 0.1f, Vector3.one * mCombinedDogScale, 0.6f, 20);
					}
				}
				else if (value == ActorPosition.OffScreen)
				{
					// shrink away, then hide
					GOTweaker.SetActiveInSeconds(mDogInstance, 2f, false, 20);
					// Shrinks to 2% over 0.7 s, and the object is set inactive after 2 s.
					GOTweaker.GrowScale(mDogInstance, mDogInstance.transform.localScale, mDogInstance.transform.localScale * 0.02f, 0.7f, 20);
				}
				else
				{
					// moving between on-screen positions
					Transform newTrans = CatPosLookup.GetObj(value);
					if (newTrans == null)
					{
						Debug.LogError("There is no point of interest defined for " + value);
					}
					else
					{
						int sortingOrder = 2000 - (int)newTrans.position.y;
						string sortingLayerName = CatPosLookup.GetString(value);
						gameObject.transform.SetParent(newTrans, false);
						gameObject.transform.localPosition = Vector3.zero;
						// The wrapper has moved, so resetting the instance's local position makes
						// it follow; its scale is also restored in case a tween left it partly
						// grown.
						MoveDogInstance(newTrans, sortingLayerName, sortingOrder);
					}
				}
			}
			mCurrPos = value;
		}

		/// <summary>
		/// Assigning through this property never forces, so setting the same position again does
		/// nothing.
		/// </summary>
		public ActorPosition ActorPos { get { return mCurrPos; } set { SetActorPosition(value, false); } }

		public bool Show
		{
			get
			{
				return mShow;
			}
			set
			{
				// Before an instance exists, changes are dropped and mShow keeps its old value.
				if (mShow != value && mDogInstance != null)
				{
					mShow = value;
					mDogInstance.SetActive(mShow);
				}
			}
		}

		/// <summary>
		/// The combined scale folds in the prefab's own y scale. Example: size scale 1, dogScale 56
		/// and a prefab y scale of 0.5 give 28. Reparenting keeps the world position from the
		/// spawn.
		/// </summary>
		public void SetDogInstance(GameObject go, float adjustScale, string sortingLayerName, int sortingWithinLayer)
		{
			if (go == null)
			{
				Debug.LogError("SetDogInstance called with a NULL game object");
				return;
			}

			if (mNumTriggers == null)
			{
				mNumTriggers = new Dictionary<ActionID, int>();
			}

			mDogInstance = go;

			UITools.SetSpriteLayer(mDogInstance, sortingLayerName, sortingWithinLayer);

			mCombinedDogScale = adjustScale * dogScale * mDogInstance.transform.localScale.y;
			Vector3 scale = Vector2.one * mCombinedDogScale;
			mDogInstance.transform.localScale = scale;

			mDogInstance.transform.SetParent(gameObject.transform, true);

			// Only the first Animator and first SkeletonAnimation found are used, and inactive
			// children are included.
			Animator[] animators = mDogInstance.GetComponentsInChildren<Animator>(true);
			if (animators.Length > 0)
			{
				mAnimator = animators[0];
			}

			SkeletonAnimation[] skeletonAnims = mDogInstance.GetComponentsInChildren<SkeletonAnimation>(true);
			if (skeletonAnims.Length > 0)
			{
				mSkeletonAnim = skeletonAnims[0];
				SpineTools.TriggerAnim(mSkeletonAnim.gameObject, cIdleAnimName, true, null, null, 0f);
				// Caches what Recoil and the damage timing need as soon as the Spine anim is
				// known.
				mCritAnimDuration = SpineTools.CalcAnimDuration(mSkeletonAnim, cRecoil);

				mNormalAttackTriggerTimes = SpineTools.ExtractTriggerTimesFromAnim(mSkeletonAnim, cNormalAttack, cStrikeTrigger);
				// A null list counts as zero triggers, which turns on the immediate-damage
				// fallback.
				mNumTriggers[ActionID.NormalAttack] = mNormalAttackTriggerTimes != null ? mNormalAttackTriggerTimes.Count : 0;

				mCritAttackTriggerTimes = SpineTools.ExtractTriggerTimesFromAnim(mSkeletonAnim, cCritAttack, cStrikeTrigger);
				mNumTriggers[ActionID.Crit] = mCritAttackTriggerTimes != null ? mCritAttackTriggerTimes.Count : 0;

				// Re-sends the fresh timings to any damage trigger that was stored earlier.
				SetUpDamageTrigger(mTriggerDamage);
			}

			// This only logs; the first components found are still used.
			if (animators.Length != 1 && skeletonAnims.Length != 1)
			{
				Debug.LogError(string.Format("Was expecting {0} to have 1 Animator or 1 SkeletonAnimation but it has {1} animators, {2} SkeletonAnimations",
					mDogInstance.name, animators.Length, skeletonAnims.Length));
			}
		}

		public void MoveDogInstance(Transform newTrans, string sortingLayerName, int sortingWithinLayer)
		{
			UITools.SetSpriteLayer(mDogInstance, sortingLayerName, sortingWithinLayer);
			mDogInstance.transform.localScale = Vector3.one * mCombinedDogScale;
			mDogInstance.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Static factory for the wrapper. The switch sets how much of the recoil anim a HalfCrit
		/// shows for each actor. Actors not listed get 0.166 s and an error log.
		/// </summary>
		public static GameObject CreateGOWrapper(string wrapperName, GameObject blockPrefab, Transform parentTransform, ActorID actorID, float sizeScale, int containerIndex, UIPopulator uiPopulator)
		{
			GameObject dogWrapper = new GameObject();
			dogWrapper.name = wrapperName;

			dogWrapper.transform.SetParent(parentTransform, false);
			dogWrapper.transform.localPosition = Vector3.zero;
			dogWrapper.transform.localScale = Vector3.one;
			DogController dogLogic = dogWrapper.AddComponent<DogController>();
			dogLogic.mActorID = actorID;
			dogLogic.mDogPrefab = blockPrefab;
			dogLogic.SetSizeScale(sizeScale);

			float halfRecoilDuration = 0.3f;
			switch (actorID)
			{
				case ActorID.EnemyDog1:
				case ActorID.EnemyDog2:
				case ActorID.EnemyDog3:
					halfRecoilDuration = 0.3f;
					break;
				case ActorID.EnemyDog4:
				case ActorID.EnemyDog5:
				case ActorID.EnemyDog6:
					halfRecoilDuration = 0.1f;
					break;
				case ActorID.EnemyDog7:
					halfRecoilDuration = 0.2f;
					break;
				case ActorID.EnemyDog8:
					halfRecoilDuration = 0.1f;
					break;
				case ActorID.EnemyDog9:
				case ActorID.EnemyDog10:
				case ActorID.EnemyDog11:
				case ActorID.EnemyDog12:
				case ActorID.EnemyDog13:
				case ActorID.EnemyDog14:
				case ActorID.EnemyDog15:
				case ActorID.EnemyDog16:
				case ActorID.EnemyDog17:
					halfRecoilDuration = 0.166f;
					break;
				case ActorID.EnemyRat1:
					halfRecoilDuration = 0.3f;
					break;
				case ActorID.EnemyRat2:
					halfRecoilDuration = 0.2f;
					break;
				case ActorID.EnemyRat3:
				case ActorID.EnemyRat4:
					halfRecoilDuration = 0.3f;
					break;
				case ActorID.EnemyRat5:
					halfRecoilDuration = 0.15f;
					break;
				case ActorID.EnemyRat6:
				case ActorID.EnemyRat7:
				case ActorID.EnemyRat8:
				case ActorID.EnemyRat9:
					halfRecoilDuration = 0.1f;
					break;
				case ActorID.EnemyBird1:
					halfRecoilDuration = 0.05f;
					break;
				case ActorID.EnemyBird2:
					halfRecoilDuration = 0.2f;
					break;
				case ActorID.EnemyBird3:
				case ActorID.EnemyBird4:
					halfRecoilDuration = 0.15f;
					break;
				case ActorID.EnemyBird5:
				case ActorID.EnemyBird6:
					halfRecoilDuration = 0.3f;
					break;
				case ActorID.EnemyBird7:
					halfRecoilDuration = 0.133f;
					break;
				case ActorID.EnemyBird8:
				case ActorID.EnemyBird9:
					halfRecoilDuration = 0.166f;
					break;
				case ActorID.EnemyReptile1:
					halfRecoilDuration = 0.2f;
					break;
				case ActorID.EnemyReptile2:
					halfRecoilDuration = 0.1f;
					break;
				case ActorID.EnemyReptile3:
				case ActorID.EnemyReptile4:
				case ActorID.EnemyReptile5:
				case ActorID.EnemyReptile6:
				case ActorID.EnemyReptile7:
				case ActorID.EnemyReptile8:
					halfRecoilDuration = 0.133f;
					break;
				case ActorID.EnemyBear1:
					halfRecoilDuration = 0.0333f;
					break;
				case ActorID.EnemyMouse1:
					halfRecoilDuration = 0.1333f;
					break;
				case ActorID.EnemyMouse2:
				case ActorID.EnemyMouse3:
				case ActorID.EnemyMouse4:
					halfRecoilDuration = 0.2333f;
					break;
				case ActorID.EnemyCoon1:
					halfRecoilDuration = 0.25f;
					break;
				case ActorID.EnemyCoon2:
				case ActorID.EnemyCoon3:
				case ActorID.EnemyCoon4:
					halfRecoilDuration = 0.2f;
					break;
				case ActorID.EnemyCoon5:
				case ActorID.EnemyCoon6:
				case ActorID.EnemyCoon7:
				case ActorID.EnemyCoon8:
				case ActorID.EnemyCoon9:
				case ActorID.EnemyCoon10:
				case ActorID.EnemyCoon11:
					halfRecoilDuration = 0.1f;
					break;
				case ActorID.EnemyDino1:
					halfRecoilDuration = 0.166f;
					break;
				default:
					halfRecoilDuration = 0.166f;
					Debug.LogError("halfRecoilDuration not set for " + actorID);
					break;
			}
			dogLogic.SetHalfRecoilDuration(halfRecoilDuration);

			return dogWrapper;
		}

		public void SetHP(double current, double max)
		{
		}

		public HPBarMode HPMode { get; set; }

		public float BossTimeRemaining { get; set; }

		/// <summary>
		/// A null damageTrigger keeps the one stored earlier. The listed special actions are logged
		/// and ignored, and any unlisted action throws.
		/// </summary>
		public void PerformAction(ActionID action, ITriggerDamage damageTrigger)
		{
			if (damageTrigger != null)
			{
				mTriggerDamage = damageTrigger;
			}

			switch (action)
			{
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.MissTimedAttackInput:
				case ActionID.HoldReadyForCrit:
				case ActionID.FirstStrike:
				case ActionID.ZeroDamageAttack:
					Debug.LogError("unexpected case " + action);
					break;
				case ActionID.Crit:
					TriggerAttack(cCritAttack);
					FailSafeDamageIfNoTriggers(action);
					break;
				case ActionID.NormalAttack:
					TriggerAttack(cNormalAttack);
					FailSafeDamageIfNoTriggers(action);
					break;
				default:
					throw new System.NotImplementedException("Unknown case " + action);
			}
		}

		public void FailSafeDamageIfNoTriggers(ActionID action)
		{
			switch (action)
			{
				case ActionID.NormalAttack:
				case ActionID.Crit:
					// without strike triggers in the anim, nothing would ever deal the damage
					if (mNumTriggers.ContainsKey(action) && mNumTriggers[action] == 0)
					{
						mTriggerDamage.Trigger(action, 0, 1);
						Debug.LogWarningFormat("Performing damage now as there a no {0} anim triggers for {1}", action, mActorID);
					}
					break;
				default:
					throw new System.NotImplementedException("Unknown case " + action);
			}
		}

		public void TriggerAttack(string animName)
		{
			if (mDogInstance == null)
			{
				return;
			}

			// Sent before any anim starts; when there is no instance, nothing is sent.
			KoEvents.DispatchEvent("ENEMY_FLINCH", new object[] { false, this.ActorID });

			if (SpineTools.HasAnimation(mSkeletonAnim, animName))
			{
				TriggerAnim(animName);
			}
			else
			{
				// no attack anim, so lunge forward and back instead
				float lungeDist = QuickTuner.Get<float>("lungeDist", 200f);
				float lungeForwardTime = QuickTuner.Get<float>("lungeForwardTime", 0.1f);
				float lungePause = QuickTuner.Get<float>("lungePause", 0.15f);
				float lungeBackTime = QuickTuner.Get<float>("lungeBackTime", 0.3f);

				GOTweaker.Sequence(mDogInstance, 73, new List<GOTweaker.GOTweakerUpdate>()
				{
					new GOTweaker.GOTweakerMove(Vector3.zero, Vector3.left * lungeDist, lungeForwardTime, true, GOTweaker.MoveStyle.AccAndDec, "lungeForward", 73),
					new GOTweaker.GOTweakerMove(Vector3.left * lungeDist, Vector3.left * lungeDist, lungePause, true, GOTweaker.MoveStyle.AccAndDec, "lungePause", 73),
					new GOTweaker.GOTweakerMove(Vector3.left * lungeDist, Vector3.zero, lungeBackTime, true, GOTweaker.MoveStyle.AccAndDec, "lungeBack", 73),
				});
			}
		}

		/// <summary>
		/// The timing lists stay null until SetDogInstance has found a SkeletonAnimation.
		/// </summary>
		public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
		{
			mTriggerDamage = damageTrigger;
			if (mTriggerDamage != null)
			{
				mTriggerDamage.SetTriggerTimings(ActionID.NormalAttack, mNormalAttackTriggerTimes);
				mTriggerDamage.SetTriggerTimings(ActionID.Crit, mCritAttackTriggerTimes);
			}
		}
	}
}
