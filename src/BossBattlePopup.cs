/*
 * Shows the current quest's boss: it reads the final location's override for the next completion
 * count, takes that override's first wave, and names the first boss in that wave next to the
 * quest's boss sprite. A coroutine then waits frame by frame until the combat screen is focused or
 * the popup is dismissed; closing sets that flag and lifts the "bossBattle" pause.
 */
using UnityEngine;
using System.Collections;
using Quavarel.Managers;
using Catastrophe;
using Quavarel.UI;
using UnityEngine.UI;
using Quavarel;

public class BossBattlePopup : UIPopupBase
{
    [SerializeField]
    protected Text bossName;
    [SerializeField]
    protected Image bossIcon;

    private LocationData data;
    private bool hasBeenDismissed = false;

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        // Adding one picks the override for the run about to start, e.g. after two completions the
        // third override is used.
        KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.worldOverride.GetLocationOverride(KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.endLocation, KoSingletonManager<CatQuestManager>.Get.CurrentQuest.timesCompleted + 1, out data);

        EnemyWaveData wave = KoSingletonManager<CharacterManager>.Get.GetEnemyWaveData(data.waveOverrides[0].waveID);

        for(int i = 0; i < wave.enemyEntries.Count; i++)
        {
            EnemyData ed = KoSingletonManager<CharacterManager>.Get.GetEnemyData(wave.enemyEntries[i].enemyID);
            // Only the first boss is named; if the wave has none, the name text keeps its earlier
            // value.
            if(KoSingletonManager<CharacterManager>.Get.IsEnemyABoss(ed))
            {
                bossName.text = CatLocalizationManager.Get.Translate(ed.name);
                break;
            }
        }

        bossIcon.sprite = KoAssetLoader.LoadSpriteFromAtlas(KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.bossAtlasId, KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.bossSpriteId);

        StartCoroutine(PauseGame());
    }

    protected IEnumerator PauseGame()
    {
        while(KoSingletonManager<GlobalUI>.Get.IsCombatScreenInFocus == false && hasBeenDismissed == false)
        {
            yield return null;
        }
    }
    public override void AnimateAndClose()
    {
        hasBeenDismissed = true;
        KoSingletonManager<PlayerInfo>.Get.SetPause(false, "bossBattle");
        base.AnimateAndClose();
    }
}
