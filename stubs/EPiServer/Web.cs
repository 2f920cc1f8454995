// Stand-in for the content platform's API: the service locator, URLs of content, site definitions
// and request modes.
using EPiServer.Core;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web;
using EPiServer.Web.Routing;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static ServiceLocator Current { get; } = new ServiceLocator();

        private ServiceLocator()
        {
            var contentRepository = new ContentRepository();
            _services[typeof(IContentRepository)] = contentRepository;
            _services[typeof(IVisitorGroupRepository)] = new VisitorGroupRepository();
            _services[typeof(UrlResolver)] = new UrlResolver(contentRepository);
            _services[typeof(ISiteDefinitionResolver)] = new SiteDefinitionResolver();
        }

        public T GetInstance<T>()
        {
            // An unregistered type throws KeyNotFoundException in this stub, where the platform's
            // locator throws its ActivationException; only the four types registered above
            // resolve.
            return (T)_services[typeof(T)];
        }
    }
}

namespace EPiServer.Web
{
    public enum ContextMode
    {
        Default
    }

    public static class HttpRequestSupport
    {
        /// <summary>
        /// True for requests under the platform's own UI, /episerver/.
        /// </summary>
        public static bool IsRequestSystemDirectory
        {
            get
            {
                return HttpContext.Current != null && HttpContext.Current.Request.Path.StartsWith("/episerver/", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class SiteDefinition
    {
        public Uri SiteUrl { get; set; }
    }

    public interface ISiteDefinitionResolver
    {
        SiteDefinition GetByContent(ContentReference contentLink, bool fallbackToWildcardMapped, bool fallbackToEmpty);
    }

    /// <summary>
    /// One site, whose URL is the current request's root.
    /// </summary>
    public class SiteDefinitionResolver : ISiteDefinitionResolver
    {
        public SiteDefinition GetByContent(ContentReference contentLink, bool fallbackToWildcardMapped, bool fallbackToEmpty)
        {
            // Ignores the content and both fallback flags, unlike the platform, which looks the
            // site up among its site definitions.
            var url = HttpContext.Current != null ? new Uri(HttpContext.Current.Request.Url, "/") : new Uri("http://localhost/");
            return new SiteDefinition { SiteUrl = url };
        }
    }
}

namespace EPiServer.Web.Routing
{
    public class VirtualPathArguments
    {
        public ContextMode ContextMode { get; set; }
    }

    public class UrlResolver
    {
        private readonly IContentRepository _contentRepository;

        public UrlResolver(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        public static UrlResolver Current
        {
            get { return ServiceLocation.ServiceLocator.Current.GetInstance<UrlResolver>(); }
        }

        /// <summary>
        /// The page's URL from its segment: "/about/", or "/" for the start page.
        /// </summary>
        public string GetUrl(ContentReference contentLink, string language, VirtualPathArguments arguments)
        {
            // Uses only the page's own segment and ignores language and arguments; the platform
            // also joins the segments of the page's ancestors.
            var segment = _contentRepository.Get<PageData>(contentLink).URLSegment;
            return string.IsNullOrEmpty(segment) ? "/" : "/" + segment + "/";
        }

        public VirtualPathData GetVirtualPath(ContentReference contentLink)
        {
            return new VirtualPathData(null, GetUrl(contentLink, null, null).Substring(1));
        }
    }
}

namespace EPiServer.Web.Mvc
{
    public abstract class BlockController<T> : Controller
    {
        public abstract ActionResult Index(T currentBlock);
    }
}

namespace EPiServer.Editor
{
    public static class PageEditing
    {
        /// <summary>
        /// True when the request asks for edit mode, as the editor's preview does.
        /// </summary>
        public static bool PageIsInEditMode
        {
            get { return HttpContext.Current != null && HttpContext.Current.Request.QueryString["epieditmode"] == "true"; }
        }
    }
}
