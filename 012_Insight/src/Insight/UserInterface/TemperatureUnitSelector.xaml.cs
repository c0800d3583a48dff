/*
 * Keeps the chosen temperature unit in a bindable dependency property and reports each combo-box
 * selection change through UnitChanged.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Picks a TemperatureUnit for TemperatureTextBox; raises UnitChanged on every selection change.
    /// </summary>
    public partial class TemperatureUnitSelector : UserControl
    {
        /// <summary>
        /// No metadata or change callback is registered; a new value is signalled only by the
        /// UnitChanged event.
        /// </summary>
        public static readonly DependencyProperty SelectedTemperatureUnitProperty = DependencyProperty.Register(
            "SelectedTemperatureUnit", typeof(TemperatureUnit), typeof(TemperatureUnitSelector));

        /// <summary>
        /// Sends empty event arguments, so subscribers must read SelectedTemperatureUnit to learn
        /// the unit.
        /// </summary>
        internal event EventHandler UnitChanged;

        public TemperatureUnit SelectedTemperatureUnit
        {
            get { return (TemperatureUnit)GetValue(SelectedTemperatureUnitProperty); }
            set { SetValue(SelectedTemperatureUnitProperty, value); }
        }

        public TemperatureUnitSelector()
        {
            InitializeComponent();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is raised while the event has no subscribers.
            UnitChanged?.Invoke(this, new EventArgs());
        }
    }
}
