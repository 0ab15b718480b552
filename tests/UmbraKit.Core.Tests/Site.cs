/*
 * Test fixtures boot the example Program in process through WebApplicationFactory, each on its own
 * temporary SQLite file and with in-memory UmbraKit settings. The fixture's enabled flag switches
 * the cache and server-side request handling together. EnabledSite then seeds content types,
 * published pages and domains through the running site's services. Collection definitions give
 * each collection one shared fixture. Parallelization is off for the whole assembly, so tests that
 * set the shared HttpContextAccessor, or that rely on the rewritten view file, never overlap.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.ContentEditing;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using File = System.IO.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UmbraKit.Core.Tests;

/// <summary>
/// The example site booted with a temp SQLite database and the given UmbraKit settings.
/// </summary>
public abstract class Site : IDisposable
{
    /// <summary>
    /// The GUID in N format makes the file name unique for each fixture instance.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"umbrakit-{Guid.NewGuid():N}.sqlite.db");

    protected Site(bool enabled)
    {
        // The imaging secret is random for each run, built from 16 GUID bytes. The rule indexes 0
        // to 2 bind as a list in that order.
        var settings = new Dictionary<string, string>
        {
            ["ConnectionStrings:umbracoDbDSN"] = $"Data Source={_database};Cache=Shared;Foreign Keys=True;Pooling=True",
            ["Umbraco:CMS:Imaging:HMACSecretKey"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
            ["UmbraKit:Cache:Enabled"] = enabled.ToString(),
            ["UmbraKit:ServerSideRequestHandling:Enabled"] = enabled.ToString(),
            ["UmbraKit:ServerSideRequestHandling:Rules:0:Type"] = "Equals",
            ["UmbraKit:ServerSideRequestHandling:Rules:0:Value"] = "/api/ping",
            ["UmbraKit:ServerSideRequestHandling:Rules:1:Type"] = "Contains",
            ["UmbraKit:ServerSideRequestHandling:Rules:1:Value"] = "/umbrakit/",
            ["UmbraKit:ServerSideRequestHandling:Rules:2:Type"] = "Regex",
            ["UmbraKit:ServerSideRequestHandling:Rules:2:Value"] = @"^/feed/\d+$",
        };
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            foreach (var (key, value) in settings)
            {
                builder.UseSetting(key, value);
            }
        });
        // Reading Services builds and starts the host now, so the site boots in the constructor
        // and EnabledSite can resolve services straight away.
        _ = Factory.Services;
    }

    public WebApplicationFactory<Program> Factory { get; }

    /// <summary>
    /// Resolves from the root provider and throws if the type is not registered.
    /// </summary>
    public T Get<T>() where T : notnull => Factory.Services.GetRequiredService<T>();

    /// <summary>
    /// The host is disposed first, and the pooled SQLite connections are cleared before the
    /// database file is deleted.
    /// </summary>
    public virtual void Dispose()
    {
        Factory.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }
}

/// <summary>
/// Same rules as the enabled site, with the cache and server-side handling switched off.
/// </summary>
public sealed class DisabledSite() : Site(false);

/// <summary>
/// The enabled site with one content tree, every page on the example's view:
/// Site A > Home A > About, Error; Site A > Settings A; Site B > Home B > Products;
/// Global Library > Library Item; Global Settings > Settings Item; Landing (a root page).
/// Domains: Home A "a.localhost", Home B "b.localhost/shop", Site B "a.localhost/en",
/// Landing "http://c.localhost" (stored with a scheme).
/// </summary>
public sealed class EnabledSite : Site
{
    private readonly string _viewFile;
    private readonly byte[] _view;
    private readonly ITemplate _template;

    public EnabledSite() : base(true)
    {
        // Creating the template re-saves its view file; Dispose puts the file back as it was.
        _viewFile = Path.Combine(Get<IWebHostEnvironment>().ContentRootPath, "Views", "UmbraKitLookups.cshtml");
        // The original bytes are kept so that Dispose can restore the view exactly.
        _view = File.ReadAllBytes(_viewFile);
        // The alias matches the view file name, and the template's content is the view's current
        // text. The call is waited on synchronously because constructors cannot await.
        _template = Get<ITemplateService>()
            .CreateAsync("UmbraKit Lookups", "UmbraKitLookups", File.ReadAllText(_viewFile), Constants.Security.SuperUserKey)
            .GetAwaiter().GetResult().Result!;
        foreach (var alias in new[] { "site", "home", "page", "error404", "siteSettings", "globalLibrary", "globalSettings", "landing" })
        {
            // Parent -1 and AllowedAsRoot let pages of each type be created at the root.
            var type = new ContentType(Get<IShortStringHelper>(), -1) { Alias = alias, Name = alias, AllowedAsRoot = true };
            Get<IContentTypeService>().CreateAsync(type, Constants.Security.SuperUserKey).GetAwaiter().GetResult();
        }

        // Each parent is saved before its children, so the children can use its Id.
        SiteA = Page("Site A", -1, "site");
        HomeA = Page("Home A", SiteA.Id, "home");
        Page("About", HomeA.Id, "page");
        Page("Error", HomeA.Id, "error404");
        Page("Settings A", SiteA.Id, "siteSettings");
        SiteB = Page("Site B", -1, "site");
        var homeB = Page("Home B", SiteB.Id, "home");
        Page("Products", homeB.Id, "page");
        // The inner call creates Global Library first and passes its Id as the parent.
        Page("Library Item", Page("Global Library", -1, "globalLibrary").Id, "page");
        Page("Settings Item", Page("Global Settings", -1, "globalSettings").Id, "page");
        Landing = Page("Landing", -1, "landing");

        Domain(HomeA, "a.localhost");
        Domain(homeB, "b.localhost/shop");
        // This shares Home A's host and adds an /en path segment.
        Domain(SiteB, "a.localhost/en");
        Domain(Landing, "http://c.localhost");
    }

    public IContent SiteA { get; }
    public IContent HomeA { get; }
    public IContent SiteB { get; }
    public IContent Landing { get; }

    public override void Dispose()
    {
        // The view file is restored only after the site has been shut down.
        base.Dispose();
        File.WriteAllBytes(_viewFile, _view);
    }

    /// <summary>
    /// Creates, assigns the shared template, saves and publishes all cultures ("*"). It returns the
    /// saved content with its Id and Key set.
    /// </summary>
    private IContent Page(string name, int parentId, string alias)
    {
        var contentService = Get<IContentService>();
        var content = contentService.Create(name, parentId, alias);
        content.TemplateId = _template.Id;
        contentService.Save(content);
        contentService.Publish(content, new[] { "*" });
        return content;
    }

    private void Domain(IContent content, string domainName)
    {
        // Gives the node one en-US domain, addressed by its key.
        Get<IDomainService>().UpdateDomainsAsync(content.Key, new DomainsUpdateModel
        {
            Domains = new[] { new DomainModel { DomainName = domainName, IsoCode = "en-US" } },
        }).GetAwaiter().GetResult();
    }
}

/// <summary>
/// The collection gets one EnabledSite, created before its first test and disposed after its last.
/// </summary>
[CollectionDefinition(nameof(EnabledSite))]
public class EnabledSiteCollection : ICollectionFixture<EnabledSite>;

[CollectionDefinition(nameof(DisabledSite))]
public class DisabledSiteCollection : ICollectionFixture<DisabledSite>;
