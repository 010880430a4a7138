namespace Quavarel.Managers
{
    /// <summary>
    /// A goal on a stat of a session: when the comparator holds for the stat and the value, the action fires.
    /// </summary>
    public class KoStatGoal
    {
        public int uid;
        public int teir;
        public double value;
        public ValueComparator<double> comparator;
        public StatAction action;
        public object owner;
        public bool removeOnFire;
    }
}
