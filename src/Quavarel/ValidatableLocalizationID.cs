using System;
using System.Collections;
using System.Reflection;
using Quavarel.Managers;

namespace Quavarel
{
    /// <summary>
    /// Marks a string field of a data row that holds a localization key; loading the rows checks that the key exists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValidatableLocalizationID : Attribute
    {
        public const string LOG_CATEGORY = "Localization";

        /// <summary>
        /// Warns about every marked key of the rows that the string table lacks. Does nothing until the language is loaded.
        /// </summary>
        public static void ValidateCollection(ICollection collection)
        {
            if (collection == null || !KoSingletonManager<KoLocalizationManager>.Exists || !KoLocalizationManager.Get.IsLoaded)
            {
                return;
            }

            KoLocalizationManager localizer = KoLocalizationManager.Get;
            foreach (object row in collection)
            {
                if (row == null)
                {
                    continue;
                }

                FieldInfo[] fields = row.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    if (field.FieldType == typeof(string) && field.IsDefined(typeof(ValidatableLocalizationID), true))
                    {
                        string key = field.GetValue(row) as string;
                        if (!string.IsNullOrEmpty(key) && !localizer.HasKey(key))
                        {
                            KoLogger.LogWarning(LOG_CATEGORY, string.Format("[ValidatableLocalizationID] {0}.{1}: unknown localization key \"{2}\"", row.GetType().Name, field.Name, key));
                        }
                    }
                }
            }
        }
    }
}
