using System;

namespace Quavarel.Utils
{
    /// <summary>
    /// Marks the method that saves a save format version (see <see cref="KoSerializationHelper"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class VersionedSaveMethod : Attribute
    {
        public readonly Version saveVersion;

        public VersionedSaveMethod(string saveVersion)
        {
            this.saveVersion = new Version(saveVersion);
        }
    }
}
