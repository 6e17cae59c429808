// Stand-in for the maker's framework (GALREVAN.Framework.Cache), which can't be had: only the
// members the business layer calls.
using Microsoft.Extensions.Caching.Memory;

namespace GALREVAN.Framework.Cache;

public interface ICacheService
{
    /// <summary>
    /// Returns the value stored under the key, or stores and returns what the loader gives.
    /// </summary>
    Task<T> GetOrCreate<T>(string key, Func<Task<T>> loader);

    void Remove(string key);
}

/// <summary>
/// Keeps values in this process's memory; a host registers it as a singleton.
/// </summary>
public class MemoryCacheService : ICacheService
{
    private readonly MemoryCache _cache = new(new MemoryCacheOptions());

    public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> loader)
    {
        return (await _cache.GetOrCreateAsync(key, _ => loader()))!;
    }

    public void Remove(string key)
    {
        _cache.Remove(key);
    }
}
