namespace Quavarel.Managers
{
    /// <summary>
    /// Called when a stat reaches the goal it was registered for (see <see cref="KoStatManager.RegisterGoal"/>).
    /// </summary>
    public delegate void StatAction(KoStatEvent statEvent);
}
