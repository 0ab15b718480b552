/*
 * Registers the UmbraKit cache, content and layout services as singletons. It binds the "UmbraKit"
 * configuration section into one UmbraKitSettings instance, which is also registered as a
 * singleton for the services to inject. When server-side request handling is enabled, it installs
 * a path predicate on Umbraco's request options. Requests whose path matches any configured rule
 * are then treated as server-side requests.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using UmbraKit.Core.Models.AppSettings;
using ServerSideRequestSettings = UmbraKit.Core.Models.AppSettings.ServerSideRequestSettings;
using UmbraKit.Core.Services;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Web.Common.Routing;

namespace UmbraKit.Core;

public class ContentComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        builder.Services.AddSingleton<IUmbraKitCacheService, UmbraKitCacheService>();
        builder.Services.AddSingleton<IUmbraKitContentService, UmbraKitContentService>();
        builder.Services.AddSingleton<IUmbraKitLayoutService, UmbraKitLayoutService>();

        var umbraKitSettings = new UmbraKitSettings();
        // Binding runs once, at composition, so this instance keeps the values read at startup.
        // The same object is registered below and captured by the predicate.
        builder.Config.GetSection(UmbraKitSettings.SectionName).Bind(umbraKitSettings);
        builder.Services.AddSingleton(umbraKitSettings);

        HandleAsServerSideRequest(builder, umbraKitSettings);
    }

    private void HandleAsServerSideRequest(
        IUmbracoBuilder builder,
        UmbraKitSettings umbraKitSettings)
    {
        // Enabled is read only here, at startup. When it is false, the request options are left
        // untouched and no rule is ever evaluated.
        if (umbraKitSettings.ServerSideRequestHandling.Enabled)
        {
            builder.Services.Configure<UmbracoRequestOptions>(options =>
            {
                options.HandleAsServerSideRequest = httpRequest =>
                {
                    var rules = umbraKitSettings
                        .ServerSideRequestHandling
                        .Rules;

                    var currentPath = httpRequest.Path.ToString();

                    // Rules are tried in list order and the first match returns true. An empty
                    // list makes every request return false.
                    foreach (var rule in rules)
                    {
                        // Equals compares the raw path exactly and case-sensitively, so "/api"
                        // matches "/api" but not "/API" or "/api/".
                        if (rule.Type == ServerSideRequestSettings.ServerSideRequestRuleType.Equals
                            && currentPath == rule.Value)
                        {
                            return true;
                        }

                        // Contains is an ordinal substring test, so a value of "/api" matches both
                        // "/api/items" and "/v1/api".
                        if (rule.Type == ServerSideRequestSettings.ServerSideRequestRuleType.Contains
                            && currentPath.Contains(rule.Value))
                        {
                            return true;
                        }

                        // A new Regex is built on every request for each Regex rule; an invalid
                        // pattern throws here at request time, not at startup.
                        if (rule.Type == ServerSideRequestSettings.ServerSideRequestRuleType.Regex
                            && new System.Text.RegularExpressions.Regex(rule.Value).IsMatch(currentPath))
                        {
                            // IsMatch searches the whole path, so an unanchored pattern such as
                            // "api" matches anywhere; a pattern needs ^ and $ to match the full
                            // path.
                            return true;
                        }
                    }

                    return false;
                };
            });
        }
    }
}
