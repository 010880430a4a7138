using System;

namespace Quavarel
{
    /// <summary>
    /// A trusted clock (the server's), which <see cref="Managers.KoTimeManager"/> reads for internet time.
    /// </summary>
    public interface ITimeSource
    {
        DateTime? CurrentTime { get; }

        void InvalidateTime();

        /// <summary>
        /// Downloads the time and calls back with it (null on failure) and the errors met.
        /// </summary>
        void DownloadTime(Action<DateTime?, string> callback);
    }
}
