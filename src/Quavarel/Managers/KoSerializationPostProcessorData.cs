using System.Collections.Generic;

namespace Quavarel.Managers
{
    /// <summary>
    /// What the cloud save post processor script receives after a cloud save.
    /// </summary>
    public class KoSerializationPostProcessorData
    {
        /// <summary>
        /// Extra key-value pairs handed to the script along with the save.
        /// </summary>
        public Dictionary<string, string> customData;
        public int saveNumber;
    }
}
