using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for LiquidUC.xaml
    /// </summary>
    public partial class LiquidUC : UserControl
    {
        /// <summary>
        /// Defaults to true with no change or coerce callback; the field is internal, so code
        /// outside this assembly reaches it only through ShowFormula.
        /// </summary>
        internal static readonly DependencyProperty ShowFormulaProperty = DependencyProperty.Register("ShowFormula", typeof(bool), typeof(LiquidUC), new PropertyMetadata(true, null, null));

        /// <summary>
        /// Toggles the display of the chemical formula for the liquid. The default is true.
        /// </summary>
        public bool ShowFormula
        {
            get { return (bool)GetValue(ShowFormulaProperty); }
            set { SetValue(ShowFormulaProperty, value); }
        }

        /// <summary>
        /// Creates a new <see cref="LiquidUC"/>
        /// </summary>
        public LiquidUC()
        {
            InitializeComponent();
        }
    }
}
