/*
 * Abstract base that holds the current language's key-to-text table and turns keys into finished
 * text; subclasses fill the table in LoadLanguage and report the device language. As an ILoadable
 * it builds the formatter and its symbols in Initialize, then loads DefaultLanguage at boot, and
 * it succeeds once stringTable is set. Translate first substitutes {name} tokens from the
 * replacements. It then merges persistent and per-call numbers and macros into the shared number
 * and conditional symbols and runs the formatter. Because those symbols are shared, each call
 * overwrites the data the previous call set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Quavarel.Managers
{
    /// <summary>
    /// Localization: the string table of the current language. A text's {name} tokens take the replacements,
    /// then its tags are formatted (&lt;number key=.../&gt;, &lt;if MACRO&gt;...&lt;/if&gt;, &lt;lower&gt;, &lt;upper&gt;).
    /// </summary>
    public abstract class KoLocalizationManager : KoLoadableManager<KoLocalizationManager>, ILoadable, ILocalizer
    {
        #region Constants
        public const string LOG_CATEGORY = "Localization";
        #endregion

        #region Variables
        /// <summary>
        /// Null until a subclass's LoadLanguage assigns it; HasKey and Translate treat null as
        /// having no keys.
        /// </summary>
        protected Dictionary<string, string> stringTable;
        /// <summary>
        /// Kept as fields, unlike the case symbols, because Translate sets their numbers and macros
        /// right before each Format call.
        /// </summary>
        protected NumberSymbol numberSymbol;
        protected ConditionalSymbol conditionalSymbol;
        #endregion

        #region Properties
        /// <summary>
        /// The language to load at start.
        /// </summary>
        public abstract string DefaultLanguage { get; set; }

        public string CurrentLanguage { get; protected set; }

        public TextFormatter Formatter { get; protected set; }

        /// <summary>
        /// Numbers that every text can show with &lt;number key=.../&gt;.
        /// </summary>
        public Dictionary<string, double> PersistentNumbers { get; protected set; }

        /// <summary>
        /// When true, a {name} token without a replacement is an error; else it stays in the text.
        /// </summary>
        public bool MissingReplacementsThrowErrors { get; set; }
        #endregion

        #region ILoadable
        public IEnumerator BeginLoad()
        {
            // At boot, Initialize runs before LoadLanguage, so Formatter.Culture comes from
            // CurrentLanguage as it stood then, which is invariant if it is still unset.
            Initialize();
            LoadLanguage(DefaultLanguage);
            yield break;
        }

        public void ResetData()
        {
        }

        public LoadResponse GetLoadResponse()
        {
            // loadComplete is always true; success only checks that a table was assigned, so an
            // empty table still counts as success.
            return new LoadResponse { loadComplete = true, success = stringTable != null };
        }

        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        #endregion

        #region Public Methods
        public virtual void Initialize()
        {
            // Calling Initialize again replaces PersistentNumbers with an empty table and builds a
            // new formatter.
            PersistentNumbers = new Dictionary<string, double>();

            numberSymbol = new NumberSymbol();
            conditionalSymbol = new ConditionalSymbol();

            Formatter = new TextFormatter();
            Formatter.Culture = SystemCultureInfo();
            Formatter.RegisterSymbol(numberSymbol);
            Formatter.RegisterSymbol(conditionalSymbol);
            Formatter.RegisterSymbol(new LowercaseSymbol());
            Formatter.RegisterSymbol(new UppercaseSymbol());
        }

        public abstract void LoadLanguage(string languageId);

        /// <summary>
        /// The language of the device, if the game has it.
        /// </summary>
        public abstract string GetSystemLanguage();

        public bool HasKey(string key)
        {
            return key != null && stringTable != null && stringTable.ContainsKey(key);
        }

        public string Translate(string key, Dictionary<string, string> replacements = null, Dictionary<string, double> numbers = null, HashSet<string> macros = null)
        {
            if (key == null)
            {
                return null;
            }

            string text;
            // A missing table, missing key or null text logs a warning and returns the key itself,
            // so callers get visible text instead of null.
            if (stringTable == null || !stringTable.TryGetValue(key, out text) || text == null)
            {
                KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoLocalizationManager] No text for \"{0}\" in \"{1}\"", key, CurrentLanguage));
                return key;
            }

            // Replacements run before formatting, so a replacement value that contains tags such
            // as <upper> is formatted as well.
            text = Replace(key, text, replacements);

            if (Formatter != null)
            {
                // Copies the persistent numbers so they are not changed; per-call numbers win on a
                // name clash. Persistent gold=10 with numbers gold=25 gives 25.
                Dictionary<string, double> allNumbers = new Dictionary<string, double>(PersistentNumbers ?? new Dictionary<string, double>());
                if (numbers != null)
                {
                    foreach (KeyValuePair<string, double> number in numbers)
                    {
                        allNumbers[number.Key] = number.Value;
                    }
                }

                // Starts from the global PersistentConditionalMacros set and adds the per-call
                // macros, again without changing the shared set.
                HashSet<string> allMacros = new HashSet<string>(PersistentConditionalMacros.Macros);
                if (macros != null)
                {
                    allMacros.UnionWith(macros);
                }

                // The symbols are shared instances, so these values hold for this Format call
                // until the next Translate overwrites them.
                numberSymbol.numbers = allNumbers;
                conditionalSymbol.macros = allMacros;
                text = Formatter.Format(text);
            }

            return text;
        }

        public string TranslateWithReplacements(string key, Dictionary<string, string> replacements)
        {
            return Translate(key, replacements);
        }

        /// <summary>
        /// Translates with the replacements given as name, value, name, value...
        /// </summary>
        public string TranslateWithReplacements(string key, params object[] replacements)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            // Reads pairs while a value follows a name, so a trailing name with no value is
            // ignored: ("a", 1, "b") gives {a: "1"}. A null name skips its pair, and a null value
            // becomes an empty string.
            for (int i = 0; i + 1 < replacements.Length; i += 2)
            {
                if (replacements[i] != null)
                {
                    object value = replacements[i + 1];
                    table[replacements[i].ToString()] = value != null ? value.ToString() : string.Empty;
                }
            }
            return Translate(key, table);
        }

        public string FormatNumber(double value, string format = "N0")
        {
            // Falls back to deriving the culture directly when Initialize has not yet built the
            // formatter.
            CultureInfo culture = (Formatter != null && Formatter.Culture != null) ? Formatter.Culture : SystemCultureInfo();
            return value.ToString(format, culture);
        }

        /// <summary>
        /// The culture of the current language, or the invariant culture if it has none.
        /// </summary>
        public CultureInfo SystemCultureInfo()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            if (!string.IsNullOrEmpty(CurrentLanguage))
            {
                try
                {
                    // GetCultureInfo throws CultureNotFoundException for a name .NET does not
                    // know. That is caught below, leaving the invariant culture.
                    culture = CultureInfo.GetCultureInfo(CurrentLanguage);
                }
                catch (CultureNotFoundException)
                {
                    culture = CultureInfo.InvariantCulture;
                }
            }
            return culture;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Replaces the {name} tokens of the text.
        /// </summary>
        protected string Replace(string key, string text, Dictionary<string, string> replacements)
        {
            // Fast path: text with no '{' cannot contain a token and is returned unchanged.
            if (text.IndexOf('{') < 0)
            {
                return text;
            }

            StringBuilder result = new StringBuilder(text.Length);
            int position = 0;
            while (position < text.Length)
            {
                int open = text.IndexOf('{', position);
                // The closing brace is searched only after the opening one, so a '}' that comes
                // first is copied as plain text.
                int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
                // An unmatched '{' ends token processing, and the rest of the text is copied as
                // written.
                if (open < 0 || close < 0)
                {
                    result.Append(text, position, text.Length - position);
                    break;
                }

                result.Append(text, position, open - position);
                // Everything between the braces is the name. "Hi {name}!" with name=Ann gives "Hi
                // Ann!", and "{a{b}" yields the name "a{b".
                string name = text.Substring(open + 1, close - open - 1);
                string value;
                if (replacements != null && replacements.TryGetValue(name, out value))
                {
                    result.Append(value);
                }
                else
                {
                    if (MissingReplacementsThrowErrors)
                    {
                        // The triple braces in the format string render as a literal "{name}" in
                        // the message.
                        throw new KeyNotFoundException(string.Format("[KoLocalizationManager] \"{0}\" has no replacement for {{{1}}}", key, name));
                    }
                    // Without a replacement, the whole token including its braces stays in the
                    // output.
                    result.Append(text, open, close - open + 1);
                }
                // Scanning resumes after the closing brace, so braces inside an inserted value are
                // not treated as tokens.
                position = close + 1;
            }
            return result.ToString();
        }
        #endregion
    }
}
