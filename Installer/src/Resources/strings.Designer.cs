namespace Installer.Resources {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    
    
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    internal class strings {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal strings() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Installer.Resources.strings", typeof(strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap event_done {
            get {
                object obj = ResourceManager.GetObject("event_done", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string reTrialKeyMismatch {
            get {
                return ResourceManager.GetString("reTrialKeyMismatch", resourceCulture);
            }
        }
        
        internal static string rs32bit {
            get {
                return ResourceManager.GetString("rs32bit", resourceCulture);
            }
        }
        
        internal static string rs64bit {
            get {
                return ResourceManager.GetString("rs64bit", resourceCulture);
            }
        }
        
        internal static string rs64InstallerOn86ArchError {
            get {
                return ResourceManager.GetString("rs64InstallerOn86ArchError", resourceCulture);
            }
        }
        
        internal static string rs64InstallerOn86ArchErrorAndGetSupport {
            get {
                return ResourceManager.GetString("rs64InstallerOn86ArchErrorAndGetSupport", resourceCulture);
            }
        }
        
        internal static string rsAdd {
            get {
                return ResourceManager.GetString("rsAdd", resourceCulture);
            }
        }
        
        internal static string rsAppCannotbeActivated {
            get {
                return ResourceManager.GetString("rsAppCannotbeActivated", resourceCulture);
            }
        }
        
        internal static string rsBack {
            get {
                return ResourceManager.GetString("rsBack", resourceCulture);
            }
        }
        
        internal static string rsCancel {
            get {
                return ResourceManager.GetString("rsCancel", resourceCulture);
            }
        }
        
        internal static string rsCheckingInProgress {
            get {
                return ResourceManager.GetString("rsCheckingInProgress", resourceCulture);
            }
        }
        
        internal static string rsCommercialKeyMismatch {
            get {
                return ResourceManager.GetString("rsCommercialKeyMismatch", resourceCulture);
            }
        }
        
        internal static string rsConflict {
            get {
                return ResourceManager.GetString("rsConflict", resourceCulture);
            }
        }
        
        internal static string rsConflictCurrentPerUserInstallation {
            get {
                return ResourceManager.GetString("rsConflictCurrentPerUserInstallation", resourceCulture);
            }
        }
        
        internal static string rsConflictDiffersOnlyByRevision {
            get {
                return ResourceManager.GetString("rsConflictDiffersOnlyByRevision", resourceCulture);
            }
        }
        
        internal static string rsConflictMissingDotNet35SP1Prerequisite {
            get {
                return ResourceManager.GetString("rsConflictMissingDotNet35SP1Prerequisite", resourceCulture);
            }
        }
        
        internal static string rsConflictMissingDotNet45PlusPrerequisite {
            get {
                return ResourceManager.GetString("rsConflictMissingDotNet45PlusPrerequisite", resourceCulture);
            }
        }
        
        internal static string rsConflictMutualExclusive {
            get {
                return ResourceManager.GetString("rsConflictMutualExclusive", resourceCulture);
            }
        }
        
        internal static string rsConflictPreviousPerMachineInstallation {
            get {
                return ResourceManager.GetString("rsConflictPreviousPerMachineInstallation", resourceCulture);
            }
        }
        
        internal static string rsConflictPreviousPerUserInstallation {
            get {
                return ResourceManager.GetString("rsConflictPreviousPerUserInstallation", resourceCulture);
            }
        }
        
        internal static string rsCopyright1 {
            get {
                return ResourceManager.GetString("rsCopyright1", resourceCulture);
            }
        }
        
        internal static string rsCopyright2 {
            get {
                return ResourceManager.GetString("rsCopyright2", resourceCulture);
            }
        }
        
        internal static string rsCorruptLicenseMsg {
            get {
                return ResourceManager.GetString("rsCorruptLicenseMsg", resourceCulture);
            }
        }
        
        internal static string rsCreatingRestorePoint {
            get {
                return ResourceManager.GetString("rsCreatingRestorePoint", resourceCulture);
            }
        }
        
        internal static string rsDestinationSelectionHeader {
            get {
                return ResourceManager.GetString("rsDestinationSelectionHeader", resourceCulture);
            }
        }
        
        internal static string rsDiskErrorSolution {
            get {
                return ResourceManager.GetString("rsDiskErrorSolution", resourceCulture);
            }
        }
        
        internal static string rsDiskSpaceError {
            get {
                return ResourceManager.GetString("rsDiskSpaceError", resourceCulture);
            }
        }
        
        internal static string rsEdition {
            get {
                return ResourceManager.GetString("rsEdition", resourceCulture);
            }
        }
        
        internal static string rsErrorAttempting {
            get {
                return ResourceManager.GetString("rsErrorAttempting", resourceCulture);
            }
        }
        
        internal static string rsErrorContactSupport {
            get {
                return ResourceManager.GetString("rsErrorContactSupport", resourceCulture);
            }
        }
        
        internal static string rsErrorInstallationLog {
            get {
                return ResourceManager.GetString("rsErrorInstallationLog", resourceCulture);
            }
        }
        
        internal static string rsExpiration {
            get {
                return ResourceManager.GetString("rsExpiration", resourceCulture);
            }
        }
        
        internal static string rsExpirationDate {
            get {
                return ResourceManager.GetString("rsExpirationDate", resourceCulture);
            }
        }
        
        internal static string rsFatalMsg {
            get {
                return ResourceManager.GetString("rsFatalMsg", resourceCulture);
            }
        }
        
        internal static string rsFinalHeader {
            get {
                return ResourceManager.GetString("rsFinalHeader", resourceCulture);
            }
        }
        
        internal static string rsFinalTitle {
            get {
                return ResourceManager.GetString("rsFinalTitle", resourceCulture);
            }
        }
        
        internal static string rsFinish {
            get {
                return ResourceManager.GetString("rsFinish", resourceCulture);
            }
        }
        
        internal static string rsFinished {
            get {
                return ResourceManager.GetString("rsFinished", resourceCulture);
            }
        }
        
        internal static string rsFreeSpace {
            get {
                return ResourceManager.GetString("rsFreeSpace", resourceCulture);
            }
        }
        
        internal static string rsGeneralSolution {
            get {
                return ResourceManager.GetString("rsGeneralSolution", resourceCulture);
            }
        }
        
        internal static string rsHaveBeenInstalled {
            get {
                return ResourceManager.GetString("rsHaveBeenInstalled", resourceCulture);
            }
        }
        
        internal static string rsHowtofindandinstallToadforDB2client {
            get {
                return ResourceManager.GetString("rsHowtofindandinstallToadforDB2client", resourceCulture);
            }
        }
        
        internal static string rsHowtoInstallToadforOracle {
            get {
                return ResourceManager.GetString("rsHowtoInstallToadforOracle", resourceCulture);
            }
        }
        
        internal static string rsHTTPInterruptedError {
            get {
                return ResourceManager.GetString("rsHTTPInterruptedError", resourceCulture);
            }
        }
        
        internal static string rsHttpsError {
            get {
                return ResourceManager.GetString("rsHttpsError", resourceCulture);
            }
        }
        
        internal static string rsHTTPSolution {
            get {
                return ResourceManager.GetString("rsHTTPSolution", resourceCulture);
            }
        }
        
        internal static string rsIncompatiableDBClient {
            get {
                return ResourceManager.GetString("rsIncompatiableDBClient", resourceCulture);
            }
        }
        
        internal static string rsInstall {
            get {
                return ResourceManager.GetString("rsInstall", resourceCulture);
            }
        }
        
        internal static string rsInstallerAlreadyRunning {
            get {
                return ResourceManager.GetString("rsInstallerAlreadyRunning", resourceCulture);
            }
        }
        
        internal static string rsInstallerTitle {
            get {
                return ResourceManager.GetString("rsInstallerTitle", resourceCulture);
            }
        }
        
        internal static string rsInsufficientDiskSpace {
            get {
                return ResourceManager.GetString("rsInsufficientDiskSpace", resourceCulture);
            }
        }
        
        internal static string rsInvalidInput {
            get {
                return ResourceManager.GetString("rsInvalidInput", resourceCulture);
            }
        }
        
        internal static string rsInvalidInstallDate {
            get {
                return ResourceManager.GetString("rsInvalidInstallDate", resourceCulture);
            }
        }
        
        internal static string rsKeyType {
            get {
                return ResourceManager.GetString("rsKeyType", resourceCulture);
            }
        }
        
        internal static string rsLatestVCredistURL {
            get {
                return ResourceManager.GetString("rsLatestVCredistURL", resourceCulture);
            }
        }
        
        internal static string rsLicense {
            get {
                return ResourceManager.GetString("rsLicense", resourceCulture);
            }
        }
        
        internal static string rsLicenseAgreementHeader {
            get {
                return ResourceManager.GetString("rsLicenseAgreementHeader", resourceCulture);
            }
        }
        
        internal static string rsLicenseAgreementTitle {
            get {
                return ResourceManager.GetString("rsLicenseAgreementTitle", resourceCulture);
            }
        }
        
        internal static string rsLicenseAssistance {
            get {
                return ResourceManager.GetString("rsLicenseAssistance", resourceCulture);
            }
        }
        
        internal static string rsLicenseError {
            get {
                return ResourceManager.GetString("rsLicenseError", resourceCulture);
            }
        }
        
        internal static string rsLicenseExpired {
            get {
                return ResourceManager.GetString("rsLicenseExpired", resourceCulture);
            }
        }
        
        internal static string rsLicenseKeyInvalid {
            get {
                return ResourceManager.GetString("rsLicenseKeyInvalid", resourceCulture);
            }
        }
        
        internal static string rsLicenseNumber {
            get {
                return ResourceManager.GetString("rsLicenseNumber", resourceCulture);
            }
        }
        
        internal static string rsLicenseUpgrade {
            get {
                return ResourceManager.GetString("rsLicenseUpgrade", resourceCulture);
            }
        }
        
        internal static string rsMainFormLanguage {
            get {
                return ResourceManager.GetString("rsMainFormLanguage", resourceCulture);
            }
        }
        
        internal static string rsNext {
            get {
                return ResourceManager.GetString("rsNext", resourceCulture);
            }
        }
        
        internal static string rsNo {
            get {
                return ResourceManager.GetString("rsNo", resourceCulture);
            }
        }
        
        internal static string rsNoOracleClientExists {
            get {
                return ResourceManager.GetString("rsNoOracleClientExists", resourceCulture);
            }
        }
        
        internal static string rsNoValidLicenseMsg {
            get {
                return ResourceManager.GetString("rsNoValidLicenseMsg", resourceCulture);
            }
        }
        
        internal static string rsOptions {
            get {
                return ResourceManager.GetString("rsOptions", resourceCulture);
            }
        }
        
        internal static string rsPackagebitMismatchOSbit {
            get {
                return ResourceManager.GetString("rsPackagebitMismatchOSbit", resourceCulture);
            }
        }
        
        internal static string rsPackageConflictSolution {
            get {
                return ResourceManager.GetString("rsPackageConflictSolution", resourceCulture);
            }
        }
        
        internal static string rsPackageConflitError {
            get {
                return ResourceManager.GetString("rsPackageConflitError", resourceCulture);
            }
        }
        
        internal static string rsPackageError {
            get {
                return ResourceManager.GetString("rsPackageError", resourceCulture);
            }
        }
        
        internal static string rsPackageErrorSolution {
            get {
                return ResourceManager.GetString("rsPackageErrorSolution", resourceCulture);
            }
        }
        
        internal static string rsPackageRequiredSpace {
            get {
                return ResourceManager.GetString("rsPackageRequiredSpace", resourceCulture);
            }
        }
        
        internal static string rsPlatform {
            get {
                return ResourceManager.GetString("rsPlatform", resourceCulture);
            }
        }
        
        internal static string rsPleaseWait {
            get {
                return ResourceManager.GetString("rsPleaseWait", resourceCulture);
            }
        }
        
        internal static string rsPrecheckReason {
            get {
                return ResourceManager.GetString("rsPrecheckReason", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteChecksHeader {
            get {
                return ResourceManager.GetString("rsPrerequisiteChecksHeader", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedNotInstalled {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedNotInstalled", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedNotRunningAsAdmin {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedNotRunningAsAdmin", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedSpaceNotEnough {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedSpaceNotEnough", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedVersionNotCoexist {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedVersionNotCoexist", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedWithError {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedWithError", resourceCulture);
            }
        }
        
        internal static string rsPrerequisiteFailedWithWarning {
            get {
                return ResourceManager.GetString("rsPrerequisiteFailedWithWarning", resourceCulture);
            }
        }
        
        internal static string rsPrerequisitePassed {
            get {
                return ResourceManager.GetString("rsPrerequisitePassed", resourceCulture);
            }
        }
        
        internal static string rsPrerequisitesFailedOnError {
            get {
                return ResourceManager.GetString("rsPrerequisitesFailedOnError", resourceCulture);
            }
        }
        
        internal static string rsPrerequisitesFailedOnWarning {
            get {
                return ResourceManager.GetString("rsPrerequisitesFailedOnWarning", resourceCulture);
            }
        }
        
        internal static string rsPrerequisitesPassed {
            get {
                return ResourceManager.GetString("rsPrerequisitesPassed", resourceCulture);
            }
        }
        
        internal static string rsProduct {
            get {
                return ResourceManager.GetString("rsProduct", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationDone {
            get {
                return ResourceManager.GetString("rsProductInstallationDone", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationDownloadComplete {
            get {
                return ResourceManager.GetString("rsProductInstallationDownloadComplete", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationDownloadingXofY {
            get {
                return ResourceManager.GetString("rsProductInstallationDownloadingXofY", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationHeader {
            get {
                return ResourceManager.GetString("rsProductInstallationHeader", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationInstallingXofY {
            get {
                return ResourceManager.GetString("rsProductInstallationInstallingXofY", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationTitle {
            get {
                return ResourceManager.GetString("rsProductInstallationTitle", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationTotalDownloadProgress {
            get {
                return ResourceManager.GetString("rsProductInstallationTotalDownloadProgress", resourceCulture);
            }
        }
        
        internal static string rsProductInstallationTotalProgress {
            get {
                return ResourceManager.GetString("rsProductInstallationTotalProgress", resourceCulture);
            }
        }
        
        internal static string rsProductLicensingFormatKeyFound {
            get {
                return ResourceManager.GetString("rsProductLicensingFormatKeyFound", resourceCulture);
            }
        }
        
        internal static string rsProductLicensingFormatNoKey {
            get {
                return ResourceManager.GetString("rsProductLicensingFormatNoKey", resourceCulture);
            }
        }
        
        internal static string rsProductLicensingHeader {
            get {
                return ResourceManager.GetString("rsProductLicensingHeader", resourceCulture);
            }
        }
        
        internal static string rsProductLicensingLicenseAreOptional {
            get {
                return ResourceManager.GetString("rsProductLicensingLicenseAreOptional", resourceCulture);
            }
        }
        
        internal static string rsProductLicensingTitle {
            get {
                return ResourceManager.GetString("rsProductLicensingTitle", resourceCulture);
            }
        }
        
        internal static string rsProductName {
            get {
                return ResourceManager.GetString("rsProductName", resourceCulture);
            }
        }
        
        internal static string rsProductRemovalTotalProgress {
            get {
                return ResourceManager.GetString("rsProductRemovalTotalProgress", resourceCulture);
            }
        }
        
        internal static string rsProductSelect {
            get {
                return ResourceManager.GetString("rsProductSelect", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionBitBlocker {
            get {
                return ResourceManager.GetString("rsProductSelectionBitBlocker", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionCancelText {
            get {
                return ResourceManager.GetString("rsProductSelectionCancelText", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionCancelTitle {
            get {
                return ResourceManager.GetString("rsProductSelectionCancelTitle", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionHeader {
            get {
                return ResourceManager.GetString("rsProductSelectionHeader", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionLangWhenAvailable {
            get {
                return ResourceManager.GetString("rsProductSelectionLangWhenAvailable", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionRootDir {
            get {
                return ResourceManager.GetString("rsProductSelectionRootDir", resourceCulture);
            }
        }
        
        internal static string rsProductSelectionTitle {
            get {
                return ResourceManager.GetString("rsProductSelectionTitle", resourceCulture);
            }
        }
        
        internal static string rsProductSelectRemove {
            get {
                return ResourceManager.GetString("rsProductSelectRemove", resourceCulture);
            }
        }
        
        internal static string rsProductStatus {
            get {
                return ResourceManager.GetString("rsProductStatus", resourceCulture);
            }
        }
        
        internal static string rsProductStatusInstall {
            get {
                return ResourceManager.GetString("rsProductStatusInstall", resourceCulture);
            }
        }
        
        internal static string rsProductStatusInstalled {
            get {
                return ResourceManager.GetString("rsProductStatusInstalled", resourceCulture);
            }
        }
        
        internal static string rsProductUninstallationDone {
            get {
                return ResourceManager.GetString("rsProductUninstallationDone", resourceCulture);
            }
        }
        
        internal static string rsProductUninstallationHeader {
            get {
                return ResourceManager.GetString("rsProductUninstallationHeader", resourceCulture);
            }
        }
        
        internal static string rsProductUninstallationInstallingXofY {
            get {
                return ResourceManager.GetString("rsProductUninstallationInstallingXofY", resourceCulture);
            }
        }
        
        internal static string rsProductUninstallationTitle {
            get {
                return ResourceManager.GetString("rsProductUninstallationTitle", resourceCulture);
            }
        }
        
        internal static string rsProductVersion {
            get {
                return ResourceManager.GetString("rsProductVersion", resourceCulture);
            }
        }
        
        internal static string rsSecureCacheError {
            get {
                return ResourceManager.GetString("rsSecureCacheError", resourceCulture);
            }
        }
        
        internal static string rsSecureCacheSolution {
            get {
                return ResourceManager.GetString("rsSecureCacheSolution", resourceCulture);
            }
        }
        
        internal static string rsSiteMessage {
            get {
                return ResourceManager.GetString("rsSiteMessage", resourceCulture);
            }
        }
        
        internal static string rsSkip {
            get {
                return ResourceManager.GetString("rsSkip", resourceCulture);
            }
        }
        
        internal static string rsSQLNatorRootFolderWarning {
            get {
                return ResourceManager.GetString("rsSQLNatorRootFolderWarning", resourceCulture);
            }
        }
        
        internal static string rsSystemSecurityFailure {
            get {
                return ResourceManager.GetString("rsSystemSecurityFailure", resourceCulture);
            }
        }
        
        internal static string rsTDB2LicenseKey {
            get {
                return ResourceManager.GetString("rsTDB2LicenseKey", resourceCulture);
            }
        }
        
        internal static string rsTDB2ProductName {
            get {
                return ResourceManager.GetString("rsTDB2ProductName", resourceCulture);
            }
        }
        
        internal static string rsTDB2ProductVersion {
            get {
                return ResourceManager.GetString("rsTDB2ProductVersion", resourceCulture);
            }
        }
        
        internal static string rsTooManyTrialkeys {
            get {
                return ResourceManager.GetString("rsTooManyTrialkeys", resourceCulture);
            }
        }
        
        internal static string rsTrialSiteMessage {
            get {
                return ResourceManager.GetString("rsTrialSiteMessage", resourceCulture);
            }
        }
        
        internal static string rsTSAPLicenseKey {
            get {
                return ResourceManager.GetString("rsTSAPLicenseKey", resourceCulture);
            }
        }
        
        internal static string rsTSAPProductName {
            get {
                return ResourceManager.GetString("rsTSAPProductName", resourceCulture);
            }
        }
        
        internal static string rsTSAPProductVersion {
            get {
                return ResourceManager.GetString("rsTSAPProductVersion", resourceCulture);
            }
        }
        
        internal static string rsTSQLServerLicenseKey {
            get {
                return ResourceManager.GetString("rsTSQLServerLicenseKey", resourceCulture);
            }
        }
        
        internal static string rsTSQLServerProductName {
            get {
                return ResourceManager.GetString("rsTSQLServerProductName", resourceCulture);
            }
        }
        
        internal static string rsTSQLServerProductVersion {
            get {
                return ResourceManager.GetString("rsTSQLServerProductVersion", resourceCulture);
            }
        }
        
        internal static string rsTSSPathWarning {
            get {
                return ResourceManager.GetString("rsTSSPathWarning", resourceCulture);
            }
        }
        
        internal static string rsUnauthorizedPathAccesss {
            get {
                return ResourceManager.GetString("rsUnauthorizedPathAccesss", resourceCulture);
            }
        }
        
        internal static string rsUninstall {
            get {
                return ResourceManager.GetString("rsUninstall", resourceCulture);
            }
        }
        
        internal static string rsUnkownError {
            get {
                return ResourceManager.GetString("rsUnkownError", resourceCulture);
            }
        }
        
        internal static string rsUpgradeOracleLegacyKey {
            get {
                return ResourceManager.GetString("rsUpgradeOracleLegacyKey", resourceCulture);
            }
        }
        
        internal static string rsUpgradeSQLNavigatorLegacyKey {
            get {
                return ResourceManager.GetString("rsUpgradeSQLNavigatorLegacyKey", resourceCulture);
            }
        }
        
        internal static string rsUpgradeSQLServerLegacyKey {
            get {
                return ResourceManager.GetString("rsUpgradeSQLServerLegacyKey", resourceCulture);
            }
        }
        
        internal static string rsUserRegistrationHeader {
            get {
                return ResourceManager.GetString("rsUserRegistrationHeader", resourceCulture);
            }
        }
        
        internal static string rsUserRegistrationTitle {
            get {
                return ResourceManager.GetString("rsUserRegistrationTitle", resourceCulture);
            }
        }
        
        internal static string rsValidLicenseMsg {
            get {
                return ResourceManager.GetString("rsValidLicenseMsg", resourceCulture);
            }
        }
        
        internal static string rsVCredist2015Prerequisite {
            get {
                return ResourceManager.GetString("rsVCredist2015Prerequisite", resourceCulture);
            }
        }
        
        internal static string rsVCredist2017URLName {
            get {
                return ResourceManager.GetString("rsVCredist2017URLName", resourceCulture);
            }
        }
        
        internal static string rsVCredistPrerequisite {
            get {
                return ResourceManager.GetString("rsVCredistPrerequisite", resourceCulture);
            }
        }
        
        internal static string rsWelcomeHeader {
            get {
                return ResourceManager.GetString("rsWelcomeHeader", resourceCulture);
            }
        }
        
        internal static string rsWhatImpacttoYou {
            get {
                return ResourceManager.GetString("rsWhatImpacttoYou", resourceCulture);
            }
        }
        
        internal static string rsYes {
            get {
                return ResourceManager.GetString("rsYes", resourceCulture);
            }
        }
    }
}
