/*
 * Adds dictionary helpers: callback-style iteration over pairs, keys or values, and Merge, which
 * combines two dictionaries into a new one.
 */
using System.Collections.Generic;
using System;

namespace Quavarel.Extensions
{
    public static class ExtendedDictionary
    {
        public delegate void DictionaryIteratorAction<T, K>(T key, K value);
        public delegate void DictionaryKeyIteratorAction<T>(T key);
        public delegate void DictionaryValueIteratorAction<K>(K value);

        /// <summary>
        /// The callback receives each pair in the dictionary's enumeration order.
        /// </summary>
        public static void ForEach<T, K>(this Dictionary<T, K> obj, DictionaryIteratorAction<T, K> action)
        {
            foreach(KeyValuePair<T, K> kvp in obj)
            {
                action(kvp.Key, kvp.Value);
            }
        }

        public static void ForEachKey<T, K>(this Dictionary<T, K> obj, DictionaryKeyIteratorAction<T> action)
        {
            foreach(T key in obj.Keys)
            {
                action(key);
            }
        }

        public static void ForEachValue<T, K>(this Dictionary<T, K> obj, DictionaryValueIteratorAction<K> action)
        {
             foreach(K value in obj.Values)
            {
                action(value);
            }
        }

        /// <summary>
        /// Copies lhs so that neither input changes, then writes the rhs entries over the copy.
        /// With allowDuplicates true a shared key takes the rhs value, e.g. {a:1} merged with {a:2}
        /// gives {a:2}; with false the first shared key throws and the partial copy is discarded.
        /// </summary>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> lhs, Dictionary<TKey, TValue> rhs, bool allowDuplicates = true)
        {
            Dictionary<TKey, TValue> newDict = new Dictionary<TKey, TValue>(lhs);
            foreach(var kv in rhs)
            {
                var key = kv.Key;
                var value = kv.Value;
                if(allowDuplicates || !newDict.ContainsKey(key))
                {
                    newDict[key] = value;
                }
                else
                {
                    throw new Exception(string.Format("The dictionary already contains the key \"{0}\"", key));
                }
            }

            return newDict;
        }
    }
}
