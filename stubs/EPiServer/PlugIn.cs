// Stand-in for the content platform's API: plug-in attributes, scheduled jobs, security and the
// shell's view composition.
using EPiServer.Security;
using System;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        AdminMenu
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Url { get; set; }
        public AccessLevel RequiredAccess { get; set; }
        public PlugInArea Area { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public abstract string Execute();
    }
}

namespace EPiServer.Security
{
    public enum AccessLevel
    {
        /// <summary>
        /// Only Administer is defined, and with the value 0, which is NoAccess in the platform's
        /// flags enum; there, Administer is 32.
        /// </summary>
        Administer
    }

    public static class PrincipalInfo
    {
        /// <summary>
        /// The request's user, or the thread's outside a request.
        /// </summary>
        public static IPrincipal CurrentPrincipal
        {
            get { return HttpContext.Current?.User ?? Thread.CurrentPrincipal; }
        }
    }
}

namespace EPiServer.Cms.Shell.ViewComposition
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IFrameComponentAttribute : Attribute
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Categories { get; set; }
        public string AllowedRoles { get; set; }
        public bool ReloadOnContextChange { get; set; }
        public bool KeepUrlOnContextChange { get; set; }
        public string PlugInAreas { get; set; }
        public int SortOrder { get; set; }
        public int MinHeight { get; set; }
        public int MaxHeight { get; set; }
    }
}

namespace EPiServer.Shell.WebForms
{
    public class ContentWebFormsBase : System.Web.UI.Page
    {
    }
}
