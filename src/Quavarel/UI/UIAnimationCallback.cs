namespace Quavarel.UI
{
    /// <summary>
    /// Invoked by a <see cref="UIAnimator"/> when its animation has finished.
    /// </summary>
    public delegate void UIAnimationCallback(UIAnimator animator);
}
