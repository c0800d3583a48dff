/*
 * Code-behind for a control that rescales the HVAC probabilities of the current CFD project's
 * ventilation simulations so they add up to one, plus two converters that turn an enum value into
 * one of two Visibility values for XAML bindings. The normalize handler keeps only
 * VentilationSimulation entries, sums their probabilities and multiplies each one by the
 * reciprocal of the sum. Each converter compares the bound value with its configured Type and
 * works one way only.
 */
using Insight.CFD;
using Insight.Risk;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Insight.UserInterface.RiskAnalysis
{
    /// <summary>
    /// Interaction logic for InternalVentilationProbabilityManager.xaml
    /// </summary>
    public partial class InternalVentilationProbabilityManager : UserControl, INotifyPropertyChanged
    {

        #region Constructor

        public InternalVentilationProbabilityManager()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void normalizeProbabilities_Click(object sender, RoutedEventArgs e)
        {
            // With no VentilationSimulation entries there is nothing to normalize.
            if (!CFDProject.CurrentCFDProject.VentilationSimulations.Any(s => s is VentilationSimulation)) return;
            // A single simulation is set to exactly 1, even when its value is 0, which the sum
            // path below would leave unchanged.
            if (CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation).Count() == 1)
            {
                (CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation).ToList()[0] as VentilationSimulation).HVACProbability.Value = 1;
                return;
            }
            double sum = CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation).Sum(s => (s as VentilationSimulation).HVACProbability.Value);
            // A zero sum cannot be rescaled, so the values are left as they are.
            if (sum == 0) return;
            // Example: probabilities 0.2 and 0.6 sum to 0.8, so alpha is 1.25 and they become 0.25
            // and 0.75.
            double alpha = 1 / sum;
            // An alpha of exactly 1 means the sum is already one, so nothing is rewritten.
            if (alpha != 1)
            {
                CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation).ToList()
                          .ForEach(s => { (s as VentilationSimulation).HVACProbability.Value *= alpha; });
            }
        }

    }

    [ValueConversion(typeof(Insight.Risk.OptimizationAlgorithm), typeof(System.Windows.Visibility))]
    public class OptimizationTypeToVisibilityConverter : IValueConverter
    {
        private Insight.Risk.OptimizationAlgorithm type;
        /// <summary>
        /// Left unset, this is Visibility.Visible, the enum's default, so matching values show by
        /// default.
        /// </summary>
        private Visibility typeBool;
        private Visibility nonTypeBool = Visibility.Collapsed;

        public Visibility TypeBool
        {
            get { return this.typeBool; }
            set { this.typeBool = value; }
        }

        public Visibility NonTypeBool
        {
            get { return this.nonTypeBool; }
            set { this.nonTypeBool = value; }
        }

        public Insight.Risk.OptimizationAlgorithm Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so a value that is not an OptimizationAlgorithm makes
            // the cast throw.
            return (Insight.Risk.OptimizationAlgorithm)value == this.Type ? this.TypeBool : this.NonTypeBool;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target bindings are supported.
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(Insight.Risk.RiskDataType), typeof(System.Windows.Visibility))]
    public class RiskDataTypeToVisibilityConverter : IValueConverter
    {
        private RiskDataType type;
        private Visibility typeVisibility;
        /// <summary>
        /// Non-matching values are collapsed unless NonTypeVisibility is set.
        /// </summary>
        private Visibility nonTypeVisibility = Visibility.Collapsed;

        public Visibility TypeVisibility
        {
            get { return this.typeVisibility; }
            set { this.typeVisibility = value; }
        }

        public Visibility NonTypeVisibility
        {
            get { return this.nonTypeVisibility; }
            set { this.nonTypeVisibility = value; }
        }

        public RiskDataType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The same direct-cast rule applies: the bound value must be a RiskDataType.
            return (Insight.Risk.RiskDataType)value == this.Type ? this.TypeVisibility : this.NonTypeVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
