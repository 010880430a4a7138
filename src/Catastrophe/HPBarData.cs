/*
 * Tracks one health bar's displayed state and drives its image and visibility. SetIndividualHP
 * records a new HP value and keeps the bar shown for a set time. For the ChunkOff style it also
 * spawns a falling chunk sized to the HP lost. Update must be called each frame to count that time
 * down, show or hide the bar, and ease the Slide display toward the current HP.
 */
using UnityEngine;

using Quavarel.Utils;
using Quavarel.Managers;

using Catastrophe;


namespace Catastrophe
{
	public class HPBarData 
	{
		public double mCurrentHP = 1.0;
		public double mMaxHP     = 1.0;
		public double mLerpedHP  = 1.0;
		public float  mShowBarTimer = 0;
		/// <summary>
		/// Starts true, so the first hide request fades the bar out.
		/// </summary>
		public bool	  mVisible = true;
	
		public void Update(float deltaTime, UnityEngine.UI.Image hpBar, Transform hpBarRoot, bool worldTransitioning)
		{
			mShowBarTimer = Mathf.Max(0, mShowBarTimer - deltaTime);
			ShowHPBar( mShowBarTimer > 0 && !(worldTransitioning), hpBarRoot);
	
			double diffHP = ( mCurrentHP - mLerpedHP );
			// The share of the gap uses Time.deltaTime, not the argument: at 0.016 s it is 0.32,
			// so a displayed 100 moving toward 50 becomes 84. Steps of 0.01 or less are skipped,
			// so a small gap can remain.
			diffHP *= Mathf.Clamp01( Time.deltaTime * 20.0f);
			if ( System.Math.Abs( diffHP ) > 0.01f ) {
				mLerpedHP += diffHP;
				SetIndividualHPInternal( hpBar, this, mLerpedHP, mCurrentHP, mMaxHP, HPAnimStyle.Slide );
			}
		}

		public void SetIndividualHP(GOPool hpChunkPool, UnityEngine.UI.Image hpBar, Transform hpParent, double current, double max, HPAnimStyle animStyle, float hideWaitDuration)
		{
			if (double.IsInfinity( current) || double.IsNaN( current) || double.IsNegativeInfinity( current) || double.IsPositiveInfinity(current))
			{
				KoLogger.LogError( "HP is NaN");
			}

			// Only HP of at least 1 arms the timer; 0.7 floors to 0 and leaves the timer as it
			// was.
			bool bShowHPBar =   Mathf.Floor( (float)current ) > 0;
			if (bShowHPBar) {
				mShowBarTimer = hideWaitDuration;
			}
	
			// Slide keeps the old displayed value, capped at the new max, so that Update animates
			// from it; other styles jump straight to the new HP.
			if ( animStyle == HPAnimStyle.Slide )
				mLerpedHP = System.Math.Min( mLerpedHP, max );
			else
				mLerpedHP = current;
	
			// This is positive when HP dropped. Any chunk is sized against the old max, because
			// mMaxHP is only updated afterwards.
			double diffHP = mCurrentHP - current;
			
			mCurrentHP = current;
	
			if ( diffHP > 0 && animStyle == HPAnimStyle.ChunkOff)
				CreateIndividualHPChunk( hpChunkPool, hpParent, (float)mCurrentHP, (float)diffHP, mMaxHP );
			
			mMaxHP = max;
			
			SetIndividualHPInternal(  hpBar, this,  mLerpedHP, mCurrentHP, mMaxHP, animStyle);
		}
	
		public static void SetIndividualHPInternal(UnityEngine.UI.Image hpBar, HPBarData hpBarData, double lerpedHP, double currentHP, double max, HPAnimStyle animStyle)
		{
			if (hpBar == null)
			{
				Debug.LogError( "hpBar is NULL");
				return;
			}

			hpBarData.mMaxHP = System.Math.Ceiling(max);
	
			double finalHP = ( animStyle == HPAnimStyle.Slide ? lerpedHP : currentHP );
	
			// Width is the HP fraction, so 30 of a max of 100 gives 0.3; a max of zero or less
			// gives zero width instead of a division by zero.
			if (hpBarData.mMaxHP > 0.0) {
				hpBar.transform.localScale = new Vector3((float)( finalHP / hpBarData.mMaxHP), 1f, 1f);
			} else {
				hpBar.transform.localScale = new Vector3( 0.0f, 1f, 1f);
			}
		}
	
