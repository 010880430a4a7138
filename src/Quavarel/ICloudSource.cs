using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Where the cloud save lives: save groups by key.
    /// </summary>
    public interface ICloudSource
    {
        void PushSaveData(Dictionary<string, string> data);

        Dictionary<string, string> GetSaveData();
    }
}
