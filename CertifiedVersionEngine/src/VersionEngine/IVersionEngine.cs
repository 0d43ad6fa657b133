/*
 * Reads the local OS version and its policy workflow, and maps a database workflow name and
 * version string to the models that rules are evaluated against.
 */
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.DataModel.Enums;

namespace CertifiedVersionEngine.VersionEngine
{
    public interface IVersionEngine
    {
        OperatingSystem LoadOperatingSystemVersion();
        OperatingSystemWorkflow LoadOperatingSystemWorkflow();
        DatabaseServerWorkflow LoadDatabaseServerWorkflow(string databaseServerWorkflow);
        Database LoadDatabaseServerVersion(DatabaseServerWorkflow databaseServerWorkflow, string version);
    }
}
