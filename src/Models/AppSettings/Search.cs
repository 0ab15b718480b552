/*
 * Search options bound from configuration, holding only an Enabled flag.
 */
namespace UmbraKit.Core.Models.AppSettings;

public class Search
{
    public bool Enabled { get; set; }
}
