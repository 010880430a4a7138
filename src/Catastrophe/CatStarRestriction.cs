using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatInstance"/> unless it has a number of stars
    /// (<see cref="CatInstance.NumberOfBoostedStars"/>).
    /// </summary>
    public class CatStarRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {
        protected int stars;

        public CatStarRestriction(int Stars)
        {
            stars = Stars;
        }

        public bool CanUseItem(CatInstance cat)
        {
            return cat.NumberOfBoostedStars == stars;
        }

        public bool CanUseItem(IItem item)
        {
            return item is CatInstance && CanUseItem(item as CatInstance);
        }

        public void SetStar(int Stars)
        {
            stars = Stars;
        }
    }
}
