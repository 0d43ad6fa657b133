/*
 * Turns a ProcessStartInfo into a System.Diagnostics.Process.
 */
using System.Diagnostics;

namespace CertifiedVersionEngine.Process
{
    public interface IProcessClient
    {
        System.Diagnostics.Process Setup(ProcessStartInfo processStartInfo);
    }
}
