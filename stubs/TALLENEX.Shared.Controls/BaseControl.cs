// Stand-in for the outside TALLENEX shared library: the base user control of its controls.
using System.Windows.Forms;

namespace TALLENEX.Shared.Controls.BaseControls
{
    public class BaseControl : UserControl
    {
    }
}