		public static void CreateIndividualHPChunk(GOPool chunkPool, Transform hpParent, double currentHP, double amountReduced, double max)
		{
			bool created = false;
			GameObject chunkGO = chunkPool.Create( out created );
			
			float createParentWidth = hpParent.GetRectWidth();
			float yOffset = 9F;
			// Lost share of the parent width: losing 20 of 100 on a parent 200 wide gives a chunk
			// 40 wide.
			double cWidth = (amountReduced * createParentWidth / max);
			float cHeight = 18F;
			
			((RectTransform)chunkGO.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)cWidth); 
			((RectTransform)chunkGO.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cHeight);
					
			uint CHUNK_ID = 4;

			if (created) {
				GOTweaker.ClearAllTweaks( chunkGO, true );
				chunkGO.transform.SetParent( hpParent, true);
				chunkGO.transform.localRotation = Quaternion.identity;
			} else {
				chunkGO.transform.SetParent( hpParent, true);
				chunkGO.transform.localScale = Vector3.one;
			}

			// Position
			Vector3 startPos = new Vector3((float)(currentHP * createParentWidth / max) - (createParentWidth - (float)cWidth) * 0.5f, yOffset + cHeight * -0.5f, 0f);
			// With current 50, max 100, width 200 and a chunk of 40, startPos.x is 100 - 80 = 20.
			// On a bar centred on the parent origin, that puts the chunk's left edge at the new HP
			// end. startPos.y is 9 - 9 = 0.
			float KILL_DURATION = 1.0f;
			float JUMP_VELOCITY = 40.0f;
			Color originalColour = Color.yellow;
			
			// Over one second the chunk drifts 40 right and 40 down while oscillating upward. It
			// fades from red back to yellow in the first quarter and turns by a random angle of up
			// to 10° either way. It fades to transparent over the second half and moves to
			// DialogLayer3 at once.
			GOTweaker tweaker = ( 
				GOTweaker.Move( chunkGO,   startPos,  startPos + ((Vector3.right + Vector3.down) * JUMP_VELOCITY),  KILL_DURATION, true, true, GOTweaker.MoveStyle.Linear, "chunk", 54)
				.Oscillate( KILL_DURATION, 0.0f, 0.5f,  Vector3.zero, Vector3.up * JUMP_VELOCITY, true, 54)
				.LerpColour( KILL_DURATION * 0.25f, Color.red, originalColour, GOTweaker.ColorSetterMode.ColorOnly, CHUNK_ID, 54)
				.ZRotate( KILL_DURATION, 0.0f,  Random.Range( -10.0f, +10.0f ), true, 54)
				.StartLater( KILL_DURATION*0.5f, new GOTweaker.GOTweakerLerpColour( chunkGO, KILL_DURATION*0.5f, originalColour,  new Color(1,1,1,0), GOTweaker.ColorSetterMode.ColorAndAlpha, CHUNK_ID, 54))
				.ChangeLayerInSeconds( 0, "DialogLayer3", 0, 54));
			
			if ( created ) {
				tweaker.StartLater(1.0f / 60.0f, new GOTweaker.GOTweakerLerpColour( chunkGO,  1f / 60f,  Color.red, Color.red, GOTweaker.ColorSetterMode.ColorAndAlpha, CHUNK_ID, 54));
			}
			 
			chunkPool.RecycleInSeconds( chunkGO, KILL_DURATION, 80);
		}

		public void ShowHPBar(bool enable, Transform hpBarRoot)
		{
			// Acts only when visibility changes. Showing also needs a current quest instance;
			// without one, a show request takes the hide path yet still sets mVisible to true.
			if (enable != mVisible) {
				GameObject hpBarGO = hpBarRoot.GetChild(0).gameObject;
				if (enable && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null) {
					hpBarGO.SetActive( enable);
					GOTweaker.ClearAllTweaks( hpBarGO, true)
							.LerpColour( 0.25f,  new Color(1,1,1,0), Color.white, GOTweaker.ColorSetterMode.AlphaOnly, 4, 55)
							.GrowScale( (Vector3.one * 0.8f), Vector3.one, 0.9F, 55);
				} else {
					GOTweaker.LerpColour( hpBarGO, 0.50f,  Color.white, new Color(1,1,1,0), GOTweaker.ColorSetterMode.AlphaOnly, 4, 55);
					GOTweaker.SetActiveInSeconds( hpBarGO, 0.50f, false, 55);
				}
				mVisible = enable;
			}
		}
	}
}
