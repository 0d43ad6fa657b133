using System;

namespace CertifiedVersionEngine.Models
{
    /// <summary>
    /// Used when initializing the Certified Version Engine
    /// </summary>
    public class InitializeResult
    {
        /// <summary>
        /// The order of these enum values sets their numeric values, which matters if they are
        /// stored or sent as numbers.
        /// </summary>
        public enum ResultCode { OK, Warning, Error }
        /// <summary>
        /// Each Detail value is paired with a Code to explain a Warning or Error. Reordering the
        /// members changes their numeric values.
        /// </summary>
        public enum ResultDetail
        {
            None,
            EngineException,
            ProductIdInvalid,
            LicenseModelInvalid,
            LicenseTypeInvalid,
            ProductVersionInvalid,
            DefaultPolicyPathInvalid,
            DefaultPolicyCannotBeLoaded,
            DefaultPolicySignatureInvalid,
            DefaultPolicyJsonInvalid,
            ProxyConfigIssues,
            CloudServiceNotAccessible,
            RemotePolicyCannotBeLoaded,
            RemotePolicySIgnatureInvalid,
            RemotePolicyJsonInvalid
        }

        /// <summary>
        /// Codes used to handle different warnings and errors during initialization 
        /// </summary>
        public ResultCode Code { get; set; }

        /// <summary>
        /// Provides more details on the warnings and errors during initialization 
        /// </summary>
        public ResultDetail Detail { get; set; }
    }
}
