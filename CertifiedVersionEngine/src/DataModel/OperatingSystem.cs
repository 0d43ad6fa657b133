/*
 * Version models that the rule evaluator checks against policies: a Windows release described by
 * version numbers, build, release id, update revision and installation type, and a database server
 * described by a System.Version.
 */
using System;
using CertifiedVersionEngine.DataModel.Enums;

namespace CertifiedVersionEngine.DataModel
{
    public class OperatingSystem
    {
        public Architecture Architecture { get; set; }
    }

    public class Windows : OperatingSystem
    {
        public uint MajorVersionNumber { get; set; }
        public uint MinorVersionNumber { get; set; }
        public string BuildNumber { get; set; }
        public string ReleaseId { get; set; }
        public uint UpdateBuildRevision { get; set; }
        public string InstallationType { get; set; }
    }

    public class Database
    {
        public Version Version { get; set; }
    }

    public class OracleDatabase : Database
    {
    }
}
