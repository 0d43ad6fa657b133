using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Installer.BLL;
using Installer.UIL;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Installer.Tests
{
        public class WizardTests
    {
        /// <summary>
        /// Ids used both as keys of the dictionary that WizardHost.ReadState returns and as
        /// arguments to WriteState, so they must match the Id attributes in bundle.xml exactly.
        /// </summary>
        private const string Main = "TOADFORORACLE_MSI_X64_MULTILANG_PACKAGE";
        private const string Optimizer = "SQLOPTIMIZERFORORACLE_MSI_X64_EN_PACKAGE";
        private const string Tester = "CODETESTERFORORACLE_MSI_X64_EN_PACKAGE";
        private const string Assistant = "ToadInstallerAssitant";

        [Fact]
        public void InstallWizard_InstallsTheCheckedProducts()
        {
            // A state file with no packages means the engine takes each package's State from
            // bundle.xml, or Absent where that attribute is missing.
            var state = WizardHost.WriteState();
            using var host = new WizardHost(state, true);
            var business = host.Business;
            // Stored through the engine's SetVariableNumeric, so any later read of
            // DotNet47PlusVersion in this run gets 461308.
            business.Engine.NumericVariables["DotNet47PlusVersion"] = 461308;
            Assert.Equal(Business.InstallerSteps.Welcome, business.currentStep);
            Assert.Equal(new[] { "Welcome", "LicenseAgreement", "ProductSelection", "DestinationSelection", "Prerequisite", "Installation", "Final" },
                business.Steps.Select(s => s.ToString()));
            Assert.Equal(4, business.Packages.Count);

            host.Next();
            // This second Next comes before the licence is agreed to, so the wizard is expected to
            // stay on LicenseAgreement.
            host.Next();
            Assert.Equal(Business.InstallerSteps.LicenseAgreement, business.currentStep);
            host.Ui(() => host.Page<LicenseAgreement>().Agreed = true);
            host.Next();
            Assert.Equal(Business.InstallerSteps.ProductSelection, business.currentStep);
            host.Back();
            Assert.Equal(Business.InstallerSteps.LicenseAgreement, business.currentStep);
            // Going Back must keep the agreement given earlier.
            Assert.True(host.Page<LicenseAgreement>().Agreed);
            host.Next();

            WizardHost.Until(() => host.Ui(() => host.Page<ProductSelection>().GridHasProducts));
            host.Next();
            Assert.Equal(Business.InstallerSteps.ProductSelection, business.currentStep);
            var firstForm = business.mainForm;
            // Asks for a reload by closing the current form with UIReloadRequest set; the wait
            // below checks for a new visible mainForm and the assertion after it checks that the
            // step is unchanged.
            host.Ui(() => { business.UIReloadRequest = true; firstForm.Close(); });
            WizardHost.Until(() => business.mainForm != firstForm && business.mainForm.IsHandleCreated && business.mainForm.Visible);
            host.Idle();
            Assert.Equal(Business.InstallerSteps.ProductSelection, business.currentStep);
            host.Check(0, 1);
            // The Next, Back, Next round trip below checks that the choice made here survives
            // leaving the page and coming back.
            host.Next();
            host.Back();
            WizardHost.Until(() => host.Ui(() => host.Page<ProductSelection>().GridHasProducts));
            host.Next();
            Assert.Equal(Business.InstallerSteps.DestinationSelection, business.currentStep);
            // Rows 0 and 1 are checked, but the fourth package is also expected with Install 1, so
            // it is included without a row of its own.
            Assert.Equal(new[] { 1, 1, 0, 1 }, business.Packages.Select(p => p.Install));
            host.Back();
            WizardHost.Until(() => host.Ui(() => host.Page<ProductSelection>().GridHasProducts));
            // Unchecking row 1 should flip only the second package to 0 in the next assertion.
            host.Ui(() => host.Page<ProductSelection>().Controls.OfType<CheckedListBox>().Single().SetItemChecked(1, false));
            host.Next();
            Assert.Equal(Business.InstallerSteps.DestinationSelection, business.currentStep);
            Assert.Equal(new[] { 1, 0, 0, 1 }, business.Packages.Select(p => p.Install));

            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A relative folder is rejected, so the wizard stays on DestinationSelection until the
            // absolute temp path is given.
            host.Ui(() => host.Page<DestinationSelection>().Directory = "relative/folder");
            host.Next();
            Assert.Equal(Business.InstallerSteps.DestinationSelection, business.currentStep);
            host.Ui(() => host.Page<DestinationSelection>().Directory = root);
            host.Next();
            Assert.Equal(Business.InstallerSteps.Prerequisite, business.currentStep);
            Assert.Equal(Path.Combine(root, "MainProduct"), business.Packages[0].InstallDir);
            Assert.True(host.Page<PrerequisiteChecks>().AllPrerequisitePassed);

            host.Next();
            Assert.IsType<Final>(host.Page<Control>());
            Assert.Equal("1", business.Engine.StringVariables["TOADFORORACLE_MSI_X64_MULTILANG_INSTALL"]);
            Assert.Equal(Path.Combine(root, "MainProduct"), business.Engine.StringVariables["TOADFORORACLE_MSI_X64_MULTILANG_INSTALLDIR"]);
            Assert.False(business.Engine.StringVariables.Contains("SQLOPTIMIZERFORORACLE_MSI_X64_EN_INSTALL"));
            Assert.Equal("INSTALL \"Suite\\Main product\"", business.Engine.StringVariables["SHORTCUTARGS"]);
            // The engine's own package states after Apply; only the checked main product and the
            // fourth package end up Present.
            Assert.Equal(new[] { "Present", "Absent", "Absent", "Present" }, host.Engine.Packages.Select(p => p.State.ToString()));

            Assert.Contains("the enginepackage count is [1]", host.Log.ToString());
            Assert.Contains("Highest TOR entitled edition: None", host.Log.ToString());

            Assert.Equal(0, host.Finish());
            // Apply saved these states to the state path, so reading the file back proves they
            // persist beyond the engine object.
            Assert.Equal("Present", WizardHost.ReadState(state)[Main]);
            Assert.Equal("Absent", WizardHost.ReadState(state)[Optimizer]);
        }

        [Fact]
        public void UninstallWizard_RemovesTheCheckedProducts()
        {
            // The Assistant package is present, yet the grid below lists only two rows.
            var state = WizardHost.WriteState(Main, Optimizer, Assistant);
            using var host = new WizardHost(state, true, "/uninstall");
            var business = host.Business;
            Assert.Equal(new[] { "ProductSelection", "Uninstallation" }, business.Steps.Select(s => s.ToString()));
            WizardHost.Until(() => host.Ui(() => host.Page<ProductSelection>().GridHasProducts));
            Assert.Equal(2, host.Ui(() => host.Business.CurrentUserControl.Controls.OfType<CheckedListBox>().Single().Items.Count));

            host.Check(1);
            host.Next();
            Assert.Equal(Business.InstallerSteps.Uninstallation, business.currentStep);
            Assert.Equal(new[] { 1, 0, 0, 1 }, business.Packages.Select(p => p.Install));
            // Under Uninstall, Plan requests Absent unless the application changes the request in
            // OnPlanPackageBegin; only the package from row 1 ends up Absent here.
            Assert.Equal(new[] { "Present", "Absent", "Absent", "Present" }, host.Engine.Packages.Select(p => p.State.ToString()));
            Assert.Equal("UNINSTALL \"Optimizer\"", business.Engine.StringVariables["SHORTCUTARGS"]);

            Assert.Equal(0, host.Finish());
            var saved = WizardHost.ReadState(state);
            Assert.Equal("Absent", saved[Optimizer]);
            Assert.Equal("Present", saved[Main]);
        }

        /// <summary>
        /// Install keeps a present package that is not checked, and leaves the main product
        /// unplanned when its first culture is not the suite's.
        /// </summary>
        [Fact]
        public void InstallPlan_KeepsPresentPackages_AndSkipsOtherCultureOfMainProduct()
        {
            using var host = new WizardHost(WizardHost.WriteState(Optimizer), true);
            var business = host.Business;
            host.ToProductSelection();
            host.Check(0);
            host.Next();
            host.Next();
            // Set after the destination step, so the plan made by the final Next sees the ZH
            // culture.
            business.InstallerSettings.Culture = Business.Cultures.ZH;
            host.Next();

            Assert.IsType<Final>(host.Page<Control>());
            // Requested None for the first package means the main product was left out of the
            // plan, while the already present Optimizer stays requested.
            Assert.Equal(new[] { "None", "Present", "Absent", "Present" }, host.Engine.Packages.Select(p => p.Requested.ToString()));
            Assert.Equal(new[] { "Absent", "Present", "Absent", "Present" }, host.Engine.Packages.Select(p => p.State.ToString()));
            Assert.Equal(0, host.Finish());
        }

        [Fact]
        public void MissingPayload_ResolvesThroughFileService_AndEndsOnFinishError()
        {
            var state = WizardHost.WriteState();
            using var host = new WizardHost(state, true);
            host.ToProductSelection();
            // Row 2 selects the Tester package, whose payload the engine cannot find, so Cache
            // raises ResolveSource for it.
            host.Check(2);
            host.Next();
            host.Next();
            host.Next();

            Assert.IsType<FinishError>(host.Page<Control>());
            var tester = host.Business.Packages.Single(p => p.Id == Tester);
            // The engine gives 0x80070642 only when OnResolveSource answers Abort or Cancel, so
            // this shows that the application gave up on the source.
            Assert.Equal(unchecked((int)0x80070642), tester.ErrorCode);
            Assert.Contains("ResolveSource] PackageOrContainerId=[" + Tester + "]", host.Log.ToString());
            Assert.Contains("HTTP Error: Unable to reach file service.", host.Log.ToString());
            Assert.Contains(host.Business.EventStatuses, e => e.Name == "ApplyComplete");
            Assert.Equal(0, host.Finish());
            // Cache failed before Execute, so no state was changed and the Tester package stays
            // Absent.
            Assert.Equal(PackageState.Absent, host.Engine.Packages.Single(p => p.Id == Tester).State);
        }

        [Fact]
        public void PackageAskingForRestart_AsksTheRestartQuestionAtShutdown()
        {
            using var host = new WizardHost(WizardHost.WriteState(), true);
            // Appended after the bundle's packages; the only restart flag that the engine reads is
            // RestartRequired, which is left false here.
            host.Engine.Packages.Add(new Burn.StandInEngine.BundlePackage { Id = Business.NetFx45Redist, Payload = Path.Combine(WizardHost.Directory, "payloads", "InstallerAssistant.msi") });
            host.ToProductSelection();
            host.Check(1);
            host.Next();
            host.Next();
            host.Next();
            Assert.IsType<Final>(host.Page<Control>());

            // Calls DoNext directly rather than Finish, because the reboot question must be
            // answered before any exit code can arrive.
            host.Ui(() => host.Business.DoNext());
            WizardHost.CloseWindow("Reboot required.", DialogResult.No);
            Assert.True(host.ExitCode.Task.Wait(TimeSpan.FromSeconds(30)));
            // Quit logs what OnShutdown returned, so None shows that answering No asked the engine
            // for no restart.
            Assert.Contains("Shutdown: None", host.Log.ToString());
        }

        [Theory]
        [InlineData("/?")]
        [InlineData("/repair")]
        public void HelpRun_ShowsTheSwitches_AndEndsCleanlyWhenClosed(string action)
        {
            // No wizard is awaited, because these runs are expected to show only the command line
            // window; CreateCommand maps /? to Help and /repair to Repair.
            using var host = new WizardHost(WizardHost.WriteState(), false, action);
            string helpText = null;
            // Reads the text on the window's own thread before it is closed, since a closed form's
            // controls are no longer available.
            WizardHost.CloseWindow("Command line", DialogResult.OK, help => helpText = help.Controls.OfType<TextBox>().Single().Text);
            Assert.Contains("/installdir:", helpText);
            Assert.True(host.ExitCode.Task.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, host.ExitCode.Task.Result);
            Assert.DoesNotContain("EXCEPTION", host.Log.ToString());
            // mainForm staying null shows that the run ended without ever building the wizard.
            Assert.Null(host.Business.mainForm);
        }

        /// <summary>
        /// Opens a wizard with these arguments, goes to ProductSelection and returns the indices of
        /// the rows that are checked there.
        /// </summary>
        private static int[] CheckedProducts(params string[] args)
        {
            using var host = new WizardHost(WizardHost.WriteState(), true, args);
            host.ToProductSelection();
            return host.Ui(() => host.Business.CurrentUserControl.Controls.OfType<CheckedListBox>().Single().CheckedIndices.Cast<int>().ToArray());
        }

        [Fact]
        public void InstallWithProductCodes_OpensTheWizardWithThemChecked()
        {
            // /install is not one of CreateCommand's switches, so it reaches the application's
            // command line together with /p:520.
            Assert.Equal(new[] { 1 }, CheckedProducts("/install", "/p:520"));
        }

        [Fact]
        public void ProductIdArguments_OpenTheWizardWithThemChecked()
        {
            // Arguments without a leading slash or dash pass to the application unchanged.
            Assert.Equal(new[] { 0, 1 }, CheckedProducts("ProductId=101", "ProductIds=520"));
        }
    }
}
