/*
 * Checks a file's Authenticode signature and reports the outcome.
 */
using CertifiedVersionEngine.Types;

namespace CertifiedVersionEngine.Services.Interfaces
{
    public interface IAuthenticodeService
    {
        SignatureVerificationResult ValidateFileSignature(string filePath);
    }
}
