namespace IXRORA.Terminal
{
    /// <summary>
    /// Keeps the unit's replies by command line while enabled, so a snapshot asks the unit each
    /// command only once.
    /// </summary>
    public class TerminalCommandCacheManager : ICacheManager
    {
        private readonly Dictionary<string, string> _cache = [];

        public bool IsEnabled { get; private set; }

        public void EnableCache() => IsEnabled = true;

        public void DisableCache() => IsEnabled = false;

        public void ClearCache() => _cache.Clear();

        public void UpdateCache(string key, string value) => _cache[key] = value;

        /// <summary>
        /// Null when nothing is kept under the key.
        /// </summary>
        public string? GetCache(string key) => _cache.GetValueOrDefault(key);
    }
}
