/*
 * Plays a fusion popup sequence for the cat passed as the first initialization argument.
 * OnInitialize switches every star animator off and calls CreateMergeAnim. CreateMergeAnim spawns
 * the cat's actor prefab on the silhouette image with scale tweens, and one merge-effect object
 * per boosted star along a horizontal row. A coroutine waits six seconds and then calls
 * TriggerStarAnim, which marks the boosted stars active, animates the last one and closes the
 * popup. OnTerminate stops that coroutine and releases the tweens on the popup and its merge
 * objects.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Spine;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    public class FusionAnimationSequence : UIPopupBase
    {
        protected const string ICON_PATH = "Art/CatSprite(NotAnim)/";
        protected const string SIL_PATH = "Art/CatSil/";
        protected const string UI_CARD_ATTACK_TIMER = "ui_card_crit_attack_time_postfix";

        /// <summary>
        /// OnInitialize sets this from args[0] with an as-cast, and CreateMergeAnim and
        /// TriggerStarAnim read it, so OnInitialize must run first. An argument of another type
        /// leaves it null, and the first cat.Instance access then throws.
        /// </summary>
        private ICatEntry cat;

        /// <summary>
        /// Paired with starAnimators by index; TriggerStarAnim walks this list but only touches
        /// animators that exist at the same index.
        /// </summary>
        [SerializeField]
        protected System.Collections.Generic.List<GameObject> stars;

        [SerializeField]
        protected System.Collections.Generic.List<Animator> starAnimators;

        public Image sil;

        public GameObject mergeAnimPrefab;
        /// <summary>
        /// Kept so OnTerminate can release the tweens on each merge object.
        /// </summary>
        private GameObject[] mMergeAnimGOs;

        private GameObject gObject;

        public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);
            cat = args[0] as ICatEntry;
            for (int i = 0; i < starAnimators.Count; i++)
            {
                starAnimators[i].SetBool("Active", false);
            }
            this.inAnimation = null;
            this.outAnimation = null;
            CreateMergeAnim(cat.Instance.NumberOfBoostedStars);
        }
        private void TriggerOldStarAnim(ICatEntry cat)
        {
            Sprite sprite = Resources.Load(ICON_PATH + cat.Instance.data.fullSpriteID, typeof(Sprite)) as Sprite;
            Sprite sil = Resources.Load(SIL_PATH + cat.Instance.data.silhouetteSpriteID, typeof(Sprite)) as Sprite;

            this.sil.sprite = sil;
        }

        public void TriggerStarAnim()
        {
            for (int i = 0; i < stars.Count; i++)
            {
                if (i < starAnimators.Count && starAnimators[i] != null)
                {
                    // For 3 boosted stars, indices 0 to 2 are set Active and the rest inactive,
                    // and only index 2 gets the Animate trigger and the event. With 0 boosted
                    // stars no index matches, so neither fires.
                    starAnimators[i].SetBool("Active", i < cat.Instance.NumberOfBoostedStars);

                    if (i == (cat.Instance.NumberOfBoostedStars - 1))
                    {
                        KoEvents.DispatchEvent("FUSION_STARS_ANIMATION");
                        starAnimators[i].SetTrigger("Animate");
                    }
                }
            }

            Close();
        }

        public void CreateMergeAnim(int numStars)
        {
            KoEvents.DispatchEvent("FUSION_CAT_ANIMATION", numStars);

            const int depth = 41;
            float dist = 160;

            // do the timings here, build them up, and adjust for easier tweaking
            float shrinkStarBurstDuration = 1.5f;
            // Star objects after the first become visible at appearCatDelay + appearCatDuration,
            // which is 1.5 + 1.0 = 2.5 seconds. The first appears at 1.0 second and starts moving
            // at 1.5.
            float appearCatDelay = shrinkStarBurstDuration;
            float appearCatDuration = 1.0f;
            float formStarsDuration = 0.5f;
            float jumpCatTimer = 6.0f;
            float growScaleDelay = 2.2f;
            float oscillateMagnitude = 0.4f;
            float oscillateFrequency = 3.0f;

            gObject = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(cat.Instance.data.actorID.ToString()), sil.transform.position, Quaternion.identity) as GameObject;

            gObject.transform.localScale = new Vector3(cat.Instance.data.catScale, cat.Instance.data.catScale);
            // Keeping world position leaves the actor on the silhouette image after reparenting.
            gObject.transform.SetParent(this.transform, true);
            GOTweaker tweaker = GOTweaker.ChangeLayerInSeconds(gObject, 0f, "TutorialLayer", 900, depth);
            tweaker.TriggerAnimInSeconds(0f, "Idle", true, null, null, 0f, false, depth);

            // Shrinks the actor to 80% of its scale over the QuickTuner "grow" value (0.35 s by
            // default). StartLater at growScaleDelay (2.2 s) then schedules a 0.8 s grow back to
            // full scale and an x-axis oscillation with magnitude 0.4 and frequency 3.
            GOTweaker.GrowScale(gObject, gObject.transform.localScale, gObject.transform.localScale * 0.8f, QuickTuner.Get<float>("grow", 0.35f), depth).
                      StartLater(growScaleDelay, new GOTweaker.GOTweakerGrowScale(gObject, gObject.transform.localScale * 0.8f, gObject.transform.localScale, 0.8f, depth)).
                      StartLater(growScaleDelay, new GOTweaker.GOTweakerOscillate(gObject, oscillateMagnitude, oscillateFrequency, 4.0f, Vector3.zero, Vector3.right, depth));

            // Each case spaces the stars by multiples of dist around zero, with index 0 nearest
            // the centre. For 3 stars, index 1 gets +160, index 0 gets 0 and index 2 gets -160.
            // Five slots fit the largest case, so numStars must be at most 5.
            Vector3[] position = new Vector3[5];

            switch (numStars)
            {
                case 1:
                    position[0] = new Vector3(-dist * 0f, 0, 0);
                    break;

                case 2:
                    position[0] = new Vector3(-dist * -.5f, 0, 0);
                    position[1] = new Vector3(-dist * .5f, 0, 0);
                    break;

                case 3:
                    position[1] = new Vector3(-dist * -1f, 0, 0);
                    position[0] = new Vector3(-dist * 0f, 0, 0);
                    position[2] = new Vector3(-dist * 1f, 0, 0);
                    break;

                case 4:
                    position[1] = new Vector3(-dist * -1.5f, 0, 0);
                    position[0] = new Vector3(-dist * -.5f, 0, 0);
                    position[2] = new Vector3(-dist * .5f, 0, 0);
                    position[3] = new Vector3(-dist * 1.5f, 0, 0);
                    break;

                case 5:
                    position[3] = new Vector3(-dist * -2f, 0, 0);
                    position[1] = new Vector3(-dist * -1f, 0, 0);
                    position[0] = new Vector3(-dist * 0f, 0, 0);
                    position[2] = new Vector3(-dist * 1f, 0, 0);
                    position[4] = new Vector3(-dist * 2f, 0, 0);
                    break;
            }

            mMergeAnimGOs = new GameObject[numStars];
            for (int i = 0; i < numStars; i++)
            {
                GameObject go = GameObject.Instantiate(mergeAnimPrefab, Vector3.zero, Quaternion.identity) as GameObject;

                go.transform.SetParent(transform, true);
                // Reset to the popup's origin after parenting, so every star moves out from the
                // same point to its slot in position.
                go.transform.localPosition = Vector3.zero;

                GOTweaker tweaker2 = GOTweaker.ChangeLayerInSeconds(go, 0f, "TutorialLayer", 1000, depth);

                // The first object plays the glow burst, then switches to the star animation and
                // starts its move at shrinkStarBurstDuration. The others start the star animation
                // and the move at once but stay inactive until the later delay computed above.
                if(i > 0)
                {
                    tweaker2.TriggerAnimInSeconds(0f, "Merge Animation Star", false, null, null, 0f, false, depth);
                    tweaker2.Move(Vector3.zero, position[i], formStarsDuration, false, true, GOTweaker.MoveStyle.Linear, "fusion", depth);
                    go.SetActive(false);
                    GOTweaker.SetActiveInSeconds(go, appearCatDelay + appearCatDuration, true, depth);
                }
                else
                {
                    tweaker2.TriggerAnimInSeconds(0f, "Merge Animation Glow and FX", false, null, null, 0f, false, depth);
                    tweaker2.TriggerAnimInSeconds(shrinkStarBurstDuration, "Merge Animation Star", false, null, null, 0f, false, depth);
                    tweaker2.StartLater(shrinkStarBurstDuration, new GOTweaker.GOTweakerMove(Vector3.zero, position[i], formStarsDuration, true, GOTweaker.MoveStyle.Linear, "fusion2", depth));
                    go.SetActive(false);
                    GOTweaker.SetActiveInSeconds(go, appearCatDuration, true, depth);
                }

                mMergeAnimGOs[i] = go;
            }

            StartCoroutine(TriggerStarAnimCoroutine(jumpCatTimer));
        }

        public IEnumerator TriggerStarAnimCoroutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            TriggerStarAnim();
        }

        public override void OnTerminate()
        {
            // Stopped first so a pending TriggerStarAnimCoroutine cannot call TriggerStarAnim and
            // Close after teardown.
            StopAllCoroutines();

            GOTweaker.ForgetAbout(gameObject, false);
            if (mMergeAnimGOs != null)
            {
                for (int i = 0; i < mMergeAnimGOs.Length; i++)
                {
                    GOTweaker.ForgetAbout(mMergeAnimGOs[i], false);
                }
                mMergeAnimGOs = null;
            }

            base.OnTerminate();
        }
    }
}
