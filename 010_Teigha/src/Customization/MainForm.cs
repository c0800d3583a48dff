/*
 * An empty Windows Forms form; RibbonPanelPreview.PreviewInit takes one as the preview's parent
 * form.
 */
using System.Windows.Forms;


namespace Teigha.Customization
{
    public class MainForm : Form
    {
        public MainForm()
        {
        }
    }
}
