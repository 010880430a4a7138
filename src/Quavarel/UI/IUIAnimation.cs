namespace Quavarel.UI
{
    /// <summary>
    /// An animation of a UI entity over <see cref="Duration"/> seconds, driven by a <see cref="UIAnimator"/>.
    /// </summary>
    public interface IUIAnimation
    {
        float Duration { get; set; }

        IUIEntity Entity { get; set; }

        /// <summary>Applies the animation at the normalized time <paramref name="t"/> (0 to 1).</summary>
        void Animate(float t);
    }
}
