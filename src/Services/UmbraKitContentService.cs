/*
 * Locates the current site's home, site, settings, 404 and global nodes in Umbraco's published
 * content. Home resolution first tries the current page's ancestry, then the domain Umbraco
 * matched for the request. Failing both, it prefix-matches host plus path against every stored
 * domain and keeps the longest. The id and GUID variants repeat this logic and cache their answer
 * per request. GetSite steps to the home node's parent, and GetSettings and Get404Page search
 * beneath the site and home nodes. Each lookup ensures an Umbraco context, most inside a scope,
 * and both are disposed when it returns.
 */
using Microsoft.AspNetCore.Http;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;
using Umbraco.Cms.Core.PublishedCache;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Services.Navigation;
using Umbraco.Cms.Core.Web;
using UmbraKit.Core.Models;

namespace UmbraKit.Core.Services;

public class UmbraKitContentService : IUmbraKitContentService
{
    // Services
    private readonly IUmbraKitCacheService _cacheService;
    private readonly IUmbracoContextFactory _umbracoContextFactory;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IScopeProvider _scopeProvider;
    private readonly IDomainService _domainService;
    private readonly IPublishedContentStatusFilteringService _publishedContentStatusFilteringService;
    private readonly IDocumentNavigationQueryService _documentNavigationQueryService;

    public UmbraKitContentService(
        IHttpContextAccessor httpContextAccessor,
        IUmbracoContextFactory umbracoContextFactory,
        IDomainService domainService,
        IScopeProvider scopeProvider,
        IUmbraKitCacheService cacheService,
        IPublishedContentStatusFilteringService publishedContentStatusFilteringService,
        IDocumentNavigationQueryService documentNavigationQueryService)
    {
        _httpContextAccessor = httpContextAccessor;
        _umbracoContextFactory = umbracoContextFactory;
        _scopeProvider = scopeProvider;
        _cacheService = cacheService;
        _publishedContentStatusFilteringService = publishedContentStatusFilteringService;
        _documentNavigationQueryService = documentNavigationQueryService;
        _domainService = domainService;
    }
    
    // Home Node
    public int GetHomeId()
    {
        // The key is per request, so the search below runs at most once per request. A result of 0
        // means no home was found, and that 0 is cached too.
        return _cacheService.RequestCacheGet<int>("UmbraKit-GetHomeId", () =>
        {
            // This first attempt only succeeds during a routed content request, because it walks
            // up from the page being rendered.
            var homeNode = GetHomeFromCurrentPage();
            if (homeNode is not null)
            {
                return homeNode.Id;
            }
            
            using var scope = _scopeProvider.CreateScope();
            {
                using var reference = _umbracoContextFactory.EnsureUmbracoContext();

                var nodeId = 0;
                
                // Using the Umbraco snippet "PublishedRequest.Domain" to determine the active site.
                if (reference.UmbracoContext.PublishedRequest is not null)
                {
                    if (reference.UmbracoContext.PublishedRequest?.Domain is not null)
                    {
                        // Returns the root content id of the domain Umbraco assigned to the
                        // request, with no alias check on that node.
                        return reference.UmbracoContext.PublishedRequest.Domain.ContentId;
                    }
                }
                
                // All attempts to find the 'home' node failed, lets start cracking open the system to try to find the node that should be the 'home' node when we have a valid URL + Domain match

                var currentDomain =
                    _httpContextAccessor.HttpContext?.Request.Host.ToString().ToLowerInvariant() + _httpContextAccessor.HttpContext?.Request.Path.ToString().ToLowerInvariant();

                // currentDomain is the lower-cased host (including any port) plus path, e.g.
                // "example.com/en/about". With no HttpContext it is an empty string.
                var matches = new List<DomainMatch>();

                // Wait blocks the calling thread until the domains load, since this code runs
                // inside a synchronous cache factory.
                var umbracoDomains = _domainService.GetAllAsync(true);
                umbracoDomains.Wait();
                foreach (var domain in umbracoDomains.Result)
                {
                    var domainName = domain.DomainName.ToLowerInvariant();
                    // Prefix test up to a path or port boundary, so "example.com" does not match
                    // "example.com.other.net"; the longest match wins below.
                    var isDomainMatch = StartsWithDomain(currentDomain, domainName);
                    
                    // Covers domains stored with a scheme: currentDomain itself never carries one,
                    // so each scheme is put in front of it.
                    if (!isDomainMatch && StartsWithDomain($"http://{currentDomain}", domainName))
                    {
                        isDomainMatch = true;
                    } else if (!isDomainMatch && StartsWithDomain($"https://{currentDomain}", domainName))
                    {
                        isDomainMatch = true;
                    }

                    if (isDomainMatch)
                    {
                        // Domains with no root content cannot supply a home id, so they are
                        // skipped.
                        if (domain.RootContentId is not null)
                        {
                            matches.Add(new DomainMatch
                            {
                                Id = domain.RootContentId.Value,
                                Domain = domain.DomainName.ToLowerInvariant(),
                                Rank = domain.DomainName.ToLowerInvariant().Length
                            });
                        }
                    }
                }

                if (matches.Any())
                {
                    var siteMatch = matches.MaxBy(d => d.Rank);
                    if (siteMatch is not null)
                    {
                        nodeId = siteMatch.Id;
                    }
                }

                // Stays 0 when no domain matched.
                return nodeId;
            }
        })!;
    }
    
