namespace Swrve.Messaging
{
    /// <summary>
    /// The interface for handling messages that have been shown.
    /// </summary>
    public interface ISwrveMessageListener
    {
        /// <summary>
        /// Called by the class calling the .ShowMessage() method, so in case of
        /// using the MessageCenterController it will be called right after showing
        /// the message and the UI of the message is being painted.
        /// </summary>
        /// <param name="format">The Swrve Message Format</param>
        void OnShow(SwrveMessageFormat format);

        /// <summary>
        /// If using Message Center, this function will be called before showing
        /// the message and letting the developer prepare the seen action
        /// before the UI of the message is painted.
        /// If not using Message Center, this function is called when the message
        /// is about to start animating its view.
        /// </summary>
        /// <param name="format">The Swrve Message Format</param>
        void OnShowing(SwrveMessageFormat format);

        /// <summary>
        /// Called by the class calling the .ShowMessage() method, so in case of
        /// using the MessageCenterController it will be called once the whole message UI has
        /// been removed and just before pausing the unity timeScale back to 1.
        /// </summary>
        /// <param name="format">Format.</param>
        void OnDismiss(SwrveMessageFormat format);
    }
}
