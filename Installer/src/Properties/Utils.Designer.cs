namespace Installer.Properties {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    
    
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    internal class Utils {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal Utils() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Installer.Properties.Utils", typeof(Utils).Assembly);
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

		internal static string BundleNameDBAPlus {
            get {
                return ResourceManager.GetString("BundleNameDBAPlus", resourceCulture);
            }
        }

		internal static string BundleNameDevPlus {
            get {
                return ResourceManager.GetString("BundleNameDevPlus", resourceCulture);
            }
        }

		internal static string BundleNameXpertPlus {
            get {
                return ResourceManager.GetString("BundleNameXpertPlus", resourceCulture);
            }
        }

		internal static string DBAPlusDialogHeader {
            get {
                return ResourceManager.GetString("DBAPlusDialogHeader", resourceCulture);
            }
        }
        
        internal static string DeveloperPlusDialogHeader {
            get {
                return ResourceManager.GetString("DeveloperPlusDialogHeader", resourceCulture);
            }
        }
        
        internal static string HelpContent {
            get {
                return ResourceManager.GetString("HelpContent", resourceCulture);
            }
        }
        
        internal static string ProductNameBenchmarkFactory {
            get {
                return ResourceManager.GetString("ProductNameBenchmarkFactory", resourceCulture);
            }
        }

		internal static string ProductNameCodeTesterForOracle {
            get {
                return ResourceManager.GetString("ProductNameCodeTesterForOracle", resourceCulture);
            }
        }
        
        internal static string ProductNameSpotlightOnOracle {
            get {
                return ResourceManager.GetString("ProductNameSpotlightOnOracle", resourceCulture);
            }
        }
        
        internal static string ProductNameSQLOptimizerForOracle {
            get {
                return ResourceManager.GetString("ProductNameSQLOptimizerForOracle", resourceCulture);
            }
        }
        
        internal static string ProductNameToadDataModeler {
            get {
                return ResourceManager.GetString("ProductNameToadDataModeler", resourceCulture);
            }
        }
        
        internal static string ProductNameToadForOracle {
            get {
                return ResourceManager.GetString("ProductNameToadForOracle", resourceCulture);
            }
        }
        
        internal static string ProgramDataPath {
            get {
                return ResourceManager.GetString("ProgramDataPath", resourceCulture);
            }
        }
        
        internal static string SqlOptInstallFolderName {
            get {
                return ResourceManager.GetString("SqlOptInstallFolderName", resourceCulture);
            }
        }
        
        internal static string SqlOptMsiName {
            get {
                return ResourceManager.GetString("SqlOptMsiName", resourceCulture);
            }
        }
        
        internal static string ToadForOracleDefaultInstallerFilename {
            get {
                return ResourceManager.GetString("ToadForOracleDefaultInstallerFilename", resourceCulture);
            }
        }
		
		internal static string TorInstallFolderName {
            get {
                return ResourceManager.GetString("TorInstallFolderName", resourceCulture);
            }
        }
        
        internal static string TorMsiName {
            get {
                return ResourceManager.GetString("TorMsiName", resourceCulture);
            }
        }
        
        internal static string TORSubscriptionProductDisplayName {
            get {
                return ResourceManager.GetString("TORSubscriptionProductDisplayName", resourceCulture);
            }
        }
        
        internal static string TORSubscriptionRegistryDisplayName {
            get {
                return ResourceManager.GetString("TORSubscriptionRegistryDisplayName", resourceCulture);
            }
        }
        
        internal static string XpertPlusDialogHeader {
            get {
                return ResourceManager.GetString("XpertPlusDialogHeader", resourceCulture);
            }
        }
    }
}
