/*
 * Runs each API client against the local server and checks, through its asserts, how the server
 * behaves. Projects, experiments, pages, events, audiences, attributes and campaigns are created,
 * read, updated, listed and some deleted. The asserts fix how updates keep fields that are not
 * sent, how state actions map to statuses, how lists page through Link headers, and how seeded
 * results are served. xUnit creates a fresh instance for each test, so the constructor starts a
 * server for every test and the inherited Dispose stops it.
 */
using Jallenor.Optimizely.Client.Api;
using Jallenor.Optimizely.Client.Api.Enums;
using Jallenor.Optimizely.Client.Data.Attributes;
using Jallenor.Optimizely.Client.Data.Audiences;
using Jallenor.Optimizely.Client.Data.Campaigns;
using Jallenor.Optimizely.Client.Data.Events;
using Jallenor.Optimizely.Client.Data.Experiments;
using Jallenor.Optimizely.Client.Data.Pages;
using Jallenor.Optimizely.Client.Data.Projects;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using Attribute = Jallenor.Optimizely.Client.Data.Attributes.Attribute;

namespace Jallenor.Tests
{
    public class ClientTests : ApiStandInTest
    {
        public ClientTests()
        {
            // The seed holds results keyed by id: experiment 7 with one unique metric on event 1,
            // and campaign 8 with no metrics. It also adds experiment 7 and campaign 8 to project
            // 1, so they count in the lists below. That gives four experiments in project 1 in the
            // experiment test and three campaigns in the campaign test.
            StartApi(JObject.Parse("{ results: { '7': { experiment_id: 7, metrics: [ { aggregator: 'unique', event_id: 1 } ] }, '8': { campaign_id: 8, metrics: [] } }, experiments: [ { id: 7, project_id: 1 } ], campaigns: [ { id: 8, project_id: 1 } ] }"));
        }

        [Fact]
        public void ProjectsAreCreatedReadUpdatedAndListedAcrossPages()
        {
            // Each client gets a null first argument and the token; its calls reach the server the
            // constructor started.
            var api = new ProjectApi(null, Token);
            var created = api.CreateProject(new Project { Name = "First", Status = "active", Platform = "web" });
            api.CreateProject(new Project { Name = "Second" });
            api.CreateProject(new Project { Name = "Third" });

            // A created project comes back with a creation time and the id that the later calls
            // use.
            Assert.NotNull(created.Created);
            Assert.Equal("First", api.ReadProject(created.IdOriginal.Value).Name);
            // Only Name is sent, yet Platform stays "web", so an update merges the given fields
            // into the stored project.
            var updated = api.UpdateProject(created.IdOriginal.Value, new Project { Name = "Renamed" });
            Assert.Equal("Renamed", updated.Name);
            Assert.Equal("web", updated.Platform);

            // Three projects at two per page: page 1 holds two and its Link names page 2 as last,
            // and page 2 holds only Third and has no next link.
            var first = api.ListProjects(2, 1);
            Assert.Equal(2, first.Projects.Count);
            Assert.Contains("page=2>; rel=last", first.Link.Single());
            var last = api.ListProjects(2, 2);
            Assert.Equal("Third", last.Projects.Single().Name);
            Assert.DoesNotContain("rel=next", last.Link.Single());

            // A wrong token is refused with 401, which reaches the caller wrapped in an
            // AggregateException.
            var refused = Assert.Throws<AggregateException>(() => new ProjectApi(null, "wrong").ListProjects());
            Assert.Contains("401", refused.InnerException.Message);
        }

        [Fact]
        public void ExperimentsTakeTheirStateFromTheActionAndServeSeededResults()
        {
            var api = new ExperimentApi(null, Token);
            var draft = api.CreateExperiment(new Experiment { Name = "Draft", ProjectId = 1, CampaignId = 9 });
            var running = api.CreateExperiment(new Experiment { Name = "Running", ProjectId = 1 }, StateAction.Start);
            var resumed = api.CreateExperiment(new Experiment { Name = "Resumed", ProjectId = 1 }, StateAction.Resume);

            // On create, only Start gives running; Resume leaves the experiment not_started, as no
            // action does.
            Assert.Equal("not_started", draft.Status);
            Assert.Equal("running", running.Status);
            Assert.Equal("not_started", resumed.Status);
            // An update that sends an empty Experiment still changes the status through the
            // action, and the name stays as created.
            Assert.Equal("paused", api.UpdateExperiment(running.IdOriginal.Value, new Experiment(), StateAction.Pause).Status);
            Assert.Equal("running", api.UpdateExperiment(resumed.IdOriginal.Value, new Experiment { Description = "d" }, StateAction.Resume).Status);
            Assert.Equal("Running", api.ReadExperiment(running.IdOriginal.Value).Name);

            // Four experiments at three per page give a full first page and a last page of 2, with
            // project_id kept in the link's query.
            var firstPage = api.ListExperimentsByProject(1, 3, 1);
            Assert.Equal(3, firstPage.Experiments.Count);
            Assert.Contains("project_id=1&per_page=3&page=2>; rel=last", firstPage.Link.Single());
            Assert.Equal("Draft", api.ListExperimentsByCampaign(9).Experiments.Single().Name);

            // Experiment 7 returns its seeded metric, while an experiment with no seeded results
            // gives null rather than an error.
            Assert.Equal(1, api.GetExperimentResults(7).Metrics.Single().EventId);
            Assert.Null(api.GetExperimentResults(running.IdOriginal.Value));

            // Delete answers 204, after which the campaign-9 list has null Experiments rather than
            // an empty list.
            Assert.Equal(HttpStatusCode.NoContent, api.DeleteExperiment(draft.IdOriginal.Value).StatusCode);
            Assert.Null(api.ListExperimentsByCampaign(9).Experiments);
        }

