/*
 * Outcome states of a file signature check; Unknown is the default value.
 */
namespace CertifiedVersionEngine.Types;

public enum SignatureVerificationStatus
{
    Unknown,
    Verified,
    Untrusted,
    NotSigned
}
