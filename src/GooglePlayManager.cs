using UnityEngine;
using GooglePlayGames;
using UnityEngine.UI;
using System;
using UnityEngine.SocialPlatforms;
using Catastrophe;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using GooglePlayGames.BasicApi;

// IMPLEMENTATION OF GOOGLE PLAY LOGIN USING THE PLUGIN IN SEPARATE UNITY SCENES

public class GooglePlayManager : MonoBehaviour {
	//this is used when a new login object is instantiated, from the custom login, it will check first before executing google play login
	public const string GP_USER_CANCELLED_LOGIN = "GPUSERCANCELLED"; 
	
	static Action<bool> aux;
	
	/// <summary>
	/// Runs in each scene that has this component, because sign-in is lost when scenes switch.
	/// </summary>
	void Start(){
		//Always used even when custom login is used due to leaderboards/achievements
		//sign in lost due to scene switching, needs to sign in on multiple scenes
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build ();
		PlayGamesPlatform.InitializeInstance (config);
		
		// recommended for debugging:
		PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
		
		GooglePlayLogin ();
	}
	
	//tries login on start unless the user cancelled or logged out of Google Play before
	void GooglePlayLogin() {
		// Only the presence of the key counts; the stored value 0 has no meaning.
		if(!PlayerPrefs.HasKey(GP_USER_CANCELLED_LOGIN)) {
			Social.localUser.Authenticate((bool success) => {
				Debug.Log("[GOOGLE PLAY] Authentication: " + success);
				if(!success) {
					//save login pref so buttons revert to custom login on back press for next load instead of checking for user logout
					PlayerPrefs.SetInt (GP_USER_CANCELLED_LOGIN, 0);
					PlayerPrefs.Save();
					Debug.Log("[GOOGLE PLAY] Setting Login pref as user cancelled for next load");
				}
				else {
					Debug.Log("[GOOGLE PLAY] Google Play Login Successful");
				}
				
			});
		}
	}
}
