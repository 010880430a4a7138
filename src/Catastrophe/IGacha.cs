using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// The summon boxes the game rolls from (<see cref="GachaponManager"/>).
    /// </summary>
    public interface IGacha
    {
        GachaBoxData GetGachaBoxData(string boxID);
        KoReward? GetRandomReward(string boxID, IRestriction<GachaEntryData> restriction = null);
    }
}
