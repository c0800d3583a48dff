/*
 * Edits a Speed as a number in nTextBoxXCoord and a VelocityUnit in unitSelector, keeping both in
 * step with the Speed dependency property in both directions. Outside writes fill the children. A
 * child edit rebuilds Speed from the box's number in the current unit and assigns it, which runs
 * OnSpeedChanged again. Every Speed built here passes 2 as its last constructor argument.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class SpeedTextBox : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register(
           "Speed",
           typeof(Speed),
           typeof(SpeedTextBox),
           new PropertyMetadata(OnSpeedChanged));

        /// <summary>
        /// A single default Style object is shared by every instance that doesn't set its own.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle",
            typeof(Style),
            typeof(SpeedTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));

        // Properties
        public Speed Speed
        {
            get { return (Speed)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        // Constructors
        internal SpeedTextBox()
        {
            InitializeComponent();
        }

        // Event handlers
        private static void OnSpeedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new Speed leaves the children untouched. Otherwise the box shows its
            // DisplayValue and the selector follows its unit.
            SpeedTextBox uc = sender as SpeedTextBox;
            Speed time = e.NewValue as Speed;
            if (time != null)
            {
                uc.nTextBoxXCoord.Value = time.DisplayValue;
                uc.unitSelector.SelectedVelocityUnit = time.Unit;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // renewSelectedSpeed needs an existing Speed to read the unit from, so a null one is
            // first built from the selector's unit.
            if (this.Speed == null)
            {
                this.Speed = new Speed(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedVelocityUnit), this.unitSelector.SelectedVelocityUnit, 2);
            }
            this.renewSelectedSpeed();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (this.Speed == null)
            {
                this.Speed = new Speed(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedVelocityUnit), this.unitSelector.SelectedVelocityUnit, 2);
            }
            // Switching units keeps the box's number and reinterprets it. With 10 in the box, the
            // rebuild converts 10 of the newly chosen unit to standard.
            this.Speed.Unit = this.unitSelector.SelectedVelocityUnit;
            this.renewSelectedSpeed();
        }

        // Methods
        private void renewSelectedSpeed()
        {
            this.Speed = new Speed(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.Speed.Unit), this.Speed.Unit, 2);
        }
    }
}
