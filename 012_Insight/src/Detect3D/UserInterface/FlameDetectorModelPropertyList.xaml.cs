/*
 * Code-behind for a property-list user control that only loads its XAML layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for FlameDetectorModelPropertyList.xaml
    /// </summary>
    public partial class FlameDetectorModelPropertyList : UserControl
    {
        internal FlameDetectorModelPropertyList()
        {
            InitializeComponent();
        }
    }
}
