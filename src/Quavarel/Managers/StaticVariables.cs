/*
 * Holds the game's tuning values as a string-to-string table loaded from JSON. Typed getters parse
 * the raw string on every call using the invariant culture. The table loads at boot with priority
 * -5, ahead of systems at the default 0, and any getter also loads it on first use if boot has not
 * run. Every lookup goes through TryGetRaw, which logs an error for an unknown key or a null
 * value. The typed getters then fall back to 0, false, null, the enum's default or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Quavarel.Managers
{
    /// <summary>
    /// The game's tuning values, a key/value table read from static data (StaticData/StaticVariables).
    /// Lists are written as comma separated values.
    /// </summary>
    public class StaticVariables : KoLoadableManager<StaticVariables>, ILoadable, IStaticVariables
    {
        #region Constants
        public const string LOG_CATEGORY = "StaticVariables";
        public const string ASSET_PATH = "StaticData/StaticVariables";
        #endregion

        #region Variables
        protected Dictionary<string, string> table;
        #endregion

        #region ILoadable
        public override int LoadPrority
        {
            // KoLoader loads the lowest priority first, so these values are ready before systems
            // at the default 0 begin loading.
            get { return -5; }
        }

        public IEnumerator BeginLoad()
        {
            LoadTable();
            yield break;
        }

        public void ResetData()
        {
            // After a reset, the next getter reloads the table, because TryGetRaw loads whenever
            // the table is null.
            table = null;
        }

        public LoadResponse GetLoadResponse()
        {
            // A file that yields no usable rows gives loadComplete true but success false, so
            // KoLoader counts this system as failed.
            return new LoadResponse { loadComplete = table != null, success = table != null && table.Count > 0 };
        }

        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        #endregion

        #region Public Methods
        public int GetInt(string key)
        {
            int value;
            // Returns 0 both for a missing key and for an unparsable value, so callers cannot tell
            // either from a real 0.
            TryGetInt(key, out value, 0);
            return value;
        }

        public bool TryGetInt(string key, out int value, int fallback)
        {
            string raw;
            // Integer style allows surrounding whitespace and a sign but no decimal point, so
            // "1.5" falls back.
            if (TryGetRaw(key, out raw) && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            value = fallback;
            return false;
        }

        public float GetFloat(string key)
        {
            float value;
            string raw;
            // The invariant culture means "1.5" parses on every device, while "1,5" fails and
            // gives 0.
            if (TryGetRaw(key, out raw) && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0f;
        }

        public double GetDouble(string key)
        {
            double value;
            string raw;
            if (TryGetRaw(key, out raw) && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0d;
        }

        public bool GetBool(string key)
        {
            string raw;
            if (TryGetRaw(key, out raw))
            {
                bool value;
                // bool.TryParse accepts "true" or "false" in any letter case. Otherwise only "1"
                // (after trimming) is true, so "yes" gives false.
                if (bool.TryParse(raw, out value))
                {
                    return value;
                }
                return raw.Trim() == "1";
            }
            return false;
        }

        public string GetString(string key)
        {
            string raw;
            TryGetRaw(key, out raw);
            return raw;
        }

        public T GetEnum<T>(string key) where T : struct
        {
            T value;
            string raw;
            // Names match case-insensitively; Enum.TryParse also accepts numeric strings, even for
            // values the enum does not define.
            if (TryGetRaw(key, out raw) && Enum.TryParse(raw.Trim(), true, out value))
            {
                return value;
            }
            return default(T);
        }

        public List<string> GetStringList(string key)
        {
            List<string> result = new List<string>();
            string raw;
            if (TryGetRaw(key, out raw))
            {
                // Entries are trimmed and empty ones dropped, so " a, ,b " gives ["a", "b"].
                string[] parts = raw.Split(',');
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i].Trim();
                    if (part.Length > 0)
                    {
                        result.Add(part);
                    }
                }
            }
            return result;
        }

        public List<T> GetList<T>(string key)
        {
            List<T> result = new List<T>();
            List<string> parts = GetStringList(key);
            for (int i = 0; i < parts.Count; i++)
            {
                // Each entry is converted with the invariant culture; an entry that does not
                // convert throws instead of being skipped.
                result.Add((T)Convert.ChangeType(parts[i], typeof(T), CultureInfo.InvariantCulture));
            }
            return result;
        }
        #endregion

        #region Protected Methods
        protected void LoadTable()
        {
            table = new Dictionary<string, string>();
            // Rows that are null or have an empty key are skipped, and a later row with a
            // duplicate key overwrites the earlier one.
            List<KoStaticVariableData> rows = KoAssetLoader.LoadJSONList<KoStaticVariableData>(ASSET_PATH);
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i] != null && !string.IsNullOrEmpty(rows[i].key))
                    {
                        table[rows[i].key] = rows[i].value;
                    }
                }
            }
            KoLogger.Log(LOG_CATEGORY, string.Format("[StaticVariables] Loaded {0} values", table.Count));
        }

        protected bool TryGetRaw(string key, out string value)
        {
            if (table == null)
            {
                // Loads on demand, so getters work even before KoLoader has run BeginLoad.
                LoadTable();
            }
            if (key != null && table.TryGetValue(key, out value) && value != null)
            {
                return true;
            }
            // A null key is logged here too, and the out value is left as null for callers.
            KoLogger.LogError(LOG_CATEGORY, string.Format("[StaticVariables] Unknown static variable \"{0}\"", key));
            value = null;
            return false;
        }
        #endregion
    }
}
