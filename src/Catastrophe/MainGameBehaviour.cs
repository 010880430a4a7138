/*
 * Hosts the MainGame instance as a singleton MonoBehaviour and drives it every frame. Start builds
 * MainGame from the UI and populator components, registers event listeners, checks the game
 * version, saves, and then holds off MainGame updates with a frame countdown that OnReset and Dump
 * raise to five. Update ticks tweens, routes mouse presses to the nearest cat collider, and passes
 * number-key crit input to MainGame.Update. A cloud save conflict pauses play and keeps the
 * serialization save lock until the player keeps local data or takes cloud data, which resets the
 * local save and reloads the scene. On quit and on time updates, a local notification is scheduled
 * while a cat slot timer is still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Quavarel;
using Quavarel.Debugging;
using Quavarel.Dashboard;
using Quavarel.Managers;
using Quavarel.Notifications;
using Newtonsoft.Json;
using Quavarel.UI;
using Quavarel.Utils;
using UnityEngine.SceneManagement;

namespace Catastrophe
{
	public class MainGameBehaviour : KoSingletonManager<MainGameBehaviour>, IEventListener
	{
		/// <summary>
		/// Event name that OnBackgroundClicked dispatches after handling ticker selection.
		/// </summary>
		public const string BACKGROUND_CLICKED = "BACKGROUND_CLICKED";
		public bool mHasFocus = true;
		/// <summary>
		/// Set by OnPanelOpen: true only after the location HUD panel opens, and false after any
		/// other panel opens.
		/// </summary>
		public bool mMainPanelVisible = true;
		public string comicScene;
		public GameObject globalUI;

        public MainGame mMainGame = null;
		/// <summary>
		/// Held on the serialization SaveLock from the moment a cloud conflict is triggered until
		/// OnCloudConflict resolves without a restart. Unlock must be given this same instance.
		/// </summary>
		protected KoNamedLock saveLock = new KoNamedLock("MainGameBehaviour");
		/// <summary>
		/// Update decrements this before testing it, so a value of N skips N-1 MainGame updates.
		/// For example, the 2 set in Start skips one Update call and runs MainGame on the second.
		/// </summary>
		private int mDoNothingForFirstFewFramesCounter;

        public bool IsInitialized { get; protected set; }
        public bool InitialDelayInProgress { get { return mDoNothingForFirstFewFramesCounter > 0; } }

		public void Save()
		{
			// Counts as success only when the save call returns true and the save lock is free
			// afterwards, so a save made while a cloud conflict holds the lock shows the failure
			// text.
			var success = CatSerializationManager.Get.SaveLocalAndCloud() && CatSerializationManager.Get.SaveLock.IsLocked == false;
			var title = CatLocalizationManager.Get.Translate("ui_save_title");
			var body = CatLocalizationManager.Get.Translate(success ? "ui_save_desc" : "ui_save_desc_failed");
			GlobalUI.Get.MainUI.Spawn("ui_popup_simple_okay", title, body);
		}

		protected override void Start()
		{
			base.Start();

			// MainGame must exist and be started before DelayConstructBuffsAndAbilities runs,
			// because that coroutine polls CatSlotUpdaterCount.
			mMainGame = new MainGame();
			
			IGlobalUI gui = globalUI.GetComponent<IGlobalUI>();
			IUIPopulator uip = gameObject.GetComponent<IUIPopulator>();
			mMainGame.Start(gui, uip, KoTimeManager.Now, MainGame.GameMode.LoadFromCSV, StaticVariables.Get, GachaponManager.Get);
			
			StartCoroutine(DelayConstructBuffsAndAbilities());
			IsInitialized = true;
			
			// Every listener is registered with this object as its owner, so RemoveListener in
			// OnDestroy and in Dump drops all of them at once.
			KoEvents.RegisterEventListener("PanelOpen", this, OnPanelOpen);
			KoEvents.RegisterEventListener("internetTimeCallback", this, OnTimeUpdated);
			KoEvents.RegisterEventListener("ResetGameState", this, OnReset);
			KoEvents.RegisterEventListener("bossFightStarted", this, OnBossFightStarted);
			KoEvents.RegisterEventListener("saveUUIDDifferent", this, OnSaveDestinationChanged);
            KoEvents.RegisterEventListener("newCloudSaveAvailable", this, OnNewCloudSaveAvailable);
            KoEvents.RegisterEventListener("toggle_cats", this, ToggleAllCats);
            KoEvents.RegisterEventListener("equipCat", this, OnDialogueEquipCat);
            KoEvents.RegisterEventListener("LocationMoved", this, OnLocationMoved);

            // The Exists checks are evaluated first, so Get and the ban lookup are reached only
            // when those managers are present and the static flag is enabled.
            if(KoPlayFabManager.Exists && CatPlayFabManager.Get.IsBanned && StaticVariables.Get.GetBool("showBanNotification") && NotificationQueue.Exists)
            {
                string message = CatLocalizationManager.Get.Translate("playfab_ban_notification");
                NotificationQueue.Get.Enqueue(message, 10f);
            }

			CheckGameVersion();
			
			DebugMenu.AddButton("CATS OFF!",ToggleCats);
            KoDebugger.AddGeneralButton("Comic Scene", LoadComicScene);

            // MainGame.Update first runs on the second Update call after Start.
            mDoNothingForFirstFewFramesCounter = 2;
			
			CatSerializationManager.Get.Save(0);
			// Broadcasts the saved animation and crit toggles so that listeners apply them at
			// startup.
			KoEvents.DispatchEvent("toggle_anims", PlayerInfo.Get.settings.animToggle );
			KoEvents.DispatchEvent("toggle_crits", PlayerInfo.Get.settings.critToggle );

            StartCoroutine(PresentCompensations());
		}

        public void LoadComicScene()
        {
            // Loads the scene additively so the current scene stays loaded, then unloads assets
            // that are no longer referenced.
            if(GlobalUI.Exists && GlobalUI.Get.CanNavigateAway)
            {
                SceneManager.LoadScene(this.comicScene, LoadSceneMode.Additive);
                Resources.UnloadUnusedAssets();
            }
        }

        IEnumerator PresentCompensations()
        {
            // Waits until the manager exists, its compensation download has finished, and GlobalUI
            // exists.
            yield return new WaitUntil(() => KoPRManager.Exists && KoPRManager.Get.FinishedDownloadingCompensations && GlobalUI.Exists);

            // Takes a snapshot before GiveCompensations starts, so the popup decision uses the
            // list as it stood when the download finished.
            var compensations = new List<KoCompensation>(KoPRManager.Get.GetCompensations());
            StartCoroutine(KoPRManager.Get.GiveCompensations());
            
            if (compensations.Count > 0)
            {
                var notificationTitle = CatLocalizationManager.Get.Translate("comp_title_generic");
                var notificationBody = CatLocalizationManager.Get.Translate("comp_desc_notification");
                // One generic popup is shown no matter how many compensations there are.
                GlobalUI.Get.FullscreenUI.SpawnWhenReady("ui_popup_simple_okay", SpawnCriteria.OnlyPopupEntity, notificationTitle, notificationBody);
            }
        }

        void OnLocationMoved()
        {
            // The in-progress flag keeps repeated LocationMoved events from starting a second
            // reminder while one is still pending. For example, a threshold of 3 shows the
            // reminder on reaching location 3 or later.
            if(!PlayerInfo.Get.hasSeenFacebookReminder && !isShowingFacebookReminder && LocationManager.Get.LocationNumber >= StaticVariables.Get.GetInt("facebookReminderMinLocation"))
            {
                StartCoroutine(ShowFacebookReminder());
            }
        }

        /// <summary>
        /// True from the start of ShowFacebookReminder until its popup handle has been yielded.
        /// </summary>
        bool isShowingFacebookReminder;
        protected IEnumerator ShowFacebookReminder()
        {
            isShowingFacebookReminder = true;

            var handle = GlobalUI.Get.FullscreenUI.SpawnEntityTypeWhenReady<KoSimpleYesNoPopup>("ui_popup_facebook_remind", SpawnCriteria.OnlyPopupEntity);
            yield return handle;

            // The reminder is marked as seen only after the coroutine resumes from the popup
            // handle.
            PlayerInfo.Get.hasSeenFacebookReminder = true;
            isShowingFacebookReminder = false;
        }

        void OnDialogueEquipCat(EventParamsInfo epi)
        {
            // The first parameter is a cat name. Names that do not parse fall back to ActorID.Null
            // and are ignored.
            string catName = epi.GetParameter<string>(0);
            ActorID id = catName.ParseEnum<ActorID>(ActorID.Null);

            if(id != ActorID.Null)
            {
                List<CatInstance> matchingCats = new List<CatInstance>(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(id)));
                if(matchingCats.Count > 0)
                {
                    // Uses the first matching cat in the inventory, which is removed only when
                    // equipping succeeds, so a failed equip leaves it in place.
                    CatInstance newCat = matchingCats[0];
                    if(CatabasePanel.EquipCatToFirstSlot(newCat, true, true))
                    {
                        CatInventoryManager.Get.RemoveItem(newCat);
                    }
                }
            }
        }

		void OnSaveDestinationChanged(EventParamsInfo epi)
		{
			// Parameter 0 is the previous UUID and parameter 1 is the new one.
			string previousUUID = epi.GetParameter<string>(0);
			string newUUID = epi.GetParameter<string>(1);
			KoLogger.Log("Serialization", string.Format("Save Destination changed. Previous UUID {0}, New {1}", previousUUID, newUUID));
			// Pauses under this type's name, which is the same key OnCloudConflict uses to
			// unpause.
			PlayerInfo.Get.SetPause(true, GetType().Name);
			CatSerializationManager.Get.SaveLock.Lock(saveLock);	//Lock the save process after the initial save, preventing the cloud save from overwriting this one
			// After a UUID change the player logs in and downloads again, and the conflict popup
			// appears whenever cloud data exists, whatever the save numbers are.
			StartCoroutine(OnCloudConflict(login:true, downloadSaveData:true, considerSaveNumber:false));
		}

        void OnNewCloudSaveAvailable()
        {
            PlayerInfo.Get.SetPause(true, GetType().Name);
            CatSerializationManager.Get.SaveLock.Lock(saveLock);  //Lock the save process after the initial save, preventing the cloud save from overwriting this one
            // No login or download happens here, and the popup appears only if the cloud save
            // number exceeds the local one.
            StartCoroutine(OnCloudConflict(login: false, downloadSaveData: false, considerSaveNumber:true));
        }

		IEnumerator OnCloudConflict(bool login, bool downloadSaveData, bool considerSaveNumber)
		{	//Give PlayFab time to update the user data after save has happened.
			Debug.Log("Start cloud conflict");
			if(login)
			{
				yield return new WaitForSeconds(1);
				yield return StartCoroutine(CatPlayFabManager.Get.PlatformSpecificLogin());
			}
			if(downloadSaveData)
			{
				yield return StartCoroutine(CatPlayFabManager.Get.DownloadSaveData());
			}
			
			//Grab the save data dictionary from CatPlayFabManager
			Dictionary<string, string> cloudSaveData = new Dictionary<string, string>();
			try
			{
				// Collects every registered group key and adds the misc key only if it is not
				// already present, so no group is read twice.
				List<string> groupNames = CatSerializationManager.Get.SaveGroupFactory.GetRegisteredKeys();
				if(!groupNames.Contains(CatSerializationManager.Get.SaveGroupFactory.miscSaveKey))
				{
					groupNames.Add(CatSerializationManager.Get.SaveGroupFactory.miscSaveKey);
				}
				for(int i = 0; i < groupNames.Count; i++)
				{
					string groupName = groupNames[i];
					string saveString = CatPlayFabManager.Get.GetSaveAtPath(groupName);
					KoLogger.Debug(string.Format("Extracting save from group \"{0}\"\nData: {1}", groupName, saveString));
					if(!string.IsNullOrEmpty(saveString))
					{
						// Each non-empty group is decrypted, unzipped and parsed as a flat JSON
						// string dictionary, and then merged into cloudSaveData.
						saveString = CatCryptography.Get.Decryptor.Decrypt(saveString);
						saveString = KoTextTools.Unzip(saveString);
						Dictionary<string, string> saveDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(saveString);
						foreach(var kvPair in saveDict)
						{
							// Add throws when two groups share a key, which jumps to the catch
							// below and leaves only the entries merged before that point.
							cloudSaveData.Add(kvPair.Key, kvPair.Value);
						}
					}
				}
			}
			catch(Exception e)
			{
				// After any exception, processing continues with the partial data, and an empty
				// dictionary is treated as no cloud save.
				Debug.LogError("Exception when decrypting/unzipping: "+e.Message);
			}

            string previousLocation = "(null)";
            cloudSaveData.TryGetValue("location", out previousLocation);

            KoLogger.Log($"Local location: {LocationManager.Get.LocationNumber}, Cloud Location: {previousLocation}");
			//If load data exists, kick off the scene
			if(cloudSaveData.Count > 0)
			{
				KoLogger.Log("cloud save found");
				var cloudContext = new KoLoadingContext(cloudSaveData);
				// The save number defaults to 0 when the cloud data has no saveNumber entry.
				int cloudSaveNumber = cloudContext.LoadInt("saveNumber", 0);
				if (!string.IsNullOrEmpty(KoSerializationManager.Get.cloudSaveNumberOverrideKey))
				{
					var cloudSaveOverrideValue = CatPlayFabManager.Get.GetSaveAtPath(KoSerializationManager.Get.cloudSaveNumberOverrideKey);
					int csvOverride = 0;
					// The larger number wins only when the override value parses as an integer.
					// For example, cloud 12 with override "15" gives 15, while unparseable text
					// keeps 12.
					if (int.TryParse(cloudSaveOverrideValue, out csvOverride))
					{
						cloudSaveNumber = Math.Max(cloudSaveNumber, csvOverride);
					}
				}

				KoLogger.Log($"Local save number: {CatSerializationManager.Get.LastSaveNumber}, Cloud save number: {cloudSaveNumber}");
				// With considerSaveNumber set, the cloud must be strictly newer. For example,
				// local 15 and cloud 15 count as no conflict, so saving is unlocked.
				if(!considerSaveNumber || cloudSaveNumber > CatSerializationManager.Get.LastSaveNumber)
				{
					var prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_cloud_conflict");
					var handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>(prototype, cloudSaveData);
					
					var endOfFrame = new WaitForEndOfFrame();
					// Polls once at each end of frame until the popup is closed.
					while(handle.isAlive)
					{
						yield return endOfFrame;
					}
					// Return value 0 is true when the player keeps local data.
					if(handle.Entity.GetReturnValue<bool>(0))
					{	//We chose to use the local data and carry on
						Debug.Log("Player chose to use local");
						PlayerInfo.Get.SetPause(false, this.GetType().Name);
						CatSerializationManager.Get.SaveLock.Unlock(saveLock);	//Unlock the lock. We KNOW we're in the current file.
						CatSerializationManager.Get.previousUUID = null;	//Clear this so we don't get weird pauses
						// Raises the local number to at least the cloud number. For example, local
						// 10 and cloud 14 give 14, so the same cloud save (14, not greater than
						// 14) does not raise the conflict again.
						CatSerializationManager.Get.LastSaveNumber = Math.Max(CatSerializationManager.Get.LastSaveNumber, cloudSaveNumber);
						AnalyticsManager.Get.FacebookSaveContext($"player_chose_local", CatSerializationManager.Get.LastSaveNumber.ToString());
						CatSerializationManager.Get.SaveLocalAndCloud();
					}
					else
					{	//We chose to use the cloud data and restart the scene
						Debug.Log("Player chose to use cloud");
						AnalyticsManager.Get.FacebookSaveContext($"player_chose_cloud");
						// Only the local save is reset before the scene restarts without clearing
						// data. The pause and saveLock are left in place, and the scene reload
						// follows.
						CatSerializationManager.Get.Reset(localSave: true, cloudSave: false);
						this.RestartGame(false);
					}
				}
				else
				{
					KoLogger.Log("No conflict detected");
					PlayerInfo.Get.SetPause(false, this.GetType().Name);
					CatSerializationManager.Get.SaveLock.Unlock(saveLock);
				}
			}
			else
			{
				KoLogger.Log("No cloud save found");
				PlayerInfo.Get.SetPause(false, this.GetType().Name);
				CatSerializationManager.Get.SaveLock.Unlock(saveLock);	//Unlock the lock. We KNOW we're in the current file.
				CatSerializationManager.Get.previousUUID = null;	//Clear this so we don't get weird pauses
			}
		}

		/// <summary>
		/// Checks once per end of frame until MainGame reports at least one cat slot updater, then
		/// rebuilds buffs and abilities a single time.
		/// </summary>
		IEnumerator DelayConstructBuffsAndAbilities()
		{
			var endOfFrame = new WaitForEndOfFrame();
			while(mMainGame.CatSlotUpdaterCount <= 0)
			{
				yield return endOfFrame;
			}
			CatInventoryManager.Get.ReconstructBuffsAndAbilities ();	
		}

        public void RestartGame(bool clearSave)
        {
            StartCoroutine(AsyncRestartGame(clearSave));
        }

		protected IEnumerator AsyncRestartGame(bool clearSave)
		{
			// Locks saving under a new named lock so nothing saves during the reload. If the lock
			// fails, the failure is only logged and the restart goes on.
			if(CatSerializationManager.Get.SaveLock.Lock(new KoNamedLock("RestartingGame")) == false)
			{
				KoLogger.LogError("[MainGameBehaviour] AsyncRestartGame: Unable to lock CatSerializationManager");
			}
			if (clearSave)
			{
				CatSerializationManager.Get.ResetData();
			}
			//Async load so the save is up and ready before we reload
			AsyncOperation operation = KoSceneTools.LoadSceneAsync("Cobble");
			while (!operation.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
			operation.allowSceneActivation = true;
		}

		protected void OnBossFightStarted(EventParamsInfo epi)
		{
			StartCoroutine(BossFightTutorial());
		}

		/// <summary>
		/// After a 0.5 s delay, counts the crits made between 25 s of boss time remaining and the
		/// static threshold. For example, with a threshold of 10, no crits between 25 s and 10 s
		/// triggers the crit dialogue.
		/// </summary>
		protected IEnumerator BossFightTutorial()
		{
			// Polls once per physics step.
			var wait = new WaitForFixedUpdate();
			yield return new WaitForSeconds(0.5f);
			while(mMainGame.BossTimeRemaining >= 25f)
			{
				yield return wait;
			}
			//Wait til half time
			int criticalsBefore = (int)KoStatManager.Get.GetStat("game", "CRITS_PERFORMED", 0d);
			while(mMainGame.BossTimeRemaining > StaticVariables.Get.GetFloat("bossCriticalTutorialSeconds"))
			{
				yield return wait;
			}
			int criticalsAfter = (int)KoStatManager.Get.GetStat("game", "CRITS_PERFORMED", 0d);
			KoLogger.Log(string.Format("Before: {0}, After: {1}", criticalsBefore, criticalsAfter));
			if(criticalsBefore == criticalsAfter)
			{
				CatDialogueManager.Get.TriggerDialogue("dialogue_boss_crit_001");
			}
		}
		
		protected void OnApplicationFocus(bool isInFocus)
		{
			this.mHasFocus = isInFocus;
			this.mMainGame.OnFocus(this.mHasFocus);
		}
		
		public void CheckGameVersion()
		{
			bool versionKnown = false;

			// Any loaded version other than 2.14.0 counts as known.
			versionKnown = CatSerializationManager.Get.LoadedGameVersion != new Quavarel.Version("2.14.0");

			if(versionKnown && !CatSerializationManager.Get.IsFirstRun)
			{
				string ceiling = null;
				bool inferiorClientVersion = false;
				// When the PlayFab manager is missing or no HighestVersion entry exists, the
				// client counts as inferior and no popup appears. For example, cloud 3.1 against
				// build 3.2 shows the popup, while cloud 3.2 does not.
				if(KoPlayFabManager.Exists && CatPlayFabManager.Get.userData.TryGetValue("HighestVersion", out ceiling))
				{
					Quavarel.Version cloudVersion = new Quavarel.Version(ceiling);
                    inferiorClientVersion = cloudVersion >= BuildConstants.buildVersion;
				}
				else
				{
					inferiorClientVersion = true;
				}
				if(!inferiorClientVersion)
				{
					// The popup gets the last entry of the Versions list, so that list must not be
					// empty.
					List<VersionData> vDates = KoAssetLoader.LoadJSONList<VersionData>("StaticData/Versions");
					var prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_version");
					GlobalUI.Get.FullscreenUI.Spawn(prototype, vDates[vDates.Count-1]);
				}
			}
		}

        public void OnReset(EventParamsInfo epi)
        {
            IsInitialized = false;
            // Five means four Update calls pass without a MainGame update.
            mDoNothingForFirstFewFramesCounter = 5;
        }

		/// <summary>
		/// Works on the current instance only if one exists, and resets PlayerInfo in every case.
		/// </summary>
		public static void Dump()
		{
            if (GetAsIs != null)
            {
                KoEvents.RemoveListener(GetAsIs);
                GetAsIs.IsInitialized = false;
                GetAsIs.mDoNothingForFirstFewFramesCounter = 5;
            }

            PlayerInfo.Dump();
        }

		private void Update()
		{
			// Tweens and click detection run every frame, even during the countdown; only
			// MainGame.Update is held back.
			GOTweaker.GlobalUpdate(UnityEngine.Time.deltaTime);
			UpdateCatClickDetection();

            if (mDoNothingForFirstFewFramesCounter > 0)
                --mDoNothingForFirstFewFramesCounter;

            if(mDoNothingForFirstFewFramesCounter == 0)
			    mMainGame.Update(Time.deltaTime, KoTimeManager.Now, CritInput());
		}

		/// <summary>
		/// Keys 1 to 9 map to 0 to 8 and key 0 maps to 9, checked in that order. Ctrl adds 20 and
		/// otherwise Shift adds 10. For example, Shift+3 gives 12, Ctrl+Shift+0 gives 29, and no
		/// digit gives -1.
		/// </summary>
		private int CritInput()
		{
			int x = -1;  //an invalid value
			if(Input.GetKeyDown(KeyCode.Alpha1)||Input.GetKeyDown(KeyCode.Keypad1))   {   x = 0;   }
	    	else if(Input.GetKeyDown(KeyCode.Alpha2)||Input.GetKeyDown(KeyCode.Keypad2))   {   x = 1;   }
			else if(Input.GetKeyDown(KeyCode.Alpha3)||Input.GetKeyDown(KeyCode.Keypad3))   {   x = 2;   }
			else if(Input.GetKeyDown(KeyCode.Alpha4)||Input.GetKeyDown(KeyCode.Keypad4))   {   x = 3;   }
			else if(Input.GetKeyDown(KeyCode.Alpha5)||Input.GetKeyDown(KeyCode.Keypad5)) 	{   x = 4;   }
	    	else if(Input.GetKeyDown(KeyCode.Alpha6)||Input.GetKeyDown(KeyCode.Keypad6))   {   x = 5;   }
		    else if(Input.GetKeyDown(KeyCode.Alpha7)||Input.GetKeyDown(KeyCode.Keypad7))   {   x = 6;   }
			else if(Input.GetKeyDown(KeyCode.Alpha8)||Input.GetKeyDown(KeyCode.Keypad8)) 	{   x = 7;   }
			else if(Input.GetKeyDown(KeyCode.Alpha9)||Input.GetKeyDown(KeyCode.Keypad9)) 	{   x = 8;   }
	    	else if(Input.GetKeyDown(KeyCode.Alpha0)||Input.GetKeyDown(KeyCode.Keypad0))   {   x = 9;   }
	    	
	    	if((Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightControl)) && x >= 0)
	    		{   x += 20; }
	    	else if((Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift)) && x >= 0)    //shift key
	    		{   x += 10; }
	    	
	        return x;
		}
		
		private void OnApplicationQuit()
		{
			if(mMainGame != null)
			{
				// Reads the slot timer before MainGame handles the quit.
				double currentCatTimer = mMainGame.CalcSecondsUntilNextSlotAvailable();
				mMainGame.OnApplicationQuit(KoTimeManager.Now);
				if(currentCatTimer > 0)
				{	//Still constructing a cat. Notification time!
					PostNotification(currentCatTimer);
				}
			}
		}
		/// <summary>
		/// Clears all local notifications and then schedules a new one only while a slot timer is
		/// still running.
		/// </summary>
		private void OnTimeUpdated(EventParamsInfo epi)
		{
			if(KoNotificationAPI.AreNotificationsSupported)
			{
				if(KoNotificationAPI.IsReadyForNotifications)
				{
					KoNotificationAPI.ClearLocalNotifications();
					double currentCatTimer = mMainGame.CalcSecondsUntilNextSlotAvailable();
					if(currentCatTimer > 0)
					{	//Still constructing a cat. Notification time!
						PostNotification(currentCatTimer);
					}
				}
			}
		}
		private void OnApplicationPause(bool isPaused)
		{
		    Debug.Log("OnApplicationPause("+isPaused+") at time "+System.DateTime.Now + " v"+BuildConstants.BUILD_VERSION_FULL);
		}
		
		private void PostNotification(double seconds)
		{
			if(KoNotificationAPI.AreNotificationsSupported)
			{
				if(KoNotificationAPI.IsReadyForNotifications)
				{
					// The delay is at least 300 seconds and truncated to whole seconds. For
					// example, 42 becomes 300 and 1000.7 becomes 1000.
					seconds = Math.Max(seconds, 300);	//5 minutes
					TimeSpan timespan = new TimeSpan(0,0,(int)seconds); 
					var notificationContents = "Your next cat slot is available for purchase.";
					KoNotificationAPI.ScheduleLocalNotification(notificationContents, timespan);
				}
			}
		}
		
		#region Garbage Collection
        protected override void OnDestroy()
        {
            // Detaches listeners before MainGame is torn down, then drops the references.
            KoEvents.RemoveListener(this);
            if (mMainGame != null)
            {
                mMainGame.OnDestroy();
            }
            mMainGame = null;
            globalUI = null;
            mDebugActorsGO = null;
			base.OnDestroy();
		}
		#endregion
		
		/// <summary>
		/// Unless the arena is obstructed, gathers every 2D collider under the point and returns
		/// the BoxCollider2D object whose screen-space center lies nearest the click. Other
		/// collider types are ignored, and null is returned when nothing matches.
		/// </summary>
		static private GameObject FindGOAtClick(Vector3 screenClickPos)
		{
			GameObject clickedButton = null;
			if(!GlobalUI.Get.CalcIsArenaObstructed())
			{
				var worldPos = Camera.main.ScreenToWorldPoint(screenClickPos);
				RaycastHit2D[] raycast = Physics2D.RaycastAll(worldPos, Vector2.zero);
				Vector2 clickPos = new Vector2(screenClickPos.x, screenClickPos.y);

				if (raycast.Length > 0)
				{
					float closestCollider = float.MaxValue;
					for (int r = 0; r < raycast.Length; r++)
					{
						var rh = raycast[r];
						if (rh.collider is BoxCollider2D)
						{
							BoxCollider2D b = (BoxCollider2D)rh.collider;
		
							// Find the exact center of the box, apply the transformation
							Vector3 exactCenter = b.transform.TransformPoint(new Vector3(b.offset.x, b.offset.y, 0));
		
							// Get center position in screen space
							Vector2 screenPos = Camera.main.WorldToScreenPoint(exactCenter);
		
							var distance = (screenPos - clickPos).magnitude;
							if(distance < closestCollider)
							{  	 //We found the closest collider so far! YAY!
								closestCollider = distance;
								clickedButton = b.transform.gameObject;
							}
						}
					}
				}
			}
			return clickedButton;
		}
		
		static private CatController FindCatAtClick(Vector3 screenClickPos)
		{
			CatController clickedCat = null;
			// Returns the CatController on the nearest collider object, or null.
			GameObject clickedGO = FindGOAtClick(Input.mousePosition);
			if(clickedGO != null)
			{
				clickedCat = clickedGO.GetComponent<CatController>();
			}
			
			return clickedCat;
		}
		
		/// <summary>
		/// The cat held by the pointer: set when a press lands on a cat, and cleared on release or
		/// on a press that hits no cat.
		/// </summary>
		private CatController mLastClickHitACat = null;
		private GameObject mDebugActorsGO = null;
		
		private void UpdateCatClickDetection()
		{
			// While the button is held, sends drag if the cat was already clicked and mouse-down
			// otherwise.
			if(Input.GetMouseButton(0) && mLastClickHitACat != null)
			{
				if(mLastClickHitACat.CatHasBeenClicked == true)
				{
			 		mLastClickHitACat.HandleOnMouseDrag();
				}
				else
				{
			 		mLastClickHitACat.HandleOnMouseDown();
				}
			}
			
			if(Input.GetMouseButtonDown(0))
			{
				CatController possibleClickedCat = FindCatAtClick(Input.mousePosition);
				if(possibleClickedCat != null)
				{
					possibleClickedCat.PerformTapAction();
					possibleClickedCat.PerformSelect();
					// A previously held, different cat receives mouse-up before the new cat takes
					// over.
					if(possibleClickedCat != mLastClickHitACat && mLastClickHitACat != null)
					{	//Apparently, Unity does not properly send this to a GO if OnMouseDrag() is called to a different GO
						mLastClickHitACat.HandleOnMouseUp();
					}
					mLastClickHitACat = possibleClickedCat;
					if(mLastClickHitACat.CatHasBeenClicked == true)
					{
						mLastClickHitACat.HandleOnMouseDrag();
					}
					else
					{
						mLastClickHitACat.HandleOnMouseDown();
					}
				}
				else
				{
					mLastClickHitACat = null;
				}
			}
			else if(Input.GetMouseButtonUp(0) && mLastClickHitACat != null)
			{
				// Release sends mouse-up to the held cat and forgets it.
				mLastClickHitACat.HandleOnMouseUp();
				mLastClickHitACat = null;
			}
		}

        void DeselectAllCats()
        {
            // Clears CatSelected on every CatController in the scene.
            var allCats = GameObject.FindObjectsOfType<CatController>();
            for (int i = 0; i < allCats.Length; ++i)
            {
                allCats[i].CatSelected = false;
            }
        }
		
		#region Panels & Popups
		public void OnBackgroundClicked()
		{
			// Ticker selection is cleared only when no cat is held, but the event is dispatched
			// either way.
			if(mLastClickHitACat == null)
			{
				mMainGame.SelectTickerAsActive (null);
			}

			KoEvents.DispatchEvent(BACKGROUND_CLICKED, null);
		}
		
		public void OnPanelOpen(EventParamsInfo epi)
		{	//Controls whether or not global UI displays
			string panelName = epi.GetParameter<string>(0);
			if(panelName ==  "ui_panel_location_hud")
			{
				mMainPanelVisible = true;
            }
            else
			{
				mMainPanelVisible = false;
            }
		}
		
		/// <summary>
		/// Caches the "Actors" object on first use and returns null if it is missing. It returns
		/// the label for the next press: hiding visible cats returns "CATS ON!".
		/// </summary>
		private string ToggleCats()
		{
			if(mDebugActorsGO == null)
			{
				mDebugActorsGO = GameObject.Find("Actors");
				if(mDebugActorsGO == null)
				{
					return null;
				}
			}
			bool catsVisible = mDebugActorsGO.activeSelf;
			mDebugActorsGO.SetActive(!catsVisible);
			
			return catsVisible ? "CATS ON!" : "CATS OFF!" ;
		}

		void ToggleAllCats(EventParamsInfo epi)
		{
			// Ignores the event parameters.
			ToggleCats();
		}

		#endregion
	}
}
