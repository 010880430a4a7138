/*
 * Keeps a catalogue of dialogues and decides when each one becomes eligible. It queues the
 * eligible ones, shows them one at a time as UI panels, and records each completion both for the
 * current session and in persisted save data. Initialize gets dialogueData from the subclass's
 * LoadDialogueData and wraps every entry in a KoDialogueInstance. A dialogue moves from
 * incompleteDialogues to dialoguesReadyToSpawn once its required, volatile-required and excluded
 * IDs and CanTriggerDialogue all pass. Update spawns the last entry of the sorted ready list when
 * no panel is tracked, and when the tracked panel dies it calls CompleteActiveDialogue, which
 * records the completion, may save, and re-runs the eligibility pass. Separately, four event
 * listeners move tagged UI objects into a showcase container, leaving a ghost placeholder behind,
 * and later move them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quavarel.Extensions;
using Quavarel.Extensions.RichString;
using Quavarel.UI;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Managers
{
    [AutoImport(typeof(KoSerializationManager))]
    public abstract class KoDialogueManager : KoLoadableManager<KoDialogueManager>, ISavableSystem, IEventListener, ILoadable
    {
        /// <summary>
        /// Stat session name that CompleteActiveDialogue restarts through KoStatManager each time a
        /// dialogue finishes.
        /// </summary>
        public const string STAT_SESSION = "sinceLastDialogue";
        /// <summary>
        /// Dispatched by Update right after a queued dialogue is handed to SpawnDialogueEntity,
        /// with the KoDialogueData as payload; it fires even if SpawnDialogueEntity then drops the
        /// dialogue for an excluded ID.
        /// </summary>
        public const string DIALOGUE_ENTITY_STARTED = "dialogueEntityStarted";
        /// <summary>
        /// Dispatched by SendAnalyticsEvent for every completed dialogue, before and whether or not
        /// the dialogue's family is written to completedDialogueHashes.
        /// </summary>
        public const string DIALOGUE_COMPLETED_AND_SAVED = "dialogueCompletedAndSaved";
        public const string CLOUD_SOURCE_SAVE_KEY = "dialogueSaveData";
        public const string LOG_CATEGORY = "Dialogues";

        /// <summary>
        /// Multiplied by Time.deltaTime to form the Lerp factor for the fade; at 15 and 60 fps the
        /// factor is 0.25, so each frame closes a quarter of the remaining colour gap. Color.Lerp
        /// clamps the factor to 1, so 50 at 20 fps (2.5) snaps straight to the target.
        /// </summary>
        [SerializeField]
        [Range( 1.0f, 50.0f )]
        protected float lerpRate = 15.0f;

        /// <summary>
        /// Faded toward blackgroundColor while the shown dialogue asks for it, then faded to
        /// transparent and deactivated; when null, Update skips all fading.
        /// </summary>
        [SerializeField]
        protected Image blackground;

        [SerializeField]
        protected Color blackgroundColor;

        /// <summary>
        /// Parent that showcased objects are reparented into by ReparentWithGhost.
        /// </summary>
        [SerializeField]
        protected Transform showcaseContainer;
        /// <summary>
        /// Set by Load when the login report carries the complete-dialogues command; Save checks it
        /// before acknowledging that command.
        /// </summary>
        protected bool hasClearedDialogues;

        /// <summary>
        /// Non-null while a spawned panel is tracked, and only one is tracked at a time; Update
        /// treats a handle that is no longer alive as a closed dialogue, and CompleteActiveDialogue
        /// sets the field back to null.
        /// </summary>
        protected UITHandle<KoDialoguePanelBase> uiHandle;
        /// <summary>
        /// Keyed by the uint hash of each dialogue id and filled by the subclass in
        /// LoadDialogueData; the lookup members read it without a null check, so it must be set
        /// before they run.
        /// </summary>
        protected Dictionary<uint, KoDialogueData> dialogueData;
        /// <summary>
        /// Completions from this session only; Save never writes it, and requiredVolatileIDs are
        /// checked against it alone.
        /// </summary>
        protected Dictionary<HashedString, KoDialogueData> volatileCompletedDialogues = new Dictionary<HashedString, KoDialogueData>();
        /// <summary>
        /// Most recent completion in this session; LastCompletedDialogue prefers it over the
        /// persisted hash.
        /// </summary>
        protected HashedString volatileLastCompletedDialogueHash = new HashedString();
        /// <summary>
        /// Dialogues that have passed eligibility. SortDialogues sorts it ascending and Update
        /// removes from the end, so the entry that sorts last spawns first.
        /// </summary>
        protected List<KoDialogueData> dialoguesReadyToSpawn = new List<KoDialogueData>();
        /// <summary>
        /// Dialogues not yet queued. An entry is removed when it is queued, so the eligibility
        /// passes never add it to the ready list again.
        /// </summary>
        protected List<KoDialogueData> incompleteDialogues = new List<KoDialogueData>();
        /// <summary>
        /// Keyed by dialogue id. TriggerDialogue and CheckForCompletedDialogues index it directly,
        /// which throws if an entry is missing, so each dialogue in incompleteDialogues needs an
        /// instance here; Initialize creates both together.
        /// </summary>
        private Dictionary<HashedString, KoDialogueInstance> dialogueInstances = new Dictionary<HashedString, KoDialogueInstance>();
        /// <summary>
        /// Maps each showcased object to the ghost left in its original place, so a restore can
        /// find the original parent and sibling index.
        /// </summary>
        protected Dictionary<GameObject, GameObject> ghostLookup = new Dictionary<GameObject, GameObject>();

        /// <summary>
        /// Persisted completions: Save writes this list, Load merges saved hashes into it without
        /// duplicates, and it only grows.
        /// </summary>
        protected List<HashedString> completedDialogueHashes = new List<HashedString>();
        /// <summary>
        /// Persisted last completion; changed only when a dialogue with shouldSaveFamily completes,
        /// or from loaded data while it still has hash 0.
        /// </summary>
        protected HashedString lastCompletedDialogueHash = new HashedString();

        /// <summary>
        /// Set from hasBlackground when a dialogue spawns; Update clears it on any frame with no
        /// tracked panel and nothing spawned.
        /// </summary>
        protected bool blackgroundDesiredState;

        public List<KoDialogueTag> dialogueTags = new List<KoDialogueTag>();

        //------------//
        // save data  //
        //---------- //

        /// <summary>
        /// Serializable data containing the completed dialogue IDs and the very 
        /// last ID the player completed.
        /// </summary>
        [Serializable]
        protected class SaveData
        {
            public HashedString lastCompletedDialogueHash = new HashedString();
            public List<HashedString> completedDialogueHashes = new List<HashedString>();
        }

        /// <summary>
        /// Keys that Save and Load both use with the context; the value types must also match
        /// between the two.
        /// </summary>
        protected const string COMPLETED_DIALOGUE_HASHES = "completedDialogueHashes";
        protected const string LAST_COMPLETED_DIALOGUE_HASH = "lastCompletedDialogueHash";

        /// <summary>
        /// Event names Start registers listeners for; dispatchers pass an EventParamsInfo with
        /// optional tag, index, noErrors and callback parameters.
        /// </summary>
        public const string CREATE_SHOWCASE_GAMEOBJECT = "createShowcaseGameObject";
        public const string CREATE_SHOWCASE_GAMEOBJECTS_ALL = "createShowcaseGameObjectsAll";
        public const string RESTORE_SHOWCASE_GAMEOBJECT = "restoreShowcaseGameObject";
        public const string RESTORE_ALL_SHOWCASE_GAMEOBJECTS = "restoreAllShowcaseGameObjects";


        //-----------------//
        // public methods  //
        //-----------------//

        public void AddDialogueTag(KoDialogueTag tag)
        {
            // Drops null entries before appending; the new tag is added as given, even if it is
            // already in the list.
            dialogueTags = dialogueTags.Where(item => item != null).ToList();
            dialogueTags.Add(tag);
        }

        protected override void Start()
        {
            // Runs the base start-up before the showcase listeners are registered.
            base.Start();
            KoEvents.RegisterEventListener(CREATE_SHOWCASE_GAMEOBJECT, this, CreateShowcaseGameObject);
            KoEvents.RegisterEventListener(CREATE_SHOWCASE_GAMEOBJECTS_ALL, this, CreateShowcaseGameObjectsAll);
            KoEvents.RegisterEventListener(RESTORE_SHOWCASE_GAMEOBJECT, this, RestoreShowcaseGameObject);
            KoEvents.RegisterEventListener(RESTORE_ALL_SHOWCASE_GAMEOBJECTS, this, RestoreAllShowcaseGameObjects);
        }


        //--------------------------//
        // ISavableSystem Interface //
        //--------------------------//

        /// <summary>
        /// Save that the reference to this objects has been completed
        /// </summary>
        /// <param name="context"></param>
        public virtual void Save( KoSavingContext context )
        {
            // The SaveData object only groups the two values; its list is the live
            // completedDialogueHashes, not a copy.
            var data = new SaveData { lastCompletedDialogueHash = lastCompletedDialogueHash, completedDialogueHashes = completedDialogueHashes };
            context.SaveObject( COMPLETED_DIALOGUE_HASHES, data.completedDialogueHashes );
            context.SaveObject( LAST_COMPLETED_DIALOGUE_HASH, data.lastCompletedDialogueHash );

            // Acknowledges the command only if this session's Load actually cleared the dialogues
            // and the login report still carries it, so the acknowledgement follows a save that
            // includes those completions.
            if( hasClearedDialogues &&
                KoPlayFabManager.Exists && 
                KoPlayFabManager.Get.DoesLoginReportHaveCommand( "Command:CompleteDialogues" ) )
            {
                // Started as a coroutine and not awaited, so Save returns before the
                // acknowledgement finishes.
                StartCoroutine( KoPlayFabManager.Get.ClientAPI.AcknowledgeDashboardCommands(new List<string>{ "Command:CompleteDialogues" }, null ) );
            }
        }

        /// <summary>
        /// Read the data from the last save to append the most recent completed dialogue
        /// </summary>
        /// <param name="context"></param>
        public virtual void Load( KoLoadingContext context )
        {
            // Missing keys fall back to an empty list and a default HashedString, so a first run
            // merges nothing.
            var data = new SaveData
                {
                    completedDialogueHashes = context.LoadObject( COMPLETED_DIALOGUE_HASHES, new List<HashedString>() ),
                    lastCompletedDialogueHash = context.LoadObject( LAST_COMPLETED_DIALOGUE_HASH, new HashedString() )
                };

            // Merges into the in-memory state instead of replacing it: existing completions stay,
            // and the saved last hash is used only while the current one has hash 0.
            AppendFromSaveData( data );
            // Runs after the merge; MarkAllDialoguesAsComplete does nothing if dialogueData has
            // not been loaded yet.
            if( KoPlayFabManager.Exists && KoPlayFabManager.Get.DoesLoginReportHaveCommand( "Command:CompleteDialogues" ) )
            {
                KoLogger.Log( LOG_CATEGORY, "[KoDialogueManager] LoginReport has the command `Command:CompleteDialogues`, completing all tutorials" );
                MarkAllDialoguesAsComplete();
                hasClearedDialogues = true;
            }
        }

        //--------------------------//
        // ILoadable Interface  //
        //--------------------------//

        // load priority
        public override int LoadPrority
        {
            get { return -10; }
        }

        public IEnumerator BeginLoad()
        {
            // All loading happens synchronously in Initialize, so the coroutine ends after its
            // first step.
            Initialize();
            yield break;
        }

        public void ResetData()
        {

        }

        public LoadResponse GetLoadResponse()
        {
            // Reports success immediately, because BeginLoad has already finished its work.
            return new LoadResponse() { loadComplete = true, success = true };
        }


        //-----------//
        // Awake     //
        //-----------//

        protected void OnEditorAwake()
        {
            // Builds the catalogue and instances the same way BeginLoad does.
            Initialize();
        }

        //-----------//
        // Update    //
        //-----------//

        public virtual void Update()
        {
            // When a panel is tracked, Update only watches for it to close; otherwise it may spawn
            // the next queued dialogue.
            if( uiHandle != null )
            {
                // A dead handle means the panel was closed or destroyed, which counts as
                // completing the dialogue.
                if( !uiHandle.isAlive )
                {
                    CompleteActiveDialogue();
                }
            }
            else
            {
                // Spawns at most one dialogue per frame and waits while CanSpawnEntities is false,
                // leaving the queue intact.
                if( dialoguesReadyToSpawn.Count > 0 && CanSpawnEntities )
                {
                    // Takes the last element, which after SortDialogues is the preferred one; for
                    // example, a dialogue in the last completed family with the highest priority.
                    var data = dialoguesReadyToSpawn[dialoguesReadyToSpawn.Count - 1];
                    dialoguesReadyToSpawn.RemoveAt( dialoguesReadyToSpawn.Count - 1 );
                    SpawnDialogueEntity( data );
                    KoEvents.DispatchEvent( DIALOGUE_ENTITY_STARTED, data );
                }
                else
                {
                    // Nothing is shown and nothing is spawned this frame, so the background fades
                    // out.
                    blackgroundDesiredState = false;
                }
            }

            if( blackground != null )
            {
                if( blackgroundDesiredState )
                {
                    blackground.gameObject.SetActive( true );
                    // Re-activates the background every frame it is wanted and lerps its colour
                    // toward blackgroundColor.
                    blackground.color = Color.Lerp( blackground.color, blackgroundColor, lerpRate * Time.deltaTime );
                }
                else if( blackground.gameObject.activeSelf )
                {
                    blackground.color = Color.Lerp( blackground.color, new Color( 0.0f, 0.0f, 0.0f, 0.0f ), lerpRate * Time.deltaTime );
                    // Below 5% alpha the background is switched off instead of being lerped
                    // forever toward zero.
                    if( blackground.color.a < 0.05f )
                    {
                        blackground.gameObject.SetActive( false );
                    }
                }
            }
        }

        //-----------------//
        // public methods  //
        //-----------------//

        public abstract IUIManager Manager { get; }

        public abstract ILocalizer LocalizationManager { get; }

        public abstract ICloudSource CloudSource { get; }

        /// <summary>
        /// If true, the dialogue system will attempt to spawn off the dialogue.
        /// This is generally tied to any event or pop-up currently being displayed
        /// </summary>
        public abstract bool CanSpawnEntities { get; }

        /// <summary>
        /// Returns true if there is an active dialogue.
        /// </summary>
        public bool IsDialogueRunning
        {
            // False before any spawn, after completion (when the handle is set back to null), and
            // while a closed panel waits for Update to handle it.
            get { return uiHandle != null && uiHandle.isAlive; }
        }

        /// <summary>
        /// Returns last completed dialogue, or null if none were completed.
        /// </summary>
        public KoDialogueData LastCompletedDialogue
        {
            get
            {
                KoDialogueData data = null;

                // Tries the session's last completion first and falls back to the persisted one;
                // returns null if neither hash is in dialogueData, as when nothing has completed
                // and both are hash 0.
                if( !dialogueData.TryGetValue( volatileLastCompletedDialogueHash.AsUInt, out data ) )
                {
                    dialogueData.TryGetValue( lastCompletedDialogueHash.AsUInt, out data );
                }

                return data;
            }
        }

        /// <summary>
        /// Gets all the dialogue data mapped to this manager.
        /// Note: This is a copy of the data, and it cannot be modified to affect this dataset
        /// </summary>
        /// <returns></returns>
        public List<KoDialogueData> GetAllDialogueData()
        {
            // A new list, so adding or removing entries does not touch dialogueData, but the
            // KoDialogueData objects in it are the same instances.
            return new List<KoDialogueData>( dialogueData.Values );
        }

        /// <summary>
        /// Returns the IUIPrototype of the currently displayed dialogue, or null if none is displayed.
        /// </summary>
        /// <returns></returns>
        public IUIPrototype GetActiveDialoguePrototype()
        {
            IUIPrototype prototype = null;

            if( uiHandle != null && uiHandle.entity != null )
            {
                prototype = uiHandle.entity.Prototype;
            }

            return prototype;
        }

        /// <summary>
        /// Returns the KoDialogueData of the currently displayed dialogue, or null if none is displayed.
        /// </summary>
        /// <returns></returns>
        public KoDialogueData GetActiveDialogueData()
        {
            KoDialogueData activeDialogueData = null;

            if( uiHandle != null && uiHandle.Entity != null )
            {
                activeDialogueData = uiHandle.Entity.data;
            }

            return activeDialogueData;
        }

        /// <summary>
        /// Returns data using the dialogue hash
        /// </summary>
        /// <param name="dialogueHash"></param>
        /// <returns></returns>
        public KoDialogueData GetDialogueData(uint dialogueHash)
        {
            KoDialogueData data = null;
            // Returns null for an unknown hash instead of throwing.
            dialogueData.TryGetValue( dialogueHash, out data );
            return data;
        }

        /// <summary>
        /// Returns data using the dialogue id (exact name used in the DataManager)
        /// </summary>
        /// <param name="dialogueID"></param>
        /// <returns></returns>
        public KoDialogueData GetDialogueData(string dialogueID)
        {
            KoDialogueData data = null;
            // Hashes the id with the same function as the dictionary keys, so passing the id or
            // its hash finds the same entry.
            dialogueData.TryGetValue( HashedString.StringToUInt( dialogueID ), out data );
            return data;
        }

        /// <summary>
        /// Checks if a dialogue was completed, using the hash.
        /// </summary>
        public virtual bool IsDialogueCompleted(uint dialogueHash)
        {
            // By convention, dialogue data retrieved from hash has the id as a string.
            KoDialogueData data = GetDialogueData( dialogueHash );

            // A dialogue counts as completed if it finished in this session or is in the persisted
            // list; an unknown hash returns false.
            return data != null && ( volatileCompletedDialogues.ContainsKey( data.id ) || completedDialogueHashes.Contains( data.id ) );
        }

        public virtual bool IsDialogueCompleted(string dialogueID)
        {
            uint hash = HashedString.StringToUInt( dialogueID );
            KoDialogueData data = GetDialogueData( hash );

            return data != null && volatileCompletedDialogues.ContainsKey( dialogueID ) || completedDialogueHashes.Contains( dialogueID );
        }

        public virtual void TriggerDialogue( string dialogueID )
        {
            KoDialogueData data = GetDialogueData( dialogueID );
            // Only dialogues that have not been queued yet can be triggered; unknown or already
            // queued ids are ignored.
            if( data != null && incompleteDialogues.Contains( data ) )
            {
                KoDialogueInstance instance = dialogueInstances[ data.id ];
                // The instance must report all requirements met before the manual path runs at
                // all.
                if( instance.areAllRequirementsMet )
                {
                    // Invokes the action at once with isManualTrigger true, which bypasses
                    // selfTriggering; the required, volatile and excluded ID checks still apply,
                    // and the queue is re-sorted.
                    CreateDialogueCallToAction( data, true, true )();
                }
            }
        }

        public virtual void CheckForCompletedDialogues()
        {
            // Public entry point for the eligibility pass, with registerGoals false.
            CheckForCompletedDialogues( false );
        }

        /// <summary>
        /// Marks all dialogues as complete, without any particular order
        /// </summary>
        public virtual void MarkAllDialoguesAsComplete()
        {
            // Does nothing before the catalogue is loaded; the new completions reach storage only
            // on the next Save.
            if( dialogueData != null )
            {
                dialogueData.ForEachValue( dialogue =>
                    {
                        // Skips ids already in the list, so repeated calls add no duplicates.
                        if( !completedDialogueHashes.Contains( dialogue.id ) )
                        {
                            completedDialogueHashes.Add( dialogue.id );
                        }

                        // Removed from the queue so Update cannot spawn it; a panel that is
                        // already open is left running.
                        if( dialoguesReadyToSpawn.Contains( dialogue ) )
                        {
                            dialoguesReadyToSpawn.Remove( dialogue );
                        }

                        KoDialogueInstance instance;
                        if( dialogueInstances.TryGetValue( dialogue.id, out instance ) && instance != null )
                        {
                            // Instances are disposed but stay in dialogueInstances; later
                            // eligibility passes still find them, and IsDialogueCompleted then
                            // stops the dialogue from queuing.
                            instance.Dispose();
                        }
                    } );
            }
        }


        //------------------//
        // Showcase methods //
        //------------------//

        /// <summary>
        /// Creates a temporary showcase object in the showcase container, replacing the actual object to be showcased.
        /// This is meant to be used to showcase an static UI element becoming part of a dynamic one (like the ability tutorial)
        ///
        /// Dispatch Params:
        /// - string tag : tag for the dialogue tag we'll use to dispatch the UI element.
        /// 
        /// - int index  : index at which we found the dialogue tag (by default, it's 0. Will only use the index if more than 1
        /// dialogue tag is found with the tag used).
        /// 
        /// - bool noErrors : (default false) if true, won't dispatch errors messages, like when the gameobject can't
        /// be found or when the gameobject doesn't share the type expected (RectTransform)
        /// 
        /// - Action callback: a callback for the created showcase, if you need to do any further modification to it.
        /// </summary>
        protected virtual void CreateShowcaseGameObject(EventParamsInfo epi)
        {
            // Stays null when the tag is empty or nothing is found, and the callback below
            // receives that null.
            GameObject showcaseObject = null;
            string tag = epi.GetParameter<string>("tag", null);
            int index = epi.GetParameter<int>("index", 0);
            bool noErrors = epi.GetParameter<bool>("noErrors", false);

            if( !string.IsNullOrEmpty( tag ) )
            {
                // Returns null for an empty tag or an index outside the found tags.
                GameObject objectWithTag = GetObjectWithTag( tag, index );
                if( objectWithTag )
                {
                    // Only objects with a RectTransform are moved into the container; others are
                    // passed to the callback unchanged, with a warning unless noErrors is set.
                    RectTransform rectTransform = objectWithTag.transform as RectTransform;
                    if( rectTransform )
                    {
                        // Create a corresponding ghost from the objectWithTag,
                        // reparent objectWithTag into the showcase container
                        // NOTE: If ReparentWithGhost returns null, it's not important for us!
                        GameObject ghost = rectTransform.ReparentWithGhost(showcaseContainer);
                        // Recorded even when the ghost is null; RestoreShowcaseGameObject then
                        // takes its missing-ghost branch and destroys the object.
                        ghostLookup[ objectWithTag ] = ghost;
                        showcaseObject = objectWithTag;
                    }
                    else
                    {
                        showcaseObject = objectWithTag;
                        if( !noErrors )
                        {
                            KoLogger.LogWarning( LOG_CATEGORY,  $"[KoDialogueManager] Unable to create showcase gameobject, tagged object `{tag}` at index {index} does not have a RectTransform" );
                        }
                    }
                }
                else
                {
                    if( !noErrors )
                    {
                        KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to create showcase gameobject, could not find tagged object `{tag}` at index {index}" );
                    }
                }
            }
            else
            {
                if( !noErrors )
                {
                    KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to create showcase gameobject, tag is null or empty" );
                }
            }

            // The callback runs on every path, including failures, so callers must handle a null
            // argument.
            Action<GameObject> callback = epi.GetParameter<Action<GameObject>>("callback", null);
            if (callback != null)
            {
                callback(showcaseObject);
            }
        }

        /// <summary>
        /// Creates all temporary showcase objects in the showcase container, replacing the actual object to be showcased.
        /// This is meant to be used to showcase an static UI element becoming part of a dynamic one (like the ability tutorial)
        ///
        /// Dispatch Params:
        /// - string tag : tag for the dialogue tag we'll use to dispatch the UI element.
        /// 
        /// - bool noErrors : (default false) if true, won't dispatch errors messages, like when the gameobject can't
        /// be found or when the gameobject doesn't share the type expected (RectTransform)
        /// </summary>
        protected virtual void CreateShowcaseGameObjectsAll( EventParamsInfo epi)
        {
            // Unlike the single version, this variant has no index, so every object with the tag
            // is showcased.
            string tag = epi.GetParameter<string>("tag", null);
            bool noErrors = epi.GetParameter<bool>("noErrors", false);

            if( !string.IsNullOrEmpty( tag ) )
            {
                var tags = KoDialogueTag.FindAllTags( tag );
                for( int i = 0; i < tags.Count; i++ )
                {
                    GameObject objectWithTag = tags[i].gameObject;
                    // Missing objects and objects without a RectTransform are skipped without
                    // logging; noErrors only silences the empty-tag error.
                    if( objectWithTag )
                    {
                        RectTransform rectTransform = objectWithTag.transform as RectTransform;
                        if( rectTransform )
                        {
                            // Create a corresponding ghost from the objectWithTag,
                            // reparent objectWithTag into the showcase container
                            // NOTE: If ReparentWithGhost returns null, it's not important for us!
                            GameObject ghost = rectTransform.ReparentWithGhost( showcaseContainer );
                            ghostLookup[ objectWithTag ] = ghost;
                        }
                    }
                }
            }
            else
            {
                if( !noErrors )
                {
                    KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to create showcase gameobject, tag is null or empty" );
                }
            }
        }

        /// <summary>
        /// Restore back a specific showcase object back into the tag it was originally in, destroying the ghost we left behind.
        /// 
        /// Dispatch Params:
        /// - string tag : tag for the dialogue tag we'll use to dispatch the UI element.
        /// 
        /// - int index  : index at which we found the dialogue tag (by default, it's 0. Will only use the index if more than 1
        /// dialogue tag is found with the tag used).
        /// 
        /// - bool noErrors : (default false) if true, won't dispatch errors messages, like when the gameobject can't
        /// be found or when the gameobject doesn't share the type expected (RectTransform)
        /// </summary>
        protected virtual void RestoreShowcaseGameObject( EventParamsInfo epi)
        {
            string tag = epi.GetParameter<string>("tag", null);
            int index = epi.GetParameter<int>("index", 0);
            bool noErrors = epi.GetParameter<bool>("noErrors", false);

            if( !string.IsNullOrEmpty( tag ) )
            {
                // The object is found by tag and index again, so the index must match the one used
                // to showcase it.
                GameObject objectWithTag = GetObjectWithTag( tag, index );
                if( objectWithTag )
                {
                    GameObject ghost = null;
                    if( ghostLookup.TryGetValue( objectWithTag, out ghost ) )
                    {
                        if( ghost && ghost.transform )
                        {
                            // The sibling index is read before the move so the object takes the
                            // ghost's slot; SetParent with true keeps its world position.
                            int desiredIndex = ghost.transform.GetSiblingIndex();
                            objectWithTag.transform.SetParent( ghost.transform.parent, true );
                            objectWithTag.transform.SetSiblingIndex( desiredIndex );

                            GameObject.Destroy( ghost );
                            // Removing the entry stops RestoreAllShowcaseGameObjects from trying
                            // to restore this object again.
                            ghostLookup.Remove( objectWithTag );
                        }
                        else
                        {
                            // destroy the object that was there anyway, since we may have accidentally left a showcased version
                            GameObject.Destroy( objectWithTag );

                            // The entry is dropped as well, so the destroyed object is not looked
                            // up later.
                            ghostLookup.Remove( objectWithTag );
                            if( !noErrors )
                            {
                                KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to restore showcase gameobject because it's ghost doesn't exist anymore. Destroying..." );
                            }
                        }
                    }
                    else
                    {
                        if( !noErrors )
                        {
                            KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to restore showcase gameobject, tagged object `{tag}` at index {index} does not have a ghost" );
                        }
                    }
                }
                else
                {
                    if( !noErrors )
                    {
                        KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to restore showcase gameobject, could not find tagged object `{tag}` at index {index}" );
                    }
                }
            }
            else
            {
                if( !noErrors )
                {
                    KoLogger.LogError( LOG_CATEGORY, $"[KoDialogueManager] Unable to restore showcase gameobject, tag is null or empty" );
                }
            }
        }

        /// <summary>
        /// Restore back all showcase objects back into the tags they were originally in, destroying all the ghosts we left behind.
        /// </summary>
        protected virtual void RestoreAllShowcaseGameObjects()
        {
            // Entries whose object and ghost both exist are restored; entries with only a ghost
            // have the ghost destroyed; entries with no ghost leave the object where it is.
            ghostLookup.ForEach((showcaseObject, ghost) =>
            {
                if( showcaseObject && ghost )
                {
                    int desiredIndex = ghost.transform.GetSiblingIndex();
                    showcaseObject.transform.SetParent( ghost.transform.parent, true );
                    showcaseObject.transform.SetSiblingIndex( desiredIndex );

                    GameObject.Destroy( ghost );
                }
                // Just destroy the ghost, since there's no showcase objcet
                else if( ghost )
                {
                    GameObject.Destroy( ghost );
                }
            } );

            // Get rid of everything, whatever happened.
            ghostLookup.Clear();
        }


        //------------------//
        // States           //
        //------------------//

        protected virtual void AppendFromSaveData( SaveData data )
        {
            // Guards against the list having been set to null; fresh instances start with an empty
            // list.
            if( completedDialogueHashes == null )
            {
                completedDialogueHashes = new List<HashedString>();
            }

            // Keeps the existing order and appends only new hashes; e.g. current [A,B] merged with
            // saved [B,C] gives [A,B,C].
            for( int i = 0; i < data.completedDialogueHashes.Count; i++ )
            {
                HashedString hash = data.completedDialogueHashes[i];
                if( !completedDialogueHashes.Contains( hash ) )
                {
                    completedDialogueHashes.Add( hash );
                }
            }

            // A hash of 0 marks "no last completion", so a value already set in memory wins over
            // the saved one.
            if( lastCompletedDialogueHash.AsUInt == 0 )
            {
                lastCompletedDialogueHash = data.lastCompletedDialogueHash;
            }
        }

        /// <summary>
        /// Applies the same merge rule to two SaveData objects, changing only original; does
        /// nothing if either is null.
        /// </summary>
        protected virtual void AppendToSaveData( SaveData original, SaveData newData )
        {
            if( original != null && newData != null )
            {
                for( int i = 0; i < newData.completedDialogueHashes.Count; i++ )
                {
                    HashedString hash = newData.completedDialogueHashes[i];
                    if( !original.completedDialogueHashes.Contains( hash ) )
                    {
                        original.completedDialogueHashes.Add( hash );
                    }
                }

                if( original.lastCompletedDialogueHash.AsUInt == 0 )
                {
                    original.lastCompletedDialogueHash = newData.lastCompletedDialogueHash;
                }
            }
        }

        /// <summary>
        /// Overridable hook that runs once for each completion, from CompleteActiveDialogue.
        /// </summary>
        protected virtual void SendAnalyticsEvent( KoDialogueData data )
        {
            KoEvents.DispatchEvent( KoDialogueManager.DIALOGUE_COMPLETED_AND_SAVED, data );
        }

        //-----------------//
        // protected methods //
        //-----------------//

        protected void Initialize()
        {
            // The subclass fills dialogueData first; if it leaves it null, Initialize creates no
            // instances and runs no eligibility pass.
            LoadDialogueData();

            if( dialogueData != null )
            {
                dialogueData.ForEach( ( key, value ) =>
                    {
                        // Every loaded dialogue starts as incomplete, including ones already
                        // completed; the eligibility action later skips those because it checks
                        // IsDialogueCompleted first.
                        incompleteDialogues.Add( value );
                        // Each instance gets a callback that runs the self-triggering eligibility
                        // check with sorting, whenever the instance invokes it.
                        dialogueInstances[ value.id ] = new KoDialogueInstance( value, instance =>
                            {
                                CreateDialogueCallToAction( value, true, false )();
                            } );
                    } );

                // The first pass queues dialogues that are already eligible.
                CheckForCompletedDialogues( true );
            }
        }

        protected virtual void CheckForCompletedDialogues( bool registerGoals )
        {
            // Iterates over a copy, because a successful check removes the entry from
            // incompleteDialogues during the loop.
            List<KoDialogueData> pendingDialogues = new List<KoDialogueData>( incompleteDialogues );
            for( int i = 0; i < pendingDialogues.Count; i++ )
            {
                KoDialogueData data = pendingDialogues[i];

                // Throws if a queued-for-check dialogue has no instance.
                KoDialogueInstance kdi = dialogueInstances[ data.id ];

                // Skipped dialogues stay in incompleteDialogues and are checked again on the next
                // pass; the action re-sorts each time, and the queue is sorted once more at the
                // end.
                if( kdi.areAllRequirementsMet )
                {
                    CreateDialogueCallToAction( data, true, false )();
                }
            }

            SortDialogues();
        }

        protected virtual void CompleteActiveDialogue()
        {
            // Reads the panel's data before the handle is set to null; this needs a tracked handle
            // whose entity is still reachable.
            KoDialogueData data = uiHandle.Entity.data;
            uiHandle = null;

            // A second completion of the same id in one session is logged as an error, and the
            // first entry is kept.
            volatileLastCompletedDialogueHash = data.id;
            if( volatileCompletedDialogues.ContainsKey( volatileLastCompletedDialogueHash ) )
            {
                KoLogger.LogError( $"volatileCompletedDialogues already contains a hashed key for '{data.id}'" );
            }
            else
            {
                volatileCompletedDialogues.Add( volatileLastCompletedDialogueHash, data );
            }

            SendAnalyticsEvent( data );
            // Close events are dispatched in list order after the analytics event.
            data.eventOnClose.ForEach( (eventID) =>
                {
                    KoEvents.DispatchEvent( eventID );
                } );

            // Only dialogues with shouldSaveFamily write to persisted state, and they persist
            // every session completion of the same family. E.g. A (family F, no save) then B
            // (family F, save) adds both A and B.
            if( data.shouldSaveFamily )
            {
                lastCompletedDialogueHash = volatileLastCompletedDialogueHash;

                var allDialogueList = new List<KoDialogueData>( volatileCompletedDialogues.Values );
                for( int i = 0; i < allDialogueList.Count; i++ )
                {
                    KoDialogueData dialogue = allDialogueList[i];
                    if( !completedDialogueHashes.Contains( dialogue.id ) && dialogue.family == data.family )
                    {
                        completedDialogueHashes.Add( dialogue.id ); 
                    }
                }

                // Save everything
                if( KoSerializationManager.Exists )
                {
                    // Saves only when a serialization manager exists; otherwise the completions
                    // stay in memory until a later save.
                    KoSerializationManager.Get.Save();
                }
            }

            if( KoStatManager.Exists )
            {
                // Restarts the session that counts from this completion.
                KoStatManager.Get.BeginSession( KoDialogueManager.STAT_SESSION, true );
            }

            // Re-runs eligibility so dialogues that require this one can queue right away.
            CheckForCompletedDialogues( false );
        }


        /// <summary>
        /// Called by Update after the dialogue has left both the queue and incompleteDialogues.
        /// </summary>
        protected virtual void SpawnDialogueEntity( KoDialogueData dialogueData )
        {
            bool areAllIDsMet = true;

            // The exclusion check happens in the loop's increment step. With excludedIDs [X,Y] and
            // X completed: i=0 passes the condition, the increment sets areAllIDsMet to false, and
            // the loop stops at the next test.
            for( int i = 0; i < dialogueData.excludedIDs.Count && areAllIDsMet; areAllIDsMet = !IsDialogueCompleted( HashedString.StringToUInt( dialogueData.excludedIDs[ i ] ) ), i++ )
            {
            }

            // A dialogue blocked here is dropped and not re-queued, because it is already out of
            // incompleteDialogues.
            if( areAllIDsMet )
            {
                // If the prototype is missing, an error is logged and uiHandle stays null, but the
                // background state and spawn events below are still applied.
                IUIPrototype prototype = Manager.GetPrototype( dialogueData.prototypeID );
                if( prototype != null )
                {
                    uiHandle = Manager.SpawnEntityType<KoDialoguePanelBase>( prototype, dialogueData );
                }
                else
                {
                    Debug.LogErrorFormat( "[KoDialogueManager] SpawnDialogueEntity: Could not find UI Prototype \"{0}\" for Dialogue \"{1}\"", dialogueData.prototypeID, dialogueData.id );
                }
                blackgroundDesiredState = dialogueData.hasBlackground;

                dialogueData.eventOnSpawn.ForEach( (eventID) =>
                    {
                        KoEvents.DispatchEvent( eventID );
                    } );
            }
        }

        protected virtual void SortDialogues()
        {
            KoDialogueData lastDialogue = LastCompletedDialogue;
            // Dialogues in the same family as the last completion sort after the rest, and within
            // each group they sort by ascending priority. E.g. last family F with X(F,1), Y(G,5),
            // Z(F,3) gives Y, X, Z, so Update spawns Z first. List.Sort is unstable, so ties in
            // priority have no fixed order.
            dialoguesReadyToSpawn.Sort( ( lhs, rhs ) =>
            {
                int lhsIsSameFamily = 0;
                int rhsIsSameFamily = 0;

                if( lastDialogue != null )
                {
                    lhsIsSameFamily = lhs.family == lastDialogue.family ? 1 : 0;
                    rhsIsSameFamily = rhs.family == lastDialogue.family ? 1 : 0;
                }

                if( lhsIsSameFamily == rhsIsSameFamily )
                {
                    return lhs.priority.CompareTo( rhs.priority );
                }

                return lhsIsSameFamily.CompareTo( rhsIsSameFamily );
            } );
        }

        /// <summary>
        /// Final veto used by both eligibility checks; the base version allows every dialogue.
        /// </summary>
        protected virtual bool CanTriggerDialogue( KoDialogueData dialogueData )
        {
            return true;
        }

        protected virtual StatAction CreateStatAction( KoDialogueData dialogueDataType, bool sort )
        {
            // Builds a stat-goal callback with the same checks as the call-to-action but without
            // the selfTriggering gate; when it passes, it also removes the goal that fired.
            return statEvent =>
                {
                    if( !IsDialogueCompleted( dialogueDataType.id ) )
                    {
                        bool arePrerequisisitesMet = true;

                        bool isExclusionMet = true;

                        // Each loop stops at the first failing id; requiredIDs accept session or
                        // persisted completions.
                        for( int i = 0; i < dialogueDataType.requiredIDs.Count && arePrerequisisitesMet; i++ )
                        {
                            arePrerequisisitesMet = IsDialogueCompleted( dialogueDataType.requiredIDs[ i ] );
                        }

                        for( int i = 0; i < dialogueDataType.requiredVolatileIDs.Count && arePrerequisisitesMet; i++ )
                        {
                            // Volatile requirements pass only for dialogues completed in this
                            // session.
                            arePrerequisisitesMet = volatileCompletedDialogues.ContainsKey( dialogueDataType.requiredVolatileIDs[ i ] );
                        }

                        for( int i = 0; i < dialogueDataType.excludedIDs.Count && isExclusionMet; i++ )
                        {
                            isExclusionMet = !IsDialogueCompleted( dialogueDataType.excludedIDs[ i ] );
                        }

                        if( isExclusionMet && arePrerequisisitesMet && CanTriggerDialogue( dialogueDataType ) )
                        {
                            KoLogger.Log( LOG_CATEGORY, "[KoDialogueManager] Triggering Dialogue: " + dialogueDataType.id.blue().bold() );
                            dialoguesReadyToSpawn.Add( dialogueDataType );

                            // Uses KoStatManager.Get without an Exists check and removes the goal
                            // by the firing event's goalUID, so that goal does not fire this
                            // action again.
                            KoStatManager.Get.RemoveGoal( this, statEvent.goalUID );
                            incompleteDialogues.Remove( dialogueDataType );

                            if( sort )
                            {
                                SortDialogues();
                            }
                        }
                    }
                };
        }

        protected virtual GameObject GetObjectWithTag( string dialogueTag, int index )
        {
            GameObject ret = null;

            // A negative index returns null, as does an empty tag or an index at or past the
            // number of found tags.
            if( !string.IsNullOrEmpty( dialogueTag ) && index >= 0 )
            {
                var dialogueTags = KoDialogueTag.FindAllTags( dialogueTag );
                if( dialogueTags != null && index < dialogueTags.Count )
                {
                    ret = dialogueTags[ index ].gameObject;

                    KoLogger.Debug( "Dialogue", $"Using <color=purple>DialogueTag</color> \"{dialogueTag}\" at index {index}" );
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the check as a delegate, so callers decide when it runs; each call re-reads the
        /// current completion state.
        /// </summary>
        protected virtual Action CreateDialogueCallToAction( KoDialogueData data, bool sort, bool isManualTrigger )
        {
            return () =>
                {
                    if( !IsDialogueCompleted( data.id ) )
                    {
                        // Without a manual trigger, only dialogues marked selfTriggering can queue
                        // themselves.
                        if( isManualTrigger || data.selfTriggering )
                        {
                            bool arePrerequisisitesMet = true;

                            bool isExclusionMet = true;

                            // All requiredIDs must be completed, all requiredVolatileIDs completed
                            // this session, and no excludedIDs completed.
                            for( int i = 0; i < data.requiredIDs.Count && arePrerequisisitesMet; i++ )
                            {
                                arePrerequisisitesMet = IsDialogueCompleted( data.requiredIDs[ i ] );
                            }

                            for( int i = 0; i < data.requiredVolatileIDs.Count && arePrerequisisitesMet; i++ )
                            {
                                arePrerequisisitesMet = volatileCompletedDialogues.ContainsKey( data.requiredVolatileIDs[ i ] );
                            }

                            for( int i = 0; i < data.excludedIDs.Count && isExclusionMet; i++ )
                            {
                                isExclusionMet = !IsDialogueCompleted( data.excludedIDs[ i ] );
                            }

                            if( isExclusionMet && arePrerequisisitesMet && CanTriggerDialogue( data ) )
                            {
                                // Queuing and removing the entry from incompleteDialogues together
                                // mean later passes never queue the same dialogue again.
                                dialoguesReadyToSpawn.Add( data );
                                incompleteDialogues.Remove( data );

                                if( sort )
                                {
                                    SortDialogues();
                                }
                            }
                        }
                    }
                };
        }


        #region Abstractions

        /// <summary>
        /// Routes the interface property to the inherited IsLoaded.
        /// </summary>
        bool ILoadable.IsLoaded { get { return IsLoaded; } set { IsLoaded = value; } }

        public abstract Dictionary<string, string> GetReplacementDictionary( KoDialogueData dialogueData );

        /// <summary>
        /// Must fill dialogueData, keyed by hashed id, before Initialize builds the instances.
        /// </summary>
        protected abstract void LoadDialogueData();

        #endregion
    }
}
