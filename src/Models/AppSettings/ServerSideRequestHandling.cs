/*
 * Enabled switch plus ordered rules for server-side request path matching.
 */
namespace UmbraKit.Core.Models.AppSettings;

public class ServerSideRequestHandling
{
    public bool Enabled { get; set; }
    public List<ServerSideRequestSettings.ServerSideRequestRule> Rules { get; set; } = new();
}
