/*
 * Simple data holders for an installer's architecture, name and multi-language flag, and for the
 * chosen culture.
 */
using Installer.BLL;

namespace Installer.DAL
{
    public class InstallerDetails
    {
        public Business.Architecture Architecture { get; set; }
        public string Name { get; set; }
        public bool IsMultilang { get; set; }
    }

    public class InstallerSettings
    {
        public Business.Cultures Culture { get; set; }
    }
}
