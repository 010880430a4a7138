/*
 * Each public Initialize first runs the protected Initialize, which records the title, names the
 * GameObject, sets the label and clears the click listeners. It then adds exactly one listener, so
 * initializing the same button again replaces its action instead of stacking a second one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Debugging
{
    /// <summary>
    /// A button of the debugger: its label and the action its click runs.
    /// </summary>
    public class KoDebugButton : KoBaseMonoBehaviour
    {
        #region Types
        public delegate void KoDebugButtonAction();

        /// <summary>
        /// An action that returns the button's new label.
        /// </summary>
        public delegate string KoDebugButtonActionReplaceText();

        public delegate void KoDebugMultiSelectButtonCallback(string option);
        #endregion

        #region Variables
        public Text label;

        [SerializeField]
        protected Button button;

        /// <summary>
        /// Keeps the starting title even after a text-returning action relabels the button.
        /// </summary>
        public string initialTitle;
        #endregion

        #region Public Methods
        public void Initialize(string title, KoDebugButtonAction action)
        {
            Initialize(title);
            button.onClick.AddListener(() =>
            {
                if (action != null)
                {
                    action();
                }
            });
        }

        public void Initialize(string title, KoDebugButtonActionReplaceText action)
        {
            Initialize(title);
            button.onClick.AddListener(() =>
            {
                // A null action or a null returned text leaves the label as it is; any other text
                // replaces it on each click.
                string text = action != null ? action() : null;
                if (text != null)
                {
                    label.text = text;
                }
            });
        }
        #endregion

        #region Protected Methods
        protected void Initialize(string title)
        {
            initialTitle = title;
            gameObject.name = title;
            label.text = title;
            // RemoveAllListeners drops only listeners added from script; listeners set up in the
            // Inspector stay.
            button.onClick.RemoveAllListeners();
        }
        #endregion
    }
}
