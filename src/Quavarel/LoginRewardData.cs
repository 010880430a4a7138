/*
 * Holds one login reward, read from JSON into the lowercase fields, and presents it through
 * IAwardable. The wrapper properties are ignored by JSON, so only the fields are read and written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavarel
{
    /// <summary>
    /// A row of StaticData/LoginRewards: a reward of a day of a login set, and its picture.
    /// </summary>
    [Serializable]
    public class LoginRewardData : IAwardable
    {
        public string id;
        public string category;
        public string item;
        public string value;
        public string atlasID;
        public string spriteID;

        #region IAwardable
        [JsonIgnore] public string ID { get { return id; } }
        [JsonIgnore] public string Category { get { return category; } }
        [JsonIgnore] public string Item { get { return item; } }
        [JsonIgnore] public string Value { get { return value; } }

        [JsonIgnore]
        public double Quantity
        {
            get
            {
                double quantity;
                // The current culture's number format is used. "10" gives 10; null, empty or "x"
                // give NaN.
                return double.TryParse(value, out quantity) ? quantity : double.NaN;
            }
        }

        /// <summary>
        /// Every login reward reports the same analytics context.
        /// </summary>
        [JsonIgnore] public string Context { get { return "DailyLogin"; } }
        /// <summary>
        /// Always null, so callers reading MetaData must handle null.
        /// </summary>
        [JsonIgnore] public Dictionary<string, string> MetaData { get { return null; } }
        #endregion
    }
}
