/*
 * Runs a tutorial-style dialogue panel that singles out one scene object. On initialization it
 * finds that object by dialogue tag or Unity tag, may lift it onto a tutorial sorting layer, moves
 * the close button under it, and fills the title, description and image from the dialogue data.
 * Update returns the close button to the panel two frames later; a timed close or termination does
 * this at once. On terminate it releases the global UI state, removes the marker component,
 * replays a click or short press on the target and schedules removal of any Canvas it added.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Quavarel.UI;
using System.Collections.Generic;
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;
using Quavarel.Utils;

public class DialogueBlockingEntity : KoDialoguePanelBase {

	[SerializeField]
	protected Text title;
	[SerializeField]
	protected Text desc;
	[SerializeField]
	protected Image image;
	[SerializeField]
	protected Button closeButton;
	[SerializeField] 
	protected GameObject finger;
	[SerializeField]
	protected GameObject fullscreenRoot;
	[SerializeField]
	protected GameObject fullscreenButton;

	protected GameObject blockedObject, originalGO;
	protected Button blockedRootButton;
	protected OnButtonHeld blockedRootOnButtonHeld;
	/// <summary>
	/// Set only when SetTutorialCanvasOrder had to add a Canvas to the target. A Canvas that was
	/// already there is changed in place but not recorded here, so OnTerminate does not remove it.
	/// </summary>
	protected Canvas showcaseCanvas;
	protected bool dialogueTag;
	protected KoDialogueActiveBlockingObject blockingObjectComp;

	/// <summary>
	/// Frames left before Update returns the close button to this panel. OnInitialize sets it to 2:
	/// the first Update lowers it to 1, and the second reaches 0 and reparents.
	/// </summary>
	private int mReparentCloseButtonFrameCounter;

	/// <summary>
	/// True only when the target has a MaskableGraphic that UIManager reports as visible. It is
	/// false when there is no target or no graphic.
	/// </summary>
	public bool IsFingerVisible { 
		get{ 
			bool ret = false;
			if( blockedObject ) {
				MaskableGraphic graphic = blockedObject.GetComponent<MaskableGraphic>();
				if( graphic ) {
					ret = Quavarel.UI.UIManager.IsUIElementVisible( graphic );
				}
			}
			return ret; 
		}
	}

	public override void OnInitialize (object[] args) {
		base.OnInitialize (args);
		inAnimation = null;
		outAnimation = null;
		if( data != null ) {
			if ( closeButton != null ) {
				blockedObject = null;
				// Tries the root names in order and stops at the first that yields an object;
				// blockingIndex picks the same position in every name's results. Example: roots
				// ["", "shop"] with index 1 skip the empty name, then take the second match for
				// "shop".
				for ( int a = 0; a < data.blockingRoots.Count && !blockedObject; a++ ) {
					string blockingRootName = data.blockingRoots[a];
					if( !string.IsNullOrEmpty( blockingRootName ) ) {

						IList<KoDialogueTag> foundTags = KoDialogueTag.FindAllTags( blockingRootName, false );
						// Reset for each name, so it ends true only when the target came from a
						// dialogue tag.
						dialogueTag = false;
						if( foundTags != null && data.blockingIndex < foundTags.Count ) {
							dialogueTag = true;
							blockedObject = foundTags[ data.blockingIndex ].gameObject;
							KoLogger.Debug( "Dialogue", string.Format( "Using <color=purple>DialogueTag</color> \"{0}\" at index {1}" , blockingRootName, data.blockingIndex ) );
						}

						if( !blockedObject ) {
							// Unity tags are the fallback. FindGameObjectsWithTag throws for a tag
							// the project does not define, and the empty catch turns that into no
							// match.
							try {
								GameObject[] array = GameObject.FindGameObjectsWithTag( blockingRootName );
								if (array != null && data.blockingIndex < array.Length) {
									blockedObject = array [data.blockingIndex];
									KoLogger.Debug( "Dialogue", string.Format( "Using <color=orange>UnityTag</color> \"{0}\" at index {1}" , blockingRootName, data.blockingIndex ) );
								}
							} catch {
								// tag doesn't exist, ignore it
							}
						}
					}
				}

				if( blockedObject ) {
					blockedObject = SetTutorialCanvasOrder( blockedObject );

					if( blockedObject.transform is RectTransform ) {
						// Passing false keeps the button's local layout, so it is placed relative
						// to the target's rect.
						closeButton.transform.SetParent( blockedObject.transform, false );					
					} else {
						closeButton.transform.position = blockedObject.transform.position;
						Debug.LogWarning( "[DialogueBlockingEntity] OnInitialize: Could not attach the blocking root to a UI object. Width and height were uninitialized");
					}
					blockedRootButton = blockedObject.GetComponent<Button>();
					blockedRootOnButtonHeld = blockedObject.GetComponent<OnButtonHeld>();

					// Falls back to a KoMultiSpriteButton when there is no plain Button; the
					// assignment only compiles because that type derives from Button.
					if( blockedRootButton == null ) {
						var blockedRootMultiSpriteButton = blockedObject.GetComponent<Quavarel.UI.KoMultiSpriteButton>();
						blockedRootButton = blockedRootMultiSpriteButton;
					}

				}
				else if( finger != null ) {
					finger.SetActive( false );
				}

				if( blockedObject ) {
					// Marker component that OnTerminate destroys again.
					blockingObjectComp = blockedObject.AddComponent<KoDialogueActiveBlockingObject>();
				}

				mReparentCloseButtonFrameCounter = 2;

			}


			if( title != null ) {
				if( string.IsNullOrEmpty( data.titleID ) ) {
					title.gameObject.SetActive( false );
				} else {
					title.gameObject.SetActive( true );
					title.text = CatLocalizationManager.Get.Translate( data.titleID );
				}
			}

			if( desc != null ) {
				if( string.IsNullOrEmpty( data.descID ) ) {
					desc.gameObject.SetActive( false );
				} else {
					desc.gameObject.SetActive( true );
					desc.text = CatLocalizationManager.Get.Translate( 
						data.descID,
						KoSingletonManager< CatDialogueManager >.Get.GetReplacementDictionary( data )
					);
				}
			}

			if( fullscreenButton != null ) {
				// The fullscreen button shows when the target has no Button or OnButtonHeld, or
				// when it is not visible on screen; otherwise it stays hidden.
				fullscreenButton.SetActive( (blockedRootButton == null && blockedRootOnButtonHeld == null) || !IsFingerVisible );
			}

			string atlas = "Art/UI Atlas/ui_atlas_dialogue";
			if( !string.IsNullOrEmpty( data.atlas ) ) {
				atlas = data.atlas;
			}
			// Uses data.atlas, or the default dialogue atlas when that is empty; the image keeps
			// its sprite if none is found.
			Sprite toUse = KoAssetLoader.LoadSpriteFromAtlas( atlas, data.spriteID );
			if( toUse != null && image ) {
				image.sprite = toUse;
			}

			// A failed parse leaves 0, so with no meta1 or meta2 there is no timed close. Example:
			// meta1 "2.5" and meta2 "3" close the panel 2.5 s later, once UI animations finish,
			// plus 3 frames.
			float t;
			float.TryParse( data.meta1, out t);
			int f;
			int.TryParse( data.meta2, out f );
			if( t > 0 || f > 0  ) {

				StartCoroutine( CloseAfterTime( t, f ) );
			}
		}

		KoLogger.Log( string.Format( "Each corner visible: {0}", IsFingerVisible ) );

		// Claims the global UI state under this type's name; OnTerminate releases it under the
		// same name.
		KoSingletonManager< GlobalUI >.Get.SetUIState( true, this.GetType().Name );

	}

	private void Update() {
		
		if( mReparentCloseButtonFrameCounter > 0 ) {
			
			if( --mReparentCloseButtonFrameCounter <= 0 ) { 
				ReparentCloseButton();
			}
		}
		
	}


	protected override void OnDestroy ()
	{

		// The close button is still under the target if the panel is destroyed before its second
		// Update or before termination, so its Button component is destroyed here.
		if( closeButton != null  
			&&  closeButton.transform.parent != transform  ) {
			// closeButton was not parented as expected, destroy it
			Debug.LogError( "closeButton in unexpected place, deleting" );
			Destroy( closeButton );
		}

		base.OnDestroy ();
	}

	private void ReparentCloseButton() {
		if( closeButton != null && closeButton.transform.parent != transform ) {
			closeButton.transform.SetParent( transform, true );
			// Index 1 makes it the panel's second child, so later siblings draw over it and the
			// first child draws under it.
			closeButton.transform.SetSiblingIndex( 1 );
		}
	}

	
	/// <summary>
	/// Brings the close button back first. After the delay it polls every fixed step until both the
	/// fullscreen and the main UI report no running animations, then waits the extra frames and
	/// closes.
	/// </summary>
	protected IEnumerator CloseAfterTime( float seconds, int frames ) {

		ReparentCloseButton();

		yield return new WaitForSeconds( seconds );
		while( KoSingletonManager< GlobalUI >.Get.FullscreenUI.AnimationCount > 0 
			|| KoSingletonManager< GlobalUI >.Get.MainUI.AnimationCount > 0 
			) {
			yield return new WaitForFixedUpdate();
		}
		while( frames-- > 0 ) {
			yield return new WaitForEndOfFrame();
		}
		AnimateAndClose();
	}

	public override void OnTerminate ()
	{
		// Puts the close button back under the panel before the target's handlers run.
		ReparentCloseButton();

		KoSingletonManager< GlobalUI >.Get.SetUIState( false, this.GetType().Name );

		if( blockingObjectComp ) {
			Destroy( blockingObjectComp );
			blockingObjectComp = null;
		}

		// Passes the dismissal on to the target. Its click listeners run if it is interactable, or
		// in any case when meta1 is exactly "TRUE"; the short-press event below follows the same
		// rule.
		if( blockedRootButton != null && blockedRootButton.onClick != null ) {
			if ( blockedRootButton.interactable || data.meta1.Equals("TRUE") ) {
				blockedRootButton.onClick.Invoke();
			} else {
				KoLogger.LogError( "[DialogueBlockingEntity] AnimateAndClose: Trying to click on blockedRootButton but the button is not interactable" );
			}
		}

		if( blockedRootOnButtonHeld != null && blockedRootOnButtonHeld.ShortPressEvent != null ) {
			if ( blockedRootOnButtonHeld.isActiveAndEnabled || data.meta1.Equals("TRUE") ) {
				blockedRootOnButtonHeld.ShortPressEvent.Invoke();
			} else {
				KoLogger.LogError( "[DialogueBlockingEntity] AnimateAndClose: Trying to click on blockedRootOnButtonHeld but the button is not isActiveAndEnabled" );
			}
		}

		if( showcaseCanvas != null ) {

			Debug.Log( "<b>Deleting showcaseCanvas = </b>" + showcaseCanvas.name );
			if( showcaseCanvas.gameObject.name == "Canvas" ) {
				Debug.LogError( "WTF" );
			}
			
			// The added Canvas is switched to overlay and loses its camera before it is destroyed
			// 0.1 s later.
			showcaseCanvas.worldCamera = null;
			showcaseCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
			Destroy( showcaseCanvas, 0.1f );
		}

		base.OnTerminate ();
	}

	/// <summary>
	/// With originalGO set, it reactivates that object and destroys the showcase canvas's whole
	/// GameObject; otherwise it only turns off sorting override. Both references are cleared
	/// afterwards.
	/// </summary>
	void DestroyClone() {
		if( showcaseCanvas != null ) {
			if( originalGO != null ) {
				originalGO.SetActive( true );
				Destroy( showcaseCanvas.gameObject );
			} else {
				showcaseCanvas.overrideSorting = false;
			}
			showcaseCanvas = null;
			originalGO = null;
		} else if( originalGO != null ){

			Debug.LogErrorFormat( "Wha? How can showcaseCanvas be null and originalGO ({0}) be non-null?" , originalGO.name );

		}
	}

	/// <summary>
	/// Acts only when data.hasBlackground is set. The target's Canvas, added if missing, overrides
	/// sorting on TutorialLayer at order 2, and the finger gets its own Canvas at order 3 so it
	/// draws above the target. A finger that already has a Canvas is left as it is.
	/// </summary>
	GameObject SetTutorialCanvasOrder( GameObject blockedObject ) {
		if( blockedObject != null && data.hasBlackground ) {
			Canvas canvas = blockedObject.GetComponent<Canvas>();
			if( canvas == null ) {
				showcaseCanvas = canvas = blockedObject.AddComponent<Canvas>();
				showcaseCanvas.name += "_showcase";
				Debug.Log( "<b>Creating showcaseCanvas = </b>" + showcaseCanvas.name );
			}
			canvas.overrideSorting = true;
			canvas.sortingLayerID = SortingLayer.NameToID("TutorialLayer");
			canvas.sortingOrder = 2;

			if( finger != null && finger.GetComponent<Canvas>() == null ) {
				Canvas fingerCanvas = finger.AddComponent<Canvas>();
				fingerCanvas.overrideSorting = true;
				fingerCanvas.sortingLayerID = SortingLayer.NameToID("TutorialLayer");
				fingerCanvas.sortingOrder = 3;
			}
		}
		return blockedObject;
	}
}
