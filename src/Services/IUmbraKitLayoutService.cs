/*
 * Declares one call that returns a layout string for a path and identifier.
 */
namespace UmbraKit.Core.Services;

public interface IUmbraKitLayoutService
{
    string GetLayout(string path, string identifier);
}
