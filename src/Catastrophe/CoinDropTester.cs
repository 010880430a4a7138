/*
 * Provides an on-screen test panel for coin animations. Each row of the sequence table gets a
 * start button that spawns a coin pile from one prefab and keeps it in a matching slot. The row's
 * collect and auto buttons play an ending on that pile, schedule its destruction and free the
 * slot. A further row of buttons plays the standalone glow animations, and all animation and
 * timing goes through GOTweaker calls.
 */
using UnityEngine;

namespace Catastrophe
{
	public class CoinDropTester : MonoBehaviour {
		public GameObject 	coinDropPrefab ;
		
		/// <summary>
		/// One slot per row of coinAnimSeqNames, sized in Awake; a non-null entry means that row's
		/// pile is on screen, and this decides which buttons are enabled.
		/// </summary>
		GameObject[] coinPiles;
		
		/// <summary>
		/// Each row holds three clip names in a fixed order: index 0 starts a pile, index 1 is the
		/// manual collect ending and index 2 the auto collect ending.
		/// </summary>
		string[][] coinAnimSeqNames =
		{
			new string []{	"Coin_Collect_High_Stack_1_Start", 
							"Coin_Collect_High_Stack_1_End", 
							"Coin_Auto_Collect_High_Stack_1_End"
			},
			new string []{	"Coin_Collect_High_Stack_2_Start", 
							"Coin_Collect_High_Stack_2_End", 
							"Coin_Auto_Collect_High_Stack_2_End"
			},
			new string []{	"Coin_Collect_High_Stack_3_Start", 
							"Coin_Collect_High_Stack_3_End", 
							"Coin_Auto_Collect_High_Stack_3_End"
			},
			new string []{	"Coin_Collect_High_Stack_4_Start", 
							"Coin_Collect_High_Stack_4_End", 
							"Coin_Auto_Collect_High_Stack_4_End"
			},
			new string []{	"Coin_Collect_High_Stack_5_Start", 
							"Coin_Collect_High_Stack_5_End", 
							"Coin_Auto_Collect_High_Stack_5_End"
			},
			new string []{	"Coin_Collect_High_Stack_6_Start", 
							"Coin_Collect_High_Stack_6_End", 
							"Coin_Auto_Collect_High_Stack_6_End"
			},
			new string []{	"Coin_Collect_Low_Stack_1_Start", 
							"Coin_Collect_Low_Stack_1_End", 
							"Coin_Auto_Collect_Low_Stack_1_End"
			},
			new string []{	"Coin_Collect_Low_Stack_2_Start", 
							"Coin_Collect_Low_Stack_2_End", 
							"Coin_Auto_Collect_Low_Stack_2_End"
			},
			new string []{	"Coin_Collect_Low_Stack_3_Start", 
							"Coin_Collect_Low_Stack_3_End", 
							"Coin_Auto_Collect_Low_Stack_3_End"
			}, 
			new string []{	"Coin_Collect_Low_Stack_4_Start", 
							"Coin_Collect_Low_Stack_4_End", 
							"Coin_Auto_Collect_Low_Stack_4_End"
			},
		};
		/// <summary>
		/// Index 0 is used for the counter glow after a collect or auto, and index 1 for the extra
		/// effect spawned alongside a new pile.
		/// </summary>
		string[] coinAnimNames =
		{
				"Coin_Counter_Glow",
				"Coin_Explosion_Glow",
		};
		
		void Awake()
		{
			coinPiles = new GameObject [coinAnimSeqNames.Length];
		}
		
		void OnGUI()
		{
			for (int j = 0; j < coinAnimSeqNames.Length; j ++)
			{
				GUILayout.BeginHorizontal();
				
				// The start button is clickable only while the slot is empty, so a row never holds
				// two piles at once.
				GUI.enabled = coinPiles[j] == null;
				if(GUILayout.Button(coinAnimSeqNames[j][0])) 
				{
					GameObject coinDrop = Instantiate(coinDropPrefab , Vector3.zero, Quaternion.identity) as GameObject;
					GOTweaker.TriggerAnim(coinDrop, coinAnimSeqNames[j][0], false, null);
					coinPiles[j] = coinDrop;

					// trigger the second animation
					coinDrop = Instantiate(coinDropPrefab , Vector3.zero, Quaternion.identity) as GameObject;
					// This second instance is not stored in coinPiles; it only plays its glow and
					// is destroyed after one second.
					GOTweaker.TriggerAnim(coinDrop, coinAnimNames[1], false, null);
					GOTweaker.DestroyInSeconds(coinDrop, 1);
				}
				// Collect and auto are enabled only while a pile exists; both clear the slot,
				// which re-enables the start button on the next GUI pass.
				GUI.enabled = coinPiles[j] != null;
				if(GUILayout.Button("collect")) 
				{
					GOTweaker.TriggerAnim(coinPiles[j], coinAnimSeqNames[j][1], false, null);
					GOTweaker.DestroyInSeconds(coinPiles[j], 1);
					// Clearing the slot at once lets a new pile be started while the old one is
					// still playing its ending during the second before it is destroyed.
					coinPiles[j] = null;
					
					GameObject counterAnim = Instantiate(coinDropPrefab , Vector3.zero, Quaternion.identity) as GameObject;
					GOTweaker.TriggerAnim(counterAnim, coinAnimNames[0], false, null);
					GOTweaker.DestroyInSeconds(counterAnim, 1);
					// Here the counter object is switched off straight after this half-second
					// SetActiveInSeconds call is queued, unlike the auto path, which leaves it
					// active from the start.
					GOTweaker.SetActiveInSeconds(counterAnim, (0.5f), true, 64);
					counterAnim.SetActive(false);
				}
				GUI.enabled = coinPiles[j] != null;
				if(GUILayout.Button("auto")) 
				{
					GOTweaker.TriggerAnim(coinPiles[j], coinAnimSeqNames[j][2], false, null);
					GOTweaker.DestroyInSeconds(coinPiles[j], 1);
					coinPiles[j] = null;
					
					GameObject counterAnim = Instantiate(coinDropPrefab , Vector3.zero, Quaternion.identity) as GameObject;
					GOTweaker.TriggerAnim(counterAnim, coinAnimNames[0], false, null);
					GOTweaker.DestroyInSeconds(counterAnim, 1);
				}

				// Resetting enabled here keeps one row's disabled state from carrying into the
				// next row and the glow buttons below.
				GUI.enabled = true;
				
				GUILayout.EndHorizontal();		
			}
			
			// One button per standalone glow clip; each spawns a throwaway instance destroyed
			// after one second and touches no slot.
			for (int j = 0; j < coinAnimNames.Length; j ++)
			{
				if(GUILayout.Button(coinAnimNames[j])) 
				{
					GameObject coinDrop = Instantiate(coinDropPrefab , Vector3.zero, Quaternion.identity) as GameObject;
					GOTweaker.TriggerAnim(coinDrop, coinAnimNames[j], false, null);
					GOTweaker.DestroyInSeconds(coinDrop, 1);
				}
			}
			
		}
	}
}
