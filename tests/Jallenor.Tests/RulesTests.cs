/*
 * Tests business rules over the local server. It turns experiment results into per-variation rows,
 * time-based visitor groups into audience condition JSON, and taken audience names into suffixed
 * ones, and it validates the admin configuration form. Tests that save audiences start the server
 * with project 1 and save a configuration for it. They then read the audiences back through the
 * client to compare the stored conditions.
 */
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Criteria;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business.DynamicDataStore;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely;
using Jallenor.Optimizely.Client.Api;
using Jallenor.Optimizely.Client.Data.Events;
using Jallenor.Optimizely.Client.Data.Experiments;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Jallenor.Tests
{
    public class RulesTests : ApiStandInTest
    {
        [Fact]
        public void VariationRowsNameGoalsAndScaleFigures()
        {
            var experiment = JObject.Parse("{ variations: [ { variation_id: 1, name: 'Original' }, { variation_id: 2, name: 'B' } ] }").ToObject<Experiment>();
            var results = JObject.Parse(@"{
                metrics: [
                    { aggregator: 'unique', event_id: 9, results: {
                        '1': { level: 'variation', variation_id: '1', value: 0, rate: 0 },
                        '2': { level: 'variation', variation_id: '2', value: 20, rate: 0.2, lift: { value: 0.125 } },
                        'x': { level: 'experiment', variation_id: '2', value: 99 } } },
                    { aggregator: 'sum', field: 'revenue', results: {
                        '2': { level: 'variation', variation_id: '2', value: 1234, rate: 567 } } } ],
                reach: { variations: { '1': { count: 0 }, '2': { count: 100 } } } }").ToObject<ExperimentResults>();
            var events = new List<Event> { new Event { IdOriginal = 9, Name = "Bought" } };

            // Rows follow the experiment's variations. Original gets no result rows even though it
            // has a zero-valued entry. The experiment-level entry ('x', value 99) adds no row, so
            // B has exactly two.
            var rows = OptimizelyBusiness.ProcessVariation(experiment, results, events);

            Assert.Equal(new[] { "Original", "B" }, rows.Select(item => item.VariationName));
            Assert.Empty(rows[0].Results);
            var goal = rows[1].Results[0];
            Assert.Equal("Bought", goal.Goal);
            // B on event 9 has 20 conversions of 100 reached visitors; rate 0.2 shows as 20 and
            // lift 0.125 as 12.5.
            Assert.Equal("20", goal.Conversions);
            Assert.Equal("100", goal.Visitors);
            Assert.Equal(20m, decimal.Parse(goal.ConversionRate));
            Assert.Equal(12.5m, decimal.Parse(goal.Improvement));
            var revenue = rows[1].Results[1];
            // The sum metric on revenue is named Overall Revenue, and its figures are read as
            // cents: 1234 shows as $12.34, and 567 per visitor as $5.67.
            Assert.Equal("Overall Revenue", revenue.Goal);
            Assert.Equal("$12.34", revenue.TotalRevenue);
            Assert.Equal("$5.67", revenue.RevenuePerVisitor);
            Assert.Equal(2, rows[1].Results.Count);
            // With no event matching id 9, the goal name is null rather than a failure.
            Assert.Null(OptimizelyBusiness.ProcessVariation(experiment, results, new List<Event>())[1].Results[0].Goal);
        }

        /// <summary>
        /// Two time criteria: 09:00 to 17:00 on Monday and Friday, and 10:00 to 12:30 on Sunday.
        /// Only the times and the days appear in the expected conditions.
        /// </summary>
        private static VisitorGroup TimeGroup(CriteriaOperator criteriaOperator)
        {
            return new VisitorGroup
            {
                Name = "Office",
                Notes = "Working hours",
                CriteriaOperator = criteriaOperator,
                Criteria = new List<VisitorGroupCriterion>
                {
                    new VisitorGroupCriterion { Model = new TimeOfDayModel { StartTime = new DateTime(2000, 1, 1, 9, 0, 0), EndTime = new DateTime(2000, 1, 1, 17, 0, 0), Monday = true, Friday = true } },
                    new VisitorGroupCriterion { Model = new TimeOfDayModel { StartTime = new DateTime(2000, 1, 1, 10, 0, 0), EndTime = new DateTime(2000, 1, 1, 12, 30, 0), Sunday = true } }
                }
            };
        }

        private static JToken StoredConditions(string name)
        {
            // Single matches by name, so audience names must be unique within project 1 in each
            // test.
            var audience = new AudienceApi(null, Token).ListAudiences(1).Audiences.Single(item => item.Name == name);
            return JToken.Parse(audience.Conditions);
        }

        [Fact]
        public void AudiencesCarryTimeRulesOrACodeCondition()
        {
            StartApi(JObject.Parse("{ projects: [ { id: 1, name: 'Shop', status: 'active' } ] }"));
            Configure("1");
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            // Each time criterion becomes a time_and_day condition valued start_end_days, with the
            // days in lower case and joined by commas.
            var first = "{'type':'time_and_day','value':'09:00_17:00_monday,friday'}";
            var second = "{'type':'time_and_day','value':'10:00_12:30_sunday'}";

            var and = TimeGroup(CriteriaOperator.And);
            and.Name = "All";
            OptimizelyBusiness.SaveAudience(1, and, config);
            // With And, each criterion sits in its own or-group under the top-level and.
            Assert.True(JToken.DeepEquals(JToken.Parse($"['and',['or',['or',{first}]],['or',['or',{second}]]]"), StoredConditions("All")));

            var or = TimeGroup(CriteriaOperator.Or);
            or.Name = "Any";
            OptimizelyBusiness.SaveAudience(1, or, config);
            // With Or, both criteria share one or-group.
            Assert.True(JToken.DeepEquals(JToken.Parse($"['and',['or',['or',{first}],['or',{second}]]]"), StoredConditions("Any")));

            var days = new VisitorGroup { Name = "Weekdays", CriteriaOperator = CriteriaOperator.And, Criteria = new List<VisitorGroupCriterion> { new VisitorGroupCriterion { Model = new TimeOfDayModel { EndTime = new DateTime(2000, 1, 1, 17, 0, 0), Monday = true, Friday = true } } } };
            OptimizelyBusiness.SaveAudience(1, days, config);
            Assert.EndsWith("monday,friday", (string)StoredConditions("Weekdays")[1][1][1]["value"]);
            var mornings = new VisitorGroup { Name = "Mornings", CriteriaOperator = CriteriaOperator.And, Criteria = new List<VisitorGroupCriterion> { new VisitorGroupCriterion { Model = new TimeOfDayModel { StartTime = new DateTime(2000, 1, 1, 9, 0, 0), Monday = true } } } };
            OptimizelyBusiness.SaveAudience(1, mornings, config);
            // Without an end time, the middle part is empty: 09:00, empty, monday.
            Assert.Equal(new[] { "09:00", "", "monday" }, ((string)StoredConditions("Mornings")[1][1][1]["value"]).Split('_'));

            // A criterion whose model is not a time model gives a code condition whose value calls
            // executeCustomFunctionServer with the group's id.
            var other = new VisitorGroup { Name = "Returning", Criteria = new List<VisitorGroupCriterion> { new VisitorGroupCriterion { Model = new object() }, and.Criteria[0] } };
            OptimizelyBusiness.SaveAudience(1, other, config);
            var code = StoredConditions("Returning");
            Assert.Equal("code", (string)code[1][1][1]["type"]);
            Assert.Contains($"executeCustomFunctionServer('{other.Id}')", (string)code[1][1][1]["value"]);
        }

        [Fact]
        public void TakenAudienceNamesGetASuffixAndAnUpdateChangesTheNamedAudience()
        {
            // An archived audience with id 5 already holds the name Office in project 1.
            StartApi(JObject.Parse("{ projects: [ { id: 1, name: 'Shop', status: 'active' } ], audiences: [ { id: 5, project_id: 1, name: 'Office', archived: true } ] }"));
            Configure("1");
            var config = ConfigOptimizelyIntegrationDds.GetOptimizelyIntegrationConfiguration();
            var group = TimeGroup(CriteriaOperator.And);

            // The two saves without ids create Office_0 and Office_1. The save given 1 and 5
            // changes audience 5 itself, which keeps its name and takes the new notes.
            OptimizelyBusiness.SaveAudience(1, group, config);
            OptimizelyBusiness.SaveAudience(1, group, config);
            group.Notes = "Changed";
            OptimizelyBusiness.SaveAudience(1, group, config, 1, 5);

            // The listing includes the archived audience, in id order of creation.
            var audiences = OptimizelyBusiness.GetlAllAudiencesAllStatesApiTotal(Token, 1);
            Assert.Equal(new[] { "Office", "Office_0", "Office_1" }, audiences.Select(item => item.Name));
            Assert.Equal(new[] { "Changed", "Working hours", "Working hours" }, audiences.Select(item => item.Description));
        }

        [Fact]
        public void AdminFormReportsEachFaultAndEndsWithTheLicenceMessage()
        {
            StartApi(JObject.Parse("{ projects: [ { id: 1, name: 'Shop', status: 'active' } ] }"));
            const string licence = "It looks like you have not activated your product yet";

            // The ids 1,1,abc,999 give one message each for the duplicate, the non-numeric id and
            // the id the server lacks, in that order. In both cases the licence message comes
            // last.
            var ids = new ConfigOptimizelyIntegrationModel { AllProjectId = "1,1,abc,999", PersonalToken = Token };
            Assert.Equal(new[] { "There are project duplicated: '1'.", "The Project ID 'abc' is invalid.", "The Project ID '999' doesn't exists in Optimizely.", licence },
                ids.Validate(null).Select(item => item.ErrorMessage));

            // An empty form reports the missing projects and the missing token before the licence
            // message.
            var empty = new ConfigOptimizelyIntegrationModel();
            Assert.Equal(new[] { "Required at least one project", "The personal token is required.", licence },
                empty.Validate(null).Select(item => item.ErrorMessage));
        }
    }
}
