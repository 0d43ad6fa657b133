/*
 * Wizard shell driven by Business. The Back and Next buttons call DoBack and DoNext, and Cancel
 * and the close button ask for confirmation before closing. Business changes the form through the
 * setter methods, each of which runs on the UI thread via OnUiThread. SetVisibleSteps builds one
 * label for each entry in businessObj.Steps and has to run before UpdateWizardSteps and
 * SetDestinationStepName, which only change labels it has created. AddPanelControl swaps in the
 * current page and disposes the old one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Installer.BLL;
using Installer.Resources;

namespace Installer.UIL
{
    /// <summary>
    /// The wizard's shell: the step list, title, header, the page panel and the Back, Next and
    /// Cancel buttons.
    /// </summary>
    public class MainForm : ShadowedForm
    {
        /// <summary>
        /// Must have an entry for every step Business can list; a missing key makes SetVisibleSteps
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Business.InstallerSteps, string> StepNames = new Dictionary<Business.InstallerSteps, string>
        {
            { Business.InstallerSteps.Welcome, "Welcome" },
            { Business.InstallerSteps.LicenseAgreement, strings.rsLicenseAgreementTitle },
            { Business.InstallerSteps.ProductLicensing, strings.rsProductLicensingTitle },
            { Business.InstallerSteps.ProductSelection, strings.rsProductSelectionTitle },
            { Business.InstallerSteps.DestinationSelection, "Destination folder" },
            { Business.InstallerSteps.Prerequisite, "Prerequisites" },
            { Business.InstallerSteps.Installation, strings.rsProductInstallationTitle },
            { Business.InstallerSteps.Uninstallation, strings.rsProductUninstallationTitle },
            { Business.InstallerSteps.Final, strings.rsFinalTitle }
        };

        public Business businessObj;
        private readonly FlowLayoutPanel stepsPanel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 190, FlowDirection = FlowDirection.TopDown, BackColor = Color.FromArgb(45, 62, 80), Padding = new Padding(10, 60, 0, 0) };
        private readonly Dictionary<Business.InstallerSteps, Label> stepLabels = new Dictionary<Business.InstallerSteps, Label>();
        private readonly Label titleLabel = new Label { Dock = DockStyle.Top, Height = 34, Font = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold), Padding = new Padding(12, 8, 0, 0) };
        private readonly Label headerLabel = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font(FontFamily.GenericSansSerif, 10), Padding = new Padding(12, 4, 0, 0) };
        private readonly Panel pagePanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
        private readonly Button backButton = new Button { Text = strings.rsBack, Width = 90 };
        private readonly Button nextButton = new Button { Text = strings.rsNext, Width = 90 };
        private readonly Button cancelButton = new Button { Text = strings.rsCancel, Width = 90 };
        private readonly Button closeButton = new Button { Text = "X", Width = 28, Height = 24, Dock = DockStyle.Right, FlatStyle = FlatStyle.Flat };

        public MainForm(Business business)
        {
            businessObj = business;
            Size = new Size(800, 520);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            MaximizeBox = false;

            // With right-to-left flow, Cancel, Next and Back are placed from the right edge, so
            // they read Back, Next, Cancel from left to right.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            buttons.Controls.AddRange(new Control[] { cancelButton, nextButton, backButton });
            var top = new Panel { Dock = DockStyle.Top, Height = 24 };
            top.Controls.Add(closeButton);
            // Docking runs from the last control added. The steps panel therefore takes the full
            // left height, then the buttons take the bottom, then the top bar, title and header
            // stack down, and the page panel fills what is left.
            Controls.Add(pagePanel);
            Controls.Add(headerLabel);
            Controls.Add(titleLabel);
            Controls.Add(top);
            Controls.Add(buttons);
            Controls.Add(stepsPanel);

            backButton.Click += (s, e) => businessObj.DoBack();
            nextButton.Click += (s, e) => businessObj.DoNext();
            // Cancel and the close button share one confirmation, and the form closes only when
            // the user answers Yes.
            cancelButton.Click += (s, e) => AskToQuit();
            closeButton.Click += (s, e) => AskToQuit();
        }

        private void AskToQuit()
        {
            if (MessageBox.Show(this, strings.rsProductSelectionCancelText, strings.rsProductSelectionCancelTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Close();
            }
        }

        public void SetVisibleSteps()
        {
            this.OnUiThread(() =>
            {
                // Clears the old labels and the map first, so calling this again rebuilds the list
                // from the current Steps.
                stepsPanel.Controls.Clear();
                stepLabels.Clear();
                foreach (var step in businessObj.Steps)
                {
                    var label = new Label { Text = StepNames[step], AutoSize = false, Width = 175, Height = 26, ForeColor = Color.White, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(22, 0, 0, 0) };
                    stepLabels[step] = label;
                    stepsPanel.Controls.Add(label);
                }
            });
        }

        /// <summary>
        /// Steps before the current one are done, the current one is in progress, the rest are to
        /// come.
        /// </summary>
        public void UpdateWizardSteps()
        {
            this.OnUiThread(() =>
            {
                // If currentStep is not in Steps, IndexOf returns -1, and every label is then
                // drawn as still to come.
                var current = businessObj.Steps.IndexOf(businessObj.currentStep);
                foreach (var pair in stepLabels)
                {
                    var index = businessObj.Steps.IndexOf(pair.Key);
                    pair.Value.Image = index < current ? Properties.Resources.event_done : index == current ? Properties.Resources.event_in_progress : Properties.Resources.event_empty;
                    // A new Font is created for each label on every update.
                    pair.Value.Font = new Font(FontFamily.GenericSansSerif, 9, index == current ? FontStyle.Bold : FontStyle.Regular);
                    pair.Value.ForeColor = index > current ? Color.Silver : Color.White;
                }
            });
        }

        /// <summary>
        /// The title also becomes the window caption.
        /// </summary>
        public void SetTitle(string title) => this.OnUiThread(() => { titleLabel.Text = title; Text = title; });
        public void SetHeader(string header) => this.OnUiThread(() => headerLabel.Text = header);
        public void SetBackVisible(bool visible) => this.OnUiThread(() => backButton.Visible = visible);
        public void SetNextText(string text) => this.OnUiThread(() => nextButton.Text = text);
        public void SetNextEnabled(bool enabled) => this.OnUiThread(() => nextButton.Enabled = enabled);
        public void SetNextVisible(bool visible) => this.OnUiThread(() => nextButton.Visible = visible);
        public void SetCancelVisible(bool visible) => this.OnUiThread(() => cancelButton.Visible = visible);
        public void SetCloseButtonEnable(bool enabled) => this.OnUiThread(() => closeButton.Enabled = enabled);

        public void SetDestinationStepName(string name)
        {
            this.OnUiThread(() =>
            {
                // Does nothing when the destination step is not among the visible steps.
                if (stepLabels.TryGetValue(Business.InstallerSteps.DestinationSelection, out var label))
                {
                    label.Text = name;
                }
            });
        }

        /// <summary>
        /// The elevation shield is a Windows button style; the button shows no shield here.
        /// </summary>
        public void TurnShieldOn(bool on)
        {
        }

        public void AddPanelControl(Control control)
        {
            this.OnUiThread(() =>
            {
                // The old controls are copied to a list before Clear so they can still be disposed
                // afterwards. A page handed in earlier must not be reused once it has been
                // replaced.
                var old = pagePanel.Controls.Cast<Control>().ToList();
                pagePanel.Controls.Clear();
                old.ForEach(c => c.Dispose());
                pagePanel.Controls.Add(control);
            });
        }
    }
}
