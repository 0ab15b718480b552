/*
 * Declares content lookups: the home node's int id and Guid, nodes by int id or Guid, and the
 * home, site, settings, 404, global library and global settings nodes, each returned as a nullable
 * T.
 */
using Umbraco.Cms.Core.Models.PublishedContent;

namespace UmbraKit.Core.Services;

public interface IUmbraKitContentService
{
    int GetHomeId();
    Guid GetHomeGuid();
    T? GetHome<T>() where T : class;
    T? GetById<T>(int nodeId) where T : class;
    T? GetById<T>(Guid nodeGuid) where T : class;
    T? GetSite<T>() where T : class;
    T? GetSettings<T>() where T : class, IPublishedContent;
    T? Get404Page<T>() where T : class, IPublishedContent;
    T? GetGlobalLibrary<T>() where T : class, IPublishedContent;
    T? GetGlobalSettings<T>() where T : class, IPublishedContent;
}
