/*
 * Code-behind for a XAML user control; the constructor only loads its markup and is internal to
 * the assembly.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for NonTransportScalarFieldUserControl.xaml
    /// </summary>
    public partial class NonTransportScalarFieldUserControl : UserControl
    {
        internal NonTransportScalarFieldUserControl()
        {
            InitializeComponent();
        }
    }
}
