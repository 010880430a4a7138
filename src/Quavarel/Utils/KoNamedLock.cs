namespace Quavarel.Utils
{
    /// <summary>
    /// A lock held on a <see cref="MultiLock"/>; its name tells who holds it.
    /// </summary>
    public class KoNamedLock
    {
        public string Name { get; private set; }

        public KoNamedLock(string name)
        {
            Name = name;
        }
    }
}
