/*
 * Holds the API base address and the policy query format string.
 */
namespace CertifiedVersionEngine.PolicyHandler
{
    public class ProductPolicyClientOptions
    {
        public string ApiBase { get; set; }
        public string Query { get; set; }
    }
}
