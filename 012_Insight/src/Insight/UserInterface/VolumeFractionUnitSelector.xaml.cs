/*
 * Exposes the chosen volume-fraction unit as a dependency property for XAML binding and relays
 * each combo-box selection change as UnitChanged.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Picks a VolumeFractionUnit for VolumeFractionTextBox; raises UnitChanged on every selection change.
    /// </summary>
    public partial class VolumeFractionUnitSelector : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so setting it runs no callback; listeners rely on
        /// UnitChanged to hear of a change.
        /// </summary>
        public static readonly DependencyProperty SelectedVolumeFractionUnitProperty = DependencyProperty.Register(
            "SelectedVolumeFractionUnit", typeof(VolumeFractionUnit), typeof(VolumeFractionUnitSelector));

        /// <summary>
        /// The arguments are empty, so a handler reads SelectedVolumeFractionUnit for the new unit.
        /// </summary>
        internal event EventHandler UnitChanged;

        public VolumeFractionUnit SelectedVolumeFractionUnit
        {
            get { return (VolumeFractionUnit)GetValue(SelectedVolumeFractionUnitProperty); }
            set { SetValue(SelectedVolumeFractionUnitProperty, value); }
        }

        public VolumeFractionUnitSelector()
        {
            InitializeComponent();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When no handler is attached, the null-conditional call does nothing.
            UnitChanged?.Invoke(this, new EventArgs());
        }
    }
}
