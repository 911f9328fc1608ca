using System.Windows.Forms;

namespace SelvaTro.Controls
{
    internal class IPTextBox : TextBox
    {
        public IPTextBox()
        {
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var prams = base.CreateParams;
                prams.ClassName = "SysIPAddress32";
                return prams;
            }
        }
    }
}
