/*
 * Lazily creates one scene object that drops gold as coin stacks into fixed slots, splits a gold
 * result evenly across them, and pays each slot's share as soft currency when it is collected.
 * SpawnCoins picks distinct random slots and hands each to SpawnStack, which reuses or rebuilds
 * the slot's object and sensor. CollectStack pays out and animates by hand or by auto-collect.
 * Every step branches on whether the global Cats "Gold" modifier equals identity, choosing the
 * Animator-driven coin prefab or the tweened stack prefab. The slot array and the glow timer are
 * shared state, and the timer only runs down when the static Update is ticked.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	public class CoinDropper : MonoBehaviour
	{
		/// <summary>
		/// Per-slot record: active is true from spawn until collection, and value is the gold paid
		/// out when the slot is collected.
		/// </summary>
		class CoinsStackData
		{
			public GameObject go;
			public bool highStack;
			public double value;
			public bool active;
		}

		/// <summary>
		/// Single instance, built on first use of Get.
		/// </summary>
		static CoinDropper _instance;

		/// <summary>
		/// Sizes mCoinStacks, so slot indices run from 0 to 5 in both modes; the low limit below is
		/// only used to validate counts.
		/// </summary>
		const int MAX_HIGH_COINS_STACKS = 6;
		const int MAX_LOW_COINS_STACKS = 4;
		/// <summary>
		/// Seconds that must pass between two collect glows, enforced through mCollectGlowTimer.
		/// </summary>
		const float MIN_TIME_BETWEEN_COLLECT_GLOWS = 1.0f;
		const float GLOW_SPAWN_DELAY = 0.3f;
		
		GameObject mCoinPrefab;
		GameObject mCoinPrefabInitial;
		GameObject mSensorPrefab;
		CoinsStackData[] mCoinStacks;
		GameObject mCoinExplosionGO;
		GameObject mCollectGlowGO;
		GameObject Target;
		float mScale = 100f;

		Vector3 mGoldDestination = new Vector3(70f, -360f, 0f);
		/// <summary>
		/// Added both to new stack positions and to every sensor offset in SpawnStack.
		/// </summary>
		Vector3 hackOffset = new Vector3(-12.9f, 9.8f, 0f);
		/// <summary>
		/// In the tweened mode slots 0 and 5 end on Layer17 and the others on Layer04, applied 0.5
		/// s after launch.
		/// </summary>
		string mLayerInFrontOfDog = "Layer04";
		string mLayerForStack1 = "Layer17";
		string mLayerForStack2 = "Layer04";
		string mLayerForStack3 = "Layer04";
		string mLayerForStack4 = "Layer04";
		string mLayerForStack5 = "Layer04";
		string mLayerForStack6 = "Layer17";
		string mLayerInFrontOfCats = "Effects";

		Transform mParent;

		/// <summary>
		/// The animation tables are indexed by slot position, not by how many stacks were spawned.
		/// </summary>
		string[] highStackLaunchAnimNames = { "Coin_Collect_High_Stack_1_Start",
			"Coin_Collect_High_Stack_2_Start",
			"Coin_Collect_High_Stack_3_Start",
			"Coin_Collect_High_Stack_4_Start",
            "Coin_Collect_High_Stack_5_Start",
			"Coin_Collect_High_Stack_6_Start"
		};
		string[] highStackAutoAnimNames = { "Coin_Auto_Collect_High_Stack_1_End",
			"Coin_Auto_Collect_High_Stack_2_End",
			"Coin_Auto_Collect_High_Stack_3_End",
			"Coin_Auto_Collect_High_Stack_4_End",
            "Coin_Auto_Collect_High_Stack_5_End",
			"Coin_Auto_Collect_High_Stack_6_End"
		};
		string[] highStackCollectAnimNames = { "Coin_Collect_High_Stack_1_End",
			"Coin_Collect_High_Stack_2_End",
			"Coin_Collect_High_Stack_3_End",
			"Coin_Collect_High_Stack_4_End",
		    "Coin_Collect_High_Stack_5_End",
			"Coin_Collect_High_Stack_6_End"
		};
        /// <summary>
        /// Low stacks only use slots 0, 1, 3 and 4, so index 2 holds a placeholder and each name
        /// sits at its slot number; these five-entry tables are read only in the tweened mode,
        /// where low slots come from that set.
        /// </summary>
        string[] lowStackLaunchAnimNames = { "Coin_Collect_Low_Stack_1_Start",
			"Coin_Collect_Low_Stack_2_Start",
			"INVALID",
			"Coin_Collect_Low_Stack_3_Start",
			"Coin_Collect_Low_Stack_4_Start"
        };
        /// <summary>
        /// Animator state names used when the gold modifier is identity, where all six slots can be
        /// picked.
        /// </summary>
        string[] initialStackLaunchAnimNames = { "coin_animation",
			"two_coin_animation_intro",
			"three_coin_animation_intro",
            "coin_animation",
			"two_coin_animation_intro",
            "three_coin_animation_intro"
        };
        string[] lowStackAutoAnimNames = { "Coin_Auto_Collect_Low_Stack_1_End",
			"Coin_Auto_Collect_Low_Stack_2_End",
			"INVALID",
			"Coin_Auto_Collect_Low_Stack_3_End",
			"Coin_Auto_Collect_Low_Stack_4_End"
		};
		string[] lowStackCollectAnimNames = { "Coin_Collect_Low_Stack_1_End",
			"Coin_Collect_Low_Stack_2_End",
			"INVALID",
			"Coin_Collect_Low_Stack_3_End",
			"Coin_Collect_Low_Stack_4_End"
		};
        /// <summary>
        /// Lazily creates the host object and runs Initialize, so prefabs and the slot array are
        /// ready before any spawn or collect.
        /// </summary>
        public static CoinDropper Get
		{
			get
			{
				if( _instance == null )
				{
					GameObject go = new GameObject( "CoinDropper" );
					_instance = go.AddComponent<CoinDropper>();
					_instance.Initialize();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Does nothing until the instance exists. The caller must tick this every frame; otherwise
		/// mCollectGlowTimer stays at 1 after the first glow and no further glow ever appears.
		/// </summary>
		public static void Update( float timeDelta )
		{
			if( _instance != null )
			{
				_instance.UpdateInternal( timeDelta );
			}
		}


		IGlobalUI mGlobalUI;

		/// <summary>
		/// Destroys the explosion, glow and every stack object and empties the slots.
		/// </summary>
		public void OnDestroy()
		{
			GOTweaker.DestroyGO( ref mCoinExplosionGO );
			GOTweaker.DestroyGO( ref mCollectGlowGO );
			
			for( int ii = 0; ii < mCoinStacks.Length; ++ii )
			{
				if( mCoinStacks[ ii ]	!= null )
				{
					GOTweaker.DestroyGO( ref mCoinStacks[ ii ].go );
					mCoinStacks[ ii ]	= null;
				}
			}
		}
		
		/// <summary>
		/// Loads the three prefabs, parents everything under the DogFXArea1 position object, and
		/// finds a CinematicButton in the scene if none was assigned.
		/// </summary>
		public void Initialize()
		{
			mCoinPrefab = CatPrefabLoader.Get.LoadPrefabDirect( PrefabID.CoinStacks.ToString() );
			mCoinPrefabInitial = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CoinStacksInitial.ToString());
			mSensorPrefab = CatPrefabLoader.Get.LoadPrefabDirect( PrefabID.CoinStackSensor.ToString() );
			mCoinStacks = new CoinsStackData[ MAX_HIGH_COINS_STACKS ];
			mParent = CatPosLookup.GetObj( ActorPosition.DogFXArea1 );
			if (cinema == null)
			{
				cinema = FindObjectOfType<CinematicButton>();
			}
		}
		
		private float mCollectGlowTimer = 0.0f;

		public static void Spawn( int stacks, bool high, double goldResult, IGlobalUI globalUI )
		{
			Get.SpawnCoins( stacks, high, goldResult, globalUI );
		}
		
		/// <summary>
		/// Out-of-range counts are only logged, not rejected. The count is then clamped to the
		/// number of free slots, and the gold is split evenly. Example: high, 3 stacks, 90 gold
		/// gives 30 per stack in three distinct random slots. With 0 stacks nothing is spawned.
		/// </summary>
		private void SpawnCoins( int stacks, bool high, double goldResult, IGlobalUI globalUI )
		{
			mGlobalUI = globalUI;
			
			List<int> availableStacks	= null;

			if( high )
			{
				if (stacks < 1 || stacks > MAX_HIGH_COINS_STACKS)
				{
					Debug.LogErrorFormat("{0} is an invalid number of high stacks", stacks);
				}
				availableStacks		= new List<int> { 0, 1, 2, 3, 4, 5 };
			}
			else
			{
				if (stacks < 1 || stacks > MAX_LOW_COINS_STACKS)
				{
					Debug.LogErrorFormat("{0} is an invalid number of low stacks", stacks);
				}
				availableStacks		= new List<int> { 0, 1, 3, 4 };
			}

			// In identity mode all six slots are offered, whatever high says.
			if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
            {
                availableStacks = new List<int> { 0, 1, 2, 3, 4, 5 };
            }
            

            // divy up the gold results
            stacks = Mathf.Min( stacks, availableStacks.Count );
            double goldPerStack	= goldResult / stacks;
			
			for( int ii = 0; ii < stacks; ++ii )
			{
				// Removing the chosen index means no slot is picked twice in one call.
				int stackPositionIndex		= Mathf.Abs( KoRandomizer.Next() ) % availableStacks.Count;
				int stackPosition			= availableStacks[ stackPositionIndex ];
				availableStacks.RemoveAt( stackPositionIndex );
				
				SpawnStack( stackPosition, high, goldPerStack );
			}

			// The explosion is created only once and only outside identity mode, then hidden after
			// 1 s; later calls reactivate the existing object.
			if (mCoinExplosionGO == null)
			{
				if (!KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
				{
					mCoinExplosionGO = CreatePrefab(mCoinPrefab, mScale, mLayerInFrontOfDog);
					GOTweaker.TriggerAnim(mCoinExplosionGO, "Coin_Explosion_Glow");
					GOTweaker.SetActiveInSeconds(mCoinExplosionGO, 1f, false, 32);
				}
			}
			else
			{
				GOTweaker.SetActiveInSeconds(mCoinExplosionGO, 0f, true, 32);
			}
		}
		
		/// <summary>
		/// Reuses the slot's record. If the slot still holds an uncollected stack, it is
		/// auto-collected first so its gold is paid before the value is overwritten.
		/// </summary>
		private void SpawnStack( int stackPos, bool high, double goldPerStack )
		{
			CoinsStackData cStack	= mCoinStacks[ stackPos ];
			if( cStack == null )
			{
				cStack				= new CoinsStackData();
				mCoinStacks[ stackPos ]	= cStack;
			}
			else if( cStack.active == true )
			{
				AutoCollectStack( stackPos );
			}
			
			GameObject sensorGO		= null;
			// A new object gets the prefab that matches the current mode, plus a separately
			// created sensor that is positioned and parented below.
			if( cStack.go == null )
			{
				if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
				{
					cStack.go = CreatePrefab(mCoinPrefabInitial, 1.0f, mLayerInFrontOfDog);
				}
				else
				{
					cStack.go = CreatePrefab(mCoinPrefab, mScale, mLayerInFrontOfDog);
					cStack.go.transform.localPosition += CalcHackOffset();
				}
				
				// add sensor object
				sensorGO			= CreatePrefab( mSensorPrefab, 1.0f );
				sensorGO.name		= "sensor";
			}
			else
			{
				// A reused object keeps its tweens cleared. If its kind, judged by whether its
				// name contains CoinDrop, no longer fits the current mode, it is destroyed and
				// rebuilt with a new sensor; otherwise it is reset in place.
				GOTweaker.ClearAllTweaks( cStack.go, true );

				if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
				{
					if (cStack.go.name.Contains("CoinDrop"))
					{
						GameObject.Destroy(cStack.go);
						cStack.go = CreatePrefab(mCoinPrefabInitial, 1.0f, mLayerInFrontOfDog);
						// add sensor object
						sensorGO = CreatePrefab(mSensorPrefab, 1.0f);
						sensorGO.name = "sensor";
					}
					else
					{
						ResetGO(cStack.go, 1.0f, mLayerInFrontOfDog);
					}

				}
				else
				{
					if (!cStack.go.name.Contains("CoinDrop"))
					{
						GameObject.Destroy(cStack.go);
						cStack.go = CreatePrefab(mCoinPrefab, mScale, mLayerInFrontOfDog);
						cStack.go.transform.localPosition += CalcHackOffset();
						// add sensor object
						sensorGO = CreatePrefab(mSensorPrefab, 1.0f);
						sensorGO.name = "sensor";
					}
					else
					{
						ResetGO(cStack.go, mScale, mLayerInFrontOfDog);
					}
				}

				// A sensor left as a child from the last spawn is detached and reset under
				// mParent, so the positioning and reparenting below treat it like a new one.
				Transform rtTransform = cStack.go.transform.Find("sensor");
				if (rtTransform != null)
				{
					sensorGO = rtTransform.gameObject;
					sensorGO.transform.SetParent(null, true);
					ResetGO(sensorGO, 1.0f);
				}

			}
			
			cStack.highStack	= high;
			cStack.value		= goldPerStack;
			cStack.active		= true;
			
			string launchAnimName;
			string endSortLayer = mLayerInFrontOfDog;
			if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
			{
				// Identity mode: a coin still mid-collection is reset before its launch state is
				// played directly on the Animator.
				launchAnimName = initialStackLaunchAnimNames[stackPos];
				if (cStack.go.GetComponent<coin>().Collecting())
				{
					cStack.go.GetComponent<coin>().ResetCoin();
				}
				cStack.go.GetComponent<Animator>().Play(launchAnimName);
			}
			else
			{
				// Tweened mode: each slot gets a fixed sensor offset in mParent space and the sort
				// layer the stack moves to after launch.
				launchAnimName = high ? highStackLaunchAnimNames[stackPos] : lowStackLaunchAnimNames[stackPos];
				GOTweaker.TriggerAnim(cStack.go, launchAnimName);

				Vector3 collectableOffsetTopLeft = new Vector3(-88.7f, -28.1f, 0f) + hackOffset;
				Vector3 collectableOffsetMiddleLeft = new Vector3(80.2f, -146.8f, 0f) + hackOffset;
				Vector3 collectableOffsetMiddleRight = new Vector3(22.8f, -86.8f, 0f) + hackOffset;
				Vector3 collectableOffsetBottomLeft = new Vector3(119.7f, -80.4f, 0f) + hackOffset;
				Vector3 collectableOffsetBottomRight = new Vector3(171.1f, -34.3f, 0f) + hackOffset;
				Vector3 collectableOffsetTopRight = new Vector3(107.8f, -13f, 0f) + hackOffset;
				switch (stackPos)
				{
					case 0:
						sensorGO.transform.localPosition = collectableOffsetTopLeft;
						endSortLayer = mLayerForStack1;
						break;
					case 1:
						sensorGO.transform.localPosition = collectableOffsetMiddleLeft;
						endSortLayer = mLayerForStack2;
						break;
					case 2:
						sensorGO.transform.localPosition = collectableOffsetMiddleRight;
						endSortLayer = mLayerForStack3;
						break;
					case 3:
						sensorGO.transform.localPosition = collectableOffsetBottomLeft;
						endSortLayer = mLayerForStack4;
						break;
					case 4:
						sensorGO.transform.localPosition = collectableOffsetBottomRight;
						endSortLayer = mLayerForStack5;
						break;
					case 5:
						sensorGO.transform.localPosition = collectableOffsetTopRight;
						endSortLayer = mLayerForStack6;
						break;
				}
			}

			// Identity mode centres the sensor on the coin at 5x scale. The other mode keeps the
			// sensor's world position while reparenting, so the slot offset set above survives,
			// then shrinks it to 0.1 to cancel the stack's larger scale.
			if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
			{
				RectTransform rectTransform = sensorGO.GetComponent<RectTransform>();
				sensorGO.transform.SetParent(cStack.go.transform, true);
				rectTransform.localPosition = new Vector2(0,0);
				sensorGO.transform.localScale = Vector3.one * 5.0f;
			}
			else
			{
				sensorGO.transform.SetParent(cStack.go.transform, true);
				sensorGO.transform.localScale = Vector3.one * 0.1f;
			}
			
			// Outside the switch, endSortLayer stays Layer04, so identity-mode stacks always end
			// on that layer.
			GOTweaker.ChangeLayerInSeconds(cStack.go, 0.5f, endSortLayer, 0, 33);
			// The sensor's CollectableStack is reset and told its slot index and the UI passed to
			// SpawnCoins.
			CollectableStack collectableStack	= sensorGO.GetComponent<CollectableStack>();
			if( collectableStack == null )
			{
				Debug.LogError("Could not find CollectableStack on " + sensorGO.name );
			}
			else
			{
				collectableStack.GlobalUI	= mGlobalUI;
				collectableStack.Reset();
				collectableStack.stackIndex	= stackPos;
			}
		}
		
		/// <summary>
		/// Instantiates under mParent and places the copy by kind. Objects from a CoinDrop prefab
		/// sit at half of mGoldDestination, (35, -180, 0). Coin objects get a random sprite spot,
		/// and RectTransform objects are centred at a fixed scale of 100 that ignores the scale
		/// argument. With no layer given, Effects is used.
		/// </summary>
		private GameObject CreatePrefab( GameObject prefab, float scale, string sortLayerName = null )
		{

			GameObject go	= (GameObject) GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity );
			go.transform.SetParent( mParent, false );
			if (prefab.name.Contains("CoinDrop"))
			{
				go.transform.localPosition = mGoldDestination * 0.5f;
				go.transform.localScale = Vector3.one * scale;
			}
			else if (go.GetComponent<coin>())
			{
				Vector3 point = newSpritePosition();
				go.transform.localPosition = point;
				go.GetComponent<coin>().SetInitialPosition();
				go.transform.localScale = Vector3.one * scale;
			}
			else if (go.GetComponent<RectTransform>())
			{
				RectTransform rectTransform = go.GetComponent<RectTransform>();
				rectTransform.localPosition = new Vector2(0, 0);
				go.transform.localScale = Vector3.one * 100.0f;

			}
			else
			{
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one * scale;
			}
            if(sortLayerName == null)
            {
                sortLayerName = "Effects";
            }
			UITools.SetSpriteLayer( go, sortLayerName );
			return go;
		}

		/// <summary>
		/// Mirrors CreatePrefab for an existing object, but a coin that is mid-collection keeps its
		/// position. Scale always comes from the argument.
		/// </summary>
		private GameObject ResetGO(GameObject go, float scale, string sortLayerName = null)
		{
			go.transform.SetParent(mParent, false);
			if (go.name.Contains("CoinDrop"))
			{
				go.transform.localPosition = mGoldDestination * 0.5f;
			}
			else
			{
				Vector3 point = newSpritePosition();
				if (go.GetComponent<coin>())
				{
					coin coinComponent = go.GetComponent<coin>();
					if (!coinComponent.Collecting())
					{
						go.transform.localPosition = point;
						go.GetComponent<coin>().SetInitialPosition();
					}
				}
                else
				{
					go.transform.localPosition = point;
				}
            }

			//scale
			go.transform.localScale = Vector3.one * scale;

			if (sortLayerName == null)
			{
				sortLayerName = "Effects";
			}
			UITools.SetSpriteLayer(go, sortLayerName);
			return go;
		}

		/// <summary>
		/// Random.Range with ints excludes its upper bound, so one of the eight cases 0 to 7 is
		/// chosen.
		/// </summary>
		private Vector3 newSpritePosition()
		{
			switch (Random.Range(0, 8))
			{
				case 0:
					return new Vector3(417f, -267f, 0f);
				case 1:
					return new Vector3(-212f, -256f, 0f);
				case 2:
					return new Vector3(-206f, -267f, 0f);
				case 3:
					return new Vector3(-233f, -176f, 0f);
				case 4:
					return new Vector3(-30f, -248f, 0f);
				case 5:
					return new Vector3(-142f, -234f, 0f);
				case 6:
					return new Vector3(284f, -207f, 0f);
				case 7:
					return new Vector3(401f, -304f, 0f);
				default:
					return new Vector3(417f, -267f, 0f);
			}
			
		}
		
		private void AutoCollectStack( int stackPos )
		{
			// auto collect, for instance when it has been replaced by another stack
			CollectStack( stackPos, true );
		}
		
		public static void CollectStackAt( int stackPos )
		{
			Get.CollectStack( stackPos, false );
		}
		
		/// <summary>
		/// Stops with an error if the slot array is missing or the index is too large. Only an
		/// active slot pays: it is marked inactive and its value is added as soft currency, then
		/// zeroed, so a second collect pays nothing.
		/// </summary>
		public void CollectStack( int stackPos, bool autoCollect )
		{
			if (mCoinStacks == null)
			{
				Debug.LogError("mCoinStacks is null");
				return;
			}

			if ( stackPos >= mCoinStacks.Length )
			{
				Debug.LogErrorFormat("CollectStack index is {0} but there are only {1} entries", stackPos, mCoinStacks.Length);
				return;
			}

			CoinsStackData cStack	= mCoinStacks[ stackPos ];
			if( cStack != null && cStack.active )
			{
				string[] highAnims		= autoCollect ? highStackAutoAnimNames : highStackCollectAnimNames;
				string[] lowAnims		= autoCollect ? lowStackAutoAnimNames : lowStackCollectAnimNames;
				
				mCoinStacks[ stackPos ].active	= false;
				KoSingletonManager<PlayerInfo>.Get.AddCurrency( CurrencyType.Soft, cStack.value );
				cStack.value			= 0.0;

				if (KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", ModifierSource.Cats).Equals(Modifier.Identity()))
                {
					// Identity mode: the coin flies to its target when the cinematic button's
					// State is set, and otherwise only glows.
					if (cinema.State)
					{
						cStack.go.GetComponent<coin>().MoveTowardsTarget();
					}
					else
					{
						cStack.go.GetComponent<coin>().ShowCoinGlow();
					}
				}
				else
				{
					// High tables have six entries and low tables five, so this check keeps the
					// index inside the table being read.
					if ((cStack.highStack && stackPos < highAnims.Length)
						|| (!cStack.highStack && stackPos < lowAnims.Length))
					{
						GOTweaker.TriggerAnim(cStack.go, cStack.highStack ? highAnims[stackPos] : lowAnims[stackPos]);
					}

					// The stack hides after 1 s while moving to the gold icon, quickly (0.2 s) on
					// auto-collect and 0.5 s otherwise, and switches to the Effects layer after
					// 0.5 s.
					GOTweaker.SetActiveInSeconds(cStack.go, 1.0f, false, 34);
					GOTweaker.Move(cStack.go, cStack.go.transform.localPosition,
									   cStack.go.transform.localPosition + (Vector3)GetCanvasPosition(cStack.go.transform.parent.GetComponent<RectTransform>()), autoCollect ? 0.2f : 0.5f, false, true, GOTweaker.MoveStyle.Linear, "Collect", 34);
					GOTweaker.ChangeLayerInSeconds(cStack.go, 0.5f, mLayerInFrontOfCats, 0, 34);


					// The counter glow is skipped on low-end devices.
					if (!LowEndDeviceManager.instance.isLowEndDevice())
					{
						// create a shiny CoinDrop glow which will notify the player of the increased amount
						CreateCollectGlow(GLOW_SPAWN_DELAY);
					}
				}
			}
		}
		
		Vector3 CalcHackOffset()
		{
			return hackOffset;
		}

		/// <summary>
		/// Interpolates an X offset linearly by screen aspect: per is 0 at 5:4 and 1 at 16:9.
		/// Example: a 4:3 screen gives per ≈ 0.158 and X ≈ -17.5 + 0.158 × 69 ≈ -6.6. Y stays 40,
		/// so the result is about (-1082.6, 19, 0).
		/// </summary>
		Vector3 CalcHackMoveOffset()
		{
			float iphone6Ar = 16f / 9f;// 1.7777
			float ipadAr = 5f / 4f;//1.25

			float screenAr = (float)Screen.width / (float)Screen.height;			
			float per = (screenAr - ipadAr) / (iphone6Ar - ipadAr);

			float iphone6OffsetX = 51.5f;
			float ipadOffsetX = -17.5f;

			float iphone6OffsetY = 40f;
			float ipadOffsetY = 40f;

			float offsetX = ipadOffsetX + per * (iphone6OffsetX - ipadOffsetX);
			float offsetY = ipadOffsetY + per * (iphone6OffsetY - ipadOffsetY);
			
			return new Vector3(-1076f, -21f, 0f) + new Vector3(offsetX, offsetY, 0f);
		}

		/// <summary>
		/// Filled in by Initialize when not set; its State chooses between the coin's move and its
		/// glow in CollectStack.
		/// </summary>
		public CinematicButton cinema;

		/// <summary>
		/// Skipped while the arena is obstructed, and at most once per
		/// MIN_TIME_BETWEEN_COLLECT_GLOWS. The glow object is created once on DialogLayer3 and
		/// placed over the gold icon. With delay 0.3 it is hidden at once, shown at 0.3 s and
		/// hidden again at 1.8 s.
		/// </summary>
		void CreateCollectGlow( float delay )
		{
			if (KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed() == true)
			{
				return;
			}

			if( mCollectGlowTimer <= 0f )
			{
				mCollectGlowTimer	= MIN_TIME_BETWEEN_COLLECT_GLOWS;

				if( mCollectGlowGO == null )
				{
					mCollectGlowGO	= CreatePrefab( mCoinPrefab, mScale, "DialogLayer3" );
					mCollectGlowGO.AddComponent<DisableMeWhen>().whenMainPanelIsActive = true;
					Transform t = mCollectGlowGO.transform;
					Vector3 currencyOffset = GetCanvasPosition(mCollectGlowGO.transform.parent.GetComponent<RectTransform>());
					mCollectGlowGO.transform.localPosition = currencyOffset;
					t.localPosition = currencyOffset;
				}
				else
				{
					ResetGO(mCollectGlowGO, mScale, "DialogLayer3");
					mCollectGlowGO.transform.localPosition = GetCanvasPosition(mCollectGlowGO.transform.parent.GetComponent<RectTransform>());
				}

				GOTweaker.TriggerAnim( mCollectGlowGO, "Coin_Counter_Glow" );
				GOTweaker.SetActiveInSeconds( mCollectGlowGO, delay + 1.5f, false, 35 );
				if( delay > 0f )
				{
					GOTweaker.SetActiveInSeconds( mCollectGlowGO, delay, true, 35 );
					mCollectGlowGO.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Finds the GoldIcon object once and caches it. A fixed offset from its rect centre is
		/// taken to world space, then to screen space through the main camera, and finally into
		/// rectReference's local space, which is the point returned.
		/// </summary>
		Vector2 GetCanvasPosition(RectTransform rectReference)
		{
			if (Target == null)
			{
				Target = GameObject.Find("GoldIcon");
			}
			RectTransform rect = Target.GetComponent<RectTransform>();

			Vector2 localPoint = new Vector2(rect.rect.center.x - 344.95f, rect.rect.center.y + 398f);

			Vector3 pos1 = rect.TransformPoint(localPoint);// worldSpace

			Vector3 pos2 = RectTransformUtility.WorldToScreenPoint(Camera.main, pos1);

			Vector2 canvasPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectReference, pos2, Camera.main, out canvasPos);

			return canvasPos;
		}


		private void UpdateInternal( float timeDelta )
		{
			UpdateTimers( timeDelta );
		}
		
		/// <summary>
		/// The timer keeps falling below zero with no floor; CreateCollectGlow only checks for
		/// values at or below zero.
		/// </summary>
		private void UpdateTimers( float timeDelta )
		{
			mCollectGlowTimer	-= timeDelta;
		}
	}
}
