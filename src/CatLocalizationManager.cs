/*
 * Picks the game's language and loads that language's string table from the JSON language asset. A
 * language counts as available only when it is in the static "languages" list and also present in
 * the asset. DefaultLanguage uses that test to choose, in order, the saved choice, the device
 * language and the static default. LoadLanguage swaps in the matching lookup table, raises
 * "LanguageChanged" and refreshes the formatter culture. A static helper fills replacement
 * dictionaries with several numeric renderings of one amount for localized text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;
using System.Linq;
using Catastrophe.Tutorials;
using System.Text;
using Newtonsoft.Json;

[Quavarel.AutoImport(typeof(KoLocalizableText))]
public class CatLocalizationManager : KoLocalizationManager
{
    /// <summary>
    /// PlayerPrefs key that the DefaultLanguage setter writes and the getter reads back.
    /// </summary>
    protected const string SELECTED_LANGUAGE_KEY = "selectedLanguage";
    protected const string ASSET_PATH = "StaticData/Languages";

    public override string DefaultLanguage
    {
        get
        {
            // selectedLanguage starts null, so the first branch always runs and the saved
            // PlayerPrefs value is the first candidate. Each later step runs only when the
            // previous candidate is empty or fails HasLanguage.
            string selectedLanguage = null;

            // Try our target default language
            if (string.IsNullOrEmpty(selectedLanguage) || !HasLanguage(selectedLanguage))
            {
                // PlayerPrefs has a saved language
                selectedLanguage = PlayerPrefs.GetString(SELECTED_LANGUAGE_KEY, null);
            }
    
            // That wasn't a valid language so try the system language
            if (string.IsNullOrEmpty(selectedLanguage) || !HasLanguage(selectedLanguage))
            {
                selectedLanguage = GetSystemLanguage();
            }
    
            // Still not valid so use the static override
            if (string.IsNullOrEmpty(selectedLanguage) || !HasLanguage(selectedLanguage))
            {
                // The static default is returned without a HasLanguage check, so it is the final
                // answer even if the asset lacks it.
                selectedLanguage = Quavarel.Managers.StaticVariables.Get.GetString("defaultLanguage");
            }

            return selectedLanguage;
        }
        set
        {
            // Only ids that pass HasLanguage are stored. Setting the value records the preference
            // but does not call LoadLanguage.
            if (HasLanguage(value))
            {
                PlayerPrefs.SetString(SELECTED_LANGUAGE_KEY, value);
                PlayerPrefs.Save();
            }
            else
            {
                KoLogger.LogWarning(string.Format("Unable to set language \"{0}\" as the default language because it is not in the language table", value));
            }
        }
    }

    public override int LoadPrority
    {
        get { return 0; }
    }

    /// <summary>
    /// Applies whatever DefaultLanguage resolves to, so the saved or device language loads without
    /// going through the setter.
    /// </summary>
    protected void OnEditorAwake()
    {
        LoadLanguage(DefaultLanguage);
    }

    /// <summary>
    /// Casts the base singleton, so it yields null when the registered manager is not this
    /// subclass.
    /// </summary>
    public static new CatLocalizationManager Get
    {
        get { return KoLocalizationManager.Get as CatLocalizationManager; }
    }

    public override void Initialize()
    {
        base.Initialize();

        PersistentNumbers["pi"] = 3.14159265359;
        PersistentConditionalMacros.Add("PRODUCTION_BUILD");
    }

    /// <summary>
    /// Needs both membership in the static "languages" list and an asset entry whose language field
    /// matches. The asset is loaded only after the list check passes, and it is reloaded on every
    /// call, so one DefaultLanguage read can load it up to three times. A null asset list gives
    /// false.
    /// </summary>
    public bool HasLanguage(string languageId)
    {
        bool foundLanguage = false;

        if (StaticVariables.Get.GetStringList("languages").Contains(languageId))
        {
            List<LanguageData> languageData = KoAssetLoader.LoadJSONList<LanguageData>(ASSET_PATH);
            if (languageData != null)
            {
                for (int i = 0; i < languageData.Count; i++)
                {
                    LanguageData lang = languageData[i];
                    if (lang.language == languageId)
                    {
                        foundLanguage = true;
                        break;
                    }
                }
            }
        }

        return foundLanguage;
    }

    /// <summary>
    /// Does a linear search for the first asset entry whose language equals languageId. On a match,
    /// the current language and string table are replaced and "LanguageChanged" is dispatched with
    /// the new id. If the asset is missing or has no match, an error is logged and the previous
    /// language and table stay in place.
    /// </summary>
    public override void LoadLanguage(string languageId)
    {
        List<LanguageData> languageData = KoAssetLoader.LoadJSONList<LanguageData>(ASSET_PATH);
        if (languageData != null)
        {
            LanguageData foundLanguage = null;
            for (int i = 0; i < languageData.Count; i++)
            {
                LanguageData lang = languageData[i];
                if (lang.language == languageId)
                {
                    foundLanguage = lang;
                    break;
                }
            }

            if (foundLanguage != null)
            {
                CurrentLanguage = languageId;
                stringTable = foundLanguage.lookup;
                KoEvents.DispatchEvent("LanguageChanged", CurrentLanguage);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("[LocalizationManager] LoadLanguage: Could not load the language \"{0}\"", languageId);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("[LocalizationManager] LoadLanguage: Could not load asset");
        }

        // Runs even when loading failed, so the culture is refreshed from SystemCultureInfo
        // whenever a Formatter exists.
        if (Formatter != null)
        {
            Formatter.Culture = SystemCultureInfo();
        }
    }

    /// <summary>
    /// Maps Unity's device language to a language id; a language without a case leaves result as
    /// string.Empty. The mapped id is returned only if the static "languages" list contains it,
    /// otherwise the static "defaultLanguage" is returned. For example, SystemLanguage.Dutch has no
    /// case and falls through to the default.
    /// </summary>
    public override string GetSystemLanguage()
    {
        {
            string result = string.Empty;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    result = "en";
                    break;
                case SystemLanguage.French:
                    result = "fr";
                    break;
                case SystemLanguage.Italian:
                    result = "it";
                    break;
                case SystemLanguage.German:
                    result = "de";
                    break;
                case SystemLanguage.Spanish:
                    result = "es";
                    break;
                case SystemLanguage.Turkish:
                    result = "tr";
                    break;
                case SystemLanguage.Portuguese:
                    result = "pt-BR";
                    break;
                case SystemLanguage.Russian:
                    result = "ru";
                    break;
                case SystemLanguage.Korean:
                    result = "kr";
                    break;
                case SystemLanguage.Japanese:
                    result = "jp";
                    break;
                case SystemLanguage.Chinese:
                    result = "zh-CHS";
                    break;
                case SystemLanguage.Indonesian:
                    result = "id";
                    break;
                case SystemLanguage.Polish:
                    result = "pl";
                    break;
                case SystemLanguage.Finnish:
                    result = "fi";
                    break;
                case SystemLanguage.Arabic:
                    result = "ar";
                    break;
            }
    
            Debug.Log("Detected System Language: " + result);
    
            if (StaticVariables.Get.GetStringList("languages").Contains(result))
            {
                return result;
            }
        }
        return StaticVariables.Get.GetString("defaultLanguage");
    }

    #region Adding Replacements
    /// <summary>
    /// Writes up to four groups of entries, keyed by key, absKey, cmpKey and absCmpKey, where
    /// compound is amount minus 1. A null or empty key skips its group, and a null dictionary makes
    /// the call a no-op. Each group gets the raw value plus "x1", "x10" and "x100" variants
    /// formatted with N0, which rounds to a whole number with culture group separators. For amount
    /// 1.2 this gives amountx1 "1", amountx10 "12", amountx100 "120" and compoundx100 "20".
    /// Existing entries with the same keys are overwritten.
    /// </summary>
    public static void AddAmountReplacements(double amount, ref Dictionary<string, string> replacements, string key = "amount", string absKey = "absAmount", string cmpKey = "compound", string absCmpKey = "absCompound", bool delimit = false)
    {
        if (replacements != null)
        {
            double value = amount;
            double absValue = Math.Abs(value);
            double compound = amount - 1.0;
            double absCompound = Math.Abs(compound);

            if (!string.IsNullOrEmpty(key))
            {
                if (delimit)
                {
                    // With delimit, the base entry uses N2, two decimals with group separators, so
                    // 1234.5 becomes "1,234.50" under an English culture.
                    replacements[key] = amount.ToString("N2");
                }
                else
                {
                    replacements[key] = amount.ToString();
                }
                replacements[key + "x1"] = amount.ToString("N0");
                replacements[key + "x10"] = (amount * 10).ToString("N0");
                replacements[key + "x100"] = (amount * 100).ToString("N0");
            }

            if (!string.IsNullOrEmpty(absKey))
            {
                replacements[absKey] = absValue.ToString();
                replacements[absKey + "x1"] = absValue.ToString("N0");
                replacements[absKey + "x10"] = (absValue * 10).ToString("N0");
                replacements[absKey + "x100"] = (absValue * 100).ToString("N0");
            }

            if (!string.IsNullOrEmpty(cmpKey))
            {
                replacements[cmpKey] = compound.ToString();
                replacements[cmpKey + "x1"] = compound.ToString("N0");
                replacements[cmpKey + "x10"] = (compound * 10).ToString("N0");
                replacements[cmpKey + "x100"] = (compound * 100).ToString("N0");
            }

            if (!string.IsNullOrEmpty(absCmpKey))
            {
                replacements[absCmpKey] = absCompound.ToString();
                replacements[absCmpKey + "x1"] = absCompound.ToString("N0");
                replacements[absCmpKey + "x10"] = (absCompound * 10).ToString("N0");
                replacements[absCmpKey + "x100"] = (absCompound * 100).ToString("N0");
            }
        }
    }
    #endregion Adding Replacements
}
