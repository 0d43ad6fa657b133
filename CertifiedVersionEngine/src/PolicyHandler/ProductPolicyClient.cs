/*
 * Loads product policies into the policy store from up to three sources: a fresh download, the
 * copy cached from an earlier download, and a pre-installed default. A file from any source is
 * used only if it exists, has a verified Authenticode signature, extracts from its cab,
 * deserializes as JSON and passes data-annotation validation. If any step fails, that source is
 * skipped and the next one is used. JSON and validation failures are also reported as usage
 * exceptions.
 */
using CertifiedVersionEngine.APIClient;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.DataModel.HttpApi;
using CertifiedVersionEngine.FileSystem;
using CertifiedVersionEngine.Services.Interfaces;
using CertifiedVersionEngine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CertifiedVersionEngine.PolicyHandler
{
    public class ProductPolicyClient : IProductPolicyClient
    {
        private const string LatestPolicyFileName = "latest_policy.cab";
        private readonly IApiClient _apiClient;
        private readonly IAuthenticodeService _authenticodeService;
        private readonly IFileSystemClient _fileSystemClient;
        private readonly IPolicyDataStore _policyDataStore;
        private readonly IUsageDataService _usageDataService;
        private readonly ProductPolicyClientOptions _options;

        public ProductPolicyClient(IApiClient apiClient, IFileSystemClient fileSystemClient, IPolicyDataStore policyDataStore, IUsageDataService usageDataService, ProductPolicyClientOptions options, IAuthenticodeService authenticodeService)
        {
            _apiClient = apiClient;
            _fileSystemClient = fileSystemClient;
            _policyDataStore = policyDataStore;
            _usageDataService = usageDataService;
            _options = options;
            _authenticodeService = authenticodeService;
            Serilog.Log.Information("Initializing " + this.GetType().Name + " with api: " + options.ApiBase);
        }

        /// <summary>
        /// The download-or-cache step runs only when internet access is not restricted, and it is
        /// bracketed by feature enter and exit usage events. The pre-installed policy is then added
        /// on every call where it loads, so the store can receive two policies.
        /// </summary>
        public void LoadPolicies(bool internetAccessRestricted, string defaultPolicyCabFilePath, string userFilesDirectoryPath, string productId, string productVersion)
        {
            if (!internetAccessRestricted)
            {
                Guid featureToken = _usageDataService.FeatureEnterEvent(Feature.CheckForPolicyUpdate, null);

                // The download is waited on synchronously. A null path from a caught network error
                // makes LoadPolicy return null, which leads to the cache fallback.
                var filePath = DownloadLatestPolicyFile(productId, productVersion).Result;
                var remotePolicy = LoadPolicy(filePath, PolicySource.Downloaded);
                if (remotePolicy != null)
                {
                    _policyDataStore.AddPolicy(remotePolicy);
                    var destFilePath = Path.Combine(userFilesDirectoryPath, LatestPolicyFileName);
                    // Only a file that passed every check is moved to latest_policy.cab in the
                    // user files directory, so the cache that a later failed download falls back
                    // to holds only a policy that was accepted.
                    _fileSystemClient.MoveFile(filePath, destFilePath);
                    Serilog.Log.Debug("Saved downloaded policy file to '" + destFilePath + "'.");
                }
                else
                {
                    var cachedPolicyFilePath = Path.Combine(userFilesDirectoryPath, LatestPolicyFileName);
                    var cachedPolicy = LoadPolicy(cachedPolicyFilePath, PolicySource.Cached);
                    if (cachedPolicy != null)
                    {
                        _policyDataStore.AddPolicy(cachedPolicy);
                        Serilog.Log.Debug("Loaded cached policy from '" + cachedPolicyFilePath + "'.");
                    }
                }

                _usageDataService.FeatureExitEvent(featureToken, Feature.CheckForPolicyUpdate, null);
            }

            var bakedInPolicy = LoadPolicy(defaultPolicyCabFilePath, PolicySource.PreInstalled);
            if (bakedInPolicy == null)
            {
                return;
            }

            _policyDataStore.AddPolicy(bakedInPolicy);
            Serilog.Log.Debug("Loaded pre-installed policy from '" + defaultPolicyCabFilePath + "'.");
        }

        /// <summary>
        /// Query is a format string with {0} for product id and {1} for version. For example, Query
        /// "policy/{0}/{1}" with "P" and "1.0" gives ApiBase + "/policy/P/1.0".
        /// </summary>
        private string FormatQuery(string productId, string productVersion)
        {
            return $"{_options.ApiBase}/" + string.Format(_options.Query, productId, productVersion);
        }

        /// <summary>
        /// Downloads into AppDataDirectory.Path under the cache file name and returns that path.
        /// For the listed HTTP and task exception types, it logs, reports the exception and returns
        /// null. Other exceptions propagate.
        /// </summary>
        private async Task<string?> DownloadLatestPolicyFile(string productId, string productVersion)
        {
            Serilog.Log.Information($"{GetType().Name}: getting data at: {DateTimeOffset.Now}");

            try
            {
                string query = FormatQuery(productId, productVersion);
                string filepath = Path.Combine(AppDataDirectory.Path, LatestPolicyFileName);
                await _apiClient.DownloadAsync(query, filepath);
                Serilog.Log.Debug("Downloaded policy file: '" + filepath + "'");
                return filepath;
            }
            catch (Exception exception) when (exception is HttpRequestException or InvalidOperationException or NotSupportedException or TaskCanceledException)
            {
                Serilog.Log.Error(exception.Message ?? "");
                _usageDataService.DotNetExceptionEvent(exception, null);
            }

            return null;
        }

        private Policy?
            LoadPolicy(string? fileName, PolicySource policySource)
        {
            // A null name from a failed download and a missing cache file are both treated as "no
            // policy".
            if (fileName == null || !_fileSystemClient.FileExists(fileName))
            {
                return null;
            }

            var signatureVerificationResult = _authenticodeService.ValidateFileSignature(fileName);
            if (signatureVerificationResult.SignatureVerificationStatus != SignatureVerificationStatus.Verified)
            {
                return null;
            }

            var contents = _fileSystemClient.LoadFromCabFile(fileName);

            Policy? policy;
            try
            {
                // DeserializeObject can return null without throwing, for example when the content
                // is the JSON literal null, so that case is checked separately below.
                policy = JsonConvert.DeserializeObject<Policy>(contents);
            }
            catch (JsonException exception)
            {
                Serilog.Log.Debug("Error while deserializing the contents of '" + fileName + "'.");
                var properties = new Dictionary<string, string>{
                    {"PolicySource", policySource.ToString()}
                };
                _usageDataService.DotNetExceptionEvent(exception, properties);
                return null;
            }

            if (policy == null)
            {
                return null;
            }

            var validationContext = new ValidationContext(policy);
            try
            {
                // Because validateAllProperties is not passed, only required-property checks and
                // object-level validation run, and a failure throws ValidationException.
                Validator.ValidateObject(policy, validationContext);
            }
            catch (ValidationException exception)
            {
                Serilog.Log.Debug($"{policySource} policy validation error. Policy loaded from '{fileName}'.");
                Serilog.Log.Debug(exception.Message);
                var properties = new Dictionary<string, string>{
                    {"PolicySource", policySource.ToString()}
                };
                _usageDataService.DotNetExceptionEvent(exception, properties);
                return null;
            }

            return policy;
        }

        /// <summary>
        /// Used only to label log lines and the usage-event properties of a load failure.
        /// </summary>
        private enum PolicySource
        {
            Downloaded,
            Cached,
            PreInstalled
        }
    }
}
