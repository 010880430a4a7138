namespace Quavarel.Managers
{
    /// <summary>A row of stat data.</summary>
    public interface IStatData
    {
    }
}
