namespace CertifiedVersionEngine.Models
{
    /// <summary>
    /// Configuration on how to use proxy
    /// </summary>
    public class ProxyConfig
    {
        /// <summary>
        /// The url of the web server to use as proxy
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// The protocol of the proxy
        /// </summary>
        public string? Protocol { get; set; }

        /// <summary>
        /// The host where the proxy exists
        /// </summary>
        public string? Host { get; set; }

        /// <summary>
        /// The port on the host where the proxy is running
        /// </summary>
        public int Port { get; set; }
    }
}
