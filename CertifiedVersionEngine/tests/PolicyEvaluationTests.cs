/*
 * Tests the rule evaluator's operating-system and database-server checks by giving it workflows
 * built from JSON and checking the compliance result it returns. Each test makes new evaluators
 * through Evaluator(), but they all share this instance's FixedLimit. xUnit creates one instance
 * per test, so the limit flag and check count a test sets carry across every evaluation within
 * that test. Workflow() builds rules whose PolicyFail context holds a Perpetual and a Subscription
 * procedure. Because the evaluator is set to Subscription/Commercial, the asserted Uuid values
 * show that the procedure for the matching license entry is the one reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.NotificationLimiter;
using CertifiedVersionEngine.PolicyHandler;
using CertifiedVersionEngine.Store;
using Newtonsoft.Json;
using RulesEngine.Models;
using Xunit;
using Action = CertifiedVersionEngine.DataModel.Enums.Action;

namespace CertifiedVersionEngine.Tests
{
    public class PolicyEvaluationTests
    {
        /// <summary>
        /// Stub notification limiter that returns whatever Limited holds and counts each call in
        /// Checks. This lets a test force limiting on and then see whether the evaluator asked at
        /// all; RemindMeLater does nothing.
        /// </summary>
        private class FixedLimit : INotificationLimitHandler
        {
            public bool Limited;
            public int Checks;
            public bool HasNotificationLimit(PolicyProcedure procedure, PolicyType policyType)
            {
                Checks++;
                return Limited;
            }

            public void RemindMeLater(string uuid, PolicyType policyType) { }
        }

        /// <summary>
        /// One handler shared by every evaluator a test creates, so Checks adds up across calls;
        /// the Block test expects 1 after two evaluations.
        /// </summary>
        private readonly FixedLimit _limit = new();

        /// <summary>
        /// The Subscription/Commercial settings pick the second procedure entry that Workflow()
        /// writes, and the 600-second mute time is expected back unchanged in
        /// NotificationMuteTimeInSeconds.
        /// </summary>
        private RuleEvaluator Evaluator() => new(new RuleEvaluationSettings(LicenseModel.Subscription, LicenseType.Commercial),
            new LogUsageDataService(), _limit, new NotificationConfig { NotificationMuteTimeInSeconds = 600 });

        /// <summary>
        /// Builds one workflow called name with one rule per expression, where rule i is named
        /// "rule i". procedureJson is inserted as raw JSON for the Subscription entry, so passing
        /// "null" or "{}" gives a missing or empty procedure. Expressions are inserted unescaped,
        /// so they cannot contain double quotes.
        /// </summary>
        private static List<WorkflowRules> Workflow(string name, string procedureJson, params string[] expressions)
        {
            var rules = new List<string>();
            for (int i = 0; i < expressions.Length; i++)
            {
                // In this interpolated verbatim string, doubled braces and doubled quotes become
                // literal ones. The Perpetual entry gets a fresh Guid and a Force action on every
                // call, so it can never match an asserted value.
                rules.Add($@"{{ ""RuleName"": ""rule {i}"", ""Expression"": ""{expressions[i]}"", ""Actions"": {{ ""OnSuccess"": {{ ""Name"": ""PolicyFail"", ""Context"": {{ ""Procedures"": [
                    {{ ""LicenseModel"": ""Perpetual"", ""LicenseType"": ""Commercial"", ""Procedure"": {{ ""Uuid"": ""{Guid.NewGuid()}"", ""Action"": ""Force"" }} }},
                    {{ ""LicenseModel"": ""Subscription"", ""LicenseType"": ""Commercial"", ""Procedure"": {procedureJson} }} ] }} }} }} }}");
            }

            // Only the Workflows list of the parsed policy is returned, which is what the Evaluate
            // methods take.
            return JsonConvert.DeserializeObject<DataModel.HttpApi.Policy>($@"{{ ""Workflows"": [ {{ ""WorkflowName"": ""{name}"", ""Rules"": [ {string.Join(",", rules)} ] }} ] }}").Workflows;
        }

        /// <summary>
        /// Version 6.1 satisfies both "MajorVersionNumber &lt; 10" and "MinorVersionNumber == 1",
        /// which the two-rule test relies on.
        /// </summary>
        private static readonly Windows Windows7 = new() { MajorVersionNumber = 6, MinorVersionNumber = 1 };

        [Fact]
        public async Task OsPolicy_MatchingRuleGivesProcedure_OtherwiseCompliant()
        {
            // The data folder beside the test assembly must hold a policy.json with a Windows rule
            // that matches 6.1 and has the Uuid, Nag action, message and remind-me-later flag
            // asserted below.
            var policy = JsonConvert.DeserializeObject<DataModel.HttpApi.Policy>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "policy.json")));

            var result = await Evaluator().EvaluateOsPolicyAsync(policy.Workflows, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(ComplianceResult.ResultType.NonCompliant, result.Result);
            Assert.Equal(Guid.Parse("8f4d7f5e-3c1a-4a57-9f3e-2b1d0c9a7e61"), result.Uuid);
            Assert.Equal(Action.Nag, result.Action);
            Assert.Equal("This Windows version is no longer certified.", result.Message);
            Assert.Equal(PolicyType.OperatingSystem, result.PolicyType);
            Assert.True(result.AllowRemindMeLater);
            Assert.Equal(600, result.NotificationMuteTimeInSeconds);

            // Version 10 matches no rule, so the result is Compliant and the action is Off.
            result = await Evaluator().EvaluateOsPolicyAsync(policy.Workflows, OperatingSystemWorkflow.Windows, new Windows { MajorVersionNumber = 10 });
            Assert.Equal(ComplianceResult.ResultType.Compliant, result.Result);
            Assert.Equal(Action.Off, result.Action);
        }

        [Fact]
        public async Task DbPolicy_MatchingRuleGivesProcedure_OtherwiseCompliant()
        {
            // The single rule matches any version whose major part is 12 or lower.
            var workflows = Workflow("OracleDatabase", @"{ ""Uuid"": ""2c7e1b4a-9d3f-4e8a-b6c5-1f0a9e8d7c6b"", ""Action"": ""Nag"", ""Message"": ""old"" }", "input1.Version.Major <= 12");
            // Built with null dependencies; these tests only call the database workflow and
            // version parsing methods on it.
            var engine = new WindowsVersion.WindowsVersionEngine(null, null, null);
            var workflow = engine.LoadDatabaseServerWorkflow("any");
            Assert.Equal(DatabaseServerWorkflow.OracleDatabase, workflow);
            // An undefined workflow value such as 99 yields null instead of a parsed version.
            Assert.Null(engine.LoadDatabaseServerVersion((DatabaseServerWorkflow)99, "12.2"));

            var result = await Evaluator().EvaluateDbServerPolicyAsync(workflows, workflow, engine.LoadDatabaseServerVersion(workflow, "12.2.0.1"));
            Assert.Equal(ComplianceResult.ResultType.NonCompliant, result.Result);
            Assert.Equal(Guid.Parse("2c7e1b4a-9d3f-4e8a-b6c5-1f0a9e8d7c6b"), result.Uuid);
            Assert.Equal(Action.Nag, result.Action);
            Assert.Equal(PolicyType.DatabaseServer, result.PolicyType);

            result = await Evaluator().EvaluateDbServerPolicyAsync(workflows, workflow, engine.LoadDatabaseServerVersion(workflow, "19.3"));
            Assert.Equal(ComplianceResult.ResultType.Compliant, result.Result);
        }

        [Fact]
        public async Task TwoMatchingRules_GiveErrorWithCount()
        {
            // Both rules are true for 6.1. Rather than choosing one, the evaluator reports Error
            // with the match count in the message.
            var workflows = Workflow("Windows", @"{ ""Uuid"": ""2c7e1b4a-9d3f-4e8a-b6c5-1f0a9e8d7c6b"", ""Action"": ""Nag"" }", "input1.MajorVersionNumber < 10", "input1.MinorVersionNumber == 1");

            var result = await Evaluator().EvaluateOsPolicyAsync(workflows, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(ComplianceResult.ResultType.Error, result.Result);
            Assert.Equal("2 matching rules found.", result.Message);

            // The same count error comes back for database workflows, even though these "true"
            // rules have empty procedures.
            result = await Evaluator().EvaluateDbServerPolicyAsync(Workflow("OracleDatabase", "{}", "true", "true"), DatabaseServerWorkflow.OracleDatabase, new OracleDatabase());
            Assert.Equal("2 matching rules found.", result.Message);
        }

        [Fact]
        public async Task UnparsableExpression_GivesError()
        {
            // The input type has no NoSuchMember, so evaluation fails. The result is an Error
            // whose message names the member, and PolicyType stays null.
            var workflows = Workflow("Windows", "{}", "input1.NoSuchMember > 1");
            var result = await Evaluator().EvaluateOsPolicyAsync(workflows, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(ComplianceResult.ResultType.Error, result.Result);
            Assert.Contains("NoSuchMember", result.Message);
            Assert.Null(result.PolicyType);

            result = await Evaluator().EvaluateDbServerPolicyAsync(Workflow("OracleDatabase", "{}", "input1.NoSuchMember > 1"), DatabaseServerWorkflow.OracleDatabase, new OracleDatabase());
            Assert.Equal(ComplianceResult.ResultType.Error, result.Result);
            Assert.Contains("NoSuchMember", result.Message);
        }

        [Fact]
        public async Task MatchWithoutProcedureForLicense_GivesError()
        {
            // The rule matches, but its Subscription entry has no procedure; the message quotes
            // the rule name followed by a comma.
            var workflows = Workflow("Windows", "null", "true");
            var result = await Evaluator().EvaluateOsPolicyAsync(workflows, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(ComplianceResult.ResultType.Error, result.Result);
            Assert.Equal("Matching rule, \"rule 0,\" does not contain the required PolicyFail context.", result.Message);
        }

        [Fact]
        public async Task Block_SkipsNotificationLimit_AndForbidsRemindMeLater()
        {
            // Limiting is forced on. A Nag result becomes Off but keeps AllowRemindMeLater. A
            // Block result keeps its action, has AllowRemindMeLater forced to false despite the
            // JSON, and skips the limiter, so Checks stays at the 1 left by the nag call.
            _limit.Limited = true;
            var nag = Workflow("Windows", @"{ ""Uuid"": ""2c7e1b4a-9d3f-4e8a-b6c5-1f0a9e8d7c6b"", ""Action"": ""Nag"", ""Notification"": { ""AllowRemindMeLater"": true } }", "true");
            var block = Workflow("Windows", @"{ ""Uuid"": ""2c7e1b4a-9d3f-4e8a-b6c5-1f0a9e8d7c6b"", ""Action"": ""Block"", ""Notification"": { ""AllowRemindMeLater"": true } }", "true");

            var result = await Evaluator().EvaluateOsPolicyAsync(nag, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(Action.Off, result.Action);
            Assert.True(result.AllowRemindMeLater);

            result = await Evaluator().EvaluateOsPolicyAsync(block, OperatingSystemWorkflow.Windows, Windows7);
            Assert.Equal(Action.Block, result.Action);
            Assert.False(result.AllowRemindMeLater);
            Assert.Equal(1, _limit.Checks);
        }

        [Fact]
        public async Task FutureExpirationDate_GivesOff()
        {
            // Dates are written as yyyy-MM-dd, three days from today. With a future expiration
            // date the result is Off; with a past one, Force is enforced.
            var future = Workflow("Windows", $@"{{ ""Uuid"": ""{Guid.NewGuid()}"", ""Action"": ""Force"", ""ExpirationDate"": ""{DateTime.Today.AddDays(3):yyyy-MM-dd}"" }}", "true");
            var past = Workflow("Windows", $@"{{ ""Uuid"": ""{Guid.NewGuid()}"", ""Action"": ""Force"", ""ExpirationDate"": ""{DateTime.Today.AddDays(-3):yyyy-MM-dd}"" }}", "true");

            Assert.Equal(Action.Off, (await Evaluator().EvaluateOsPolicyAsync(future, OperatingSystemWorkflow.Windows, Windows7)).Action);
            Assert.Equal(Action.Force, (await Evaluator().EvaluateOsPolicyAsync(past, OperatingSystemWorkflow.Windows, Windows7)).Action);
        }
    }
}
