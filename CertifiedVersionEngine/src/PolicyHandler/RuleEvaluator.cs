/*
 * Runs operating-system or database-server workflow rules through RulesEngine and turns the
 * results into a ComplianceResult. Each evaluation is wrapped in feature enter and exit usage
 * events. A rule expression parse failure becomes an Error result. Otherwise GetComplianceResult
 * maps "no rule matched" to Compliant and exactly one match to NonCompliant, with the action taken
 * from the matching rule's PolicyFail output. Notification limits and expiration dates can lower
 * that action to Off.
 */
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.NotificationLimiter;
using CertifiedVersionEngine.Store;
using RulesEngine.Extensions;
using RulesEngine.HelperFunctions;
using RulesEngine.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core.Exceptions;
using System.Threading.Tasks;

namespace CertifiedVersionEngine.PolicyHandler
{
    public class RuleEvaluator : IRuleEvaluator
    {
        private readonly RuleEvaluationSettings _ruleEvaluationSettings;
        private readonly IUsageDataService _usageDataService;
        private readonly INotificationLimitHandler _notificationLimitHandler;
        private readonly NotificationConfig _notificationConfig;

        public RuleEvaluator(RuleEvaluationSettings ruleEvaluationSettings, IUsageDataService usageDataService,
            INotificationLimitHandler notificationLimitHandler, NotificationConfig notificationConfig)
        {
            _ruleEvaluationSettings = ruleEvaluationSettings;
            _usageDataService = usageDataService;
            _notificationLimitHandler = notificationLimitHandler;
            _notificationConfig = notificationConfig;
        }

        /// <summary>
        /// The workflow name is the enum value's name, so it must match a workflow name in the
        /// supplied rules.
        /// </summary>
        public async Task<ComplianceResult> EvaluateOsPolicyAsync(IEnumerable<WorkflowRules> rules,
            OperatingSystemWorkflow operatingSystemWorkflow, DataModel.OperatingSystem operatingSystem)
        {
            var featureToken = _usageDataService.FeatureEnterEvent(Feature.PolicyRuleEvaluationListOperatingSystem, null);

            // A new engine is built for every call from the given rules and the shared settings.
            var rulesEngine = new RulesEngine.RulesEngine(rules.ToArray(), _ruleEvaluationSettings.Settings);
            List<RuleResultTree>? resultList = null;
            ComplianceResult? complianceResult = null;
            try
            {
                resultList = await rulesEngine.ExecuteAllRulesAsync(operatingSystemWorkflow.ToString(), operatingSystem);
            }
            catch (RulesEngine.Exceptions.RuleException ruleException) when (ruleException.InnerException is ParseException parseException)
            {
                // Only RuleExceptions that wrap a ParseException are caught here. Other exceptions
                // propagate past the exit usage event.
                Serilog.Log.Information(parseException.Message);
                complianceResult = new ComplianceResult
                {
                    Result = ComplianceResult.ResultType.Error,
                    Message = parseException.Message
                };
            }

            if (resultList != null)
            {
                complianceResult = GetComplianceResult(resultList, PolicyType.OperatingSystem);
            }

            _usageDataService.FeatureExitEvent(featureToken, Feature.PolicyRuleEvaluationListOperatingSystem, null);

            return complianceResult;
        }

        /// <summary>
        /// Unlike the operating-system path, this one starts from a default ComplianceResult:
        /// Compliant, empty Uuid and remind-me-later allowed. A parse error then sets only Result
        /// and Message.
        /// </summary>
        public async Task<ComplianceResult> EvaluateDbServerPolicyAsync(IEnumerable<WorkflowRules> rules, DatabaseServerWorkflow databaseServerWorkflow, Database database)
        {
            var featureToken = _usageDataService.FeatureEnterEvent(Feature.PolicyRuleEvaluationListDatabaseServer, null);
            var rulesEngine = new RulesEngine.RulesEngine(rules.ToArray(), _ruleEvaluationSettings.Settings);

            List<RuleResultTree>? resultList = null;
            var complianceResult = new ComplianceResult();
            try
            {
                resultList = await rulesEngine.ExecuteAllRulesAsync(databaseServerWorkflow.ToString(), database);
            }
            catch (RulesEngine.Exceptions.RuleException ruleException) when (ruleException.InnerException is ParseException parseException)
            {
                Serilog.Log.Information(parseException.Message);
                complianceResult.Result = ComplianceResult.ResultType.Error;
                complianceResult.Message = parseException.Message;
            }

            if (resultList != null)
            {
                // The library result replaces the pre-built object entirely, including its default
                // values.
                complianceResult = GetComplianceResult(resultList, PolicyType.DatabaseServer);
            }

            _usageDataService.FeatureExitEvent(featureToken, Feature.PolicyRuleEvaluationListDatabaseServer, null);

            return complianceResult;
        }

