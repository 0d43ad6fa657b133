/*
 * Builds the checks for the packages marked for install and shows them in a two-column list, one
 * status icon per row. AllPrerequisites stays null until Setup runs, so AllPrerequisitePassed is
 * false before then. Setup collects an administrator check first. Then, for each package, it adds
 * a header row, one row per prerequisite judged by Evaluate, and one Error row per conflict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Installer.BLL;
using Installer.Resources;

namespace Installer.UIL
{
    /// <summary>
    /// Checks each selected package's prerequisites (its PrerequisiteList and the prerequisites
    /// its tags name) through Business's Check methods, its conflicts, and administrator rights.
    /// An error blocks the install; a warning does not.
    /// </summary>
    public class PrerequisiteChecks : UserControl, IQuestInstallerPage
    {
        public enum CheckResult
        {
            Passed,
            Warning,
            Error
        }

        public class Check
        {
            public string Name { get; set; }
            public CheckResult Result { get; set; }
        }

        private readonly Business business;
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None, SmallImageList = new ImageList() };

        public PrerequisiteChecks(Business business, string directory)
        {
            this.business = business;
            list.Columns.Add(string.Empty, 420);
            list.Columns.Add(string.Empty, 100);
            // The images are added in enum order, so image indices 0, 1 and 2 match the int values
            // of Passed, Warning and Error that Setup casts. Reordering either side shows the
            // wrong icon.
            list.SmallImageList.Images.Add(Properties.Resources.check_ok);
            list.SmallImageList.Images.Add(Properties.Resources.status_warning);
            list.SmallImageList.Images.Add(Properties.Resources.check_fail);
            Controls.Add(list);
        }

        public List<Check> AllPrerequisites { get; private set; }

        /// <summary>
        /// After Setup, rows Passed, Warning and Passed give true, while a single Error row
        /// anywhere gives false.
        /// </summary>
        public bool AllPrerequisitePassed => AllPrerequisites != null && AllPrerequisites.All(c => c.Result != CheckResult.Error);

        public void Setup()
        {
            var checks = new List<Check>
            {
                business.IsAdmin()
                    ? new Check { Name = "Administrator rights", Result = CheckResult.Passed }
                    : new Check { Name = strings.rsPrerequisiteFailedNotRunningAsAdmin, Result = CheckResult.Error }
            };
            // A package whose Install is not 1 adds no rows at all, including none for its
            // conflicts.
            foreach (var package in business.Packages.Where(p => p.Install == 1 && p.IsListedProduct))
            {
                // Tags are trimmed and parsed as enum names, and a tag that is no name becomes
                // None and is dropped. Distinct keeps one row for a prerequisite named in both the
                // list and a tag. For example, tags " MicrosoftDotNetFramework471 " and "beta" add
                // one row and none.
                var prerequisites = package.PrerequisiteList.Concat(package.Tags
                    .Select(t => Enum.TryParse(t.Trim(), out ComponentPrerequistes p) ? p : ComponentPrerequistes.None))
                    .Where(p => p != ComponentPrerequistes.None).Distinct();
                // The package's own row is always Passed; its prerequisite and conflict rows carry
                // the same display name as a prefix.
                checks.Add(new Check { Name = package.DisplayNames[0], Result = CheckResult.Passed });
                checks.AddRange(prerequisites.Select(p => new Check { Name = package.DisplayNames[0] + ": " + p, Result = Evaluate(p, package.Architecture) }));
                checks.AddRange(package.ConflictList.Select(c => new Check { Name = package.DisplayNames[0] + ": " + c, Result = CheckResult.Error }));
            }

            AllPrerequisites = checks;
            list.Items.Clear();
            foreach (var check in checks)
            {
                var text = check.Result == CheckResult.Passed ? strings.rsPrerequisitePassed : check.Result == CheckResult.Warning ? strings.rsPrerequisiteFailedWithWarning : strings.rsPrerequisiteFailedWithError;
                list.Items.Add(new ListViewItem(new[] { check.Name, text }, (int)check.Result));
            }
        }

        /// <summary>
        /// The Oracle clients have no check here: they are reported as a warning.
        /// </summary>
        private CheckResult Evaluate(ComponentPrerequistes prerequisite, string architecture)
        {
            switch (prerequisite)
            {
                case ComponentPrerequistes.MicrosoftDotNetFramework471:
                    return business.CheckDotNetFramework471Component() ? CheckResult.Passed : CheckResult.Error;
                case ComponentPrerequistes.MicrosoftVisualCRedistributable2015:
                    return business.CheckVSRedist2015Component(architecture) ? CheckResult.Passed : CheckResult.Error;
                case ComponentPrerequistes.MicrosoftVisualCRedistributable2017:
                    return business.CheckVSRedist2017Component(architecture) ? CheckResult.Passed : CheckResult.Error;
                case ComponentPrerequistes.UniversalCRuntimeBaseDll:
                    return business.CheckUniversalCRuntimeDLL(architecture) ? CheckResult.Passed : CheckResult.Error;
                // Any prerequisite without its own case, None included, gives a Warning row, which
                // shows but leaves AllPrerequisitePassed true.
                default:
                    return CheckResult.Warning;
            }
        }
    }
}
