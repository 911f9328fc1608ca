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
                var createParams = base.CreateParams;
                createParams.ClassName = "SysIPAddress32";
                return createParams;
            }
        }
    }
}
