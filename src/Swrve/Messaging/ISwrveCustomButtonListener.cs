namespace Swrve.Messaging
{

    /// <summary>
    /// If you add a Custom Button Listener to your message Controller, when the
    /// user* clicks the custom button, this function will be called. Use this functionality
    /// for quick and dirty features created in the Portal as you can act upon the
    /// Action String in your game code directly.
    /// </summary>
    public interface ISwrveCustomButtonListener
    {
        /// <summary>
        /// Receive the Custom Action String.
        /// </summary>
        /// <param name="customAction">Custom action.</param>
        void OnAction(string customAction);
    }

}
