/*
 * Edits a Time as a number in nTextBoxXCoord and a unit in unitSelector, keeping both in step with
 * the Time dependency property in both directions. Writing Time from outside fills the children,
 * and writing null sets the box to zero. A child edit creates the first Time from the selector's
 * unit when there is none. Otherwise it rebuilds the existing Time from the box's number in the
 * current unit.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class TimeTextBox : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
           "Time",
           typeof(Time),
           typeof(TimeTextBox),
           new PropertyMetadata(OnTimeChanged));

        /// <summary>
        /// A single default Style object is shared by every instance that doesn't set its own.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle",
            typeof(Style),
            typeof(TimeTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));

        // Properties
        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        public Time Time
        {
            get { return (Time)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        // Constructors
        internal TimeTextBox()
        {
            InitializeComponent();
        }

        // Event handlers
        private static void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeTextBox uc = sender as TimeTextBox;
            Time time = e.NewValue as Time;
            if (time != null)
            {
                uc.nTextBoxXCoord.Value = time.DisplayValue;
                uc.unitSelector.SelectedTimeUnit = time.Unit;
            }
            else
            {
                // If this write raises the box's ValueChanged handler, Time is still null there,
                // so it becomes a zero Time in the selected unit.
                uc.nTextBoxXCoord.Value = 0;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Time == null)
            {
                // Built directly from the selector's unit. No rebuild follows, since the new Time
                // already holds the box's number.
                this.Time = new Time(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedTimeUnit), this.unitSelector.SelectedTimeUnit, 2);
            }
            else
            {
                this.renewSelectedTime();
            }
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (this.Time == null)
            {
                this.Time = new Time(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedTimeUnit), this.unitSelector.SelectedTimeUnit, 2);
            }
            else
            {
                // For an existing Time, the unit is swapped and the box's unchanged number is read
                // again in that unit, so 30 stays 30 but of the new unit.
                this.Time.Unit = this.unitSelector.SelectedTimeUnit;
                this.renewSelectedTime();
            }
        }

        // Methods
        private void renewSelectedTime()
        {
            this.Time = new Time(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.Time.Unit), this.Time.Unit, 2);
        }
    }
}
