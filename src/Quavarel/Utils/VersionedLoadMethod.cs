using System;

namespace Quavarel.Utils
{
    /// <summary>
    /// Marks the method that loads a save format version (see <see cref="KoSerializationHelper"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class VersionedLoadMethod : Attribute
    {
        public readonly Version saveVersion;

        public VersionedLoadMethod(string saveVersion)
        {
            this.saveVersion = new Version(saveVersion);
        }
    }
}
