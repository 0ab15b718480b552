/*
 * Domain-match candidate; Rank is the domain-name length, highest rank wins.
 */
namespace UmbraKit.Core.Models;

public class DomainMatch
{
    public int Id { get; set; }
    public string Domain { get; set; } = string.Empty;
    public int Rank { get; set; }
}
