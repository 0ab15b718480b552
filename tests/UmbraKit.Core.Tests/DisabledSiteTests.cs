/*
 * Runs the same rules and cache calls on the disabled site. Matching paths are not treated as
 * server-side, and the runtime cache neither stores nor returns anything.
 */
using Microsoft.Extensions.Options;
using UmbraKit.Core.Services;
using Umbraco.Cms.Web.Common.Routing;

namespace UmbraKit.Core.Tests;

[Collection(nameof(DisabledSite))]
public class DisabledSiteTests(DisabledSite site)
{
    [Fact]
    public void Server_side_rules_are_not_installed()
    {
        var handle = site.Get<IOptions<UmbracoRequestOptions>>().Value.HandleAsServerSideRequest;

        // This path matches the Equals rule on the enabled site.
        Assert.False(handle(ComposerTests.Request("/api/ping")));
    }

    [Fact]
    public void Runtime_cache_runs_the_factory_every_call_and_stores_nothing()
    {
        var cache = site.Get<IUmbraKitCacheService>();
        var calls = 0;

        cache.RuntimeCacheGet("disabled", () => ++calls);
        cache.RuntimeCacheGet("disabled", () => ++calls);
        cache.RuntimeCacheInsert("disabled-insert", () => "value");

        Assert.Equal(2, calls);
        // Without a factory, nothing stored means null, including the key that was just inserted.
        Assert.Null(cache.RuntimeCacheGet("disabled"));
        Assert.Null(cache.RuntimeCacheGet("disabled-insert"));
    }
}
