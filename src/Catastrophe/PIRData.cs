/*
 * Describes one PIR reward row loaded from JSON: its type, names, weight, optional daily cap and
 * sprite, with the reward and consolation amounts kept as strings. Typed views parse each string
 * on first read and cache the double. The float and rounded int views derive from that cached
 * double.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/PIR: a reward that the blimp cat can carry. The reward is given doubled when the player
    /// watches the video (<see cref="rewardValue"/>), else the consolation (<see cref="consolationValue"/>).
    /// </summary>
    [Serializable]
    public class PIRData
    {
        public string id;
        public string category;
        public PIRType rewardType;
        public string rewardName;
        public string rewardValue;
        public string consolationValue;
        public string desc;
        public string rarity;
        public int weight;
        public int? maxPerDay;
        public bool isAd;
        public string spriteAtlas;
        public string sprite;

        /// <summary>
        /// Cached parses; null means not parsed yet. Once cached, a later change to the string
        /// field is not seen, and the setters replace the cache without touching the string.
        /// </summary>
        double? mRewardValue;
        double? mConsolationValue;

        [JsonIgnore]
        public double RewardDoubleValue
        {
            get { return mRewardValue ?? (mRewardValue = Parse(rewardValue)).Value; }
            set { mRewardValue = value; }
        }

        [JsonIgnore]
        public float RewardFloatValue { get { return (float)RewardDoubleValue; } }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        [JsonIgnore]
        public int RewardIntValue { get { return (int)Math.Round(RewardDoubleValue); } }

        [JsonIgnore]
        public double ConsolationDoubleValue
        {
            get { return mConsolationValue ?? (mConsolationValue = Parse(consolationValue)).Value; }
            set { mConsolationValue = value; }
        }

        [JsonIgnore]
        public float ConsolationFloatValue { get { return (float)ConsolationDoubleValue; } }

        [JsonIgnore]
        public int ConsolationIntValue { get { return (int)Math.Round(ConsolationDoubleValue); } }

        /// <summary>
        /// Uses the invariant culture, so "1.5" reads the same under any device locale. Empty, null
        /// or malformed text gives 0.
        /// </summary>
        static double Parse(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0.0;
        }
    }
}
