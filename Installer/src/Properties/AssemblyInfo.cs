using Installer.BLL;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Lets the Burn host find the bootstrapper application class.
[assembly: BootstrapperApplication(typeof(Business))]
