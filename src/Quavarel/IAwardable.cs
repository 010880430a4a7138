using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Something that can be given to the player: an item of a category, in some quantity.
    /// </summary>
    public interface IAwardable
    {
        string ID { get; }

        /// <summary>The kind of reward (a <see cref="RewardCategory"/> name).</summary>
        string Category { get; }

        string Item { get; }

        /// <summary>The amount as written in the data.</summary>
        string Value { get; }

        /// <summary>The amount as a number (NaN if <see cref="Value"/> is not one).</summary>
        double Quantity { get; }

        /// <summary>Where the reward comes from, for analytics.</summary>
        string Context { get; }

        Dictionary<string, string> MetaData { get; }
    }
}
