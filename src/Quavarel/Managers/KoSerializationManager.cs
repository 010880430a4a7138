/*
 * Persists game state as a flat string-to-string dictionary, written whole to a local file and,
 * split into named save groups, to a cloud source. On initialization it registers every
 * ISavableSystem component that AutoImport allows and loads once. Loading picks between the cloud
 * and local copies by save number or by dashboard command, and falls back to deeper backup files
 * or an empty save when data is missing or a system fails; only then does it set DataLoaded, which
 * Save requires. Each save has every registered system write into a KoSavingContext, stamps
 * version, save number and timestamp, writes the local file, and pushes only changed groups to the
 * cloud, at most once per CloudSaveDelaySeconds. A coroutine can re-read and hash-check the local
 * write and re-save on a mismatch, while SaveLock and LoadLock let other code suppress saving or
 * force an empty load.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using Quavarel;
using Quavarel.Extensions.RichString;
using Newtonsoft.Json;
using Quavarel.PlayFab;
using Quavarel.Debugging;
using Quavarel.Cryptography;
using Quavarel.Utils;
using Quavarel.Extensions;
using PlayFab;
using PlayFab.ClientModels;

namespace Quavarel.Managers {
    /// <summary>
    /// Listens for RESET_GAME_STATE from Initialize until OnDestroy, and dispatches the string
    /// constants below as events.
    /// </summary>
    public class KoSerializationManager : KoLoadableManager<KoSerializationManager>, ILoadable, IEventListener {
        public const string RESET_GAME_STATE = "ResetGameState";
        public const string GAME_SAVE_SUCCESSFUL = "gameSavedSuccessfully";
        public const string GAME_LOAD_SUCCESSFUL = "gameLoadedSuccessfully";
        /// <summary>
        /// Dispatched by ValidateLocalSave together with the three EVENT_KEY parameters below.
        /// </summary>
        public const string SAVE_VALIDATION_FAILED = "saveValidationFailed";

        public const string EVENT_KEY_EXPECTED_HASH = "expectedHash";
        public const string EVENT_KEY_ACTUAL_HASH = "actualHash";
        public const string EVENT_KEY_ATTEMPT_NUMBER = "attemptNumber";

        public const string LOG_CATEGORY = "Serialization";
        /// <summary>
        /// Marker depth meaning no file is read and an empty save is used; Load switches to it for
        /// the ClearSave mode, a held load lock, or a system asking to clear its save.
        /// </summary>
        public const int CLEAR_SAVE_REDUNDANT_DEPTH = -1;

        protected const string SAVE_EXISTS_KEY = "saveExists";

        /// <summary>
        /// Keys the manager writes into every save in ModifySavingContextBeforeSerialization;
        /// SAVE_NUMBER is what Load compares when both a cloud and a local copy exist.
        /// </summary>
        public const string GAME_VERSION = "GameVersion";
        public const string SAVE_FORMAT_VERSION = "saveFormatVersion";
        public const string SAVE_NUMBER = "saveNumber";
        public const string SAVE_TIMESTAMP = "saveTimestamp";

        /// <summary>
        /// Chosen by the Mode property from dashboard commands; Normal lets Load compare save
        /// numbers, the other values pick one side or discard the save.
        /// </summary>
        public enum LoadMode : int {
            Normal,
            ClearSave,
            PreferCloudSave,
            PreferLocalSave
        }

        //Interfaces
        public Quavarel.Cryptography.IEncryptor Encryptor { get; protected set; }
        /// <summary>
        /// Saves are zipped and then encrypted, and loads decrypt and then unzip, so the Decryptor
        /// must undo the Encryptor; when either is null, that step is skipped.
        /// </summary>
        public Quavarel.Cryptography.IDecryptor Decryptor { get; protected set; }
        /// <summary>
        /// While null, saving and loading use only local files; OnDestroy clears it before its
        /// final save.
        /// </summary>
        public ICloudSource CloudSaveSource { get; protected set; }

        //Classes
        public KoSaveGroupFactory SaveGroupFactory { get; protected set; }

        //Values
        [Tooltip("When true, the Serialization Manager will automatically save when it is destroyed")]
        public bool saveOnDestroy;
        /// <summary>
        /// Only a loss of focus triggers a save, and only while the KoLoader is not loading.
        /// </summary>
        [Tooltip("When true, the Serialization Manager will automatically save when the focus changes")]
        public bool saveOnFocus;
        [Tooltip("When true, the Serialization Manager will validate local saves")]
        public bool validateLocalSaves;
        /// <summary>
        /// When true, Save starts from a copy of the previous database, so keys no system wrote
        /// this pass are carried forward; when false, each save holds only what the systems wrote.
        /// </summary>
        [Tooltip("When true, save keys not loaded will persist across saves")]
        public bool persistentSavePairs = true;

        /// <summary>
        /// Each failed validation re-saves while the incremented attempt count stays at or below
        /// this value; with 3, a save is retried three times before giving up.
        /// </summary>
        [Tooltip("When a save validation fails, the max number of attempts to resave it")]
        [Range(0, 10)]
        public int maximumLocalSaveAttempts = 3;
        /// <summary>
        /// Names a top-level entry of the raw cloud bundle whose value replaces SAVE_NUMBER in the
        /// merged cloud data, and so decides the cloud-versus-local comparison in Load.
        /// </summary>
        [Tooltip("When not null or empty, the Serialization Manager will prefer to get the save number from the provided cloud save")]
        public string cloudSaveNumberOverrideKey = SAVE_NUMBER;
        /// <summary>
        /// Name of the PlayFab CloudScript run after each cloud save; an empty value skips it.
        /// </summary>
        public string cloudSavePostProcessorScript = "SavePostProcessor";

        /// <summary>
        /// Time of the last cloud push, compared against CloudSaveDelaySeconds to throttle cloud
        /// saves.
        /// </summary>
        public DateTime lastSavedCloudTime = new DateTime();

        //Progress Values
        public MultiLock SaveLock { get; protected set; }
        /// <summary>
        /// Any lock held on SaveLock makes Save skip and report success; any lock held on LoadLock
        /// makes Load ignore both copies and start empty.
        /// </summary>
        public MultiLock LoadLock { get; protected set; }
        public Version LoadedGameVersion { get; protected set; }
        /// <summary>
        /// Stays false until Load finishes, and Save writes nothing while it is false, so a pending
        /// load cannot overwrite the stored save.
        /// </summary>
        public bool DataLoaded { get; set; }
        /// <summary>
        /// ModifySavingContextBeforeSerialization pre-increments this, so a save loaded with number
        /// 41 is next written as 42.
        /// </summary>
        public int LastSaveNumber { get; set; }
        public virtual Version SaveVersion { get { return Constants.gameVersion; } }
        public virtual bool IsFirstRun { get; protected set; }
        /// <summary>
        /// Highest backup depth that Load tries and Reset deletes; at 0 only the primary file is
        /// used, and a failed load falls straight to an empty save.
        /// </summary>
        public virtual int MaximumRedundantDepth { get { return 0; } }
        /// <summary>
        /// Minimum seconds between depth-0 cloud pushes; saves in between write only locally.
        /// </summary>
        public virtual double CloudSaveDelaySeconds { get { return 80.0f; } }
        public virtual int SaveFormatVersion { get { return 0; } }
        public int ResaveAttempts { get; protected set; }

        public override int LoadPrority {
            get {
                return 3;
            }
        }

        /// <summary>
        /// Re-read from the PlayFab login report on every access; ClearSave wins over
        /// ForceCloudSave, which wins over ForceLocalSave, and without a manager, client API or
        /// report the mode is Normal.
        /// </summary>
        public virtual LoadMode Mode {
            get {
                LoadMode mode = LoadMode.Normal;

                if (KoPlayFabManager.Exists && KoPlayFabManager.Get.ClientAPI != null && KoPlayFabManager.Get.ClientAPI.LoginReport != null) {
                    if (KoPlayFabManager.Get.ClientAPI.LoginReport.dashboardCommands.Contains("Command:ClearSave")) {
                        mode = LoadMode.ClearSave;
                    }
                    else if (KoPlayFabManager.Get.ClientAPI.LoginReport.dashboardCommands.Contains("Command:ForceCloudSave")) {
                        mode = LoadMode.PreferCloudSave;
                    }
                    else if (KoPlayFabManager.Get.ClientAPI.LoginReport.dashboardCommands.Contains("Command:ForceLocalSave")) {
                        mode = LoadMode.PreferLocalSave;
                    }
                }

                return mode;
            }
        }

        //Containers
        protected List<System.Object> systems = new List<System.Object>();
        /// <summary>
        /// Key-value data of the current save, replaced by each load and save; Load sets it to null
        /// briefly until a source is chosen.
        /// </summary>
        protected Dictionary<string, string> database = new Dictionary<string, string>();
        protected Version savedVersion = new Version();
        protected DateTime lastTimestamp = new DateTime();
        /// <summary>
        /// Groups sent by the previous cloud save, used as the baseline for detecting which groups
        /// changed.
        /// </summary>
        protected Dictionary<string, KoSaveGroup> lastSavedGroups = new Dictionary<string, KoSaveGroup>();

        //Debugging
        protected List<SnapshotInfo> snapshots = new List<SnapshotInfo>();
        /// <summary>
        /// Filled by SetLoadResponse and returned by GetLoadResponse.
        /// </summary>
        protected LoadResponse response;
        /// <summary>
        /// Last text read from the local file, still in its zipped and encrypted form.
        /// </summary>
        protected string rawLocalSave;
        /// <summary>
        /// Kept so that a newer local save can stop the pending validation of an older one.
        /// </summary>
        protected Coroutine saveValidationCoroutine;

        //Load
        public virtual IEnumerator BeginLoad() {
            // Initialize loads synchronously, so completion is reported right after it without
            // waiting.
            Initialize();

            SetLoadResponse(true, true, string.Empty);

            yield break;
        }

        public virtual void ResetData() {
            // Deletes both the local files and the cloud groups.
            Reset();
        }

        //Methods
        protected virtual void Initialize() {
            //Initialize Values
            IsFirstRun = true;

            //Locks
            SaveLock = new MultiLock();
            LoadLock = new MultiLock();

            //Factories
            if (SaveGroupFactory == null) {
                // An existing factory is kept, so keys registered through
                // RegisterSaveKeyToSaveGroup before initialization survive.
                SaveGroupFactory = new KoSaveGroupFactory();
            }

            //Register delegate
            KoEvents.RegisterEventListener(RESET_GAME_STATE, this, ResetHandler);

            //Automatically register any ISavableSystem in the game's scene
            GameObject[] objects = GameObject.FindObjectsOfType<GameObject>();
            // Scans the active GameObjects in the loaded scenes; an ISavableSystem component is
            // registered only if AutoImport allows this manager type to import its class.
            for (int i = 0; i < objects.Length; i++) {
                ISavableSystem[] savableSystems = objects[i].GetComponents<ISavableSystem>();
                for (int j = 0; j < savableSystems.Length; j++) {
                    if (AutoImport.CanSystemImportClass(GetType(), savableSystems[j].GetType())) {
                        KoLogger.Log(LOG_CATEGORY, string.Format("[SerializationManager] Automatically registered {0}", savableSystems[j].GetType().Name.italics().blue()));
                        RegisterSystem(savableSystems[j], false);
                    }
                }
            }

            // Outside play mode, as when called from OnEditorAwake, systems are registered but
            // nothing is loaded.
            if (Application.isPlaying) {
                Load();
            }
        }

        protected virtual void OnEditorAwake() {
            Initialize();
        }

        //Load Reports
        public LoadResponse GetLoadResponse() {
            return response;
        }

        /// <summary>
        /// Overwrites all three fields; message defaults to empty.
        /// </summary>
        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
            response.loadComplete = loadComplete;
            response.success = success;
            response.message = message;
        }

        //Serialization Relating
        public static void ClearSnapshots() {
            // Removes only this PlayerPrefs entry; the in-memory snapshot list and any .snap files
            // are left as they are.
            PlayerPrefs.DeleteKey("koSerializationManagerSnapshots");
            PlayerPrefs.Save();
        }

        public IList<SnapshotInfo> GetSaveSnapshots() {
            // Read-only view; entries are added through SaveSnapshot.
            return snapshots.AsReadOnly();
        }

        public void SaveSnapshot(SnapshotInfo snapshotInfo) {
            // An info whose id is already listed is not added again, but its snapshot file is
            // still rewritten.
            if (GetSnapshotWithID(snapshotInfo.id) == null) {
                snapshots.Add(snapshotInfo);
            }

            // Save also returns true when SaveLock made it skip, so the file copied can be an
            // older save.
            if (Save()) {
                // Copies the depth-0 save file as it is on disk, next to it, as <id>.snap.
                FileInfo saveFile = new FileInfo(SavePath());
                if (saveFile.Exists) {
                    string content = File.ReadAllText(saveFile.FullName);
                    string snapshotPath = saveFile.Directory.FullName + "/" + snapshotInfo.id + ".snap";

                    File.WriteAllText(snapshotPath, content);
                }
                else {
                    KoLogger.LogError(LOG_CATEGORY, "[IDebugSaveUtility] Unable to save snapshot, could not load save file");
                }
            }
            else {
                KoLogger.LogError(LOG_CATEGORY, "[IDebugSaveUtility] Unable to save snapshot, error occured while saving");
            }
        }

        public void LoadSnapshot(string snapshotID) {
            SnapshotInfo snapshot = GetSnapshotWithID(snapshotID);

            if (snapshot != null) {
                FileInfo saveFile = new FileInfo(SavePath());
                string snapshotPath = saveFile.Directory.FullName + "/" + snapshot.id + ".snap";

                if (File.Exists(snapshotPath)) {
                    string content = File.ReadAllText(snapshotPath);
                    // Overwrites the depth-0 save with the snapshot's content.
                    File.WriteAllText(saveFile.FullName, content);

                    // Locking saving keeps the destroy and focus saves during quit from
                    // overwriting the restored file, so the next launch loads the snapshot.
                    SaveLock.Lock(new KoNamedLock("LoadingSnapshot"));

                    Application.Quit();
                }
                else {
                    KoLogger.LogError(LOG_CATEGORY, string.Format("[IDebugSaveUtility] Unable to load snapshot, snapshot has not been written to disk `{0}`", snapshotID));
                }
            }
            else {
                KoLogger.LogError(LOG_CATEGORY, string.Format("[IDebugSaveUtility] Unable to load snapshot, could not find snapshot `{0}`", snapshotID));
            }
        }

        /// <summary>
        /// Linear search by id; returns null when no snapshot matches.
        /// </summary>
        protected SnapshotInfo GetSnapshotWithID(string snapshotID) {
            SnapshotInfo info = null;
            for (int i = 0; i < snapshots.Count; i++) {
                if (snapshots[i].id == snapshotID) {
                    info = snapshots[i];
                    break;
                }
            }
            return info;
        }

        //Mono
        protected override void OnDestroy() {
            KoEvents.RemoveListener(this);
            // Cleared before the final save, so a save on destroy writes only the local file.
            CloudSaveSource = null;

            if (saveOnDestroy) {
                Save();
            }

            base.OnDestroy();
        }

        protected virtual void OnApplicationFocus(bool hasFocus) {
            // Saves only when focus is lost, and not during a KoLoader load.
            if (!hasFocus && KoSingletonManager<KoLoader>.Exists && !KoSingletonManager<KoLoader>.Get.IsLoading && saveOnFocus) {
                Save();
            }
        }

        //Serialization Management
        public bool IsSystemRegistered(ISavableSystem system) {
            // RegisterSystem does not check this, so a system registered twice saves and loads
            // twice.
            return systems.Contains(system);
        }

        public virtual void RegisterSystem(ISavableSystem system, bool verbose = true) {
            if (verbose) {
                KoLogger.Log(LOG_CATEGORY, string.Format("[SerializationManager] Manually registered {0}", system.GetType().Name.italics().green()));
            }

            systems.Add(system);
        }

        //Paths
        public virtual string SavePath(int redundantDepth = 0) {
            // Both branches build the same name; depth 0 gives persistentDataPath +
            // "/quavarel-save-0.kem", and backups use 1, 2 and so on.
            StringBuilder savePath = new StringBuilder();

            savePath.Append(Application.persistentDataPath);
            savePath.Append('/');

            if (Application.isMobilePlatform || Application.isEditor) {
                savePath.AppendFormat("quavarel-save-{0}.kem", redundantDepth);
            }
            else {
                savePath.AppendFormat("quavarel-save-{0}.kem", redundantDepth);
            }

            return savePath.ToString();
        }

        //Save Groups
        public void RegisterSaveKeyToSaveGroup(string saveKey, string saveGroup) {
            // Created on demand so keys can be registered before Initialize runs.
            if (SaveGroupFactory == null) {
                SaveGroupFactory = new KoSaveGroupFactory();
            }
            SaveGroupFactory.RegisterSaveKey(saveKey, saveGroup);
        }

        public void ClearSaveKeyToSaveGroupList() {
            // Drops every registered key-to-group mapping.
            SaveGroupFactory = new KoSaveGroupFactory();
        }

        //Local IO
        public virtual bool Save(int redundantDepth = 0) {
            // A locked save is logged and counted as a success, so callers do not treat it as an
            // error.
            if (SaveLock != null && SaveLock.IsLocked) {
                StringBuilder message = new StringBuilder();
                message.AppendFormat("[KoSerializationManager] Saving skipped because saving is locked.\nLocks:");
                foreach (string name in SaveLock.GetLockNames()) {
                    message.AppendFormat("\n{0}", name);
                }
                KoLogger.Log(LOG_CATEGORY, message);
                return true;
            }

            //Flow
            if (DataLoaded) {
                // The previous dictionary is kept so that a backup save at a depth above 0 can
                // restore it afterwards.
                Dictionary<string, string> cachedDatabase = database;

                if (persistentSavePairs) {
                    database = new Dictionary<string, string>(database);
                }
                else {
                    database = new Dictionary<string, string>();
                }

                // The context writes into the new database instance, so the systems fill it
                // directly.
                KoSavingContext savingContext = new KoSavingContext(database);
                savingContext.savedWithVersion = SaveVersion;

                for (int i = 0; i < systems.Count; i++) {
                    // systems holds plain objects; entries that are not an ISavableSystem are
                    // skipped.
                    ISavableSystem system = systems[i] as ISavableSystem;
                    if (system != null) {
                        system.Save(savingContext);
                        // Checked after each system, so the first error stops the save before any
                        // file or cloud write.
                        if (savingContext.didEncounterError) {
                            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] Save: Failed to save. Depth {0}", redundantDepth));

                            return false;
                        }
                    }
                }

                // Runs after all systems, so its version, number, format and timestamp keys
                // overwrite any keys of the same name.
                ModifySavingContextBeforeSerialization(savingContext);

                //Split save groups
                Dictionary<string, KoSaveGroup> groups = SaveGroupFactory.ConstructSaveGroups(savingContext._data);

                //Write to local disk
                SaveToLocalSource(redundantDepth, savingContext._data);

                //Save to cloud
                if (CloudSaveSource != null) {
                    // At depth 0 the cloud is pushed only once CloudSaveDelaySeconds have passed;
                    // with the default 80 s, a save 30 s after the last push writes only locally.
                    // A nonzero depth skips the delay, but SaveToCloudSource acts only at depth 0.
                    if ((DateTime.Now - lastSavedCloudTime).TotalSeconds >= CloudSaveDelaySeconds || redundantDepth != 0) {
                        SaveToCloudSource(redundantDepth, groups, savingContext);
                        lastSavedCloudTime = DateTime.Now;
                    }
                }

                // Restores the pre-save dictionary, so writing a backup leaves the live data
                // unchanged.
                if (redundantDepth > 0) {
                    database = cachedDatabase;
                }

                KoLogger.Log(LOG_CATEGORY, string.Format("{0} Save: Save Successful. Depth {1}", "[KoSerializationManager]".purple(), redundantDepth));
                KoEvents.DispatchEvent(GAME_SAVE_SUCCESSFUL);

                return true;
            }

            // Nothing is written before a load has completed.
            return false;
        }

        /// <summary>
        /// Starts at depth 0 and recurses into deeper backup files, or into the empty save at
        /// CLEAR_SAVE_REDUNDANT_DEPTH, when no data is found or a system reports an error; each
        /// recursion re-reads the sources and runs every system again from the start.
        /// </summary>
        public virtual bool Load(int redundantDepth = 0) {
            KoLoadingContext loadingContext = null;

            Dictionary<string, string> cloudLoad = null;
            Dictionary<string, string> localLoad = null;
            string localLoadSource = null;

            //File Management
            if (redundantDepth != CLEAR_SAVE_REDUNDANT_DEPTH) {
                if (Mode != LoadMode.ClearSave) {
                    //Load Cloud Save
                    if (CloudSaveSource != null) {
                        // Cloud data is fetched only at depth 0; deeper depths get an empty
                        // dictionary, so backups come from local files alone.
                        cloudLoad = LoadFromCloudSource(redundantDepth);
                        if (cloudLoad != null && cloudLoad.Count > 0) {
                            KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Cloud save available", "[KoSerializationManager]".purple()));
                        }
                        else {
                            KoLogger.LogWarning(LOG_CATEGORY, string.Format("{0} Load: Cloud save not available. Loaded data is null or empty", "[KoSerializationManager]".purple()));
                        }
                    }
                    else {
                        KoLogger.LogWarning(LOG_CATEGORY, string.Format("{0} Load: Cloud save not available. CloudSaveSource is null", "[KoSerializationManager]".purple()));
                    }

                    //Load local
                    if (string.IsNullOrEmpty(localLoadSource)) {
                        localLoad = LoadFromLocalSource(redundantDepth);
                        if (localLoad != null && localLoad.Count > 0) {
                            KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Local save available", "[KoSerializationManager]".purple()));
                        }
                        else {
                            KoLogger.LogWarning(LOG_CATEGORY, string.Format("{0} Load: Local save not available. Loaded data is null or empty", "[KoSerializationManager]".purple()));
                        }
                    }
                }
                else {
                    // Marks this as a cleared save, so neither the backup recursion nor the
                    // clear-save retry applies.
                    redundantDepth = CLEAR_SAVE_REDUNDANT_DEPTH;
                    KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: LoadMode is set to ClearSave. Abandoning the save", "[KoSerializationManager]".purple()));
                }
            }

            // An empty dictionary counts as missing data, the same as null.
            bool hasCloudLoad = (cloudLoad != null && cloudLoad.Count > 0);
            bool hasLocalLoad = (localLoad != null && localLoad.Count > 0);

            //Cleanup
            database = null;

            //Load Locks
            if (LoadLock != null && LoadLock.IsLocked) {
                // A held load lock discards both copies and marks a cleared save, so the
                // empty-save branch below runs without recursion.
                hasCloudLoad = hasLocalLoad = false;
                redundantDepth = CLEAR_SAVE_REDUNDANT_DEPTH;
                StringBuilder message = new StringBuilder();
                message.AppendFormat("[KoSerializationManager] Loading empty file because loading is locked.\nLocks:");
                foreach (string name in LoadLock.GetLockNames()) {
                    message.AppendFormat("\n{0}", name);
                }
                KoLogger.Log(LOG_CATEGORY, message);
            }

            // When only one source has data, that source is used as it is.
            if (hasCloudLoad && !hasLocalLoad) {
                loadingContext = new KoLoadingContext(cloudLoad);
                database = cloudLoad;
                IsFirstRun = false;
                KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Using cloud save", "[KoSerializationManager]".purple()));
            }
            else if (hasLocalLoad && !hasCloudLoad) {
                loadingContext = new KoLoadingContext(localLoad);
                database = localLoad;
                IsFirstRun = false;
                KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Using local save", "[KoSerializationManager]".purple()));
            }
            else if (hasCloudLoad && hasLocalLoad) {
                switch (Mode) {
                    case LoadMode.Normal: {
                            // Each side's priority is its SAVE_NUMBER, 0 when missing, and a tie
                            // goes to the cloud: local 12 against cloud 12 loads the cloud copy,
                            // local 13 against cloud 12 loads the local copy.
                            int localSaveVersion = QuantifySaveDatabase(localLoad);
                            int cloudSaveVersion = QuantifySaveDatabase(cloudLoad);

                            KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Cloud save priority {1}", "[KoSerializatinManager]".purple(), cloudSaveVersion));
                            KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Local save priority {1}", "[KoSerializatinManager]".purple(), localSaveVersion));

                            database = (cloudSaveVersion >= localSaveVersion) ? cloudLoad : localLoad;

                            if (database == cloudLoad) {
                                KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Using cloud save", "[KoSerializationManager]".purple()));
                            }
                            else {
                                KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: Using local save", "[KoSerializationManager]".purple()));
                            }
                        }
                        break;
                    case LoadMode.PreferCloudSave:
                        database = cloudLoad;
                        KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: LoadMoad is set to PreferCloudSave. Using cloud save", "[KoSerializationManager]".purple()));
                        break;
                    case LoadMode.PreferLocalSave:
                        database = localLoad;
                        KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load: LoadMoad is set to PreferLocalSave. Using local save", "[KoSerializationManager]".purple()));
                        break;
                }
                // Every case leaves database set, since the ClearSave mode never reaches this
                // point with data.
                loadingContext = new KoLoadingContext(database);
                IsFirstRun = false;
            }

            // With no usable data and MaximumRedundantDepth 2, depth 0 retries at 1, then 2, then
            // starts an empty save; with the default 0 it starts empty at once.
            if (database == null) {
                if (redundantDepth < MaximumRedundantDepth && redundantDepth != CLEAR_SAVE_REDUNDANT_DEPTH) {
                    return Load(redundantDepth + 1);
                }
                else {
                    loadingContext = new KoLoadingContext();
                    database = new Dictionary<string, string>();

                    IsFirstRun = true;
                }
            }

            //Load Preparation
            loadingContext.savedWithVersion
            = savedVersion
            = new Version(loadingContext.LoadString(GAME_VERSION, SaveVersion.ToString()));

            // A missing version falls back to the current SaveVersion and a missing timestamp to
            // the default DateTime; both are kept for GetLoadingContext.
            loadingContext.timestamp
            = lastTimestamp
            = loadingContext.LoadDateTime(SAVE_TIMESTAMP, new DateTime());

            //Load and catch
            for (int i = 0; i < systems.Count; i++) {
                ISavableSystem system = systems[i] as ISavableSystem;
                if (system != null) {
                    try {
                        // An exception from any system is handled as a request to use a backup.
                        system.Load(loadingContext);
                    }
                    catch (Exception e) {
                        loadingContext.loadResult = LoadResult.ErrorOccuredUseBackup;

                        KoLogger.LogException(e);

                        // Hook for subclasses, called after the result has already been set to
                        // ErrorOccuredUseBackup.
                        OnLoadExceptionOccured(e, redundantDepth, loadingContext);
                    }

                    // Checked after each system, so a failure skips the remaining systems and
                    // restarts the whole load one depth deeper; systems that already loaded will
                    // load again.
                    if (loadingContext.loadResult == LoadResult.ErrorOccuredUseBackup) {
                        if (redundantDepth < MaximumRedundantDepth && redundantDepth != CLEAR_SAVE_REDUNDANT_DEPTH) {
                            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: Failed to load, attempting to use backup. Depth {0}", redundantDepth));
                            return Load(redundantDepth + 1);
                        }
                        else {
                            // Once backups are exhausted, an empty save is loaded and marks the
                            // data as loaded, yet this call still returns false.
                            KoLogger.LogError(LOG_CATEGORY, "[KoSerializationManager] Load: Failed to load backup, clearing save");
                            if (redundantDepth != CLEAR_SAVE_REDUNDANT_DEPTH) {
                                Load(CLEAR_SAVE_REDUNDANT_DEPTH);
                            }
                            return false;
                        }
                    }
                    else if (loadingContext.loadResult == LoadResult.ErrorOccuredClearSave) {
                        // A request to clear the save restarts at the clear depth; if the empty
                        // load asks again, it throws, since nothing is left to fall back to.
                        if (redundantDepth >= 0) {
                            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: Failed to load, attempting to clear save. Depth {0}", redundantDepth));
                            return Load(CLEAR_SAVE_REDUNDANT_DEPTH);
                        }
                        else {
                            throw new Exception("[KoSerializationManager] Load: Fatal error, unable to load an empty save");
                        }
                    }
                }
            }

            //Respond to commands
            if (KoPlayFabManager.Exists && (KoPlayFabManager.Get.DoesLoginReportHaveCommand("Command:ClearSave") || KoPlayFabManager.Get.DoesLoginReportHaveCommand("Command:ForceCloudSave") || KoPlayFabManager.Get.DoesLoginReportHaveCommand("Command:ForceLocalSave"))) {
                // If any of the three dashboard commands is present, all three are acknowledged
                // after the load has used them through Mode.
                List<string> commands = new List<string>() {
                "Command:ClearSave",
                "Command:ForceCloudSave",
                "Command:ForceLocalSave"
                };
                StartCoroutine(KoPlayFabManager.Get.ClientAPI.AcknowledgeDashboardCommands(commands, null));
            }

            //Report the data was loaded so we can resume saving
            DataLoaded = true;

            // LastSaveNumber continues from the loaded save, or from 0 for an empty save.
            LoadedGameVersion = loadingContext.savedWithVersion;
            LastSaveNumber = loadingContext.LoadInt(SAVE_NUMBER, 0);

            KoLogger.Log(LOG_CATEGORY, string.Format("{0} Load Successful. Depth {1}, Format {2}, Save Number {3}", "[KoSerializationManager]".purple(), redundantDepth, SaveFormatVersion, LastSaveNumber));
            KoEvents.DispatchEvent(GAME_LOAD_SUCCESSFUL);

            return true;
        }

        /// <summary>
        /// Deletes the local files for depths 0 through MaximumRedundantDepth and, when a cloud
        /// source exists, pushes null values for the misc group key and every registered group key.
        /// </summary>
        public virtual void Reset(bool localSave = true, bool cloudSave = true) {
            if (localSave) {
                for (int i = 0; i <= MaximumRedundantDepth; i++) {
                    if (File.Exists(SavePath(i))) {
                        File.Delete(SavePath(i));
                    }
                }
            }
            if (CloudSaveSource != null && cloudSave) {
                Dictionary<string, string> bundle = new Dictionary<string, string>();

                bundle[SaveGroupFactory.miscSaveKey] = null;
                List<string> registeredKeys = SaveGroupFactory.GetRegisteredKeys();
                for (int i = 0; i < registeredKeys.Count; i++) {
                    bundle[registeredKeys[i]] = null;
                }

                CloudSaveSource.PushSaveData(bundle);
            }
            // database can be null, as during a load; DataLoaded is not reset, so a later Save
            // writes whatever the systems hold.
            if (database != null) {
                database.Clear();
            }
            IsFirstRun = true;
        }

        public virtual KoLoadingContext GetLoadingContext() {
            // Builds a fresh context over the live dictionary, with the version and timestamp of
            // the last load or save.
            return new KoLoadingContext(database) {
                savedWithVersion = savedVersion,
                timestamp = lastTimestamp
            };
        }

        /// <summary>
        /// A save's priority is its SAVE_NUMBER; a null database or a missing key gives 0.
        /// </summary>
        protected virtual int QuantifySaveDatabase(Dictionary<string, string> database) {
            int save = 0;
            if (database != null) {
                KoLoadingContext context = new KoLoadingContext(database);
                save = context.LoadInt(SAVE_NUMBER, 0);
            }
            return save;
        }

        protected virtual void ModifySavingContextBeforeSerialization(KoSavingContext savingContext) {
            // savedVersion tracks the version last written, which GetLoadingContext then reports.
            savingContext.SaveString(GAME_VERSION, savingContext.savedWithVersion.AsString);
            savedVersion = savingContext.savedWithVersion;

            // Pre-increment: a manager at 41 writes 42 and keeps 42 as LastSaveNumber.
            savingContext.SaveInt(SAVE_NUMBER, ++LastSaveNumber);
            savingContext.SaveInt(SAVE_FORMAT_VERSION, SaveFormatVersion);
            savingContext.SaveDateTime(SAVE_TIMESTAMP, DateTime.Now);
        }

        protected Dictionary<string, string> EncryptDatabase(Dictionary<string, string> database) {
            // Without an Encryptor the same instance is returned; with one, each key and value is
            // encrypted on its own, and two keys that encrypt alike would make Add throw.
            Dictionary<string, string> newDatabase = database;
            if (Encryptor != null) {
                newDatabase = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in database) {
                    string key = pair.Key;
                    string value = pair.Value;

                    key = Encryptor.Encrypt(key);
                    value = Encryptor.Encrypt(value);

                    newDatabase.Add(key, value);
                }
            }
            return newDatabase;
        }

        protected Dictionary<string, string> DecryptDatabase(Dictionary<string, string> database) {
            // Mirrors EncryptDatabase: without a Decryptor the same instance is returned, and
            // otherwise keys and values are decrypted one by one.
            Dictionary<string, string> newDatabase = database;
            if (Decryptor != null) {
                newDatabase = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in database) {
                    string key = pair.Key;
                    string value = pair.Value;

                    key = Decryptor.Decrypt(key);
                    value = Decryptor.Decrypt(value);

                    newDatabase.Add(key, value);
                }
            }
            return newDatabase;
        }

        protected virtual void SaveToCloudSource(int saveDepth, Dictionary<string, KoSaveGroup> groups, KoSavingContext unculledData) {
            // Only depth 0 reaches the cloud; backup depths stay local.
            if (CloudSaveSource != null && saveDepth == 0) {
                List<KoSaveGroup> groupsThatChanged = new List<KoSaveGroup>();

                // A group is sent when it is new or not Equal to the group sent last time, so
                // unchanged groups are not uploaded.
                groups.ForEach((string key, KoSaveGroup value) => {
                    KoSaveGroup oldValue = null;
                    if (lastSavedGroups.TryGetValue(key, out oldValue)) {
                        if (!oldValue.Equals(value)) {
                            groupsThatChanged.Add(value);
                            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] Save: Change detected in the \"{0}\" save group", key));
                        }
                    }
                    else {
                        groupsThatChanged.Add(value);
                    }
                });

                Dictionary<string, string> bundle = new Dictionary<string, string>();

                for (int i = 0; i < groupsThatChanged.Count; i++) {
                    KoSaveGroup group = groupsThatChanged[i];

                    //Serialize
                    string data = JsonConvert.SerializeObject(group.data);
                    // Each group becomes JSON, then is zipped, then encrypted; LoadFromCloudSource
                    // undoes these steps in reverse.
                    data = KoTextTools.Zip(data);

                    //Encrypt
                    if (Encryptor != null) {
                        data = Encryptor.Encrypt(data);
                    }

                    //Add the save group's save data to the bundle for delivery
                    bundle[group.saveGroupKey] = data;
                }

                // Nothing is pushed when no group changed, though the baseline is still replaced
                // and the post-processor below still runs.
                if (bundle.Count > 0) {
                    //Send to servers
                    CloudSaveSource.PushSaveData(bundle);
                }

                //Setup the dictionary for the next save
                lastSavedGroups = groups;

                KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] Save: saving remotely to CloudSource"));

                // The CloudScript gets the save number of the full saved data, not only of the
                // groups just sent.
                if (!string.IsNullOrEmpty(cloudSavePostProcessorScript)) {
                    if (KoPlayFabManager.Exists && KoPlayFabManager.Get.ClientAPI != null && KoPlayFabManager.Get.ClientAPI.IsLoggedIn) {
                        KoSerializationPostProcessorData data = new KoSerializationPostProcessorData();
                        data.customData = new Dictionary<string, string>();
                        data.saveNumber = QuantifySaveDatabase(unculledData._data);
                        StartCoroutine(KoPlayFabManager.Get.ClientAPI.ExecuteCloudScript(cloudSavePostProcessorScript, data, true,
                            (ExecuteCloudScriptResult result, PlayFabError error) => {
                                // The callback only logs; its outcome does not change the result
                                // of the save.
                                if (error == null && result.Error == null) {
                                    KoLogger.Log(LOG_CATEGORY, string.Format("Cloud save post processor ran successfully"));
                                }
                                else if (result != null && result.Error != null) {
                                    KoLogger.LogError(LOG_CATEGORY, string.Format("Cloud save post processor failed with error ({0}): \"{1}\"", result.Error.Error, result.Error.Message));
                                }
                                else {
                                    KoLogger.LogError(LOG_CATEGORY, string.Format("Cloud save post processor failed with error ({0}): \"{1}\"", error.Error, error.ErrorMessage));
                                }
                            }));
                    }
                    else {
                        KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoSerializationManager] Save: Unable to run cloud save post processor because playfab isn't ready"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary without a cloud source or at any depth other than 0, and
        /// Load treats that as no cloud save.
        /// </summary>
        protected virtual Dictionary<string, string> LoadFromCloudSource(int loadDepth) {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (CloudSaveSource != null && loadDepth == 0) {
                //Get from servers
                Dictionary<string, string> data = CloudSaveSource.GetSaveData();

                //Deserialize bundle to get individual save groups
                data.ForEach((string key, string value) => {
                    // Only registered group keys are decoded; other bundle entries, such as the
                    // save-number override, are handled by the code below.
                    if (SaveGroupFactory.IsGroupKeyRegistered(key)) {
                        try {
                            //Pass through filters in reverse order they were applied
                            if (Decryptor != null) {
                                value = Decryptor.Decrypt(value);
                            }
                            // The filters are undone in reverse order: decrypt, then unzip, then
                            // parse the JSON.
                            value = KoTextTools.Unzip(value);

                            //Turn the save group back into a dictionary
                            Dictionary<string, string> readData = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                            readData.ForEach((string saveKey, string saveValue) => {
                                // All groups merge into one flat dictionary; a key found in
                                // several groups keeps the value from the last one enumerated.
                                result[saveKey] = saveValue;
                            });
                        }
                        catch {
                            // A group that fails to decode is skipped, so the result can be
                            // partial.
                            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: Unable to deserialize group \"{0}\"", key));
                        }
                    }
                });

                // The override applies even when no group held a save number; oldVersion is used
                // only for the log, where "(null)" marks that absence.
                if (!string.IsNullOrEmpty(cloudSaveNumberOverrideKey)) {
                    if (data.ContainsKey(cloudSaveNumberOverrideKey)) {
                        string oldVersion;
                        string newVersion = data[cloudSaveNumberOverrideKey];
                        if (!result.TryGetValue(SAVE_NUMBER, out oldVersion)) {
                            oldVersion = "(null)";
                        }
                        result[SAVE_NUMBER] = newVersion;
                        if (oldVersion != newVersion) {
                            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] LoadFromCloudSource: Overriding cloud save version to `{0}` instead of `{1}`", newVersion, oldVersion));
                        }
                        else {
                            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] LoadFromCloudSource: regular and overriden value are the same at `{0}`", newVersion, oldVersion));
                        }
                    }
                    else {
                        KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoSerializationManager] LoadFromCloudSource: Cloud save is set to override save number from save key `{0}`, but that save key doesn't exist", cloudSaveNumberOverrideKey));
                    }
                }
            }

            return result;
        }

        protected virtual void SaveToLocalSource(int loadDepth, Dictionary<string, string> data) {
            string result = null;
            try {
                // Set before the write, so it turns false even if the write then fails.
                IsFirstRun = false;

                string path = SavePath(loadDepth);

                //Serialize
                result = JsonConvert.SerializeObject(data);
                // Serialize, then zip, then encrypt; LoadFromLocalSource reverses this order.
                result = KoTextTools.Zip(result);

                //Encrypt
                if (Encryptor != null) {
                    result = Encryptor.Encrypt(result);
                }

                //Write to disk
                PlatformSpecificSave(path, result);
            }
            catch (Exception e) {
                KoLogger.LogException(e);
            }
            finally {
                // Validation starts even after an exception, when result may be null; a newer save
                // stops the pending check of an older one, so only the latest write is compared.
                if (validateLocalSaves) {
                    if (saveValidationCoroutine != null) {
                        StopCoroutine(saveValidationCoroutine);
                        saveValidationCoroutine = null;
                    }
                    saveValidationCoroutine = StartCoroutine(ValidateLocalSave(result));
                }
                else {
                    // Without validation, the retry count is reset on every save.
                    ResaveAttempts = 0;
                }
            }
        }

        protected virtual Dictionary<string, string> LoadFromLocalSource(int loadDepth) {
            Dictionary<string, string> load = null;

            //Locals
            string path = SavePath(loadDepth);
            // PlatformSpecificLoad returns null for a missing file, which is logged as no local
            // save.
            string result = rawLocalSave = PlatformSpecificLoad(path);

            if (!string.IsNullOrEmpty(result)) {
                try {
                    //Decrypt
                    if (Decryptor != null) {
                        result = Decryptor.Decrypt(result);
                    }

                    //Decompress
                    result = KoTextTools.Unzip(result);

                    //Deserialize from JSON
                    load = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                }
                catch {
                    // Any failure in decrypting, unzipping or parsing counts as no local save,
                    // letting Load fall back to the cloud or to a backup.
                    load = null;
                    KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: Unable to deserialize local save"));
                }
            }
            else {
                KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: No local save to load. Depth {0}", loadDepth));
            }

            return load;
        }

        /// <summary>
        /// Hashes the text just written, waits, re-reads the file and compares MD5 hashes; both
        /// strings pass through a StreamWriter the same way, so equal text gives equal bytes.
        /// </summary>
        protected virtual IEnumerator ValidateLocalSave(string expectedSaveSource) {
            byte[] expectedHash = null;
            byte[] actualHash = null;
            bool wasSuccessful = false;
            try {
                MD5 md5 = MD5.Create();
                using (MemoryStream expectedStream = new MemoryStream()) {
                    using (StreamWriter writer = new StreamWriter(expectedStream)) {
                        writer.Write(expectedSaveSource);
                        writer.Flush();
                        expectedStream.Position = 0;
                        md5.Initialize();
                        expectedHash = md5.ComputeHash(expectedStream);
                    }
                }

                // A real-time wait, so the check still runs when the time scale is 0.
                yield return new WaitForSecondsRealtime(2.0f);

                try {
                    //Locals
                    string path = SavePath(0);
                    // Always re-reads the depth-0 file, whichever depth was saved.
                    string result = rawLocalSave = PlatformSpecificLoad(path);

                    if (result != null) {
                        using (MemoryStream resultStream = new MemoryStream()) {
                            using (StreamWriter writer = new StreamWriter(resultStream)) {
                                writer.Write(result);
                                writer.Flush();
                                resultStream.Position = 0;
                                md5.Initialize();
                                actualHash = md5.ComputeHash(resultStream);
                            }
                        }
                    }
                    else {
                        KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] ValidateLocalSave: Was unable to load local save for validation"));
                    }
                }
                catch (Exception e) {
                    KoLogger.LogException(e);
                }

                // A missing file or a read error leaves actualHash null, which counts as a
                // failure.
                if (actualHash == null) {
                    KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] ValidateLocalSave: Unable to compute hash of local save"));
                }
                else {
                    if (actualHash.Length != expectedHash.Length) {
                        KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] ValidateLocalSave: The actual hashes length ({0}) does not match the expected hashes length ({1})", actualHash.Length, expectedHash.Length));
                    }
                    else {
                        wasSuccessful = expectedHash.SequenceEqual(actualHash);
                        if (!wasSuccessful) {
                            string expectedString = BitConverter.ToString(expectedHash);
                            string actualString = BitConverter.ToString(actualHash);

                            KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSerializationManager] ValidateLocalSave: The actual hash did not match the expected hash.\nActual: {0}\nExpected: {1}", actualString, expectedString));
                        }
                    }
                }
            }
            finally {
                // With maximumLocalSaveAttempts at 3, the failures dispatched with attempts 0, 1
                // and 2 each re-save and the fourth gives up, leaving ResaveAttempts at 4 until a
                // success or a save without validation resets it.
                if (!wasSuccessful) {
                    KoEvents.DispatchEventWithNamedParameters(SAVE_VALIDATION_FAILED,
                    EVENT_KEY_EXPECTED_HASH, expectedHash,
                    EVENT_KEY_ACTUAL_HASH, actualHash,
                    EVENT_KEY_ATTEMPT_NUMBER, ResaveAttempts);
                    if (++ResaveAttempts <= maximumLocalSaveAttempts) {
                        // Save starts a fresh validation through SaveToLocalSource, provided data
                        // is loaded and saving is not locked.
                        Save();
                    }
                }
                else {
                    ResaveAttempts = 0;
                    KoLogger.Debug(LOG_CATEGORY, "[KoSerializationManager] Successfully validated local save");
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void OnLoadExceptionOccured(Exception e, int depth, KoLoadingContext context) {
        }

        private void ResetHandler(EventParamsInfo epi) {
            // Reacts to RESET_GAME_STATE by clearing the local and cloud saves.
            Reset();
        }

        protected virtual void PlatformSpecificSave(string path, string source) {
            // Replaces the whole file; subclasses can override this to store data differently on a
            // platform.
            File.WriteAllText(path, source);
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] Save: saving to local disk \"{0}\"", path));
        }

        protected virtual string PlatformSpecificLoad(string path) {
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoSerializationManager] Load: loading from local disk, path \"{0}\"", path));

            string result = null;
            // Returns null when the file does not exist.
            if (File.Exists(path)) {
                result = File.ReadAllText(path);
            }

            return result;
        }

        protected virtual bool DoesSaveExist(string path) {
            return File.Exists(path);
        }

        #region Inteface and Subinterface Implementations
        /// <summary>
        /// Explicit interface implementation that forwards to the inherited IsLoaded.
        /// </summary>
        bool ILoadable.IsLoaded {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        #endregion
    }
}
