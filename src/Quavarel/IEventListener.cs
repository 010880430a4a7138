namespace Quavarel
{
    /// <summary>
    /// Marks an object that registers callbacks with <see cref="KoEvents"/>; it is the key under which they are kept and removed.
    /// </summary>
    public interface IEventListener
    {
    }
}
