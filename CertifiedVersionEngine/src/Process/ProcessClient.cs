/*
 * Builds a Process object that carries the given start info, without starting it.
 */
using System.Diagnostics;

namespace CertifiedVersionEngine.Process
{
    public class ProcessClient : IProcessClient
    {
        public System.Diagnostics.Process Setup(ProcessStartInfo processStartInfo)
        {
            return new System.Diagnostics.Process {StartInfo = processStartInfo};
        }
    }
}
