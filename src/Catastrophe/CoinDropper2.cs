/*
 * Splits a gold payout across up to five coin stack slots and launches each stack with an
 * animation. Each stack gets a clickable sensor and a tween toward the on-screen gold icon. A
 * CoinsStackData per slot keeps the stack's object and the gold still owed for it. CollectStack
 * pays that amount into PlayerInfo, either at once or after the sensor's remaining time, and then
 * hides the stack. Get creates one instance lazily, and the glow throttle only runs down while an
 * outside caller feeds the static Update a frame delta.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    public class CoinDropper2 : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by Get; every static wrapper goes through Get, so any of them may create
        /// the object.
        /// </summary>
        private static CoinDropper2 _instance;

        /// <summary>
        /// Sizes mCoinStacks and bounds the slot indices 0 to 4 that SpawnCoins draws from.
        /// </summary>
        private const int MAX_NUM_EXPLOSIONS = 5;
        /// <summary>
        /// Minimum spacing between collect glows, counted in the deltas passed to Update;
        /// CreateCollectGlow drops requests while mCollectGlowTimer is above zero.
        /// </summary>
        private const float MIN_TIME_BETWEEN_COLLECT_GLOWS = 1f;
        /// <summary>
        /// Passed to each stack's move tween in SpawnStack as its timing argument.
        /// </summary>
        private const float GLOW_SPAWN_DELAY = 0.3f;

        private GameObject mCoinPrefab;
        private GameObject mSensorPrefab;
        /// <summary>
        /// One entry per slot, indexed by the slot number SpawnCoins picks; entries stay null until
        /// a slot is first used and are reused after that.
        /// </summary>
        private CoinDropper2.CoinsStackData[] mCoinStacks;

        private GameObject mCoinExplosionGO;
        private GameObject mCollectGlowGO;
        /// <summary>
        /// Caches the GoldIcon object that GetCoinPosition finds by name.
        /// </summary>
        private GameObject Target;
        private Transform mParent;
        private float mCollectGlowTimer;

        private Vector3 mCoinLaunchPosition;
        private IGlobalUI mGlobalUI;

        public CinematicButton cinema;
        /// <summary>
        /// Starts at 100 and is set to 185 by every SpawnCoins call, so a glow requested through
        /// SpawnGlowInSeconds before any coins spawn uses 100.
        /// </summary>
        private float mScale = 100.0f;
        /// <summary>
        /// Zero by default; CalcHackOffset returns it and SpawnStack adds it to every sensor
        /// position.
        /// </summary>
        private Vector3 hackOffset = new Vector3(0f, 0f, 0f);

        private string mLayerInFrontOfDog = "Layer05";
        private string mLayerInFrontOfCats = "Layer01";
        private string cAnimBankGlow = "Bank_Glow";
        private string cAnimExplosionGlow = "Coin_Explosion_Glow";

        /// <summary>
        /// One launch animation per slot; SpawnStack indexes this by slot number, so it needs at
        /// least MAX_NUM_EXPLOSIONS entries.
        /// </summary>
        private string[] highStackLaunchAnimNames = new string[]
        { "Coin_Explosion_1", "Coin_Explosion_2", "Coin_Explosion_3",
          "Coin_Explosion_4", "Coin_Explosion_5"
        };
        
        //=========================================
        //  Getters/Setters
        //=========================================
        public static CoinDropper2 Get
        {
            get
            {
                // Creates a host object and runs Initialize on first use, so the prefabs and slot
                // array exist before any spawn or collect.
                if( _instance == null )
                {
                    GameObject go = new GameObject( "CoinDropper2" );
                    _instance = go.AddComponent<CoinDropper2>();
                    _instance.Initialize();
                }

                return _instance;
            }
        }
        
        //=========================================
        //  Unity Methods
        //=========================================
        public static void Update( float timeDelta )
        {
            // Unity does not call a static method that takes a parameter as its per-frame Update,
            // so a caller must drive this; it does nothing until an instance exists.
            if( _instance != null )
            {
                _instance.UpdateInternal( timeDelta );
            }
        }

        public void OnDestroy()
        {
            GOTweaker.DestroyGO( ref mCoinExplosionGO );
            GOTweaker.DestroyGO( ref mCollectGlowGO );
            // Destroys each used slot's stack object and clears the slot; this relies on
            // Initialize having allocated mCoinStacks.
            for( int i = 0; i < mCoinStacks.Length; ++i )
            {
                if( mCoinStacks[ i ] != null )
                {
                    GOTweaker.DestroyGO( ref mCoinStacks[ i ].go );
                    mCoinStacks[ i ] = null;
                }
            }
        }
        
        //=========================================
        //  Internal Methods
        //=========================================
        public void Initialize()
        {
			mCoinPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CoinStacks2.ToString());
			mSensorPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CoinStackSensor.ToString());
            mCoinStacks = new CoinsStackData[ MAX_NUM_EXPLOSIONS ];
            // Every created object is parented under this transform, so the localPosition values
            // set elsewhere are relative to it.
            mParent = CatPosLookup.GetObj( ActorPosition.DogFXArea1 );
            mCoinLaunchPosition = Vector3.zero;

            if( cinema == null )
            {
                // Falls back to the scene's CinematicButton when none was assigned.
                cinema = UnityEngine.Object.FindObjectOfType<CinematicButton>();
            }
        }

        public static void Spawn( int numExplosions, double goldResult, IGlobalUI globalUI )
        {
            CoinDropper2.Get.SpawnCoins( numExplosions, goldResult, globalUI );
        }

        private void SpawnCoins( int numExplosions, double goldResult, IGlobalUI globalUI )
        {
            // Zero or negative gold spawns nothing.
            if( goldResult <= 0 ) { return; }

            mScale = 185.0f;
            
            mGlobalUI = globalUI;
            List<int> stackIndexList = null;
            // An out-of-range count is only logged; below, it is still clamped from above by the
            // number of candidate slots.
            if( numExplosions < 1 || numExplosions > MAX_NUM_EXPLOSIONS  )
            {
                Debug.LogErrorFormat( "{0} is an invalid number of coin explotions", numExplosions );
            }

            stackIndexList = new List<int>{ 0, 1, 2, 3, 4 };

            // If Cat doesn't have any gold modifiers, cat coins are the only ones that can appear
            if( ModifierManager.Get.GetGlobalModifiers( "Gold", ModifierSource.Cats ).Equals( Modifier.Identity() ) )
            {
                stackIndexList = new List<int>{ 1, 3 };
            }

            // Example: goldResult 100 with numExplosions 3 and no cat gold modifier leaves
            // candidates {1, 3}, so the count drops to 2 and each stack holds 50.
            numExplosions = Math.Min( numExplosions, stackIndexList.Count );
            double goldPerStack = goldResult / numExplosions;
            for( int i = 0; i < numExplosions; ++i )
            {
                // Each picked index is removed from the list, so slots are drawn without
                // replacement and none spawns twice in one call.
                int listIndex = Math.Abs( KoRandomizer.Next() ) % stackIndexList.Count;
                int stackPos = stackIndexList[ listIndex ];
                stackIndexList.RemoveAt( listIndex );

                this.SpawnStack( stackPos, goldPerStack );
            }
            
            // The launch glow object is created once and reused on later calls.
            if( mCoinExplosionGO == null )
            {
                mCoinExplosionGO = this.CreatePrefab( mCoinPrefab, mScale, mLayerInFrontOfDog );
				
                mCoinExplosionGO.name += "_startGlow";
            }
			
            mCoinExplosionGO.transform.localPosition = mCoinLaunchPosition;
            mCoinExplosionGO.SetActive( true );
            GOTweaker.TriggerAnim( mCoinExplosionGO, cAnimExplosionGlow );
            // Scheduled to switch off again one second after its animation is triggered.
            GOTweaker.SetActiveInSeconds( mCoinExplosionGO, 1.0f, false );
        }

        private void SpawnStack( int stackPos, double goldPerStack )
        {
            // If the slot still holds an uncollected stack, AutoCollectStack pays it out before
            // its value is overwritten, so a rapid respawn loses no gold.
            CoinsStackData coinsData = mCoinStacks[ stackPos ];
            if( coinsData == null )
            {
                coinsData = new CoinsStackData();
                mCoinStacks[ stackPos ] = coinsData;
            }
            else if( coinsData.active ) // If it was already active, flush it first
            {
                AutoCollectStack( stackPos );
            }

            GameObject sensorGO = null;
            // A new stack object needs a new sensor; when the stack object already exists, its old
            // child sensor is reused below.
            if( coinsData.go == null )
            {
                coinsData.go = CreatePrefab( mCoinPrefab, mScale, mLayerInFrontOfDog );
                coinsData.go.transform.localPosition = mCoinLaunchPosition;
                sensorGO = CreatePrefab( mSensorPrefab, 1.0f );
                sensorGO.name = "sensor";
            }
            else
            {
                // Drops tweens still scheduled on the reused stack so they don't act on the new
                // launch.
                GOTweaker.ClearAllTweaks( coinsData.go );
                if( !coinsData.go.name.Contains( "CoinDrop" ) )
                {
                    // Handle the case where this old go is still running its later flush
                    // test case would probably be rapidly shifting lanes after a high flask explosion
                    UnityEngine.Object.Destroy( coinsData.go );
                    coinsData.go = CreatePrefab( mCoinPrefab, mScale, mLayerInFrontOfDog );
                    coinsData.go.transform.localPosition = mCoinLaunchPosition;
                    sensorGO = CreatePrefab( mSensorPrefab, 1.0f );
                    sensorGO.name = "sensor";
                }
                else
                {
                    ResetGO( coinsData.go, mScale, mLayerInFrontOfDog );
                }
                // should only do stuff to old sensor if there was an old sensor to clean up
                Transform oldSensor = coinsData.go.transform.Find( "sensor" );
                if( oldSensor != null )
                {
                    sensorGO = oldSensor.gameObject;
                    sensorGO.transform.parent = null;
                    ResetGO( sensorGO, 1.0f );
                }
                else
                {
                }                
		    }

            // active marks value as still owed; CollectStack pays only while this is true.
            coinsData.value = goldPerStack;
            coinsData.active = true;

            string sortLayerName = mLayerInFrontOfDog;
            string animName = this.highStackLaunchAnimNames[ stackPos ];
            
            GOTweaker.TriggerAnim( coinsData.go, animName );
			
			// Each slot's sensor gets a fixed local position plus CalcHackOffset, chosen by the
			// switch below.
			Vector3 offset = CalcHackOffset();
            Vector3 pos0 = new Vector3( -88.7f, -28.1f, 0f ) + offset;	//LSlow
            Vector3 pos1 = new Vector3( 80.2f, -146.8f, 0f ) + offset;	//LFast
            Vector3 pos2 = new Vector3( 22.8f, -86.8f, 0f ) + offset;	//LMedium
            Vector3 pos3 = new Vector3( 119.7f, -80.4f, 0f ) + offset;	//RSlow
            Vector3 pos4 = new Vector3( 171.1f, -34.3f, 0f ) + offset;	//RFast
            Vector3 pos5 = new Vector3( 107.8f, -13f, 0f ) + offset; 	//RMedium
			
			switch( stackPos )
            {
                case 0:
					sensorGO.transform.localPosition = pos0;
                    break;
                case 1:
					sensorGO.transform.localPosition = pos1;
                    break;
                case 2:
					sensorGO.transform.localPosition = pos2;
                    break;
                case 3:
					sensorGO.transform.localPosition = pos3;
                    break;
                case 4:
					sensorGO.transform.localPosition = pos4;
                    break;
                case 5:
					sensorGO.transform.localPosition = pos5;
                    break;
            }

            // Bring sensor to main UI layer so it can be clicked
            sortLayerName = mLayerInFrontOfCats;
            // Parenting the sensor to the stack makes it move with the stack's tween, and lets
            // CollectStack find its CollectableStack through GetComponentsInChildren.
            sensorGO.transform.parent = coinsData.go.transform;
            // This scale is relative to the stack's own scale.
            sensorGO.transform.localScale = Vector3.one * 0.1f;
            // The stack's sort layer moves from in front of the dog to in front of the cats half a
            // second after launch.
            GOTweaker.ChangeLayerInSeconds( coinsData.go, 0.5f, sortLayerName );

			#region Modified Auto Collect
            CollectableStack collectStack = sensorGO.GetComponent<CollectableStack>();
            if( collectStack == null )
            {
                Debug.LogError( "Could not find CollectableStack on " + sensorGO.name );
            }
            else
            {
                // The sensor is re-armed on each launch; CollectStack later reads TimeLeft and
                // delays payment by that many seconds while it is above zero.
                collectStack.GlobalUI = mGlobalUI;
                collectStack.Reset();
                collectStack.stackIndex = stackPos;
                collectStack.touch = false;
                collectStack.TimeLeft = 0.8f;
            }


            float buffer = 0.4f;
            float delay = GLOW_SPAWN_DELAY;
            Vector3 startVectors = coinsData.go.transform.localPosition;
            // The move shifts the stack by the gold icon's local position minus this fixed point;
            // for example, an icon at (-100, 700) moves the stack by (80, -20) from its start.
            Vector3 currentEndVectors = CalcAnimEndPos();
            Vector3 currentStartVector = (Vector3)GetCoinPosition(coinsData.go.transform.parent.GetComponent<RectTransform>());
            Vector3 endVectors = coinsData.go.transform.localPosition + (currentStartVector - currentEndVectors);
            // Starts after the 0.4 s buffer.
            GOTweaker.StartLater( coinsData.go, buffer, new GOTweaker.GOTweakerMove( startVectors, endVectors, delay, true, GOTweaker.MoveStyle.Linear, "stack" ) );

            // Low-end devices get no collect glow; elsewhere the glow is requested 0.1 s after the
            // move starts and still passes the throttle and obstruction checks.
            if (!LowEndDeviceManager.instance.isLowEndDevice())
            {
                float glowDelay = buffer + 0.1f;
                this.CreateCollectGlow(glowDelay, true);
            }
#endregion
        }

        /// <summary>
        /// Instantiates a prefab under mParent, keeping its local transform values, then places it
        /// by kind. A prefab whose name contains CoinDrop starts at the launch point. An object
        /// with a coin component gets a random spot from newSpritePosition. An object with a
        /// RectTransform sits at the origin at a fixed scale of 100, whatever scale is passed.
        /// Anything else sits at the origin. A null layer name falls back to Effects.
        /// </summary>
        private GameObject CreatePrefab( GameObject prefab, float scale, string sortLayerName = null )
        {
            GameObject go = GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;

            go.transform.SetParent( this.mParent, false );

            if( prefab.name.Contains( "CoinDrop" ) )
            {
                go.transform.localPosition = mCoinLaunchPosition;
                go.transform.localScale = Vector3.one * scale;
            }
            else if( go.GetComponent<coin>() )
            {
                Vector3 tmp = newSpritePosition();
                go.transform.localPosition = tmp;
                // SetInitialPosition runs after the random spot is applied, so the coin records
                // that spot.
                go.GetComponent<coin>().SetInitialPosition();
                go.transform.localScale = Vector3.one * scale;   
            } 
            else if( go.GetComponent<RectTransform>() )
            {
                RectTransform rt = go.GetComponent<RectTransform>();

                rt.localPosition = new Vector2( 0f, 0f );
                go.transform.localScale = Vector3.one * 100.0f;

            }
            else
            {
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one * scale;
            }

            if( sortLayerName == null )
            {
                sortLayerName = "Effects";
            }
            UITools.SetSpriteLayer( go, sortLayerName );

            return go;
        }
        
        /// <summary>
        /// Returns a reused object to spawn state under mParent with CreatePrefab's placement
        /// rules, but it picks the branch by the object's own name and always applies the given
        /// scale.
        /// </summary>
        private GameObject ResetGO( GameObject go, float scale, string sortLayerName = null )
        {
            go.transform.SetParent( this.mParent, false );

            if( go.name.Contains( "CoinDrop" ) )
            {
                go.transform.localPosition = mCoinLaunchPosition;
            }
			else
			{
				Vector3 tmp = newSpritePosition();
				
                if ( go.GetComponent<coin>() )
                {
                    coin check = go.GetComponent<coin>();
                    // A coin already collecting keeps where it is; only idle coins move to a new
                    // random spot.
                    if ( !check.Collecting() )
                    {
                        go.transform.localPosition = tmp;
					    go.GetComponent<coin>().SetInitialPosition();
                    }
                }
                else
                {
                    go.transform.localPosition = tmp;
                
                }
			}

            go.transform.localScale = Vector3.one * scale;

            if( sortLayerName == null )
            {
                sortLayerName = "Effects";
            }
            UITools.SetSpriteLayer( go, sortLayerName );

            return go;
        }
		
		private Vector3 newSpritePosition()
		{
			// Random.Range with integer bounds excludes the maximum, so RND runs 0 to 7 and picks
			// one of the eight listed points.
			int RND = UnityEngine.Random.Range(0, 8);
			
				switch (RND)
					{
						case 0: return new Vector3( 417f, -267f, 0f); 
						case 1: return new Vector3(-212f, -256f, 0f);
						case 2: return new Vector3(-206f, -267f, 0f);
						case 3: return new Vector3(-233f, -176f, 0f);
						case 4: return new Vector3( -30f, -248f, 0f);
						case 5: return new Vector3(-142f, -234f, 0f);
						case 6: return new Vector3( 284f, -207f, 0f);
						case 7: return new Vector3( 401f, -304f, 0f);
						default: return new Vector3( 417f, -267f, 0f);
					}
					

		}
        
        private void AutoCollectStack( int stackPos )
        {
            // Pays out a slot that is about to be reused.
            this.CollectStack( stackPos, true );
        }

        public static void CollectStackAt( int stackPos )
        {
            // Static entry point that pays out a slot through the lazily created instance.
            CoinDropper2.Get.CollectStack( stackPos, false );
        }

        /// <summary>
        /// Pays a slot's value once: active is cleared first, so a repeat call for the same slot
        /// does nothing until SpawnStack arms it again; an index at or past the array length is
        /// logged and ignored.
        /// </summary>
        public void CollectStack( int stackPos, bool autoCollect )
        {
            if( this.mCoinStacks == null )
            {
                Debug.LogError( "mCoinStacks is null" );
                return;
            }
            if( stackPos >= mCoinStacks.Length )
            {
                Debug.LogErrorFormat( "CollectStack index is {0} but there are only {1} entries", stackPos, mCoinStacks.Length );
                return;
            }

            CoinsStackData coinStack = mCoinStacks[ stackPos ];
            if( coinStack != null && coinStack.active )
            {            
                mCoinStacks[ stackPos ].active = false;
                // get the CollectableStack
                CollectableStack collectStack = mCoinStacks[ stackPos ].go.GetComponentsInChildren<CollectableStack>()[ 0 ];
                if( collectStack.TimeLeft > 0 )
                {
                   // The amount goes into the coroutine by value, so zeroing coinStack.value below
                   // does not change the delayed payment; with TimeLeft 0.8 the gold arrives 0.8 s
                   // later.
                   StartCoroutine( this.AddMoneyInSeconds( coinStack.value, collectStack.TimeLeft ) );
                }
                else
                {
                    PlayerInfo.Get.AddCurrency( CurrencyType.Soft, coinStack.value );
                    // Only the immediate path dispatches DONT_TRIGGER_COUNT_ANIM.
                    KoEvents.DispatchEvent( "DONT_TRIGGER_COUNT_ANIM", CurrencyType.Soft );
                }
                
                // Turn the cool down off. Didn't disable the whole thing so particles would finish.                   
                collectStack.TimeLeft = 0.0f;
                mCoinStacks[ stackPos ].go.SetActive( false );
                coinStack.value = 0;
            }
        }

        private Vector3 CalcHackOffset()
        {
            return hackOffset;
        }

        private Vector3 CalcHackMoveOffset()
        {
            // Magic Numbers!!! After expanding tap to skip to top box this turned out not to be needed
            float a = 16f / 9f; // iPhone 5 - 1136×640
            float b = 5f / 4f;  // iPad         1024×768
            float c = (float)Screen.width / (float)Screen.height;

            float m = (c - b) / (a - b);

			float x0 = 51.5f; // iPhone 5
			float x1 = -17.5f; // iPad
            float y0 = 40.0f;
            float y1 = 40.0f;

            float newX = x1 + m * (x0 - x1);
            float newY = y1 + m * (y0 - y1);

			Vector3 box_hack_offset = new Vector3( -1076.0f, -21.0f, 0.0f ); 
			Vector3 generic_hack_offset = new Vector3(newX, newY, 0.0f );
			Vector3 real_hack_offset = box_hack_offset + generic_hack_offset;

			return real_hack_offset;
        }
        
        /// <summary>
        /// A fixed local point that SpawnStack subtracts from the gold icon position to get the
        /// stack's move.
        /// </summary>
        private Vector3 CalcAnimEndPos()
        {
            return new Vector3( -180f, 720f, 0f );
        }

        public static void SpawnGlowInSeconds( float secondsDelay, bool checkForObstruction )
        {
            CoinDropper2.Get.CreateCollectGlow( secondsDelay, checkForObstruction );
        }

        /// <summary>
        /// Shows the bank glow at the gold icon. A request is dropped when obstruction checking is
        /// on and the arena is obstructed. It is also dropped while the last glow is under
        /// MIN_TIME_BETWEEN_COLLECT_GLOWS old. A glow at time 0 sets the timer to 1, so a request
        /// at 0.5 is ignored and one at 1.2 goes through.
        /// </summary>
        private void CreateCollectGlow( float delay, bool checkForObstruction )
        {
            if( checkForObstruction && GlobalUI.Get.CalcIsArenaObstructed() )
            {
                return;
            }

            if( mCollectGlowTimer > 0f )
            {
                return;
            }
            mCollectGlowTimer = MIN_TIME_BETWEEN_COLLECT_GLOWS;
            
            if( mCollectGlowGO == null )
            {
                mCollectGlowGO = this.CreatePrefab( mCoinPrefab, mScale, "DialogLayer3" );
                mCollectGlowGO.name = mCollectGlowGO.name + "_CollectGlow";
                mCollectGlowGO.AddComponent<DisableMeWhen>().whenMainPanelIsActive = true;
            }
            else
            {
                this.ResetGO( mCollectGlowGO, mScale, "DialogLayer3" );
            }
            // Placed at the gold icon, converted into the glow parent's local space.
            mCollectGlowGO.transform.localPosition = GetCoinPosition(mCollectGlowGO.transform.parent.GetComponent<RectTransform>());
            GOTweaker.TriggerAnim( mCollectGlowGO, cAnimBankGlow );
            // Scheduled off at delay + 1.5 s; with SpawnStack's delay of 0.5 that is 2.0 s.
            GOTweaker.SetActiveInSeconds( mCollectGlowGO, delay + 1.5f, false );

            if( delay > 0.0f ) // Fade to 0 delay looked odd
            {
                // force a fade in delay so a fast anim doesn't occur without a fade
                GOTweaker.SetActiveInSeconds( mCollectGlowGO, delay, true );
                // Hidden now and scheduled on at delay, so it stays invisible until then;
                // COIN_COLLECTED fires at that same moment.
                mCollectGlowGO.SetActive( false );

                StartCoroutine( this.CoinCollectSFX(delay));
            }
        }

        private IEnumerator CoinCollectSFX(float delay)
        {
            // get the sound to play in line with when the balance gets updated
            yield return new WaitForSeconds( delay );
            KoEvents.DispatchEvent("COIN_COLLECTED", false);
        }

        /// <summary>
        /// Runs on this component, so it stops without paying if the object is destroyed or
        /// deactivated before the wait ends.
        /// </summary>
        private IEnumerator AddMoneyInSeconds( double amount, float delay )
        {
            yield return new WaitForSeconds( delay );
            PlayerInfo.Get.AddCurrency( CurrencyType.Soft, amount );
        }

        /// <summary>
        /// Converts the centre of the GoldIcon rect into rectReference's local space. It goes from
        /// rect-local to world with TransformPoint, then to screen with the main camera, then to
        /// local with ScreenPointToLocalPointInRectangle. The GoldIcon lookup by name happens once
        /// and is cached in Target.
        /// </summary>
        private Vector2 GetCoinPosition( RectTransform rectReference )
        {
            if (Target == null) {
				Target = GameObject.Find ( "GoldIcon" );
            }
            RectTransform CanvasRect = Target.GetComponent<RectTransform>();
            Vector2 ViewportPosition=new Vector3(CanvasRect.rect.center.x,CanvasRect.rect.center.y);
            Vector3 worldObjectPosition = CanvasRect.transform.TransformPoint(ViewportPosition);
            Vector3 ViewportPosition2=RectTransformUtility.WorldToScreenPoint(Camera.main, worldObjectPosition);
            Vector2 outposition2;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectReference, ViewportPosition2, Camera.main, out outposition2);
            return outposition2;
        }
        private Vector2 GetCanvasPosition( RectTransform rectReference)
        {
            if (Target == null) {
				Target = GameObject.Find ( "GoldIcon" );
            }
            RectTransform CanvasRect = Target.GetComponent<RectTransform>();
            float xAdjust = -344.95f;
            float yAdjust = 398.0f;
            Vector2 ViewportPosition=new Vector3(CanvasRect.rect.center.x + xAdjust, CanvasRect.rect.center.y + yAdjust);
            Vector3 worldObjectPosition = CanvasRect.transform.TransformPoint(ViewportPosition);
            Vector3 ViewportPosition2=RectTransformUtility.WorldToScreenPoint(Camera.main, worldObjectPosition);
            Vector2 outposition2;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectReference, ViewportPosition2, Camera.main, out outposition2);
            return outposition2;

            
        }

        //=========================================
        //  Update
        //=========================================
        private void UpdateInternal( float timeDelta )
        {
            UpdateTimers( timeDelta );
            UpdateCoinVisibility( timeDelta );
        }

        private void UpdateTimers( float timeDelta )
        {
            // Keeps falling below zero; CreateCollectGlow only checks whether it is above zero.
            mCollectGlowTimer -= timeDelta;
        }

        private void UpdateCoinVisibility( float timeDelta )
        {
            // if the arena is obstructed, the coin glow should not be visible
            if( GlobalUI.Get.CalcIsArenaObstructed()
                && mCollectGlowGO != null
                && mCollectGlowGO.activeSelf )
            {
                // Enforces CreateCollectGlow's obstruction rule for a glow that was already
                // showing.
                mCollectGlowGO.SetActive( false );
            }
        }

        //=========================================
        //  Wrapper Class
        //=========================================
        private class CoinsStackData
        {
            /// <summary>
            /// go is kept for reuse across spawns, value is the gold still owed, and active is true
            /// from SpawnStack until CollectStack.
            /// </summary>
            public GameObject go = null;
            public double value = 0;
            public bool active = false;
        }
    }
}
