namespace Swrve.Messaging
{

    /// <summary>
    /// Determines the action of the button in-app. This will specify
    /// what to do when a user clicks the button.
    ///
    /// <li/> <c>Install</c> : set the action of the button to install an application,
    /// using the application URL as the 
    /// <li/> <c>Dismiss</c> : will dismiss the message,
    /// <li/> <c>Custom</c> : the name of the action is specified
    /// on the "Action Type" in the Swrve Portal. This name will be returned to any
    /// registered ICustomButtonListener.
    ///
    /// </summary>
    public enum SwrveActionType
    {
        /// <summary>
        /// For Custom, the action name goes to ISwrveCustomButtonListener. For Install,
        /// ISwrveInstallButtonListener may cancel opening the URL.
        /// </summary>
        Install, Dismiss, Custom
    }
}
