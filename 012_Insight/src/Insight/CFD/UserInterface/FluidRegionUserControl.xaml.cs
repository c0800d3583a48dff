/*
 * WPF user control code-behind that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for FluidRegionUserControl.xaml
    /// </summary>
    public partial class FluidRegionUserControl : UserControl
    {
        /// <summary>
        /// Internal, so only code in this assembly can construct the control.
        /// </summary>
        internal FluidRegionUserControl()
        {
            InitializeComponent();
        }
    }
}
