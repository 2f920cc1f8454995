/*
 * Boots the example site: it initializes the modules, maps the shell, block and page routes,
 * publishes a start page holding a welcome block plus an about page, records their links in Pages
 * for ContentPageController, and saves an office-hours visitor group. After authentication, each
 * request's user is replaced with an administrator.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Initialization;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Criteria;
using EPiServer.ServiceLocation;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Blocks;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Example
{
    /// <summary>
    /// The example site's page type.
    /// </summary>
    public class ExamplePage : PageData
    {
        public virtual ContentArea MainContentArea { get; set; }
    }

    /// <summary>
    /// Does the host's part: initializes the modules, creates the site's content and visitor group,
    /// and signs every request in.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// The pages by their URL segment.
        /// </summary>
        public static readonly Dictionary<string, ContentReference> Pages = new Dictionary<string, ContentReference>();

        /// <summary>
        /// Fixed, so the office-hours group gets the same id on every start.
        /// </summary>
        public static readonly Guid OfficeHoursId = new Guid("0ff1ce00-0000-4000-8000-000000000917");

        protected void Application_Start()
        {
            new InitializationEngine().Initialize();

            RouteTable.Routes.MapRoute("Shell", "episerver/{action}", new { controller = "Shell" });
            // Has no defaults, so a URL must give both controller and action, e.g.
            // "/blocks/X/Index".
            RouteTable.Routes.MapRoute("Blocks", "blocks/{controller}/{action}");
            // Matches one segment only and defaults it to "", so "/" reaches the start page and
            // "/about" the about page; "/episerver" alone also lands here, because the shell route
            // needs an action, and it gets 404.
            RouteTable.Routes.MapRoute("Pages", "{segment}", new { controller = "ContentPage", action = "Index", segment = "" });

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var block = new OptimizelyBlock { Name = "Welcome block", Content = new XhtmlString("<p>Welcome to the example site.</p>") };
            var area = new ContentArea();
            // The block is published first because the area needs its new link.
            area.Items.Add(new ContentAreaItem { ContentLink = repository.Save(block, SaveAction.Publish) });
            // The keys equal the URL segments that ContentPageController looks up after trimming
            // slashes.
            Pages[""] = repository.Save(new ExamplePage { Name = "Start", URLSegment = "", MainContentArea = area }, SaveAction.Publish);
            Pages["about"] = repository.Save(new ExamplePage { Name = "About", URLSegment = "about", MainContentArea = new ContentArea() }, SaveAction.Publish);

            ServiceLocator.Current.GetInstance<IVisitorGroupRepository>().Save(new VisitorGroup
            {
                Id = OfficeHoursId,
                Name = "Office hours",
                Notes = "Monday to Friday, 09:00 to 17:00",
                CriteriaOperator = CriteriaOperator.And,
                Criteria = new List<VisitorGroupCriterion>
                {
                    new VisitorGroupCriterion
                    {
                        // Only the time of day of these values is compared, so 09:00 to 17:00
                        // holds on any date; Saturday and Sunday stay false, which leaves out
                        // weekends.
                        Model = new TimeOfDayModel { StartTime = DateTime.Today.AddHours(9), EndTime = DateTime.Today.AddHours(17), Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true }
                    }
                }
            });
        }

        /// <summary>
        /// Stand-in for sign-in: every request is a user in the Administrators role.
        /// </summary>
        protected void Application_PostAuthenticateRequest()
        {
            // Runs on each request after authentication, so it overwrites whatever sign-in set.
            Context.User = new GenericPrincipal(new GenericIdentity("admin", "stand-in"), new[] { "Administrators" });
        }
    }
}
