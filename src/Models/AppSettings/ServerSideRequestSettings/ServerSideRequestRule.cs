/*
 * One match rule: a Type, Equals by default, and a Value, empty by default.
 */
namespace UmbraKit.Core.Models.AppSettings.ServerSideRequestSettings;

public class ServerSideRequestRule
{
    public ServerSideRequestRuleType Type { get; set; } = ServerSideRequestRuleType.Equals;
    public string Value { get; set; } = string.Empty;
}
