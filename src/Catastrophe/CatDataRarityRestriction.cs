using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatData"/> unless it has a rarity (<see cref="CatData.defaultRarity"/>).
    /// </summary>
    public class CatDataRarityRestriction : IRestriction<CatData>
    {
        protected CatRarity rarity;

        public CatDataRarityRestriction(CatRarity Rarity)
        {
            rarity = Rarity;
        }

        public bool CanUseItem(CatData data)
        {
            return data.defaultRarity == rarity;
        }
    }
}
