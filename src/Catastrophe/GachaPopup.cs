/*
 * Runs a popup that first shows a still box, then on cue spawns an opening box and a cat, with
 * star effects. ChangeCompAndApperate must run first: it stores the game that CreateCat later uses
 * to find the cat's name, resets the buttons and places the box. The delayed launch methods start
 * coroutines that dispatch GACHA_OPEN events and create the opening box and the cat, and the cat's
 * arrival shows the okay button. OkayPressed either resets the popup for the player's next box or
 * closes it, and AnimateAndClose destroys the box and cat and hides the stars before the base
 * close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;

using Catastrophe;


namespace Catastrophe
{
	public class GachaPopup : UIPopupBase
	{
		const float					cLifeDurationOfGeneralBox = 3.0f;
		/// <summary>
		/// Localization key for the title; CreateCat fills its "cat" parameter with the translated
		/// cat name.
		/// </summary>
		const string				GET = "inventory_get";

		public UnityEngine.UI.Text	title;
		public GameObject			sprite;
		public GameObject			panel;
		public UnityEngine.UI.Button	gachaButton;
		public UnityEngine.UI.Button	okayButton;
		public UnityEngine.UI.Text	instructions;
		/// <summary>
		/// Its world position is where boxes and new cats spawn, and its local scale multiplies
		/// each box prefab's own scale.
		/// </summary>
		public Transform			boxTransform;
		public Transform			starSpawnPoint;
		/// <summary>
		/// The reveal methods index up to stars[4], so a five-star reveal needs at least five
		/// entries.
		/// </summary>
		public GameObject[]			stars;
		/// <summary>
		/// Current cat instance; CreateCat replaces it, and both ChangeCompAndApperate and
		/// AnimateAndClose destroy it.
		/// </summary>
		GameObject					cat;
		/// <summary>
		/// Each box creation overwrites this, and AnimateAndClose destroys whichever box it holds.
		/// </summary>
		GameObject					mBoxGO;
		IGame						mGame;
		ActorID						mSelectCatID;
		int							mCatStars;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			mGame = null;
		}

		/// <summary>
		/// Resets the popup for one box: it removes the last cat, shows the gacha button and
		/// instructions, hides okay and places a still CatBox01 on the panel. OkayPressed calls it
		/// again with the stored game for each further box.
		/// </summary>
		public void ChangeCompAndApperate(IGame game)
		{
			mGame = game;

			// destroy current cat
			Destroy(cat);
			gachaButton.gameObject.SetActive( true );
			instructions.gameObject.SetActive( true);
			okayButton.gameObject.SetActive( false);
			
			int CHARACTER_SORT_ORDER = 0;
			
			// Add box
			Vector3 orgPos = boxTransform.position;
			string sortingLayerName = CatPosLookup.GetString( ActorPosition.BoxPos );
			mBoxGO = GameObject.Instantiate( CatPrefabLoader.Get.LoadPrefabDirect( PrefabID.CatBox01.ToString() ), orgPos, Quaternion.identity ) as GameObject;
			mBoxGO.transform.SetParent(panel.transform, true);
			// Component-wise product: a prefab scale of (2,2,1) under an anchor scale of
			// (0.5,0.5,1) becomes (1,1,1).
			mBoxGO.transform.localScale = Vector3.Scale( mBoxGO.transform.localScale, boxTransform.localScale );
			UITools.SetSpriteLayer( mBoxGO,  sortingLayerName,  CHARACTER_SORT_ORDER+1);
			// Animators are turned off, so the waiting box does not animate.
			UITools.EnableAnimators( mBoxGO, false );
			
			panel.SetActive( true );
		}

		/// <summary>
		/// Slow 0.7 s reveals. RevealStarN adds star N at the right end of a row centred on
		/// starPos, while the stars already shown slide half a starOffset left. Each step ends
		/// where the next one starts, so calling 1 through 5 in turn builds a row of stars one
		/// starOffset apart; RevealStar3, for example, leaves them at -1, 0 and +1 offsets.
		/// </summary>
		void RevealStar1(float time, Vector3 starPos, Vector3 starOffset)
		{
			// A 0.01 s move snaps the star onto starPos before it grows from 1% to full scale.
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos*1f, 0.01f, false, GOTweaker.MoveStyle.Linear, "star1", 42) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.7f, 42) );
		}
		
		void RevealStar2(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 0.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star2", 43 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + 0.5f *starOffset, starPos + 0.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star2", 43 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one* 0.01f, Vector3.one, 0.7f, 43) );
		}
		
		void RevealStar3(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - 0.5f *starOffset, starPos - 1.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star3", 44 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + 0.5f *starOffset, starPos +  0.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star3", 44 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + 1.0f *starOffset, starPos + 1.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star3", 44 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one* 0.01f, Vector3.one, 0.7f, 44) );
		}
		
		void RevealStar4(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - 1.0f *starOffset, starPos - 1.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star4", 45 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + 0.0f *starOffset, starPos - 0.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star4", 45 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + 1.0f *starOffset, starPos + 0.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star4", 45 ) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos + 1.5f *starOffset, starPos + 1.5f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star4", 45 ) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one* 0.01f, Vector3.one, 0.7f, 45) );
		}
		
		void RevealStar5(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - 1.5f *starOffset, starPos - 2.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star5", 46 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos - 0.5f *starOffset, starPos - 1.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star5", 46 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + 0.5f *starOffset, starPos + 0.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star5", 46 ) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos + 1.5f *starOffset, starPos + 1.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star5", 46 ) );
			GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerMove(starPos + 2.0f *starOffset, starPos + 2.0f *starOffset, 0.7f, false, GOTweaker.MoveStyle.Linear, "star5", 46 ) );
			GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerGrowScale(stars[4], Vector3.one* 0.01f, Vector3.one, 0.7f, 46) );
		}

		// 0.3
		
		void Reveal1Star(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos*1f, 0.01f, false, GOTweaker.MoveStyle.Linear, "star1", 47) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.3f, 47) );
		}
		
		/// <summary>
		/// Fast 0.3 s reveals of N stars at once: every star starts at starPos at 1% scale and fans
		/// out to its slot while it grows. The stars end in the same centred row as the matching
		/// RevealStarN, e.g. four stars at -1.5, -0.5, +0.5 and +1.5 offsets.
		/// </summary>
		void Reveal2Stars(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 0.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star2", 48 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos + 0.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star2", 48 ) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.3f, 48) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one* 0.01f, Vector3.one, 0.3f, 48) );
		}
		
		void Reveal3Stars(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star3", 49 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos +  0.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star3", 49 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star3", 49 ) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.3f, 49) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one* 0.01f, Vector3.one, 0.3f, 49) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one* 0.01f, Vector3.one, 0.3f, 49) );
		}
		
		void Reveal4Stars(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star4", 50 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos - 0.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star4", 50 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + 0.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star4", 50 ) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1.5f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star4", 50 ) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.3f, 50) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one* 0.01f, Vector3.one, 0.3f, 50) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one* 0.01f, Vector3.one, 0.3f, 50) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one* 0.01f, Vector3.one, 0.3f, 50) );
		}
		
		void Reveal5Stars(float time, Vector3 starPos, Vector3 starOffset)
		{
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 2.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star5", 51 ) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star5", 51 ) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + 0.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star5", 51 ) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star5", 51 ) );
			GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerMove(starPos, starPos + 2.0f *starOffset, 0.3f, false, GOTweaker.MoveStyle.Linear, "star5", 51 ) );
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one* 0.01f, Vector3.one, 0.3f, 51) );
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one* 0.01f, Vector3.one, 0.3f, 51) );
			GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one* 0.01f, Vector3.one, 0.3f, 51) );
			GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one* 0.01f, Vector3.one, 0.3f, 51) );
			GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerGrowScale(stars[4], Vector3.one* 0.01f, Vector3.one, 0.3f, 51) );
		}
		
		/// <summary>
		/// Enum.Parse throws ArgumentException for a name that RewardCategory does not define.
		/// CatTier1 to CatTier5 map to 1 to 5 stars, so "CatTier3" gives 3. Any other category
		/// throws, so the -1 start value is never returned.
		/// </summary>
		int CatTierToStars(string rewardStr)
		{
			int starCount = -1;

			RewardCategory rewardCatefgory = (RewardCategory)System.Enum.Parse (typeof(RewardCategory), rewardStr);
			switch(rewardCatefgory)
			{
			case RewardCategory.CatTier1: starCount = 1; break;
			case RewardCategory.CatTier2: starCount = 2; break;
			case RewardCategory.CatTier3: starCount = 3; break;
			case RewardCategory.CatTier4: starCount = 4; break;
			case RewardCategory.CatTier5: starCount = 5; break;
			default:
				throw new System.NotImplementedException( "unknown case "+rewardCatefgory);
			}
			return starCount;
		}

		void LaunchBoxInSeconds(float secondsUntilLaunch, PrefabID boxID, float killDuration, float soundDelay)
		{
			StartCoroutine( LaunchBox( secondsUntilLaunch, boxID, killDuration, soundDelay));
		}

		IEnumerator LaunchBox( float secondsUntilLaunch, PrefabID boxID, float killDuration, float soundDelay)
		{
			// The event below fires soundDelay seconds before the box appears: with 2.0 and 0.5
			// the event comes at 1.5 s and the box at 2.0 s. If soundDelay exceeds
			// secondsUntilLaunch, this wait is negative and the box comes about soundDelay after
			// the call.
			yield return new WaitForSeconds(secondsUntilLaunch-soundDelay);
	
			// The payload is the box ID plus 0; CreateCat sends the same event name with only the
			// star level, so one event name carries two payload shapes.
			KoEvents.DispatchEvent("GACHA_OPEN", new object[] {boxID, 0F});

			yield return new WaitForSeconds(soundDelay); 
			
			LaunchBox(boxID, killDuration); 
		}

		/// <summary>
		/// Creates the opening box at the anchor on sort order 1, moves it to DialogLayer3 order 0
		/// after 0.2 s and destroys it after killDuration. A missing prefab only logs an error and
		/// leaves mBoxGO unchanged.
		/// </summary>
		void LaunchBox(PrefabID boxID, float killDuration)
		{
			Vector3 orgPos = boxTransform.position;
			string sortingLayerName = CatPosLookup.GetString( ActorPosition.BoxPos );

			// Create box
			GameObject boxPrefab = CatPrefabLoader.Get.LoadPrefabDirect( boxID.ToString() );
			if (boxPrefab!=null) {
				mBoxGO = GameObject.Instantiate( boxPrefab, orgPos, Quaternion.identity ) as GameObject;
				mBoxGO.transform.SetParent(panel.transform, true);
				mBoxGO.transform.localScale = Vector3.Scale( mBoxGO.transform.localScale, boxTransform.localScale );
				
				UITools.SetSpriteLayer( mBoxGO,  sortingLayerName,  1);
				
				GOTweaker.ChangeLayerInSeconds( mBoxGO, 0.2f,  "DialogLayer3",  0, 52);

				GOTweaker.DestroyInSeconds( mBoxGO, killDuration);
			} else {
				Debug.LogError(string.Format("PrefabLookup return NULL for {0}", boxID));
			}
		}

		void LaunchCatInSeconds(float secondsUntilLaunch, ActorID catID, int starLevel)
		{
			StartCoroutine( LaunchCat( secondsUntilLaunch, catID, starLevel));
		}

		IEnumerator LaunchCat( float secondsUntilLaunch, ActorID catID, int starLevel)
		{
			yield return new WaitForSeconds(secondsUntilLaunch);
			LaunchCat( catID, starLevel);
		}

		void LaunchCat( ActorID catID, int starLevel )
		{
			CreateCat(catID, 0, starLevel);
		}

		/// <summary>
		/// Fires the star-level event, titles the popup with the cat's translated name, then spawns
		/// the cat at the box anchor under the sprite, tweens it in and sets its scale. mGame must
		/// already be set, because the name comes from its FindTickerInit.
		/// </summary>
		void CreateCat(ActorID catID, int sortingWithinLayer, int starLevel)
		{
			KoEvents.DispatchEvent("GACHA_OPEN", new object[] {starLevel});
		
			TickerInit tickerInit = mGame.FindTickerInit( catID);
			title.text = CatLocalizationManager.Get.Translate(GET, new Dictionary<string, string>{{"cat", CatLocalizationManager.Get.Translate(tickerInit.name)}});
	        
	        Vector3 startCatPos = boxTransform.position;       
	        Vector3 centerPos = sprite.transform.position;

			// Create cat.
			cat = GameObject.Instantiate( CatPrefabLoader.Get.LoadPrefabDirect( catID.ToString() ), startCatPos, Quaternion.identity ) as GameObject;
			cat.transform.SetParent(sprite.transform, true);
			
			// From here both points are local to the sprite: the start is 300 below its origin and
			// the end is the origin itself.
			startCatPos = new Vector3(0, -300, 0F);
			centerPos = Vector3.zero;
			
			// We always start at the same sort order to previous tweens have a chance to make it to land on top
			// of us.
			UITools.SetSpriteLayer( cat,  "DialogLayer1",  sortingWithinLayer);
			
			// After 0.3 s the cat moves to DialogLayer3 and oscillates from startCatPos. The
			// (0,300,0) span is divided by sin 45°, about 0.707, giving an amplitude vector of
			// about (0,424,0).
			GOTweaker.ChangeLayerInSeconds( cat, 0.3f ,  "DialogLayer3", sortingWithinLayer, 53).Oscillate(0.333f, 0.125f, 0.25f, startCatPos, (centerPos - startCatPos) / Mathf.Sin(45.0f * Mathf.Deg2Rad), true, 53 );
	        
	        // Scale is set outright for each cat: 100 for Cat0001, 35 for Cat0002 to Cat0006 and
	        // 30 for any other ID, with z kept at 1.
	        switch(catID)
			{
			case ActorID.Cat0001:
		        cat.transform.localScale = new Vector3(100, 100, 1F);
		        break;
	        case ActorID.Cat0002:
	        case ActorID.Cat0003:
	        case ActorID.Cat0004:
	        case ActorID.Cat0005:
	        case ActorID.Cat0006:
		        cat.transform.localScale = new Vector3(35, 35, 1F);
		        break;
	        default:
		        cat.transform.localScale = new Vector3(30, 30, 1F);
		        break;
		    }

		    // ChangeCompAndApperate hides this button again when the next box is set up.
		    okayButton.gameObject.SetActive( true );
		}

		public void RecoverClose()
		{
			gameObject.SetActive( true);
		}

		/// <summary>
		/// With no gacha boxes left the popup closes; otherwise it resets in place for the next
		/// box, using the stored game.
		/// </summary>
		public void OkayPressed()
		{
	        if (KoSingletonManager<PlayerInfo>.Get.gachaboxes.Count <=0) {
				AnimateAndClose();
			} else {
				// Perpare with new cofiguration
				ChangeCompAndApperate( mGame );			
			}
		}


		/// <summary>
		/// Destroys the current box and cat, clears each star's tweens and hides every star before
		/// the base close, so the next open starts with no stars showing.
		/// </summary>
		public override void AnimateAndClose()
		{
			Destroy(mBoxGO);
			Destroy(cat);
			for( int i = 0; i < stars.Length; ++i)
			{
				GOTweaker.ClearAllTweaks( stars[i], true);
				stars[i].SetActive( false);
			}
			
			base.AnimateAndClose();
		}
	

		public void SetReturnValue( System.Object returnValue)
		{
			// Any non-null value that is not an ICatEntry throws InvalidCastException here. The
			// chosen cat's actor ID and boosted star count are stored and logged.
			ICatEntry catEntry = (ICatEntry)returnValue;
			mSelectCatID = catEntry.Instance.data.actorID;
			mCatStars =  catEntry.NumberOfBoostedStars;
			Debug.Log(string.Format("The user chose {0} with {1} stars", mSelectCatID, mCatStars));
		}
	}
}
