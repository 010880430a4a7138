/*
 * A UI entity for panels whose back-button response is chosen by backAction, instead of the
 * close-on-back behaviour of the base entity.
 */
namespace Quavarel.UI
{
    /// <summary>
    /// A convenience class to represent panels.
    /// </summary>
    public class UIPanelBase : UIEntityBase, IUIPanel
    {
        #region Public Variables

        public BackAction backAction;
        #endregion

        public enum BackAction
        {
            Default,
            AnimateAndClose,
            Close,
        }

        protected override void OnBackButtonPressed()
        {
            // Default has no case here, so a panel left at Default stays open when back is
            // pressed.
            switch (backAction)
            {
                case BackAction.AnimateAndClose:
                    AnimateAndClose();
                    break;
                case BackAction.Close:
                    Close();
                    break;
            }
        }
    }
}
