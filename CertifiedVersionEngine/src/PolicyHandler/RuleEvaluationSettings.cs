/*
 * Builds the RulesEngine settings used by rule evaluation. It exposes ExpressionUtils to rule
 * expressions and registers PolicyFailAction under its own name, with a factory that captures the
 * license model and type. Because exceptions are not turned into error messages, rule exceptions
 * are thrown, and RuleEvaluator catches them.
 */
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.DataModel.RulesEngine.Actions;
using RulesEngine.Actions;
using RulesEngine.HelperFunctions;
using RulesEngine.Models;
using System;
using System.Collections.Generic;

namespace CertifiedVersionEngine.PolicyHandler
{
    public class RuleEvaluationSettings
    {
        public ReSettings Settings { get; }

        public RuleEvaluationSettings(LicenseModel licenseModel, LicenseType licenseType)
        {
            Settings = new ReSettings
            {
                CustomTypes = new[]
                {
                    typeof(ExpressionUtils),
                },
                CustomActions = new Dictionary<string, Func<ActionBase>>
                {
                    {PolicyFailAction.GetActionName(), () => new PolicyFailAction(licenseModel, licenseType) }
                },
                EnableExceptionAsErrorMessage = false
            };
        }
    }
}
