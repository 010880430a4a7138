using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// A prestige gadget the player owns: its row of data and its level. Upgrading it with prestige currency raises its
    /// effect; breaking it down gives back the prestige currency spent on it (<see cref="purchaseCost"/>).
    /// </summary>
    [Serializable]
    public class PrestigeItem
    {
        /// <summary>A row of StaticData/PrestigeItems.</summary>
        [Serializable]
        public class ItemData
        {
            public string id;
            public string nameLoc;
            public string descLoc;
            public string fullDescLoc;
            public string spriteId;
            public string effect;
            public double valuePerLevel;
            public int maxLevel;
            public double baseUpgradeCost;
            public double upgradeModifier = 1;
        }

        public ItemData data;
        public int level = 1;
        /// <summary>The prestige currency spent on the item.</summary>
        public int purchaseCost;

        [JsonIgnore] public int CurrentLevel { get { return level; } }
        /// <summary>The highest level (0: no limit).</summary>
        [JsonIgnore] public int MaxLevel { get { return data.maxLevel; } }
        [JsonIgnore] public double BaseUpgradeCost { get { return data.baseUpgradeCost; } }
        [JsonIgnore] public double UpgradeModifier { get { return data.upgradeModifier; } }
        [JsonIgnore] public string Name { get { return data.nameLoc; } }
        [JsonIgnore] public string Description { get { return data.descLoc; } }

        public void Upgrade()
        {
            if (MaxLevel == 0 || level < MaxLevel)
            {
                level++;
            }
        }

        /// <summary>The values its texts name: its level and its effect now and at the next level.</summary>
        public Dictionary<string, string> GetReplacements()
        {
            return new Dictionary<string, string>
            {
                { "level", level.ToString() },
                { "amount", MathTools.CreateFriendlyNumString(data.valuePerLevel * level) },
                { "nextAmount", MathTools.CreateFriendlyNumString(data.valuePerLevel * (level + 1)) },
            };
        }
    }
}
