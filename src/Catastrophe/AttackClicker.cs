/*
 * Builds an in-game test scene that lays out cat and enemy prefabs in a grid, drives their Unity
 * Animator and Spine animations from mouse and keyboard input, and offers IMGUI buttons for
 * inspection tools. OnGUI draws the buttons each frame. Each button calls a routine that clears
 * the scene, spawns a batch of actors, or decorates the actors already present. TriggerAnim,
 * ShowBadges, ShowActiveCats, ShowBounds and the strike logger rediscover their targets with
 * FindObjectsOfType, so they act on whatever the last spawn produced. Update forwards input to
 * TriggerAnim, moves the hover arrows, and advances a timed Spine demo loop that alternates cat
 * attacks and crits with freshly spawned enemies. A screenshot coroutine hides every Spine model,
 * then shows and captures them one at a time.
 */
using Quavarel.Managers;
using Quavarel.Utils;
using Quavarel;
using Spine.Unity.Examples;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Catastrophe
{
    public class AttackClicker : MonoBehaviour
    {
        /// <summary>
        /// Each prefab here is instantiated once at the origin in Start, before any batch is shown,
        /// and is removed again by the next ClearObjects call.
        /// </summary>
        public GameObject[] spawnList = default;


        /// <summary>
        /// Lazily filled caches for TriggerAnim. ShowCats and the enemies button set these to null
        /// so the next trigger rescans the newly spawned objects.
        /// </summary>
        Animator[] animators = default;
        SkeletonAnimation[] skelAnims = default;
        /// <summary>
        /// Gets one SpineEventResponder per cached skeleton, added in InitialiseSkelAnims. The
        /// show-hits toggle writes to these responders.
        /// </summary>
        List<SpineEventResponder> spineResponders = default;

        /// <summary>
        /// Records which batch button was pressed last. That button is disabled, and the badge,
        /// active-cat and strike-log buttons are enabled only while a Cats50_ state is set.
        /// </summary>
        ReviewState reviewState = ReviewState.None;
        /// <summary>
        /// Collects every missing cat definition or prefab seen while spawning. OnGUI_ShowErrors
        /// draws the whole list in red each frame.
        /// </summary>
        List<string> errorList = default;

        bool showHits = false;
        bool showBounds = false;

        private void Start()
        {
            // Starts as true even though the field initialiser says false, so the toggle button
            // first offers "Turn off show hits".
            showHits = true;
            errorList = new List<string>();

            reviewState = ReviewState.None;

            if ( spawnList != null )
            {
                for ( int i = 0; i < spawnList.Length; i++ )
                {
                    Instantiate( spawnList[i], Vector3.zero, Quaternion.identity );
                }
            }

            platformID = PrefabID.FlyingPlatform3;
            platformScale = 0.05f;

            // Keyed by HashedString.StringToUInt of the ActorID name, the same key that ShowCats
            // and ShowActiveCats compute when they look a cat up.
            cats = CharacterManager.LoadCats( "StaticData/Cats" );
        }

        private void Update()
        {
            // Mouse buttons and number keys are alternatives for the same trigger: left or 1 for
            // Attack, middle or 2 for Crit, right or 3 for Hit.
            if ( Input.GetMouseButtonDown( 0 ) || Input.GetKeyDown( KeyCode.Alpha1 ) )
            {
                TriggerAnim( "Attack" );
            }

            if ( Input.GetMouseButtonDown( 1 ) || Input.GetKeyDown( KeyCode.Alpha3 ) )
            {
                TriggerAnim( "Hit" );
            }

            if ( Input.GetMouseButtonDown( 2 ) || Input.GetKeyDown( KeyCode.Alpha2 ) )
            {
                TriggerAnim( "Crit" );
            }

            if ( Input.GetKeyDown( KeyCode.I ) )
            {
                TriggerAnim( "Idle" );
            }

            // Remains null until ShowCats or ShowActiveCats creates a list, so no arrow is moved
            // before then.
            if ( mHeightUpdaters != null )
            {
                for ( int i = 0; i < mHeightUpdaters.Count; i++ )
                {
                    mHeightUpdaters[i].Update();
                }
            }

            if ( mSpineDemoActive )
            {
                UpdateSpineDemo();
            }
        }

        /// <summary>
        /// The Cats50_ members must stay consecutive and in order, because OnGUI_50CatButtons
        /// reaches batch i by adding i to Cats50_1. A seventh batch would therefore land on
        /// Enemies.
        /// </summary>
        enum ReviewState
        {
            None,
            Cats50_1,
            Cats50_2,
            Cats50_3,
            Cats50_4,
            Cats50_5,
            Cats50_6,
            Enemies,
        }

        /// <summary>
        /// Sends a named trigger to every Animator and Spine skeleton in the scene. For Spine, the
        /// named animation is played and a return to Idle is scheduled after that animation's
        /// computed duration. Before scheduling, existing tweaks tagged GenericSpineAnim are
        /// cleared, so a return to Idle left over from an earlier press does not cut the new
        /// animation short.
        /// </summary>
        private void TriggerAnim( string animStr )
        {
            // The Animator list is cached on first use, so Animators created later are not
            // included until the cache is reset to null.
            if ( animators == null )
            {
                animators = GameObject.FindObjectsOfType<Animator>();
            }
            if ( animators != null )
            {
                for ( int i = 0; i < animators.Length; i++ )
                {
                    animators[i].SetTrigger( animStr );
                }
            }

            InitialiseSkelAnims();
            if ( skelAnims != null )
            {
                for ( int i = 0; i < skelAnims.Length; i++ )
                {
                    try
                    {
                        SpineTools.TriggerAnim( skelAnims[i].gameObject, animStr );
                        GOTweaker.ClearAllTweaksWithID( skelAnims[i].gameObject, UICallbackID.GenericSpineAnim );
                        float duration = SpineTools.CalcAnimDuration( skelAnims[i], animStr );
                        GOTweaker.TriggerAnimInSeconds( skelAnims[i].gameObject, duration, "Idle", true, null, null, 0f, false, UICallbackID.GenericSpineAnim );
                    }
                    catch ( Exception e )
                    {
                        // If one skeleton fails, for example because it lacks the named animation,
                        // the error is logged and the loop goes on to the remaining skeletons.
                        Debug.LogError( GOTweaker.FullGOName( skelAnims[i].transform ) + " caused " + e );
                        //still show the idle anim for the object so that we don't end up with a set of partial animations
                        try
                        {
                            skelAnims[i].state.SetAnimation( 0, "Idle", true );
                        }
                        catch ( Exception e2 )
                        {
                            Debug.LogError( GOTweaker.FullGOName( skelAnims[i].transform ) + " caused " + e2 );
                        }
                    }
                }
            }
        }

        private void InitialisePrefabLookup()
        {
        }

        /// <summary>
        /// Draws one button per block of 50 usable cats, rounding up. For example, 120 usable cats
        /// give (120 + 49) / 50 = 3 buttons, which call ShowCats(1), ShowCats(2) and ShowCats(3).
        /// </summary>
        private void OnGUI_50CatButtons()
        {
            int batchCount = ( ActorIDConst.NumUsableCats + 49 ) / 50;
            for ( int i = 0; i < batchCount; i++ )
            {
                ReviewState batchState = ReviewState.Cats50_1 + i;
                // GUI.enabled is a global IMGUI state, so it is reset to true after the loop to
                // keep the buttons drawn later enabled.
                GUI.enabled = ( reviewState != batchState );
                if ( GUILayout.Button( "Compare 50 CAT positions and scales. Batch " + ( i + 1 ) ) )
                {
                    reviewState = batchState;
                    ShowCats( 1 + i );
                }
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// Rescans only when the cache is null. A SpineEventResponder is added to each skeleton
        /// found, so clearing the cache and calling this again adds responders only to the
        /// skeletons present at that time.
        /// </summary>
        private void InitialiseSkelAnims()
        {
            if ( skelAnims == null )
            {
                skelAnims = GameObject.FindObjectsOfType<SkeletonAnimation>();
                spineResponders = new List<SpineEventResponder>();

                for ( int g = 0; g < skelAnims.Length; g++ )
                {
                    GameObject go = skelAnims[g].gameObject;
                    SpineEventResponder responder = go.AddComponent<SpineEventResponder>();
                    spineResponders.Add( responder );
                }
            }
        }

        /// <summary>
        /// Logs how many "Strike" events each skeleton's Attack and Crit animations contain. A
        /// label is built from the names of the skeleton's parent and grandparent transforms.
        /// </summary>
        private void OnGUI_LogStrikes()
        {
            GUI.enabled = reviewState.ToString().StartsWith( "Cats50_" );
            if ( GUILayout.Button( "Log the strikes per anim" ) )
            {
                InitialiseSkelAnims();
                string output = "Number of strikes per cat...\n";
                if ( skelAnims != null )
                {
                    for ( int g = skelAnims.Length - 1; g >= 0; g-- )
                    {
                        int strikesInCrit = SpineTools.CountTriggersInAnim( skelAnims[g], "Crit", "Strike" );
                        int strikesInAttack = SpineTools.CountTriggersInAnim( skelAnims[g], "Attack", "Strike" );
                        string catName;
                        string boardName;
                        string name0 = skelAnims[g].transform.parent.name;
                        // Parent names are read without null checks, so each skeleton needs at
                        // least two ancestors, or three when its parent is named "flip".
                        string name1 = skelAnims[g].transform.parent.parent.name;
                        // An intermediate "flip" transform is skipped, so the label always comes
                        // from the cat root and the object above it.
                        if ( name0 == "flip" )
                        {
                            name0 = skelAnims[g].transform.parent.parent.name;
                            name1 = skelAnims[g].transform.parent.parent.parent.name;
                        }
                        boardName = name1.Replace( "Cat", string.Empty );
                        catName = name0.Replace( " Root(Clone)", string.Empty );
                        catName = catName.Replace( "(Clone)", string.Empty );
                        // For a parent named "Tabby Root(Clone)" and a grandparent named "Cat12",
                        // this line reads "Attack has 2, Crit has 3 for 12_Tabby", where 2 and 3
                        // stand for the counted strikes.
                        output += string.Format( "{0} has {1}, {2} has {3} for {4}_{5}\n", ( object )"Attack", ( object )strikesInAttack, ( object )"Crit", ( object )strikesInCrit, ( object )boardName, ( object )catName );
                    }
                }

                Debug.Log( output );
            }

            GUI.enabled = true;
        }

        /// <summary>
        /// Clears the scene and lays out every enemy from ActorIDConst.ConstructEnemyList in a grid
        /// ten wide, each on a platform. Enemies with no prefab are logged and skipped without
        /// using up a grid slot.
        /// </summary>
        private void OnGUI_EnemiesButton()
        {
            GUI.enabled = ( reviewState != ReviewState.Enemies );
            if ( GUILayout.Button( "Compare ENEMY position and scale" ) )
            {
                // CatPrefabLoader is added to this object when KoPrefabLoader.Exists is false,
                // before CatPrefabLoader.Get is used below.
                if (!KoPrefabLoader.Exists)
                {
                    gameObject.AddComponent<CatPrefabLoader>();
                }

                reviewState = ReviewState.Enemies;
                // The caches are cleared before ClearObjects, so the next TriggerAnim finds the
                // new enemies instead of the destroyed objects.
                animators = null;
                skelAnims = null;
                ClearObjects();
                InitialisePrefabLookup();
                SetCamera();

                List<ActorID> enemyList = ActorIDConst.ConstructEnemyList();
                int index = 0;
                for ( int i = 0; i < enemyList.Count; i++ )
                {
                    ActorID actorId = enemyList[i];

                    GameObject pfeLoaded = CatPrefabLoader.Get.LoadPrefabDirect( actorId );
                    if ( pfeLoaded == null )
                    {
                        string errorString = "No prefab for enemy " + actorId;
                        errorList.Add( errorString );
                        Debug.LogError( errorString );
                        continue;
                    }

                    int width = 10;
                    int x = index % width;
                    // This line gives the grid row for a slot. Slot 13 gives x = 3 and y = 1, so
                    // pos = (3 - 4.5, 1 - 2.5, 0) * 1.6 = (-2.4, -2.4, 0). Columns are centred on
                    // x = 0 and rows start 2.5 units below it, before spacing is applied.
                    int y = ( index - x ) / width;
                    float xspacing = 1.6f;
                    Vector3 pos = new Vector3( x - ( width - 1 ) * 0.5f, y - 2.5f, 0f ) * xspacing;

                    GameObject go = new GameObject();
                    go.transform.position = pos;
                    go.name = actorId.ToString();
                    GameObject pfe = GameObject.Instantiate( pfeLoaded, Vector3.zero, Quaternion.identity );
                    pfe.transform.SetParent( go.transform, false );
                    // The wrapper is shrunk to 0.15. The platform's own scale of platformScale is
                    // applied inside that wrapper, so its world scale is 0.15 × 0.05 = 0.0075.
                    go.transform.localScale = Vector3.one * 0.15f;
                    UITools.SetSpriteLayer( go, "Layer04" );
                    pfe.AddComponent<DogController>();

                    GameObject platformPrefab = ( GameObject )GameObject.Instantiate( CatPrefabLoader.Get.LoadPrefabDirect( platformID ), Vector3.zero, Quaternion.identity );
                    platformPrefab.transform.SetParent( go.transform, false );
                    platformPrefab.transform.localScale = Vector3.one * platformScale;
                    UITools.SetSpriteLayer( platformPrefab, "LandScape" );

                    ++index;
                }
            }

            GUI.enabled = true;
        }

        private void OnGUI_ShowBadgesButton()
        {
            GUI.enabled = reviewState.ToString().StartsWith( "Cats50_" );
            if ( GUILayout.Button( "Show badges" ) )
            {
                ShowBadges();
            }

            GUI.enabled = true;
        }

        private void OnGUI_ShowActiveCats()
        {
            GUI.enabled = reviewState.ToString().StartsWith( "Cats50_" );
            if ( GUILayout.Button( "Show active" ) )
            {
                ShowActiveCats();
            }

            GUI.enabled = true;
        }

        /// <summary>
        /// Shows the errorList entries in red in the order they were added. Entries stay in the
        /// list across later spawns.
        /// </summary>
        private void OnGUI_ShowErrors()
        {
            GUIStyle labelStyle = new GUIStyle( GUI.skin.label );
            labelStyle.normal.textColor = Color.red;
            for ( int g = 0; g < errorList.Count; g++ )
            {
                GUILayout.Label( errorList[g], labelStyle );
            }
        }

        void OnGUI_SpineDemoButton()
        {
            if ( mSpineDemoActive )
            {
                if ( GUILayout.Button( "Stop Spine Demo" ) )
                {
                    TeardownSpineDemo();
                }
            }
            else
            {
                if ( GUILayout.Button( "Start Spine Demo" ) )
                {
                    InitSpineDemo();
                }
            }
        }

        private void OnGUI_ShowHitButton()
        {
            // Sets the doBlackOnStrike flag on every responder gathered by InitialiseSkelAnims, so
            // the flag applies only to skeletons found at the last scan.
            if ( GUILayout.Button( showHits ? "Turn off show hits" : "Turn on show hits" ) )
            {
                showHits = !showHits;

                for ( int g = 0; g < spineResponders.Count; g++ )
                {

                    spineResponders[g].doBlackOnStrike = showHits;
                }
            }
        }

        private void OnGUI_ShowBoundsButton()
        {
            if ( GUILayout.Button( showBounds ? "Turn off show bounds" : "Turn on show bounds" ) )
            {
                showBounds = !showBounds;

                ShowBounds( showBounds );
            }
        }

        private void OnGUI_ScreenshotButton()
        {
            if ( GUILayout.Button( "Screenshot Cats" ) )
            {
                // RunSpineSequence sets mUIDisabled, which hides every other button until all
                // captures are done.
                StartCoroutine( RunSpineSequence() );
            }
        }

        private void OnGUI()
        {
            // While the Spine demo runs, only its stop button is drawn, and the rest of this
            // method is skipped.
            if ( mSpineDemoActive )
            {
                OnGUI_SpineDemoButton();
                return;
            }

            if ( !mUIDisabled )
            {
                OnGUI_50CatButtons();
                OnGUI_EnemiesButton();

                OnGUI_ShowBadgesButton();
                OnGUI_ShowActiveCats();
                OnGUI_ShowHitButton();
                OnGUI_ShowBoundsButton();

                OnGUI_ScreenshotButton();
                OnGUI_SpineDemoButton();

                OnGUI_LogStrikes();

                OnGUI_ShowErrors();
            }

            // This label is drawn even while the UI is disabled, so each screenshot captures the
            // name of the model it shows.
            if ( !string.IsNullOrEmpty( mCurrentScreenShotName ) )
            {
                GUILayout.Label( mCurrentScreenShotName );
            }
        }

        private void SetCamera()
        {
            Camera.main.transform.position = new Vector3( 0f, 0f, -10f );
            Camera.main.orthographicSize = 5f;
        }

        /// <summary>
        /// Destroys every active GameObject except those with the three listed names. Destroy takes
        /// effect at the end of the frame, so the old objects still exist while the caller spawns
        /// replacements.
        /// </summary>
        private void ClearObjects()
        {
            GameObject[] objects = UnityEngine.GameObject.FindObjectsOfType<GameObject>();
            foreach ( GameObject go in objects )
            {
                switch ( go.name )
                {
                    case "Main Camera":
                    // Objects are exempted only by name, so the GameObject carrying this component
                    // must be named AttackClicker, or it is destroyed along with the others.
                    case "AttackClicker":
                    case "PrefabLookup(Clone)":
                        break;
                    default:
                        GameObject.Destroy( go );
                        break;
                }
            }
        }

        private void ShowBadges()
        {
            var cats = UnityEngine.GameObject.FindObjectsOfType<CatController>();
            for ( int g = 0; g < cats.Length; g++ )
            {
                cats[g].DebugSetCatInstance( cats[g].gameObject );
                cats[g].ReadyForTapAction = true;
            }
        }

        /// <summary>
        /// For each CatController, spawns a SelectedCatFX arrow under the controller's parent, at
        /// the cat's hoverHeight, and registers a HeightUpdater that Update ticks every frame. The
        /// previous updater list is replaced, not extended.
        /// </summary>
        private void ShowActiveCats()
        {
            mHeightUpdaters = new List<HeightUpdater>();

            var catControllers = UnityEngine.GameObject.FindObjectsOfType<CatController>();
            for ( int g = 0; g < catControllers.Length; g++ )
            {
                catControllers[g].DebugSetCatInstance( catControllers[g].gameObject );

                ActorID actorID = catControllers[g].GetActorID();
                // Uses the dictionary indexer, not TryGetValue, so a controller whose actor has no
                // entry in cats throws KeyNotFoundException here.
                CatData cd = cats[HashedString.StringToUInt( actorID.ToString() )];

                GameObject upArrow = GameObject.Instantiate( CatPrefabLoader.Get.LoadPrefabDirect( PrefabID.SelectedCatFX ), Vector3.zero, Quaternion.identity );
                upArrow.transform.SetParent( catControllers[g].gameObject.transform.parent, false );
                upArrow.transform.localScale = Vector3.one * 2.7f;
                upArrow.transform.localPosition = new Vector3( 0, cd.hoverHeight, 0 );
                UITools.SetSpriteLayer( upArrow, "LandScape", 2 );

                HeightUpdater hu = new HeightUpdater( actorID, cd.hoverHeight, upArrow.transform );
                mHeightUpdaters.Add( hu );
            }
        }

        /// <summary>
        /// Clears the scene and spawns the cats that fall in one 50-cat window (batchIndex 2 covers
        /// display slots 50 to 99). Only cats that pass every check count toward a slot, so
        /// excluded IDs, undefined enum values and missing data or prefabs never consume one.
        /// </summary>
        private void ShowCats( int batchIndex )
        {
            UnityLogger.Install();

            animators = null;
            skelAnims = null;

            mHeightUpdaters = new List<HeightUpdater>();

            int lowerBound = ( batchIndex - 1 ) * 50;
            int upperBound = batchIndex * 50;

            if (!KoPrefabLoader.Exists)
            {
                gameObject.AddComponent<CatPrefabLoader>();
            }
           
            ClearObjects();
            InitialisePrefabLookup();
            SetCamera();

            Camera.main.transform.position = new Vector3( 0f, 0f, -10f );
            int displayIndex = 0;
            // Candidate IDs run from 1 to 805 inclusive. actorInt below always equals i.
            for ( int i = 1; i < 806; i++ )
            {
                bool isRewardCat = ActorIDConst.IsCatExcluded( i );
                if ( isRewardCat )
                {
                    continue;
                }

                int actorInt = 1 + ( i - 1 );
                if ( !Enum.IsDefined( typeof( ActorID ), actorInt ) )
                {
                    //ActorID doesn't match CatDataList
                    continue;
                }
                ActorID actorId = ( ActorID )actorInt;

                CatData cd = null;
                uint catKey = HashedString.StringToUInt( actorId.ToString() );
                // The data and prefab checks come before the window test, so every press logs and
                // records errors for all failing cats, including cats outside the chosen batch.
                if ( !cats.TryGetValue( catKey, out cd ) )
                {
                    string errorString = "No cat def for " + actorId;
                    errorList.Add( errorString );
                    Debug.LogError( errorString );
                    continue;
                }

                Logger.Info( String.Format( "Cat {0}, scale={1}, hover={2}", cd.name, cd.catScale, cd.hoverHeight ) );

                GameObject pfe = CatPrefabLoader.Get.LoadPrefabDirect( actorId );
                if ( pfe == null )
                {
                    string errorString = "No prefab for cat " + actorId;
                    errorList.Add( errorString );
                    Debug.LogError( errorString );
                    continue;
                }

                // Cats that pass the checks but fall before the window only advance displayIndex.
                // The loop ends at the first valid cat past the window.
                if ( displayIndex < lowerBound )
                {
                    displayIndex++;
                    continue;
                }
                else if ( displayIndex >= upperBound )
                {
                    break;
                }

                int width = 10;
                // Slots are re-based to 0 within the batch, so each batch fills the same 10 × 5
                // grid as the enemy layout.
                int index = displayIndex - lowerBound;
                int x = index % width;
                int y = ( index - x ) / width;
                float xspacing = 1.6f;
                Vector3 pos = new Vector3( x - ( width - 1 ) * 0.5f, y - 2.5f, 0f ) * xspacing;

                GameObject go = new GameObject();
                go.transform.position = pos;
                go.name = actorId.ToString();
                GameObject pfe2 = GameObject.Instantiate( pfe, Vector3.zero, Quaternion.identity );
                pfe2.transform.SetParent( go.transform, false );
                go.transform.localScale = Vector3.one * 0.15f;
                // The prefab's own scale is multiplied by catScale on top of the wrapper's 0.15,
                // so a catScale of 2 makes the cat 0.3 of its prefab size in the world.
                pfe2.transform.localScale = pfe2.transform.localScale * cd.catScale;
                UITools.SetSpriteLayer( go, "Layer04" );
                var cc = pfe2.AddComponent<CatController>();
                cc.TriggerNormalAttack();
                cc.SetActorID( actorId );

                GameObject platformPrefab = ( GameObject )GameObject.Instantiate( CatPrefabLoader.Get.LoadPrefabDirect( platformID ), Vector3.zero, Quaternion.identity );
                platformPrefab.transform.SetParent( go.transform, false );
                platformPrefab.transform.localScale = Vector3.one * platformScale;
                UITools.SetSpriteLayer( platformPrefab, "LandScape" );

                displayIndex++;
            }
        }

        /// <summary>
        /// Both platform values are set in Start and read whenever a cat or enemy is spawned onto a
        /// platform.
        /// </summary>
        PrefabID platformID;
        float platformScale;

        Dictionary<uint, CatData> cats;
        List<HeightUpdater> mHeightUpdaters;
        /// <summary>
        /// True while RunSpineSequence runs. OnGUI then skips all buttons.
        /// </summary>
        bool mUIDisabled;

        /// <summary>
        /// Hides the root of every active Spine model. Each root is then moved to screenShotYPos
        /// below the origin, scaled, shown for one frame, captured to info/cat&lt;name&gt;.png, and
        /// restored and hidden again. Finally all roots are shown again.
        /// </summary>
        private IEnumerator RunSpineSequence()
        {
            mUIDisabled = true;

            //turn off all models
            var gos = new List<GameObject>();
            // FindObjectsOfType returns only active objects, so the list is gathered before
            // anything is hidden. A root that holds several skeletons is added once per skeleton
            // and is captured that many times under the same name.
            SkeletonAnimation[] sas = GameObject.FindObjectsOfType<SkeletonAnimation>();
            for ( int i = 0; i < sas.Length; i++ )
            {
                SkeletonAnimation sa = sas[i];
                if (sa != null )
                {
                    GameObject go = KoObjectTools.FindParentRoot( sa.transform ).gameObject;
                    if (go != null )
                    {
                        gos.Add( go );

                        go.SetActive( false );
                    }
                }
            }

            float screenShotYPos = QuickTuner.Get("SS_ypos", 4f);
            float screenShotScale = QuickTuner.Get("SS_yscale", 1f);
            string screenshotPrefix = "cat";
            for ( int i = 0; i < gos.Count; i++ )
            {
                var go = gos[i];

                // For a root named "Cat001" whose first child is "Tabby Root(Clone)", removing
                // "(Clone)" and then " Root" gives "Cat001 Tabby".
                string goName = go.name + " " + go.transform.GetChild( 0 ).name;
                goName = goName.Replace( "(Clone)", string.Empty );
                goName = goName.Replace( " Root", string.Empty );

                mCurrentScreenShotName = goName;
                var oldPos = go.transform.position;
                var oldScale = go.transform.localScale;

                go.transform.position = Vector3.down * screenShotYPos;
                go.transform.localScale = Vector3.one * screenShotScale;

                go.SetActive( true );

                // Waiting for the end of the frame lets the newly activated model render before
                // the capture call.
                yield return new WaitForEndOfFrame();

                Application.CaptureScreenshot( string.Format( "info/{0}{1}.png", screenshotPrefix, goName ) );

                go.transform.position = oldPos;
                go.transform.localScale = oldScale;

                go.SetActive( false );
            }

            mCurrentScreenShotName = null;

            mUIDisabled = false;

            for ( int i = 0; i < gos.Count; i++ )
            {
                var go = gos[i];

                //reenable all models
                go.SetActive( true );
            }
        }

        /// <summary>
        /// Runs a loop that switches state every time more than 2 seconds have passed. The first
        /// state makes cats attack and spawns three fresh enemies that play Hit. The second state
        /// makes cats crit. Then the loop returns to the first state.
        /// </summary>
        private void UpdateSpineDemo()
        {
            mStateTimer += Time.deltaTime;

            switch ( mState )
            {
                case SpineDemoState.None:
                default:
                    mState = SpineDemoState.WaitingForAttack;
                    mStateTimer = 0f;
                    break;
                case SpineDemoState.WaitingForAttack:
                    if ( mStateTimer > 2.0f )
                    {
                        mStateTimer = 0f;

                        //set the CATs to attack, then spawn new enemies and make 3 of them play their hit anim

                        SkeletonAnimation[] sas = GameObject.FindObjectsOfType<SkeletonAnimation>();

                        for ( int i = 0; i < sas.Length; i++ )
                        {
                            //makes sure enemies are excluded
                            if (mEnemyGOs != null && mEnemyGOs.Contains( KoObjectTools.FindParentRoot( sas[i].transform ).gameObject ) ) 
                            {
                                continue;
                            }

                            // Each cat starts after a random delay of 0 to 2 seconds, so the
                            // attacks are staggered across the 2-second window.
                            float startDelay = Random.Range( 0f, 2.0f );
                            GOTweaker.TriggerAnimInSeconds( sas[i].gameObject, startDelay, "Attack", false, "Idle" );
                        }

                        mState = SpineDemoState.WaitingForCrit;

                        //clean up enemy prefabs
                        if (mEnemyGOs != null )
                        {
                            for (int i = 0; i < mEnemyGOs.Count; i++)
                            {
                                GOTweaker.ForgetAbout(mEnemyGOs[i], false);
                                GameObject.Destroy(mEnemyGOs[i]);
                            }
                        }
                        mEnemyGOs = new List<GameObject>();

                        //always generate new enemies
                        mEnemyIndex++;
                        var enemyList = ActorIDConst.ConstructEnemyList();
                        Debug.Log("FORCE ENEMY: "+ enemyList[mEnemyIndex % enemyList.Count]);
                        // All three copies are the same enemy type placed at the origin, so they
                        // overlap and differ only in their random Hit delays.
                        mEnemyGOs.Add( CreateEnemy(mEnemyIndex) );
                        mEnemyGOs.Add( CreateEnemy(mEnemyIndex) );
                        mEnemyGOs.Add( CreateEnemy(mEnemyIndex) );

                        //then have those enemies play their hit anim while the CATs are playing their attack anim
                        GOTweaker.TriggerAnimInSeconds( mEnemyGOs[0], Random.Range( 0f, 1.0f ), "Hit", false, "Idle" );
                        GOTweaker.TriggerAnimInSeconds( mEnemyGOs[1], Random.Range( 0f, 1.0f ), "Hit", false, "Idle" );
                        GOTweaker.TriggerAnimInSeconds( mEnemyGOs[2], Random.Range( 0f, 1.0f ), "Hit", false, "Idle" );
                    }
                    break;
                case SpineDemoState.WaitingForCrit:
                    if ( mStateTimer > 2.0f )
                    {
                        mStateTimer = 0f;

                        SkeletonAnimation[] sas = GameObject.FindObjectsOfType<SkeletonAnimation>();

                        for ( int i = 0; i < sas.Length; i++ )
                        {
                            //makes sure enemies are excluded
                            if ( mEnemyGOs != null && mEnemyGOs.Contains( KoObjectTools.FindParentRoot( sas[i].transform ).gameObject ) )
                            {
                                continue;
                            }

                            float startDelay = Random.Range( 0f, 2.0f );
                            GOTweaker.TriggerAnimInSeconds( sas[i].gameObject, startDelay, "Crit", false, "Idle" );
                        }

                        mState = SpineDemoState.WaitingForAttack;
                    }
                    break;
            }
        }

        bool mSpineDemoActive;
        /// <summary>
        /// Spawns the first cat batch and starts every skeleton attacking. UpdateSpineDemo then
        /// takes over, starting from the None state.
        /// </summary>
        void InitSpineDemo()
        {
            mSpineDemoActive = true;
            ShowCats( 1 );
            TriggerAnim( "Attack" );
        }

        /// <summary>
        /// Only the active flag is cleared. mState, mStateTimer and the spawned enemies stay as
        /// they are, so a later start resumes the loop from the state it was in.
        /// </summary>
        void TeardownSpineDemo()
        {
            mSpineDemoActive = false;
        }

        List<GameObject> mEnemyGOs;
        int mEnemyIndex;

        /// <summary>
        /// Spawns the enemy at enemyIndex modulo the enemy list length, placed at the origin at
        /// 0.55 scale with a DogController. Unlike the enemies button, it adds no platform.
        /// </summary>
        GameObject CreateEnemy(int enemyIndex)
        {
            GameObject go = null;
            
            var enemyList = ActorIDConst.ConstructEnemyList();
            ActorID actorId = enemyList[enemyIndex % enemyList.Count];

            GameObject pfeLoaded = CatPrefabLoader.Get.LoadPrefabDirect( actorId );
            if ( pfeLoaded == null )
            {
                string errorString = "No prefab for enemy " + actorId;
                errorList.Add( errorString );
                Debug.LogError( errorString );
            }

            Vector3 pos = new Vector3(0f, 0f, 0f);

            GameObject goEnemy = new GameObject();
            goEnemy.transform.position = pos;
            goEnemy.name = actorId.ToString();
            GameObject pfe = GameObject.Instantiate( pfeLoaded, Vector3.zero, Quaternion.identity );
            pfe.transform.SetParent( goEnemy.transform, false );
            goEnemy.transform.localScale = Vector3.one * 0.55f;
            UITools.SetSpriteLayer( goEnemy, "Layer04" );
            pfe.AddComponent<DogController>();

            go = goEnemy;
            return go;
        }

        /// <summary>
        /// When turned on, draws a green rectangle in each CatController's local space from that
        /// cat's bounds, scaled down by 2.3, so a boundsRight of 2.3 is drawn at x = 1. When turned
        /// off, removes each controller's LineRenderer.
        /// </summary>
        void ShowBounds(bool showBounds)
        {
            if (showBounds)
            {
                // The cat list is loaded again from StaticData/Cats on every call and searched by
                // actorID, separately from the hashed dictionary filled in Start.
                var cats = KoAssetLoader.LoadJSONList<CatData>("StaticData/Cats");

                var showCats = FindObjectsOfType<CatController>();
                for (int i = 0; i < showCats.Length; i++)
                {
                    ActorID actorID = showCats[i].GetActorID();
                    CatData cd = null;
                    for (int j = 0; j < cats.Count; j++)
                    {
                        if (cats[j].actorID == actorID)
                        {
                            cd = cats[j];
                            break;
                        }
                    }

                    LineRenderer lineRenderer = showCats[i].gameObject.AddComponent<LineRenderer>();
                    lineRenderer.positionCount = 5;
                    lineRenderer.startColor = Color.green;
                    lineRenderer.endColor = Color.green;
                    lineRenderer.startWidth = 0.02f;
                    lineRenderer.endWidth = 0.02f;
                    lineRenderer.useWorldSpace = false;

                    Vector3 pos = Vector3.zero;
                    Vector3 scale = Vector3.one / 2.3f;

                    float left = cd.boundsLeft * scale.x;
                    float right = cd.boundsRight * scale.x;
                    float top = cd.boundsTop * scale.y;
                    float bottom = cd.boundsBottom * scale.y;

                    Debug.LogFormat( "bounds = {0} {1} {2} {3}", cd.boundsLeft, cd.boundsRight, cd.boundsTop, cd.boundsBottom );

                    // Five points are used so the last point repeats the first and closes the
                    // rectangle: bottom-left, top-left, top-right, bottom-right, then bottom-left
                    // again.
                    lineRenderer.SetPosition( 0, pos + new Vector3( left, bottom, 0 ) );
                    lineRenderer.SetPosition( 1, pos + new Vector3( left, top, 0 ) );
                    lineRenderer.SetPosition( 2, pos + new Vector3( right, top, 0 ) );
                    lineRenderer.SetPosition( 3, pos + new Vector3( right, bottom, 0 ) );
                    lineRenderer.SetPosition( 4, pos + new Vector3( left, bottom, 0 ) );
                }
            }
            else
            {
                var showCats = FindObjectsOfType<CatController>();
                for (int i = 0; i < showCats.Length; i++)
                {
                    var lineRenderer = showCats[i].gameObject.GetComponent<LineRenderer>();
                    Destroy(lineRenderer);
                }
            }
        }

        enum SpineDemoState
        {
            None,
            WaitingForAttack,
            WaitingForCrit,
        }

        /// <summary>
        /// This value is changed only by UpdateSpineDemo. mStateTimer accumulates Time.deltaTime
        /// and is reset to zero at each state change.
        /// </summary>
        SpineDemoState mState;
        /// <summary>
        /// Remains null outside RunSpineSequence, so OnGUI shows the name label only during a
        /// capture.
        /// </summary>
        string mCurrentScreenShotName;

        float mStateTimer;
    }
}
