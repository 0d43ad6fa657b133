/*
 * Drives a WiX Burn install or uninstall through a wizard UI and reacts to the engine's detect,
 * plan, cache, execute and apply events. Run takes a global mutex, reads suite settings from
 * engine variables, builds the Steps list, hooks every engine event once, and shows MainForm in a
 * loop until no reload is requested. Engine.Detect events build the Packages list and record
 * states, related MSI data and conflicts. Plan events adjust the requested state of each package
 * and collect shortcut arguments. Cache and execute events feed progress to the page held in
 * CurrentUserControl. DoNext and DoBack move currentStep through Steps, and UpdatePanel builds
 * each page and starts Detect or Plan. Once planning is complete, PlanComplete calls Apply if
 * ApplyAfterPlanComplete is set.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Installer.DAL;
using Installer.UIL;
using Installer.Resources;
using Installer.Properties;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using ProductInstallation = Installer.UIL.ProductInstallation;
#endregion

namespace Installer.BLL
{
    /// <summary>
    /// Acts as the managed bootstrapper application. The engine reports each phase through the
    /// events wired in HookEvents. The wizard pages call back into DoNext, DoBack and UpdatePanel.
    /// The fields below are shared between those engine handlers and the wizard, so counters such
    /// as currentProduct and lists such as Packages change from both sides.
    /// </summary>
    public class Business : BootstrapperApplication
    {
        #region Events
        /// <summary>
        /// Holds one engine event name and its status code. LogEventStatus creates one only for a
        /// nonzero status, so any entry in EventStatuses marks a failure, and the Final step then
        /// shows FinishError instead of Final.
        /// </summary>
        public class EventInfo
        {
            public EventInfo(string name, int status)
            {
                Name = name;
                Status = status;
            }

            public string Name
            {
                get;
                private set;
            }

            public int Status
            {
                get;
                private set;
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Run prefixes this value with "Global\\" to name a system-wide mutex, so a second
        /// instance started in any session fails the short wait and exits.
        /// </summary>
        private static string mutexId = "{C59AC91C-8F0B-4C69-A3AE-3373CAC7AE1C}";
        /// <summary>
        /// These suffixes are appended to a package ShortName to form engine variable names. For
        /// example, ShortName + PostfixInstallDir is read for the install folder in
        /// DetectPackageBegin and written back in DoSelection.
        /// </summary>
        public const string PostfixPackage = "_PACKAGE";
        public const string PostfixPackageDefine = "_PACKAGE_DEFINE";
        public const string PostfixInstall = "_INSTALL";
        public const string PostfixTags = "_TAGS";
        public const string PostfixInstallDir = "_INSTALLDIR";
        public const string PostfixTargetDir = "_TARGETDIR";
        public const string PostfixDisplayName = "_DISPLAYNAME";
        public const string PostfixLang = "_LANG";

        //Operating Systems
        public const string ArchitectureX86 = "X86";
        /// <summary>
        /// Compared with strings that are upper-cased first (SuiteArchitecture in Run and
        /// package.Architecture in DetectPackageBegin and the redistributable checks), so
        /// mixed-case input still matches.
        /// </summary>
        public const string ArchitectureX64 = "X64";

        //Languages
        public const string LanguageEnglish = "EN";
        public const string LanguageChinese = "CHS";
        /// <summary>
        /// DetectPackageBegin replaces this token in a multi-culture package's ShortName with the
        /// culture name plus PostfixDisplayName to find one display-name variable per culture.
        /// </summary>
        public const string LanguageMultilang = "MULTILANG";

        //Component Prerequisites
        public const string NetFx45Redist = "NetFx45Redist";

        #endregion

        #region Enumerations
        /// <summary>
        /// DoBack compares steps with "&gt;" on their enum values, and DoNext and DoBack move by
        /// index in Steps. Run lists steps in increasing enum order, which keeps the two
        /// consistent, so new members must keep that order.
        /// </summary>
        public enum InstallerSteps
        {
            Welcome,
            LicenseAgreement,
            ProductLicensing,
            ProductSelection,
            DestinationSelection,
            Prerequisite,
            Installation,
            Uninstallation,
            Final
        }

        public enum SuiteFlavor
        {
            Commercial,
            Trial,
            Subscription
        }

        /// <summary>
        /// Run sets InstallerDetails.Architecture to one of these from the SuiteArchitecture engine
        /// variable and rejects x64 on a 32-bit operating system.
        /// </summary>
        public enum Architecture
        {
            x86 = 0,
            x64 = 9
        }

        /// <summary>
        /// Run casts the numeric engine variable SuiteCulture straight to this enum. A value that
        /// matches no member is still stored as that number rather than rejected.
        /// </summary>
        public enum Cultures
        {
            EN = 1033,
            ZH = 4
        }

        #endregion

        #region BAProperties

        /// <summary>
        /// Set in Run together with InstallerDetails.Architecture. It stays false when
        /// SuiteArchitecture is neither X86 nor X64.
        /// </summary>
        public bool Is64BitInstaller = false;
        public string[] PossibleVersions;

        public UIL.MainForm mainForm; // mainform control
        /// <summary>
        /// Created on first read by the InstallerDetails property.
        /// </summary>
        private InstallerDetails _installerDetails; // provide customized properties
        public BootstrapperApplicationData bootstrapperData;

        /// <summary>
        /// Count of rows picked on the product selection page, taken in DoNext. It is the total in
        /// the "n of total" download progress shown by the cache acquire handlers.
        /// </summary>
        private int selectedProducts;
        /// <summary>
        /// Package total for the execute progress display. ExecuteBegin copies it from the engine
        /// and subtracts one when the helper package is in Packages.
        /// </summary>
        private int enginepackagecount;
        /// <summary>
        /// One-based position of the package being downloaded or executed. CacheBegin and
        /// ExecuteBegin reset it to 0, each begin handler pre-increments it, and Business_Error and
        /// a TryAgain verify decrement it so a failed or retried item reuses its number.
        /// </summary>
        private int currentProduct;
        /// <summary>
        /// Backing field for Selections, created on first read.
        /// </summary>
        private Dictionary<string, bool> selections;
        /// <summary>
        /// Row of the product grid to restore when Run rebuilds MainForm after a reload request.
        /// </summary>
        private int selectedProductIndex = 0;
        /// <summary>
        /// Root folder chosen on the destination page. It is passed to the selection, destination
        /// and prerequisite pages and kept across UI reloads.
        /// </summary>
        private string directory;

        /// <summary>
        /// Set once the license page reports Agreed. It is fed back into a rebuilt license page so
        /// going back keeps the box checked and Next enabled.
        /// </summary>
        public bool AcceptedTPA = false;
        /// <summary>
        /// UpdatePanel sets this right before Engine.Plan on the Installation and Uninstallation
        /// steps, so PlanComplete continues straight into Engine.Apply.
        /// </summary>
        public bool ApplyAfterPlanComplete = false;
        public List<InstallerSteps> Steps = new List<InstallerSteps>();
        public List<Microsoft.Deployment.WindowsInstaller.ProductInstallation> AllInstallations;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;
        private InstallerSettings _InstallerSettings;

        /// <summary>
        /// Copied from the selection page in DoNext.
        /// </summary>
        bool AllProductsSelected = false;
        /// <summary>
        /// Set by ApplyComplete when the engine reports a required restart, and read in Shutdown to
        /// offer a reboot.
        /// </summary>
        bool restartRequired = false;
        /// <summary>
        /// Package ids already logged by ExecuteProgress. Progress fires many times per package,
        /// and this list keeps the log to one line per id. cacheAquiredProgressEventPackageIds does
        /// the same for download progress.
        /// </summary>
        List<string> executeProgressEventPackageIds = new List<string>();
        List<string> cacheAquiredProgressEventPackageIds = new List<string>();

        #endregion

        #region BA public properties

        /// <summary>
        /// Version of the running BA assembly, written to the log by LogTelemetry.
        /// </summary>
        public System.Version Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Folder of the BA assembly. Both BootstrapperApplicationData.xml readers combine it with
        /// the file name.
        /// </summary>
        public string Location
        {
            get
            {
                return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }


        public List<string> KeyTypesFound { get; private set; }

        /// <summary>
        /// Current wizard step. DoNext and DoBack move it by index in Steps, ApplyComplete jumps it
        /// to Final, and UpdatePanel switches on it to build the page.
        /// </summary>
        public Business.InstallerSteps currentStep
        {
            get;
            private set;
        }

        /// <summary>
        /// True from DetectBegin until DetectComplete, so callers can tell whether a detect pass is
        /// running.
        /// </summary>
        public bool DetectStarted
        {
            get;
            private set;
        }
        /// <summary>
        /// When set during ShowDialog, Run's loop rebuilds MainForm at the same position and size.
        /// Run clears it before each ShowDialog.
        /// </summary>
        public bool UIReloadRequest
        {
            get;
            set;
        }
        public UserControl CurrentUserControl { get; set; }

        /// <summary>
        /// Captured in Run from each new MainForm, and passed to Engine.Apply as the parent window.
        /// </summary>
        private IntPtr MainFormHandle
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by DetectPackageBegin with one Package per engine package id (the .NET
        /// redistributable is never added). Run sets it to null after the UI loop ends.
        /// </summary>
        public List<Package> Packages
        {
            get;
            private set;
        }

        /// <summary>
        /// The getter creates an empty dictionary on first read, so it never returns null through
        /// the getter.
        /// </summary>
        public Dictionary<string, bool> Selections
        {
            get
            {
                if (selections == null)
                {
                    selections = new Dictionary<string, bool>();
                }
                return selections;
            }
            set
            {
                selections = value;
            }
        }

        /// <summary>
        /// Created on first read, so Run can assign Architecture, Name and IsMultilang without a
        /// separate setup step.
        /// </summary>
        public InstallerDetails InstallerDetails
        {
            get
            {
                if (_installerDetails != null)
                    return _installerDetails;
                else
                {
                    _installerDetails = new InstallerDetails();
                    return _installerDetails;
                }
            }
        }

        /// <summary>
        /// Created on first read. Run stores the suite culture here, and PlanPackageBegin compares
        /// package cultures with it.
        /// </summary>
        public InstallerSettings InstallerSettings
        {
            get
            {
                if (_InstallerSettings != null)
                    return _InstallerSettings;
                else
                {
                    _InstallerSettings = new InstallerSettings();
                    return _InstallerSettings;
                }
            }
        }

        /// <summary>
        /// Failing engine events collected by LogEventStatus. A nonzero count makes the Final step
        /// show FinishError.
        /// </summary>
        public List<EventInfo> EventStatuses
        {
            get;
            set;
        }

        #endregion

        #region NativeMethods
        [DllImport("user32.dll")]
        public static extern int FindWindow(string ClassName, string WindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hwnd, uint Message, int wParam, int vParam);
        #endregion

        /// <summary>
        /// Creates the lists before any engine event can arrive, because the detect and error
        /// handlers read and add to them without null checks.
        /// </summary>
        public Business()
        {
            Packages = new List<Package>();
            EventStatuses = new List<EventInfo>();
            KeyTypesFound = new List<string>();
            DetectStarted = false;
        }

        /// <summary>
        /// Writes a verbose engine log line tagged with the managed thread id, so the log shows
        /// which thread each handler ran on.
        /// </summary>
        public void LogEvent(string Name, string message)
        {
            Engine.Log(LogLevel.Verbose, string.Format("ThreadID:[{0}]:EventName:[{1}] {2}", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), Name, message));
        }
        public void LogEvent(string Name)
        {
            Engine.Log(LogLevel.Verbose, string.Format("ThreadID:[{0}]:EventName:[{1}]", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), Name));
        }
        /// <summary>
        /// Called once in Run, before the first MainForm is built. UpdatePanel's Engine.Detect
        /// calls need these handlers attached, and hooking outside Run's reload loop keeps each
        /// handler from being added twice.
        /// </summary>
        private void HookEvents()
        {
            //** BOOTSTRAPPER APPLICATION EVENT HANDLERS (in order of expected occurrance)
            ApplyBegin += new EventHandler<ApplyBeginEventArgs>(Business_ApplyBegin);
            ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(Business_ApplyComplete);
            CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(Business_CacheAcquireBegin);
            CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(Business_CacheAcquireComplete);
            CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(Business_CacheAcquireProgress);
            CacheBegin += new EventHandler<CacheBeginEventArgs>(Business_CacheBegin);
            CacheComplete += new EventHandler<CacheCompleteEventArgs>(Business_CacheComplete);
            CachePackageBegin += new EventHandler<CachePackageBeginEventArgs>(Business_CachePackageBegin);
            CachePackageComplete += new EventHandler<CachePackageCompleteEventArgs>(Business_CachePackageComplete);
            CacheVerifyBegin += new EventHandler<CacheVerifyBeginEventArgs>(Business_CacheVerifyBegin);
            CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>(Business_CacheVerifyComplete);
            DetectBegin += new EventHandler<DetectBeginEventArgs>(Business_DetectBegin);
            DetectComplete += new EventHandler<DetectCompleteEventArgs>(Business_DetectComplete);
            DetectForwardCompatibleBundle += new EventHandler<DetectForwardCompatibleBundleEventArgs>(Business_DetectForwardCompatibleBundle);
            DetectMsiFeature += new EventHandler<DetectMsiFeatureEventArgs>(Business_DetectMsiFeature);
            DetectPackageBegin += new EventHandler<DetectPackageBeginEventArgs>(Business_DetectPackageBegin);
            DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(Business_DetectPackageComplete);
            DetectPriorBundle += new EventHandler<DetectPriorBundleEventArgs>(Business_DetectPriorBundle);
            DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(Business_DetectRelatedBundle);
            DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>(Business_DetectRelatedMsiPackage);
            DetectTargetMsiPackage += new EventHandler<DetectTargetMsiPackageEventArgs>(Business_DetectTargetMsiPackage);
            DetectUpdateBegin += new EventHandler<DetectUpdateBeginEventArgs>(Business_DetectUpdateBegin);
            DetectUpdateComplete += new EventHandler<DetectUpdateCompleteEventArgs>(Business_DetectUpdateComplete);
            Elevate += new EventHandler<ElevateEventArgs>(Business_Elevate);
            Error += new EventHandler<ErrorEventArgs>(Business_Error);
            ExecuteBegin += new EventHandler<ExecuteBeginEventArgs>(Business_ExecuteBegin);
            ExecuteComplete += new EventHandler<ExecuteCompleteEventArgs>(Business_ExecuteComplete);
            ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(Business_ExecuteFilesInUse);
            ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(Business_ExecuteMsiMessage);
            ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(Business_ExecutePackageBegin);
            ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(Business_ExecutePackageComplete);
            ExecutePatchTarget += new EventHandler<ExecutePatchTargetEventArgs>(Business_ExecutePatchTarget);
            ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(Business_ExecuteProgress);
            PlanBegin += new EventHandler<PlanBeginEventArgs>(Business_PlanBegin);
            PlanComplete += new EventHandler<PlanCompleteEventArgs>(Business_PlanComplete);
            PlanMsiFeature += new EventHandler<PlanMsiFeatureEventArgs>(Business_PlanMsiFeature);
            PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(Business_PlanPackageBegin);
            PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(Business_PlanPackageComplete);
            PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>(Business_PlanRelatedBundle);
            PlanTargetMsiPackage += new EventHandler<PlanTargetMsiPackageEventArgs>(Business_PlanTargetMsiPackage);
            Progress += new EventHandler<ProgressEventArgs>(Business_Progress);
            RegisterBegin += new EventHandler<RegisterBeginEventArgs>(Business_RegisterBegin);
            RegisterComplete += new EventHandler<RegisterCompleteEventArgs>(Business_RegisterComplete);
            ResolveSource += new EventHandler<ResolveSourceEventArgs>(Business_ResolveSource);
            RestartRequired += new EventHandler<RestartRequiredEventArgs>(Business_RestartRequired);
            Shutdown += new EventHandler<ShutdownEventArgs>(Business_Shutdown);
            Startup += new EventHandler<StartupEventArgs>(Business_Startup);
            SystemShutdown += new EventHandler<SystemShutdownEventArgs>(Business_SystemShutdown);
            UnregisterBegin += new EventHandler<UnregisterBeginEventArgs>(Business_UnregisterBegin);
            UnregisterComplete += new EventHandler<UnregisterCompleteEventArgs>(Business_UnregisterComplete);
        }
        /// <summary>
        /// Records only nonzero statuses. A status of 0 is success and leaves EventStatuses
        /// unchanged.
        /// </summary>
        private void LogEventStatus(string name, int status)
        {
            if (status != 0)
                EventStatuses.Add(new EventInfo(name, status));
        }

        // Events

        void Business_UnregisterComplete(object sender, UnregisterCompleteEventArgs e)
        {
            LogEvent("UnregisterComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("UnregisterComplete", e.Status);
        }

        void Business_UnregisterBegin(object sender, UnregisterBeginEventArgs e)
        {
            LogEvent("UnregisterBegin");
        }

        void Business_SystemShutdown(object sender, SystemShutdownEventArgs e)
        {
            LogEvent("SystemShutdown");
        }

        void Business_Startup(object sender, StartupEventArgs e)
        {
            LogEvent("Startup");
        }

        /// <summary>
        /// If ApplyComplete saw a required restart, asks the user, and on Yes returns
        /// Result.Restart so the engine restarts the machine as it shuts down. On No, or when no
        /// restart is pending, the result is left as the engine set it.
        /// </summary>
        void Business_Shutdown(object sender, ShutdownEventArgs e)
        {
            LogEvent("Shutdown");

            if (restartRequired)
            {
                var result = MessageBox.Show("A restart is required to finish installation. You can reboot now or reboot later. Would you like to reboot now?", "Reboot required.", MessageBoxButtons.YesNo);

                if (result == DialogResult.Yes)
                    e.Result = Result.Restart;
            }
        }
       

        void Business_RestartRequired(object sender, RestartRequiredEventArgs e)
        {
            LogEvent("RestartRequired");
        }
        
        /// <summary>
        /// Gives the engine a download URL for a missing payload. The .NET redistributable payload
        /// is only logged. A payload whose id differs from its package id is looked up by the
        /// payload id as a short name. Otherwise the package is found by id and its ShortName is
        /// used. After SetDownloadSource, the result is Download only when no local file exists and
        /// the event's own DownloadSource is non-empty; otherwise it is Error. A failed lookup by
        /// package id aborts.
        /// </summary>
        void Business_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            LogEvent("ResolveSource", string.Format("PackageOrContainerId=[{0}], PayloadId=[{1}]",
                         e.PackageOrContainerId ?? "",
                       e.PayloadId));
            string new_url = String.Empty;
            // The comparison is case-insensitive even after ToUpperInvariant, so "netfx45redist"
            // and "NetFx45Redist" both take the log-only branch.
            if(!e.PayloadId.ToUpperInvariant().Equals(NetFx45Redist.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase))
            {
                // Equal ids mean the payload is the package's own file. Different ids mean a
                // separate payload named by its own short name.
                if (!e.PackageOrContainerId.ToUpperInvariant().Equals(e.PayloadId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase))
                {
                    string requesturl, fileid;
                    if(GetUrlForPackageByShortName(e.PayloadId, out new_url, out requesturl, out fileid))
                    {
                        Engine.SetDownloadSource(e.PackageOrContainerId, e.PayloadId, new_url, null, null);
                        Engine.Log(LogLevel.Verbose, string.Format("NewUrl=[{0}]", new_url));
                        if (!File.Exists(e.LocalSource ?? "") && !string.IsNullOrEmpty(e.DownloadSource))
                        {
                            // Tell the engine the path and downloading should be used.
                            e.Result = Result.Download;
                        }
                        else
                        {
                            e.Result = Result.Error;
                            Engine.Log(LogLevel.Verbose, string.Format("NewUrl=[{0}],LocalSource=[{1}],DownloadSource=[{2}]", new_url, e.LocalSource, e.DownloadSource));
                        }
                    }
                }
                else
                {
                    if (GetUrlForPackageById(e.PackageOrContainerId, out new_url))
                    {
                        Engine.SetDownloadSource(e.PackageOrContainerId, e.PayloadId, new_url, null, null);
                        Engine.Log(LogLevel.Verbose, string.Format("NewUrl=[{0}]", new_url));
                        if (!File.Exists(e.LocalSource ?? "") && !string.IsNullOrEmpty(e.DownloadSource))
                        {
                            // Tell the engine the path and downloading should be used.
                            e.Result = Result.Download;
                        }
                        else
                        {
                            e.Result = Result.Error;
                            Engine.Log(LogLevel.Verbose, string.Format("NewUrl=[{0}],LocalSource=[{1}],DownloadSource=[{2}]", new_url, e.LocalSource, e.DownloadSource));
                        }
                    }
                    else
                    {
                        Engine.Log(LogLevel.Verbose, string.Format("NewUrl=[{0}]", new_url));
                        e.Result = Result.Abort;
                    }
                }
            }
            else
            {
                Engine.Log(LogLevel.Verbose, NetFx45Redist);
            }                           
            // Reports an Error result through Business_Error with code 101. Its package id
            // "ResolveSource" matches no Package id here, so in practice the call only decrements
            // currentProduct.
            if (e.Result == Result.Error)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.Elevate, "ResolveSource", 101, "Unknown Error", 0, new string[0], 0));
            }
        }
        /// <summary>
        /// Finds the package case-insensitively by engine id, then resolves its URL through its
        /// ShortName. The file id and request URL outputs are discarded.
        /// </summary>
        private bool GetUrlForPackageById(string packageid, out string new_url)
        {
            string fileid, requesturl;
            Package currentPackage = this.Packages.Find(p => p.Id.ToUpperInvariant().Equals(packageid.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            return GetUrlForPackageByShortName(currentPackage.ShortName, out new_url, out requesturl, out fileid);
        }

        /// <summary>
        /// Reads the file id from the engine variable ShortName + "_STAGE" when WebServices reports
        /// a staging environment, or ShortName + "_PRODUCTION" otherwise. It then asks WebServices
        /// for a URL, sleeps 10 seconds and tries once more if the first call fails. The request
        /// and resulting URL are logged on both outcomes. For example, ShortName "ABC" in
        /// production reads "ABC_PRODUCTION".
        /// </summary>
        private bool GetUrlForPackageByShortName(string packageShortName, out string new_url, out string requesturl, out string fileid)
        {     
            bool success = false;
            WebServices webServices = new WebServices();
            String rawXMLResponseString = String.Empty;

            if (webServices.StagingEnvironment == true)
            {
                fileid = Engine.StringVariables[string.Concat(packageShortName, "_STAGE")];
            }
            else
            {
                fileid = Engine.StringVariables[string.Concat(packageShortName, "_PRODUCTION")];
            }
            // An empty response string is passed in, and the result comes back through the out
            // parameters. The second try reuses the same file id.
            success = webServices.GetUrlForFileId(rawXMLResponseString, fileid, out requesturl, out new_url);         
            //to retry once in case of network failure & wait for 10 sec after the first failure
            if (!success)
            {
                Thread.Sleep(10000);
                success = webServices.GetUrlForFileId(rawXMLResponseString, fileid, out requesturl, out new_url);
            }
            if (!success)
            {                
                LogEvent("PackageRequest", requesturl);
                LogEvent("GetUrlForPackage", new_url);
                return false;
            }
            else
            {
                LogEvent("PackageRequest", requesturl);
                LogEvent("GetUrlForPackage", new_url);
                return true;
            }
        }

        /// <summary>
        /// A nonzero registration status is recorded and also reported to Business_Error with code
        /// 510 under the pseudo package id "RegisterComplete".
        /// </summary>
        void Business_RegisterComplete(object sender, RegisterCompleteEventArgs e)
        {
            LogEvent("RegisterComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("RegisterComplete", e.Status);
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.Elevate, "RegisterComplete", 510, "Unknown Error", 0, new string[0], 0));
            }
        }

        void Business_RegisterBegin(object sender, RegisterBeginEventArgs e)
        {
            LogEvent("RegisterBegin");
        }

        void Business_Progress(object sender, ProgressEventArgs e)
        {
            LogEvent("Progress");
        }

        void Business_PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e)
        {
            LogEvent("PlanTargetMsiPackage");
        }

        void Business_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            LogEvent("PlanRelatedBundle");
        }

        /// <summary>
        /// Appends the package's shortcut to SHORTCUTARGS according to the planned execute action.
        /// Uninstall adds it unless the package is superseded, Modify is treated like uninstall,
        /// and Install and MinorUpgrade use the install form. The helper package id is left out.
        /// Any other action, such as None, adds nothing.
        /// </summary>
        void Business_PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            LogEvent("PlanPackageComplete", string.Format("State=[{0}], Status=[0x{1}]", e.State, e.Status.ToString("X")));
            LogEventStatus("PlanPackageComplete", e.Status);
            
            if (e.PackageId != "ToadInstallerAssitant")
            {
                switch (e.Execute)
                {
                    case ActionState.Uninstall:
                        if (e.State != PackageState.Superseded)
                        {
                            ApplyCustomUnInstallActions(e.PackageId);
                        }
                        break;

                    case ActionState.Modify:
                        ApplyCustomUnInstallActions(e.PackageId);
                        break;

                    case ActionState.Install:
                    case ActionState.MinorUpgrade:
                        ApplyCustomInstallActions(e.PackageId);
                        break;
                }
            }

            // A planning failure is stored on the package itself, since the package id is passed
            // to Business_Error.
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, e.PackageId, e.Status, "Unknown Error", 0, new string[0], 0));
            }
        }

        /// <summary>
        /// Overrides the engine's requested state for each package before planning. The package is
        /// looked up case-insensitively and may be null for ids not in Packages, such as the .NET
        /// redistributable. The helper package id is always forced Present. The other rules below
        /// are checked in order, and a later rule can overwrite an earlier one.
        /// </summary>
        void Business_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {

            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(e.PackageId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            if (e.PackageId == "ToadInstallerAssitant")
            {
                e.State = RequestState.Present;
                LogEvent(string.Format("PlanPackageBegin: {0}, RequestState = {1}, Command Action = {2}", e.PackageId, e.State, Command.Action));
            }
            else
            {
                // During an install, a package already on the machine is kept Present instead of
                // removed when the engine would plan Absent for it.
                if (Command.Action == LaunchAction.Install && package != null && package.State == PackageState.Present && e.State == RequestState.Absent)
                {
                    e.State = RequestState.Present;
                }

                // A package whose product name contains this marker, found as a minor update, not
                // present and not selected (Install 0), gets no action.
                if (Command.Action == LaunchAction.Install && package != null && package.ProductName.ToUpperInvariant().Contains("TOADFORSAP") &&
                    package.Operation == RelatedOperation.MinorUpdate && package.State == PackageState.Absent && package.Install == 0)
                {
                    e.State = RequestState.None;
                }

                // A package with this exact product name (case ignored) that is obsolete but
                // selected, and would otherwise get no action, is installed when it has no
                // conflicts and skipped when it has any.
                if (Command.Action == LaunchAction.Install && package != null && string.Compare(package.ProductName, "BenchmarkFactory", true) == 0 &&
                    package.State == PackageState.Obsolete && package.Install == 1 && e.State == RequestState.None)
                {
                    if (package.ConflictList.Count == 0)
                    {
                        e.State = RequestState.Present;
                    }
                    else
                    {
                        e.State = RequestState.None;
                    }
                }
                else
                {
                    if (Command.Action == LaunchAction.Install)
                    {
                        // For a package with this exact product name (case ignored), one whose
                        // first culture differs from the suite culture gets no action, so only the
                        // matching language build is touched.
                        if (package != null && string.Compare(package.ProductName, "toadfororacle", true) == 0 && package.Cultures[0] != InstallerSettings.Culture)
                        {
                            e.State = RequestState.None;
                        }
                    }
                    else
                    {
                        if (Command.Action == LaunchAction.Uninstall || Command.Action == LaunchAction.Modify)
                        {
                            if (package != null)
                            {

                                if (string.Compare(package.ProductName, "toadfororacle", true) == 0 && package.Cultures[0] != InstallerSettings.Culture)
                                {
                                    e.State = RequestState.None;
                                }

                                // During uninstall or modify, a package still flagged Install == 1
                                // is kept Present instead of removed.
                                if (package.Install == 1)
                                {
                                    if (e.State == RequestState.Absent)
                                        e.State = RequestState.Present;
                                    LogEvent(string.Format("PlanPackageBegin: {0}, State = {1}, Package Install = {2}, Command Action = {3}", e.PackageId, e.State, package.Install, Command.Action));
                                }

                                // A package with a per-user installation conflict that is planned
                                // Absent has its model State set to Present. The engine's
                                // requested state e.State is left unchanged.
                                if (package.ConflictList.Contains(ConflictType.CurrentPerUserInstallation) && e.State == RequestState.Absent)
                                {
                                    package.State = PackageState.Present;
                                }
                            }
                        }
                    }
                }
            }               
            LogEvent(string.Format("PlanPackageBegin: {0}, State = {1}, Package State ={2}, Command Action = {3}", e.PackageId, e.State, package != null ? package.State : PackageState.Unknown, Command.Action));
        }
        void Business_PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            LogEvent("PlanMsiFeature");
        }
        /// <summary>
        /// Apply starts only when UpdatePanel armed ApplyAfterPlanComplete, so a plan started
        /// elsewhere stops after planning.
        /// </summary>
        void Business_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            LogEvent("PlanComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("PlanComplete", e.Status);
            if (ApplyAfterPlanComplete == true)
            {
                Engine.Apply(MainFormHandle);
            }
        }
        void Business_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            LogEvent("PlanBegin");
        }

        /// <summary>
        /// Sends overall progress to the install page, or per-package and overall progress to the
        /// uninstall page, depending on the launch action. Other actions update nothing.
        /// </summary>
        void Business_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            if (!executeProgressEventPackageIds.Contains(e.PackageId))
            {
                LogEvent("ExecuteProgress");
                executeProgressEventPackageIds.Add(e.PackageId);
            }
            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var installPage = CurrentUserControl as ProductInstallation;
                    installPage.SetOverallExecuteProgress(e.OverallPercentage);
                    break;
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    var uninstallPage = CurrentUserControl as ProductUninstallation;
                    uninstallPage.SetPayloadExecuteProgress(e.ProgressPercentage);
                    uninstallPage.SetOverallExecuteProgress(e.OverallPercentage);
                    break;
            }
        }
        void Business_ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs e)
        {
            LogEvent("ExecutePatchTarget");
        }
        /// <summary>
        /// Shows the package as done, using the counters set in ExecuteBegin and
        /// ExecutePackageBegin. A nonzero status then goes to Business_Error, which decrements
        /// currentProduct.
        /// </summary>
        void Business_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            LogEvent("ExecutePackageComplete", string.Format("Package=[{0}, Status=[0x{1}]", e.PackageId, e.Status.ToString("X")));
            LogEventStatus("ExecutePackageComplete", e.Status);

            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var installPage = CurrentUserControl as ProductInstallation;
                    installPage.ShowExecutePackageComplete(e.PackageId, currentProduct, enginepackagecount);
                    break;
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    var uninstallPage = CurrentUserControl as ProductUninstallation;
                    uninstallPage.ShowExecutePackageComplete(e.PackageId, currentProduct, enginepackagecount);
                    break;
            }
            
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, e.PackageId, e.Status, "Failed to configure per-machine MSI package.", 0, new string[0], 0));
            }
        }


        /// <summary>
        /// Builds the pipe-separated SHORTCUTARGS engine variable for removals. The first entry
        /// starts with the verb. For example, names X then Y give: UNINSTALL "X" and then UNINSTALL
        /// "X"|"Y". Nothing is added when the package is unknown or has no _STARTSHORTCUTNAME
        /// variable.
        /// </summary>
        private void ApplyCustomUnInstallActions(string packageid)
        {

            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(packageid.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            if (package != null)
            {
                if (Engine.StringVariables.Contains(package.ShortName + "_STARTSHORTCUTNAME"))
                {
                    var args = Engine.StringVariables["SHORTCUTARGS"];
                    // The existence check above uses ShortName as is, but the value is read with
                    // ShortName upper-cased.
                    var shortcutname = Engine.StringVariables[package.ShortName.ToUpperInvariant() + "_STARTSHORTCUTNAME"];
                    var suiteshortcutname = Engine.StringVariables["SUITESHORTCUTNAME"];

                    if (args.Length == 0)
                    {
                        args = "UNINSTALL \"" + shortcutname + "\"";
                    }
                    else
                    {
                        args = args + "|\"" + shortcutname + "\"";
                    }
                    Engine.StringVariables["SHORTCUTARGS"] = args;
                }
            }
        }


        /// <summary>
        /// Same as the uninstall form, but it needs both the path and name variables and joins them
        /// with a backslash. For example, path P with name N, then Q with M, gives: INSTALL
        /// "P\N"|"Q\M".
        /// </summary>
        private void ApplyCustomInstallActions(string packageid)
        {

            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(packageid.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            if (package != null)
            {
                if (Engine.StringVariables.Contains(package.ShortName + "_STARTSHORTCUTPATH") &&
                    Engine.StringVariables.Contains(package.ShortName + "_STARTSHORTCUTNAME"))
                {
                    var args = Engine.StringVariables["SHORTCUTARGS"];
                    var shortcutpath = Engine.StringVariables[package.ShortName + "_STARTSHORTCUTPATH"];
                    var shortcutname = Engine.StringVariables[package.ShortName + "_STARTSHORTCUTNAME"];
                    var suiteshortcutname = Engine.StringVariables["SUITESHORTCUTNAME"];

                    if (args.Length == 0)
                    {
                        args = "INSTALL \"" + shortcutpath + "\\" + shortcutname + "\"";
                    }
                    else
                    {
                        args = args + "|\"" + shortcutpath + "\\" + shortcutname + "\"";
                    }
                    Engine.StringVariables["SHORTCUTARGS"] = args;
                }
            }
        }
        /// <summary>
        /// Labels the progress page and shows "currentProduct of enginepackagecount".
        /// currentProduct is pre-incremented, so the first package shows 1. The .NET
        /// redistributable gets a fixed label because it has no Package entry. During uninstall,
        /// each other package's ProductName is added to ProductsSelectedForUninstall, which DoNext
        /// checks when leaving the Uninstallation step.
        /// </summary>
        void Business_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            LogEvent("ExecutePackageBegin");
            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(e.PackageId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            if (e.PackageId != "ToadInstallerAssitant")
            {
                switch (Command.Action)
                {
                    case LaunchAction.Install:
                        var installPage = CurrentUserControl as ProductInstallation;
                        if (e.PackageId == NetFx45Redist)
                        {
                            installPage.SetProductName(".NET Framework 4.5");
                        }
                        else
                        {
                            installPage.SetProductName(package.DisplayNames[0]);
                        }
                        installPage.ShowExecutePackageBegin(e.PackageId, ++currentProduct, enginepackagecount);
                        LogEvent("ShowExecutePackageBegin", string.Format("the enginepackage count is [{0}]", enginepackagecount));
                        break;
                    case LaunchAction.Uninstall:
                    case LaunchAction.Modify:
                        var uninstallPage = CurrentUserControl as ProductUninstallation;
                        if (e.PackageId == NetFx45Redist)
                        {
                            uninstallPage.SetProductName(".NET Framework 4.5");
                        }
                        else
                        {
                            uninstallPage.SetProductName(package.DisplayNames[0]);
                            ProductsHelper.ProductsSelectedForUninstall.Add(package.ProductName);
                        }
                        uninstallPage.ShowExecutePackageBegin(e.PackageId, ++currentProduct, enginepackagecount);
                        break;
                }
            }
        }
        void Business_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
        }
        void Business_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            LogEvent("ExecuteFilesInUse");
        }
        void Business_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            LogEvent("ExecuteComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("ExecuteComplete", e.Status);
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, "ExecuteComplete", e.Status, "Unknown Error", 0, new string[0], 0));
            }
        }      
        /// <summary>
        /// Resets the execute counter and sets the displayed total. For example, if the engine
        /// reports 4 packages and the helper package is in Packages, the pages show totals of 3.
        /// During uninstall, a zero package count clears the progress text.
        /// </summary>
        void Business_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            LogEvent("ExecuteBegin");
            currentProduct = 0;
            enginepackagecount = e.PackageCount;
            // Matches by upper-cased id only, unlike the case-insensitive lookups elsewhere, so
            // the id must upper-case to exactly this text.
            if (Packages.Exists(p => p.Id.ToUpperInvariant().Equals("TOADINSTALLERASSITANT")))
            {
                enginepackagecount = enginepackagecount - 1;
            }
            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var installPage = CurrentUserControl as ProductInstallation;
                    installPage.ShowProduct(true);
                    break;
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    if (e.PackageCount == 0)
                    {
                        var uninstallPage = CurrentUserControl as ProductUninstallation;
                        uninstallPage.SetUninstallProgress(string.Empty);
                    }
                    break;
            }
        }
        /// <summary>
        /// Called from many handlers. The lock serializes updates to the package error fields and
        /// currentProduct. The package match is an exact, case-sensitive id comparison, so pseudo
        /// ids such as "ExecuteComplete" change no package. Each call decrements currentProduct so
        /// the next begin event shows the same number again.
        /// </summary>
        void Business_Error(object sender, ErrorEventArgs e)
        {
            lock (this)
            {
                LogEvent("Error");
                Package package = Packages.Find(p => p.Id == e.PackageId);
                if (package != null)
                {
                    package.ErrorCode = e.ErrorCode;
                    package.ErrorMessage = e.ErrorMessage;
                }
                currentProduct = currentProduct - 1;
            }
        }
        void Business_Elevate(object sender, ElevateEventArgs e)
        {
            LogEvent("Elevate");
        }
        void Business_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            LogEvent("DetectUpdateComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("DetectUpdateComplete", e.Status);
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, "DetectUpdateComplete", e.Status, "Unknown Error", 0, new string[0], 0));
            }
        }
        void Business_DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
            LogEvent("DetectUpdateBegin");
        }
        void Business_DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs e)
        {
            LogEvent("DetectTargetMsiPackage");
        }
        /// <summary>
        /// Stores what the engine found about a related installed MSI. The package's Operation is
        /// set to the latest related operation, and every related version is appended. Minor
        /// updates record the related product code. One listed code installed per-machine marks the
        /// package Absent with RemoveExisting set, which RemoveExisting later uninstalls. For
        /// listed codes on a major upgrade, a version equal to the package's own adds a
        /// BitnessMissmatch conflict. The engine's result is copied last.
        /// </summary>
        void Business_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            LogEvent("DetectRelatedMsiPackage");
            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(e.PackageId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));


            if (package != null)
            {
                
                Engine.Log(LogLevel.Standard, string.Format("Detected PackageId={0},Operation={1},Product Code=[{2}]", e.PackageId, e.Operation, e.ProductCode));
                
                package.Operation = e.Operation;
                package.RelatedMsiVersions.Add(e.Version);
                if (e.Operation == RelatedOperation.MinorUpdate)
                {
                    package.ProductCode = e.ProductCode;
                    if (e.ProductCode == "{D7ECC97D-98DB-4A83-9807-E997B13B78DD}" && e.PerMachine == true)
                    {
                        package.State = PackageState.Absent;
                        package.RemoveExisting = true;
                    }
                }
                if (e.Operation == RelatedOperation.MajorUpgrade)
                {
                    if (e.ProductCode == "{0F8C9FE7-AB88-4DA5-8F63-6FAA453FC0D7}" ||
                      e.ProductCode == "{98AFF88B-9A2A-406C-A07E-44B5B646183C}" ||
                      e.ProductCode == "{79EACCF9-4DFF-4232-BA0D-9C88C8FF5397}" ||
                      e.ProductCode == "{F99A415D-3CBF-4A7D-A41E-D6E6A70C8649}")
                    {
                        if ((e.Version == package.Version))
                        {
                            package.AddConflictType(ConflictType.BitnessMissmatch);
                            Engine.Log(LogLevel.Standard, string.Format("Conflict ProductCode=[{0}]", e.ProductCode));
                        }

                    }
                
                    Engine.Log(LogLevel.Standard, string.Format("Is DetectedPackage [{0}] PerMachine = [{1}].", e.PackageId,e.PerMachine ));
                }
                package.RelatedMsiPackageResult = e.Result;
            }
        }
        void Business_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            LogEvent("DetectRelatedBundle");
        }
        void Business_DetectPriorBundle(object sender, DetectPriorBundleEventArgs e)
        {
            LogEvent("DetectPriorBundle");
        }

        /// <summary>
        /// Copies the detected state into the package only when detection succeeded, so a failed
        /// detect keeps the previous state. The .NET redistributable is skipped because it has no
        /// Package. A failure goes to Business_Error under a pseudo id.
        /// </summary>
        void Business_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId != NetFx45Redist)
            {
                   Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(e.PackageId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
                if (package != null)
                {

                    if (e.Status == 0)
                    {
                        package.State = e.State;
                    }
                }

               
            }
            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, "DetectPackageComplete", e.Status, "Unknown Error", 0, new string[0], 0));
            }
            LogEvent("DetectPackageComplete", string.Format("PackageId=[{0}], State=[{1}], Status=[0x{2}]", e.PackageId, e.State, e.Status.ToString("X")));
            LogEventStatus("DetectPackageComplete", e.Status);
        }
        /// <summary>
        /// Reads the package's ProductCode attribute from the WiX BA data file through a
        /// namespace-qualified XPath query. Setting XmlResolver to null stops the loader from
        /// fetching external resources. If several nodes match, the last one with the attribute
        /// wins. No match, a missing file or any load error gives an empty string, and an error is
        /// logged.
        /// </summary>
        private string GetProductCodeFromBAData(string PackageId)
        {
            var result = string.Empty;
            var path = Path.Combine(Location, "BootstrapperApplicationData.xml");
            var xpath = string.Format("/def:BootstrapperApplicationData/def:WixPackageProperties[@Package='{0}']", PackageId);
          
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);
                var nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("def", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
                var nodes = doc.SelectNodes(xpath, nsmgr);

                foreach (XmlNode node in nodes)
                {
                    var productcode = node.Attributes["ProductCode"];
                    if (productcode != null)
                    {
                        result = productcode.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, string.Format("*** Exception Message=[{0}]", ex.Message));
            }
            return result;
        }
        /// <summary>
        /// Creates the Package model the first time the engine reports an id. Detect runs again on
        /// several steps, and later passes only log that the package exists, so tags, display
        /// names, install folder and the per-user conflict are computed once. The .NET
        /// redistributable is never added.
        /// </summary>
        void Business_DetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
            String alltags = String.Empty;
            LogEvent(String.Format("DetectpackageBegin: {0}", e.PackageId));
            if (e.PackageId != NetFx45Redist)
            {
                if (!Packages.Exists(p => p.Id.ToUpperInvariant().Equals(e.PackageId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase)))
                {
                    var package = new Package(e.PackageId);

                    // The variable name is the upper-cased ShortName plus _TAGS, and its
                    // comma-separated value becomes the tag list. For example, "a,b" gives ["a",
                    // "b"].
                    var tags = Engine.StringVariables[package.ShortName.ToUpper() + PostfixTags.ToUpper()]; // PACKAGE_UT_TAGS    
                    {
                        package.Tags = tags.Split(',').ToList();
                    }

                    package.ProductCode = GetProductCodeFromBAData(e.PackageId);
                    
                    // When BA data gives a product code, the code is looked up among the installed
                    // products read at DetectBegin. A match installed per user (UserUnmanaged
                    // context) adds a CurrentPerUserInstallation conflict, which PlanPackageBegin
                    // later uses.
                    if (package.ProductCode != string.Empty)
                    {
                        LogEvent(string.Format("Detected package Code: [{0}] for Package [{1}],State [{2}]",package.ProductCode,e.PackageId,package.State));
                        var installation = AllInstallations.Find(i => i.ProductCode == package.ProductCode);
                        if (installation != null)
                        {
                            if (installation.Context == UserContexts.UserUnmanaged)
                            {
                                Engine.Log(LogLevel.Standard, "CurrentPerUserInstallation conflict found.");
                                package.AddConflictType(ConflictType.CurrentPerUserInstallation);
                            }
                        }
                        else
                        {
                            LogEvent(string.Format("Package Code: [{0}] for package {1} not be found on local", package.ProductCode, e.PackageId));
                        }
                    }
                    else
                    {
                        LogEvent(string.Format("Package Code: [{0}] for package {1} cannot be found in Bootstrapperapplicationdata", package.ProductCode, e.PackageId));
                    }

                    long suiterevision = Engine.NumericVariables["SuiteRevision"];
                    
                    var suitname =  Engine.StringVariables["SuiteName"];
                    // MSI and EXE packages take their install folder from the ShortName +
                    // _INSTALLDIR variable, with %suite_name% replaced by the SuiteName variable.
                    // Other styles keep their default.
                    if (package.Style.ToString().ToUpperInvariant().Equals(Package.PackageStyle.MSI.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase) ||
                        package.Style.ToString().ToUpperInvariant().Equals(Package.PackageStyle.EXE.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase))
                        {
                            package.InstallDir = Engine.StringVariables[package.ShortName + PostfixInstallDir].Replace("%suite_name%", suitname);
                        }

                    // A multi-culture package gets one display name per culture, in culture order.
                    // Index 0 is the one shown on progress pages. For example, ShortName
                    // "P_MULTILANG" with a culture whose name is EN reads "P_EN_DISPLAYNAME".
                    if (package.Cultures.Count > 1)
                    {
                        foreach (var item in package.Cultures)
                        {
                            var productshortname = package.ShortName.Replace(LanguageMultilang, item.ToString() + PostfixDisplayName);
                            LogEvent(string.Format("Added Product It's Display Name: {0}, Culture :{1}", package.Id, item.ToString()));
                            package.DisplayNames.Add(Engine.StringVariables[productshortname]);
                        }
                    }
                    else
                    {
                        package.DisplayNames.Add(Engine.StringVariables[package.ShortName + PostfixDisplayName]);
                        LogEvent(string.Format("Added Product It's Display Name: {0}", package.Id));
                    }

                    if (package.ProductName != null)
                    {
                        // Packages whose product name contains this marker get a client
                        // prerequisite that matches their architecture. Any other architecture
                        // adds nothing.
                        if (package.ProductName.ToUpper().Contains("TOADFORORACLE"))
                        {
                            if (package.Architecture.ToUpperInvariant() == ArchitectureX86)
                            {
                                package.PrerequisiteList.Add(ComponentPrerequistes.Oracle32bitClient);
                            }
                            else if (package.Architecture.ToUpperInvariant() == ArchitectureX64)
                            {
                                package.PrerequisiteList.Add(ComponentPrerequistes.Oracle64bitClient);
                            }
                        }
                    }
                    
                    Packages.Add(package);
                }
                else
                {
                    Engine.Log(LogLevel.Standard, string.Format("Package {0} already exists. Will not add.", e.PackageId));
                }
            }
        }

        public bool CheckDotNetFramework471Component()
        {
            // The condition compares the engine variable DotNet47PlusVersion against 461308, the
            // lowest release number of .NET 4.7.1 (the one Windows 10 Fall Creators Update has).
            return Engine.EvaluateCondition("DotNet47PlusVersion >= 461308");
        }
        /// <summary>
        /// The 2017 check only tests that the universal C runtime DLL exists in the system folder
        /// for the package's architecture.
        /// </summary>
        public bool CheckVSRedist2017Component(string packageArchitecture)
        {
            return CheckUniversalCRuntimeDLL(packageArchitecture);
        }

        /// <summary>
        /// Reads the existence flag and version that the engine exposes for the package's
        /// architecture; anything other than X64 counts as x86. It returns true only when the flag
        /// is 1 and the major version is 14. For example, 14.0.24215 returns true, and a missing
        /// flag or a version 12 runtime returns false.
        /// </summary>
        public bool CheckVSRedist2015Component(string packageArchitecture)
        {
            System.Version vcredistVersion = null;
            if (packageArchitecture.ToUpperInvariant() == ArchitectureX64)
            {
                if (Engine.NumericVariables["VCredist14_X64Exists"] == 1)
                {
                    vcredistVersion = Engine.VersionVariables["VCredist14_X64Version"];
                }
            }
            else
            {
                if (Engine.NumericVariables["VCredist14_X86Exists"] == 1)
                {
                    vcredistVersion = Engine.VersionVariables["VCredist14_X86Version"];
                }
            }
            if (vcredistVersion != null && vcredistVersion.Major == 14)
                return true;
            else
                return false;
        }

        public bool CheckUniversalCRuntimeDLL(string packagearch)
        {
            var packageArchParentDir = string.Empty;
            // A 32-bit package on a 64-bit OS needs the SysWOW64 copy; all other cases check
            // system32, which a 32-bit process on a 64-bit OS reaches as Sysnative.
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (Environment.Is64BitOperatingSystem && packagearch.ToUpperInvariant() == ArchitectureX86)
            {
                packageArchParentDir = Path.Combine(windowsDir, "SysWOW64");
            }
            else
            {
                // Example: a 32-bit process on 64-bit Windows checking an X64 package looks in
                // Windows\Sysnative. The same package from a 64-bit process uses Windows\system32.
                packageArchParentDir = Path.Combine(windowsDir, Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? "Sysnative" : "system32");
            }
            if (File.Exists(Path.Combine (packageArchParentDir,"ucrtbase.dll")))
                return true;
            else
            {
                Engine.Log(LogLevel.Standard, string.Format("The system presence bit is {0} ", packageArchParentDir + @"\ucrtbase.dll"));
                return false;
            }
        }


        void Business_DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            LogEvent("DetectMsiFeature");
        }
        void Business_DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e)
        {
            LogEvent("DetectForwardCompatibleBundle");
        }
        private void ShowPackages()
        {
            var buf = string.Empty;
            foreach (var package in Packages)
            {
                buf = buf + string.Format("Id=[{0}], State=[{1}]\n", package.Id, package.State);
            }
            MessageBox.Show(buf);
        }
        /// <summary>
        /// When the product selection page is showing, marks present packages as selected and then
        /// asks the page to add its rows. The page handle may not exist yet, so it retries up to 10
        /// times, one second apart, before giving up silently. Exceptions from AddPackages are
        /// logged, not rethrown.
        /// </summary>
        void Business_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            LogEvent("DetectComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("DetectComplete", e.Status);
            DetectStarted = false;
            if (CurrentUserControl != null)
            {
                var isWelcome = CurrentUserControl is ProductSelection;
                if (isWelcome)
                {
                    SetInstalledFlag();
                    var control = CurrentUserControl as ProductSelection;

                    Engine.Log(LogLevel.Standard, "*** Invoking AddPackages");
                    try
                    {
                        var issuccessfullyadded = false;
                        var attempts = 10;
                        while (!issuccessfullyadded && attempts > 0)
                        {
                            if (control.IsHandleCreated)
                            {
                                Engine.Log(LogLevel.Standard, "Handle was created.");
                                issuccessfullyadded = true;

                                control.AddPackages();
                            }
                            else
                            {
                                Engine.Log(LogLevel.Standard, "Handle has not been created.");
                                Thread.Sleep(1000);
                                attempts--;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Engine.Log(LogLevel.Standard, string.Format("*** Exception *** Message=[{0}]", ex.Message));
                    }
                }
            }
            else
            {
                Engine.Log(LogLevel.Standard, "CurrentUserControl is null.");
            }
        }
        /// <summary>
        /// Logs only installed products whose publisher matches one of a fixed set of names,
        /// ignoring case. Null entries are logged as such.
        /// </summary>
        private void LogAllInstallations()
        {
            Engine.Log(LogLevel.Standard, "*** Begin all products log.");
            var publiser = string.Empty;
            foreach (var installation in AllInstallations)
            {
                if (installation != null)
                {
                    if (installation.Publisher != null)
                    {
                        publiser = installation.Publisher.ToUpperInvariant();
                    }

                    if ((string.Compare(publiser, "QUEST SOFTWARE", StringComparison.InvariantCultureIgnoreCase) == 0)
                    || (string.Compare(publiser, "QUEST SOFTWARE, INC.", StringComparison.InvariantCultureIgnoreCase) == 0)
                    || (string.Compare(publiser, "Quest SOFTWARE, INC", StringComparison.InvariantCultureIgnoreCase) == 0)
                    || (string.Compare(publiser, "DELL", StringComparison.InvariantCultureIgnoreCase) == 0) ||
                    (string.Compare(publiser, "DELL INC.", StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        var value = string.Format("ProductName=[{0}], ProductVersion=[{1}], Publisher=[{2}], Context=[{3}], ProductCode=[{4}].", installation.ProductName, installation.ProductVersion, installation.Publisher, installation.Context.ToString(), installation.ProductCode);
                        Engine.Log(LogLevel.Standard, value);
                    }
                }
                else
                {
                    Engine.Log(LogLevel.Standard, "*** the <installation> list is null");
                }
            }
            Engine.Log(LogLevel.Standard, "*** End all products log.");
        }


        /// <summary>
        /// Starts a detect pass. Conflicts from the previous pass are cleared, and the list of
        /// installed Windows Installer products in every user context is read again, so
        /// DetectPackageBegin and the detect handlers see the current machine.
        /// </summary>
        void Business_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            LogEvent("DetectBegin");
            DetectStarted = true;

            foreach (var item in Packages)
            {
                item.ConflictList.Clear();
            }

            AllInstallations = Microsoft.Deployment.WindowsInstaller.ProductInstallation.GetProducts(null, null, UserContexts.All).ToList();
            if (AllInstallations != null)
            {
                LogAllInstallations();
            }
            else
            {
                Engine.Log(LogLevel.Standard, string.Format("the <allInstallations> list is null."));
            }
        }
        /// <summary>
        /// A verify failure that the engine will retry only decrements currentProduct, so the
        /// retried download reuses its number. Any other failure is forced to Error and reported
        /// with the package id.
        /// </summary>
        void Business_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            LogEvent("CacheVerifyComplete", string.Format("Status=[0x{0}], Result=[{1}]", e.Status.ToString("X"), e.Result));
            LogEventStatus("CacheVerifyComplete", e.Status);
            if (e.Status != 0)
            {
                if (e.Result != Result.TryAgain)
                {
                    e.Result = Result.Error;
                    Business_Error(sender, new ErrorEventArgs(ErrorType.HttpServerAuthentication, e.PackageId, e.Status, "Hash mismatch on download: The file downloaded does not match the file requested.", 0, new string[0], 0));
                }
                else
                {
                    currentProduct--;
                    Engine.Log(LogLevel.Standard, string.Format("Result=[{0}].", e.Result));
                }
            }
        }
        void Business_CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e)
        {
            LogEvent("CacheVerifyBegin");
        }
        /// <summary>
        /// Forces Error only when the package failed and the engine was not already continuing with
        /// Ok.
        /// </summary>
        void Business_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            LogEvent("CachePackageComplete", string.Format("Result=[{0}]", e.Result));
            LogEventStatus("CachePackageComplete", e.Status);
            if (e.Status != 0)
            {
                if (e.Result != Result.Ok)
                {
                    e.Result = Result.Error;
                    Business_Error(sender, new ErrorEventArgs(ErrorType.WindowsInstaller, e.PackageId, e.Status, "Https Error: mismatch the file IDs or the file services unreachable", 0, new string[0], 0));
                }
            }
        }
        void Business_CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            LogEvent("CachePackageBegin", string.Format("PackageId=[{0}]", e.PackageId));
        }
        void Business_CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            LogEvent("CacheComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("CacheComplete", e.Status);
        }
        /// <summary>
        /// Downloads are numbered from 1 again for each cache phase.
        /// </summary>
        void Business_CacheBegin(object sender, CacheBeginEventArgs e)
        {
            LogEvent("CacheBegin");
            currentProduct = 0;

        }
        /// <summary>
        /// Logs once per package or container and forwards overall download progress only to the
        /// install page. On the uninstall page, progress is ignored.
        /// </summary>
        void Business_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            if (!cacheAquiredProgressEventPackageIds.Contains(e.PackageOrContainerId))
            {
                LogEvent("CacheAcquireProgress");
                cacheAquiredProgressEventPackageIds.Add(e.PackageOrContainerId);
            }
            if (CurrentUserControl is ProductInstallation)
            {
                (CurrentUserControl as ProductInstallation).SetOverallAquireProgress(e.OverallPercentage);
                LogEvent("CacheAcquireProgress", string.Format("Package = {0}, Status = {1}", e.PackageOrContainerId, e.Result));
            }
            else if (CurrentUserControl is ProductUninstallation)
            {
            }
        }
        /// <summary>
        /// Reports a failed download before updating the page, so Business_Error has already
        /// decremented currentProduct when the count is shown.
        /// </summary>
        void Business_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {

            LogEvent("CacheAcquireComplete", string.Format("Status = {0}", e.Status));

            if (e.Status != 0)
            {
                Business_Error(sender, new ErrorEventArgs(ErrorType.HttpServerAuthentication, e.PackageOrContainerId, e.Status, "HTTP Error: Download Interrupted.", 0, new string[0], 0));
            }
            var installPage = CurrentUserControl as ProductInstallation;
            // This cast assumes the install page. During uninstall, CurrentUserControl is a
            // ProductUninstallation, so installPage would be null here.
            installPage.ShowCacheAcquireComplete(e.PayloadId, currentProduct, selectedProducts);
        }

        /// <summary>
        /// Labels the install page with the package's first display name, or the .NET label when
        /// the id is not in Packages. It then shows "currentProduct of selectedProducts" with the
        /// counter pre-incremented.
        /// </summary>
        void Business_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {

            LogEvent("CacheAcquireBegin");

            // The download progress looks up the package by its package id; the .NET
            // redistributable is never added to Packages.
            Package package = Packages.Find(p => p.Id.ToUpperInvariant().Equals(e.PackageOrContainerId.ToUpperInvariant(), StringComparison.OrdinalIgnoreCase));
            var installPage = CurrentUserControl as ProductInstallation;
            installPage.SetProductName(package != null ? package.DisplayNames[0] : ".NET Framework 4.5");
            installPage.ShowCacheAcquireBegin(e.PayloadId, ++currentProduct, selectedProducts);
            installPage.ShowProduct(true);
        }
        /// <summary>
        /// For install, moves straight to the Final step and rebuilds the panel. For uninstall or
        /// modify, finishes the progress bar and turns Next into Finish, using Invoke when called
        /// off the UI thread. A required restart is remembered for Shutdown. Next is enabled at the
        /// end in both cases.
        /// </summary>
        void Business_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {

            LogEvent("ApplyComplete", string.Format("Status=[0x{0}]", e.Status.ToString("X")));
            LogEventStatus("ApplyComplete", e.Status);

            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var installPage = CurrentUserControl as ProductInstallation;
                    installPage.ShowApplyComplete();
                    currentStep = InstallerSteps.Final;
                    UpdatePanel();
                    mainForm.UpdateWizardSteps();
                    break;
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    var uninstallPage = CurrentUserControl as ProductUninstallation;
                    mainForm.SetCancelVisible(false);

                    uninstallPage.SetOverallExecuteProgressFastTo100();
                    uninstallPage.ShowApplyComplete();

                    //Switch next button to say finished instead of next
                    if (mainForm.InvokeRequired)
                    {
                        mainForm.Invoke((MethodInvoker)delegate() { mainForm.SetNextText(strings.rsFinish); });
                    }
                    else
                    {
                        mainForm.SetNextText(strings.rsFinish);
                    }



                    mainForm.SetCloseButtonEnable(true);
                    mainForm.SetNextVisible(true);
                    break;
            }
            if (e.Restart == ApplyRestart.RestartRequired)
            {
                restartRequired = true;
            }
            mainForm.SetNextEnabled(true);
        }
        void Business_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            LogEvent("ApplyBegin");

            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var installPage = CurrentUserControl as ProductInstallation;
                    installPage.ShowRestorePointText();
                    break;
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    var uninstallPage = CurrentUserControl as ProductUninstallation;
                    uninstallPage.ShowRestorePointText();
                    break;
            }
        }
        /// <summary>
        /// Deserializes BootstrapperApplicationData.xml from the BA folder into bootstrapperData.
        /// If the file is missing or invalid, the error is logged and bootstrapperData stays unset.
        /// </summary>
        void LoadBootstrapperApplicationData()
        {
            try
            {
                // Deserialize from XML
                var serialiser = new XmlSerializer(typeof(BootstrapperApplicationData));
                using (var stream = new FileStream(Path.Combine(Location, "BootstrapperApplicationData.xml"), FileMode.Open))
                {
                    bootstrapperData = (BootstrapperApplicationData)serialiser.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, string.Format("*** Exception Message=[{0}]", ex.Message));
            }
        }



        /// <summary>
        /// Main entry of the BA. The order matters: the single-instance check runs before any UI,
        /// the settings are read before Steps and the pages are built, and the events are hooked
        /// before the first UpdatePanel triggers Engine.Detect. A SystemException anywhere is
        /// logged, shown, and ends the engine with exit code 1.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // Set Toad Reporter Entitlement Edition
                ProductsHelper.SetTOREntitledEdition();
                Engine.Log(LogLevel.Verbose, EntitlementCheck.Instance.TORLicenceDebugLog());

                // Routes unhandled UI-thread exceptions to Application_ThreadException and the
                // rest to CurrentDomain_UnhandledException. Both log, show a message and quit with
                // code 101.
                System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                AllInstallations = Microsoft.Deployment.WindowsInstaller.ProductInstallation.GetProducts(null, null, UserContexts.All).ToList();
                if (AllInstallations != null)
                {
                    LogAllInstallations();
                }
                else
                {
                    Engine.Log(LogLevel.Standard, string.Format("the <allInstallations> list is null."));
                }
                var result = DialogResult.Cancel;

                Mutex myMutex;
                myMutex = new Mutex(false, "Global\\" + mutexId);
                // Waits only 5 milliseconds for the mutex. If another instance holds it, this one
                // shows a message and exits the process with code 0.
                if (myMutex.WaitOne(5, false) == false)
                {
                    MessageBox.Show(strings.rsInstallerAlreadyRunning,
                                Engine.StringVariables["SuiteName"],MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                    Engine.Quit(0);
                    System.Environment.Exit(0);
                    return;
                }
                
                LoadBootstrapperApplicationData();
                LogTelemetry();

                InstallerSettings.Culture = (Cultures)(int)Engine.NumericVariables["SuiteCulture"];

                switch (Engine.StringVariables["SuiteArchitecture"].ToUpperInvariant())
                {
                    case ArchitectureX86:
                        InstallerDetails.Architecture = Architecture.x86;
                        Is64BitInstaller = false;
                        break;

                    case ArchitectureX64:
                        InstallerDetails.Architecture = Architecture.x64;
                        Is64BitInstaller = true;
                        break;
                }

                if ((InstallerDetails.Architecture == Architecture.x64) && (!Environment.Is64BitOperatingSystem))
                {
                    MessageBox.Show(strings.rs64InstallerOn86ArchErrorAndGetSupport);
                    Engine.Quit(0);
                    System.Environment.Exit(0);
                }

                InstallerDetails.Name = Engine.StringVariables["SuiteName"];
                // Boolean.Parse accepts only "true" or "false" in any case. Any other value throws
                // a FormatException, which the catch below handles as fatal.
                InstallerDetails.IsMultilang = Boolean.Parse(Engine.StringVariables["IsMultilang"]);

                ProductsHelper.OriginalSourcePath = Engine.StringVariables["WixBundleOriginalSource"];


                // Repair has no wizard flow: without arguments it shows the help, as /? does.
                if (Command.Action == LaunchAction.Help || (Command.Action == LaunchAction.Repair && !Command.GetCommandLineArgs().Any()))
                {
                    using (var form = new CommandLineHelp(this))
                    {
                        form.ShowDialog();
                    }
                    Engine.Quit(0);
                    myMutex.Dispose();
                    return;
                }

                // Command-line arguments or an uninstall action switch to command-line handling.
                // "/qn" marks a silent run, and "/uninstall" is inserted first for an uninstall so
                // CommandLineHelper sees it even when no arguments were passed.
                if ((Command.GetCommandLineArgs().Any()) || (Command.Action == LaunchAction.Uninstall))
                {
                    ProductsHelper.StartedWithArguments = true;
                    ProductsHelper.CommandLineArguments = Command.GetCommandLineArgs().ToList();
                    if (ProductsHelper.CommandLineArguments.Contains("/qn"))
                    {
                        ProductsHelper.IsSilentInstall = true;
                    }
                    bool bUninstall = (Command.Action == LaunchAction.Uninstall);
                    if (bUninstall)
                    {
                        ProductsHelper.CommandLineArguments.Insert(0, "/uninstall");
                    }
                    CommandLineHelper.ParseCommandLine(this);
                }

                // Scans installed products for the exact display name in
                // TORSubscriptionRegistryDisplayName and records that product's location and
                // version.
                foreach (Microsoft.Deployment.WindowsInstaller.ProductInstallation installation in AllInstallations)
                {
                    if (!string.IsNullOrEmpty(installation.ProductName))
                    {
                        if (installation.ProductName == Properties.Utils.TORSubscriptionRegistryDisplayName)
                        {
                            ProductsHelper.IsTorInstalled = true;
                            ProductsHelper.TorInstallLocation = installation.InstallLocation;
                            ProductsHelper.InstalledTorVersion = installation.ProductVersion;
                        }
                    }
                }

                // InstallerName comes from the running executable's file name without its
                // extension, so GetTitle depends on how the bundle file is named, unless the
                // entitled edition overrides it.
                ProductsHelper.InstallerName = System.IO.Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                if (ProductsHelper.TOREntitledEdition == SubscriptionEdition.XpertPlus)
                {
                    ProductsHelper.InstallerName = SubscriptionEdition.XpertPlus.ToString();
                }

                // Steps may already have been filled by command-line parsing, so defaults are
                // added only when the list is empty. Install runs seven steps, while uninstall and
                // modify run ProductSelection then Uninstallation. Other actions leave Steps
                // empty.
                if (!Steps.Any())
                {
                    switch (Command.Action)
                    {
                        case LaunchAction.Install:
                            Steps.Add(InstallerSteps.Welcome);
                            Steps.Add(InstallerSteps.LicenseAgreement);
                            Steps.Add(InstallerSteps.ProductSelection);
                            Steps.Add(InstallerSteps.DestinationSelection);
                            Steps.Add(InstallerSteps.Prerequisite);
                            Steps.Add(InstallerSteps.Installation);
                            Steps.Add(InstallerSteps.Final);
                            break;
                        case LaunchAction.Uninstall:
                        case LaunchAction.Modify:
                            ProductsHelper.IsUninstall = true;
                            Steps.Add(InstallerSteps.ProductSelection);
                            Steps.Add(InstallerSteps.Uninstallation);
                            break;
                    }
                }

                currentStep = Steps.First();

                HookEvents();
                var location = new Point(-1,-1);
                var size = new Size();
                // The first pass centers the form, marked by the (-1, -1) location. Each reload
                // builds a new MainForm at the previous window's location and size, so the reload
                // looks like the same window.
                do
                {
                    mainForm = new MainForm(this);
                    MainFormHandle = mainForm.Handle;
                    mainForm.SetVisibleSteps();

                    if (location == new Point(-1, -1))
                    {
                        mainForm.StartPosition = FormStartPosition.CenterScreen;
                    }
                    else
                    {
                        mainForm.StartPosition = FormStartPosition.Manual;
                        mainForm.Location = location;
                        mainForm.Size = size;
                    }
                    mainForm.businessObj = this;
                    UpdatePanel();
                    mainForm.UpdateWizardSteps();

                    UIReloadRequest = false;


                    result = mainForm.ShowDialog();
                       

                    if (UIReloadRequest)
                    {
                        // On a reload from product selection, the selected row is kept; the
                        // directory is read from a destination page only, and is kept otherwise.
                        if (currentStep == InstallerSteps.ProductSelection)
                        {
                            // Assumes the page being closed is ProductSelection, because the
                            // current step is ProductSelection.
                            selectedProductIndex = (CurrentUserControl as ProductSelection).SelectedRow;
                            directory = (CurrentUserControl as DestinationSelection)?.Directory ?? directory;
                        }
                    }


                    location = mainForm.Location;
                    size = mainForm.Size;

                } // Doing previous and next on product selection will reload the UI
                while (UIReloadRequest);


                // Engine.Quit runs only after ShowDialog returns, once the message loop has ended.
                if (Engine!=null)
                {
                    Packages = null;
                    //Is still busy trying to execute in another thread, so must wait till execution is over.
                    Engine.Quit(0); // This must come after our MessagePump is over
                }
                myMutex.Dispose();
                
            }
            catch (SystemException ex)
            {
                Engine.Log(LogLevel.Standard, String.Format("*** EXCEPTION *** TargetSite=[{0}], Message=[{1}].", ex.TargetSite, ex.Message));
                MessageBox.Show(ex.Message, "Fatal exception.");
                Engine.Quit(1);
            }
        }

        /// <summary>
        /// Last-chance handler for exceptions on any thread. It logs the target site and message,
        /// shows them over mainForm, and quits the engine with code 101.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Engine.Log(LogLevel.Error, String.Format("*** EXCEPTION *** TargetSite=[{0}], Message=[{1}].", e.TargetSite, e.Message));
            MessageBox.Show(mainForm,e.Message, strings.rsFatalMsg, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0, "https://support.vendor.example/kb/207974 ", "keyword");
            
            Engine.Quit(101);
        }

        void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            Exception e = args.Exception;
            Engine.Log(LogLevel.Error, String.Format("*** EXCEPTION *** TargetSite=[{0}], Message=[{1}].", e.TargetSite, e.Message));

            MessageBox.Show(mainForm, e.Message, strings.rsFatalMsg, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0, "https://support.vendor.example/kb/207974 ", "keyword");
            Engine.Quit(101);

        }

        /// <summary>
        /// Closing the form ends ShowDialog in Run.
        /// </summary>
        public void CloseMainForm()
        {
            mainForm.Close();
        }
        /// <summary>
        /// Starts an executable in the install folder of the first package whose upper-cased
        /// product name equals ProductNameToadForOracle. Nothing happens when no package matches.
        /// </summary>
        public void RunTor()
        {
            Package toadpackage = Packages.Where(x => x.ProductName.ToUpper() == Properties.Utils.ProductNameToadForOracle).Select(x => x).FirstOrDefault();
            if (toadpackage != null)
                Process.Start(toadpackage.InstallDir + "\\Toad.exe");
        }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the condition reads (present and not mutually
        /// exclusive) or the helper package id. So the helper package is always flagged, present
        /// packages without that conflict are flagged, and others keep their current flag.
        /// </summary>
        public void SetInstalledFlag()
        {
            foreach (var package in Packages)
            {
                if (package.State == PackageState.Present && (!package.ConflictList.Contains(ConflictType.MutualExclusive)) || (package.Id == "ToadInstallerAssitant"))
                {
                    package.Install = 1;
                }
            }
        }

        /// <summary>
        /// Uninstalls every selected package that DetectRelatedMsiPackage marked RemoveExisting,
        /// directly through Windows Installer by product code. REBOOT="R" suppresses any reboot
        /// during removal. If anything was removed, Detect runs again so package states reflect the
        /// removal before planning.
        /// </summary>
        public void RemoveExisting()
        {
            bool removedAny = false;
            foreach (var package in Packages)
            {
                if ((package.RemoveExisting == true) && (package.Install == 1))
                {
                    removedAny = true;
                    Engine.Log(LogLevel.Standard, string.Format("*** START UNINSTALL {0} ***", package.ProductCode));
                    Microsoft.Deployment.WindowsInstaller.Installer.ConfigureProduct(package.ProductCode, 0, InstallState.Absent, "REBOOT=\"R\"");
                    Engine.Log(LogLevel.Standard, "*** UNINSTALL DONE ***");
                }
            }
            if (removedAny)
            {
                Engine.Detect();
            }
        }

        /// <summary>
        /// Returns false if the current Windows identity cannot be read, and otherwise whether it
        /// is in the built-in Administrators role.
        /// </summary>
        public bool IsAdmin()
        {

            System.Security.Principal.WindowsPrincipal principal = null;

            try
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                principal = new System.Security.Principal.WindowsPrincipal(identity);

            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Rebuilds the wizard panel for currentStep, re-entering itself on the UI thread through
        /// Invoke when needed. Several steps call Engine.Detect, so package data refreshes as the
        /// user moves. Installation removes superseded products and then starts planning, while
        /// Uninstallation starts planning directly. After the switch, the new page fills the panel,
        /// takes focus and gets Setup when it implements IQuestInstallerPage.
        /// </summary>
        public void UpdatePanel()
        {
            if (mainForm.InvokeRequired)
            {
                mainForm.Invoke((MethodInvoker)delegate() { UpdatePanel(); });
            }
            else
            {
                switch (currentStep)
                {
                    case InstallerSteps.Welcome:
                        Engine.Detect();
                        CurrentUserControl = new Welcome(this);
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsWelcomeHeader);
                        mainForm.SetBackVisible(false);
                        mainForm.SetNextText(strings.rsNext);
                        mainForm.SetNextEnabled(true);
                        break;

                    case InstallerSteps.LicenseAgreement:
                        Engine.Detect();
                        CurrentUserControl = new LicenseAgreement(this);
                        (CurrentUserControl as LicenseAgreement).Agreed = AcceptedTPA;
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsLicenseAgreementHeader);
                        mainForm.SetBackVisible(true);
                        mainForm.SetNextText(strings.rsNext);
                        mainForm.SetNextEnabled(AcceptedTPA);
                        break;

                    case InstallerSteps.ProductSelection:
                        // The page gets the remembered root folder and, after a reload, the
                        // previously selected row. Detect runs after the page exists, so
                        // DetectComplete finds it as CurrentUserControl and fills it.
                        CurrentUserControl = new ProductSelection(this,directory);
                        if (Selections != null)
                        { 
                            (CurrentUserControl as ProductSelection).SelectedRow = selectedProductIndex;
                        }
                        mainForm.SetTitle(GetTitle());
                        Engine.Detect();
                        switch (Command.Action)
                        {
                            case LaunchAction.Install:
                                mainForm.SetHeader(strings.rsProductSelectionHeader);
                                mainForm.SetNextText(strings.rsNext);
                                mainForm.SetBackVisible(true);
                                break;
                            case LaunchAction.Uninstall:
                            case LaunchAction.Modify:
                                mainForm.SetHeader(strings.rsProductSelectRemove);
                                mainForm.SetBackVisible(false);
                                mainForm.SetNextText(strings.rsUninstall);
                                break;
                        }
                        mainForm.SetNextEnabled(true);
                        break;

                    case InstallerSteps.DestinationSelection:
                        CurrentUserControl = new DestinationSelection(this,directory);
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsDestinationSelectionHeader);
                        mainForm.SetBackVisible(true);
                        mainForm.SetNextVisible(true);
                        mainForm.SetCancelVisible(true);
                        mainForm.SetCloseButtonEnable(true);
                        mainForm.SetNextText(strings.rsNext);
                        mainForm.SetNextEnabled(true);
                        mainForm.TurnShieldOn(false);
                        if (ProductsHelper.IsTorInstalled)
                        {
                            mainForm.SetDestinationStepName("Destination");
                        }
                        break;

                    case InstallerSteps.Prerequisite:
                        CurrentUserControl = new PrerequisiteChecks(this,directory);
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsPrerequisiteChecksHeader);
                        mainForm.SetBackVisible(true);
                        Engine.Detect();
                        mainForm.SetNextVisible(true);
                        if (Command.Action == LaunchAction.Install)
                        {
                            mainForm.SetNextText(strings.rsInstall);
                        }
                        mainForm.SetCancelVisible(true);
                        mainForm.SetCloseButtonEnable(true);
                        break;

                    case InstallerSteps.Installation:
                        CurrentUserControl = new ProductInstallation(this);
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsPleaseWait);
                        mainForm.SetBackVisible(false);
                        mainForm.SetNextVisible(false);
                        mainForm.SetCancelVisible(false);
                        mainForm.SetCloseButtonEnable(false);
                        mainForm.SetNextText(strings.rsNext);
                        mainForm.TurnShieldOn(false);
                        // The order matters. RemoveExisting may trigger a new Detect, and
                        // ApplyAfterPlanComplete must be true before Plan so PlanComplete
                        // continues into Apply.
                        RemoveExisting(); // remove existing packages before installing new
                        ApplyAfterPlanComplete = true;
                        Engine.Plan(LaunchAction.Install);
                        break;

                    case InstallerSteps.Uninstallation:
                        CurrentUserControl = new ProductUninstallation(this);
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsProductUninstallationHeader);
                        mainForm.SetBackVisible(false);
                        mainForm.SetNextVisible(false);
                        mainForm.SetCancelVisible(false);
                        mainForm.SetCloseButtonEnable(false);
                        mainForm.SetNextText(strings.rsNext);
                        ApplyAfterPlanComplete = true;
                        Engine.Plan(LaunchAction.Uninstall);
                        break;

                    case InstallerSteps.Final:
                        // Any failing event status recorded during the run selects the error page
                        // instead of the normal final page.
                        if (EventStatuses.Count > 0)
                        {
                            CurrentUserControl = new FinishError(this);
                        }
                        else
                        {
                            CurrentUserControl = new Final(this);
                        }
                        mainForm.SetTitle(GetTitle());
                        mainForm.SetHeader(strings.rsFinalHeader);
                        mainForm.SetNextText(strings.rsFinish);
                        mainForm.SetNextVisible(true);
                        mainForm.SetCancelVisible(false);
                        mainForm.SetCloseButtonEnable(true);
                        mainForm.SetNextEnabled(true);
                        break;
                }
                if (CurrentUserControl != null)
                {


                    CurrentUserControl.Dock = DockStyle.Fill;
                    mainForm.AddPanelControl(CurrentUserControl);
                    mainForm.ActiveControl = CurrentUserControl;
                    CurrentUserControl.Focus();
                    if (CurrentUserControl is IQuestInstallerPage) (CurrentUserControl as IQuestInstallerPage).Setup();
                }
            }
        }

        /// <summary>
        /// Picks a fixed dialog title when InstallerName contains one of three bundle names,
        /// checked in this order. Otherwise it uses the WixBundleName engine variable.
        /// </summary>
        private string GetTitle()
        {
            if (ProductsHelper.InstallerName.Contains(Properties.Utils.BundleNameXpertPlus))
            {
                return Properties.Utils.XpertPlusDialogHeader;
            }
            else if (ProductsHelper.InstallerName.Contains(Properties.Utils.BundleNameDevPlus))
            {
                return Properties.Utils.DeveloperPlusDialogHeader;
            }
            else if (ProductsHelper.InstallerName.Contains(Properties.Utils.BundleNameDBAPlus))
            {
                return Properties.Utils.DBAPlusDialogHeader;
            }
            else
                return Engine.StringVariables["WixBundleName"];
        }

        /// <summary>
        /// Returns a list of all products supported by the suite.
        /// </summary>
        public List<string> SuiteFlavors
        {
            get
            {
                return GetSuiteFlavor();
            }
        }

        /// <summary>
        /// Splits the comma-separated SuiteFlavor engine variable. For example, "Commercial,Trial"
        /// gives two entries. An empty value gives one empty entry.
        /// </summary>
        public List<string> GetSuiteFlavor()
        {
            return Engine.StringVariables["SuiteFlavor"].Split(',').ToList();
        }

        /// <summary>
        /// Tests one bit by position. For example, value 5 (binary 101) with bit 2 returns true,
        /// and with bit 1 returns false.
        /// </summary>
        bool GetBit(int value, byte bit)
        {
            return ((value & (1 << bit)) != 0);
        }

        /// <summary>
        /// For every selected package, writes the Install flag and install folder to ShortName +
        /// _INSTALL and ShortName + _INSTALLDIR engine variables, which the bundle's conditions
        /// read during planning. Unselected packages leave their variables unchanged.
        /// </summary>
        private void DoSelection()
        {
            foreach (var package in Packages)
            {
                if (Convert.ToBoolean(package.Install))
                {
                    Engine.NumericVariables[package.ShortName + PostfixInstall] = package.Install;
                    Engine.StringVariables[package.ShortName + PostfixInstallDir] = package.InstallDir;
                }
            }
        }
        /// <summary>
        /// Validates the current page and, on success, advances to the next entry in Steps and
        /// rebuilds the panel. Product selection passes only with at least one selected row, or for
        /// uninstall and modify when the grid is empty. Prerequisites must all pass before the
        /// engine variables are written. Uninstallation and Final close the form instead and never
        /// advance.
        /// </summary>
        public void DoNext()
        {
            bool success = false;
            switch (currentStep)
            {
                case InstallerSteps.Welcome:
                    success = true;
                    break;
                case InstallerSteps.LicenseAgreement:
                    if (!AcceptedTPA)
                    {
                        AcceptedTPA = (CurrentUserControl as LicenseAgreement).Agreed;
                    }
                    success = AcceptedTPA;
                    break;
                case InstallerSteps.ProductSelection:
                    selectedProducts = (CurrentUserControl as ProductSelection).SelectedCount;
                    AllProductsSelected = (CurrentUserControl as ProductSelection).AllProductsSelected;
                    
                    if ((Command.Action == LaunchAction.Modify || Command.Action == LaunchAction.Uninstall) && !(CurrentUserControl as ProductSelection).GridHasProducts)
                    {
                        (CurrentUserControl as ProductSelection).DoSelection();
                        success = true;
                    }
                    if ((CurrentUserControl as ProductSelection).GridHasProducts && selectedProducts > 0)
                    {
                        (CurrentUserControl as ProductSelection).DoSelection();
                        success = true;
                    }
                    break;
                case InstallerSteps.DestinationSelection:
                    success = (CurrentUserControl as DestinationSelection).HaveValidDestinationFolder;
                    // The root folder is saved even when the destination is invalid and the step
                    // does not advance.
                    this.directory = (CurrentUserControl as DestinationSelection).rootdirectory;
                    break;
                case InstallerSteps.Prerequisite:
                    if ((CurrentUserControl as PrerequisiteChecks).AllPrerequisitePassed && (CurrentUserControl as PrerequisiteChecks).AllPrerequisites != null)
                    {
                        DoSelection();
                        success = true;
                    }
                    break;
                case InstallerSteps.Installation:
                    success = true;
                    break;

                // After closing the form, deletes the whole ProgramData folder only when the
                // stored installer file exists and that product was recorded as uninstalled by
                // ExecutePackageBegin.
                case InstallerSteps.Uninstallation:
                    CloseMainForm();                                      
                    string installerFile = Path.Combine(Properties.Utils.ProgramDataPath, Properties.Utils.ToadForOracleDefaultInstallerFilename);
                    if (File.Exists(installerFile) && ProductsHelper.ProductsSelectedForUninstall.Contains("ToadforOracle"))
                    {    
                       Directory.Delete(Properties.Utils.ProgramDataPath, true);
                        
                    }
                    break;

                // Optionally starts the installed program and then copies the installer to
                // ProgramData.
                case InstallerSteps.Final:
                    CloseMainForm();
                    if (ProductsHelper.RunTorChecked)
                    {
                        RunTor();
                    }
                    ProductsHelper.CopySingleInstallerToProgramData();
                    break;
            }
            if (success == true)
            {
                currentStep = Steps[Steps.IndexOf(currentStep) + 1];
                UpdatePanel();
                mainForm.UpdateWizardSteps();
            }
        }

        /// <summary>
        /// Tells the engine the exit code and then ends the process with the same code.
        /// </summary>
        public void CloseInstaller(int exitCode = 0)
        {
            Engine.Quit(exitCode);
            System.Environment.Exit(exitCode);
        }

        /// <summary>
        /// Moves back one entry in Steps, unless the current step is already the first one.
        /// </summary>
        public void DoBack()
        {
            if (currentStep > Steps[0])
            {
                currentStep = Steps[Steps.IndexOf(currentStep) - 1];
                UpdatePanel();
                mainForm.UpdateWizardSteps();
            }
        }

        public string AssemblyLocation
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        #region Telemetry

        /// <summary>
        /// Logs the BA version and the Burn built-in processor and Windows version variables,
        /// expanded through FormatString. Failures are logged and never stop startup.
        /// </summary>
        public void LogTelemetry()
        {
            try
            {

                Engine.Log(LogLevel.Standard, string.Format("BA Version=[{0}]", Version));
                Engine.Log(LogLevel.Standard, string.Format("ProcessorArchitecture=[{0}]", Engine.FormatString("[ProcessorArchitecture]")));
                Engine.Log(LogLevel.Standard, string.Format("VersionNT=[{0}]", Engine.FormatString("[VersionNT]")));
                Engine.Log(LogLevel.Standard, string.Format("VersionNT64=[{0}]", Engine.FormatString("[VersionNT64]")));
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Standard, string.Format("Telemetry Exception. {0}", ex.Message));
            }
        }
        #endregion
    }

}
