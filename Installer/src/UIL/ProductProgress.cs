/*
 * Shows install or removal progress as labels and two bars. Each one-line method hands its change
 * to the main form's OnUiThread rather than touching a control directly. ProductUninstallation
 * reuses the same layout, relabels the total bar and replaces the step texts.
 */
using System.Windows.Forms;
using Installer.BLL;
using Installer.Resources;

namespace Installer.UIL
{
    /// <summary>
    /// Product name, "n of m" text and progress bars for the engine's apply. The engine calls
    /// these from its own thread; they run on the main form's thread, through the form.
    /// </summary>
    public class ProductInstallation : UserControl
    {
        protected readonly Business business;
        protected readonly Label productLabel = new Label { Dock = DockStyle.Top, Height = 26 };
        protected readonly Label stepLabel = new Label { Dock = DockStyle.Top, Height = 26 };
        protected readonly ProgressBar firstBar = new ProgressBar { Dock = DockStyle.Top };
        protected readonly ProgressBar overallBar = new ProgressBar { Dock = DockStyle.Top };
        protected readonly Label totalLabel = new Label { Dock = DockStyle.Top, Height = 20, Text = strings.rsProductInstallationTotalProgress };

        public ProductInstallation(Business business)
        {
            this.business = business;
            // Top-docked controls added later sit higher. Reading down, the page shows the product
            // label, step label, first bar, total label and then the overall bar; changing the add
            // order reorders them.
            Controls.Add(overallBar);
            Controls.Add(totalLabel);
            Controls.Add(firstBar);
            Controls.Add(stepLabel);
            Controls.Add(productLabel);
        }

        public void SetProductName(string name) => business.mainForm.OnUiThread(() => productLabel.Text = name);
        public void ShowProduct(bool visible) => business.mainForm.OnUiThread(() => productLabel.Visible = visible);
        public void ShowRestorePointText() => business.mainForm.OnUiThread(() => stepLabel.Text = strings.rsCreatingRestorePoint);
        /// <summary>
        /// ProgressBar.Value throws outside its 0 to 100 range, so these setters rely on callers
        /// passing a percentage in range.
        /// </summary>
        public void SetOverallAquireProgress(int percentage) => business.mainForm.OnUiThread(() => firstBar.Value = percentage);
        public void SetOverallExecuteProgress(int percentage) => business.mainForm.OnUiThread(() => overallBar.Value = percentage);

        public void ShowCacheAcquireBegin(string payloadId, int current, int count) =>
            business.mainForm.OnUiThread(() => stepLabel.Text = string.Format(strings.rsProductInstallationDownloadingXofY, current, count));

        /// <summary>
        /// The bar jumps to 100 whatever the payload, current or count.
        /// </summary>
        public void ShowCacheAcquireComplete(string payloadId, int current, int count) => business.mainForm.OnUiThread(() => firstBar.Value = 100);

        public void ShowExecutePackageBegin(string packageId, int current, int count) =>
            business.mainForm.OnUiThread(() => stepLabel.Text = string.Format(strings.rsProductInstallationInstallingXofY, current, count));

        /// <summary>
        /// This is an integer share of finished packages. Current 1 of count 3 gives 33, and 3 of 3
        /// gives 100. A current above count is capped at 100, and count 0 gives 100 instead of
        /// dividing by zero.
        /// </summary>
        public void ShowExecutePackageComplete(string packageId, int current, int count) =>
            business.mainForm.OnUiThread(() => overallBar.Value = count == 0 ? 100 : System.Math.Min(100, 100 * current / count));

        public void ShowApplyComplete() => business.mainForm.OnUiThread(() => { stepLabel.Text = strings.rsProductInstallationDone; overallBar.Value = 100; });
    }

    /// <summary>
    /// The removal page: the first bar shows the running package's progress.
    /// </summary>
    public class ProductUninstallation : ProductInstallation
    {
        public ProductUninstallation(Business business) : base(business)
        {
            totalLabel.Text = strings.rsProductRemovalTotalProgress;
        }

        public void SetPayloadExecuteProgress(int percentage) => business.mainForm.OnUiThread(() => firstBar.Value = percentage);
        /// <summary>
        /// This goes through the base setter, so the overall bar reaches 100 in one step on the UI
        /// thread.
        /// </summary>
        public void SetOverallExecuteProgressFastTo100() => SetOverallExecuteProgress(100);
        public void SetUninstallProgress(string text) => business.mainForm.OnUiThread(() => stepLabel.Text = text);

        /// <summary>
        /// These methods hide the base ones rather than override them, so a caller holding the page
        /// as ProductInstallation gets the install texts instead.
        /// </summary>
        public new void ShowExecutePackageBegin(string packageId, int current, int count) =>
            business.mainForm.OnUiThread(() => stepLabel.Text = string.Format(strings.rsProductUninstallationInstallingXofY, current, count));

        /// <summary>
        /// Unlike the base version, only the step text changes; the overall bar keeps its last
        /// value.
        /// </summary>
        public new void ShowApplyComplete() => business.mainForm.OnUiThread(() => stepLabel.Text = strings.rsProductUninstallationDone);
    }
}
