/*
 * Checks three site-facing pieces against in-memory Episerver services: which client resources the
 * script register adds for a request path, how the integration controller answers visitor group
 * criteria, and what the block controller hands its view. Settings are saved before Register runs,
 * because the register reads them from storage when called.
 */
using EPiServer.Framework.Web.Resources;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Criteria;
using EPiServer.ServiceLocation;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Controllers;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Blocks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Xunit;

namespace Jallenor.Tests
{
    public class SiteTests : StandInTest
    {
        /// <summary>
        /// Builds a request for the path and optional query, runs the script register against a
        /// fresh resource list and returns what it added. HttpContext.Current must be set because
        /// the query reaches the register only there; PathContext carries the path alone. It is
        /// cleared in finally so a failing register leaves no request behind for the next test.
        /// </summary>
        private static List<ClientResource> Register(string path, string query = "")
        {
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, "http://localhost" + path, query), new HttpResponse(TextWriter.Null));
            try
            {
                var list = new RequiredClientResourceList();
                new OptimizelyScriptRegister().RegisterResources(list, new PathContext(path));
                return list.Resources;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void PublicPagesGetTheResultScriptAScriptPerProjectAndTheirSnippet()
        {
            // Two project ids are configured, so two project scripts are expected, in the order
            // given; the custom event snippet is bound to the path about/.
            new ConfigOptimizelyIntegrationDds(new List<string> { "11", "22" }, "token", false).Save();
            new SetupCustomEventDds("about/", "snippet();").Save();

            // Expected order for /about/: the result script, one script per project, then an
            // inline resource with no path carrying the snippet; only the first three go in the
            // header.
            var about = Register("/about/");
            Assert.Equal(new[] { "/Static/Optimizely/js/result.js", "https://cdn.optimizely.com/js/11.js", "https://cdn.optimizely.com/js/22.js", null }, about.Select(item => item.Path));
            Assert.True(about.Take(3).All(item => item.IsAtHeader));
            Assert.Equal("snippet();", about[3].InlineContent);
            // The root path gets the three scripts but no snippet, since the snippet is stored for
            // about/ only.
            Assert.Equal(3, Register("/").Count);

            // Edit-mode requests, whether by path or by the epieditmode query, get nothing
            // registered.
            Assert.Empty(Register("/episerver/cms/"));
            Assert.Empty(Register("/about/", "epieditmode=true"));
        }

        [Fact]
        public void VisitorGroupCriteriaAreAnsweredByTheTimeOfDay()
        {
            var repository = ServiceLocator.Current.GetInstance<IVisitorGroupRepository>();
            var anyTime = new VisitorGroup { Name = "Any time", Criteria = { new VisitorGroupCriterion { Model = new TimeOfDayModel() } } };
            var otherDay = new TimeOfDayModel();
            // Sets the flag named after tomorrow's weekday, e.g. Tuesday when run on a Monday, so
            // this criterion cannot match today.
            typeof(TimeOfDayModel).GetProperty(DateTime.Now.AddDays(1).DayOfWeek.ToString()).SetValue(otherDay, true);
            var tomorrow = new VisitorGroup { Name = "Tomorrow", Criteria = { new VisitorGroupCriterion { Model = otherDay } } };
            repository.Save(anyTime);
            repository.Save(tomorrow);

            var controller = new OptimizelyIntegrationController();
            // The controller answers with a JsonResult whose Data is a bool for the visitor group
            // with that id.
            Assert.Equal(true, ((JsonResult)controller.GetResultNumberOfVisitsCriteria(anyTime.Id)).Data);
            Assert.Equal(false, ((JsonResult)controller.GetResultNumberOfVisitsCriteria(tomorrow.Id)).Data);
        }

        [Fact]
        public void BlockControllerHandsTheBlockToItsPartialView()
        {
            var block = new OptimizelyBlock { Name = "Hero" };

            // The view result must carry the very block instance that was passed in.
            var result = Assert.IsType<PartialViewResult>(new OptimizelyBlockController().Index(block));

            Assert.Same(block, result.Model);
        }
    }
}
