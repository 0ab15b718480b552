/*
 * Root of the "UmbraKit" section; each nested group starts non-null when its section is absent.
 */
namespace UmbraKit.Core.Models.AppSettings;

public class UmbraKitSettings
{
    public const string SectionName = "UmbraKit";
    public Cache Cache { get; set; } = new();
    public Search Search { get; set; } = new();
    public ServerSideRequestHandling ServerSideRequestHandling { get; set; } = new();
}
