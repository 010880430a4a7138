/*
 * Drives the loading screen. On Awake it picks a screen resolution and splash position from the
 * camera aspect, loads tip strings and listens for the loader's completion event. Each Update
 * rotates the tips, eases the progress bar toward a weighted progress figure and, once player data
 * and static variables are loaded, starts an async load of either the intro comic or the main
 * scene with activation held back. Activation happens in a coroutine, only after the minimum load
 * time has passed and the completion event has arrived.
 */
using Catastrophe;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Sideloading;
using Quavarel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// Responsible for transition from pre bootstrap to main game
    /// </summary>
    public class Bootstrap : KoBaseMonoBehaviour, IEventListener
    {
        /// <summary>
        /// Broadcast once from Update after the loader completion event sets loadingComplete.
        /// </summary>
        public const string LOADERS_COMPLETE = "LoadersComplete";

        #region Exposed Variables

        [SerializeField]
        protected string mainSceneToLoad = "main";

        [SerializeField]
        protected string comicSceneToLoad = "ComicScene";

        /// <summary>
        /// The context menu entry on this field calls PrintSplashScreenPosition from the inspector.
        /// </summary>
        [Header("Splashscreen")]
        [SerializeField, ContextMenuItem("Print Position", "PrintSplashScreenPosition")]
        protected RectTransform catsSplashTransform;

        [Header("Downloading")]
        [SerializeField]
        protected Slider downloadProgressBar;

        /// <summary>
        /// Fraction of the remaining gap the bar closes per second of frame time; with 0.5 at 60
        /// fps, each frame moves it about 0.8% of the way.
        /// </summary>
        [SerializeField, Range(0.1f, 5.0f)]
        protected float lerpRate = 0.5f;

        [SerializeField]
        protected Text downloadProgressLabel;

        /// <summary>
        /// Counted down on every Update; the scene cannot activate before this reaches zero.
        /// </summary>
        [Header("Animation")]
        [SerializeField]
        protected float minimumLoadTime = 5.0f;

        [SerializeField]
        protected Animator animator;

        #endregion Exposed Variables

        #region Variables

        /// <summary>
        /// Set by LoadScene when the loader completion event arrives; it gates both the one-time
        /// events and scene activation.
        /// </summary>
        protected bool loadingComplete;
        /// <summary>
        /// Non-null once the async load has started, which stops Update from starting a second
        /// load.
        /// </summary>
        protected AsyncOperation loadOperation;
        protected List<string> tips;
        protected int tipIndex;
        /// <summary>
        /// Starts at zero, so the first Update with more than one tip picks a random tip at once.
        /// </summary>
        protected float tipTimeRemaining;
        protected bool isActivatingScene;
        protected bool hasFiredEvents;

        #endregion Variables

        #region Systems

        protected void PrintSplashScreenPosition()
        {
            if (catsSplashTransform != null)
            {
                UnityEngine.Debug.Log(catsSplashTransform.localPosition);
            }
        }

        /// <summary>
        /// Awake
        /// </summary>
        protected override void Awake()
        {
            var aspectRatio = 0f;
            aspectRatio = GameObject.Find("Main Camera").GetComponent<Camera>().aspect;

            Debug.Log("CURRENT RESOLUTION: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);

            // Only 16:10 (1.6 up to 1.7) and wider aspects change the resolution; a 4:3 device,
            // for example, keeps its current one.
            if (aspectRatio != 0f)
            {
                if (aspectRatio >= 1.6f && aspectRatio < 1.7f)
                {
                    Debug.Log("CURRENT ASPECT RATIO 16:10");
                    Debug.Log("CHANGING RESOLUTION TO 1280x800");
                    Screen.SetResolution(1280, 800, true);
                }
                if (aspectRatio >= 1.7)
                {
                    Debug.Log("CURRENT ASPECT RATIO 16:9");

                    // if processors are 2 or less, we use low DPI
                    if (SystemInfo.processorCount <= 2)
                    {
                        Screen.SetResolution(1024, 576, true);
                        Debug.Log("2 CORE SYSTEM, CHANGING RESOLUTION TO 1024x576");
                    }
                    else
                    {
                        Screen.SetResolution(1280, 720, true);
                        Debug.Log("CHANGING RESOLUTION TO 1280x720");
                    }
                }
            }

            // The resolution is set before the base Awake runs; the splash adjustment after it
            // reads the camera aspect again.
            base.Awake();

            // adjust splashscreen for low aspect devices
            this.ClipSplashscreen();

            UnityLogger.Install();
            UnityProfiler.Install();

            LoadTips();

            // for some reason, there is a bug where if the device is set to never sleep
            // when we switch from running the game to a web view we will eventually return to the
            // game to a black screen
            // explicitly changing the sleepTimeout values seems to go around this issue (no way to tell why it works)
            Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;
            Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

            // LoadScene only records that the loader has finished; the scene switch itself still
            // waits in Update.
            KoEvents.RegisterEventListener("loader|LOADING_COMPLETE", this, LoadScene);
        }

        /// <summary>
        /// adjust splashscreen for low aspect devices
        /// </summary>
        protected void ClipSplashscreen()
        {
            var aspectRatio = 0f;
            aspectRatio = GameObject.Find("Main Camera").GetComponent<Camera>().aspect;

            // Branch order matters: 16:10 is tested before 16:9, and the 3:2 check, within 0.1 of
            // 1.5, is only reached for aspects under 1.6 that fall outside 1.3 to 1.35. Only the
            // 16:9 and 4:3 branches move the splash away from the origin.
            if (aspectRatio != 0f && catsSplashTransform != null)
            {
                // 16:10
                if (aspectRatio >= 1.6 && aspectRatio < 1.7)
                {
                    catsSplashTransform.localPosition = new Vector3(0f, 0f, 0f);
                }

                // 16:9
                else if (aspectRatio >= 1.7f)
                {
                    catsSplashTransform.localPosition = new Vector3(0f, -34f, 0f);
                }

                // 4:3
                else if (aspectRatio >= 1.3f && aspectRatio < 1.35f)
                {
                    catsSplashTransform.localPosition = new Vector3(0f, -79f, 0f);
                }

                // 3:2
                else if (aspectRatio.EpsilonCompare(1.5f, 0.1f))
                {
                    catsSplashTransform.localPosition = new Vector3(0f, 0f, 0f);
                }

                // any other value
                else
                {
                    catsSplashTransform.localPosition = new Vector3(0f, 0f, 0f);
                }
            }
        }

        public float GetLoadingProgress()
        {
            float level1ManagersPercent = 0;
            float level2ManagersPercent = 0;

            if (KoLoader.Exists && KoLoader.Get.TotalManagers > 0)
            {
                // Failed managers count as finished, so this part can reach 1 even when some fail;
                // for example, 6 of 10 done gives 0.6.
                level1ManagersPercent = Mathf.Clamp01((float)(KoLoader.Get.LoadedManagers + KoLoader.Get.FailedManagers) / KoLoader.Get.TotalManagers);
            }

            if (KoSideloader.Exists)
            {
                level2ManagersPercent = KoSideloader.Get.RequiredFilesProgress.Progress;
            }

            // The two stages are weighted 30% and 70%; with 0.6 and 0.5 the result is 0.18 + 0.35
            // = 0.53.
            return Mathf.Clamp01((level1ManagersPercent * 0.3f) + ((level2ManagersPercent * 0.7f)));
        }

        public void LoadScene(EventParamsInfo epi)
        {
            loadingComplete = true;

            KoLogger.Log($"Time: {KoTimeManager.Get.TimeFromSource(KoTimeManager.Get.defaultSource)}, Source: {KoTimeManager.Get.defaultSource}");
        }

        private void Update()
        {
            // With a single tip there is nothing to rotate, and index 0 stays shown. Otherwise a
            // random index is drawn every 1.5 seconds, and it may repeat the current tip.
            if (tips != null && tips.Count > 1)
            {
                tipTimeRemaining -= Time.deltaTime;

                if (tipTimeRemaining <= 0.0f)
                {
                    tipTimeRemaining = 1.5f;
                    tipIndex = UnityEngine.Random.Range(0, tips.Count);
                }
            }

            if (downloadProgressBar != null && KoSideloader.Exists)
            {
                downloadProgressBar.value = Mathf.Lerp(downloadProgressBar.value, GetLoadingProgress(), lerpRate * Time.deltaTime);
            }

            if (downloadProgressLabel != null && tips != null)
            {
                downloadProgressLabel.text = tips[tipIndex];
            }

            // hasFiredEvents makes both dispatches happen on one frame only.
            if (loadingComplete && !hasFiredEvents)
            {
                KoEvents.DispatchEvent("TimeSinceStart", "LoadersCompleted", Time.realtimeSinceStartup);
                KoEvents.DispatchEvent(LOADERS_COMPLETE);
                hasFiredEvents = true;
            }

            if (loadOperation == null &&
                PlayerInfo.Exists && PlayerInfo.Get.IsLoaded)
            {
                if (StaticVariables.Exists && StaticVariables.Get.IsLoaded && KoSerializationManager.Exists)
                {
                    // The slot 0 save file decides the scene: with a save present and comic
                    // replays disabled the main scene loads; otherwise the comic loads and the
                    // intro is marked as watched.
                    var saveInfo = new FileInfo(CatSerializationManager.Get.SavePath(0));
                    var sceneToLoad = comicSceneToLoad;

                    var comicReplaysAllowed = StaticVariables.Get.GetBool("introComicReplays");

                    if (saveInfo.Exists && !comicReplaysAllowed)
                    {
                        sceneToLoad = mainSceneToLoad;
                    }
                    else
                    {
                        PlayerInfo.Get.WatchedIntro = true;
                    }

                    loadOperation = KoSceneTools.LoadSceneAsync(sceneToLoad);
                    // The scene loads in the background but stays inactive until ActivateScene
                    // sets this to true.
                    loadOperation.allowSceneActivation = false;
                }
            }

            minimumLoadTime -= Time.deltaTime;

            if (loadOperation != null)
            {
                // Together with isActivatingScene, these checks start the coroutine exactly once,
                // no earlier than the minimum load time and only after the loader has finished.
                if (minimumLoadTime <= 0 && !isActivatingScene && loadingComplete)
                {
                    isActivatingScene = true;
                    StartCoroutine(ActivateScene());
                }
            }
        }

        public void LoadTips()
        {
            int i = 0;
            FieldInfo field = null;
            Type type = typeof(LoadingTips);
            tips = new List<string>();
            // Reads the public fields tip_0, tip_1 and so on from LoadingTips as constants,
            // stopping at the first missing index. With tip_0 to tip_4 defined there are five
            // tips, while a gap at tip_2 would stop the list at two.
            do
            {
                field = type.GetField("tip_" + i++);
                if (field != null)
                {
                    tips.Add((string)field.GetRawConstantValue());
                }
            } while (field != null);
        }

        protected System.Collections.IEnumerator ActivateScene()
        {
            // The transition animation gets 0.75 seconds of scaled time before the held scene may
            // activate; the audio event is sent after that.
            animator.SetTrigger("TransitionToGame");
            yield return new WaitForSeconds(0.75f);
            loadOperation.allowSceneActivation = true;
            KoEvents.DispatchEvent("LOAD_LEVEL_AUDIO", "tech");
        }

        #endregion Systems
    }
}
