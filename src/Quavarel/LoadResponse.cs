namespace Quavarel
{
    /// <summary>
    /// What a <see cref="ILoadable"/> reports once its load has run.
    /// </summary>
    public struct LoadResponse
    {
        public bool loadComplete;
        public bool success;
        public string message;
    }
}
