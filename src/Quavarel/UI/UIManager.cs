/*
 * Keeps every spawned UI entity in one list per UIEntityType and drives their creation, layering
 * and removal. A spawn builds a handle from a prototype (string IDs go through the subclass's
 * GetPrototype), instantiates its prefab, registers and parents it, initializes it, then calls
 * Sort. Deferred spawns wait in spawnRequests until Update finds their count criteria met.
 * Despawning takes the handle out of its list and destroys it, either at once or after an animator
 * stops, then sorts again. Sort also drives the popup blocker: shade and blur fades run as
 * coroutines that share popupBlockerState and the fading flag, and fullScreenCount feeds
 * IsFullScreenObscured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel.Extensions;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Subclasses must implement GetPrototype. Overrides of Awake or Update need the base call,
    /// since Awake creates the per-type lists and Update drains queued spawns.
    /// </summary>
    public abstract class UIManager : KoBaseMonoBehaviour, IUIManager
    {
        /// <summary>
        /// Event names dispatched through KoEvents: the spawned event carries the handle, and the
        /// terminated event carries only the prototype.
        /// </summary>
        public const string UI_ENTITY_SPAWNED = "uiEntitySpawned";
        public const string UI_ENTITY_TERMINATED = "uiEntityTerminated";

        /// <summary>
        /// Toggled as a whole by HideEntities and RecoverEntities; the entity lists are not
        /// touched.
        /// </summary>
        [SerializeField]
        protected GameObject root;
        /// <summary>
        /// Parents for panels, popups and tabs, chosen by the prototype's EntityType in
        /// _FinishSpawningHandle. SetImageAsPenultimateChild also only acts on blocker images
        /// placed under popupRoot.
        /// </summary>
        [SerializeField]
        protected GameObject panelRoot;		
        [SerializeField]
        protected GameObject popupRoot;
        [SerializeField]
        protected GameObject tabRoot;
        
        /// <summary>
        /// Shade image, faded toward popupActiveColor while Shade popups are open and deactivated
        /// after it fades out. It is kept directly behind the last popup in the sorted list.
        /// </summary>
        [Header("Popup Blocker")]
        [SerializeField]
        protected Image popupBlockerImage;
        /// <summary>
        /// Tint image for Blur50 popups; it receives a newly generated blurred texture on each
        /// fade-in.
        /// </summary>
        [SerializeField]
        protected Image popupBlockerImageBlur;
        /// <summary>
        /// Fade length in seconds. The fade coroutines add Time.fixedDeltaTime once per fixed
        /// update, so a value of 0 or less skips straight to the final state.
        /// </summary>
        [SerializeField]
        protected float popupBlockerFadeTime;
        /// <summary>
        /// Target color of the shade fade-in; the fade-out targets fully transparent black.
        /// </summary>
        [SerializeField]
        protected Color popupActiveColor;

        /// <summary>
        /// Shared by the shade and blur fades. It reads Animating while either fade steps, then
        /// takes the target state of whichever fade finishes; IsFadedIn reads it.
        /// </summary>
        protected PopupBlockerState popupBlockerState = PopupBlockerState.FadedOut;
        /// <summary>
        /// Kept so a new fade can stop the running one before it starts. Each is cleared when its
        /// fade runs to completion.
        /// </summary>
        protected Coroutine blockerAnimationRoutine = null;
        protected Coroutine blockerAnimationRoutineBlur = null;
        /// <summary>
        /// Number of UpdateAnimator coroutines still running.
        /// </summary>
        protected int animationCount = 0;
        /// <summary>
        /// Blur50 and Fullscreen opens minus their closes. IsFullScreenObscured treats any positive
        /// value as obscured.
        /// </summary>
        private int fullScreenCount;

        /// <summary>
        /// Resolves IDs for the string-based spawn overloads. When it returns null, those overloads
        /// return null without spawning anything.
        /// </summary>
        public abstract IUIPrototype GetPrototype(string prototypeID);

        /// <summary>
        /// One list per UIEntityType, created in Awake. Sort keeps each list ordered by layerZ and
        /// then by spawn time.
        /// </summary>
        protected Dictionary<UIEntityType, List<UIHandle>> entities = new Dictionary<UIEntityType, List<UIHandle>>();
        /// <summary>
        /// Deferred spawns. The list is re-sorted by SpawnRequest ordering on every add and drained
        /// in Update.
        /// </summary>
        protected List<SpawnRequest> spawnRequests = new List<SpawnRequest>(16);

		/// <summary>
		/// Blocker fade state; Animating covers every frame in which a fade coroutine is stepping.
		/// </summary>
		protected enum PopupBlockerState
		{
			FadedOut,
			FadedIn,
			Animating
		}

        #region Code
        #region Initialization
        protected UIManager()
        {
        }

        /// <summary>
        /// Creates an empty list for every UIEntityType value, so entities[type] and GetSearchList
        /// find a key afterwards. Spawning before this runs would fail on those lookups.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Array values = Enum.GetValues(typeof(UIEntityType));
            for (int index = 0; index < values.Length; ++index)
            {
                entities[(UIEntityType)values.GetValue(index)] = new List<UIHandle>();
            }
        }

        /// <summary>
        /// Tries the queued requests every frame in their sorted order. A spawn made here raises
        /// the counts at once, so a later request in the same pass is checked against the new
        /// numbers. The index-- after RemoveAt keeps the following request from being skipped.
        /// </summary>
        protected virtual void Update()
        {
            for (int index = 0; index < spawnRequests.Count; ++index)
            {
                SpawnRequest request = spawnRequests[index];
                if (IsCriteriaMet(request.criteria))
                {
                    _FinishSpawningHandle(request.handle, request.args);
                    spawnRequests.RemoveAt(index--);
                }
            }
        }
        #endregion

        #region Properties
        public int AnimationCount
        {
            get { return animationCount; }
            protected set { animationCount = value; }
        }        

        /// <summary>
        /// Returns true only when all four world corners of the element's RectTransform fall inside
        /// the screen rectangle, mapped into world space by the canvas's worldCamera. Returns false
        /// for a null element, or when no canvas or no camera is found.
        /// </summary>
        public static bool IsUIElementVisible(MaskableGraphic element)
        {
            if (element != null)
            {
                // Falls back to a parent Canvas when element.canvas is not set.
                Canvas root = element.canvas;
                if (!root)
                    root = element.GetComponentInParent<Canvas>();
                if (!root || !root.worldCamera)
                {
                    Debug.LogWarningFormat("element {0} has a canvas with a NULL camera", element.name);
                    return false;
                }

                Vector3 worldOrigin = root.worldCamera.ScreenToWorldPoint(Vector3.zero);
                Vector3 worldExtents = root.worldCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
                // Built from the world positions of the screen's bottom-left corner and its
                // width-and-height point. Contains then tests only x and y.
                Rect screenRect = new Rect(worldOrigin, new Vector2(worldExtents.x - worldOrigin.x, worldExtents.y - worldOrigin.y));

                RectTransform rectTransform = element.GetComponent<RectTransform>();

                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);

                bool result = true;
                // Stops at the first corner outside the screen and logs that corner's index and
                // position.
                for (int x = 0; x < corners.Length && result; x++)
                {
                    result = screenRect.Contains(corners[x]);

                    if (!result)
                        KoLogger.Log(string.Format("{0}: {1}", x, corners[x]));
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// False while a fade is Animating; true only after a fade-in has completed.
        /// </summary>
        public bool IsFadedIn { get { return popupBlockerState == PopupBlockerState.FadedIn; } }
        #endregion

        #region IUIManager
        /// <summary>
        /// Deactivates root only. Handles stay registered, so counts, queries and Sort still see
        /// them.
        /// </summary>
        public virtual void HideEntities()
        {
            root.SetActive(false);
        }

        public virtual void RecoverEntities()
        {
            root.SetActive(true);
        }

		/// <summary>
		/// Compares by reference within the list for the handle's prototype type. A handle still
		/// waiting in spawnRequests is in no list, so this returns false for it.
		/// </summary>
		public virtual bool IsHandleSpawned(UIHandle handle)
		{
			bool result = false;

			if (handle != null)
			{
				List<UIHandle> listToSearch = GetSearchList(handle.prototype.EntityType);
				if (listToSearch != null)
				{
					for (int index = 0; index < listToSearch.Count; ++index)
					{
						if (listToSearch[index] == handle)
						{
							result = true;
							break;
						}
					}

				}
				else
				{
					Debug.LogErrorFormat("[UIManager] IsHandleSpawned: Unknown UI entity type \"{0}\"", handle.prototype.EntityType.ToString());
				}
			}
			else
			{
				Debug.LogError("[UIManager] IsHandleSpawned: The provided handle is null");
			}

			return result;
		}

		/// <summary>
		/// Scans every list, comparing each entity's Prototype.ID, which _FinishSpawningHandle
		/// sets. There is no early exit, so every entry is visited.
		/// </summary>
		public virtual bool IsIDSpawned(string prototypeID)
		{
			bool result = false;

			if (!string.IsNullOrEmpty(prototypeID))
			{
				entities.ForEachValue(delegate (List<UIHandle> entityList)
				{
					for (int index = 0; index < entityList.Count; ++index)
					{
						UIHandle handle = entityList[index];
						if (handle.entity.Prototype.ID == prototypeID)
						{
                            result = true;
						}
					}
				});
			}
			else
			{
				Debug.LogError("[UIManager] IsIDSpawned: The provided handle is null");
			}

			return result;
		}

		/// <summary>
		/// Same scan as IsIDSpawned, matching Prototype.Category instead.
		/// </summary>
		public virtual bool IsCategorySpawned(string category)
		{
			bool result = false;

			if (!string.IsNullOrEmpty(category))
			{
				entities.ForEachValue(delegate (List<UIHandle> entityList)
				{
					for (int index = 0; index < entityList.Count; ++index)
					{
						UIHandle handle = entityList[index];
						if (handle.entity.Prototype.Category == category)
						{
							result = true;
						}
					}
				});
			}
			else
			{
				Debug.LogError("[UIManager] IsCategorySpawned: The provided handle is null");
			}

			return result;
		}

        /// <summary>
        /// Checks with IsIDSpawned first, then scans again. Because the loop keeps going after a
        /// match, handle receives the last matching entry visited.
        /// </summary>
        public bool GetSpawnedEntity(string prototypeID, out UIHandle handle)
        {
            handle = null;
            UIHandle handleFound = null;

            if(!IsIDSpawned(prototypeID))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(prototypeID))
            {
                entities.ForEachValue(delegate (List<UIHandle> entityList)
                {
                    for (int index = 0; index < entityList.Count; ++index)
                    {
                        if (entityList[index].entity.Prototype.ID == prototypeID)
                        {
                            // Overwritten by each later match.
                            handleFound = entityList[index];
                        }
                    }
                });
            }
            else
            {
                Debug.LogError("[UIManager] IsIDSpawned: The provided handle is null");
                return false;
            }

           
          	handle = handleFound;
            return (handleFound != null);
        }

        /// <summary>
        /// Only deactivates the GameObject. The handle stays in its list, so it still counts toward
        /// spawn criteria and keeps its sorted position.
        /// </summary>
        public void HideEntity(UIHandle handle)
        {
            if (handle != null)
            {
                (handle.entity as MonoBehaviour).gameObject.SetActive(false);
            }
        }

        public void ShowEntity(UIHandle handle)
        {
            if (handle != null)
            {
                (handle.entity as MonoBehaviour).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sum over all per-type lists; queued requests are not counted.
        /// </summary>
        public int GetSpawnedEntityCount()
        {
            int result = 0;

            entities.ForEachValue(delegate(List<UIHandle> list)
            {
                result += list.Count;
            });

            return result;
        }

        public int GetSpawnedEntityCount(UIEntityType entityType)
        {
			// Relies on Awake having created the list for entityType.
			List<UIHandle> list = GetSearchList(entityType);

            return list.Count;
        }
		#endregion

		/// <summary>
		/// Sorts the UI entities so the layering works out correctly using both the spawn time
		/// and layer settings we set, and applies popup blocking based on the last handle
		/// </summary>
		public virtual void Sort(UIHandle handle, bool popupOpening)
		{
            // Higher layerZ sorts first, and equal layerZ falls back to earlier SpawnedTime first.
            // Example: (layerZ 2, time 5), (0, 3), (0, 1) sorts to (2, 5), (0, 1), (0, 3).
            entities.ForEachValue(delegate (List<UIHandle> entityList)
            {
                entityList.Sort(delegate (UIHandle lhs, UIHandle rhs)
                {
                    if (lhs.layerZ != rhs.layerZ)
                    {
                        return -lhs.layerZ.CompareTo(rhs.layerZ);
                    }

                    return lhs.SpawnedTime.CompareTo(rhs.SpawnedTime);
                });

                // Checks whether sibling indices already increase along the sorted list. A
                // repeated index is only logged; a lower index marks the list out of order and
                // ends the check.
                int prevIndex = -1;
                bool isInOrder = true;
                for (int index = 0; index < entityList.Count; ++index)
                {
                    GameObject instance = entityList[index].instance as GameObject;
                    if (instance != null)
                    {
                        int newIndex = instance.transform.GetSiblingIndex();
                        if (newIndex == prevIndex)
                        {
                            Debug.LogError("entityList has the same entry twice, name=" + instance.name);
                        }
                        else if (newIndex <= prevIndex)
                        {
                            isInOrder = false;
                            break;
                        }

                        prevIndex = newIndex;
                    }
                }

                // Reparent things to the end if their indices are not sorted
                if (!isInOrder && entityList.Count > 1)
                {
                    // Moving each instance to the end in list order leaves the list's members as
                    // the parent's last children, in sorted order.
                    for (int index = 0; index < entityList.Count; ++index)
                    {
                        GameObject instance = entityList[index].instance as GameObject;
                        if (instance != null)
                        {
                            int newIndex = instance.transform.GetSiblingIndex();
                            instance.transform.SetAsLastSibling();
                            Transform childSwapped = instance.transform.parent.GetChild(newIndex);

                            int loopCheck = 0;
                            while (!IsInEntityList(entityList, childSwapped))
                            {
                                ErrorCodes.codes[2] = "s";
                                childSwapped.SetAsLastSibling();
                                childSwapped = instance.transform.parent.GetChild(newIndex);
                                if (++loopCheck > 100)
                                {
                                    ErrorCodes.codes[1] = "Infinite Loop detected in UIManager sort";
                                    Debug.LogError("Infinite Loop detected in UIManager sort");
                                    break;
                                }
                            }
                        }
                    }
                }
            });

			// Blocking follows only the handle passed in; a null handle applies no blocker change.
			PopupBlockMode popupBlockMode = PopupBlockMode.None;
			if (handle != null)
				popupBlockMode = handle.prototype.BlockMode;

			switch (popupBlockMode)
			{
				case PopupBlockMode.Shade:
					PopupBlock_Shade(popupOpening);
					break;
				// 128 tints the blur image RGB 128, 128, 128, with alpha 255 on open and 0 on
				// close.
				case PopupBlockMode.Blur50:
					PopupBlock_Blur(128, popupOpening);
					break;
				case PopupBlockMode.None:
					break;
				case PopupBlockMode.Fullscreen:
					PopupBlock_Fullscreen(popupOpening);
					break;
				default:
					Debug.LogError("Unhandled case " + popupBlockMode);
					break;
			}
		}

        private bool IsInEntityList(List<UIHandle> entityList, Transform trans)
        {
            for (int index = 0; index < entityList.Count; ++index)
            {
                Transform thisTrans = entityList[index].instance as Transform;
                if (thisTrans != trans)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Set when any blocker fade or the fullscreen wait starts, or when DespawnHandle removes a
		/// blocking popup. Cleared when a fade coroutine ends, or when a running fade is stopped
		/// here. IsFullScreenObscured reads false while it is set.
		/// </summary>
		private bool fading = false;

        /// <summary>
        /// Fades the shade in while popups remain and either this call is an opening or some
        /// remaining popup uses Shade; otherwise it fades out. On a close, the closing handle has
        /// already left the list, so only the remaining popups are checked.
        /// </summary>
        private void PopupBlock_Shade(bool popupOpening)
		{
            // Setting up Blocker
            if (popupBlockerImage != null)
            {
				List<UIHandle> popups = entities[UIEntityType.Popup];
                
				// Stopping the running fade first keeps two coroutines from writing the color at
				// once. The new fade then starts from whatever color the old one reached.
				if (blockerAnimationRoutine != null)
				{
					StopCoroutine(blockerAnimationRoutine);
					blockerAnimationRoutine = null;
					fading = false;
				}                

                if (popups.Count > 0)
                {
                    bool isOpening = popupOpening;
					
					if (!popupOpening)
					{
						for (int index = 0; index < popups.Count; ++index)
						{
							if (popups[index].entity.Prototype.BlockMode == PopupBlockMode.Shade)
							{
								isOpening = true;
								break;
							}
						}
					}

                    if (isOpening)
                    {
						fading = true;
                        blockerAnimationRoutine = StartCoroutine(FadeBlocker(popupActiveColor, popupBlockerFadeTime, PopupBlockerState.FadedIn));
                    }
                    else
                    {
						fading = true;
                        blockerAnimationRoutine = StartCoroutine(FadeBlocker(new Color32(0, 0, 0, 0), popupBlockerFadeTime, PopupBlockerState.FadedOut));
                    }
                }
                else if (popups.Count == 0)
                {
					fading = true;
                    blockerAnimationRoutine = StartCoroutine(FadeBlocker(new Color32(0, 0, 0, 0), popupBlockerFadeTime, PopupBlockerState.FadedOut));
                }

				SetImageAsPenultimateChild(popupBlockerImage, popups);
            }
        }

		/// <summary>
		/// Each open adds one to fullScreenCount and each close removes one, so Blur50 popups count
		/// alongside Fullscreen ones. The tint then fades toward alpha 255 or 0.
		/// </summary>
		private void PopupBlock_Blur(byte bright, bool opening)
		{
			if (popupBlockerImageBlur != null)
			{
				List<UIHandle> popups = entities[UIEntityType.Popup];
                if(blockerAnimationRoutineBlur != null)
                {
                    StopCoroutine(blockerAnimationRoutineBlur);
                    blockerAnimationRoutineBlur = null;
                    fading = false;
                }
				
                if(opening)
				{
					fading = true;
                    fullScreenCount++;
					blockerAnimationRoutineBlur = StartCoroutine(FadeBlockerBlur(new Color32(bright, bright, bright, 255), popupBlockerFadeTime, PopupBlockerState.FadedIn));

					SetImageAsPenultimateChild(popupBlockerImageBlur, popups);
				}
				else
				{
					fading = true;
                    fullScreenCount--;
					blockerAnimationRoutineBlur = StartCoroutine(FadeBlockerBlur(new Color32(bright, bright, bright, 0), popupBlockerFadeTime, PopupBlockerState.FadedOut));
					
					SetImageAsPenultimateChild(popupBlockerImage, popups);
				}
			}
		}

		/// <summary>
		/// Counts the popup the same way a blur popup is counted, then holds fading for one second.
		/// During that second IsFullScreenObscured is false.
		/// </summary>
		private void PopupBlock_Fullscreen(bool opening)
		{
			if(opening)
			{
				fullScreenCount++;
			}
			else
			{
				fullScreenCount--;
			}
			fading = true;
            StartCoroutine(FadeForTime(1));
		}

		/// <summary>
		/// Acts only when the image sits under popupRoot. The image moves to the end, then the last
		/// popup in the sorted list moves after it, leaving the image second to last. Example:
		/// children [A, B, image] become [A, image, B] when B is last in the list.
		/// </summary>
		private void SetImageAsPenultimateChild(Image popupBlockerImage, List<UIHandle> popups)
		{
			if (popupBlockerImage.transform.IsChildOf(popupRoot.transform))
			{
				popupBlockerImage.transform.SetAsLastSibling();

				if (popups.Count > 0)
				{
					GameObject lastPopup = popups[popups.Count - 1].instance as GameObject;
					if (lastPopup != null)
						lastPopup.transform.SetAsLastSibling();
				}
			}
		}

        /// <summary>
        /// Every minimum and maximum must hold, and a null dictionary adds no condition, so empty
        /// criteria pass at once. Example: minimum Popup 1 with maximum Panel 0 passes with one
        /// popup and no panels, and fails once a panel exists.
        /// </summary>
        public bool IsCriteriaMet(SpawnCriteria criteria)
        {
            bool result = true;

            if (criteria.minimunEntitiesSpawned != null)
            {
                criteria.minimunEntitiesSpawned.ForEach(delegate(UIEntityType type, int min)
                {
                    result &= GetSpawnedEntityCount(type) >= min;
                });
            }

            if (criteria.maximimumEntitiesSpawned != null)
            {
                criteria.maximimumEntitiesSpawned.ForEach(delegate(UIEntityType type, int max)
                {
                    result &= GetSpawnedEntityCount(type) <= max;
                });
            }

            return result;
        }

        /// <summary>
        /// True when a counted blur or fullscreen popup is open and no blocker fade is in progress.
        /// </summary>
        public bool IsFullScreenObscured
        {
            get
            {
				return (!fading) && fullScreenCount > 0;
            }
        }

        #region UIManager Implementation
        /// <summary>
        /// Returns null for a null prototype. Otherwise the handle is spawned at once, though
        /// isAlive stays false if the prefab has no UIEntityBase.
        /// </summary>
        public virtual UIHandle Spawn(IUIPrototype prototype, params object[] args)
        {
            UITHandle<UIEntityBase> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityType<UIEntityBase>(prototype, args);
            }

            return handle;
        }

        /// <summary>
        /// When GetPrototype returns null for the ID, this returns null and spawns nothing.
        /// </summary>
        public virtual UIHandle Spawn(string prototypeID, params object[] args)
        {
            IUIPrototype prototype = GetPrototype(prototypeID);
            UITHandle<UIEntityBase> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityType<UIEntityBase>(prototype, args);
            }

            return handle;
        }

        /// <summary>
        /// The handle comes back at once with no entity and isAlive false. Update fills it once the
        /// criteria are met, and DespawnHandle can cancel it before then.
        /// </summary>
        public virtual UIHandle SpawnWhenReady(IUIPrototype prototype, SpawnCriteria criteria, params object[] args)
        {
            UITHandle<UIEntityBase> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityTypeWhenReady<UIEntityBase>(prototype, criteria, args);
            }

            return handle;
        }

        public virtual UIHandle SpawnWhenReady(string prototypeID, SpawnCriteria criteria, params object[] args)
        {
            IUIPrototype prototype = GetPrototype(prototypeID);
            UITHandle<UIEntityBase> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityTypeWhenReady<UIEntityBase>(prototype, criteria, args);
            }

            return handle;
        }

        /// <summary>
        /// Should be similar to UIManager.Spawn except it returns the entity as the type specified.
        /// Type is the generic type passed along in the call - it is recommended to write convenience methods to wrap this call to make it easier to change up later in case the entity types change
        /// </summary>        
        public virtual UITHandle<EntityType> SpawnEntityType<EntityType>(IUIPrototype prototype, params object[] args) where EntityType : class, IUIEntity
        {
            // Unlike the string overload, this passes a null prototype on to _SpawnEntityType,
            // which logs an error and returns null.
            return _SpawnEntityType<EntityType>(prototype, args);
        }

        /// <summary>
        /// Entity on the returned handle is null when the spawned component is not an EntityType.
        /// </summary>
        public virtual UITHandle<EntityType> SpawnEntityType<EntityType>(string prototypeID, params object[] args) where EntityType : class, IUIEntity
        {
            IUIPrototype prototype = GetPrototype(prototypeID);
            UITHandle<EntityType> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityType<EntityType>(prototype, args);
            }

            return handle;
        }

        public virtual UITHandle<EntityType> SpawnEntityTypeWhenReady<EntityType>(IUIPrototype prototype, SpawnCriteria criteria, params object[] args) where EntityType : class, IUIEntity
        {
            // A null prototype is logged by _SpawnEntityTypeWhenReady, which then returns null.
            return _SpawnEntityTypeWhenReady<EntityType>(prototype, criteria, args);
        }

        public virtual UITHandle<EntityType> SpawnEntityTypeWhenReady<EntityType>(string prototypeID, SpawnCriteria criteria, params object[] args) where EntityType : class, IUIEntity
        {
            IUIPrototype prototype = GetPrototype(prototypeID);
            UITHandle<EntityType> handle = null;

            if (prototype != null)
            {
                handle = _SpawnEntityTypeWhenReady<EntityType>(prototype, criteria, args);
            }

            return handle;
        }

        /// <summary>
        /// Despawns with no exit animation; destruction still waits for DelayDespawn.
        /// </summary>
        public virtual bool DespawnHandle(UIHandle handle)
        {
            return DespawnHandle(handle, null);
        }

        /// <summary>
        /// Cancels a pending request, removes a live entry, or both, and returns true if either was
        /// found. The live entry leaves its list immediately, so counts drop at once. Destruction
        /// and the re-sort wait in DelayDespawn until the animator stops.
        /// </summary>
        public virtual bool DespawnHandle(UIHandle handle, UIAnimator animator)
        {
            bool result = false;
            if (handle != null)
            {
                for (int index = 0; index < spawnRequests.Count; ++index)
                {
                    if (spawnRequests[index].handle == handle)
                    {
                        spawnRequests.RemoveAt(index);
                        result = true;
                        break;
                    }
                }

                List<UIHandle> listToSearch = GetSearchList(handle.prototype.EntityType);
                if (listToSearch != null)
                {
                    for (int index = 0; index < listToSearch.Count; ++index)
                    {
                        if (listToSearch[index] == handle)
                        {
                            StartCoroutine(DelayDespawn(animator, handle));
							// Marks a blocking popup as fading, so IsFullScreenObscured reads
							// false until a later fade ends and clears the flag.
							if (handle.prototype.BlockMode != PopupBlockMode.None)
								fading = true;
                            listToSearch.RemoveAt(index);
                            result = true;
                            break;
                        }
                    }

                }
                else
                {
                    Debug.LogErrorFormat("[UIManager] DespawnHandle: Unknown UI entity type \"{0}\"", handle.prototype.EntityType.ToString());
                }
            }
            else
            {
                Debug.LogError("[UIManager] DespawnHandle: The provided handle is null");
            }

            return result;
        }

        /// <summary>
        /// Destroys every entity with this ID at once, with no animation. result is shared across
        /// lists, so after the first match each later list also calls Sort. A list with no match
        /// passes a null lastHandle, so the blocker is left unchanged.
        /// </summary>
        public virtual bool DespawnID(string prototypeID)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(prototypeID))
            {
                entities.ForEachValue(delegate(List<UIHandle> entityList)
                {
                    UIHandle lastHandle = null;
                    for (int index = 0; index < entityList.Count; ++index)
                    {
                        UIHandle handle = entityList[index];
                        if (handle.entity.Prototype.ID == prototypeID)
                        {
                            DestroyHandle(handle);

                            // index-- keeps the element that shifts into this slot from being
                            // skipped.
                            entityList.RemoveAt(index--);
                            result = true;
                            lastHandle = handle;
                        }
                    }

                    if (result)
                        Sort(lastHandle, false);
                });
            }
            else
            {
                Debug.LogError("[UIManager] DespawnID: The provided handle is null");
            }

            return result;
        }

        /// <summary>
        /// Same flow as DespawnID, matching Prototype.Category instead.
        /// </summary>
        public virtual bool DespawnCategory(string category)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(category))
            {
                entities.ForEachValue(delegate(List<UIHandle> entityList)
                {
                    UIHandle lastHandle = null;
                    for (int index = 0; index < entityList.Count; ++index)
                    {
                        UIHandle handle = entityList[index];
                        if (handle.entity.Prototype.Category == category)
                        {
                            DestroyHandle(handle);

                            entityList.RemoveAt(index--);
                            result = true;
                            lastHandle = handle;
                        }
                    }
                    if (result)
                        Sort(lastHandle, false);
                });
            }
            else
            {
                Debug.LogError("[UIManager] DespawnCategory: The provided handle is null");
            }

            return result;
        }

        /// <summary>
        /// UpdateAnimator steps the new animator once per frame. A null animation is logged and
        /// returns null.
        /// </summary>
        public UIAnimator AnimateEntity(IUIAnimation animation, UIAnimationCallback callback = null, float timeScale = 1.0f, float startTime = 0.0f)
        {
            UIAnimator result = null;

            if (animation != null)
            {
                result = new UIAnimator(animation, callback, timeScale, startTime);
                StartCoroutine(UpdateAnimator(result));
            }
            else
            {
                Debug.LogError("[UIManager] AnimateEntry: Animation is null");
            }

            return result;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Fills a prepared handle: instantiates the prefab, takes its UIEntityBase as the entity,
        /// registers and parents it by EntityType, and initializes it before Sort and the spawned
        /// event. A prefab without UIEntityBase leaves its instance in the scene unregistered, with
        /// the handle not alive.
        /// </summary>
        protected virtual void _FinishSpawningHandle(UIHandle handle, object[] args)
        {
            if (handle != null)
            {
                IUIPrototype prototype = handle.prototype;
                GameObject prefab = prototype.Prefab as GameObject;
                if (prefab != null)
                {
                    GameObject instance = GameObject.Instantiate(prefab, Vector3.one, Quaternion.identity);
                    handle.entity = instance.GetComponent(typeof(UIEntityBase)) as IUIEntity;
                    if (handle.entity != null)
                    {
                        handle.instance = instance;
                        handle.hasBeenSpawned = true;
                        handle.isAlive = true;
                        handle.entity.Prototype = handle.prototype;

                        // Entity types other than these three are neither registered nor parented.
                        switch (prototype.EntityType)
                        {
                            case UIEntityType.Panel:
                                entities[UIEntityType.Panel].Add(handle);
                                instance.transform.SetParent(panelRoot.transform, false);
                                break;

                            case UIEntityType.Popup:
                                entities[UIEntityType.Popup].Add(handle);
                                instance.transform.SetParent(popupRoot.transform, false);
                                break;

							case UIEntityType.Tab:
                                entities[UIEntityType.Tab].Add(handle);
								instance.transform.SetParent(tabRoot.transform, false);
								break;
						}

                        // Registration and parenting come first, so the entity is already in its
                        // list and hierarchy during OnInitialize. Null args become an empty array.
                        handle.entity.OnInitialize(handle, this, args ?? new object[] { });

                        // Sorting with popupOpening true places the new entity and applies its
                        // prototype's blocker.
                        Sort(handle, true);
                        if (handle != null)
                        {
                            KoEvents.DispatchEvent(UI_ENTITY_SPAWNED, new object[] { handle });
                        }
                    }
                    else
                    {
                        Debug.LogError(string.Format("[UIManager] Spawn: The prefab for prototype \"{0}\" does not have a UIEntityBase attached to it", prototype.ID));
                        handle.isAlive = false;
                        handle.hasBeenSpawned = false;
                        handle.instance = instance;
                    }
                }
                else
                {
                    Debug.LogError("[UIManager] Spawn: The prototype does not have a valid prefab to spawn from");
                }
            }
            else
            {
                Debug.LogError("[UIManager] _FinishSpawningHandle: The provided handle is null");
            }
        }

        protected virtual UITHandle<EntityType> _SpawnEntityType<EntityType>(IUIPrototype prototype, object[] args) where EntityType : class, IUIEntity
        {
            // Builds a handle that is not yet alive and finishes spawning it synchronously.
            UITHandle<EntityType> handle = null;
            if (prototype != null)
            {
                handle = new UITHandle<EntityType>
                {
                    isAlive = false,
                    hasBeenSpawned = false,
                    prototype = prototype
                };

                _FinishSpawningHandle(handle, args);
            }
            else
            {
                Debug.LogError("[UIManager] Spawn: The provided prototype is null");
            }

            return handle;
        }

        /// <summary>
        /// Pairs a waiting handle with its criteria and arguments; ordering defers to
        /// SpawnCriteria.CompareTo.
        /// </summary>
        protected class SpawnRequest : IComparable<SpawnRequest>
        {
            public SpawnCriteria criteria;
            public UIHandle handle;
            public object[] args;

            public int CompareTo(SpawnRequest other)
            {
                return criteria.CompareTo(other.criteria);
            }
        }

        /// <summary>
        /// Queues the request instead of spawning. List.Sort is not stable, so requests whose
        /// criteria compare equal may not keep their insertion order.
        /// </summary>
        protected virtual UITHandle<EntityType> _SpawnEntityTypeWhenReady<EntityType>(IUIPrototype prototype, SpawnCriteria criteria, object[] args) where EntityType : class, IUIEntity
        {
            UITHandle<EntityType> handle = null;

            if (prototype != null)
            {
                handle = new UITHandle<EntityType>
                {
                    isAlive = false,
                    hasBeenSpawned = false,
                    prototype = prototype
                };

                SpawnRequest request = new SpawnRequest
                {
                    args = args,
                    criteria = criteria,
                    handle = handle
                };

                spawnRequests.Add(request);
                spawnRequests.Sort();
            }
            else
            {
                Debug.LogError("[UIManager] Spawn: The provided prototype is null");
            }

            return handle;
        }
        #endregion

        #region Corountines
        /// <summary>
        /// Steps the animator once per frame while it animates, keeping AnimationCount raised for
        /// that time.
        /// </summary>
        protected IEnumerator UpdateAnimator(UIAnimator animator)
        {
            AnimationCount++;

            while (animator != null && animator.IsAnimating)
            {
                animator.Step();
                yield return null;
            }

            AnimationCount--;
        }

        /// <summary>
        /// Activates the shade image and lerps from its current color toward destinationValue once
        /// per fixed update. t is taken before elapsedTime grows, so the first step applies t = 0.
        /// The step count is duration / fixedDeltaTime rounded up, about 25 for 0.5 / 0.02.
        /// </summary>
        protected IEnumerator FadeBlocker(Color destinationValue, float duration, PopupBlockerState newState)
        {
            popupBlockerImage.gameObject.SetActive(true);
            Color startColor = popupBlockerImage.color;

            float elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                float t = elapsedTime / duration;
                elapsedTime += Time.fixedDeltaTime;

                popupBlockerImage.color = Color.Lerp(startColor, destinationValue, t);
                popupBlockerState = PopupBlockerState.Animating;
                yield return new WaitForFixedUpdate();
            }

            // The final state, deactivation on fade-out and the clearing of the routine and fading
            // happen only when the coroutine runs to the end; StopCoroutine skips them.
            popupBlockerState = newState;

            if (newState == PopupBlockerState.FadedOut)
                popupBlockerImage.gameObject.SetActive(false);

            blockerAnimationRoutine = null;
			fading = false;
		}

        /// <summary>
        /// Holds fading for the given number of seconds after a Fullscreen open or close.
        /// </summary>
        protected IEnumerator FadeForTime(float seconds)
        {
            yield return new WaitForSeconds(seconds);

			fading = false;
		}

        /// <summary>
        /// Same fade as FadeBlocker, for the blur image. A fade-in first sets a freshly created
        /// blurred texture on the image's CanvasRenderer.
        /// </summary>
        protected IEnumerator FadeBlockerBlur(Color destinationValue, float duration, PopupBlockerState newState)
        {
			popupBlockerImageBlur.gameObject.SetActive(true);

			Color startColor = popupBlockerImageBlur.color;
            float elapsedTime = 0f;

            if (newState == PopupBlockerState.FadedIn)
            {
				Texture2D blurredTexture = CreateBlurredTexture.CreateTexture(4);
				popupBlockerImageBlur.canvasRenderer.SetTexture(blurredTexture);
            }

            while (elapsedTime < duration)
            {
				float t = elapsedTime / duration;
				elapsedTime += Time.fixedDeltaTime;

				popupBlockerImageBlur.color = Color.Lerp(startColor, destinationValue, t);
				popupBlockerState = PopupBlockerState.Animating;
				yield return new WaitForFixedUpdate();
			}

            popupBlockerState = newState;

            if (newState == PopupBlockerState.FadedOut)
                popupBlockerImageBlur.gameObject.SetActive(false);

			blockerAnimationRoutineBlur = null;
			fading = false;
        }

        /// <summary>
        /// Steps the optional animator each fixed update until it stops, then waits one more fixed
        /// update. It then destroys the entity and re-sorts with popupOpening false, so the
        /// blockers react to the close.
        /// </summary>
        protected IEnumerator DelayDespawn(UIAnimator animator, UIHandle handle)
        {
			while (animator != null && animator.IsAnimating)
            {
                animator.Step();
                yield return new WaitForFixedUpdate();
            }

			yield return new WaitForFixedUpdate();

			DestroyHandle(handle);
            Sort(handle, false);
        }
        #endregion
        #endregion

		#region Helpers
		/// <summary>
		/// Return the list of UIEntityHandles for a certain type of entity
		/// </summary>
		protected List<UIHandle> GetSearchList(UIEntityType entityType)
		{
			// Returns null when entities has no list for entityType; Awake adds a list for every
			// value.
			List<UIHandle> listToSearch = null;
			entities.TryGetValue(entityType, out listToSearch);
			return listToSearch;
		}

		/// <summary>
		/// Cleans up the screens handle by calling OnTerminate, setting the isAlive to false,
		/// destroying the instance of the UI entity and finally dispatching the termination 
		/// event to anyone listening
		/// </summary>
		protected void DestroyHandle(UIHandle handle)
		{
			// OnTerminate runs while the instance still exists. The handle is not removed from any
			// list here, so callers must remove it themselves.
			IUIPrototype prototype = handle.prototype;
			handle.entity.OnTerminate();
			handle.isAlive = false;
			Destroy(handle.instance as GameObject);
			// Listeners receive the prototype rather than the handle.
			KoEvents.DispatchEvent(UI_ENTITY_TERMINATED, new object[] { prototype });
		}
		#endregion
	}

	/// <summary>
	/// Typed view of a handle: Entity casts the stored entity to T and returns null when it is
	/// another type.
	/// </summary>
	public class UITHandle<T> : UIHandle where T : class, IUIEntity
	{
		public UITHandle()
		{
		}

		public T Entity
		{
			get { return entity as T; }

			set { entity = value; }
		}
	}
}
