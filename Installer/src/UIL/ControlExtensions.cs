using System;
using System.Windows.Forms;

namespace Installer.UIL
{
    public static class ControlExtensions
    {
        /// <summary>
        /// The engine raises its callbacks on its own thread; controls are changed on the thread
        /// that created them.
        /// </summary>
        public static void OnUiThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
