/*
 * Form base class whose window is created with one extra class style bit set.
 */
using System.Windows.Forms;

namespace Installer.UIL
{
    public class ShadowedForm : System.Windows.Forms.Form
    {

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams p = base.CreateParams;
                // OR keeps every inherited class style bit while adding this one.
                p.ClassStyle |= 0x20000;
                return p;

            }
        }

    }
}
