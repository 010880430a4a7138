/*
 * Shows an HP bar for an enemy through the same interfaces as the enemy controller, with most
 * combat members left empty. CreateGOWrapper builds a wrapper that holds the bar prefab. The first
 * position change onto the screen spawns that prefab above the point, and moving off screen drops
 * it. HP values arrive at the wrapper, whose Update eases a displayed value toward the real one.
 * Drawing is forwarded to the DogHPController on the spawned instance, which owns the Image and
 * Text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using System.Text;


namespace Catastrophe
{
	public class DogHPController : MonoBehaviour, IDogUI, IWidgetUI
	{
		public const string cAttack1 = "Attack";


		public Image hpBar;
		public Text hpText;
		/// <summary>
		/// Bar width in UI units at full HP.
		/// </summary>
		private const int cInnerWidth = 394;
		/// <summary>
		/// Vertical offset that raises the spawned bar above the position's point.
		/// </summary>
		private const float cBarOffset = 280f;


        private DogHPController mRedirectToChildController;

		private double mCurrentHP;
		private double mMaxHP;
		private double mLerpedHP;
		FriendlyNum mHPText;

		ActorPosition mCurrPos;

		private GameObject mDogInstance;
		private GameObject mDogPrefab;

		IWidgetContainerUI mWidgetContainer;

        public void Awake()
        {
			// Starting at MaxValue lets the first SetHP clamp the eased value to max, so the bar
			// starts full and drains.
			mLerpedHP = float.MaxValue;
			mHPText = new FriendlyNum(false);
        }

        void Start()
		{
			if (mCurrPos == 0)
			{
				mCurrPos = ActorPosition.OffScreen;
				mDogInstance = null;
			}

		}

		void Update()
		{
			// On the spawned child this field stays null, so only the wrapper runs the easing.
			if (mDogInstance == null)
			{
				return;
			}

			double delta = mCurrentHP - mLerpedHP;
			// Each frame closes the fraction min(1, deltaTime × 20) of the gap. Example: at 60 fps
			// that is a third, so a gap of 300 HP shrinks by 100 per frame until it is within
			// 0.01.
			delta *= Mathf.Clamp01(Time.deltaTime * 20f);
			if (System.Math.Abs(delta) > 0.01f)
			{
				mLerpedHP += delta;
				SetHPInternal(mLerpedHP, mCurrentHP, mMaxHP);
			}
		}

		public void Attack()
		{
            TriggerAttack1();
		}

		public void Recoil(DogController.RecoilType recoilType, bool backgroundFX)
		{
		}

		public void TriggerAttack1()
		{
		}




		public void DespawnDeath()
		{
            RemoveFromContainer();
		}



		public IEnumerator TurnOnDog()
		{	
			Debug.Log("Turning on dog in 0.5 seconds");
			yield return new WaitForSeconds(0.5f);
		}

		public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
		{
			mWidgetContainer = widgetContainer;
		}

		public void RemoveFromContainer()
		{
			// There is no null check, so this needs SetWidgetContainer to have run first.
			mWidgetContainer.Remove(this);
		}


		public Vector2 FlatPosition
		{
			get
			{
				return transform.position;
			}
		}
		/// <summary>
		/// Only appearing and leaving are handled; moves between on-screen positions just record
		/// the value. A missing point makes newTrans null and the spawn throws. Leaving clears the
		/// instance, so the next appearance spawns a new one.
		/// </summary>
		public void SetActorPosition(ActorPosition value, bool force)
		{
			if (value == mCurrPos && !force)
			{
				return;	// no change
			}

			if (mCurrPos == ActorPosition.OffScreen || mCurrPos == 0)
			{
				// if current is off screen, we need to create the instance
				IDogUI __unusedInterface = null;

				Transform newTrans = CatPosLookup.GetObj(value);
				GameObject go = UIPopulator.AddAtPosition<IDogUI, DogHPController>(mDogPrefab, transform, newTrans.position, false, out __unusedInterface);

				int sortingOrder = 0;
				string sortingLayerName = CatPosLookup.GetString(value);


				// The spawned bar takes the point's local scale times its own y scale.
				SetDogInstance(go, newTrans.localScale * go.transform.localScale.y, sortingLayerName, sortingOrder);

				go.transform.localPosition = go.transform.localPosition + new Vector3(0, cBarOffset, 0);

				GOTweaker.GrowScale(go, go.transform.localScale * 0.1f, go.transform.localScale, 0.9f, 21);

			}	
			else if (value == ActorPosition.OffScreen)
			{
				// off screen, so we're gone
				RemoveFromContainer();
				SetDogInstance(null, Vector3.zero, "Layer02", 0);
			}
			mCurrPos = value;

		}
		public ActorPosition ActorPos { get { return mCurrPos; } set { SetActorPosition(value, false); } }
		public bool Show { get; set; }


		public void SetDogInstance(GameObject go, Vector3 localScale, string sortingLayerName, int sortingWithinLayer)
		{
			if (go != null)
			{
				mDogInstance = go;

				UITools.SetSpriteLayer(mDogInstance, sortingLayerName, sortingWithinLayer);


				Vector3 temp = localScale;

				mDogInstance.transform.localScale = temp;


				mDogInstance.transform.SetParent(gameObject.transform, true);

                mRedirectToChildController = mDogInstance.GetComponent<DogHPController>();
			}
			else
			{
				mDogInstance = null;
                mRedirectToChildController = null;
			}

		}

		public static GameObject CreateGOWrapper(string wrapperName, GameObject blockPrefab, Transform parentTransform, int containerIndex, UIPopulator uiPopulator)
		{	
			GameObject dogWrapper = new GameObject();
			dogWrapper.name = wrapperName;

			dogWrapper.transform.SetParent(parentTransform, false);
			dogWrapper.transform.localPosition = Vector3.zero;
			dogWrapper.transform.localScale = Vector3.one;
			DogHPController dogLogic = dogWrapper.AddComponent<DogHPController>();
            dogLogic.mDogPrefab = blockPrefab;

			return dogWrapper;
		}


        public void SetHP(double current, double max)
        {
			mCurrentHP = current;
			mMaxHP = max;


            // Clamping keeps the eased value from staying above a lowered max, so the bar never
            // draws past full.
            mLerpedHP = System.Math.Min(mLerpedHP, max);

            SetHPInternal(mLerpedHP, mCurrentHP, max);
        }

        private void SetHPInternal(double lerpedHP, double currentHP, double max)
        {
            // The wrapper has no bar or text of its own, so drawing goes to the controller on the
            // spawned instance.
            if (mRedirectToChildController != null)
            {
                mRedirectToChildController.SetHPInternal(lerpedHP, currentHP, max);
                return;
            }

            if (hpText == null)
            {
                Debug.LogError(base.gameObject.name + " has a null hpText");
                return;
            }

			mMaxHP = max;

            // The text shows max HP, not current HP, and is rebuilt only when mHPText does not
            // report the value as cached.
            if (!mHPText.IsCached(mMaxHP))
            {
                hpText.text = mHPText.CreateString(mMaxHP) + " HP";
            }


			// Width is in proportion to the eased HP. Example: 500 of 1000 HP gives 197 of the 394
			// units.
			double delta = lerpedHP * cInnerWidth / max;

			hpBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)delta);
        }
   
        public HPBarMode HPMode
        {
            // Write-only: the whole bar object is hidden for any mode other than Normal.
            set { this.gameObject.SetActive(value == HPBarMode.Normal); }
        }

		public float BossTimeRemaining { get; set; }

		public ActorID ActorID { get; set; }

		public void PerformAction(ActionID action, ITriggerDamage damageTrigger)
		{
		}
		public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
		{
		}
	}
}
