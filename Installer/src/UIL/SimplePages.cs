/*
 * Small wizard pages and a help dialog, each with content fixed in its constructor from Business
 * state. Final and FinishError read package results once when built, so they show what the
 * packages held at that moment and do not refresh.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Installer.BLL;
using Installer.Resources;

namespace Installer.UIL
{
    public class Welcome : UserControl
    {
        public Welcome(Business business)
        {
            // The bundle name comes from the engine's WixBundleName string variable.
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = strings.rsWelcomeHeader + "\r\n\r\n" + business.Engine.StringVariables["WixBundleName"] });
        }
    }

    /// <summary>
    /// The licence text and an agree box; agreeing enables Next.
    /// </summary>
    public class LicenseAgreement : UserControl
    {
        private readonly CheckBox agreeBox = new CheckBox { Dock = DockStyle.Bottom, Text = "I accept the terms of the license agreement", Height = 30 };

        public LicenseAgreement(Business business)
        {
            // The Fill box is added before the Bottom check box, so docking places the check box
            // first and the text takes the space that is left.
            Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Text = strings.rsLicense });
            Controls.Add(agreeBox);
            // Setting Agreed raises CheckedChanged when the value changes, so restoring the page
            // keeps Next in step with the box.
            agreeBox.CheckedChanged += (s, e) => business.mainForm.SetNextEnabled(agreeBox.Checked);
        }

        public bool Agreed
        {
            get => agreeBox.Checked;
            set => agreeBox.Checked = value;
        }
    }

    /// <summary>
    /// Shows what was installed and offers to start the main product.
    /// </summary>
    public class Final : UserControl
    {
        public Final(Business business)
        {
            var installed = business.Packages.Where(p => p.Install == 1 && p.IsListedProduct).Select(p => p.DisplayNames[0]);
            // The run box shows only when a package marked for install has the constant product
            // name, compared upper-cased. Unlike the list above, this test does not require a
            // listed product.
            var runBox = new CheckBox { Dock = DockStyle.Bottom, Height = 30, Text = "Start the main product now",
                Visible = business.Packages.Any(p => p.Install == 1 && p.ProductName.ToUpperInvariant() == Properties.Utils.ProductNameToadForOracle) };
            runBox.CheckedChanged += (s, e) => ProductsHelper.RunTorChecked = runBox.Checked;
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = strings.rsHaveBeenInstalled + "\r\n\r\n" + string.Join("\r\n", installed) });
            Controls.Add(runBox);
        }
    }

    /// <summary>
    /// Lists each package's error and the engine events that failed.
    /// </summary>
    public class FinishError : UserControl
    {
        public FinishError(Business business)
        {
            // A package is listed when it has a nonzero code or a message. For example, code 1603
            // prints as error 0x00000643, and a package without display names shows its Id.
            var lines = business.Packages.Where(p => p.ErrorCode != 0 || !string.IsNullOrEmpty(p.ErrorMessage))
                .Select(p => string.Format("{0}: error 0x{1:X8}, {2}", p.DisplayNames.FirstOrDefault() ?? p.Id, p.ErrorCode, p.ErrorMessage))
                .Concat(business.EventStatuses.Select(e => string.Format("{0}: status 0x{1:X}", e.Name, e.Status)));
            Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, TabStop = false, ForeColor = Color.DarkRed, Text = strings.rsPackageError + "\r\n\r\n" + string.Join("\r\n", lines) });
        }
    }

    public class CommandLineHelp : Form
    {
        public CommandLineHelp(Business business)
        {
            Text = "Command line";
            Size = new Size(640, 460);
            StartPosition = FormStartPosition.CenterScreen;
            // A button with DialogResult set closes the form when it is shown with ShowDialog, and
            // AcceptButton makes Enter press it.
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9), Text = CommandLineHelper.GetHelp() });
            Controls.Add(ok);
            AcceptButton = ok;
            ActiveControl = ok;
        }
    }
}
