/*
 * Declares a single Setup method for installer pages to implement.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace Installer.BLL
{
    public interface IQuestInstallerPage
    {
        void Setup();
    }
}
