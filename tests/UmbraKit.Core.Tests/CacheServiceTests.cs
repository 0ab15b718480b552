/*
 * Runs the UmbraKit cache service on the shared enabled site. Runtime entries are computed once
 * per key, and later reads ignore a new factory. Request entries can be inserted, or produced by a
 * factory, and then read back.
 */
using Microsoft.AspNetCore.Http;
using UmbraKit.Core.Services;

namespace UmbraKit.Core.Tests;

[Collection(nameof(EnabledSite))]
public class CacheServiceTests(EnabledSite site)
{
    [Fact]
    public void Runtime_cache_runs_the_factory_once_for_a_key()
    {
        var cache = site.Get<IUmbraKitCacheService>();
        var calls = 0;

        Assert.Equal("value", cache.RuntimeCacheGet("runtime-once", () => { calls++; return "value"; }));
        // This factory would give "other", so getting "value" with one call in total shows the
        // first result was stored.
        Assert.Equal("value", cache.RuntimeCacheGet("runtime-once", () => { calls++; return "other"; }));
        Assert.Equal("value", cache.RuntimeCacheGet("runtime-once"));
        Assert.Equal(1, calls);
    }

    [Fact]
    public void Request_cache_returns_inserted_and_factory_values()
    {
        // The request cache below works in this new context, which is set on the shared accessor.
        site.Get<IHttpContextAccessor>().HttpContext = new DefaultHttpContext();
        var cache = site.Get<IUmbraKitCacheService>();

        cache.RequestCacheInsert("request-inserted", "inserted");

        Assert.Equal("inserted", cache.RequestCacheGet("request-inserted"));
        Assert.Equal("made", cache.RequestCacheGet<string>("request-made", () => "made"));
        Assert.Equal("made", cache.RequestCacheGet("request-made"));
    }
}
