using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatInstance"/> unless it has a rarity (<see cref="CatInstance.Rarity"/>).
    /// </summary>
    public class CatRarityRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {
        protected CatRarity rarity;

        public CatRarityRestriction(CatRarity Rarity)
        {
            rarity = Rarity;
        }

        public bool CanUseItem(CatInstance cat)
        {
            return cat.Rarity == rarity;
        }

        public bool CanUseItem(IItem item)
        {
            return item is CatInstance && CanUseItem(item as CatInstance);
        }
    }
}
