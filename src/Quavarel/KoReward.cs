/*
 * Reward value type that stores its amount as the string Value and reads it as a number through
 * Quantity, so rewards of the same category and item can be summed when lists are merged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavarel
{
    public struct KoReward : IMergableAwardable
    {
        // This key-value pair is used to mark an award as not repeatable.
        // The automatic check for that relies on the reward ID being unique, and is much more efficient.
        public const string META_KEY_NOT_REPEATABLE = "NotRepeatable";
        public const string META_VALUE_TRUE = "TRUE";
        public const string META_VALUE_FALSE = "FALSE";

        /// <summary>
        /// Setting Quantity to 0 in the initializer writes "0" to Value.
        /// </summary>
        public static KoReward Empty
        {
            get
            {
                return new KoReward()
                {
                    ID = string.Empty, 
                    Category = string.Empty,
                    Item = string.Empty,
                    Quantity = 0,
                    MetaData = new Dictionary<string, string>()
                };
            }
        }

        public KoReward(IAwardable reward) : this()
        {
            ID = reward.ID;
            Category = reward.Category;
            Item = reward.Item;
            Value = reward.Value;
            Context = reward.Context;
            MetaData = reward.MetaData;
        }

        #region IAwardable

        public string ID { get; set; }
        public string Category { get; set; }
        public string Item { get; set; }
        public string Value { get; set; }
        public string Context { get; set; }

        /// <summary>
        /// Only Value is written to JSON; Quantity is derived from it. "2.5" reads as 2.5, a
        /// missing or non-numeric Value reads as NaN, and both parsing and ToString follow the
        /// current culture.
        /// </summary>
        [JsonIgnore]
        public double Quantity 
        {
            get
            {
                double retValue = 0d;
                if (!double.TryParse(Value, out retValue))
                {
                    retValue = double.NaN;
                }
                return retValue;
            }
            set
            {
                Value = value.ToString();
            }
        }

        public Dictionary<string, string> MetaData { get; set; }
        public string GetMetaData(string key)
        {
            string retValue = null;
            if (MetaData != null)
            {
                // A null key is looked up as the empty string, since Dictionary throws on a null
                // key; a missing key or missing MetaData returns null.
                MetaData.TryGetValue(key ?? string.Empty, out retValue);
            }
            return retValue;
        }
        #endregion

        #region IMergableAwardable
        public bool CanMergeWith(IMergableAwardable other)
        {
            // Mergeable only when category and item match and both quantities are numbers, so a
            // NaN amount is never summed.
            return Category == other.Category
                && Item == other.Item
                && !double.IsNaN(Quantity)
                && !double.IsNaN(other.Quantity);
        }

        public IMergableAwardable MergeWith(IMergableAwardable other)
        {
            // The copy keeps this reward's ID, Context and MetaData; only the amount changes, e.g.
            // Value "3" merged with "2" gives "5".
            var reward = (KoReward)MemberwiseClone();
            reward.Quantity += other.Quantity;
            return reward;
        }

        #endregion

    }
}