        [Fact]
        public void PagesAreCreatedReadUpdatedListedAndDeleted()
        {
            var api = new PageApi(null, Token);
            var page = api.CreatePage(new Page { Name = "Home", ProjectId = 5, EditUrl = "http://site/" });
            api.CreatePage(new Page { Name = "Other", ProjectId = 6 });

            Assert.False(page.Archived);
            // Only Name is sent, so the stored EditUrl survives the update.
            Assert.Equal("http://site/", api.UpdatePage(page.IdOriginal.Value, new Page { Name = "Start" }).EditUrl);
            Assert.Equal("Start", api.ReadPage(page.IdOriginal.Value).Name);
            Assert.Equal("Start", api.ListPages(5).Pages.Single().Name);

            // After delete, the project-5 list has null Pages and reading the page fails, wrapped
            // in an AggregateException.
            api.DeletePage(page.IdOriginal.Value);
            Assert.Null(api.ListPages(5).Pages);
            Assert.Throws<AggregateException>(() => api.ReadPage(page.IdOriginal.Value));
        }

        [Fact]
        public void InPageEventsLiveUnderTheirPageAndCustomEventsUnderTheirProject()
        {
            var projectId = new ProjectApi(null, Token).CreateProject(new Project { Name = "Shop" }).IdOriginal.Value;
            var page = new PageApi(null, Token).CreatePage(new Page { Name = "Home", ProjectId = projectId });
            var api = new EventApi(null, Token);
            var click = api.CreateInPageEvent(page.IdOriginal.Value, new InPageEvent { Name = "Click", EventType = "click" });
            var custom = api.CreateCustomEvent(projectId, new CustomEvent { Name = "Bought", Key = "bought" });

            // The in-page event takes its page id and the page's project, and the custom event
            // gets type "custom".
            Assert.Equal(page.IdOriginal, click.PageId);
            Assert.Equal(projectId, click.ProjectId);
            Assert.Equal("custom", custom.EventType);
            Assert.Equal("Tap", api.UpdateInPageEvent(page.IdOriginal.Value, click.IdOriginal.Value, new InPageEvent { Name = "Tap" }).Name);
            // The update sends only Name, so the custom event keeps its key "bought".
            Assert.Equal("bought", api.UpdateCustomEvent(projectId, custom.IdOriginal.Value, new CustomEvent { Name = "Paid" }).Key);
            Assert.Equal("Paid", api.GetEventById(custom.IdOriginal.Value).Name);
            // Both kinds of event come back in one list for the project, in the order they were
            // created.
            Assert.Equal(new[] { "Tap", "Paid" }, api.ListEvents(projectId).Events.Select(item => item.Name));

            api.DeleteInPageEvent(page.IdOriginal.Value, click.IdOriginal.Value);
            api.DeleteCustomEvent(projectId, custom.IdOriginal.Value);
            Assert.Null(api.ListEvents(projectId).Events);
        }

        [Fact]
        public void AudiencesAreCreatedReadUpdatedAndListed()
        {
            var api = new AudienceApi(null, Token);
            var audience = api.CreateAudience(new Audience { Name = "Office hours", ProjectId = 5, Conditions = "[\"and\"]" });

            // The update sends only Description, yet the conditions are kept.
            Assert.Equal("[\"and\"]", api.UpdateAudience(audience.IdOriginal.Value, new Audience { Description = "d" }).Conditions);
            Assert.Equal("d", api.ReadAudience(audience.IdOriginal.Value).Description);
            Assert.Equal("Office hours", api.ListAudiences(5).Audiences.Single().Name);
        }

        [Fact]
        public void AttributesAreCreatedReadUpdatedListedAndDeleted()
        {
            var api = new AttributeApi(null, Token);
            var attribute = api.CreateAttribute(new Attribute { Name = "Plan", Key = "plan", ProjectId = 5 });

            Assert.Equal("plan", api.UpdateAttribute(attribute.IdOriginal.Value, new Attribute { Name = "Tier" }).Key);
            Assert.Equal("Tier", api.ReadAttribute(attribute.IdOriginal.Value).Name);
            // ListAttributes returns the list itself, which is null once the only attribute is
            // deleted.
            Assert.Equal("Tier", api.ListAttributes(5).Single().Name);

            api.DeleteAttribute(attribute.IdOriginal.Value);
            Assert.Null(api.ListAttributes(5));
        }

        [Fact]
        public void CampaignsTakeTheirStateFromTheActionAndServeSeededResults()
        {
            var api = new CampaignApi(null, Token);
            var paused = api.CreateCampaign(new Campaign { Name = "Paused", ProjectId = 1 }, StateAction.Pause);
            var started = api.CreateCampaign(new Campaign { Name = "Started", ProjectId = 1 }, StateAction.Start);

            // Pause on create leaves the campaign not_started; a later Pause on update gives
            // paused.
            Assert.Equal("not_started", paused.Status);
            Assert.Equal("running", started.Status);
            Assert.Equal("paused", api.UpdateCampaign(paused.IdOriginal.Value, new Campaign(), StateAction.Pause).Status);
            Assert.Equal("Started", api.ReadCampaign(started.IdOriginal.Value).Name);
            // Three campaigns: the two created here plus seeded campaign 8; deleting one leaves
            // two.
            Assert.Equal(3, api.ListCampaigns(1).Count);

            Assert.Equal(8, api.GetCampaignResults(8).CampaignId);
            Assert.Null(api.GetCampaignResults(started.IdOriginal.Value));

            api.DeleteCampaign(paused.IdOriginal.Value);
            Assert.Equal(2, api.ListCampaigns(1).Count);
        }
    }
}
