using System;
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A restriction for filtering out <see cref="CatInstance"/> out if they do not match
    /// an <see cref="ActorID"/> (<see cref="CatInstance.data"/>.<see cref="CatData.actorID"/>).
    /// </summary>
    public class CatActorIDRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {
        protected ActorID id;

        /// <summary>
        /// Creates a new <see cref="CatActorIDRestriction"/> with the specified <see cref="ActorID"/>.
        /// </summary>
        /// <param name="ID">the <see cref="ActorID"/> that is being filtered out.</param>
        public CatActorIDRestriction(ActorID ID)
        {
            id = ID;
        }

        /// <summary>
        /// Returns if a cat is actioned by this restriction (id == <see cref="CatInstance.data"/>.<see cref="CatData.actorID"/>).
        /// </summary>
        public bool CanUseItem(CatInstance cat)
        {
            return cat.data.actorID == id;
        }

        /// <summary>
        /// Returns if a cat is actioned by this restriction (id == <see cref="CatInstance.data"/>.<see cref="CatData.actorID"/>).
        /// </summary>
        public bool CanUseItem(IItem item)
        {
            // Items that are not cats never match.
            return item is CatInstance && (item as CatInstance).data.actorID == id;
        }

        /// <summary>
        /// This lets one instance be reused for other actors without reallocating.
        /// </summary>
        public void SetActorID(ActorID actorID)
        {
            id = actorID;
        }
    }

    /// <summary>
    ///  A restriction for filtering out <see cref="CatInstance"/> out if they do not appear in the list 
    ///  of favorites (<see cref="PlayerInfo.favoriteCats"/>).
    /// </summary>
    public class CatFavoriteRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {
        /// <summary>
        /// Creates a new <see cref="CatFavoriteRestriction"/>.
        /// </summary>
        public CatFavoriteRestriction()
        {
        }

        /// <summary>
        /// Returns if a cat's is actioned by this restriction (<see cref="PlayerInfo.favoriteCats"/> contains <see cref="CatInstance.data"/>.<see cref="CatData.actorID"/>).
        /// </summary>
        public bool CanUseItem(CatInstance cat)
        {
            // The favourites are read on every call, so the result follows the current PlayerInfo.
            return KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(cat.data.actorID);
        }

        /// <summary>
        /// Returns if a cat is actioned by this restriction (<see cref="PlayerInfo.favoriteCats"/> contains <see cref="CatInstance.data"/>.<see cref="CatData.actorID"/>).
        /// </summary>
        public bool CanUseItem(IItem item)
        {
            return item is CatInstance && KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains((item as CatInstance).data.actorID);
        }
    }

    /// <summary>
    ///     A restriction for filtering out <see cref="CatInstance"/> unless the inventory holds at least two cats of the same
    ///     <see cref="ActorID"/> at one star level from 1 to 4.
    /// </summary>
    public class CatMergableRestriction : IRestriction<CatInstance>, IRestriction<IItem>
    {

        /// <summary>
        /// Creates a new <see cref="CatMergableRestriction"/>.
        /// </summary>
        public CatMergableRestriction()
        {
        }

        /// <summary>
        /// Returns if at least two cats with this cat's <see cref="CatData.actorID"/> share a star level from 1 to 4.
        /// </summary>
        public bool CanUseItem(CatInstance cat)
        {
            bool canMerge = false;
            // The loop stops at the first star level holding two or more copies. The count covers
            // the whole inventory, so it does not depend on this cat's own star level. For
            // example, two copies at star 3 make any cat of that actor mergable. Star levels above
            // 4 are never checked.
            for (int i = 1; i <= 4 && !canMerge; ++i)
            {
                canMerge = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(cat.data.actorID), new CatStarRestriction(i)) >= 2;
            }
            return canMerge;
        }

        /// <summary>
        /// Returns if the item is a <see cref="CatInstance"/> that can be merged (see <see cref="CanUseItem(CatInstance)"/>).
        /// </summary>
        public bool CanUseItem(IItem item)
        {
            return item is CatInstance && CanUseItem(item as CatInstance);
        }
    }

    
}
