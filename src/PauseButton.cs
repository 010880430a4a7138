/*
 * Toggles game pause through PlayerInfo on each press, keyed by the button's object name, and
 * pulses the button larger before snapping it back. Start must run first so that name is set.
 */
using System.Collections;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;


public class PauseButton : MonoBehaviour
{

    #pragma warning disable 0649
    [SerializeField] private Button pauseButton;
    #pragma warning restore 0649

    private string buttonName;
    private bool isPaused;

    // Use this for initialization
    void Start()
    {
        buttonName = pauseButton.gameObject.name;
    }

    public void PauseGame()
    {
        // The first press pauses, the next resumes.
        isPaused = !isPaused;
        KoSingletonManager<PlayerInfo>.Get.SetPause(isPaused, buttonName);
        StartCoroutine(ScaleObject(0.1f, 1.25f));

        KoEvents.DispatchEvent("showupgradeicon", true);
    }

    IEnumerator ScaleObject(float time, float finalScale)
    {
        float elapsedTime = 0.0f;
        Vector3 scale = new Vector3();

        while (elapsedTime < time)
        {
            scale = pauseButton.transform.localScale;
            // Each frame lerps from the already-moved scale, so growth compounds toward
            // finalScale.
            scale.x = Mathf.Lerp(pauseButton.transform.localScale.x, finalScale, (elapsedTime / time));
            scale.y = Mathf.Lerp(pauseButton.transform.localScale.y, finalScale, (elapsedTime / time));
            scale.z = Mathf.Lerp(pauseButton.transform.localScale.z, finalScale, (elapsedTime / time));
            pauseButton.transform.localScale = scale;
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // After time elapses the scale resets to 1, whatever size was reached.
        scale = new Vector3(1, 1, 1);
        pauseButton.transform.localScale = scale;
    }

}
