using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UmbraKit.Core.Tests;

/// <summary>
/// The example site booted with a temp SQLite database and the given UmbraKit settings.
/// </summary>
public abstract class Site : IDisposable
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"umbrakit-{Guid.NewGuid():N}.sqlite.db");

    protected Site(bool enabled)
    {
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
        _ = Factory.Services;
    }

    public WebApplicationFactory<Program> Factory { get; }

    public T Get<T>() where T : notnull => Factory.Services.GetRequiredService<T>();

    public void Dispose()
    {
        Factory.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }
}

public sealed class DisabledSite() : Site(false);

public sealed class EnabledSite() : Site(true);

[CollectionDefinition(nameof(EnabledSite))]
public class EnabledSiteCollection : ICollectionFixture<EnabledSite>;

[CollectionDefinition(nameof(DisabledSite))]
public class DisabledSiteCollection : ICollectionFixture<DisabledSite>;
