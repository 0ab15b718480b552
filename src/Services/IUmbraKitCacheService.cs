namespace UmbraKit.Core.Services;

public interface IUmbraKitCacheService
{
    /// <summary>
    /// Inserts a value into the cache for the current request
    /// </summary>
    void RequestCacheInsert(string cacheKey, object? value);

    /// <summary>
    /// Gets a value from the cache for the current request
    /// </summary>
    object? RequestCacheGet(string cacheKey);

    /// <summary>
    /// Same key space as the single-argument overload; the factory supplies the value when the key
    /// is absent.
    /// </summary>
    object? RequestCacheGet(string cacheKey, Func<object?> factory);

    /// <summary>
    /// Generic overloads share keys with the object overloads, so one key should hold one type.
    /// </summary>
    T? RequestCacheGet<T>(string cacheKey);
    /// <summary>
    /// The factory still returns object, not T.
    /// </summary>
    T? RequestCacheGet<T>(string cacheKey, Func<object?> factory);

    /// <summary>
    /// Gets a value from the cache for the application lifetime
    /// </summary>
    object? RuntimeCacheGet(string key);

    /// <summary>
    /// Gets a value from the cache for the application lifetime
    /// </summary>
    /// <param name="factory">The function that returns the value if not present in cache</param>
    object? RuntimeCacheGet(string key, Func<object?> factory);

    /// <summary>
    /// Gets a value from the cache for the application lifetime
    /// </summary>
    /// <param name="factory">The function that returns the value if not present in cache</param>
    /// <param name="timeout">The time after which the value is evicted from the cache</param>
    /// <param name="isSliding">If this is set to true, the clock will reset every time a value is retrieved from it</param>
    object? RuntimeCacheGet(string key, Func<object?> factory, TimeSpan? timeout, bool isSliding = false);

    /// <summary>
    /// Runtime entries live for the application lifetime unless a timeout is given, so keys must
    /// not be per-request.
    /// </summary>
    T? RuntimeCacheGet<T>(string key);
    T? RuntimeCacheGet<T>(string key, Func<object?> factory);
    /// <summary>
    /// With isSliding true, each read restarts the timeout, so a frequently read entry may never
    /// expire.
    /// </summary>
    T? RuntimeCacheGet<T>(string key, Func<object?> factory, TimeSpan? timeout, bool isSliding = false);

    /// <summary>
    /// Insert a value to the runtime cache
    /// </summary>
    void RuntimeCacheInsert<T>(string cacheKey, Func<T> getCacheItem, TimeSpan? timeout = null, bool isSliding = false);
}
