/*
 * Scrolls a vertical ScrollRect so that a given ticker row comes into view, triggered by the
 * BRING_TICKER_INTO_VIEW event or a direct call. BringTickerIntoView records the start position
 * and computes a target normalized position, and it sets mAnimTimer only when the ticker lies
 * outside the visible band. Update then eases from start to target over mAnimDuration.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

namespace Catastrophe
{
    public class TickerList : KoBaseMonoBehaviour, IEventListener
    {
        public const string BRING_TICKER_INTO_VIEW = "BRING_TICKER_INTO_VIEW";

        public GameObject ScrollListGO;

        /// <summary>
        /// The normalized vertical position is 1 at the top and 0 at the bottom, so ticker index 0
        /// maps to 1.
        /// </summary>
        private ScrollRect mScrollRect;

        private float mStartExtent;
        private float mEndExtent;
        private float mAnimTimer;
        private float mAnimDuration;

        protected override void Awake()
        {
            base.Awake();
            KoEvents.RegisterEventListener(BRING_TICKER_INTO_VIEW, this, OnBringTickerIntoView);
            mScrollRect = ScrollListGO.GetComponent<ScrollRect>();

            mAnimTimer = 0f;
            mAnimDuration = 0.25f;
        }

        public void OnBringTickerIntoView(EventParamsInfo epi)
        {
            // Reads parameter 0 as the ticker index and falls back to 0.
            int tickerIndex = epi.GetParameter<int>(0, 0);
            BringTickerIntoView(tickerIndex);

        }

        public void BringTickerIntoView(int tickerIndex)
        {
            mStartExtent = mScrollRect.verticalNormalizedPosition;

            float visibleTickers = CalcVisibleTickers();
            // This is the normalized scroll span of one ticker. With 6 visible tickers it is 1/17
            // ≈ 0.0588, and extentBump is ≈ 0.0147.
            float tickerExtent = 1f / (23f - visibleTickers);
            float extentBump = tickerExtent * 0.25f;

            float curBottom = mStartExtent;
            // Lowest normalized position still visible. From the top (1.0) with 6 visible it is 1
            // − 5/17 ≈ 0.706.
            float visibleExtent = curBottom - (visibleTickers - 1) * tickerExtent;

            float goalTickerExtent = 1f - tickerIndex * tickerExtent;
            // A ticker above the view is scrolled to just past its top. A ticker below the view is
            // placed at the bottom of the visible band. Example: index 10 gives a goal of ≈ 0.412,
            // which is below 0.706, so the target is 0.412 + 0.294 − 0.044 ≈ 0.662.
            if (goalTickerExtent > curBottom)
            {
                mEndExtent = goalTickerExtent + 3 * extentBump;
                mAnimTimer = mAnimDuration;
            }
            else if (goalTickerExtent < visibleExtent)
            {
                if (tickerIndex < 23)
                {
                    extentBump *= 3;
                }
                mEndExtent = goalTickerExtent + (visibleTickers - 1) * tickerExtent - extentBump;
                mAnimTimer = mAnimDuration;
            }

            mEndExtent = Mathf.Clamp01(mEndExtent);
        }

        private float CalcVisibleTickers()
        {
            // 5.5 is also the fallback for aspects the switch does not list.
            float tickCount = 5.5f;
            AspectRatio aspect = AspectRatioMover.CalcClosestAspect(0f);
            switch(aspect)
            {
                case AspectRatio.Landscape_16_10:
                case AspectRatio.Landscape_4_3:
                    tickCount = 6f;
                    break;

                case AspectRatio.Landscape_16_9:
                    tickCount = 5.5f;
                    break;

                default:
                    break;
            }
            return tickCount;
        }

        private void Update()
        {
            if (mAnimTimer > 0f)
            {
                mAnimTimer -= Time.deltaTime;
                // t runs from 0 to 1 as the timer drains and is then reshaped by AccAndDec easing
                // before interpolating.
                float t = Mathf.Clamp01(1f - mAnimTimer / mAnimDuration);
                t = GOTweaker.AdjustExtent(t, GOTweaker.MoveStyle.AccAndDec);
                float currentExtent = mStartExtent + (mEndExtent - mStartExtent) * t;
                mScrollRect.verticalNormalizedPosition = currentExtent;
            }
        }
    }
}
