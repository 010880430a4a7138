/*
 * Shows a dog's HP bar and boss timer by spawning a dog view from a stored prefab and passing
 * display updates on to it. A wrapper made by CreateGOWrapper holds the prefab. SetActorPosition
 * instantiates the view when the position leaves OffScreen or Undefined, and SetDogInstance
 * records the view's own DogTimerController so that SetHPInternal and BossTimeRemaining redirect
 * to it. Update on the wrapper eases the drawn HP toward the real HP each frame and pushes each
 * step through that redirect. SetWidgetContainer must be called before DespawnDeath or a move to
 * OffScreen, because both remove the widget from its container.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    public class DogTimerController : MonoBehaviour, IDogUI, IWidgetUI
    {
        /// <summary>
        /// Width in UI units of a full HP bar. The drawn width is the drawn HP divided by max,
        /// multiplied by this.
        /// </summary>
        const float cInnerWidth = 360f;
        const float cTimerBarOffset = 6;
        const float cBarOffset = 300;

        public Image timerBar;
        public Text timerText;
        public Image hpBar;
        public Text hpText;

        /// <summary>
        /// Controller on the spawned view. While it is set, HP and timer display calls go to it
        /// instead of this object's own bar and text references.
        /// </summary>
        private DogTimerController mRedirectToChildController;
        private double mCurrentHP;
        private double mMaxHP;
        /// <summary>
        /// HP value currently drawn. It starts at zero, so the first SetHP animates the bar up from
        /// empty.
        /// </summary>
        private double mLerpedHP;
        private FriendlyNum mHPText;
        private ActorPosition mCurrPos;
        private GameObject mDogInstance;
        private GameObject mDogPrefab;
        IWidgetContainerUI mWidgetContainer;

        public void Awake()
        {
            mHPText = new FriendlyNum(false);
        }

        private void Start()
        {
            // Only a controller whose position was never set falls back to OffScreen. One already
            // placed by SetActorPosition before Start keeps its position and instance.
            if (mCurrPos == ActorPosition.Undefined)
            {
                mCurrPos = ActorPosition.OffScreen;
                mDogInstance = null;
            }
        }

        void Update()
        {
            // There is nothing to animate until a view exists. Spawned child controllers normally
            // have no instance of their own and stop here, which leaves the wrapper to drive them.
            if (mDogInstance == null)
            {
                return;
            }

            // update damaged hp bar with effect
            double diff = mCurrentHP - mLerpedHP;
            // Moves a fraction of the gap each frame, capped at the whole gap. Example: current
            // 50, drawn 100 and deltaTime 0.02 give a factor of 0.4, a diff of -20 and a new drawn
            // value of 80. A frame of 0.05 s or longer jumps straight to 50.
            diff *= Mathf.Clamp01(Time.deltaTime * 20f);
            // Stops updating once the remaining gap is within 0.01, so the bar settles instead of
            // resizing forever.
            if (Math.Abs(diff) > 0.01f)
            {
                mLerpedHP += diff;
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

        public Vector2 FlatPosition
        {
            get { return transform.position; }
        }

        public void SetActorPosition(ActorPosition value, bool force)
        {
            // force reapplies the same position. A forced call made while already on screen spawns
            // nothing and only rewrites mCurrPos.
            if (value != mCurrPos || force)
            {
                // Only a move out of OffScreen or Undefined spawns a view. Moves between on-screen
                // positions just record the new value.
                if (mCurrPos == ActorPosition.OffScreen || mCurrPos == ActorPosition.Undefined)
                {
                    IDogUI dogUI;
                    
                    // Create the dog and deposit it where it belongs.
                    Transform initTrans = CatPosLookup.GetObj(value);
                    GameObject dogView = UIPopulator.AddAtPosition<IDogUI, DogTimerController>(mDogPrefab, transform, initTrans.position, false, out dogUI);
                    // The marker's scale is multiplied by the instance's own y scale, and the
                    // marker's name string selects the sprite sorting layer.
                    SetDogInstance(dogView, initTrans.localScale * dogView.transform.localScale.y, CatPosLookup.GetString(value));

                    // Lifts the view 300 local units above the marker.
                    dogView.transform.localPosition += new Vector3(0f, cBarOffset, 0f);

                    // Grows the view from 10% to full scale over 0.9.
                    GOTweaker.GrowScale(dogView, dogView.transform.localScale * 0.1f, dogView.transform.localScale, 0.9f); 
                }
                else if (value == ActorPosition.OffScreen)
                {
                    RemoveFromContainer();
                    // Clearing the instance also clears the redirect, so later HP and timer calls
                    // fall back to this object's own bar references.
                    SetDogInstance(null, Vector3.zero, "DogLayer1");
                }

                mCurrPos = value;
            }

        }

        public ActorPosition ActorPos
        {
            get
            {
                return mCurrPos;
            }
            set
            {
                SetActorPosition(value, false);
            }
        }

        public bool Show { get; set; }

        public void SetDogInstance(GameObject go, Vector3 localScale, string sortingLayerName)
        {
            if (go != null)
            {
                mDogInstance = go;
                int sortingWithinLayer = 0;
                UITools.SetSpriteLayer(mDogInstance, sortingLayerName, sortingWithinLayer);
                mDogInstance.transform.localScale = localScale;
                // Passing true keeps the world position given by AddAtPosition while the parent
                // changes.
                mDogInstance.transform.SetParent(gameObject.transform, true);
                mRedirectToChildController = mDogInstance.GetComponent<DogTimerController>();
            }
            else
            {
                mDogInstance = null;
                mRedirectToChildController = null;
            }
        }

        public static GameObject CreateGOWrapper(string wrapperName, GameObject blockPrefab, Transform parentTransform,
                                        int containerIndex, UIPopulator uiPopulator)
        {
            GameObject wrapperGO = new GameObject();
            wrapperGO.name = wrapperName;
            wrapperGO.transform.SetParent(parentTransform, false);
            wrapperGO.transform.localPosition = Vector3.zero;
            wrapperGO.transform.localScale = Vector3.one;

            DogTimerController dogController = wrapperGO.AddComponent<DogTimerController>();
            dogController.mDogPrefab = blockPrefab;

            return wrapperGO;
        }

        public void SetHP(double current, double max)
        {
            mCurrentHP = current;
            mMaxHP = max;
            // Caps the drawn value when max drops, so the bar never starts wider than full. A rise
            // in current is then eased in by Update from the old drawn value.
            mLerpedHP = Math.Min(mLerpedHP, max);
            SetHPInternal(mLerpedHP, mCurrentHP, max);
        }

        // this handles the lerping of the hp bar smoothly
        void SetHPInternal(double lerpedHP, double currentHP, double max)
        {
            if (mRedirectToChildController != null)
            {
                mRedirectToChildController.SetHPInternal(lerpedHP, currentHP, max);
                return;
            }

            if (hpText == null)
            {
                Debug.LogError(gameObject.name + " has a null hpText");
                return;
            }
            
            mMaxHP = max;
            // The label shows max HP, not current HP. It is rebuilt only when the formatter
            // reports that the value is not cached.
            if (!mHPText.IsCached(mMaxHP))
            {
                hpText.text = mHPText.CreateString(mMaxHP) + " HP";
            }

            // Example: a drawn value of 250 with a max of 1000 gives 250 * 360 / 1000 = 90 units.
            double size = lerpedHP * cInnerWidth / max;

            hpBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)size);
        }

        public HPBarMode HPMode
        {
            set
            {
                // Hides the whole widget, children included, in every mode other than Battle.
                gameObject.SetActive(value == HPBarMode.Battle);
            }
        }

        public float BossTimeRemaining
        {
            get
            {
                return 0;
            }

            set
            {
                if (mRedirectToChildController != null)
                {
                    mRedirectToChildController.BossTimeRemaining = value;
                    return;
                }

                // Example: 15 gives the text "15.0 seconds" and a width of 15 * 360 / 30 = 180.
                // Values above 30 draw wider than the HP bar's full width.
                timerText.text = string.Format("{0:0.0} seconds", value);

                const float barSize = 360f; // Same as hp bar width
                const float barMax = 30f;   // Max in game for boss life time
                float size = value * barSize / barMax;

                timerBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            }
        }

        public ActorID ActorID { get; set; }

        public void RemoveFromContainer()
        {
            // Requires SetWidgetContainer to have been called first.
            mWidgetContainer.Remove(this);
        }

        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
        {
            mWidgetContainer = widgetContainer;
        }

        public void PerformAction(ActionID action, ITriggerDamage damageTrigger)
        {
        }

        public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
        {
        }
    }
}
