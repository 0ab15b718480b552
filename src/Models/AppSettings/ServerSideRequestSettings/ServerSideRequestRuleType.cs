/*
 * Lists the three match kinds a rule can name: Regex, Equals and Contains.
 */
namespace UmbraKit.Core.Models.AppSettings.ServerSideRequestSettings;

public enum ServerSideRequestRuleType
{
    Regex,
    Equals,
    Contains
}
