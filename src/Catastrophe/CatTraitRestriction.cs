using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatInstance"/> unless it has a trait (<see cref="CatInstance.GetTraits"/>).
    /// </summary>
    public class CatTraitRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {
        protected ActorTrait trait;

        public CatTraitRestriction(ActorTrait Trait)
        {
            trait = Trait;
        }

        public bool CanUseItem(CatInstance cat)
        {
            return cat.GetTraits().Contains(trait);
        }

        public bool CanUseItem(IItem item)
        {
            return item is CatInstance && CanUseItem(item as CatInstance);
        }
    }
}