        /// <summary>
        /// OnFail and OnSuccess are the RulesEngine list extensions. The callback that fires
        /// decides which new ComplianceResult is returned.
        /// </summary>
        private ComplianceResult GetComplianceResult(List<RuleResultTree> resultList, PolicyType policyType)
        {
            ComplianceResult? complianceResult = null;
            // No rule succeeding means the device matched no non-compliance pattern, so the result
            // is Compliant.
            resultList.OnFail(() => complianceResult = new ComplianceResult { PolicyType = policyType, Result = ComplianceResult.ResultType.Compliant });

            resultList.OnSuccess(ruleName =>
            {
                complianceResult = new ComplianceResult { PolicyType = policyType };
                // OnSuccess supplies a single rule name, but every successful rule is gathered
                // here, so that more than one match can be detected.
                var matchingRuleList = resultList.Where(x => x.IsSuccess).ToList();
                if (matchingRuleList.Any())
                {
                    try
                    {
                        // Single throws InvalidOperationException when two or more rules matched,
                        // which the catch below turns into an Error.
                        if (matchingRuleList.Single().ActionResult?.Output is PolicyProcedure policyProcedure)
                        {
                            complianceResult.Result = ComplianceResult.ResultType.NonCompliant;
                            complianceResult.Uuid = policyProcedure.Uuid;
                            // Example: a Nag action with the notification allowing remind-me-later
                            // gives true, while a Block action gives false no matter what the
                            // notification says.
                            complianceResult.AllowRemindMeLater = policyProcedure.Action != DataModel.Enums.Action.Block && policyProcedure.Notification.AllowRemindMeLater;
                            complianceResult.NotificationMuteTimeInSeconds = _notificationConfig.NotificationMuteTimeInSeconds;

                            // Block actions skip the limit handler, so they are never counted,
                            // muted or suppressed. A limited Nag or Force becomes Off.
                            if (policyProcedure.Action != DataModel.Enums.Action.Block && _notificationLimitHandler.HasNotificationLimit(policyProcedure, policyType))
                            {
                                complianceResult.Action = DataModel.Enums.Action.Off;
                            }
                            else if (policyProcedure.ExpirationDate is not null && policyProcedure.ExpirationDate >= DateTime.Today)
                            {
                                // A procedure whose expiration date is today or later gets Off. A
                                // past date or no date falls through to the policy's action.
                                complianceResult.Action = DataModel.Enums.Action.Off;
                            }
                            else
                            {
                                // A procedure with no action gets the enum's default value. The
                                // message is replaced only when the procedure supplies one.
                                complianceResult.Action = policyProcedure.Action ?? default(DataModel.Enums.Action);
                                if (policyProcedure.Message != null)
                                {
                                    complianceResult.Message = policyProcedure.Message;
                                }
                            }
                        }
                        else
                        {
                            // A successful rule with no PolicyProcedure output is reported as an
                            // Error that names the rule.
                            complianceResult.Message = "Matching rule, \"" + ruleName + ",\" does not contain the required PolicyFail context.";
                            complianceResult.Result = ComplianceResult.ResultType.Error;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Example: three rules that all succeed give the message "3 matching rules
                        // found." with Result set to Error.
                        complianceResult.Message = $"{matchingRuleList.Count} matching rules found.";
                        complianceResult.Result = ComplianceResult.ResultType.Error;
                    }
                }
            });

            return complianceResult;
        }
    }
}
