/*
 * Holds the chosen unit in a dependency property so XAML can bind it, and turns the combo box's
 * SelectionChanged into the plain UnitChanged event.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Picks a PressureUnit for PressureTextBox; raises UnitChanged on every selection change.
    /// </summary>
    public partial class PressureUnitSelector : UserControl
    {
        /// <summary>
        /// Registered without metadata, so no property-changed callback runs; listeners learn of a
        /// new choice only through UnitChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedPressureUnitProperty = DependencyProperty.Register(
            "SelectedPressureUnit", typeof(PressureUnit), typeof(PressureUnitSelector));

        /// <summary>
        /// The event carries no unit, so a handler reads SelectedPressureUnit itself.
        /// </summary>
        internal event EventHandler UnitChanged;

        public PressureUnit SelectedPressureUnit
        {
            get { return (PressureUnit)GetValue(SelectedPressureUnitProperty); }
            set { SetValue(SelectedPressureUnitProperty, value); }
        }

        public PressureUnitSelector()
        {
            InitializeComponent();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional call skips raising when nothing has subscribed.
            UnitChanged?.Invoke(this, new EventArgs());
        }
    }
}
