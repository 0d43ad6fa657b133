/*
 * Carries the outcome of one signature check: the status, the revocation mode used, the chain
 * subjects leaf first, and an optional message.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CertifiedVersionEngine.Types;

public class SignatureVerificationResult
{
    /// <summary>
    /// Defaults to Unknown status, Online mode and an empty chain, so callers can add subjects
    /// without a null check.
    /// </summary>
    public SignatureVerificationResult()
    {
        CertificateChain = new List<string>();
        RevocationMode = X509RevocationMode.Online;
        SignatureVerificationStatus = SignatureVerificationStatus.Unknown;
    }

    public List<string> CertificateChain { get; set; }

    public string Message { get; set; }

    public X509RevocationMode RevocationMode { get; set; }

    public SignatureVerificationStatus SignatureVerificationStatus { get; set; }
}
