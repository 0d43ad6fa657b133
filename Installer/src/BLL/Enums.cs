/*
 * Named values for subscription editions, command-line actions, component prerequisites and
 * installation conflict kinds; none sets explicit numbers, so each member's value is its position
 * from zero, and inserting a member shifts every later value.
 */
namespace Installer.BLL
{
    public enum SubscriptionEdition
    {
        None,
        Base,
        XpertPlus,
        DevPlus,
        DBAPlus
    }

    public enum CliAction
    {
        Install,
        Uninstall
    }

    public enum ComponentPrerequistes
    {
        None,
        MicrosoftDotNetFramework471,
        UniversalCRuntimeBaseDll,
        MicrosoftVisualCRedistributable2015,
        MicrosoftVisualCRedistributable2017,
        Oracle32bitClient,
        Oracle64bitClient,
        IBMDB232bitClient,
        IBMDB264bitClient
    }
    
    public enum ConflictType
    {
        None,
        BitnessMissmatch,
        PreviousPerUserInstallation,
        MissingDotNet35SP1Prerequisite,
        MissingDotNet47PlusPrerequisite,
        CurrentPerUserInstallation,
        DiffersOnlyByRevision,
        PreviousPerMachineInstallation,
        PackagebitnessmissmatchOSBitness,
        MutualExclusive,
        MissingVCredistPackage,
        MissingUniversalCRuntimeBaseDll
    }
}
