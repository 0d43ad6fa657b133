/*
 * Holds policies in memory for the life of the instance, so nothing survives past the process.
 * AddPolicy appends to the list, and GetPolicies reads the same list.
 */
using System.Collections.Generic;
using PolicyModel = CertifiedVersionEngine.DataModel.HttpApi.Policy;

namespace CertifiedVersionEngine.PolicyHandler
{
    public class PolicyDataStore : IPolicyDataStore
    {
        private readonly List<PolicyModel> _policies;

        public PolicyDataStore()
        {
            _policies = new List<PolicyModel>();
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds or removes items changes
        /// the store itself.
        /// </summary>
        public List<PolicyModel> GetPolicies()
        {
            return _policies;
        }

        public void AddPolicy(PolicyModel policy)
        {
            _policies.Add(policy);
        }
    }
}
