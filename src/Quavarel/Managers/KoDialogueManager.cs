using System;
using System.Collections.Generic;
#if !UNITY_WSA_10_0
#else
using Quavarel.Reflection;
#endif
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;
using Quavarel.Extensions;
using Quavarel.Extensions.RichString;
using Quavarel.Utils;
using Quavarel.Extensions.Text;
using PlayFab;

namespace Quavarel.Managers
{
    public abstract class KoDialogueManager<DerivedType, DialogueType> : KoSingletonManager<DerivedType>, ISavableSystem where DerivedType : KoBaseMonoBehaviour where DialogueType : KoDialogueData
    {
        public const string STAT_SESSION = "sinceLastDialogue";
        public const string DIALOGUE_ENTITY_STARTED = "dialogueEntityStarted";
        public const string DIALOGUE_COMPLETED_AND_SAVED = "dialogueCompletedAndSaved";
        public const string CLOUD_SOURCE_SAVE_KEY = "dialogueSaveData";
        public const string LOG_CATEGORY = "Dialogues";

        [SerializeField, Range(1, 50)]
        protected float lerpRate = 15;
        [SerializeField]
        protected Image blackground = null;
        [SerializeField]
        protected Color blackgroundColor = default(Color);

        protected UITHandle<KoDialoguePanelBase> uiHandle = null;
        protected Dictionary<uint, DialogueType> dialogueData = null;

        protected Dictionary<HashedString, DialogueType> volatileCompletedDialogues = new Dictionary<HashedString, DialogueType>();
        protected HashedString volatileLastCompletedDialogueHash = new HashedString();

        protected List<DialogueType> dialoguesReadyToSpawn = new List<DialogueType>();
        protected List<DialogueType> incompleteDialogues = new List<DialogueType>();
        protected List<HashedString> completedDialogueHashes = new List<HashedString>();
        protected HashedString lastCompletedDialogueHash = new HashedString();
        protected bool blackgroundDesiredState = false;

        protected const string COMPLETED_DIALOGUE_HASHES = "completedDialogueHashes";
        protected const string LAST_COMPLETED_DIALOGUE_HASH = "lastCompletedDialogueHash";

        protected class SaveData
        {
            public HashedString lastCompletedDialogueHash = new HashedString();
            public List<HashedString> completedDialogueHashes = new List<HashedString>();
        };

        public abstract IUIManager Manager { get; }
        public abstract ILocalizer LocalizationManager { get; }
        public abstract ICloudSource CloudSource { get; }

        public abstract bool CanSpawnEntities { get; }
        public abstract bool IsGamePaused { get; set; }

        public abstract Dictionary<string, string> GetReplacementDictionary(DialogueType dialogueData);

        protected abstract void LoadDialogueData();

        public virtual void Save(KoSavingContext context)
        {
            SaveData data = new SaveData()
            {
                lastCompletedDialogueHash = lastCompletedDialogueHash,
                completedDialogueHashes = completedDialogueHashes
            };

            context.SaveObject(COMPLETED_DIALOGUE_HASHES, data.completedDialogueHashes);
            context.SaveObject(LAST_COMPLETED_DIALOGUE_HASH, data.lastCompletedDialogueHash);
            
            if (KoPlayFabManager.Exists && KoPlayFabManager.Get.DoesLoginReportHaveCommand("Command:CompleteDialogues"))
            {
                StartCoroutine(KoPlayFabManager.Get.ClientAPI.AcknowledgeDashboardCommands(new List<string>() { "Command:CompleteDialogues" }, null));
            }
        }

        public virtual void Load(KoLoadingContext context)
        {
            SaveData data = new SaveData()
            {
                completedDialogueHashes = context.LoadObject(COMPLETED_DIALOGUE_HASHES, new List<HashedString>()),
                lastCompletedDialogueHash = context.LoadObject(LAST_COMPLETED_DIALOGUE_HASH, new HashedString())
            };

            AppendFromSaveData(data);
        }

        protected void OnEditorAwake()
        {
            Initialize();
        }

        protected override void Awake()
        {
            base.Awake();
            if (KoSingletonManager<KoSerializationManager>.Exists && !KoSingletonManager<KoSerializationManager>.Get.IsSystemRegistered(this))
            {
                KoSingletonManager<KoSerializationManager>.Get.RegisterSystem(this, true);
                KoLoadingContext context = KoSingletonManager<KoSerializationManager>.Get.GetLoadingContext();
                if (context != null)
                {
                    Load(context);
                }
            }

            Initialize();
        }

