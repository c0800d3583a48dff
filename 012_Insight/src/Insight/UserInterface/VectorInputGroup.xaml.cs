/*
 * User control that edits a 3D length vector through three numeric boxes, a unit selector and a
 * pick tool. SelectedVector is the shared value. When it changes, its display coordinates and unit
 * are pushed into the boxes and the selector. When a box or the unit changes, a new vector is
 * built from the box values in the chosen unit. A completed pick sets the vector to the end point
 * minus the start point in the current unit, and PickToolStart and PickToolComplete pass on the
 * tool's start and finish.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using devDept.Geometry;

using Insight.Common.Units;
using Insight.Maths;
using Insight.Common;

namespace Insight.UserInterface
{
    public partial class VectorInputGroup : UserControl
    {
        public event EventHandler PickToolStart;
        public event EventHandler PickToolComplete;

        public static readonly DependencyProperty SelectedVectorProperty = DependencyProperty.Register(
            "SelectedVector", typeof(LengthVector3D), typeof(VectorInputGroup),
            new PropertyMetadata(OnSelectedVectorChanged));

        public VectorInputGroup()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Skipped in the designer, where the property stays null.
                SelectedVector = new LengthVector3D();
            }
        }

        private static void OnSelectedVectorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            VectorInputGroup instance = sender as VectorInputGroup;
            LengthVector3D vector = e.NewValue as LengthVector3D;
            // A null new value leaves the boxes and the selector as they were.
            if (vector != null)
            {
                instance.nTextBoxXCoord.Value = vector.DisplayX;
                instance.nTextBoxYCoord.Value = vector.DisplayY;
                instance.nTextBoxZCoord.Value = vector.DisplayZ;
                instance.unitSelector.SelectedUnit = vector.Unit;
            }
        }

        public LengthVector3D SelectedVector
        {
            get { return (LengthVector3D)GetValue(SelectedVectorProperty); }
            set { SetValue(SelectedVectorProperty, value); }
        }

        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ensures a vector exists so that renewSelectedVector can read its unit.
            if (SelectedVector == null)
            {
                SelectedVector = new LengthVector3D();
            }
            renewSelectedVector();
        }

        private void nTextBoxYCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectedVector == null)
            {
                SelectedVector = new LengthVector3D();
            }
            renewSelectedVector();
        }

        private void nTextBoxZCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectedVector == null)
            {
                SelectedVector = new LengthVector3D();
            }
            renewSelectedVector();
        }

        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (SelectedVector == null)
            {
                SelectedVector = new LengthVector3D();
            }
            // The unit is set before the rebuild, so the numbers in the boxes are read as amounts
            // in the new unit. For example, 5 in a box becomes 5 of the new unit; it is not
            // converted.
            SelectedVector.Unit = unitSelector.SelectedUnit;
            renewSelectedVector();
        }

        private void renewSelectedVector()
        {
            // Box values are display amounts in the vector's unit, converted to standard units
            // before a fresh vector replaces the old one. Assigning a fresh vector fires
            // OnSelectedVectorChanged and any bindings.
            SelectedVector = new LengthVector3D(Units.ConvertToStandard(nTextBoxXCoord.Value, SelectedVector.Unit),
                                                Units.ConvertToStandard(nTextBoxYCoord.Value, SelectedVector.Unit),
                                                Units.ConvertToStandard(nTextBoxZCoord.Value, SelectedVector.Unit),
                                                SelectedVector.Unit, 2);
        }

        private void pickTool_Completed(object sender, EventArgs e)
        {
            // An incomplete or unconfirmed pick leaves the vector unchanged, but PickToolComplete
            // is still raised.
            if (pickTool.StartPoint != null && pickTool.EndPoint != null && pickTool.StartPointConfirmed)
            {
                SelectedVector = new LengthVector3D(
                    Vector3D.Subtract(pickTool.EndPoint, pickTool.StartPoint),
                    SelectedVector == null ? LengthUnit.meters : SelectedVector.Unit);
            }
            PickToolComplete?.Invoke(this, new EventArgs());
        }

        private void pickTool_Started(object sender, EventArgs e)
        {
            PickToolStart?.Invoke(this, new EventArgs());
        }
    }
}
