/*
 * Carries one event's name and parameters, keeping positional values in an object array and named
 * values in a string-keyed dictionary, either of which may be null. Instances come from the
 * constructors or from ParseEventString, which splits a query-like string such as "Name?a=1&b"
 * into both forms. Readers use the int and string indexers, which return null when nothing
 * matches, or GetParameter<T>, which converts the stored value and returns a fallback instead of
 * throwing. Because this is a struct, copies share the same array and dictionary instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavarel.Extensions;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Provides the parameters of an event
    /// </summary>
    public struct EventParamsInfo
    {
        /// <summary>
        /// Every constructor chains to the single-name constructor, so each built instance gets a
        /// new Guid.
        /// </summary>
        public readonly Guid guid;
        public readonly DateTime timestamp;
        /// <summary>
        /// Parsed instances keep the full input string here, while the formatted name holds only
        /// the part before '?'; the constructors set both to the same text.
        /// </summary>
        private string unformattedEventNameInternal;
        private string formattedEventNameInternal;

        /// <summary>
        /// Positional values; the dictionary-only constructor fills this with "key=value" strings
        /// rather than the raw values.
        /// </summary>
        private object[] unnamedParameters;
        private Dictionary<string, object> namedParameters;

        /// <summary>
        /// Separators used by ParseEventString: '?' ends the name, '&amp;' splits parameters, and
        /// '=' splits a name from its value.
        /// </summary>
        private static char[] eventSeperators = { '?' };
        private static char[] parameterSeperators = { '&' };
        private static char[] namedParameterSeperators = { '=' };

        public EventParamsInfo(string eventName)
        {
            guid = Guid.NewGuid();
            timestamp = default(DateTime);

            formattedEventNameInternal = unformattedEventNameInternal = eventName;
            unnamedParameters = null;
            namedParameters = null;
        }

        public EventParamsInfo(string eventName, object[] unnamedParameters)
            : this(eventName)
        {
            this.unnamedParameters = unnamedParameters;
            this.namedParameters = null;
        }

        public EventParamsInfo(string eventName, Dictionary<string, object> namedParameters)
            : this(eventName)
        {
            this.namedParameters = namedParameters;

            // Builds a positional view of the named values as formatted text in dictionary
            // enumeration order, e.g. {"hp": 5} gives "hp=5" at index 0; the dictionary must not
            // be null because Count is read here.
            this.unnamedParameters = new object[namedParameters.Count];
            // Copied into a local because an anonymous method inside a struct constructor cannot
            // use this.
            object[] unnamedParameters = this.unnamedParameters;
            int index = 0;
            namedParameters.ForEach(delegate(string key, object value)
            {
                unnamedParameters[index++] = string.Format("{0}={1}", key, value);
            });
        }

        public EventParamsInfo(string eventName, object[] unnamedParameters, Dictionary<string, object> namedParameters)
            : this(eventName)
        {
            this.unnamedParameters = unnamedParameters;
            this.namedParameters = namedParameters;
        }

        public string formattedEventName
        {
            get { return formattedEventNameInternal; }
            // The internal setter lets ParseEventString adjust the names after construction.
            internal set { formattedEventNameInternal = value;}
        }

        public string unformattedEventName
        {
            get { return unformattedEventNameInternal; }
            internal set { unformattedEventNameInternal = value; }
        }

        public static EventParamsInfo ParseEventString(string eventString)
        {
            EventParamsInfo epi;

            // Splitting with a count of 2 keeps any later '?' inside the parameter part. Trace:
            // "OpenShop?item=sword&3" yields the name "OpenShop" and the parameter text
            // "item=sword&3".
            string[] nameAndParams = eventString.Split(eventSeperators, 2);
            if (null != nameAndParams && nameAndParams.Length > 1)
            {
                string eventName = nameAndParams[0];
                // Continuing the trace, this gives ["item=sword", "3"]; an empty part such as
                // "Evt?" gives one empty string.
                string[] paramStrings = nameAndParams[1].Split(parameterSeperators);

                // Create an array of object from the string parameters
                object[] parameters = new object[paramStrings.Length];
                Dictionary<string, object> namedParams = new Dictionary<string, object>();

                if (paramStrings != null && paramStrings.Length > 0)
                {
                    for (int i = 0; i < paramStrings.Length; ++i)
                    {
                        // Every parameter, named or not, is also kept positionally as its raw
                        // string, so "item=sword" sits at index 0 and "3" at index 1.
                        parameters[i] = paramStrings[i];

                        // A count of 2 splits only at the first '=', so "a=b=c" maps key "a" to
                        // "b=c"; a repeated key keeps its last value. All values stay strings, and
                        // GetParameter<T> converts them on read.
                        string[] nameAndValue = paramStrings[i].Split(namedParameterSeperators, 2);
                        if (nameAndValue != null && nameAndValue.Length > 1)
                        {
                            namedParams[nameAndValue[0]] = nameAndValue[1];
                        }
                    }

                    epi = new EventParamsInfo(eventName, parameters, namedParams);
                    epi.formattedEventName = eventName;
                    // The full original string, including its parameters, is kept as the
                    // unformatted name.
                    epi.unformattedEventName = eventString;
                }
                else
                {
                    epi = new EventParamsInfo(eventName);
                    epi.formattedEventName = eventName;
                    epi.unformattedEventName = eventString;
                }
            }
            else
            {
                // Without a '?' the whole string is the name, and no parameters are attached.
                epi = new EventParamsInfo(eventString);
                epi.formattedEventName = eventString;
                epi.unformattedEventName = eventString;
            }

            return epi;
        }

        public object this[int index]
        {
            get
            {
                object result = null;

                // Out-of-range indexes and a null array give null rather than throwing, so a
                // stored null and a missing entry look the same.
                if (null != unnamedParameters && index >= 0 && index < unnamedParameters.Length)
                {
                    result = unnamedParameters[index];
                }

                return result;
            }
        }

        public object this[string name]
        {
            get
            {
                object result = null;

                // A null name is looked up as the empty string because Dictionary keys cannot be
                // null.
                if (namedParameters == null || !namedParameters.TryGetValue(name ?? string.Empty, out result))
                {
                    result = null;
                }
                
                return result;
            }
        }

        public int UnnamedParameterCount {
            get { return (null != unnamedParameters) ? unnamedParameters.Length : 0; }
        }

        public int NamedParameterCount {
            get { return (null != namedParameters) ? namedParameters.Count : 0; }
        }

        public IEnumerable<object> UnnamedParameters {
            get { return unnamedParameters; }
        }

        public IEnumerable<KeyValuePair<string, object>> NamedParameters {
            get { return namedParameters; }
        }

        /// <summary>
        /// Tries a direct cast first, then Convert.ChangeType, so a parsed string "5" read as int
        /// gives 5. A missing name or a null dictionary returns the fallback without logging, while
        /// a failed conversion such as "abc" to int logs the exception and a warning before
        /// returning the fallback.
        /// </summary>
        public T GetParameter<T>(string name, T fallback = default(T))
        {
            T result = fallback;

            object value = null;

            if (namedParameters != null)
            {
                bool didFind = namedParameters.TryGetValue(name ?? string.Empty, out value);
                if (didFind)
                {
                    if (value is T)
                    {
                        result = (T)value;
                    }
                    else
                    {
                        try
                        {
                            result = (T)System.Convert.ChangeType(value, typeof(T));
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogException(ex);
                            Debug.LogWarning(string.Format("Parameter with name \"{0}\" could not be parsed as a \"{1}\". Using fallback", name, typeof(T).Name));
                            result = fallback;
                        }
                    }
                }
                else
                {
                    result = fallback;
                }
            }
            else
            {
                result = fallback;
            }

            return result;
        }

        /// <summary>
        /// Uses the same cast-then-convert order as the named overload, keyed by position; indexes
        /// outside the array return the fallback without logging.
        /// </summary>
        public T GetParameter<T>(int index, T fallback = default(T))
        {
            T result = fallback;

            if (unnamedParameters != null && index >= 0 && index < unnamedParameters.Length)
            {
                object value = unnamedParameters[index];
                if (value is T)
                {
                    result = (T)value;
                }
                else
                {
                    try
                    {
                        result = (T)System.Convert.ChangeType(value, typeof(T));
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogException(ex);
                        Debug.LogWarning(string.Format("Parameter at index {0} could not be parsed as a \"{1}\". Using fallback", index, typeof(T).Name));
                        result = fallback;
                    }
                }
            }
            else
            {
                result = fallback;
            }

            return result;
        }

        #region DEPRECATED

        [System.Obsolete("GetNumberOfParameters is obsolete. Use UnnamedParameterCount instead")]
        public int GetNumberOfParameters()
        {
            return this.unnamedParameters.Length;
        }

        [System.Obsolete ("CheckObjectAtIndexIsOfType is obsolete. Use (this[int] is type) instead")]
        public bool CheckObjectAtIndexIsOfType<T>(int index)
        {
            if (index >= 0 && index < unnamedParameters.Length)
            {
                return (this.unnamedParameters[index] is T);
            }

            return false;
        }

        [System.Obsolete ("GetObjectAtIndex is obsolete. Use this[int] or GetParameter<T>(int) instead")]
        public T GetObjectAtIndex<T>(int index)
        {
            // Succeeds only when the index is valid and the value already has type T; no
            // conversion is attempted. Otherwise the first failing condition is logged as an error
            // and default(T) is returned.
            if(index >= 0 && this.unnamedParameters != null && index < this.unnamedParameters.Length && this.unnamedParameters[index] is T)
            {
                return (T)this.unnamedParameters[index];
            }
            else if(this.unnamedParameters == null)
            {
                Debug.LogError("Event parameter list is null");
            }
            else if(index < 0 || index >= this.unnamedParameters.Length)
            {
                Debug.LogError("INDEX " + index + " IS OUT OF RANGE");
            }
            else if(!(this.unnamedParameters[index] is T))
            {
                Debug.LogError("OBJECT AT INDEX: " + index + " IS NOT OF TYPE " + typeof(T).ToString());
            }
            
            return default(T);
        }
        #endregion
    }
}
