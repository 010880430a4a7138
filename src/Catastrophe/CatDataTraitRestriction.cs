using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatData"/> unless it has a trait (<see cref="CatData.HasTrait"/>).
    /// </summary>
    public class CatDataTraitRestriction : IRestriction<CatData>
    {
        protected ActorTrait trait;

        public CatDataTraitRestriction(ActorTrait Trait)
        {
            trait = Trait;
        }

        public bool CanUseItem(CatData data)
        {
            return data.HasTrait(trait);
        }
    }
}
