using CertifiedVersionEngine.DataModel.Enums;
using System;

namespace CertifiedVersionEngine.Models
{
    /// <summary>
    /// Used during the initialization process
    /// </summary>
    public class InitializeData
    {
        /// <summary>
        /// Product ID
        /// </summary>
        public string? ProductId { get; set; }

        /// <summary>
        /// Product version
        /// </summary>
        public string? ProductVersion { get; set; }
        
        /// <summary>
        /// Product License Model
        /// </summary>
        public LicenseModel LicenseModel { get; set; }
        
        /// <summary>
        /// Product License Type
        /// </summary>
        public LicenseType LicenseType { get; set; }
        
        /// <summary>
        /// Set to false when connecting to the Cloud Service to CVE API
        /// </summary>
        public bool InternetAccessRestricted { get; set; }
        
        /// <summary>
        /// Set to true to skip CRL check
        /// </summary>
        public bool DisableCrlCheck { get; set; }
        
        /// <summary>
        /// Path of the default policy should Cloud Service to CVE API be not accessible 
        /// </summary>
        public string? DefaultPolicyPath { get; set; }

        /// <summary>
        /// The Reactive organization opted in for Reactive Insights
        /// </summary>
        public bool ReactiveOptIn { get; set; }

        /// <summary>
        /// Reactive Product ID assigned to the product
        /// </summary>
        public Guid ReactiveProductId { get; set; }

        /// <summary>
        /// Reactive Product Tier
        /// Valid values - FREE , PROFESSIONAL , ENTERPRISE
        /// </summary>
        public string? ReactiveProductTier { get; set; }

        /// <summary>
        /// Reactive Sub Product ID
        /// </summary>
        public Guid ReactiveSubProductId { get; set; }

        /// <summary>
        /// Reactive Product Version (in the format N.N.N.N where N is a number (example: 3.2.4.1)
        /// </summary>
        public string? ReactiveProductVersion { get; set; }

        /// <summary>
        /// Session ID that will group all usage events together
        /// </summary>
        public string? SessionId { get; set; }

        /// <summary>
        /// Directory where files accessed for all users can be saved
        /// </summary>
        public string? UserFilesPath { get; set; }

        /// <summary>
        /// Configuration on how to use proxy
        /// </summary>
        public ProxyConfig? ProxyConfig { get; set; }

        /// <summary>
        /// Returns a new, empty Version and does not parse ReactiveProductVersion, whatever that
        /// property holds.
        /// </summary>
        public Version GetReactiveProductVersion() {
            return new Version();
        }
    }
}