    /// <summary>
    /// Looks for the first ancestor, in Ancestors() order, whose lower-cased alias contains "site";
    /// the current node itself is not tested. It then takes that ancestor's first child whose alias
    /// contains "home". It returns null if the request has no published content or either step
    /// finds nothing.
    /// </summary>
    private IPublishedContent? GetHomeFromCurrentPage()
    {
        using var scope = _scopeProvider.CreateScope();
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();
        
        // Get current published content as the starting point
        var currentNode = reference.UmbracoContext.PublishedRequest?.PublishedContent;

        if (currentNode is not null)
        {
            // Find ancestor that is the site node (root)
            var siteNode = currentNode.Ancestors().FirstOrDefault(x => x.ContentType.Alias.ToLowerInvariant().Contains("site"));
            if (siteNode is not null)
            {
                // Get child node with Alias 'home' beneath 'site' node
                var homeNode = siteNode.FirstChild(x => x.ContentType.Alias.ToLowerInvariant().Contains("home"));

                if (homeNode is not null)
                {
                    // Return child node with Alias 'home' beneath 'site' node
                    return homeNode;
                }
            }
        }

        return null;
    }

    // Home GUID
    public Guid GetHomeGuid()
    {
        // FindHomeGuid returns a boxed Guid and the pattern match unboxes it. Any other value
        // yields Guid.Empty.
        var cachedHomeGuid = _cacheService.RequestCacheGet("UmbraKit-GetHomeGuid", FindHomeGuid);
        if (cachedHomeGuid is Guid homeGuid)
        {
            return homeGuid;
        }

        return Guid.Empty;
    }
    
    // Content Nodes
    public T? GetHome<T>() where T : class
    {
        // Returns null when the node for the home id is missing or is not a T.
        return GetById<T>(GetHomeId());
    }
    
    public T? GetSite<T>() where T : class
    {
        using var scope = _scopeProvider.CreateScope();
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();
        
        var content = reference.UmbracoContext.Content;
        // currentSiteNode holds the home node found by GetHomeId, and its parent is returned as
        // the site. A home node at root level has no parent, which gives null.
        var currentSiteNode = content?.GetById(GetHomeId());
        if (content is not null && currentSiteNode is not null)
        {
            // Get the parent of the Home node
            var parentNode = currentSiteNode.Parent();
            if (parentNode is not null)
            {
                // return the parent node of home node (the site node) 
                return content.GetById(parentNode.Id) as T;
            }
        }

        return default;
    }

