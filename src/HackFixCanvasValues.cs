/*
 * Each frame, forces the attached Canvas into ScreenSpaceCamera mode and assigns Camera.main when
 * it has no camera, logging a warning for each correction.
 */
using UnityEngine;

public class HackFixCanvasValues : MonoBehaviour {

	Canvas mCanvas;

	void Start () {
		mCanvas = GetComponent<Canvas>();
	}
	
	void Update () {
	
		// Without a Canvas on this object, Update does nothing.
		if( mCanvas != null ) {
			if (mCanvas.renderMode != RenderMode.ScreenSpaceCamera) {
				Debug.LogWarningFormat("<b>HACK:</b> Canvas on '{0}' renderMode was {1} instead of {2}. Fixing.", name, mCanvas.renderMode, RenderMode.ScreenSpaceCamera);
				mCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			}

			if (mCanvas.worldCamera == null) 
			{
				Debug.LogWarningFormat("<b>HACK:</b> Canvas on '{0}' worldCamera is NULL. Fixing.", name);
				mCanvas.worldCamera = Camera.main;
			}
		}
	}
}
