/*
 * User control whose SelectedConcentrationUnit dependency property holds the chosen gas
 * concentration unit, starting at percentLEL, and whose selection-changed handler raises the
 * internal UnitChanged event.
 */
using Insight.Common;
using Insight.Common.Units;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public partial class ConcentrationLengthUnitSelector : UserControl
    {
        /// <summary>
        /// A dependency property, so it can be the source or target of WPF bindings.
        /// </summary>
        public static readonly DependencyProperty SelectedConcentrationUnitProperty = DependencyProperty.Register("SelectedConcentrationUnit",
            typeof(GasConcentrationUnit), typeof(ConcentrationLengthUnitSelector));

        public GasConcentrationUnit SelectedConcentrationUnit
        {
            get { return (GasConcentrationUnit)GetValue(SelectedConcentrationUnitProperty); }
            set { SetValue(SelectedConcentrationUnitProperty, value); }
        }

        public ConcentrationLengthUnitSelector()
        {
            this.InitializeComponent();
            SelectedConcentrationUnit = GasConcentrationUnit.percentLEL;

        }

        /// <summary>
        /// UnitChanged carries empty EventArgs, so listeners read SelectedConcentrationUnit for the
        /// unit; nothing is raised without a handler.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UnitChanged != null)
                UnitChanged(this, new EventArgs());
        }

        internal event EventHandler UnitChanged;
    }
}