    public T? GetById<T>(int nodeId) where T : class
    {
        using var scope = _scopeProvider.CreateScope();
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();
        
        // The as-cast yields null both for a missing node and for a node of another type.
        return reference.UmbracoContext.Content?.GetById(nodeId) as T;
        
    }
    
    public T? GetById<T>(Guid nodeGuid) where T : class
    {
        using var scope = _scopeProvider.CreateScope();
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();
        
        return reference.UmbracoContext.Content?.GetById(nodeGuid) as T;
        
    }
    
    public T? GetSettings<T>() where T : class, IPublishedContent
    {
        // The settings node is the site's first child whose lower-cased alias contains "settings".
        var site = GetSite<IPublishedContent>();
        var settingsNode = site?.FirstChild(
            _documentNavigationQueryService,
            _publishedContentStatusFilteringService,
            i => i.ContentType.Alias.ToLowerInvariant().Contains("settings"));

        if (settingsNode is not null)
        {
            var actualClass = settingsNode as T;
            if (actualClass is not null)
            {
                // strongly typed
                return actualClass;
            }
            else
            {
                // possibly no model so try getting it unstrongly typed?
                var unStrongTyped = site?.FirstChild(
                    _documentNavigationQueryService,
                    _publishedContentStatusFilteringService,
                    i => i.ContentType.Alias.ToLowerInvariant().Contains("settings"));
                
                // When that child is not a T, the same child is looked up again and its first
                // child of type T is returned instead.
                var settingsUnstrongly = unStrongTyped?.FirstChild<T>(_documentNavigationQueryService, _publishedContentStatusFilteringService);
                if (settingsUnstrongly is not null)
                {
                    // not strongly typed (didn't able a viewmodel added based on this node type)
                    return settingsUnstrongly;
                }
            }
        }

        return default;
    }
    
    public T? Get404Page<T>() where T : class, IPublishedContent
    {
        // Searches only the home node's direct children for content type alias "error404".
        return GetHome<IPublishedContent>()?.FirstChildOfType("error404") as T;
    }
    
    public T? GetGlobalLibrary<T>() where T : class, IPublishedContent
    {
        // Only a context is ensured here; GetById opens its own scope.
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();
        
        IPublishedContent? globalLibrary = null;
        
        // Only the first root node of type "globalLibrary" is used. When there is none,
        // globalLibrary stays null.
        if (_documentNavigationQueryService.TryGetRootKeysOfType("globalLibrary", out var keys))
        {
            globalLibrary = GetById<IPublishedContent>(keys.FirstOrDefault());
        }

        // A T named "GlobalLibrary" asks for the root node itself. Any other T is searched for
        // among its direct children.
        if (typeof(T).Name == "GlobalLibrary")
        {
            return globalLibrary as T;
        }

        if (globalLibrary is not null)
        {
            var library = globalLibrary.FirstChild<T>(_documentNavigationQueryService, _publishedContentStatusFilteringService);
            
            if (library is not null)
            {
                return library;
            }
        }
        return default;
    }
    
    public T? GetGlobalSettings<T>() where T : class, IPublishedContent
    {
        using var reference = _umbracoContextFactory.EnsureUmbracoContext();

        IPublishedContent? globalSettings = null;
        
        if (_documentNavigationQueryService.TryGetRootKeysOfType("globalSettings", out var keys))
        {
            globalSettings = GetById<IPublishedContent>(keys.FirstOrDefault());
        }

        // Same rule as the library lookup: a T named "GlobalSettings" returns the root node, and
        // any other T searches its children.
        if (typeof(T).Name == "GlobalSettings")
        {
            return globalSettings as T;
        }

        if (globalSettings is not null)
        {
            var globals = globalSettings.FirstChild<T>(_documentNavigationQueryService, _publishedContentStatusFilteringService);
            
            if (globals is not null)
            {
                return globals;
            }
        }
        return default;
    }
    
