namespace Quavarel.Managers
{
    /// <summary>
    /// Passed to a <see cref="StatAction"/> when a stat reaches a goal.
    /// </summary>
    public class KoStatEvent
    {
        public string stat;
        /// <summary>
        /// The stat's value at the moment it reached the goal.
        /// </summary>
        public double value;
        public double delta;
        public string session;
        public int goalUID;
        public int teir;
    }
}
