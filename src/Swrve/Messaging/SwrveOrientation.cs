namespace Swrve.Messaging
{
    /// <summary>
    /// User set orientation setting.
    /// </summary>
    public enum SwrveOrientation
    {
        /// <summary>
        /// Both allows either orientation, not a third layout.
        /// </summary>
        Portrait,
        Landscape,
        Both
    }
}
