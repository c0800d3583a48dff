using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Hosts the model viewer's 3-D viewport (a Windows Forms control) in the WPF window.
    /// </summary>
    public partial class ModelViewerUserControl : UserControl
    {
        public SingleViewportWithTitle ViewportLayout { get; }

        public ModelViewerUserControl()
        {
            InitializeComponent();
            ViewportLayout = new SingleViewportWithTitle();
            LayoutRoot.Children.Add(new WindowsFormsHost { Child = ViewportLayout });
        }
    }
}
