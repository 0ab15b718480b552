namespace UmbraKit.Core.Models.AppSettings.CacheSettings;

/// <summary>
/// The default Global key is the default Prefix followed by "|global", so changing Prefix alone
/// leaves Global on the old prefix.
/// </summary>
public class HtmlInjection
{
    /// <summary>
    /// Prefix for cache entry keys
    /// </summary>
    public string Prefix { get; set; } = "html-injection";

    /// <summary>
    /// Key for the global cache entry
    /// </summary>
    public string Global { get; set; } = "html-injection|global";

    /// <summary>
    /// Timeout for cache injections
    /// </summary>
    public int Timeout { get; set; }
}