    /// <summary>
    /// Runs the same three steps as GetHomeId but yields the node's Key. Its result is boxed for
    /// the request cache.
    /// </summary>
    private object FindHomeGuid()
    {
        var homeNode = GetHomeFromCurrentPage();
        if (homeNode is not null)
        {
            return homeNode.Key;
        }
       
        using var scope = _scopeProvider.CreateScope();
        {
            using var reference = _umbracoContextFactory.EnsureUmbracoContext();

            var nodeId = Guid.Empty;
            
            // Using the Umbraco snippet "PublishedRequest.Domain" to determine the active site.
            if (reference.UmbracoContext.PublishedRequest is not null)
            {
                if (reference.UmbracoContext.PublishedRequest?.Domain is not null)
                {
                    // The domain's root id is turned into a Key only if that node is in the
                    // published cache; otherwise the method returns Guid.Empty.
                    var siteNode = reference.UmbracoContext
                        .Content?.GetById(reference.UmbracoContext.PublishedRequest.Domain.ContentId);

                    return siteNode?.Key ?? Guid.Empty;
                }
            }
            
            // All attempts to find the 'home' node failed, lets start cracking open the system to try to find the node that should be the 'home' node when we have a valid URL + Domain match
            var currentDomain =
                _httpContextAccessor.HttpContext?.Request.Host.ToString().ToLowerInvariant() + _httpContextAccessor.HttpContext?.Request.Path.ToString().ToLowerInvariant();

            var matches = new List<DomainMatch>();

            var umbracoDomains = _domainService.GetAllAsync(true);
            umbracoDomains.Wait();
            foreach (var domain in umbracoDomains.Result)
            {
                var domainName = domain.DomainName.ToLowerInvariant();
                var isDomainMatch = StartsWithDomain(currentDomain, domainName);
                
                if (!isDomainMatch && StartsWithDomain($"http://{currentDomain}", domainName))
                {
                    isDomainMatch = true;
                } else if (!isDomainMatch && StartsWithDomain($"https://{currentDomain}", domainName))
                {
                    isDomainMatch = true;
                }

                if (isDomainMatch)
                {
                    if (domain.RootContentId is not null)
                    {
                        matches.Add(new DomainMatch()
                        {
                            Id = domain.RootContentId.Value,
                            Domain = domain.DomainName.ToLowerInvariant(),
                            Rank = domain.DomainName.ToLowerInvariant().Length
                        });
                    }
                }
            }

            if (matches.Any())
            {
                // OrderByDescending is stable, so among equal ranks the domain listed first wins.
                var siteMatch = matches.OrderByDescending(d => d.Rank).FirstOrDefault();
                if (siteMatch is not null)
                {
                    // A matched id whose node is absent from the published cache leaves the result
                    // as Guid.Empty.
                    var siteNode = reference.UmbracoContext.Content?.GetById(siteMatch.Id);
                    if (siteNode is not null)
                    {
                        nodeId = siteNode.Key;
                    }
                }
            }

            return nodeId;
        }
    }

    /// <summary>
    /// True when the host plus path starts with the domain and the domain ends there, at the end,
    /// a "/" or a port.
    /// </summary>
    private static bool StartsWithDomain(string currentDomain, string domainName)
    {
        // "example.com.other.net" fails for "example.com" because character 11 is '.', while
        // "example.com:8080/x" passes on ':'. A domain stored with a trailing '/' accepts whatever
        // follows. The index is in range, because a successful StartsWith with unequal lengths
        // means currentDomain is longer.
        return currentDomain.StartsWith(domainName)
               && (currentDomain.Length == domainName.Length || domainName.EndsWith('/')
                   || currentDomain[domainName.Length] is '/' or ':');
    }
}