        public virtual void Update()
        {
            if (uiHandle != null)
            {
                if (!uiHandle.isAlive)
                {
                    CompleteActiveDialogue();
                }
            }
            else
            {
                if (dialoguesReadyToSpawn.Count > 0 && CanSpawnEntities)
                {
                    var newDialogueData = dialoguesReadyToSpawn[dialoguesReadyToSpawn.Count - 1];
                    dialoguesReadyToSpawn.RemoveAt(dialoguesReadyToSpawn.Count - 1);
                    SpawnDialogueEntity(newDialogueData);
                    KoEvents.DispatchEvent(DIALOGUE_ENTITY_STARTED, newDialogueData);
                }
                else
                {
                    blackgroundDesiredState = false;
                }
            }

            if (blackground != null)
            {
                if (blackgroundDesiredState)
                {
                    blackground.gameObject.SetActive(true);
                    blackground.color = Color.Lerp(blackground.color, blackgroundColor, lerpRate * Time.deltaTime);
                }
                else if(blackground.gameObject.activeSelf)
                {
                    blackground.color = Color.Lerp(blackground.color, new Color(0, 0, 0, 0), lerpRate * Time.deltaTime);
                    if(blackground.color.a < 0.05f)
                    {
                        blackground.gameObject.SetActive(false);
                    }
                }
            }
        }

        public bool IsDialogueRunning
        {
            get { return uiHandle != null && uiHandle.isAlive; }
        }

        public DialogueType LastCompletedDialogue
        {
            get
            {
                var lastDialogue = default(DialogueType);
                if (!dialogueData.TryGetValue(volatileLastCompletedDialogueHash.AsUInt, out lastDialogue))
                {
                    dialogueData.TryGetValue(lastCompletedDialogueHash.AsUInt, out lastDialogue);
                }

                return lastDialogue;
            }
        }

        public IUIPrototype GetActiveDialoguePrototype()
        {
            IUIPrototype result = null;
            if (uiHandle != null)
            {
                if(uiHandle.entity != null)
                {
                    result = uiHandle.entity.Prototype;
                }
            }
            return result;
        }

        public KoDialogueData GetActiveDialogueData()
        {
            KoDialogueData result = null;
            if(uiHandle != null && uiHandle.Entity != null)
            {
                result = uiHandle.Entity.data;
            }
            return result;
        }

        public DialogueType GetDialogueData(uint dialogueHash)
        {
            var resultData = default(DialogueType);
            dialogueData.TryGetValue(dialogueHash, out resultData);
            return resultData;
        }

        public DialogueType GetDialogueData(string dialogueID)
        {
            var resultData = default(DialogueType);
            dialogueData.TryGetValue(HashedString.StringToUInt(dialogueID), out resultData);
            return resultData;
        }

        public virtual bool IsDialogueCompleted(uint dialogueHash)
        {
            DialogueType dialogueData = GetDialogueData(dialogueHash);
            return dialogueData != null && (volatileCompletedDialogues.ContainsKey(dialogueData.id) || completedDialogueHashes.Contains(dialogueData.id));
        }

        public virtual bool IsDialogueCompleted(string dialogueID)
        {
            uint dialogueHash = HashedString.StringToUInt(dialogueID);
            DialogueType dialogueData = GetDialogueData(dialogueHash);
            return (dialogueData != null && volatileCompletedDialogues.ContainsKey(dialogueID) || completedDialogueHashes.Contains(dialogueID));
        }

        public virtual void TriggerDialogue(string dialogueID)
        {
            DialogueType dType = GetDialogueData(dialogueID);
            if (dType != null && incompleteDialogues.Contains(dType))
            {
                if (!string.IsNullOrEmpty(dType.statID))
                {
                    double statValue = KoSingletonManager<KoStatManager>.Get.GetStat(dType.statSession, dType.statID, 0);
                    KoStatManager.Operators cnv = dType.statOp;
                    ValueComparator<double> sam = KoSingletonManager<KoStatManager>.Get.operators[cnv];
                    if (sam(statValue, dType.statValue))
                    {
                        StatAction sta = CreateStatAction(dType, true);
                        sta(default(KoStatEvent));
                    }
                }
                else
                {
                    StatAction sta = CreateStatAction(dType, true);
                    sta(default(KoStatEvent));
                }
            }
        }

        public virtual void CheckForCompletedDialogues()
        {
            CheckForCompletedDialogues(false);
        }

        protected virtual void AppendFromSaveData(SaveData data)
        {
            if (completedDialogueHashes == null)
            {
                completedDialogueHashes = new List<HashedString>();
            }

            for (int i = 0; i < data.completedDialogueHashes.Count; ++i)
            {
                HashedString dialogueHash = data.completedDialogueHashes[i];
                if (!completedDialogueHashes.Contains(dialogueHash))
                {
                    completedDialogueHashes.Add(dialogueHash);
                }
            }

            if (lastCompletedDialogueHash.AsUInt == 0)
            {
                lastCompletedDialogueHash = data.lastCompletedDialogueHash;
            }
        }

