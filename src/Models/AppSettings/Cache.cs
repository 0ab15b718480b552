/*
 * Cache options: Enabled gates runtime caching; HtmlInjection holds nested settings.
 */
using UmbraKit.Core.Models.AppSettings.CacheSettings;

namespace UmbraKit.Core.Models.AppSettings;

public class Cache
{
    public bool Enabled { get; set; }
    public HtmlInjection HtmlInjection { get; set; } = new();
}
