/*
 * Checks that the enabled site turns its three configured rules into Umbraco's server-side request
 * predicate, and that the settings bind in configuration order. The Request helper builds a bare
 * request with only a path and is reused by the disabled-site tests.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using UmbraKit.Core.Models.AppSettings;
using UmbraKit.Core.Models.AppSettings.ServerSideRequestSettings;
using Umbraco.Cms.Web.Common.Routing;

namespace UmbraKit.Core.Tests;

[Collection(nameof(EnabledSite))]
public class ComposerTests(EnabledSite site)
{
    [Fact]
    public void Server_side_rules_match_equals_contains_and_regex_paths()
    {
        var handle = site.Get<IOptions<UmbracoRequestOptions>>().Value.HandleAsServerSideRequest;

        Assert.True(handle(Request("/api/ping")));
        Assert.True(handle(Request("/shop/umbrakit/cart")));
        Assert.True(handle(Request("/feed/42")));
        // The Equals rule does not match a path that differs only in case.
        Assert.False(handle(Request("/API/PING")));
        // "latest" is not digits, so the regex ^/feed/\d+$ fails.
        Assert.False(handle(Request("/feed/latest")));
    }

    [Fact]
    public void Site_resolves_the_bound_settings()
    {
        var settings = site.Get<UmbraKitSettings>();

        Assert.True(settings.Cache.Enabled);
        Assert.True(settings.ServerSideRequestHandling.Enabled);
        // The rule order follows the configuration indexes 0, 1 and 2.
        Assert.Equal(
            new[] { (ServerSideRequestRuleType.Equals, "/api/ping"), (ServerSideRequestRuleType.Contains, "/umbrakit/"), (ServerSideRequestRuleType.Regex, @"^/feed/\d+$") },
            settings.ServerSideRequestHandling.Rules.Select(rule => (rule.Type, rule.Value)));
    }

    internal static HttpRequest Request(string path) => new DefaultHttpContext { Request = { Path = path } }.Request;
}
