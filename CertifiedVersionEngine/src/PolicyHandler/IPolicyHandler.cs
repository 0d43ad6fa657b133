/*
 * Contracts of the policy pipeline: a store of parsed policy files, a loader given the internet
 * restriction, a default policy cabinet, the user files folder and the product's id and version,
 * and evaluators that run workflow rules against an OS or database version to a ComplianceResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;
using CertifiedVersionEngine.Models;
using RulesEngine.Models;
using PolicyModel = CertifiedVersionEngine.DataModel.HttpApi.Policy;

namespace CertifiedVersionEngine.PolicyHandler
{
    public interface IPolicyDataStore
    {
        List<PolicyModel> GetPolicies();
        void AddPolicy(PolicyModel policy);
    }

    public interface IProductPolicyClient
    {
        void LoadPolicies(bool internetAccessRestricted, string defaultPolicyCabFilePath, string userFilesDirectoryPath, string productId, string productVersion);
    }

    public interface IRuleEvaluator
    {
        Task<ComplianceResult> EvaluateOsPolicyAsync(IEnumerable<WorkflowRules> rules, OperatingSystemWorkflow operatingSystemWorkflow, DataModel.OperatingSystem operatingSystem);
        Task<ComplianceResult> EvaluateDbServerPolicyAsync(IEnumerable<WorkflowRules> rules, DatabaseServerWorkflow databaseServerWorkflow, Database database);
    }
}
