/*
 * SetCost writes the text, shows only the icons whose currency key equals the given one and hides
 * the rest. It fires the "Bump" trigger when asked to. A missing label, icon or animator is
 * skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// A readout of an amount of a currency named by its key ("Soft", "Hard", ...): the text, and the icon of that currency.
    /// </summary>
    public class KoCostComponent : KoBaseMonoBehaviour
    {
        [System.Serializable]
        public class CurrencyIcon
        {
            public string currency;
            public GameObject icon;
        }

        #region Inspector Variables
        [SerializeField]
        protected Text costLabel;

        [SerializeField]
        protected List<CurrencyIcon> currencyIcons = new List<CurrencyIcon>();

        [SerializeField]
        protected Animator animator;
        #endregion

        #region Methods
        public void SetCost(string text, string currency, bool animate)
        {
            if (costLabel != null)
            {
                costLabel.text = text;
            }

            for (int i = 0; i < currencyIcons.Count; i++)
            {
                if (currencyIcons[i].icon != null)
                {
                    // The match is exact and case-sensitive. An unknown currency hides every icon,
                    // and two entries with the same key both show.
                    currencyIcons[i].icon.SetActive(currencyIcons[i].currency == currency);
                }
            }

            if (animate && animator != null)
            {
                animator.SetTrigger("Bump");
            }
        }
        #endregion
    }
}
