/*
 * Checks the content service's home lookups in two ways: through rendered pages fetched from the
 * test server, and directly from a request's host and path with no Umbraco route. Each rendered
 * page prints one "Name: value" line per lookup inside a pre block, and Lookups turns that block
 * into a trimmed line array. It also checks that layout paths fall back to a default view.
 */
using Microsoft.AspNetCore.Http;
using UmbraKit.Core.Services;
using Umbraco.Cms.Core.Models;

namespace UmbraKit.Core.Tests;

[Collection(nameof(EnabledSite))]
public class ContentServiceTests(EnabledSite site)
{
    [Fact]
    public async Task Page_under_a_site_shows_its_home_site_and_nodes()
    {
        var pageA = await Lookups("http://a.localhost/about/");
        var pageB = await Lookups("http://b.localhost/shop/products/");
        // No domain routes this one, so only the walk up to Site A finds Home A.
        var settingsA = await Lookups("http://localhost/settings-a/");

        Assert.Equal(
            new[]
            {
                $"HomeId: {site.HomeA.Id}", $"HomeGuid: {site.HomeA.Key}", "Home: Home A", "Site: Site A",
                "Settings: Settings A", "404: Error", "GlobalLibrary: Library Item", "GlobalSettings: Settings Item",
                "ById: Home A", "ByGuid: Home A",
            },
            pageA);
        Assert.Equal(new[] { "Home: Home B", "Site: Site B", "Settings:", "404:" }, pageB[2..6]);
        Assert.Equal(new[] { $"HomeId: {site.HomeA.Id}", $"HomeGuid: {site.HomeA.Key}" }, settingsA[..2]);
    }

    [Fact]
    public async Task Routed_domain_gives_the_home_when_no_site_is_above()
    {
        var landing = await Lookups("http://c.localhost/");

        // Landing is a root page with no site above it, so its own id is reported as the home.
        Assert.Equal($"HomeId: {site.Landing.Id}", landing[0]);
    }

    [Fact]
    public void Configured_domains_match_host_and_path_outside_a_route()
    {
        var content = site.Get<IUmbraKitContentService>();

        Assert.Equal((site.HomeA.Id, site.HomeA.Key), Home(content, "a.localhost", "/about"));
        // "a.localhost/en" is Site B's domain, so a path under /en resolves to Site B rather than
        // to Home A on the same host.
        Assert.Equal((site.SiteB.Id, site.SiteB.Key), Home(content, "a.localhost", "/en/page"));
        // Landing's domain was stored with an http scheme and still matches a bare host.
        Assert.Equal((site.Landing.Id, site.Landing.Key), Home(content, "c.localhost", "/"));
        // No configured domain matches this host, so the lookups give 0 and Guid.Empty.
        Assert.Equal((0, Guid.Empty), Home(content, "unknown.localhost", "/"));
    }

    [Fact]
    public void Layout_is_the_identifier_view_or_default()
    {
        var layouts = site.Get<IUmbraKitLayoutService>();

        Assert.Equal("~/Views/UmbraKitLookups.cshtml", layouts.GetLayout("~/Views", "UmbraKitLookups"));
        // An identifier with no view gives Default.cshtml in the same folder.
        Assert.Equal("~/Views/Default.cshtml", layouts.GetLayout("~/Views", "Missing"));
    }

    private async Task<string[]> Lookups(string url)
    {
        var html = await site.Factory.CreateClient().GetStringAsync(url);
        // Takes the text between the first <pre> and the first </pre>; adding 5 skips the opening
        // tag itself.
        var pre = html[(html.IndexOf("<pre>") + 5)..html.IndexOf("</pre>")];
        return pre.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }

    private (int, Guid) Home(IUmbraKitContentService content, string host, string path)
    {
        // Sets only a host and a path on the shared accessor, so the service must resolve the home
        // from configured domains alone.
        site.Get<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            Request = { Host = new HostString(host), Path = path },
        };
        return (content.GetHomeId(), content.GetHomeGuid());
    }
}
