/*
 * A composite control that edits a VolumeFraction as a number in a NumericTextBoxFloat plus a unit
 * selector. An incoming VolumeFraction fills the number box and the selector. Edits to either
 * child rebuild the VolumeFraction from the shown number, converted to the standard unit, in the
 * selected unit, and assign the new instance back to the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Insight.Common;
using Insight.Common.Units;
using devDept.Geometry;
using devDept.Eyeshot;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for VolumeFractionTextBox.xaml
    /// </summary>
    public partial class VolumeFractionTextBox : UserControl
    {
        /// <summary>
        /// Changes fire OnVolumeFractionChanged only when a new instance is assigned, which every
        /// handler below does.
        /// </summary>
        public static readonly DependencyProperty VolumeFractionProperty =
            DependencyProperty.Register("VolumeFraction", typeof(VolumeFraction), typeof(VolumeFractionTextBox),
            new PropertyMetadata(OnVolumeFractionChanged));
        internal VolumeFraction VolumeFraction
        {
            get { return (VolumeFraction)GetValue(VolumeFractionProperty); }
            set { SetValue(VolumeFractionProperty, value); }
        }

        internal VolumeFractionTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null is ignored. DisplayValue is cast to float to fit the number box, so precision
        /// beyond float is lost in the display.
        /// </summary>
        private static void OnVolumeFractionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VolumeFractionTextBox tb = sender as VolumeFractionTextBox;
            VolumeFraction p = e.NewValue as VolumeFraction;
            if (p != null)
            {
                tb.nTextBoxXCoord.Value = (float)p.DisplayValue;
                tb.unitSelector.SelectedVolumeFractionUnit = p.Unit;
            }
        }

        /// <summary>
        /// Creates a VolumeFraction from the current number and unit when none exists, since
        /// renewSelectedPoint reads VolumeFraction.Unit.
        /// </summary>
        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (VolumeFraction == null)
                VolumeFraction = new VolumeFraction(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedVolumeFractionUnit), unitSelector.SelectedVolumeFractionUnit);
            renewSelectedPoint();
        }

        /// <summary>
        /// Keeps the number shown and reads it in the newly chosen unit before storing it converted
        /// to standard.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {

            if (VolumeFraction == null)
                VolumeFraction = new VolumeFraction(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedVolumeFractionUnit), unitSelector.SelectedVolumeFractionUnit);
            VolumeFraction.Unit = unitSelector.SelectedVolumeFractionUnit;
            renewSelectedPoint();
        }

        /// <summary>
        /// Converts the shown number from VolumeFraction.Unit to the standard unit and stores it as
        /// a new instance.
        /// </summary>
        private void renewSelectedPoint()
        {
            VolumeFraction = new VolumeFraction(Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, VolumeFraction.Unit), VolumeFraction.Unit);
        }
    }
}
