/*
 * Tests ProductPolicyClient.LoadPolicies on cab files from the test data folder. The network is
 * replaced by FileServer, and signature checking by AcceptAll or the real AuthenticodeService.
 * Each test instance gets its own temp user-files folder and its own store. _served chooses the
 * file the fake server returns, and _requested records the URL it was asked for. The order of
 * policies in the store shows that a downloaded or cached policy loads before the pre-installed
 * one, and that restricted internet skips both the download and the cache.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CertifiedVersionEngine.APIClient;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.FileSystem;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.PolicyHandler;
using CertifiedVersionEngine.Services;
using CertifiedVersionEngine.Services.Interfaces;
using CertifiedVersionEngine.Types;
using Microsoft.Extensions.Options;
using Xunit;

namespace CertifiedVersionEngine.Tests
{
    public class PolicyLoadingTests
    {
        private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>
        /// A new folder under the temp path for each test instance, so a cached latest_policy.cab
        /// never leaks between tests.
        /// </summary>
        private readonly string _userFiles = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly PolicyDataStore _store = new();
        /// <summary>
        /// Path of the file the fake server serves; null makes the download fail.
        /// </summary>
        private string _served;
        /// <summary>
        /// URL of the last download attempt; it stays null when no download is attempted.
        /// </summary>
        private string _requested;

        private class FileServer : IApiClient
        {
            private readonly PolicyLoadingTests _test;
            public FileServer(PolicyLoadingTests test) => _test = test;

            /// <summary>
            /// Records the URL and then copies the served file over filePath, overwriting it. With
            /// nothing served it throws the HttpRequestException that a refused connection would
            /// give.
            /// </summary>
            public Task DownloadAsync(string url, string filePath)
            {
                _test._requested = url;
                if (_test._served == null)
                {
                    throw new HttpRequestException("Connection refused");
                }

                File.Copy(_test._served, filePath, true);
                return Task.CompletedTask;
            }
        }

        private class AcceptAll : IAuthenticodeService
        {
            /// <summary>
            /// Reports every file as Verified, so these tests exercise parsing and ordering rather
            /// than signatures.
            /// </summary>
            public SignatureVerificationResult ValidateFileSignature(string filePath) =>
                new() { SignatureVerificationStatus = SignatureVerificationStatus.Verified };
        }

        private void Load(IAuthenticodeService authenticode, string preInstalled, bool restricted = false, IApiClient apiClient = null)
        {
            var options = new ProductPolicyClientOptions { ApiBase = "http://localhost:1", Query = "policies/{0}/{1}" };
            new ProductPolicyClient(apiClient ?? new FileServer(this), new FileSystemClient(), _store, new LogUsageDataService(), options, authenticode)
                .LoadPolicies(restricted, preInstalled, _userFiles, "product", "1.2");
        }

        [Fact]
        public void Download_IsStoredBeforePreInstalled_AndMovedToCache()
        {
            _served = Path.Combine(Data, "policy.cab");
            // The download is stored first and the pre-installed file second. The downloaded cab
            // ends up as latest_policy.cab in the user-files folder, not in AppDataDirectory.
            Load(new AcceptAll(), Path.Combine(Data, "policy-db.cab"));

            Assert.Equal("http://localhost:1/policies/product/1.2", _requested);
            Assert.Equal(new[] { "Windows", "OracleDatabase" }, _store.GetPolicies().ConvertAll(p => p.Workflows[0].WorkflowName));
            Assert.True(File.Exists(Path.Combine(_userFiles, "latest_policy.cab")));
            Assert.False(File.Exists(Path.Combine(AppDataDirectory.Path, "latest_policy.cab")));
        }

        [Fact]
        public void FailedDownload_FallsBackToCache_AndInvalidPolicyIsRefused()
        {
            // The cached database policy is seeded. The real ApiClient's request to port 1 on
            // localhost fails, so the cache is used, and the invalid pre-installed file adds
            // nothing.
            File.Copy(Path.Combine(Data, "policy-db.cab"), Path.Combine(_userFiles, "latest_policy.cab"));
            Load(new AcceptAll(), Path.Combine(Data, "invalid.cab"), apiClient: new ApiClient());

            Assert.Equal("OracleDatabase", Assert.Single(_store.GetPolicies()).Workflows[0].WorkflowName);
        }

        [Fact]
        public void MalformedDownload_IsRefused_AndCacheIsUsed()
        {
            // The malformed download is rejected, so the store holds the cached database policy
            // followed by the pre-installed Windows policy.
            _served = Path.Combine(Data, "malformed.cab");
            File.Copy(Path.Combine(Data, "policy-db.cab"), Path.Combine(_userFiles, "latest_policy.cab"));
            Load(new AcceptAll(), Path.Combine(Data, "policy.cab"));

            Assert.Equal(new[] { "OracleDatabase", "Windows" }, _store.GetPolicies().ConvertAll(p => p.Workflows[0].WorkflowName));
        }

        [Fact]
        public void RestrictedInternet_LoadsOnlyPreInstalled()
        {
            File.Copy(Path.Combine(Data, "policy-db.cab"), Path.Combine(_userFiles, "latest_policy.cab"));
            // With restricted internet there is no request, and the cached file is ignored even
            // though it exists.
            Load(new AcceptAll(), Path.Combine(Data, "policy.cab"), restricted: true);

            Assert.Null(_requested);
            Assert.Equal("Windows", Assert.Single(_store.GetPolicies()).Workflows[0].WorkflowName);
        }

        [Fact]
        public void PolicySavedWithByteOrderMark_Loads()
        {
            // Loads a pre-installed cab whose policy text begins with a byte order mark.
            Load(new AcceptAll(), Path.Combine(Data, "policy-bom.cab"), restricted: true);

            Assert.Equal("Windows", Assert.Single(_store.GetPolicies()).Workflows[0].WorkflowName);
        }

        [Fact]
        public void UnsignedFiles_AreRefused()
        {
            _served = Path.Combine(Data, "policy.cab");
            // The real service with the CRL check disabled finds no signature on these cabs. Every
            // file is rejected, and the rejected download is not written to the cache.
            var authenticode = new AuthenticodeService(Options.Create(new AuthenticodeOptions()), new InitializeData { DisableCrlCheck = true });
            Load(authenticode, Path.Combine(Data, "policy-db.cab"));

            Assert.Empty(_store.GetPolicies());
            Assert.False(File.Exists(Path.Combine(_userFiles, "latest_policy.cab")));
        }
    }
}
