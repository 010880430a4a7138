using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;

/// <summary>
/// The game's dialogues and tutorials (StaticData/Dialogues), shown in the fullscreen UI when no popup is up.
/// </summary>
public class CatDialogueManager : KoDialogueManager
{
    protected const string ASSET_PATH = "StaticData/Dialogues";

    public static new CatDialogueManager Get
    {
        get { return KoSingletonManager<KoDialogueManager>.Get as CatDialogueManager; }
    }

    /// <summary>
    /// True while the player plays the tutorial quest.
    /// </summary>
    public static bool IsInTutorialQuest
    {
        get
        {
            return PlayerInfo.Exists
                && PlayerInfo.Get.currentQuestInstance != null
                && PlayerInfo.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial;
        }
    }

    /// <summary>
    /// True once the core tutorial has been played to its end marker.
    /// </summary>
    public bool IsCoreTutorialComplete
    {
        get { return IsDialogueCompleted(DialogueConstants.dialogue_core_marker); }
    }

    public override IUIManager Manager
    {
        get { return GlobalUI.Exists ? GlobalUI.Get.FullscreenUI : null; }
    }

    public override ILocalizer LocalizationManager
    {
        get { return CatLocalizationManager.Get; }
    }

    public override ICloudSource CloudSource
    {
        get { return KoPlayFabManager.Exists ? KoPlayFabManager.Get : null; }
    }

    public override bool CanSpawnEntities
    {
        get
        {
            return GlobalUI.Exists
                && GlobalUI.Get.FullscreenUI != null
                && GlobalUI.Get.FullscreenUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0
                && GlobalUI.Get.FullscreenUI.AnimationCount == 0;
        }
    }

    /// <summary>
    /// The dialogue's meta values, as {meta1}, {meta2} and {meta3}.
    /// </summary>
    public override Dictionary<string, string> GetReplacementDictionary(KoDialogueData dialogueData)
    {
        Dictionary<string, string> replacements = new Dictionary<string, string>();
        if (dialogueData != null)
        {
            replacements["meta1"] = dialogueData.meta1 ?? string.Empty;
            replacements["meta2"] = dialogueData.meta2 ?? string.Empty;
            replacements["meta3"] = dialogueData.meta3 ?? string.Empty;
        }
        return replacements;
    }

    /// <summary>
    /// The dialogues were queued when the table loaded, before the save: those the save shows completed leave the queue.
    /// </summary>
    public override void Load(KoLoadingContext context)
    {
        base.Load(context);
        dialoguesReadyToSpawn.RemoveAll(data => IsDialogueCompleted(data.id));
        incompleteDialogues.RemoveAll(data => IsDialogueCompleted(data.id));
    }

    protected override void LoadDialogueData()
    {
        dialogueData = KoAssetLoader.LoadJSONDictionary<uint, KoDialogueData>(ASSET_PATH, data => HashedString.StringToUInt(data.id));
    }
}
