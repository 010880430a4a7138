namespace Quavarel.Managers
{
    /// <summary>
    /// Compares a value (lhs) with a goal (rhs).
    /// </summary>
    public delegate bool ValueComparator<T>(T lhs, T rhs);
}
