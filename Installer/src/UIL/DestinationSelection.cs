/*
 * Wizard page for choosing the root folder under which each selected package keeps its own folder.
 * The constructor pre-fills the box with the given directory, or else with the parent of the first
 * selected package's InstallDir. Reading HaveValidDestinationFolder is what commits the choice: it
 * validates and creates the folder, stores it in rootdirectory, and rewrites the InstallDir of
 * every selected package.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Installer.BLL;
using Installer.Resources;

namespace Installer.UIL
{
    /// <summary>
    /// The root folder under which each selected package gets its own folder.
    /// </summary>
    public class DestinationSelection : UserControl
    {
        private readonly Business business;
        private readonly TextBox folderBox = new TextBox { Dock = DockStyle.Top };
        private readonly Label errorLabel = new Label { Dock = DockStyle.Top, Height = 40, ForeColor = System.Drawing.Color.DarkRed };
        public string rootdirectory;

        public DestinationSelection(Business business, string directory)
        {
            this.business = business;
            // Only packages chosen for install and with an InstallDir are considered, both here
            // and when folders are moved.
            var selected = business.Packages.FirstOrDefault(p => p.Install == 1 && !string.IsNullOrEmpty(p.InstallDir));
            // Only a null directory triggers the fallback; an empty string is kept. Trailing
            // separators are trimmed so GetDirectoryName returns the parent: C:\Apps\Prod\ gives
            // C:\Apps.
            rootdirectory = directory ?? (selected != null ? Path.GetDirectoryName(selected.InstallDir.TrimEnd('/', '\\')) : string.Empty);
            folderBox.Text = rootdirectory;
            var browse = new Button { Text = "Browse...", Dock = DockStyle.Top, Width = 90 };
            browse.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = folderBox.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        folderBox.Text = dialog.SelectedPath;
                    }
                }
            };
            // Controls docked Top are laid out from the last one added, so top to bottom they show
            // as caption, text box, Browse and then the error label.
            Controls.Add(errorLabel);
            Controls.Add(browse);
            Controls.Add(folderBox);
            Controls.Add(new Label { Dock = DockStyle.Top, Text = strings.rsProductSelectionRootDir, Height = 22 });
        }

        public string Directory
        {
            get => folderBox.Text;
            set => folderBox.Text = value;
        }

        /// <summary>
        /// The folder must be a full path that can be created. Each selected package's InstallDir
        /// then moves under it, keeping its own folder name.
        /// </summary>
        public bool HaveValidDestinationFolder
        {
            get
            {
                // The trimmed text is stored even when it then fails validation.
                rootdirectory = folderBox.Text.Trim();
                try
                {
                    // Relative paths and paths that name an existing file are turned into an
                    // IOException, so they land in the same catch as CreateDirectory failures.
                    if (!Path.IsPathRooted(rootdirectory) || File.Exists(rootdirectory))
                    {
                        throw new IOException();
                    }

                    // Creates any missing parent folders and does nothing if the folder already
                    // exists.
                    System.IO.Directory.CreateDirectory(rootdirectory);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    // Only the four listed exception kinds are caught and shown as invalid input;
                    // any other exception propagates to the caller.
                    errorLabel.Text = strings.rsInvalidInput;
                    return false;
                }

                errorLabel.Text = string.Empty;
                // Each folder keeps its last segment: with root D:\Tools, C:\Apps\Prod\ becomes
                // D:\Tools\Prod. Reading the property again therefore moves folders without
                // nesting them.
                foreach (var package in business.Packages.Where(p => p.Install == 1 && !string.IsNullOrEmpty(p.InstallDir)))
                {
                    package.InstallDir = Path.Combine(rootdirectory, Path.GetFileName(package.InstallDir.TrimEnd('/', '\\')));
                }

                return true;
            }
        }
    }
}
