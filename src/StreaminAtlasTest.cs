/*
 * Loads a PNG atlas from StreamingAssets through WWW at start, also requesting its .meta file, and
 * shows one fixed rectangle of it as the icon sprite, appending any load error to the readout.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class StreaminAtlasTest : MonoBehaviour {
	private const string ATLAS = "Atlases/Quest_Banner_Atlas.png";
	public Image icon;
	
	private Texture2D tex;
	public Text readout;
	
	private string path = string.Empty;

	void Start() {
		path = Path.Combine(Application.streamingAssetsPath, ATLAS);
		
		StartCoroutine (TestWWWText ());
	}
	
	IEnumerator TestWWWText() {
		string metaPath = path + ".meta";
		
		WWW www = new WWW(path);
		WWW wwwMeta = new WWW(metaPath);
		
		yield return wwwMeta;
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error)) {
			 readout.text += "\n" + www.error;
		}
		
		tex = www.texture;
		
		if(tex != null) {
			// The sprite rectangle starts at pixel (0, 1697) and is 1022 by 350, with a centred
			// pivot.
			icon.sprite = Sprite.Create(tex, new Rect(0,1697,1022,350), new Vector2(0.5f, 0.5f), 100);
		}
	}
}
