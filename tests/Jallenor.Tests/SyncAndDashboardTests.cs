/*
 * Exercises the sync of project data from a seeded Optimizely API and the two dashboard stores
 * that read it. The constructor seeds four projects with experiments, pages, events, results and
 * audiences, starts the API and configures projects 2, 1 and 3. Each test then either runs the
 * process job, which writes one stored data record that the DDS store reads, or reads live through
 * the cache store. Project 3 is archived and project 4 is never configured, so only projects 1 and
 * 2 may show up, and archived or not-started items set the expected counts.
 */
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.Optimizely.ScheduledJob;
using Jallenor.Optimizely.Client.Api;
using Jallenor.Optimizely.Client.Api.Enums;
using Jallenor.Optimizely.Client.Data.Experiments;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace Jallenor.Tests
{
    public class SyncAndDashboardTests : ApiStandInTest
    {
        public SyncAndDashboardTests()
        {
            // Only experiment 11 has results: one metric on event 31 for both variations, so a
            // result's goal resolves to that event's name.
            var seed = JObject.Parse(@"{
                projects: [ { id: 1, name: 'Shop', status: 'active' }, { id: 2, name: 'Blog', status: 'active' },
                            { id: 3, name: 'Old', status: 'archived' }, { id: 4, name: 'Other', status: 'active' } ],
                experiments: [
                    { id: 11, project_id: 1, name: 'Hero', status: 'running', created: '2026-01-02T00:00:00Z',
                      variations: [ { variation_id: 111, name: 'Original' }, { variation_id: 112, name: 'Variation #1' } ] },
                    { id: 12, project_id: 1, name: 'Footer', status: 'paused', variations: [] },
                    { id: 13, project_id: 1, name: 'Draft', status: 'not_started' },
                    { id: 21, project_id: 2, name: 'Banner', status: 'campaign_paused' },
                    { id: 41, project_id: 4, name: 'Elsewhere', status: 'running' } ],
                pages: [ { id: 51, project_id: 1, name: 'Home', category: 'home', archived: false },
                         { id: 52, project_id: 1, name: 'Gone', archived: true } ],
                events: [ { id: 31, project_id: 1, name: 'Bought', event_type: 'custom', category: 'purchase', archived: false },
                          { id: 32, project_id: 1, name: 'Home viewed', event_type: 'pageview', page_id: 51, archived: false },
                          { id: 33, project_id: 1, name: 'Clicked', event_type: 'click', category: 'other', page_id: 51, archived: false },
                          { id: 34, project_id: 1, name: 'Retired', event_type: 'custom', archived: true } ],
                results: { '11': {
                    metrics: [ { aggregator: 'unique', event_id: 31, results: {
                        '111': { level: 'variation', variation_id: '111', value: 10, rate: 0.1 },
                        '112': { level: 'variation', variation_id: '112', value: 15, rate: 0.15, lift: { value: 0.5 } } } } ],
                    reach: { variations: { '111': { count: 100 }, '112': { count: 100 } } } } }
            }");
            // 101 audiences for project 1 with the first one archived, so 100 are expected
            // wherever audiences are counted.
            var audiences = new JArray();
            for (var i = 0; i < 101; i++)
            {
                audiences.Add(new JObject { ["id"] = 1000 + i, ["project_id"] = 1, ["name"] = "Audience " + i, ["archived"] = i == 0,
                    ["created"] = "2026-01-01T00:00:00Z", ["last_modified"] = "2026-01-03T00:00:00Z" });
            }
            seed["audiences"] = audiences;
            StartApi(seed);
            // Configured order is 2, 1, 3; the project list keeps this order, while the
            // dashboard's initial data sorts by name.
            Configure("2", "1", "3");
        }

        [Fact]
        public void SyncStoresTheConfiguredActiveProjectsAcrossPages()
        {
            // Runs the sync directly and writes its result to the stored record read below.
            OptimizelyBusiness.ExecuteProcessJob();

            var data = OptimizelyDataDds.GetOptimizelyDataDds();
            Assert.Equal(OptimizelyDataStateAction.Finished, data.OptimizelyDataStateActionEnum);
            // Project 3 is dropped as archived and 4 as unconfigured; the stored order is by id,
            // not the configured order.
            Assert.Equal(new long[] { 1, 2 }, data.ProjectData.Select(item => item.ProjectId));
            var shop = data.ProjectData[0];
            // Experiment 13 is not started and is left out; results are kept only for 11, the one
            // seeded with results.
            Assert.Equal(new long[] { 11, 12 }, shop.ExperimentsHelper.Select(item => item.ExperimentId));
            Assert.NotNull(shop.ExperimentsHelper[0].ExperimentResults);
            Assert.Null(shop.ExperimentsHelper[1].ExperimentResults);
            // Archived page 52 and archived event 34 are excluded.
            Assert.Equal(new[] { "Home" }, shop.Pages.Select(item => item.Name));
            Assert.Equal(new long?[] { 31, 32, 33 }, shop.Events.Select(item => item.IdOriginal));
            Assert.Equal(100, shop.Audiences.Count);
            // A campaign-paused experiment is still kept for project 2.
            Assert.Equal(new long[] { 21 }, data.ProjectData[1].ExperimentsHelper.Select(item => item.ExperimentId));
        }

        [Fact]
        public void ScheduledJobFailsWithTheLicenceMessageAndKeepsStoredData()
        {
            // Saves an empty record first, so the test can show that the failing job leaves it as
            // it was: still Loading, with no project data.
            new OptimizelyDataDds().Save(false);

            // The scheduled job throws with the licence message, and the record it would sync into
            // stays unchanged.
            var ex = Assert.Throws<Exception>(() => new OptimizelyScheduledJob().Execute());

            Assert.Equal("It looks like you have not activated your product yet", ex.Message);
            var data = OptimizelyDataDds.GetOptimizelyDataDds();
            Assert.Equal(OptimizelyDataStateAction.Loading, data.OptimizelyDataStateActionEnum);
            Assert.Empty(data.ProjectData);
        }

        [Fact]
        public void DashboardReadsTheSyncedDataAndRefreshesFromTheService()
        {
            var store = new OptimizelyDdsStore();
            // Before any sync there is no stored record, and both reads come back empty rather
            // than failing.
            Assert.Empty(store.GetInitialData(null, null, false));
            Assert.Empty(store.GetListAllProjects());
            OptimizelyBusiness.ExecuteProcessJob();

            // With no project id, projects are listed by name and the first, Blog, is selected;
            // only the selected project carries its experiments, so Shop's list is null.
            var initial = store.GetInitialData(null, null, false);
            Assert.Equal(new[] { "Blog", "Shop" }, initial.Select(item => item.ProjectName));
            Assert.True(initial[0].Selected);
            Assert.Equal("Banner", initial[0].Experiments.Single().ExperimentName);
            Assert.Null(initial[1].Experiments);

            // Passing project 1 and a tab name selects that project and fills just that tab.
            // Variations are named as seeded, and each result's goal is the metric's event name.
            // Footer was seeded with an empty variation list and comes back null.
            var experiments = store.GetInitialData(1, "experiments", false)[0].Experiments;
            Assert.Equal(new[] { "Hero", "Footer" }, experiments.Select(item => item.ExperimentName));
            Assert.Equal(new[] { "Original", "Variation #1" }, experiments[0].Variations.Select(item => item.VariationName));
            Assert.Equal("Bought", experiments[0].Variations[1].Results.Single().Goal);
            Assert.Null(experiments[1].Variations);

            // The events tab leaves experiments null and groups events into Custom and Pages; the
            // Pages group lists the categories home and other.
            var shop = store.GetInitialData(1, "events", false)[0];
            Assert.Null(shop.Experiments);
            Assert.Equal(new[] { "Custom", "Pages" }, shop.Events.Select(item => item.Type));
            Assert.Equal(new[] { "home", "other" }, shop.Events[1].ListEvents.Select(item => item.Category));
            Assert.Equal(new[] { "Home" }, store.GetInitialData(1, "pages", false)[0].Pages.Select(item => item.Name));
            Assert.Equal(100, store.GetInitialData(1, "audiences", false)[0].Audiences.Count);

            Assert.Equal("Hero", store.GetExperiment(11, false).ExperimentName);
            // The project list follows the configured order 2, 1, with archived project 3 dropped.
            Assert.Equal(new long[] { 2, 1 }, store.GetListAllProjects().Select(item => item.ProjectId));

            // Adds a running experiment to project 1 without going through the store. Without
            // refresh the stored data still shows two. Fetching the new experiment with refresh
            // finds it unselected, and a refreshed read shows three. A later non-refreshed read
            // keeps three, so a refresh writes back to the store.
            var created = new ExperimentApi(null, Token).CreateExperiment(new Experiment { Name = "New", ProjectId = 1 }, StateAction.Start);
            Assert.Equal(2, store.GetInitialData(1, null, false)[0].Experiments.Count);
            Assert.False(store.GetExperiment(created.IdOriginal.Value, true).Selected);
            Assert.Equal(3, store.GetInitialData(1, null, true)[0].Experiments.Count);
            Assert.Equal(3, store.GetInitialData(1, null, false)[0].Experiments.Count);
        }

        [Fact]
        public void LiveDashboardReadsThroughTheCacheAndRecordsItsKeys()
        {
            // The cache store reads from the service without any sync, giving the same
            // name-ordered projects and the same experiments for the selected Blog as the synced
            // store.
            var store = new OptimizelyCacheStore();
            var initial = store.GetInitialData(null, null, false);
            Assert.Equal(new[] { "Blog", "Shop" }, initial.Select(item => item.ProjectName));
            Assert.Equal("Banner", initial[0].Experiments.Single().ExperimentName);
            // Each list read records its cache key, here the key for project 2's experiment list.
            Assert.Contains("ListAllExperiments_test-token_2", CacheKeyDds.GetCacheKeysDdds().KeysCache);
            Assert.Equal(new long[] { 2, 1 }, store.GetListAllProjects().Select(item => item.ProjectId));
            Assert.Equal("Bought", store.GetExperiment(11, false).Variations[1].Results.Single().Goal);

            // A new experiment in project 2 stays hidden behind the cached list until a read with
            // refresh set fetches it again.
            new ExperimentApi(null, Token).CreateExperiment(new Experiment { Name = "New", ProjectId = 2 }, StateAction.Start);
            Assert.Single(store.GetInitialData(2, null, false)[0].Experiments);
            Assert.Equal(2, store.GetInitialData(2, null, true)[0].Experiments.Count);
        }
    }
}
