/*
 * Lets the user pick a TimeUnit, starting at seconds, and raises UnitChanged on each combo box
 * selection change. Listeners read SelectedTimeUnit themselves, since the event carries no unit.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class TimeUnitSelector : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty SelectedTimeUnitProperty = DependencyProperty.Register(
            "SelectedTimeUnit",
            typeof(TimeUnit),
            typeof(TimeUnitSelector));
        internal event EventHandler UnitChanged;

        // Properties
        public TimeUnit SelectedTimeUnit
        {
            get { return (TimeUnit)GetValue(SelectedTimeUnitProperty); }
            set { SetValue(SelectedTimeUnitProperty, value); }
        }

        // Constructors
        public TimeUnitSelector()
        {
            InitializeComponent();
            this.SelectedTimeUnit = TimeUnit.seconds;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check lets selection changes that happen before anyone subscribes pass
            // silently.
            UnitChanged?.Invoke(this, new EventArgs());
        }
    }
}
