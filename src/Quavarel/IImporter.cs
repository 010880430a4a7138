using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Collects the instances of the classes marked with <see cref="AutoImport"/> for a system.
    /// </summary>
    public interface IImporter
    {
        List<T> ImportAll<T>(Type callingType);
    }
}
