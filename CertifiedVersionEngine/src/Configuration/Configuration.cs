/*
 * Settings holders: the mutex ids of the engine and of the app that triggers it, and the web
 * server's port and certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace CertifiedVersionEngine.Configuration
{
    public class RuntimeConfiguration
    {
        public string EngineMutexId { get; set; }
        public string TriggeringAppMutexId { get; set; }
    }

    public class WebServerConfiguration
    {
        public int Port { get; set; }
        public X509Certificate2 Certificate { get; set; }
    }
}
