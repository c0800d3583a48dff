/*
 * Edits a Mass as a number in nTextBoxXCoord plus a unit in unitSelector. Writing Mass from
 * outside fills both children. Changing either child rebuilds Mass from the box's number,
 * converted to standard in the current unit, and assigns it. That assignment runs OnMassChanged,
 * which writes the values back into the children.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    public partial class MassTextBox : UserControl
    {
        // Dependency properties
        public static readonly DependencyProperty MassProperty = DependencyProperty.Register(
           "Mass", 
           typeof(Mass), 
           typeof(MassTextBox),
           new PropertyMetadata(OnMassChanged));

        // Properties
        public Mass Mass
        {
            get { return (Mass)GetValue(MassProperty); }
            set { SetValue(MassProperty, value); }
        }

        // Constructors
        internal MassTextBox()
        {
            InitializeComponent();
        }

        // Event handlers
        private static void OnMassChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null Mass is ignored, so the box keeps whatever number it last showed.
            MassTextBox uc = sender as MassTextBox;
            Mass mass = e.NewValue as Mass;
            if (mass != null)
            {
                uc.nTextBoxXCoord.Value = mass.DisplayValue;
                uc.unitSelector.SelectedMassUnit = mass.Unit;
            }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Makes sure Mass exists before renewSelectedMass dereferences its Unit.
            if (this.Mass == null)
            {
                this.Mass = new Mass(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedMassUnit), this.unitSelector.SelectedMassUnit, 3);
            }
            this.renewSelectedMass();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (this.Mass == null)
            {
                this.Mass = new Mass(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.unitSelector.SelectedMassUnit), this.unitSelector.SelectedMassUnit, 3);
            }
            // Changes the current Mass's unit first so the rebuild below picks it up. The box's
            // number is kept and read in the new unit.
            this.Mass.Unit = this.unitSelector.SelectedMassUnit;
            this.renewSelectedMass();
        }

        private void renewSelectedMass()
        {
            // Assigning Mass runs OnMassChanged, which writes DisplayValue and Unit back into the
            // children.
            this.Mass = new Mass(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, this.Mass.Unit), this.Mass.Unit, 3);
        }
    }
}
