/*
 * Drives an on-screen test panel through Facebook setup in stages: an Init button until the
 * manager reports init complete, then a Login button, then, once the "fbUserLoaded" event has
 * arrived, the user's name and score with a field for sending a typed score. A successful send
 * triggers a score reload.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Social;



public class KoFacebookTest : MonoBehaviour, IEventListener {

    private bool userLoaded = false;

    private string enteredScore = string.Empty;
	// Use this for initialization
	void Start () {
		// Until this event calls UserLoaded, the logged-in stage shows only the red warning.
		KoEvents.RegisterEventListener("fbUserLoaded", this, UserLoaded);
 	}
 	
    void UserLoaded(EventParamsInfo epi)
    {
        userLoaded = true;
    }

    void SentScoreCallback(FBResult result)
    {
        if (result.Error == null)
        {
            Debug.Log("score sent successfully");
            // Asks the user object to load its score again after a successful send.
            KoFacebookManager.Get.GetUser().LoadScore();
        }
        else
        {
            Debug.LogError("Error sending score: " + result.Error);
        }
    }

    void OnGUI()
    {

        if (!KoFacebookManager.Get.InitCompleted)
        {
            if (GUILayout.Button("Init", GUILayout.Width(200), GUILayout.Height(200)))
            {
                // The coroutine runs on the manager's own object, so it is tied to that object's
                // lifetime rather than this panel's.
                KoFacebookManager.Get.StartCoroutine(KoFacebookManager.Get.BeginLoad());
            }
        }
        else if (!KoFacebookManager.Get.IsLoggedIn())
        {
            if (GUILayout.Button("LOGIN", GUILayout.Width(200), GUILayout.Height(200)))
            {
                KoFacebookManager.Get.Login();
            }
        }
        else
        {
            if (userLoaded)
            {
                GUILayout.Label("userName: " + KoFacebookManager.Get.GetUser().GetName());
                GUILayout.Label("score: " + KoFacebookManager.Get.GetUser().score);
                enteredScore = GUILayout.TextField(enteredScore);
                if (GUILayout.Button("Send Score", GUILayout.Width(200), GUILayout.Height(200)))
                {
                    int s = 0;
                    // For example "42" sends 42, while "4.2" or an empty field fails and only logs
                    // an error.
                    bool success = int.TryParse(enteredScore, out s);
                    if (success)
                    {
                        KoFacebookManager.Get.SendScore(s, SentScoreCallback);
                    }
                    else
                    {
                        Debug.LogError("Could not parse entered text to an integer");
                    }
                    enteredScore = string.Empty; //reset
                }
            }
            else
            {
                GUI.color = Color.red;
                GUILayout.Label("USER NOT LOADED");
                // Restores white so later GUI elements are not drawn red.
                GUI.color = Color.white;
            }
        }

	}
}
