using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Installer.BLL;
using Installer.DAL;
using Installer.Resources;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Installer.UIL
{
    /// <summary>
    /// The detected packages with a check box each: those that can be installed, or in uninstall
    /// and modify mode those present. A row comes checked as the user last left it, else when its
    /// product is named on the command line.
    /// </summary>
    public class ProductSelection : UserControl
    {
        private readonly Business business;
        private readonly CheckedListBox grid = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        private readonly List<Package> rows = new List<Package>();
        private int selectedRow;

        public ProductSelection(Business business, string directory)
        {
            this.business = business;
            Controls.Add(grid);
        }

        private bool RemovalMode => business.Command.Action == LaunchAction.Uninstall || business.Command.Action == LaunchAction.Modify;

        public void AddPackages()
        {
            business.mainForm.OnUiThread(() =>
            {
                rows.Clear();
                grid.Items.Clear();
                foreach (var package in business.Packages.Where(p => p.IsListedProduct))
                {
                    if (RemovalMode && package.State != PackageState.Present)
                    {
                        continue;
                    }

                    rows.Add(package);
                    var state = package.State == PackageState.Present ? " (" + strings.rsProductStatusInstalled + ")" : string.Empty;
                    var check = business.Selections.TryGetValue(package.Id, out var selected) ? selected : ProductsHelper.ProductNamesFromArguments.Contains(package.ProductName.ToUpperInvariant());
                    grid.Items.Add(package.DisplayNames[0] + state, check);
                }

                if (selectedRow < grid.Items.Count)
                {
                    grid.SelectedIndex = selectedRow;
                }
            });
        }

        public int SelectedRow
        {
            get => grid.SelectedIndex < 0 ? selectedRow : grid.SelectedIndex;
            set => selectedRow = value;
        }

        public int SelectedCount => grid.CheckedIndices.Count;

        public bool AllProductsSelected => GridHasProducts && SelectedCount == grid.Items.Count;

        public bool GridHasProducts => grid.Items.Count > 0;

        /// <summary>
        /// Install marks the checked packages for install. Uninstall and modify keep the
        /// unchecked ones (Install = 1) and remove the checked ones. The checks are kept in
        /// Selections for when the page is shown again.
        /// </summary>
        public void DoSelection()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                var check = grid.GetItemChecked(i);
                business.Selections[rows[i].Id] = check;
                rows[i].Install = (RemovalMode ? !check : check) ? 1 : 0;
            }
        }
    }
}
