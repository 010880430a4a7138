/*
 * Renders the main camera once into an off-screen texture and copies it into a readable Texture2D,
 * with a Blur component turned on for that single render if one is attached. Separately, when a
 * camera calls OnPostRender, a pending static grabFunc receives a full-screen capture and is then
 * cleared, so each assignment fires once.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;

public class CreateBlurredTexture : MonoBehaviour {
	public delegate void GrabScreenAsTextureFunc(Texture texture);

	[SerializeField]
	private Image background;

	public static GrabScreenAsTextureFunc grabFunc;
	
	public static Texture2D CreateTexture(int pixelDivide = 1) {
		// Integer division sets the resolution; for example, a 1920x1080 screen with pixelDivide 2
		// gives 960x540.
		int width = Screen.width/pixelDivide;
		int height = Screen.height/pixelDivide;
		RenderTexture activeRenderTexture = new RenderTexture(width, height, 16);
		RenderTexture.active = activeRenderTexture;

		Camera.main.targetTexture = activeRenderTexture;

		Blur blur = (Camera.main).gameObject.GetComponent<Blur>();
		if(blur != null)
		{
			// The blur is enabled only around this render and disabled right after, so normal
			// frames stay unblurred.
			blur.enabled = true;
			Camera.main.Render();
			blur.enabled = false;
		}
		else
		{
			Camera.main.Render();
		}

		Camera.main.targetTexture = null;
		
		Texture2D image = new Texture2D(width,height);
		// ReadPixels reads from RenderTexture.active, so it must run before that is reset to null.
		image.ReadPixels (new Rect(0, 0, width, height), 0, 0);
		image.Apply();
		RenderTexture.active = null;
		activeRenderTexture.Release();
		Object.Destroy(activeRenderTexture);
		return image;
	}
	
	public void Update () {
	}

	private void OnPostRender() {
		if(grabFunc != null)
		{
			Texture2D screenShot = new Texture2D(Screen.width, Screen.height);
			screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenShot.Apply();
			grabFunc(screenShot);
			// Clearing the callback stops later frames from capturing again.
			grabFunc = null;
		}
	}
}