        protected virtual void AppendToSaveData(SaveData original, SaveData newData)
        {
            if (original != null && newData != null)
            {
                for (int i = 0; i < newData.completedDialogueHashes.Count; ++i)
                {
                    HashedString dialogueHash = newData.completedDialogueHashes[i];
                    if (!original.completedDialogueHashes.Contains(dialogueHash))
                    {
                        original.completedDialogueHashes.Add(dialogueHash);
                    }
                }

                if (original.lastCompletedDialogueHash.AsUInt == 0)
                {
                    original.lastCompletedDialogueHash = newData.lastCompletedDialogueHash;
                }
            }
        }

        protected virtual void SendAnalyticsEvent(DialogueType data)
        {
            KoEvents.DispatchEvent(DIALOGUE_COMPLETED_AND_SAVED, data);
        }

        protected void Initialize()
        {
            LoadDialogueData();

            if (dialogueData != null)
            {
                if (KoPlayFabManager.Exists && KoPlayFabManager.Get.DoesLoginReportHaveCommand("Command:CompleteDialogues"))
                {
                    KoLogger.Log(LOG_CATEGORY, "[KoDialogueManager] LoginReport has the command `Command:CompleteDialogues`, completing all tutorials");
                    dialogueData.ForEachValue((DialogueType dialogue) =>
                    {
                        if (!completedDialogueHashes.Contains(dialogue.id))
                        {
                            completedDialogueHashes.Add(dialogue.id);
                        }
                    });
                }

                dialogueData.ForEach((uint key, DialogueType value) =>
                {
                    incompleteDialogues.Add(value);
                });

                CheckForCompletedDialogues(true);
            }
        }

        protected virtual void CheckForCompletedDialogues(bool registerGoals)
        {
            for (int i = 0; i < incompleteDialogues.Count; ++i)
            {
                DialogueType dialogueDataType = incompleteDialogues[i];
                if (!dialogueDataType.selfTriggering)
                    continue;

                if (!string.IsNullOrEmpty(dialogueDataType.statID))
                {
                    double statValue = KoSingletonManager<KoStatManager>.Get.GetStat(dialogueDataType.statSession, dialogueDataType.statID, 0);
                    ValueComparator<double> sam = KoSingletonManager<KoStatManager>.Get.operators[dialogueDataType.statOp];
                    if (sam(statValue, dialogueDataType.statValue))
                    {
                        StatAction sta = CreateStatAction(dialogueDataType, false);
                        sta(default(KoStatEvent));

                        if (!incompleteDialogues.Contains(dialogueDataType))
                        {
                            --i;
                        }
                    }
                    else
                    {
                        if (registerGoals)
                        {
                            StatAction sta = CreateStatAction(dialogueDataType, true);
                            KoSingletonManager<KoStatManager>.Get.RegisterGoal(dialogueDataType.statSession, dialogueDataType.statID, dialogueDataType.statValue, sta, this, 0, dialogueDataType.statOp, false);
                        }
                    }
                }
                else
                {
                    StatAction sta = CreateStatAction(dialogueDataType, false);
                    sta(default(KoStatEvent));

                    if (!incompleteDialogues.Contains(dialogueDataType))
                    {
                        --i;
                    }
                }
            }
            SortDialogues();
        }

        protected virtual void CompleteActiveDialogue()
        {
            DialogueType dialogueData = uiHandle.Entity.data as DialogueType;
            uiHandle = null;

            volatileLastCompletedDialogueHash = dialogueData.id;
            if (volatileCompletedDialogues.ContainsKey(volatileLastCompletedDialogueHash))
            {
                KoLogger.LogError($"volatileCompletedDialogues already contains a hashed key for '{dialogueData.id}'");
            }
            else
            {
                volatileCompletedDialogues.Add(volatileLastCompletedDialogueHash, dialogueData);
            }

            SendAnalyticsEvent(dialogueData);

            if (dialogueData.pauseGame)
            {
                IsGamePaused = false;
            }

            if (!string.IsNullOrEmpty(dialogueData.eventID) && LocalizationManager != null)
            {
                string localizedString = null;

                if (LocalizationManager.HasKey(dialogueData.eventString))
                {
                    localizedString = LocalizationManager.Translate(dialogueData.eventString, GetReplacementDictionary(dialogueData));
                }
                else
                {
                    localizedString = dialogueData.eventString;
                }

                KoEvents.DispatchEvent(dialogueData.eventID, localizedString);
            }

            if (dialogueData.shouldSaveFamily)
            {
                lastCompletedDialogueHash = volatileLastCompletedDialogueHash;
                DialogueType[] values = new DialogueType[volatileCompletedDialogues.Count];
                volatileCompletedDialogues.Values.CopyTo(values, 0);
                for (int i = 0; i < values.Length; ++i)
                {
                    DialogueType completedDialogueType = values[i];
                    if (!completedDialogueHashes.Contains(completedDialogueType.id) && completedDialogueType.family == dialogueData.family)
                    {
                        completedDialogueHashes.Add(completedDialogueType.id);
                    }
                }
                if (KoSingletonManager<KoSerializationManager>.Exists)
                {
                    KoSingletonManager<KoSerializationManager>.Get.Save();
                }
            }

            if (KoSingletonManager<KoStatManager>.Exists)
            {
                KoSingletonManager<KoStatManager>.Get.BeginSession(STAT_SESSION, true);
            }

            KoLogger.Log(LOG_CATEGORY, $"[KoDialogueManager] Completing Dialogue: \"{RichString.bold(RichString.blue(dialogueData.id))}\", saving: {dialogueData.shouldSaveFamily}");
            CheckForCompletedDialogues(false);
        }

