using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CertifiedVersionEngine.DataModel.Enums;
using Newtonsoft.Json.Linq;
using RulesEngine.Actions;
using RulesEngine.Models;

namespace CertifiedVersionEngine.DataModel.RulesEngine.Actions
{
    /// <summary>
    /// The OnSuccess action of a policy rule. Its context holds "Procedures", one entry per license
    /// model and type; Run returns the procedure of the model and type the action was built with,
    /// or null when the context has none for them.
    /// </summary>
    public class PolicyFailAction : ActionBase
    {
        private readonly LicenseModel _licenseModel;
        private readonly LicenseType _licenseType;

        public PolicyFailAction(LicenseModel licenseModel, LicenseType licenseType)
        {
            _licenseModel = licenseModel;
            _licenseType = licenseType;
        }

        public static string GetActionName()
        {
            return "PolicyFail";
        }

        public override ValueTask<object> Run(ActionContext context, RuleParameter[] ruleParameters)
        {
            // Policies are read with Json.NET, so the context holds Json.NET tokens; they are
            // converted here from the rule itself rather than through ActionContext's own JSON.
            var procedures = JToken.FromObject(context.GetParentRuleResult().Rule.Actions.OnSuccess.Context["Procedures"]).ToObject<List<LicensedProcedure>>();
            object procedure = procedures?.FirstOrDefault(p => p.LicenseModel == _licenseModel && p.LicenseType == _licenseType)?.Procedure;
            return new ValueTask<object>(procedure);
        }

        public class LicensedProcedure
        {
            public LicenseModel LicenseModel { get; set; }
            public LicenseType LicenseType { get; set; }
            public PolicyProcedure Procedure { get; set; }
        }
    }
}
