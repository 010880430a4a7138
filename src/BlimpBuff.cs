/*
 * Shows a timed buff badge. SetBuff loads the icon from a sprite atlas, fills the localized
 * multiplier label and starts a coroutine that counts the timer down each frame. The badge is
 * removed early when there is no current quest instance; when the timer runs out it dispatches
 * "blimp_buff" and removes itself.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;


public class BlimpBuff : KoBaseMonoBehaviour
{
    [SerializeField] protected Image icon;
    [SerializeField] protected Text countdownText;
    [SerializeField] protected Text multiplier;

    private Dictionary<string, string> mReplacementTable;

    public void SetBuff(string buffIcon, float timer, string multi, string spriteAtlas)
    {
        mReplacementTable = new Dictionary<string, string>();

        this.icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(spriteAtlas, buffIcon);
        mReplacementTable["multiplier"] = multi;
        multiplier.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("pir_multiplier", mReplacementTable);

        this.StartCoroutine(StartTimer(timer));
    }
    IEnumerator<YieldInstruction> StartTimer(float timer)
    {
        while (timer > 0)
        {
            if (KoSingletonManager<Catastrophe.PlayerInfo>.Get.currentQuestInstance == null)
                Destroy(this.gameObject);

            timer -= Time.deltaTime;
            // N0 rounds to a whole number with no decimals, so 2.6 seconds left shows as 3.
            this.countdownText.text = KoSingletonManager<KoLocalizationManager>.Get.FormatNumber(timer, "N0");
            yield return null;
        }
        // Waits one more frame after the countdown reaches zero before dispatching the event.
        yield return null;
        KoEvents.DispatchEvent("blimp_buff");
        Destroy(this.gameObject);
    }
}
