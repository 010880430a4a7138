/*
 * Edits one localized string entry through a key field, a value field and a language dropdown, and
 * exposes it through IOverlayEntry. Reading Data builds a new LanguageOverlayData from the current
 * control values, and writing Data copies a LanguageOverlayData back into the controls.
 */
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationOverlayEntry : KoBaseMonoBehaviour, IOverlayEntry
{
    [SerializeField]
    protected InputField keyInput;

    [SerializeField]
    protected InputField valueInput;

    [SerializeField]
    protected Dropdown languageInput;

    /// <summary>
    /// Valid only when both key and value text are non-empty; the language dropdown is not checked.
    /// </summary>
    public bool IsValid
    {
        get
        {
            bool isValid = true;

            isValid &= !string.IsNullOrEmpty(keyInput.text);
            isValid &= !string.IsNullOrEmpty(valueInput.text);

            return isValid;
        }
    }

    public object Data
    {
        get
        {
            return new LanguageOverlayData
            {
                language = languageInput.GetValue(),
                key = keyInput.text,
                value = valueInput.text
            };
        }

        set
        {
            // Anything that is not a LanguageOverlayData, including null, leaves all three
            // controls unchanged.
            LanguageOverlayData data = value as LanguageOverlayData;

            if (data != null)
            {
                keyInput.text = data.key;
                valueInput.text = data.value;

                languageInput.SetValue(data.language);
            }
        }
    }
}
