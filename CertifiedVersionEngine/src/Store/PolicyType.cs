/*
 * Keeps notification records of OS and database server policies apart.
 */
namespace CertifiedVersionEngine.Store
{
    public enum PolicyType
    {
        OperatingSystem,
        DatabaseServer
    }
}