        protected virtual void SpawnDialogueEntity(DialogueType dialogueData)
        {
            bool spawnDialogue = true;

            for (int i = 0; i < dialogueData.excludedIDs.Count && spawnDialogue == true; ++i)
            {
                spawnDialogue = !IsDialogueCompleted(HashedString.StringToUInt(dialogueData.excludedIDs[i]));
            }

            if (spawnDialogue)
            {
                IUIPrototype prototype = Manager.GetPrototype(dialogueData.prototypeID);
                if (prototype != null)
                {
                    if (dialogueData.pauseGame)
                    {
                        IsGamePaused = true;
                    }
                    uiHandle = Manager.SpawnEntityType<KoDialoguePanelBase>(prototype, dialogueData);
                }
                else
                {
                    Debug.LogErrorFormat("[KoDialogueManager] SpawnDialogueEntity: Could not find UI Prototype \"{0}\" for Dialogue \"{1}\"", dialogueData.prototypeID, dialogueData.id);
                }

                blackgroundDesiredState = dialogueData.hasBlackground;
            }
        }

        protected virtual void SortDialogues()
        {
            var lastCompletedDialogue = LastCompletedDialogue;
            dialoguesReadyToSpawn.Sort((DialogueType lhs, DialogueType rhs) =>
            {
                var lhsSameFamily = 0;
                var rhsSameFamily = 0;
                if (lastCompletedDialogue != null)
                {
                    lhsSameFamily = lhs.family == lastCompletedDialogue.family ? 1 : 0;
                    rhsSameFamily = rhs.family == lastCompletedDialogue.family ? 1 : 0;
                }

                if (lhsSameFamily == rhsSameFamily)
                    return lhs.priority.CompareTo(rhs.priority);
                else
                    return lhsSameFamily.CompareTo(rhsSameFamily);
            });
        }

        protected virtual bool CanTriggerDialogue(DialogueType dialogueData)
        {
            return true;
        }

        protected virtual StatAction CreateStatAction(DialogueType dialogueDataType, bool sort)
        {
            return new StatAction((KoStatEvent statEvent) =>
            {
                if (!IsDialogueCompleted(dialogueDataType.id))
                {
                    bool requiredSatisfied = true, excludeSatisfied = true;
                    for (int i = 0; i < dialogueDataType.requiredIDs.Count && requiredSatisfied == true; ++i)
                    {
                        requiredSatisfied = IsDialogueCompleted(dialogueDataType.requiredIDs[i]);
                    }

                    for (int i = 0; i < dialogueDataType.requiredVolatileIDs.Count && requiredSatisfied == true; ++i)
                    {
                        requiredSatisfied = volatileCompletedDialogues.ContainsKey(dialogueDataType.requiredVolatileIDs[i]);
                    }

                    for (int i = 0; i < dialogueDataType.excludedIDs.Count && excludeSatisfied == true; ++i)
                    {
                        excludeSatisfied = !IsDialogueCompleted(dialogueDataType.excludedIDs[i]);
                    }

                    if (excludeSatisfied && requiredSatisfied && CanTriggerDialogue(dialogueDataType))
                    {
                        KoLogger.Log(LOG_CATEGORY, "[KoDialogueManager] Triggering Dialogue: " + RichString.bold(RichString.blue(dialogueDataType.id)));
                        dialoguesReadyToSpawn.Add(dialogueDataType);
                        KoSingletonManager<KoStatManager>.Get.RemoveGoal(this, statEvent.goalUID);

                        incompleteDialogues.Remove(dialogueDataType);
                        if (sort)
                        {
                            SortDialogues();
                        }
                    }
                }
            });
        }
    }
}
