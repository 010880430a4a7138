using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Steps an <see cref="IUIAnimation"/> through its duration, one frame at a time.
    /// </summary>
    public class UIAnimator
    {
        #region Fields
        protected IUIAnimation animation;
        protected UIAnimationCallback callback;
        protected float timeScale;
        protected float time;
        #endregion

        #region Special
        public UIAnimator(IUIAnimation animation, UIAnimationCallback callback, float timeScale = 1.0f, float startTime = 0.0f)
        {
            this.animation = animation;
            this.callback = callback;
            this.timeScale = timeScale;
            time = startTime;
            IsAnimating = animation != null;
        }
        #endregion

        #region Properties
        public bool IsAnimating { get; protected set; }
        #endregion

        #region Methods
        /// <summary>
        /// Advances the animation by the frame's time and applies it. When the end is reached the animation
        /// is applied at its end, the animator stops and the callback is invoked.
        /// </summary>
        public void Step()
        {
            if (!IsAnimating)
                return;

            time += Time.deltaTime * timeScale;

            float t = animation.Duration > 0f ? Mathf.Clamp01(time / animation.Duration) : 1f;
            animation.Animate(t);

            if (t >= 1f)
            {
                IsAnimating = false;

                if (callback != null)
                    callback(this);
            }
        }
        #endregion
    }
}
