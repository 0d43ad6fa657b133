namespace CertifiedVersionEngine.DataModel.Enums
{
    /// <summary>
    /// What a non-compliant policy asks of the user. Off is the default: no notification.
    /// </summary>
    public enum Action
    {
        Off,
        Nag,
        Force,
        Block
    }

    /// <summary>
    /// BeforeExit counts notifications per engine run; Cumulative counts them across runs.
    /// </summary>
    public enum NagType
    {
        BeforeExit,
        Cumulative
    }

    public enum LicenseModel
    {
        Perpetual,
        Subscription
    }

    public enum LicenseType
    {
        Commercial,
        Trial,
        Freeware
    }

    /// <summary>
    /// Member names are the workflow names in a policy file.
    /// </summary>
    public enum OperatingSystemWorkflow
    {
        Unknown,
        Windows
    }

    public enum DatabaseServerWorkflow
    {
        OracleDatabase
    }

    public enum Architecture
    {
        X86,
        X64,
        ArmV7,
        ArmV8
    }
}
