/*
 * Serves the example site's pages and a small admin shell. Pages are found through Global.Pages,
 * scheduled jobs and plug-ins through InitializationEngine's type lists, and content through the
 * service locator, so Global.Application_Start must have run first.
 */
using EPiServer;
using EPiServer.Cms.Shell.ViewComposition;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using EPiServer.Web.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Example
{
    public class ContentPageController : Controller
    {
        public ActionResult Index(string segment)
        {
            ContentReference pageLink;
            // Trimming slashes lets "about/" find the "about" key, and a null segment becomes "",
            // the start page's key; any other segment gives 404.
            if (!Global.Pages.TryGetValue((segment ?? string.Empty).Trim('/'), out pageLink))
            {
                return HttpNotFound();
            }
            return View(ServiceLocator.Current.GetInstance<IContentRepository>().Get<ExamplePage>(pageLink));
        }
    }

    /// <summary>
    /// The platform's shell: runs a scheduled job on request, as its "start manually" does.
    /// </summary>
    public class ShellController : Controller
    {
        public ActionResult Jobs(string run)
        {
            var jobs = InitializationEngine.TypesWith<ScheduledPlugInAttribute>();
            var job = jobs.FirstOrDefault(item => item.FullName == run);
            // A GET, or a run that names no listed type, only shows the list, with no message.
            if (job != null && Request.HttpMethod == "POST")
            {
                try
                {
                    // A type without a parameterless constructor, or one not deriving from
                    // ScheduledJobBase, throws here; like any failure in Execute, its message is
                    // then shown in place of the job's result.
                    ViewBag.Message = ((ScheduledJobBase)Activator.CreateInstance(job)).Execute();
                }
                catch (Exception ex)
                {
                    ViewBag.Message = ex.Message;
                }
            }
            return View(jobs);
        }
    }

    public static class Shell
    {
        /// <summary>
        /// The add-on's plug-ins as the shell lists them: each [GuiPlugIn] and [IFrameComponent],
        /// the latter given the page's id as its context.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> PlugIns(UrlHelper url, int pageId)
        {
            foreach (var type in InitializationEngine.TypesWith<GuiPlugInAttribute>())
            {
                var plugIn = type.GetCustomAttributes(typeof(GuiPlugInAttribute), false).Cast<GuiPlugInAttribute>().Single();
                yield return new KeyValuePair<string, string>(plugIn.DisplayName, url.Content(plugIn.Url));
            }
            foreach (var type in InitializationEngine.TypesWith<IFrameComponentAttribute>())
            {
                var component = type.GetCustomAttributes(typeof(IFrameComponentAttribute), false).Cast<IFrameComponentAttribute>().Single();
                // For example, title "Report" on type ReportPlugIn with page 5 gives "Report
                // (ReportPlugIn)" and the resolved Url plus "?id=5".
                yield return new KeyValuePair<string, string>(component.Title + " (" + type.Name + ")", url.Content(component.Url) + "?id=" + pageId);
            }
        }

        /// <summary>
        /// The name of the BlockController&lt;T&gt; that renders the block.
        /// </summary>
        public static string BlockControllerFor(IContent block)
        {
            // Only a direct base of BlockController<T> counts, with T any type the block is an
            // instance of; the first such loaded type wins, and if none matches, First throws.
            var controller = InitializationEngine.LoadedTypes().First(item => item.BaseType != null && item.BaseType.IsGenericType
                && item.BaseType.GetGenericTypeDefinition() == typeof(BlockController<>) && item.BaseType.GetGenericArguments()[0].IsInstanceOfType(block));
            // Drops the ten-letter "Controller" suffix to give the route's controller name.
            return controller.Name.Substring(0, controller.Name.Length - "Controller".Length);
        }
    }
}
