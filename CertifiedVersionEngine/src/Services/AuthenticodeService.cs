/*
 * Checks a file's Authenticode signature. It builds an X509 chain for the signing certificate,
 * confirms through WinVerifyTrust that the file still matches the signed hash, and requires the
 * leaf certificate's organization to equal a fixed name. The revocation mode comes from options,
 * then is overridden by InitializeData flags at construction. Each call returns a
 * SignatureVerificationResult that records the status, the mode used, the chain subjects and a
 * message, and logs it.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.Services.Interfaces;
using CertifiedVersionEngine.Types;
using Microsoft.Extensions.Options;
using Serilog;

namespace CertifiedVersionEngine.Services
{
    public class AuthenticodeOptions
    {
        public const X509RevocationMode DEFAULT_REVOCATION_MODE = X509RevocationMode.Online;
        public const int DEFAULT_URL_RETRIEVAL_TIMEOUT = 0;

        private const int MinimumTimeoutSeconds = 0;
        private const int MaximumTimeoutSeconds = 60;

        private int urlRetrievalTimeoutSeconds;

        public int UrlRetrievalTimeoutSeconds
        {
            get => urlRetrievalTimeoutSeconds;
            // Clamps into 0–60 seconds; for example, setting 90 stores 60 and setting -5 stores 0.
            set => urlRetrievalTimeoutSeconds = Math.Max(MinimumTimeoutSeconds, Math.Min(MaximumTimeoutSeconds, value));
        }

        public X509RevocationMode RevocationMode { get; set; } = DEFAULT_REVOCATION_MODE;
    }

    public class AuthenticodeService : IAuthenticodeService
    {
        private readonly int _urlRetrievalTimeoutSeconds;
        private readonly X509RevocationMode _revocationMode;

        public AuthenticodeService(IOptions<AuthenticodeOptions> options, InitializeData initData)
        {
            // Precedence: DisableCrlCheck forces NoCheck. Restricted internet access downgrades
            // only Online to Offline. Otherwise the configured mode, or Online when options are
            // absent, is kept.
            _revocationMode = options?.Value?.RevocationMode ?? AuthenticodeOptions.DEFAULT_REVOCATION_MODE;

            if (initData.DisableCrlCheck)
            {
                _revocationMode = X509RevocationMode.NoCheck;
            }
            else if (initData.InternetAccessRestricted && _revocationMode == X509RevocationMode.Online)
            {
                _revocationMode = X509RevocationMode.Offline;
            }

            // Missing options or a missing Value fall back to the default of 0 seconds.
            _urlRetrievalTimeoutSeconds = options?.Value?.UrlRetrievalTimeoutSeconds ?? AuthenticodeOptions.DEFAULT_URL_RETRIEVAL_TIMEOUT;
        }

        public SignatureVerificationResult ValidateFileSignature(string filePath)
        {
            // A missing file throws instead of producing a NotSigned result.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Could not find file '{filePath}'.");
            }

            var result = new SignatureVerificationResult { RevocationMode = _revocationMode };

            try
            {
                // Any exception inside this try, including the throw when the file has no embedded
                // signature, is reported as NotSigned.
                using var certificate = X509Certificate.CreateFromSignedFile(filePath);
                using var certificate2 = new X509Certificate2(certificate);

                // IgnoreNotTimeValid keeps an expired or not-yet-valid certificate from failing
                // the chain on its own.
                using var chain = new X509Chain
                {
                    ChainPolicy =
                    {
                        VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid,
                        RevocationMode = _revocationMode,
                        UrlRetrievalTimeout = TimeSpan.FromSeconds(_urlRetrievalTimeoutSeconds)
                    }
                };
                // Chain subjects are recorded leaf first whether or not the build succeeded, so
                // the result and logs show the chain even on failure.
                var valid = chain.Build(certificate2);
                foreach (var chainElement in chain.ChainElements)
                {
                    result.CertificateChain.Add(chainElement.Certificate.Subject);
                }

                // A valid chain is not enough: the file must still match the hash its signature
                // carries, and the leaf certificate, element 0, must carry the expected
                // organization name.
                if (valid && !FileHashMatchesSignature(filePath))
                {
                    result.SignatureVerificationStatus = SignatureVerificationStatus.Untrusted;
                    result.Message = "File was modified after it was signed.";
                }
                else if (valid)
                {
                    // The Count guard keeps ChainElements[0] from being read on an empty chain.
                    // The organization compare is exact and case-sensitive.
                    if (result.CertificateChain.Count > 0 && HasOrganization(chain.ChainElements[0].Certificate, "Fabrikam Ltd."))
                    {
                        result.SignatureVerificationStatus = SignatureVerificationStatus.Verified;
                    }
                    else
                    {
                        result.SignatureVerificationStatus = SignatureVerificationStatus.Untrusted;
                        result.Message = "File not signed by Fabrikam.";
                    }
                }
                else
                {
                    result.SignatureVerificationStatus = SignatureVerificationStatus.Untrusted;
                    // Chain status texts are joined with ';'; when there are none, Message stays
                    // null.
                    var chainStatus = chain.ChainStatus.ToList();
                    if (chainStatus.Count > 0)
                    {
                        result.Message = string.Join(';', chainStatus.Select(ce => ce.StatusInformation).ToArray());
                    }
                }
            }
            catch (Exception)
            {
                result.SignatureVerificationStatus = SignatureVerificationStatus.NotSigned;
                result.Message = "No signature found.";
            }

            LogSignatureVerificationResult(filePath, result);

            return result;
        }

        /// <summary>
        /// Asks WinVerifyTrust, with no UI and no revocation check, whether the file's contents
        /// still match the hash in its embedded signature.
        /// </summary>
        private static bool FileHashMatchesSignature(string filePath)
        {
            // Both unmanaged blocks are freed in the finally block, so they are released even if
            // the native call throws.
            var path = Marshal.StringToHGlobalUni(filePath);
            var fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                // The third argument is false because the freshly allocated block holds no earlier
                // structure to release.
                Marshal.StructureToPtr(new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path }, fileInfo, false);
                var data = new WinTrustData
                {
                    cbStruct = Marshal.SizeOf<WinTrustData>(),
                    dwUIChoice = WTD_UI_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = fileInfo,
                    dwProvFlags = WTD_HASH_ONLY_FLAG
                };
                var action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                // A handle of -1 asks for no interactive UI. A return value of 0 is the only
                // result read as a matching hash.
                return WinVerifyTrust(new IntPtr(-1), ref action, ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(path);
            }
        }

        /// <summary>
        /// These values must match the native WinTrust constants that the call expects.
        /// </summary>
        private const int WTD_UI_NONE = 2;
        private const int WTD_CHOICE_FILE = 1;
        private const int WTD_HASH_ONLY_FLAG = 0x200;
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Field order and types must match the native WINTRUST_FILE_INFO layout exactly; cbStruct
        /// carries the marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and types must match the native WINTRUST_DATA layout; unset fields stay
        /// zero, which leaves those options off.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        private static bool HasOrganization(X509Certificate2 certificate, string organization)
        {
            try
            {
                var reader = new AsnReader(certificate.SubjectName.RawData, AsnEncodingRules.BER);
                var rdnSequence = reader.ReadSequence();
                while (rdnSequence.HasData)
                {
                    var rdn = rdnSequence.ReadSetOf();
                    while (rdn.HasData)
                    {
                        var attribute = rdn.ReadSequence();
                        var oid = attribute.ReadObjectIdentifier();
                        var tag = attribute.PeekTag();
                        if (oid == "2.5.4.10" && tag.TagClass == TagClass.Universal &&
                            string.Equals(attribute.ReadCharacterString((UniversalTagNumber)tag.TagValue), organization, StringComparison.Ordinal))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (AsnContentException)
            {
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Status and revocation mode are logged at Information and the chain subjects at Debug.
        /// The message is logged only when it is non-empty.
        /// </summary>
        private static void LogSignatureVerificationResult(string filePath, SignatureVerificationResult result)
        {
            Log.Information($"Signature verification for '{filePath}'");
            Log.Information($"Status: {result.SignatureVerificationStatus}");
            Log.Information($"Revocation check: {result.RevocationMode}");

            Log.Debug("CertificateChain:");
            foreach (string subject in result.CertificateChain)
            {
                Log.Debug(subject ?? "");
            }

            if (!string.IsNullOrEmpty(result.Message))
            {
                Log.Information($"Message: {result.Message}");
            }
        }
    }
}
