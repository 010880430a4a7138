using Quavarel.Managers;
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Makes the default animations of UI entities: popups fall onto the screen from an edge and fall off it.
    /// </summary>
    public class UIAnimationLab : KoSingletonManager<UIAnimationLab>
    {
        public enum Anchor
        {
            Top,
            Bottom,
        }

        #region Inspector Variables
        [SerializeField]
        protected float fallDuration = 0.25f;
        #endregion

        #region Methods
        /// <summary>
        /// The entity moves from beyond the <paramref name="anchor"/> edge of the screen to where it stands.
        /// </summary>
        public IUIAnimation FallIn(Anchor anchor, UIEntityBase entity)
        {
            return new FallAnimation(entity, fallDuration, Offset(anchor), Vector3.zero);
        }

        /// <summary>
        /// The entity moves from where it stands to beyond the <paramref name="anchor"/> edge of the screen.
        /// </summary>
        public IUIAnimation FallOut(Anchor anchor, UIEntityBase entity)
        {
            return new FallAnimation(entity, fallDuration, Vector3.zero, Offset(anchor));
        }

        protected static Vector3 Offset(Anchor anchor)
        {
            return new Vector3(0f, anchor == Anchor.Top ? Screen.height : -Screen.height, 0f);
        }
        #endregion

        #region Types
        protected class FallAnimation : IUIAnimation
        {
            private readonly Transform target;
            private readonly Vector3 restPosition;
            private readonly Vector3 startOffset;
            private readonly Vector3 endOffset;

            public FallAnimation(UIEntityBase entity, float duration, Vector3 startOffset, Vector3 endOffset)
            {
                Entity = entity;
                Duration = duration;
                target = entity.transform;
                restPosition = target.localPosition;
                this.startOffset = startOffset;
                this.endOffset = endOffset;
            }

            public float Duration { get; set; }

            public IUIEntity Entity { get; set; }

            public void Animate(float t)
            {
                if (target != null)
                {
                    // Ease out: fast at first, settling at the end.
                    float eased = 1f - (1f - t) * (1f - t);
                    target.localPosition = restPosition + Vector3.Lerp(startOffset, endOffset, eased);
                }
            }
        }
        #endregion
    }
}
