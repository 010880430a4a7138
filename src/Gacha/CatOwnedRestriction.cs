using System;
using Catastrophe;
using Quavarel;

namespace Gacha
{
    /// <summary>
    /// Leaves out the one-of-a-kind summon entries (locked entries, unique cats) whose cat the player already owns,
    /// so a box gives those only once. Other entries, duplicates included, stay in.
    /// </summary>
    public class CatOwnedRestriction : IRestriction<GachaEntryData>
    {
        public bool CanUseItem(GachaEntryData entry)
        {
            ActorID actorID;
            if (entry == null || !Enum.TryParse(entry.value, out actorID))
                return entry != null;

            CatData data = CharacterManager.Get.GetCatData(actorID);
            bool oneOfAKind = entry.isLocked || (data != null && data.isUnique);
            return !oneOfAKind || PlayerInfo.Get.GetCatCount(actorID) == 0;
        }
    }
}
