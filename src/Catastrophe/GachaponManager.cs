/*
 * Loads the summon boxes and the reward pools from JSON resources on first use and keys each by
 * its id. A roll asks the box for its active pools and their weights, keeps the pools that still
 * have an entry with positive weight that passes the restriction, picks a pool and then an entry
 * by weight, and converts the entry to a KoReward. GetAmountAvailable runs the same filtering with
 * the owned-cat restriction to count what is left.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// The summon boxes (StaticData/GachaBoxes) and the reward pools they draw from (StaticData/GachaSources).
    /// A roll picks one of the box's active pools by its weight, then one of the pool's entries by its weight.
    /// </summary>
    public class GachaponManager : KoSingletonManager<GachaponManager>, IGacha
    {
        public const string GACHA_BOX_RESOURCE_PATH = "StaticData/GachaBoxes";
        public const string GACHA_SOURCE_RESOURCE_PATH = "StaticData/GachaSources";

        protected Dictionary<string, GachaBoxData> mBoxes;
        protected Dictionary<string, GachaSourceData> mSources;

        protected Dictionary<string, GachaBoxData> Boxes
        {
            get
            {
                if (mBoxes == null)
                {
                    mBoxes = new Dictionary<string, GachaBoxData>();
                    // Loaded once; when rows share an id, the last one stays. If nothing loads,
                    // the dictionary stays empty and is not loaded again.
                    List<GachaBoxData> rows = KoAssetLoader.LoadJSONList<GachaBoxData>(GACHA_BOX_RESOURCE_PATH, true, true);
                    for (int i = 0; rows != null && i < rows.Count; i++)
                        mBoxes[rows[i].id] = rows[i];
                }
                return mBoxes;
            }
        }

        protected Dictionary<string, GachaSourceData> Sources
        {
            get
            {
                if (mSources == null)
                {
                    mSources = new Dictionary<string, GachaSourceData>();
                    List<GachaSourceData> rows = KoAssetLoader.LoadJSONList<GachaSourceData>(GACHA_SOURCE_RESOURCE_PATH, true, true);
                    for (int i = 0; rows != null && i < rows.Count; i++)
                        mSources[rows[i].id] = rows[i];
                }
                return mSources;
            }
        }

        public GachaBoxData GetGachaBoxData(string boxID)
        {
            GachaBoxData data;
            // A null or unknown id gives null rather than throwing.
            return (boxID != null && Boxes.TryGetValue(boxID, out data)) ? data : null;
        }

        public GachaSourceData GetGachaSourceData(string sourceID)
        {
            GachaSourceData data;
            return (sourceID != null && Sources.TryGetValue(sourceID, out data)) ? data : null;
        }

        /// <summary>
        /// Rolls one reward from a box, among the entries the restriction lets through; null when none is left.
        /// </summary>
        public KoReward? GetRandomReward(string boxID, IRestriction<GachaEntryData> restriction = null)
        {
            GachaBoxData box = GetGachaBoxData(boxID);
            if (box == null)
                return null;

            List<GachaSourceData> sources;
            List<int> sourceWeights;
            List<GachaBoxData.SourceEntry> sourceEntries;
            // The code pairs the i-th weight with the i-th pool, reading both lists by the same
            // index.
            box.GetActiveGachaSources(out sources, out sourceWeights, out sourceEntries);

            // Only the pools that still have an entry to give can be picked.
            List<List<GachaEntryData>> pools = new List<List<GachaEntryData>>();
            List<int> poolWeights = new List<int>();
            for (int i = 0; i < sources.Count; i++)
            {
                List<GachaEntryData> entries = AvailableEntries(sources[i], restriction);
                if (entries.Count > 0)
                {
                    pools.Add(entries);
                    // Weights are kept in step with the pools that remain, so a skipped pool takes
                    // its weight out of the pick.
                    poolWeights.Add(sourceWeights[i]);
                }
            }

            List<GachaEntryData> pool = PickWeighted(pools, poolWeights);
            // No pool left, or pool weights summing to 0 or less, gives null.
            if (pool == null)
                return null;

            // Within the pool each entry's own weight is used; every entry here has a weight above
            // 0.
            List<int> entryWeights = pool.ConvertAll(entry => entry.weight);
            GachaEntryData picked = PickWeighted(pool, entryWeights);
            // The entry becomes a reward through the KoReward conversion, wrapped as nullable so
            // that null can mean nothing was rolled.
            return picked != null ? (KoReward?)(KoReward)picked : null;
        }

        /// <summary>
        /// How many more rolls a box can give: null while it has entries that can come again, else the one-of-a-kind entries left.
        /// </summary>
        public int? GetAmountAvailable(string boxID)
        {
            GachaBoxData box = GetGachaBoxData(boxID);
            // An unknown box counts as 0 left, not as unlimited.
            if (box == null)
                return 0;

            List<GachaSourceData> sources;
            List<int> weights;
            List<GachaBoxData.SourceEntry> entries;
            box.GetActiveGachaSources(out sources, out weights, out entries);

            Gacha.CatOwnedRestriction owned = new Gacha.CatOwnedRestriction();
            int oneOfAKind = 0;
            for (int i = 0; i < sources.Count; i++)
            {
                List<GachaEntryData> available = AvailableEntries(sources[i], owned);
                for (int j = 0; j < available.Count; j++)
                {
                    // An entry that is not locked can be rolled again, so the amount is unlimited
                    // and null is returned at once.
                    if (!available[j].isLocked)
                        return null;
                    // Locked entries that the restriction lets through are counted: pools with 2
                    // and 1 such entries give 3.
                    oneOfAKind++;
                }
            }
            return oneOfAKind;
        }

        protected static List<GachaEntryData> AvailableEntries(GachaSourceData source, IRestriction<GachaEntryData> restriction)
        {
            List<GachaEntryData> entries = new List<GachaEntryData>();
            for (int i = 0; source.entries != null && i < source.entries.Count; i++)
            {
                GachaEntryData entry = source.entries[i];
                // Weight 0 excludes an entry from both rolling and counting, and a null
                // restriction lets every other entry through.
                if (entry.weight > 0 && (restriction == null || restriction.CanUseItem(entry)))
                    entries.Add(entry);
            }
            return entries;
        }

        protected static T PickWeighted<T>(List<T> items, List<int> weights) where T : class
        {
            int total = 0;
            for (int i = 0; i < weights.Count; i++)
                total += weights[i];
            // Weights 0 and 0 give a total of 0 and so null, as does an empty list; otherwise the
            // pick is left to MathTools.GetRandom with the same weights.
            if (items.Count == 0 || total <= 0)
                return null;

            return MathTools.GetRandom(items, weights);
        }
    }
}
