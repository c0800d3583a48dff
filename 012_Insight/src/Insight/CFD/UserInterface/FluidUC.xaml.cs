/*
 * WPF user control with one dependency property, ShowFormula, which defaults to true; its content
 * comes from the XAML loaded in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for FluidUC.xaml
    /// </summary>
    public partial class FluidUC : UserControl
    {
        internal static readonly DependencyProperty ShowFormulaProperty =
           DependencyProperty.Register("ShowFormula", typeof(bool), typeof(FluidUC),
           new PropertyMetadata(true));

        /// <summary>
        /// WPF bindings and styles call SetValue directly and skip this wrapper, so it must only
        /// call GetValue and SetValue.
        /// </summary>
        public bool ShowFormula
        {
            get { return (bool)GetValue(ShowFormulaProperty); }
            set { SetValue(ShowFormulaProperty, value); }
        }

        public FluidUC()
        {
            InitializeComponent();
        }
    }
}
