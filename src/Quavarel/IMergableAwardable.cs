namespace Quavarel
{
    /// <summary>
    /// A reward that can be added to another of the same kind (see <see cref="Managers.KoRewardManager.MergeRewards"/>).
    /// </summary>
    public interface IMergableAwardable : IAwardable
    {
        bool CanMergeWith(IMergableAwardable other);

        IMergableAwardable MergeWith(IMergableAwardable other);
    }
}
