using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// The player's cats that are not in a slot (the cats in the slots are in <see cref="PlayerInfo.tickerSaves"/>),
    /// and the buffs they give.
    /// </summary>
    public class CatInventoryManager : KoInventoryManager
    {
        public const string BUFFS_RECONSTRUCTED = "buffsReconstructed";

        public static new CatInventoryManager Get => KoSingletonManager<KoInventoryManager>.Get as CatInventoryManager;

        #region Restrictions

        /// <summary>Keeps the cats with a number of stars.</summary>
        public class CatStarRestriction : Catastrophe.CatStarRestriction
        {
            public CatStarRestriction(int stars) : base(stars)
            {
            }
        }

        /// <summary>Keeps the cats of one kind.</summary>
        public class CatIDRestriction : CatActorIDRestriction
        {
            public CatIDRestriction(ActorID id) : base(id)
            {
            }
        }

        /// <summary>Keeps the unique cats (or the others).</summary>
        public class CatUniqueRestriction : IRestriction<CatInstance>, IRestriction<IItem>
        {
            protected bool unique;

            public CatUniqueRestriction(bool isUnique)
            {
                unique = isUnique;
            }

            public bool CanUseItem(CatInstance cat)
            {
                return cat.data.isUnique == unique;
            }

            public bool CanUseItem(IItem item)
            {
                return item is CatInstance && CanUseItem(item as CatInstance);
            }
        }

        /// <summary>Keeps the collared (locked-in) cats (or the others).</summary>
        public class CatCollarRestriction : IRestriction<CatInstance>, IRestriction<IItem>
        {
            protected bool collared;

            public CatCollarRestriction(bool isCollared)
            {
                collared = isCollared;
            }

            public bool CanUseItem(CatInstance cat)
            {
                return cat.IsLocked == collared;
            }

            public bool CanUseItem(IItem item)
            {
                return item is CatInstance && CanUseItem(item as CatInstance);
            }
        }

        /// <summary>Keeps the bonuses that belong to one kind of cat.</summary>
        public class CatBonusOwnerTypeRestriction : IRestriction<CatBonus>
        {
            protected ActorID owner;

            public CatBonusOwnerTypeRestriction(ActorID ownerID)
            {
                owner = ownerID;
            }

            public bool CanUseItem(CatBonus bonus)
            {
                return bonus.bonusOwner == owner;
            }
        }

        #endregion

        /// <summary>Adds a cat; when asked, the buffs are rebuilt for it.</summary>
        public bool AddItem(IItem item, bool reconstructBuffs)
        {
            bool added = AddItem(item);
            if (added && reconstructBuffs)
            {
                ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(item as CatInstance));
            }
            return added;
        }

        /// <summary>
        /// Tells everything that caches a buff, an ability or a modifier to rebuild it: what changed, or everything.
        /// </summary>
        public void ReconstructBuffsAndAbilities(ModifierChangedEvent changedEvent = null)
        {
            KoEvents.DispatchEvent(BUFFS_RECONSTRUCTED, changedEvent ?? ModifierChangedEvent.RebuildEverything);
        }

        /// <summary>
        /// The bonuses of the cats: of every cat kind in the tables, or only of the kinds the player owns.
        /// </summary>
        public IEnumerator<CatBonus> GetCatBonuses(bool includeUnownedCats, params IRestriction<CatBonus>[] restrictions)
        {
            List<CatData> cats = new List<CatData>();
            if (includeUnownedCats)
            {
                cats.AddRange(CharacterManager.Get.GetAllCatData());
            }
            else
            {
                List<CatInstance> owned = GetItemsOfType<CatInstance>();
                for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
                    owned.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                for (int i = 0; i < owned.Count; i++)
                {
                    if (owned[i] != null && owned[i].data != null && !cats.Contains(owned[i].data))
                        cats.Add(owned[i].data);
                }
            }

            for (int i = 0; i < cats.Count; i++)
            {
                if (cats[i].bonuses == null)
                    continue;

                for (int j = 0; j < cats[i].bonuses.Count; j++)
                {
                    CatBonus bonus = cats[i].bonuses[j];
                    if (CanUseItem(bonus, restrictions))
                        yield return bonus;
                }
            }
        }

        /// <summary>
        /// Whom a cat's active buffs reach: itself, every cat (of a trait), or the cats close to it (of a trait).
        /// </summary>
        public void FindCatTypesThatThisCatBuffs(CatInstance cat, out bool selfBuff, out bool globalBuff, out ActorTrait globalBuffTrait, out bool closeBuff, out ActorTrait closeBuffTrait)
        {
            selfBuff = false;
            globalBuff = false;
            globalBuffTrait = ActorTrait.None;
            closeBuff = false;
            closeBuffTrait = ActorTrait.None;

            if (cat == null || cat.data == null)
                return;

            List<CatBuff> buffs = cat.GetActiveBuffsAfterModifications();
            for (int i = 0; i < buffs.Count; i++)
            {
                BuffData buff = buffs[i].Buff;
                if (buff == null)
                    continue;

                switch (buff.target)
                {
                    case "Self":
                        selfBuff = true;
                        break;
                    case "Close":
                    case "Previous":
                    case "Next":
                        closeBuff = true;
                        closeBuffTrait = buff.targetTrait;
                        break;
                    default:
                        globalBuff = true;
                        globalBuffTrait = buff.targetTrait;
                        break;
                }
            }
        }
    }
}
