/*
 * A dialogue panel that finds a target object by dispatching showcase events for the data's
 * blockingRoots. It places a close button over that target, and a click on the button forwards
 * pointer events to the target before closing. OnInitialize fills text and sprite from the data,
 * hides the button and starts InitializeButton, which does the lookup and placement after the
 * configured delay. A positive meta2 schedules an automatic close. OnTerminate dispatches restore
 * events for every non-empty primary and secondary tag. blockedObject links these steps; it is set
 * only by the callback passed with the lookup event.
 */
namespace Quavarel.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using Managers;

	public class KoDialogueBlockingEntity : KoDialoguePanelBase
	{
		/// <summary>
		/// Local clock time, set in OnInitialize.
		/// </summary>
		public System.DateTime TimeOpened
		{
			get;
			private set;
		}

		[SerializeField] protected Text title = null;
		[SerializeField] protected Text desc = null;
		[SerializeField] protected Image image = null;
		[SerializeField] protected Button closeButton = null;
		[SerializeField] protected GameObject finger = null;
		[SerializeField] protected Transform rescaledFinger = null;
		[SerializeField] protected GameObject fullscreenRoot = null;
		[SerializeField] protected GameObject fullscreenButton = null;

		[Header("RectTransform Overrides")]
		[SerializeField] protected RectTransform windowTransform = null;
		[SerializeField] protected RectTransform pointerTransform = null;

		/// <summary>
		/// Null until a createShowcaseGameObject callback in InitializeButton assigns it.
		/// </summary>
		protected GameObject blockedObject;	

		/// <summary>
		/// False when there is no target or it lacks a MaskableGraphic; otherwise UIManager
		/// decides.
		/// </summary>
		public bool IsFingerVisible
		{
			get
			{
				bool ans = false;

				if (blockedObject)
				{
					MaskableGraphic graphic = blockedObject.GetComponent<MaskableGraphic>();

					if (graphic)
					{
						ans = UIManager.IsUIElementVisible(graphic);
					}
				}

				return ans;
			}
		}

		public void OnClickClose(UnityEngine.EventSystems.BaseEventData eventData)
		{
			UnityEngine.EventSystems.PointerEventData pointerEvent = eventData as UnityEngine.EventSystems.PointerEventData;

			// Non-pointer event data skips forwarding, but the dialogue still closes below.
			if (pointerEvent != null && blockedObject)
			{
				// Invoke the corresponding overlapped events

				Selectable selectable = blockedObject.GetComponent<Selectable>();

				// Forwards when the target has no Selectable or it is interactable;
				// DontRequireReceiver avoids errors when no handler exists.
				if (!selectable || selectable.interactable)
				{
					blockedObject.SendMessage("OnPointerClick", pointerEvent, SendMessageOptions.DontRequireReceiver);
					blockedObject.SendMessage("OnPointerDown", pointerEvent, SendMessageOptions.DontRequireReceiver);
					blockedObject.SendMessage("OnPointerUp", pointerEvent, SendMessageOptions.DontRequireReceiver);		
				}
				else
				{
					KoLogger.LogError(string.Format("Could not invoke pointer events on `{0}` because it has an non-interactable selectable", blockedObject.name));
				}
			}

			// Close dialogue

			AnimateAndClose();
		}

		public override void OnInitialize(params object[] args)
		{
			base.OnInitialize(args);

			TimeOpened = System.DateTime.Now;

			CanvasGroup cgroup = gameObject.GetComponent<CanvasGroup>();

			// Fades exist only when a CanvasGroup is present; otherwise both animations are null.
			if (cgroup)
			{
				inAnimation = new UIFadeAnimation(this, cgroup, 0.1f, 0.0f, 1.0f);
				outAnimation = new UIFadeAnimation(this, cgroup, 0.1f, 1.0f, 0.0f);
			}
			else
			{
				inAnimation = outAnimation = null;
			}

			if (data != null)
			{
				// Button
				if (closeButton)
				{
					// Hidden until InitializeButton has resolved and placed it, so no click can
					// arrive before the target is known.
					closeButton.gameObject.SetActive(false);
					StartCoroutine(InitializeButton(data.initializeDelaySeconds, data.initializeDelayFrames));
				}

				if (fullscreenButton != null)
				{
					fullscreenButton.SetActive(false);
				}

				if (title != null)
				{
					if (string.IsNullOrEmpty(data.titleID))
					{
						title.gameObject.SetActive(false);
					}
					else
					{
						title.gameObject.SetActive(true);
						title.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.titleID);
					} 
				}

				if (desc != null)
				{
					if (string.IsNullOrEmpty(data.descID))
					{
						desc.gameObject.SetActive(false);
					}

					else
					{
						desc.gameObject.SetActive(true);
						desc.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.descID);
					}
				}

				// Sprite
				if (image != null)
				{
					if (!string.IsNullOrEmpty(data.atlas))
					{
						// The ?? keeps the prefab's sprite when loading returns null.
						image.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.atlas, data.spriteID) ?? image.sprite;
					}
					else
					{
						image.sprite = KoAssetLoader.LoadSprite(data.spriteID) ?? image.sprite;
					}
				}

				// Meta
				float closeSeconds;
				// A failed parse leaves closeSeconds at 0, so a null, empty or non-numeric meta2
				// schedules nothing; "3.5" closes after 3.5 real seconds plus the waits in
				// CloseAfterTime.
				float.TryParse(data.meta2, out closeSeconds);

				if (closeSeconds > 0.0f)
				{
					StartCoroutine(CloseAfterTime(closeSeconds, 2));
				}
			}

			// Overrides
			if (windowTransform && data != null)
			{
				data.windowTransformOverride.ApplyToTransform(windowTransform);
			}

			if (pointerTransform && data != null)
			{
				data.pointerTransformOverride.ApplyToTransform(pointerTransform);
			}
		}

		protected System.Collections.IEnumerator InitializeButton(float seconds, int frames)
		{
			// Scaled time first, then the frame count; seconds 0.5 and frames 2 wait half a
			// game-second, then two frames.
			yield return new WaitForSeconds(seconds);

			while (frames-- > 0)
			{
				yield return null;
			}

			// Cleared so the search loop below runs.
			blockedObject = null;
			closeButton.gameObject.SetActive(true);

			if (data.secondaryBlockingRoots != null)
			{
				data.secondaryBlockingRoots.ForEach((string secondaryTag) =>
				{
					// These dispatches carry no callback, so secondary roots never become
					// blockedObject.
					KoEvents.DispatchEventWithNamedParameters("createShowcaseGameObjectsAll", "tag", secondaryTag);
				});
			}

			// Stops once a dispatched callback has set blockedObject, so later roots are tried
			// only while none has answered.
			for (int i = 0; i < data.blockingRoots.Count && !blockedObject; i++)
			{
				string tag = data.blockingRoots[i];

				if (!string.IsNullOrEmpty(tag))
				{
					KoEvents.DispatchEventWithNamedParameters("createShowcaseGameObject",
						"tag",
						tag,
						"index",
						data.blockingIndex,
						"callback",
						new System.Action<GameObject>((GameObject go) =>
						{
							blockedObject = go;
						}));
				}
			}

			if (blockedObject)
			{
				bool isRectTransform = blockedObject.transform is RectTransform;
				Selectable selectable = blockedObject.GetComponent<Selectable>(); // For backwards compatibility

				if (isRectTransform)
				{
					// Attach to that root if it's a selectable
					if (selectable)
					{
						// SetParent with false keeps the button's local values, so it takes the
						// target's frame; the reparent further down keeps that world placement.
						closeButton.transform.SetParent(blockedObject.transform, false);
					}

				// else, use the blocking root as reference but place the dialogue to the level of the dialogue root
					else
					{
						// A non-selectable UI target: the button goes under the dialogue with zero
						// anchoredPosition and sizeDelta instead.
						RectTransform rectTransform = closeButton.transform as RectTransform;

						rectTransform.SetParent(transform, true);
						rectTransform.SetSiblingIndex(1);
						rectTransform.anchoredPosition = Vector2.zero;
						rectTransform.sizeDelta = Vector2.zero;


						if (rescaledFinger)
						{
							Transform oldParent = rescaledFinger.parent;
							// Parenting with local values kept and then returning with world
							// values kept moves the finger to the same offset relative to the
							// target.
							rescaledFinger.transform.SetParent(blockedObject.transform, false);
							rescaledFinger.transform.SetParent(oldParent, true);
						}
					}
				}
				
				else
				{
					// Same two-step reparent for a non-UI target; size is not adapted, hence the
					// warning.
					Transform oldParent = closeButton.transform.parent;

					closeButton.transform.SetParent(			
						blockedObject.transform
						, false);
					closeButton.transform.SetParent(oldParent, true);

					Debug.LogWarning("[DialogueBlockingEntity] OnInitialize: Could not attach the blocking root to a UI object. Width and height were uninitialized");
				}
			}

			else
			{
				// Logs an error only when roots were configured; the finger is hidden whenever no
				// target was found.
				if (data.blockingRoots != null && data.blockingRoots.Count > 0)
				{
					KoLogger.LogError(string.Format("Unable to find blocking root for dialogue `{0}`", data.id));	
				}

				if (finger)
				{
					finger.SetActive(false);
				}
			}

			// Unparent from current position and mantain its location relative to the dialogue


			closeButton.transform.SetParent(transform, true);
			// worldPositionStays keeps the placement gained above; index 1 makes the button the
			// second child.
			closeButton.transform.SetSiblingIndex(1);

			// Revert to root dialogue scale for the finger
			if (rescaledFinger)
			{
				// Reciprocal of the button's scale: a button scale of (2, 2, 1) gives the finger
				// (0.5, 0.5, 1).
				rescaledFinger.localScale = new Vector3(
					1.0f / closeButton.transform.localScale.x,
					1.0f / closeButton.transform.localScale.y,
					1.0f / closeButton.transform.localScale.z
				);
			}

			if (fullscreenButton != null)
			{
				// The fullscreen button appears when the target is not visible or there is none.
				fullscreenButton.SetActive(!IsFingerVisible);
			}
		}

		protected System.Collections.IEnumerator CloseAfterTime(float seconds, int frames)
		{
			// Realtime, so timeScale does not stretch it; the close then waits for
			// Manager.AnimationCount to reach 0 and for the given number of end-of-frame steps.
			yield return new WaitForSecondsRealtime(seconds);

			while (Manager.AnimationCount > 0)
			{
				yield return null;
			}

			while (frames-- > 0)
			{
				yield return new WaitForEndOfFrame();
			}

			base.AnimateAndClose();
		}	

		public override void OnTerminate()
		{
			// Restore events go out for each non-empty tag whether or not a target was found;
			// noErrors is passed with each one.
			for (int i = 0; data != null && data.blockingRoots != null && i < data.blockingRoots.Count; i++)
			{
				string tag = data.blockingRoots[i];

				if (!string.IsNullOrEmpty(tag))
				{
					KoEvents.DispatchEventWithNamedParameters("restoreShowcaseGameObject",
						"tag",
						tag,
						"index",
						data.blockingIndex,
						"noErrors",
						true);
				}
			}

			// Secondary tags are restored with the same blockingIndex as the primary ones.
			for (int i = 0; data != null && data.secondaryBlockingRoots != null && i < data.secondaryBlockingRoots.Count; i++)
			{
				string tag = data.secondaryBlockingRoots[i];

				if (!string.IsNullOrEmpty(tag))
				{
					KoEvents.DispatchEventWithNamedParameters("restoreShowcaseGameObject",
						"tag",
						tag,
						"index",
						data.blockingIndex,
						"noErrors",
						true);
				}
			}

			// End

			base.OnTerminate();
		}
	}
}
