/*
 * Shows a Google Play sign-in button whose icon follows the local user's authentication state
 * every frame. Login starts authentication when signed out; when signed in, it opens a localized
 * yes/no popup in a coroutine that waits for the popup to close. The GPUSERCANCELLED player pref
 * is set when authentication fails or sign-out is confirmed, and deleted after a successful login.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using Catastrophe;
using Quavarel.Managers;
using UnityEngine.UI;
using System;
using Quavarel.UI;

public class GooglePlayButton : MonoBehaviour {
	public Sprite loggedIn;
	public Sprite loggedOut;
	public Image Icon;
	
	static Action<bool> aux;
	
	void Start(){

	}
	void Update(){
		if(Icon != null) {
			// Sprites are only reassigned when they differ from the one wanted for the current
			// state.
			if(Icon.sprite != loggedIn && Social.localUser.authenticated) {
				Icon.sprite = loggedIn;
			}
			else if(Icon.sprite != loggedOut && !Social.localUser.authenticated) {
				Icon.sprite = loggedOut;
			}
		}

	}
	public void Login(){
		if(!Social.localUser.authenticated) {
			Social.localUser.Authenticate((bool success) => {
				Debug.Log("[GOOGLE PLAY] Authentication: " + success);
				if(!success) {
					//save login pref so buttons revert to custom login on back press for next load instead of checking for user logout
					PlayerPrefs.SetInt ("GPUSERCANCELLED", 0);
					PlayerPrefs.Save();
					Debug.Log("[GOOGLE PLAY] Setting Login pref as user cancelled for next load");
				}
				else {
					Debug.Log("[GOOGLE PLAY] Google Play Login Successful, removing pref of user cancelled login");
					// Deleting the key lets GooglePlayManager attempt login automatically on its
					// next start.
					PlayerPrefs.DeleteKey("GPUSERCANCELLED");
					PlayerPrefs.Save();
				}
			});
		}
		else{
			SpawnGPLogoutPopUp();
		}
	}
	#region GP LOGOUT
	void SpawnGPLogoutPopUp() {
		StartCoroutine(CheckGPLogoutPopUpResponse());
	}
	
	IEnumerator CheckGPLogoutPopUpResponse() {
		string title = CatLocalizationManager.Get.Translate("ui_android_gp_signout_title");
		string desc = CatLocalizationManager.Get.Translate("ui_android_gp_signout_desc");
		string button = CatLocalizationManager.Get.Translate("ui_android_gp_signout_button");
		
		IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
		UIHandle handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn (prototype, title, desc, button);
		
		// Polls each fixed update until the popup handle is no longer alive, so the answer is read
		// only after it closes.
		while (handle.isAlive) {
			yield return new WaitForFixedUpdate ();
		}
		
		// The first return value of the popup is taken as the yes answer.
		bool okPressed = ((handle.entity as UIPopupBase).GetReturnValue<bool> (0));
		if(okPressed) {
			// Sign out and set the pref for cancelled login so custom login is used next load
			PlayGamesPlatform.Instance.SignOut();
			PlayerPrefs.SetInt("GPUSERCANCELLED", 0);
			PlayerPrefs.Save();
			Debug.Log("[GOOGLE PLAY] Setting Login pref as user logout for next load");
		}
	}
	#endregion
}
