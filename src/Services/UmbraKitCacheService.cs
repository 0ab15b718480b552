/*
 * Wraps Umbraco's AppCaches in two layers: a per-request cache that always operates and a runtime
 * cache gated by Cache.Enabled. When caching is disabled, runtime reads without a factory return
 * null or default. Reads with a factory call it each time and return its result unstored, and
 * inserts do nothing. Generic overloads cast the stored object to T.
 */
using UmbraKit.Core.Models.AppSettings;
using Umbraco.Cms.Core.Cache;
using Umbraco.Extensions;

namespace UmbraKit.Core.Services;

public class UmbraKitCacheService : IUmbraKitCacheService
{
    // Services
    private readonly UmbraKitSettings _umbraKitSettings;
    private readonly AppCaches _appCaches;

    public UmbraKitCacheService(UmbraKitSettings umbraKitSettings, AppCaches appCaches)
    {
        _appCaches = appCaches;
        _umbraKitSettings = umbraKitSettings;
    }

    public void RequestCacheInsert(string cacheKey, object value)
    {
        // Request-cache entries last only for the current request and ignore Cache.Enabled.
        _appCaches.RequestCache.Set(cacheKey, value);
    }

    public object? RequestCacheGet(string cacheKey)
    {
        return _appCaches.RequestCache.Get(cacheKey);
    }

    public object? RequestCacheGet(string cacheKey, Func<object> factory)
    {
        // The factory runs only when the key is missing, and its result is stored, so later calls
        // in the same request reuse it.
        return _appCaches.RequestCache.Get(cacheKey, factory);
    }

    public T? RequestCacheGet<T>(string cacheKey)
    {
        // This is a direct cast, so it throws if the stored value is of another type.
        return (T?)_appCaches.RequestCache.Get(cacheKey);
    }

    public T? RequestCacheGet<T>(string cacheKey, Func<object> factory)
    {
        return (T?)_appCaches.RequestCache.Get(cacheKey, factory);
    }

    public object? RuntimeCacheGet(string key)
    {
        return _umbraKitSettings.Cache.Enabled ? _appCaches.RuntimeCache.Get(key) : null;
    }

    public object RuntimeCacheGet(string key, Func<object> factory)
    {
        // With caching off, the factory result is returned without being stored, so the work
        // repeats on every call.
        return _umbraKitSettings.Cache.Enabled ? _appCaches.RuntimeCache.Get(key, factory) : factory.Invoke();
    }

    public object RuntimeCacheGet(string key, Func<object> factory, TimeSpan? timeout, bool isSliding = false)
    {
        // isSliding is passed through, so true lets each access renew the timeout instead of
        // counting it from insertion.
        return _umbraKitSettings.Cache.Enabled ? _appCaches.RuntimeCache.Get(key, factory, timeout, isSliding) : factory.Invoke();
    }

    public T? RuntimeCacheGet<T>(string key)
    {
        return _umbraKitSettings.Cache.Enabled ? (T?)_appCaches.RuntimeCache.Get(key) : default;
    }

    public T RuntimeCacheGet<T>(string key, Func<object> factory)
    {
        return _umbraKitSettings.Cache.Enabled ? (T)_appCaches.RuntimeCache.Get(key, factory) : (T)factory.Invoke();
    }

    public T RuntimeCacheGet<T>(string key, Func<object> factory, TimeSpan? timeout, bool isSliding = false)
    {
        return _umbraKitSettings.Cache.Enabled ? (T)_appCaches.RuntimeCache.Get(key, factory, timeout, isSliding) : (T)factory.Invoke();
    }

    public void RuntimeCacheInsert<T>(string cacheKey, Func<T> getCacheItem, TimeSpan? timeout = null, bool isSliding = false)
    {
        // When caching is disabled this is a no-op and getCacheItem is never invoked.
        if (_umbraKitSettings.Cache.Enabled)
        {
            _appCaches.RuntimeCache.InsertCacheItem(cacheKey, getCacheItem, timeout, isSliding);
        }
    }
}
