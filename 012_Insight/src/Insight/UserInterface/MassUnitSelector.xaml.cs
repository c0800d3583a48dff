/*
 * Lets the user pick a mass unit and keeps the choice in a dependency property, so it can take
 * part in WPF binding. Each combo box selection change raises UnitChanged without details.
 * Listeners then read SelectedMassUnit.
 */
using Insight.Common.Units;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for MassUnitSelector.xaml
    /// </summary>
    public partial class MassUnitSelector : UserControl
    {

        public static readonly DependencyProperty SelectedMassUnitProperty =
            DependencyProperty.Register("SelectedMassUnit", typeof(MassUnit), typeof(MassUnitSelector), new PropertyMetadata());

        public MassUnit SelectedMassUnit
        {
            get { return (MassUnit)GetValue(SelectedMassUnitProperty); }
            set { SetValue(SelectedMassUnitProperty, value); }
        }

        public MassUnitSelector()
        {
            InitializeComponent();

            // Overrides the enum's zero value, which the empty PropertyMetadata would otherwise
            // leave, so kilograms is the starting unit.
            SelectedMassUnit = MassUnit.kg;
        }
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnitChanged?.Invoke(this, new EventArgs());
        }
        internal event EventHandler UnitChanged;
    }
}
