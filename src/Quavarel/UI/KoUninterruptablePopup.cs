namespace Quavarel.UI
{
    /// <summary>
    /// This popup cannot be interrupted by pressing the BACK button. User must select choice.
    /// </summary>
    public class KoUninterruptablePopup : UIPopupBase
    {
        /// <summary>
        /// Replaces the default AnimateAndClose, so a back press has no effect and the popup closes
        /// only through its own choices.
        /// </summary>
        protected override void OnBackButtonPressed()
        {
            // Intentionally left blank.
        }
    }
}
