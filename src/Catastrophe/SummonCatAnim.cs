/*
 * Plays a summon reveal for a cat: one or more Spine effect stages play in turn on a shared
 * anchor, then the cat pops in with a scale, drop and squash tween, and a callback from the caller
 * runs. StartAnim turns a start and end rarity into a stage chain. Each StartStagesN spawns its
 * effect objects hidden under the anchor, and Spine "Hook_Up" events pass control from one stage
 * to the next through a hook-up transition object. The last stage's cat-appear event calls
 * QuickCatPortIn, which sets the teleport state to Falling with a timer; Update counts that timer
 * down and invokes the stored callback on landing. Init, which Create calls, must run before any
 * non-quick StartAnim so the effect prefabs are loaded.
 */
using UnityEngine;
using Spine;
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>
	/// Single scene instance reached through Get. It holds the current cat object, the loaded
	/// effect prefabs and the port-in state machine that Update advances each frame.
	/// </summary>
	public class SummonCatAnim : KoBaseMonoBehaviour
	{
		/// <summary>
		/// Phase of the cat's drop. BoneControl makes Update start a fall tween in one frame and
		/// move on to Falling. Falling counts mStateTimer down to Landed and fires the finish
		/// callback once. Invalid and Landed do nothing.
		/// </summary>
		enum TeleportState
		{
			Invalid,
			BoneControl,
			Falling,
			Landed
		}

		/// <summary>
		/// Actor the current mCatGO was built from. StartAnim rebuilds the cat only when a
		/// different actor is asked for or no cat object exists.
		/// </summary>
		public  ActorID mCatID = ActorID.Cat0001;
		public GameObject mCatGO;


		/// <summary>
		/// Sorting layer given to every cat and effect renderer; the cat gets order 1 and effects
		/// order 50, so effects sort above the cat.
		/// </summary>
		const string FX_LAYER = "TutorialLayer";
		static SummonCatAnim _instance;
		public static SummonCatAnim Get { get { return _instance; } }

		/// <summary>
		/// Stored by StartAnim and invoked from Update when a fall ends. It stays set afterwards,
		/// so a later port-in without a new StartAnim calls it again.
		/// </summary>
		Action mOnCatAnimFinishedFunc;

		GameObject mSummon1Prefab;
        GameObject mSummon2Prefab;
        GameObject mSummon3Prefab;
        GameObject mSummon4Prefab;
		GameObject mSummonHookUpPrefab;
		/// <summary>
		/// Scene object named SummonFXAnchor that cat and effect objects are parented to; it is
		/// looked up on first use and cached.
		/// </summary>
		GameObject mSummonFXAnchor;

		/// <summary>
		/// Lazily builds the singleton on a new GameObject and loads the effect prefabs; later
		/// calls return the same instance.
		/// </summary>
		public static SummonCatAnim Create()
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("SummonCatAnim");
				_instance = go.AddComponent<SummonCatAnim> ();
				_instance.Init ();
			}
			return _instance;
		}

		/// <summary>
		/// Destroys the cat object and drops the static reference, so the next Create builds a
		/// fresh instance.
		/// </summary>
		public static void Shutdown()
		{
			if (_instance != null)
			{
				_instance.StopAnimsAndShutdown();
				_instance = null;
			}
		}

		/// <summary>
		/// Loads the four stage prefabs and the hook-up transition prefab used between stages.
		/// </summary>
		public void Init()
		{
			mSummon1Prefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SummonFX1);
			mSummon2Prefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SummonFX2);
			mSummon3Prefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SummonFX3);
			mSummon4Prefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SummonFX4);
			mSummonHookUpPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.SummonFXHookUp);
		}


        void StopAnimsAndShutdown()
        {
			GOTweaker.DestroyGO(ref mCatGO);
        }


		public void StartAnim(ActorID actorID, CatRarity startRarity, CatRarity endRarity, bool quickAnim, Action onCatAnimFinishedFunc)
		{
			// Reuses the existing cat when the actor matches; otherwise builds a new one, hidden
			// until the port-in shows it.
			if (mCatID != actorID || mCatGO == null)
			{
				CreateCat(actorID, false);
			}

			// Starts the cat nearly invisible; the port-in scale tween grows it from this same
			// 0.01 to mCatFinalScale.
			mCatGO.transform.localScale = Vector3.one * 0.01f;
			mOnCatAnimFinishedFunc = onCatAnimFinishedFunc;

			// The quick path skips every effect stage and drops the cat in at once.
			if (quickAnim)
			{
				QuickCatPortIn(QuickTuner.Get<float>("quickPortTime", 0.2f));
			}
			else
			{
				// remap rarity values
				int initialAnimation = 1;
				// Epic and Legendary share level 4, so there are four effect levels. An unknown
				// rarity logs an error and keeps level 1.
				int finalAnimation = 1;
				switch (startRarity)
				{
				case CatRarity.Common:   initialAnimation = 1; break;
				case CatRarity.Uncommon: initialAnimation = 2; break;
				case CatRarity.Rare:     initialAnimation = 3; break;
				case CatRarity.Epic:        initialAnimation = 4; break;
				case CatRarity.Legendary:   initialAnimation = 4; break;
				default:
					Debug.LogError ("unknown case " + startRarity);
					break;
				};
				switch (endRarity)
				{
				case CatRarity.Common:   finalAnimation = 1; break;
				case CatRarity.Uncommon: finalAnimation = 2; break;
				case CatRarity.Rare:     finalAnimation = 3; break;
				case CatRarity.Epic:        finalAnimation = 4; break;
				case CatRarity.Legendary:   finalAnimation = 4; break;
				default:
					Debug.LogError ("unknown case " + endRarity);
					break;
				};
				
				
				// Packs both levels into one key, with the start in the high nibble and the end in
				// the low one: Uncommon to Epic gives (2 << 4) + 4 = 0x24, which selects
				// StartAnim2to4. Only keys whose start is not above the end are listed. A
				// downgrade such as Rare to Common (0x31) logs an error and starts no stages.
				switch ((initialAnimation << 4) + finalAnimation)
				{
				case 0x11: StartAnim1(); break;
				case 0x12: StartAnim1to2(); break;
				case 0x13: StartAnim1to3(); break;
				case 0x14: StartAnim1to4(); break;
				case 0x22: StartAnim2(); break;
				case 0x23: StartAnim2to3(); break;
				case 0x24: StartAnim2to4(); break;
				case 0x33: StartAnim3(); break;
				case 0x34: StartAnim3to4(); break;
				case 0x44: StartAnim4(); break;
					
				default:
					Debug.LogError ("unknown case " + ((initialAnimation << 4) + finalAnimation));
					break;
				}
			}
		}

		/// <summary>
		/// Spine animation names played on each stage's effect object.
		/// </summary>
		const string ANIM_SUMMON_1 = "Summon_FX_1";
		const string ANIM_SUMMON_2 = "Summon_FX_2";
		const string ANIM_SUMMON_3 = "Summon_FX_3";
		const string ANIM_SUMMON_4 = "Summon_FX_4";

		const string BONE_CAT_CARD = "cat_card";
		/// <summary>
		/// Spine event on the final stage's animation that makes the cat appear (see CatPortIn).
		/// </summary>
		const string CAT_APPEAR_EVENT = "Turn_On_Cat_Card_Asset";	
		
		/// <summary>
		/// Cat size from its data multiplied by its prefab's y scale, computed in CreateCat.
		/// </summary>
		float mCatScale = 1f;
		/// <summary>
		/// Multiplier applied on top of mCatScale when the cat is attached. Update refreshes it
		/// from the tuner each frame, so a new value takes effect at the next CreateCat.
		/// </summary>
		float mTeleportCatScale = 0.25f;
		/// <summary>
		/// Extra factor for anchor-relative sizes and drop heights; nothing in this class changes
		/// it from 1.
		/// </summary>
		float mImageScale = 1f;

		TeleportState mTeleportState = TeleportState.Invalid;
		/// <summary>
		/// Seconds left in the Falling state, set to the fall or port duration when Falling begins.
		/// </summary>
		float mStateTimer = 0f;

		void Update()
		{
			mTeleportCatScale = QuickTuner.Get<float> ("teleportCatScale", 0.25f);

			if (mCatGO != null)
			{
				switch (mTeleportState)
                {
                    // Runs for a single frame. It drops the cat from its current world position to
                    // yPos (times mImageScale), keeping x and z, then squashes and restores it. It
                    // then hands over to Falling with the fall duration as the timer.
                    case TeleportState.BoneControl:
					{
                        Vector3 fromPos = mCatGO.transform.position;
                        Vector3 toPos = fromPos;
                        toPos.y = QuickTuner.Get<float>("yPos", -2f) * mImageScale;
                        float fallDur = QuickTuner.Get<float>("fallDuration", 0.2f);

                        float squashTime = QuickTuner.Get<float>("squashTime", 0.1f);
                        float squashValue = QuickTuner.Get<float>("squashValue", -0.1f);

						mStateTimer = fallDur;
						mTeleportState = TeleportState.Falling;


                        var tweenList = new List<GOTweaker.GOTweakerUpdate>()
                        {
                            new GOTweaker.GOTweakerMove(fromPos, toPos, fallDur, false, GOTweaker.MoveStyle.AccAndDec, "catFall", (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove),
                            new GOTweaker.GOTweakerSquashAndStretch(mCatGO, mCatGO.transform.localScale, 0f, squashValue, squashTime, GOTweaker.MoveStyle.Linear, (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove),
                            new GOTweaker.GOTweakerSquashAndStretch(mCatGO, mCatGO.transform.localScale, squashValue, 0f, squashTime, GOTweaker.MoveStyle.Linear, (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove),
                        };

                        GOTweaker.Sequence(mCatGO, (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove, tweenList)
							.TriggerAnimInSeconds(0f, "Idle", true, null, null, 0f, false, (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove)
							.TriggerAnimInSeconds(1f, "Crit", false, "Idle", null, 0f, false, (uint)HashedGOTweakerGroupIDs.SpacebotScaleAndMove);
					}
						break;

					case TeleportState.Falling:
						// The timer covers the move duration only, not the squash time.
						mStateTimer -= Time.deltaTime;
						if (mStateTimer <= 0f)
						{
							// Switching to Landed before the call means the callback runs once per
							// fall.
							mTeleportState = TeleportState.Landed;

							if (mOnCatAnimFinishedFunc != null)
							{
								mOnCatAnimFinishedFunc();
							}
						}
						break;

					case TeleportState.Landed:
					break;
				}
			}
		}



		/// <summary>
		/// Runs on every event of a stage's skeleton but acts only on Hook_Up. It shows the shared
		/// hook-up object and plays its animation. It then installs a handler on that object's
		/// skeleton which, on the hook-up's own Hook_Up event, shows nextGO and plays nextAnimName.
		/// endAction, if given, runs when that next animation ends. Because one hook-up object
		/// links every pair of stages, each call installs a handler aimed at its own next stage.
		/// </summary>
		void SummonSequence( Spine.Event e, GameObject goTween, SkeletonAnimation skelAnimTween, GameObject nextGO, string nextAnimName, Action endAction)
		{
			Debug.LogFormat ("SummonSequence Event {0} on frame {1}", "Hook_Up", Time.frameCount);
			if (e.Data.name == "Hook_Up")
			{
				goTween.SetActive (true);
				goTween.TriggerAnim("Summon_FX_Hook_Up");
				skelAnimTween.SetEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e2) =>
				{	
					if (e2.Data.name == "Hook_Up")
						{
							Debug.LogFormat ("Event {0} on {1} on frame {2}", "Hook_Up", goTween.name, Time.frameCount); 
							nextGO.SetActive (true);
							// Left null when there is no endAction, so intermediate stages pass no
							// end callback.
							Spine.AnimationState.StartEndDelegate ace = null;
							if (endAction != null)
							{
								ace = (Spine.AnimationState state2, int trackIndex2) => endAction ();
							}
							nextGO.TriggerAnim(nextAnimName, false, null, ace);	
						}
				});
			}	
		}

		/// <summary>
		/// Parents go1 under the anchor, keeping its local values. Under a RectTransform anchor the
		/// object takes the anchor's world position and a scale of mImageScale * scale. Otherwise
		/// it sits at the anchor's local origin with a scale of plain scale. With no anchor found
		/// it logs and returns, leaving go1 unparented with its scale untouched.
		/// </summary>
		void AttachedToAnchor(GameObject go1, float scale)
		{
			if (mSummonFXAnchor == null)
			{
				mSummonFXAnchor = GameObject.Find ("SummonFXAnchor");
				if (mSummonFXAnchor == null)
				{
					Debug.LogErrorFormat ("Could not find {0} gameObject. Is it active?", "SummonFXAnchor");
					return;
				}
			}
			go1.transform.SetParent (mSummonFXAnchor.transform, false);
			RectTransform rt = mSummonFXAnchor.transform as RectTransform;
			if (rt != null)
			{
				go1.transform.position = rt.position;
				go1.transform.localScale = Vector3.one * mImageScale * scale;
			}
			else
			{
				go1.transform.localPosition = Vector3.zero;
				go1.transform.localScale = Vector3.one * scale;
			}
		}

		/// <summary>
		/// Instantiates an effect prefab under the anchor at unit scale and returns its skeleton
		/// through skelAnim. It leaves the object inactive so the stage chain can switch it on when
		/// its turn comes, and puts its renderers on the FX layer at order 50.
		/// </summary>
		GameObject SpawnSummonGO(GameObject summonPrefab, out SkeletonAnimation skelAnim)
		{
			if(mSummonFXAnchor == null)
            {
				mSummonFXAnchor = GameObject.Find ("SummonFXAnchor");
            }
			GameObject goSummon = GameObject.Instantiate (summonPrefab) as GameObject;
			AttachedToAnchor(goSummon, 1f);

			skelAnim = goSummon.FindSkelAnim();
			goSummon.SetActive (false);

			RendererCache rc = new RendererCache(goSummon);
			KoRenderTools.SetRenderLayerAndOrder (rc.Renderers, FX_LAYER, 50);

			return goSummon;
		}

		/// <summary>
		/// Builds the cat for catID and replaces mCatGO only once the new object exists, so a
		/// failed load keeps the previous cat.
		/// </summary>
		public void CreateCat(ActorID catID, bool startActive)
		{
			mCatID = catID;

			mCatScale = CalcCatScale(mCatID);

			GameObject catPrefab = CatPrefabLoader.Get.LoadPrefabDirect(mCatID.ToString());
			if (catPrefab != null)
			{
				GameObject go = GameObject.Instantiate(catPrefab) as GameObject;
				if (go != null)
				{
					RendererCache rc = new RendererCache(go);
					KoRenderTools.SetRenderLayerAndOrder (rc.Renderers, FX_LAYER, 1);

					if (mCatGO != null)
					{
						GOTweaker.DestroyGO(ref mCatGO);
					}
				
					mCatGO = go;

					mCatGO.SetActive(startActive);

					// Folds the prefab's own y scale into the data scale before attaching. A
					// catScale of 1.2 and a prefab y scale of 2 give 2.4; with a teleport scale of
					// 0.25 the attached scale is 0.6.
					mCatScale *= go.transform.localScale.y;

					AttachedToAnchor(mCatGO, 1f * mTeleportCatScale * mCatScale);

					// Records the attached scale as the size the port-in tween grows the cat back
					// to after StartAnim shrinks it.
					mCatFinalScale = mCatGO.transform.localScale;

				}
			}
			else
			{
				Debug.LogError("could not find prefab for " + mCatID);
			}

		}

		/// <summary>
		/// Reads the cat's data scale from the live CharacterManager when one exists. Otherwise it
		/// uses a dictionary loaded once from StaticData/Cats and kept in mCats, keyed by the actor
		/// name converted with StringToUInt.
		/// </summary>
		public float CalcCatScale(ActorID catID)
		{
			CatData cd = null;

			if (KoSingletonManager<CharacterManager>.GetAsIs != null)
			{
				cd = KoSingletonManager<CharacterManager>.GetAsIs.GetCatData(catID);
				return cd.catScale;
			}

			if (mCats != null)
			{
				cd = mCats[catID.ToString().StringToUInt()];
				return cd.catScale;
			}

			mCats = CharacterManager.LoadCats("StaticData/Cats");
			cd = mCats[catID.ToString().StringToUInt()];
			return cd.catScale;
		}
		Dictionary<uint, CatData> mCats;


		Vector3 mCatFinalScale = Vector3.one;


		/// <summary>
		/// Makes the cat appear. It shows the cat and grows it from 0.01 to mCatFinalScale over
		/// portTime. In a separate sequence the cat moves from (0, 0, 150) to yPos, then squashes
		/// and restores. Finally it sets Falling with portTime as the timer so Update fires the
		/// finish callback. With no cat it logs and returns, leaving the state untouched.
		/// </summary>
		public void QuickCatPortIn(float portTime)
		{
			if (mCatGO == null)
			{
				Debug.LogError ("mCatGO==null");
				return;
			}

			float squashTime = QuickTuner.Get<float>("squashTime", 0.1f);
			float squashValue = QuickTuner.Get<float>("squashValue", -0.05f);
			GOTweaker.MoveStyle scaleMoveStyle = QuickTuner.Get<GOTweaker.MoveStyle>("catScaleStyle", GOTweaker.MoveStyle.Acceleration2);
			GOTweaker.MoveStyle fallMoveStyle = QuickTuner.Get<GOTweaker.MoveStyle>("catFallStyle", GOTweaker.MoveStyle.Acceleration);

			Vector3 fromPos = Vector3.zero;
			fromPos.z = 150;
			Vector3 toPos = fromPos;
            toPos.y = QuickTuner.Get<float>("yPos", -2f) * mImageScale;

			mCatGO.transform.localScale = Vector3.one * 0.01f;
			mCatGO.SetActive (true);
			mCatGO.MoveScale(Vector3.one * 0.01f, mCatFinalScale, portTime, scaleMoveStyle, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove);

			var tweenList = new List<GOTweaker.GOTweakerUpdate>()
            {
				new GOTweaker.GOTweakerMove(fromPos, toPos, portTime, true, fallMoveStyle, "portIn", (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove),
				new GOTweaker.GOTweakerSquashAndStretch(mCatGO, mCatFinalScale, 0f, squashValue, squashTime, GOTweaker.MoveStyle.Linear, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove),
				new GOTweaker.GOTweakerSquashAndStretch(mCatGO, mCatFinalScale, squashValue, 0f, squashTime, GOTweaker.MoveStyle.Linear, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove),
			};

            GOTweaker.Sequence(mCatGO, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove, tweenList)
				.TriggerAnimInSeconds(0f, "Idle", true, null, null, 0f, false, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove)
				.TriggerAnimInSeconds(1f, "Crit", false, "Idle", null, 0f, false, (uint)HashedGOTweakerGroupIDs.QuickSpacebotScaleAndMove);


			mStateTimer = portTime;
			mTeleportState = TeleportState.Falling;
		}

        /// <summary>
        /// Spine event handler hooked onto the last stage of each chain. Only the cat-appear event
        /// starts the port-in, using the portTime tuner value.
        /// </summary>
        public void CatPortIn(Spine.AnimationState state, int trackIndex, Spine.Event e)
		{

            if (e.Data.name == CAT_APPEAR_EVENT && mCatGO != null)
			{
				QuickCatPortIn(QuickTuner.Get<float>("portTime", 0.3f));
			}
		}


		/// <summary>
		/// Single-stage reveal: hides the cat, lets the stage's cat-appear event start the port-in,
		/// and destroys the effect object shortly after its animation ends.
		/// </summary>
		public void StartStages1(GameObject summonPrefabStage1, string animStage1)
		{
			float finalCleanupDelay = QuickTuner.Get<float>( "cleanUpDelay", 0.01f);

			// create summon bits & pieces
			SkeletonAnimation skelAnim;
			GameObject go1 = SpawnSummonGO(summonPrefabStage1, out skelAnim);

			// start fx
			mCatGO.SetActive(false);
			skelAnim.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) => CatPortIn(state, trackIndex, e));

			go1.SetActive (true);

			go1.TriggerAnim(animStage1, false, null, (Spine.AnimationState state2, int trackIndex2) => 
			    {
					GOTweaker.DestroyInSeconds(go1, finalCleanupDelay);
				}
			);
		}

		/// <summary>
		/// Two-stage reveal: stage 1 plays at once, and its Hook_Up event runs the hook-up
		/// transition that starts stage 2. When stage 2 ends, all three effect objects are
		/// destroyed. Stage 2's cat-appear event starts the port-in.
		/// </summary>
		public void StartStages2(GameObject summonPrefabStage1, GameObject summonPrefabStage2, string animStage1, string animStage2)
		{
			// spawns tween
			SkeletonAnimation skelAnimTween;
			GameObject goTween = SpawnSummonGO(mSummonHookUpPrefab, out skelAnimTween);

            float finalCleanupDelay = QuickTuner.Get<float>("cleanUpDelay", 0.01f);

			mCatGO.SetActive(false);

			// create summon bits & pieces
			SkeletonAnimation skelAnim1;
			GameObject go1 = SpawnSummonGO (summonPrefabStage1, out skelAnim1);
			SkeletonAnimation skelAnim2;
			GameObject go2 = SpawnSummonGO (summonPrefabStage2, out skelAnim2);

			// start fx
			go1.SetActive (true);
			go1.TriggerAnim(animStage1);

			skelAnim1.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go2, animStage2,() =>
					{
						GOTweaker.DestroyInSeconds(goTween, finalCleanupDelay);
						GOTweaker.DestroyInSeconds(go1, finalCleanupDelay);
						GOTweaker.DestroyInSeconds(go2, finalCleanupDelay);
					}
				);
			});

			// catch Cat port in
			skelAnim2.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) => CatPortIn(state, trackIndex, e));
			
		}
		
		/// <summary>
		/// Three-stage reveal chained the same way: stage 1's Hook_Up leads to stage 2 and stage
		/// 2's to stage 3. Only the last link carries the cleanup that destroys the hook-up object
		/// and all three stage objects. Stage 3's cat-appear event starts the port-in.
		/// </summary>
		public void StartStages3(GameObject summonPrefabStage1, GameObject summonPrefabStage2, GameObject summonPrefabStage3, string animStage1, string animStage2, string animStage3)
		{

			// spawns tween
			SkeletonAnimation skelAnimTween;
			GameObject goTween = SpawnSummonGO(mSummonHookUpPrefab, out skelAnimTween);

            float finalCleanupDelay = QuickTuner.Get<float>("cleanUpDelay", 0.01f);

			// create summon bits & pieces
			SkeletonAnimation skelAnim1;
			GameObject go1 = SpawnSummonGO(summonPrefabStage1, out skelAnim1);
			SkeletonAnimation skelAnim2;
			GameObject go2 = SpawnSummonGO (summonPrefabStage2, out skelAnim2);
			SkeletonAnimation skelAnim3;
			GameObject go3 = SpawnSummonGO (summonPrefabStage3, out skelAnim3);


			// start fx
			go1.SetActive (true);
			go1.TriggerAnim(animStage1);

            mCatGO.SetActive (true);

			skelAnim1.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go2, animStage2, null);
			});
			
			skelAnim2.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go3, animStage3, () =>
				{
					GOTweaker.DestroyInSeconds(goTween, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go1, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go2, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go3, finalCleanupDelay);				
				});
			});

			skelAnim3.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) => CatPortIn(state, trackIndex, e));
			
		}
		
		
		/// <summary>
		/// Four-stage reveal built like StartStages3 with one more link. Cleanup of all five effect
		/// objects hangs on the end of stage 4, and stage 4 triggers the port-in.
		/// </summary>
		public void StartStages4(GameObject summonPrefabStage1, GameObject summonPrefabStage2, GameObject summonPrefabStage3, GameObject summonPrefabStage4, string animStage1, string animStage2, string animStage3, string animStage4)
		{
			
			// spawns tween
			SkeletonAnimation skelAnimTween;
			GameObject goTween = SpawnSummonGO(mSummonHookUpPrefab, out skelAnimTween);
			
            float finalCleanupDelay = QuickTuner.Get<float>("cleanUpDelay", 0.01f);

            // create summon bits & pieces
			SkeletonAnimation skelAnim1;
			GameObject go1 = SpawnSummonGO(summonPrefabStage1, out skelAnim1);
			SkeletonAnimation skelAnim2;
			GameObject go2 = SpawnSummonGO(summonPrefabStage2, out skelAnim2);
			SkeletonAnimation skelAnim3;
			GameObject go3 = SpawnSummonGO(summonPrefabStage3, out skelAnim3);
			SkeletonAnimation skelAnim4;
			GameObject go4 = SpawnSummonGO(summonPrefabStage4, out skelAnim4);

			// start fx
			go1.SetActive (true);
			go1.TriggerAnim(animStage1);
			
			mCatGO.SetActive (true);

			skelAnim1.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go2, animStage2, null);
			});
			
			skelAnim2.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go3, animStage3, null);
			});
			
			skelAnim3.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) =>
			{
				SummonSequence(e, goTween, skelAnimTween, go4, animStage4, () =>
				{
					GOTweaker.DestroyInSeconds(goTween, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go1, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go2, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go3, finalCleanupDelay);
					GOTweaker.DestroyInSeconds(go4, finalCleanupDelay);
				});
			});
			
			skelAnim4.AddEventHandlerToAnim((Spine.AnimationState state, int trackIndex, Spine.Event e) => CatPortIn(state, trackIndex, e));
			
		}
		
		/// <summary>
		/// Single-level reveals, one per rarity level, chosen when the start and end levels match.
		/// </summary>
		public void StartAnim1()
		{
			StartStages1(mSummon1Prefab, ANIM_SUMMON_1);
		}
		
		public void StartAnim2()
		{
			StartStages1(mSummon2Prefab, ANIM_SUMMON_2);
		}
		
		public void StartAnim3()
		{
			StartStages1(mSummon3Prefab, ANIM_SUMMON_3);
		}
		
		public void StartAnim4()
		{
			StartStages1(mSummon4Prefab, ANIM_SUMMON_4);
		}
		
		/// <summary>
		/// Upgrade reveals play every level from start to end, so the stage count is end minus
		/// start plus one: 1to2 uses two stages and 2to4 uses three.
		/// </summary>
		public void StartAnim1to2()
		{
			StartStages2(mSummon1Prefab, mSummon2Prefab, ANIM_SUMMON_1, ANIM_SUMMON_2);		
		}
		
		public void StartAnim1to3()
		{
			StartStages3(mSummon1Prefab, mSummon2Prefab, mSummon3Prefab, ANIM_SUMMON_1, ANIM_SUMMON_2, ANIM_SUMMON_3);		
		}
		
		public void StartAnim1to4()
		{
			StartStages4(mSummon1Prefab, mSummon2Prefab, mSummon3Prefab, mSummon4Prefab, ANIM_SUMMON_1, ANIM_SUMMON_2, ANIM_SUMMON_3, ANIM_SUMMON_4);		
		}
		
		public void StartAnim2to3()
		{
			StartStages2(mSummon2Prefab, mSummon3Prefab, ANIM_SUMMON_2, ANIM_SUMMON_3);		
		}
		public void StartAnim3to4()
		{
			StartStages2(mSummon3Prefab, mSummon4Prefab, ANIM_SUMMON_3, ANIM_SUMMON_4);		
		}
		
		public void StartAnim2to4()
		{
			StartStages3(mSummon2Prefab, mSummon3Prefab, mSummon4Prefab, ANIM_SUMMON_2, ANIM_SUMMON_3, ANIM_SUMMON_4);		
		}

	}
}
