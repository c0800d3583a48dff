// Stand-in for the outside library LocatorCtrls: places the next message box over the middle of
// its owner form. A message box of Windows Forms under Mono is a form of its own, so the next
// form that opens while this object lives is moved to the owner's centre.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LocatorCtrls
{
    public class CenterWinDialog : IDisposable
    {
        readonly Form owner;

        public CenterWinDialog(Form _owner)
        {
            owner = _owner;
            Application.Idle += OnIdle;
        }

        void OnIdle(object sender, EventArgs e)
        {
            Form active = Form.ActiveForm;
            if (active == null || active == owner || owner == null || owner.IsDisposed)
                return;
            active.Location = new Point(owner.Left + (owner.Width - active.Width) / 2, owner.Top + (owner.Height - active.Height) / 2);
            Dispose();
        }

        public void Dispose()
        {
            Application.Idle -= OnIdle;
        }
    }
}
