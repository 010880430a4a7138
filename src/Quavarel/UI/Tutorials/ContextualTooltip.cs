/*
 * Shows a translated string in a Text label, passing the owner's replacement dictionary to the
 * localization manager's Translate call. Assigning replacements refreshes the label at once.
 */
using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI.Tutorials
{
    /// <summary>
    /// A tooltip whose text is translated with replacements that its owner sets (for example where a value comes from).
    /// </summary>
    public class ContextualTooltip : KoBaseMonoBehaviour
    {
        #region Inspector Variables
        [SerializeField]
        protected string localizationID;

        [SerializeField]
        protected Text label;
        #endregion

        #region Fields
        /// <summary>
        /// Never null: the setter swaps a null assignment for an empty dictionary.
        /// </summary>
        protected Dictionary<string, string> mReplacements = new Dictionary<string, string>();
        #endregion

        #region Properties
        /// <summary>
        /// The getter hands out the live dictionary, so editing it in place does not update the
        /// label until the setter or Refresh runs.
        /// </summary>
        public Dictionary<string, string> replacements
        {
            get { return mReplacements; }
            set
            {
                mReplacements = value ?? new Dictionary<string, string>();
                Refresh();
            }
        }
        #endregion

        #region Methods
        protected void Refresh()
        {
            if (label != null && !string.IsNullOrEmpty(localizationID) && KoLocalizationManager.Exists)
            {
                label.text = KoLocalizationManager.Get.Translate(localizationID, mReplacements);
            }
        }
        #endregion
    }
}
