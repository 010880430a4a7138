namespace Swrve.Messaging
{
    /// <summary>
    /// If you add an Install Button Listener, the listener is able to cancel the openning of
    /// the URL. The result of this method determines the next behaviour to execute.
    /// </summary>
    public interface ISwrveInstallButtonListener
    {
        /// <summary>
        /// Receive the install button URL click
        /// </summary>
        /// <param name="gameAppStoreUrl">Game app store URL.</param>
        /// <returns><c>true</c> to open URL, <c>false</c> to cancel URL open</returns>
        bool OnAction(string gameAppStoreUrl);
    }
}
