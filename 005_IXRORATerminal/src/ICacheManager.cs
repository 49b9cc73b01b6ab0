/*
 * A string key/value cache that can be enabled, disabled or cleared; GetCache may return null.
 */
namespace IXRORA.Terminal
{
    public interface ICacheManager
    {
        bool IsEnabled { get; }

        void EnableCache();

        void DisableCache();

        void ClearCache();

        void UpdateCache(string key, string value);

        string? GetCache(string key);
    }
}
