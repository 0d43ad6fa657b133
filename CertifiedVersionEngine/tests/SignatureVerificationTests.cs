/*
 * Tests AuthenticodeService against the unsigned policy.cab. It checks the status and message for
 * an unsigned file, that a missing path throws, how the revocation mode is derived from the
 * configured mode and InitializeData, and how AuthenticodeOptions clamps the URL retrieval
 * timeout.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.Services;
using CertifiedVersionEngine.Types;
using Microsoft.Extensions.Options;
using Xunit;

namespace CertifiedVersionEngine.Tests
{
    public class SignatureVerificationTests
    {
        /// <summary>
        /// Builds a service whose configured revocation mode is mode; initializeData can then
        /// override that mode.
        /// </summary>
        private static AuthenticodeService Service(X509RevocationMode mode, InitializeData initializeData) =>
            new(Options.Create(new AuthenticodeOptions { RevocationMode = mode }), initializeData);

        [Fact]
        public void UnsignedFile_IsNotSigned_AndMissingFileThrows()
        {
            var service = Service(X509RevocationMode.Online, new InitializeData());
            var result = service.ValidateFileSignature(Path.Combine(AppContext.BaseDirectory, "data", "policy.cab"));
            Assert.Equal(SignatureVerificationStatus.NotSigned, result.SignatureVerificationStatus);
            Assert.Equal("No signature found.", result.Message);

            // A missing file throws FileNotFoundException instead of returning a status.
            Assert.Throws<FileNotFoundException>(() => service.ValidateFileSignature(Path.Combine(AppContext.BaseDirectory, "missing.cab")));
        }

        /// <summary>
        /// Online without restriction stays Online. Restricted internet lowers Online to Offline.
        /// NoCheck stays NoCheck. DisableCrlCheck gives NoCheck even when Offline is configured.
        /// </summary>
        [Theory]
        [InlineData(X509RevocationMode.Online, false, false, X509RevocationMode.Online)]
        [InlineData(X509RevocationMode.Online, true, false, X509RevocationMode.Offline)]
        [InlineData(X509RevocationMode.NoCheck, true, false, X509RevocationMode.NoCheck)]
        [InlineData(X509RevocationMode.Offline, true, true, X509RevocationMode.NoCheck)]
        public void RevocationMode_FollowsInitializeData(X509RevocationMode configured, bool restricted, bool disableCrl, X509RevocationMode used)
        {
            var service = Service(configured, new InitializeData { InternetAccessRestricted = restricted, DisableCrlCheck = disableCrl });
            // The revocation mode that was used is reported even for an unsigned file.
            var result = service.ValidateFileSignature(Path.Combine(AppContext.BaseDirectory, "data", "policy.cab"));
            Assert.Equal(used, result.RevocationMode);
        }

        [Fact]
        public void UrlRetrievalTimeout_IsClamped()
        {
            // Values outside the range are clamped to 0 through 60: 90 becomes 60, -5 becomes 0,
            // and 30 is kept.
            Assert.Equal(60, new AuthenticodeOptions { UrlRetrievalTimeoutSeconds = 90 }.UrlRetrievalTimeoutSeconds);
            Assert.Equal(0, new AuthenticodeOptions { UrlRetrievalTimeoutSeconds = -5 }.UrlRetrievalTimeoutSeconds);
            Assert.Equal(30, new AuthenticodeOptions { UrlRetrievalTimeoutSeconds = 30 }.UrlRetrievalTimeoutSeconds);
        }
    }
}
