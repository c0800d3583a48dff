using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for TransportEquationUserControl.xaml
    /// </summary>
    public partial class TransportEquationUserControl : UserControl
    {
        /// <summary>
        /// Only code in this assembly can construct this control.
        /// </summary>
        internal TransportEquationUserControl() { InitializeComponent(); }
    }
}
