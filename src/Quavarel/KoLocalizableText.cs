using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// A <see cref="Text"/> that shows the translation of its <see cref="LocalizationID"/> in the current language,
    /// and translates again when the language changes.
    /// </summary>
    public class KoLocalizableText : Text, IEventListener
    {
        public const string LANGUAGE_CHANGED = "LanguageChanged";

        #region Inspector Variables
        [SerializeField]
        protected string localizationID;
        #endregion

        #region Fields
        protected Dictionary<string, string> replacements;
        #endregion

        #region Properties
        /// <summary>
        /// The key of the string table that this text shows. Setting it shows the new translation.
        /// </summary>
        public string LocalizationID
        {
            get { return localizationID; }
            set
            {
                localizationID = value;
                Refresh(replacements);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the translation of <see cref="LocalizationID"/> with the given replacements.
        /// </summary>
        public void Refresh(Dictionary<string, string> replacements = null)
        {
            this.replacements = replacements;

            if (!string.IsNullOrEmpty(localizationID) && KoLocalizationManager.Exists)
            {
                text = KoLocalizationManager.Get.Translate(localizationID, replacements);
            }
        }
        #endregion

        #region Monobehaviour methods
        protected override void OnEnable()
        {
            base.OnEnable();
            KoEvents.RegisterEventListener(LANGUAGE_CHANGED, this, delegate(EventParamsInfo info) { Refresh(replacements); });
            Refresh(replacements);
        }

        protected override void OnDisable()
        {
            KoEvents.RemoveListener(this);
            base.OnDisable();
        }
        #endregion
    }
}
