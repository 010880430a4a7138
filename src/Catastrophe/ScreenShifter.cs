/*
 * Animates a RectTransform's horizontal offsets between named screen positions, each chosen by an
 * event and interpolated for the screen's aspect ratio. Awake registers one listener per
 * ScreenPosDef. SetPos computes the target and arms a 0.22 s timer, and Update eases the offsets
 * by blending each definition's extent. A separate shrink mode tweens only the right offset, and
 * SetPos(float) tweens localPosition instead. Only the most recently awakened shifter dispatches
 * the start and finish events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;


namespace Catastrophe
{
    [Serializable]
    public class ScreenPosDef
    {
        /// <summary>
        /// Event that selects this position; the x targets are listed for the 4:3, 16:10 and 16:9
        /// aspect ratios.
        /// </summary>
        public string EventName;
        public float Position4_3;
        public float Position16_10;
        public float Position16_9;
        /// <summary>
        /// Scalar that Update blends between definitions to choose which pair of entries to
        /// interpolate.
        /// </summary>
        public float extent;

        [NonSerialized]
        public float position;
    }

    public class ScreenShifter : KoBaseMonoBehaviour, IEventListener
    {
        public const string SCREEN_START_MOVING = "SCREEN_START_MOVING";
        public const string SCREEN_FINISHED_MOVING = "SCREEN_FINISHED_MOVING";
        public List<ScreenPosDef> positions = null;



        /// <summary>
        /// The shifter that awoke last; only it dispatches SCREEN_START_MOVING and
        /// SCREEN_FINISHED_MOVING.
        /// </summary>
        static ScreenShifter _last;
        string mLastPosName = null;

        float mAnimTimer = 0.0f;

        float mEndPos = 0.0f;
        float mStartPos = 0.0f;
        bool mShrinking = false;


        float mStartExtent;
        float mEndExtent;

        ScreenPosDef mOldPosDef;

        /// <summary>
        /// Cleared once GlobalUI exists, so the initial placement runs only once.
        /// </summary>
        bool mPerformInitialPosition = true;

        protected override void Awake()
        {   //register with the controller class
            base.Awake();
            _last = this;

            // Each iteration declares its own posDef, so every listener closure captures its own
            // definition and not the last one. At least three entries are required, because Update
            // reads positions[0] to positions[2].
            for (int i = 0; i < positions.Count; ++i)
            {
                string eventName = positions[i].EventName;
                ScreenPosDef posDef = positions[i];
                KoEvents.RegisterEventListener(eventName, this, (EventParamsInfo epi) => { SetPos(posDef); });
            }

            mOldPosDef = positions[0];

            InitPosition();
        }

        void InitPosition()
        {
            // We have to wait until GlobalUI has awakened because we need to read in the boolean
            if (mPerformInitialPosition && KoSingletonManager<GlobalUI>.GetAsIs != null)
            {
                if (GlobalUI.Get.SmallTickersAlwaysShow)
                {
                    // With small tickers always shown, the layout starts at the second position.
                    SetPos(positions[1]);
                }

                mPerformInitialPosition = false;
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        void SetPos(ScreenPosDef posDef)
        {
            // With small tickers always shown, the first position is ignored.
            if (GlobalUI.Get.SmallTickersAlwaysShow && posDef == positions[0])
            {
                return;
            }

            if (this == _last && !string.IsNullOrEmpty(mLastPosName))
            {
                KoEvents.DispatchEvent(SCREEN_START_MOVING, mLastPosName);
            }

            float rat4_3 = 1.333333333f;
            float rat16_10 = 1.6f;
            float rat16_9 = 1.777777778f;

            // Example: at 1920x1080 the ratio is 1.778, which takes the else branch with ratio 1
            // and yields Position16_9. At 3:2 (1.5) the first branch gives (1.5 - 1.333) / 0.267 =
            // 0.625 of the way from Position4_3 toward Position16_10. Ratios outside 4:3 to 16:9
            // are not clamped, so they extrapolate.
            float realRat = (float)Screen.width / (float)Screen.height;
            float finalPos;

            if (realRat < rat16_10)
            {
                float ratio = (realRat - rat4_3) / (rat16_10 - rat4_3);

                finalPos = posDef.Position4_3 + ratio * (posDef.Position16_10 - posDef.Position4_3);
            }
            else
            {
                float ratio = (realRat - rat16_10) / (rat16_9 - rat16_10);

                finalPos = posDef.Position16_10 + ratio * (posDef.Position16_9 - posDef.Position16_10);
            }

            posDef.position = finalPos;

            // The extent animates from the previous definition's value to the new one, and Update
            // maps it back onto positions.
            mStartExtent = mOldPosDef.extent;
            mEndExtent = posDef.extent;
            float time = 0.22f;

            mAnimTimer = time;
            mShrinking = false;
            mOldPosDef = posDef;

            mLastPosName = posDef.EventName;
        }




        public void Update()
        {
            InitPosition();


            if (mAnimTimer > 0.0f)
            {
                mAnimTimer -= Time.deltaTime;

                if (mAnimTimer <= 0.0f)
                {
                    mAnimTimer = 0.0f;
                }

                float animDuration = 0.22f;

                // Runs from 0 to 1 over 0.22 s; AdjustExtent then applies acceleration and
                // deceleration easing.
                float curRatio = 1.0f - mAnimTimer / animDuration;

                curRatio = GOTweaker.AdjustExtent(curRatio, GOTweaker.MoveStyle.AccAndDec);



                float curMax = mStartExtent + (mEndExtent - mStartExtent) * curRatio;

                if (mShrinking)
                {
                    RectTransform rt = (transform as RectTransform);

                    rt.offsetMax = new Vector2(mStartPos + (mEndPos - mStartPos) * curRatio, rt.offsetMax.y);
                }
                else if (curMax <= positions[1].extent)
                {
                    float ratio = Mathf.Clamp01((curMax - positions[0].extent) / (positions[1].extent - positions[0].extent));

                    float pos0 = positions[0].position;
                    float pos1 = positions[1].position;

                    float max = pos0 + (pos1 - pos0) * ratio;

                    RectTransform rt = (transform as RectTransform);

                    rt.offsetMax = new Vector2(max, rt.offsetMax.y);

                    // Setting the left offset equal to the right offset slides the whole rect; a
                    // zero left offset keeps the left edge fixed and resizes it.
                    float minVal = GlobalUI.Get.SmallTickersAlwaysShow ? 0.0f : max;

                    rt.offsetMin = new Vector2(minVal, rt.offsetMin.y);
                }
                else
                {
                    float ratio = Mathf.Clamp01((curMax - positions[1].extent) / (positions[2].extent - positions[1].extent));

                    float pos0 = positions[1].position;
                    float pos1 = positions[2].position;

                    float max = pos0 + (pos1 - pos0) * ratio;

                    RectTransform rt = (transform as RectTransform);

                    rt.offsetMax = new Vector2(max, rt.offsetMax.y);

                    float minValue = GlobalUI.Get.SmallTickersAlwaysShow ? max - positions[1].position : max;


                    rt.offsetMin = new Vector2(minValue, rt.offsetMin.y);
                }

                // Fires once, because the timer is clamped to exactly 0 and the guard above skips
                // later frames. Shrinks are excluded because SetShrink schedules its own finish
                // event.
                if (!mShrinking && mAnimTimer == 0.0f && this == _last && !string.IsNullOrEmpty(mLastPosName))
                {
                    KoEvents.DispatchEvent(SCREEN_FINISHED_MOVING, mLastPosName);
                }
            }
        }

        /// <summary>
        /// Tweens only offsetMax.x toward posX through Update, with no start event.
        /// </summary>
        public void SetShrink(float posX)
        {
            float time = 0.22f;

            RectTransform rt = (transform as RectTransform);

            mStartPos = rt.offsetMax.x;
            mEndPos = posX;
            mShrinking = true;


            Logger.Info(string.Format("'{0}' shrinking from <b>{1} to {2}</b>", rt.name, mStartPos, mEndPos));


            mAnimTimer = time;

            if (this == _last)
            {
                GOTweaker.PerformActionInSeconds(gameObject, time, 63, (GameObject go) =>
                {
                    KoEvents.DispatchEvent(SCREEN_FINISHED_MOVING, mLastPosName);
                });
            }
        }

        public void SetPos(float posX)
        {
            if (this == _last && !string.IsNullOrEmpty(mLastPosName))
            {
                KoEvents.DispatchEvent(SCREEN_START_MOVING, mLastPosName);
            }

            float time = 0.22f;

            Vector3 startPos = this.transform.localPosition;
            Vector3 endPos = startPos;
            endPos.x = posX;

            // Moves localPosition instead of the offsets, and the finish event is scheduled to
            // match the tween duration.
            GOTweaker.Move(this.gameObject, startPos, endPos, time, true, true, GOTweaker.MoveStyle.AccAndDec, "scroll", 63);

            if (this == _last)
            {
                GOTweaker.PerformActionInSeconds(this.gameObject, time, 63, (GameObject go) =>
                {
                    KoEvents.DispatchEvent(SCREEN_FINISHED_MOVING, mLastPosName);
                }
                );
            }
        }



        public void SetPos(String name)
        {
            // Every definition with a matching name is applied; when names repeat, the last one
            // wins, and an unknown name does nothing.
            for (int i = 0; i < positions.Count; ++i)
            {
                ScreenPosDef posDef = positions[i];

                if (name == posDef.EventName)
                {
                    SetPos(posDef);
                }
            }
        }


        private void OnNudgeLeft(EventParamsInfo epi)
        {
        }

        private void OnNudgeRight(EventParamsInfo epi)
        {
        }
    }
}
