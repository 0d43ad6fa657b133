/*
 * Parses a bundle package id into its name parts and holds the state that the wizard's pages read
 * and set for each package. The constructor splits the id on underscores and reads style,
 * architecture and language from fixed positions counted from the end, so product names may
 * themselves contain underscores. An id that does not fit this pattern keeps the whole id as both
 * its short name and product name, with Style None and an empty Architecture. The other properties
 * are mutable state set outside this class, and AddConflictType keeps ConflictList free of
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.BLL;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Installer.DAL
{
    /// <summary>
    /// One package of the bundle, built from its id. A product id reads
    /// &lt;ProductName&gt;_&lt;STYLE&gt;_&lt;ARCH&gt;_&lt;LANG&gt;_PACKAGE; any other id (the assistant) is its own
    /// short name and product name.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// None is the default, left on any id that does not parse.
        /// </summary>
        public enum PackageStyle
        {
            None,
            MSI,
            EXE
        }

        public Package(string id)
        {
            Id = id;
            ShortName = id;
            ProductName = id;
            Architecture = string.Empty;
            var parts = id.Split('_');
            // All three conditions must hold: at least five parts, the postfix at the end compared
            // case-insensitively, and a style name fourth from the end. Enum.TryParse ignores case
            // and also accepts numeric text in that slot. For Foo_Bar_MSI_x64_EN_ followed by the
            // postfix, ProductName is Foo_Bar, Style is MSI, and Architecture is x64.
            if (parts.Length >= 5 && id.EndsWith(Business.PostfixPackage, StringComparison.OrdinalIgnoreCase) &&
                Enum.TryParse(parts[parts.Length - 4], true, out PackageStyle style))
            {
                // Only the postfix text is removed, so the short name keeps the style,
                // architecture and language parts.
                ShortName = id.Substring(0, id.Length - Business.PostfixPackage.Length);
                ProductName = string.Join("_", parts.Take(parts.Length - 4));
                Style = style;
                Architecture = parts[parts.Length - 3];
                // The language code is upper-cased before comparison. An unrecognized code leaves
                // Cultures empty, and the multi-language code adds both EN and ZH.
                switch (parts[parts.Length - 2].ToUpperInvariant())
                {
                    case Business.LanguageEnglish:
                        Cultures.Add(Business.Cultures.EN);
                        break;
                    case Business.LanguageChinese:
                        Cultures.Add(Business.Cultures.ZH);
                        break;
                    case Business.LanguageMultilang:
                        Cultures.Add(Business.Cultures.EN);
                        Cultures.Add(Business.Cultures.ZH);
                        break;
                }
            }
        }

        public string Id { get; private set; }
        public string ShortName { get; private set; }
        public string ProductName { get; private set; }
        public PackageStyle Style { get; private set; }
        public string Architecture { get; private set; }
        public List<Business.Cultures> Cultures { get; } = new List<Business.Cultures>();

        public PackageState State { get; set; }
        /// <summary>
        /// 1 when the package is chosen: to install, or during uninstall to keep.
        /// </summary>
        public int Install { get; set; }
        /// <summary>
        /// Starts empty; the destination page only moves packages whose InstallDir is not empty.
        /// </summary>
        public string InstallDir { get; set; } = string.Empty;
        public string ProductCode { get; set; }
        public Version Version { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public List<string> DisplayNames { get; } = new List<string>();
        public List<ComponentPrerequistes> PrerequisiteList { get; } = new List<ComponentPrerequistes>();
        public List<ConflictType> ConflictList { get; } = new List<ConflictType>();
        public RelatedOperation Operation { get; set; }
        public List<Version> RelatedMsiVersions { get; } = new List<Version>();
        public Result RelatedMsiPackageResult { get; set; }
        public bool RemoveExisting { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A product the wizard's pages list: it has a display name and is not the installer
        /// assistant.
        /// </summary>
        public bool IsListedProduct => DisplayNames.Any() && Id != "ToadInstallerAssitant";

        /// <summary>
        /// Ignores a conflict type that is already recorded.
        /// </summary>
        public void AddConflictType(ConflictType conflictType)
        {
            if (!ConflictList.Contains(conflictType))
            {
                ConflictList.Add(conflictType);
            }
        }
    }
}
