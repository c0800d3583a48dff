/*
 * Edits a circular inflow, either as a centre with rotation and elevation angles or as a circle
 * through three picked points. Angle changes go through CalcReleaseDirectionFromAngles, which
 * turns them into the circle's normal. Picking a model triangle runs the other way, from its
 * normal back to angles. The point properties and the multi-pick tool build the circle with
 * Eyeshot's three-point Circle entity. Flow rate and power are kept in step through the associated
 * leak: setting one asks the leak to recompute, then reads the other back. Bindings hear changes
 * through PropertyChanged, and other listeners through ShapeChanged and CenterChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using Insight.Maths;
using devDept.Geometry;


using System.ComponentModel;
using Insight.Common.Units;
using Insight.UserInterface;
using Insight.Common;
using Insight.ViewModels;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for CircleShapeUC.xaml
    /// </summary>
    public partial class CircleShapeUC : BaseShapeUC, INotifyPropertyChanged
    {
        /// <summary>
        /// Angles in degrees. Several methods write these fields directly rather than through the
        /// properties, so they can raise notifications and rebuild the normal once, without the
        /// setters firing ShapeChanged.
        /// </summary>
        private double rotationAngle = 0;
        private double elevationAngle = 0;
        private bool autoNudge = false;
        private LengthPoint nudgeIncrement = new LengthPoint(0.1);
        private MassFlowRate flowRate = new MassFlowRate(1);
        private Power power = new Power(1.5e8, PowerUnit.MW, 3);
        
        
        /// <summary>
        /// Points for three-point mode. The properties below also let bindings set them.
        /// </summary>
        private LengthPoint3D point1 = new LengthPoint3D();
        private LengthPoint3D point2 = new LengthPoint3D(); 
        private LengthPoint3D point3 = new LengthPoint3D();

        /// <summary>
        /// Assigning through the property, for example from a binding, rebuilds the circle as soon
        /// as all three points are pairwise distinct.
        /// </summary>
        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
                if (PointsAreValid()) CreateCircleFromPoints();
            }
        }
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");
                if (PointsAreValid()) CreateCircleFromPoints();
            }
        }
        public LengthPoint3D Point3
        {
            get { return point3; }
            set
            {
                point3 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point3");
                if (PointsAreValid()) CreateCircleFromPoints();
            }
        }

        public override InflowShape Shape
        {
            get { return Circle; }
        }

        internal static readonly DependencyProperty CircleProperty = DependencyProperty.Register("Circle", typeof(CircularInflow), typeof(CircleShapeUC));
        public CircularInflow Circle
        {
            get { return (CircularInflow)GetValue(CircleProperty); }
            set { SetValue(CircleProperty, value); }
        }

        internal static readonly DependencyProperty OptionVisibilityProperty = DependencyProperty.Register("OptionVisibility", typeof(Visibility), typeof(CircleShapeUC), new PropertyMetadata(Visibility.Visible));
        public Visibility OptionVisibility
        {
            get { return (Visibility)GetValue(OptionVisibilityProperty); }
            set { SetValue(OptionVisibilityProperty, value); }
        }

        /// <summary>
        /// Step used to round angles, parsed from the Tag string of the selected rounding item, so
        /// a Tag of "5" gives 5. Returns 1 while the combobox does not exist yet or has nothing
        /// selected.
        /// </summary>
        internal double Rounding
        {
            get
            {
                if (combobox_Rounding != null && combobox_Rounding.SelectedItem != null)
                {
                    return Double.Parse((combobox_Rounding.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as string);
                }
                return 1;
            }
        }

        internal static readonly DependencyProperty AssociatedInflowProperty = DependencyProperty.Register("AssociatedInflow", typeof(HighPressureLeak), typeof(CircleShapeUC));
        public HighPressureLeak AssociatedInflow
        {
            get { return (HighPressureLeak)GetValue(AssociatedInflowProperty); }
            set { SetValue(AssociatedInflowProperty, value); }
        }

        public double RotationAngle
        {
            get { return rotationAngle; }
            // Each angle change re-derives Circle.Normal and raises ShapeChanged. Code that must
            // avoid those side effects writes rotationAngle directly instead.
            set { rotationAngle = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAngle"); CalcReleaseDirectionFromAngles(); ShapeChanged?.Invoke(this, null); }
        }

        public double ElevationAngle
        {
            get { return elevationAngle; }
            set { elevationAngle = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ElevationAngle"); CalcReleaseDirectionFromAngles(); ShapeChanged?.Invoke(this, null); }
        }

        public bool AutoNudge
        {
            get { return autoNudge; }
            set { autoNudge = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AutoNudge"); }
        }

        public LengthPoint NudgeIncrement
        {
            get { return nudgeIncrement; }
            set { nudgeIncrement = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "NudgeIncrement"); }
        }

        /// <summary>
        /// Index 0 of the method combobox shows this group and index 1 shows the three-point group.
        /// reverseButton_Click uses these values to tell the modes apart.
        /// </summary>
        public Visibility CenterAndDiameterVisibility
        {
            get 
            {
                if (comboboxMethod.SelectedIndex != 0) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility ThreePointsVisibility
        {
            get
            {
                if (comboboxMethod.SelectedIndex != 1) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Negative input is clamped to zero. With the mass flow option selected, the leak
        /// recomputes its properties from this rate. The resulting total power is then copied into
        /// the power field rather than the Power property, so the Power setter's leak update does
        /// not run again for a derived value.
        /// </summary>
        public MassFlowRate FlowRate
        {
            get { return flowRate; }
            set
            {
                flowRate = value;
                if (flowRate.Value < 0) flowRate.Value = 0;

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlowRate");

                // update the properties of the associated inflow
                if (FlowRateOptionSelected && AssociatedInflow != null) AssociatedInflow.CalcPropertiesFromFlowRate(FlowRate);

                // update power once new parameters are calculated
                if (AssociatedInflow != null)
                {
                    power = new Power(AssociatedInflow.TotalPower.Value);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power");
                }
            }
        }
        /// <summary>
        /// Mirror of FlowRate: with the power option selected, the leak is recomputed from power,
        /// and the leak's resulting mass flow rate is copied back into the field.
        /// </summary>
        public Power Power
        {
            get { return power; }
            set
            {
                power = value;
                if (power.Value < 0) power.Value = 0;

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power");

                // update the properties of the associated inflow
                if (PowerOptionSelected && AssociatedInflow != null) AssociatedInflow.CalcPropertiesFromPower(Power);

                // update flow rate once new parameters are calculated
                if (AssociatedInflow != null)
                {
                    flowRate = new MassFlowRate(AssociatedInflow.MassFlowRate);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlowRate");
                }
            }
        }
        /// <summary>
        /// Whichever of these two options is selected decides whether FlowRate or Power drives the
        /// leak calculation.
        /// </summary>
        public bool FlowRateOptionSelected
        {
            get { return massFlowRateOption.IsSelected; }
        }
        public bool PowerOptionSelected
        {
            get { return powerOption.IsSelected; }
        }
        
            
        /// <summary>
        /// CreateNewDataContext runs before InitializeComponent, so Circle and the angles exist
        /// when the XAML bindings attach to this control as its own DataContext.
        /// </summary>
        public CircleShapeUC()
        {
            CreateNewDataContext();
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Turns the two angles into a unit normal. Both are mirrored about 90 degrees and used as
        /// spherical angles with radius 1, so an elevation of 30 degrees becomes a polar input of
        /// 60 degrees, converted to radians. Does nothing while Circle is null.
        /// </summary>
        public void CalcReleaseDirectionFromAngles()
        {
            if (Circle != null)
            {
                double elevationAngleCalc = Utilities.deg2rad(-ElevationAngle + 90);
                Vector3D v = Utilities.sph2cartV(Utilities.deg2rad(-RotationAngle + 90), elevationAngleCalc, 1);
                Circle.Normal = new Vector3D(v.X, v.Y, v.Z);
            }
        }

        /// <summary>
        /// Inverse of CalcReleaseDirectionFromAngles. The spherical angles are rounded to whole
        /// degrees before the 90-degree mirror, so a phi of 32.4 degrees gives an elevation of 58.
        /// With useRounding, RoundSpecific then snaps the result to the Rounding step. The normal
        /// is rebuilt from these angles, so the circle faces the rounded direction rather than
        /// exactly the given vector.
        /// </summary>
        public void CalcAnglesFromReleaseDirection(Vector3D direction, bool useRounding = false)
        {
            // calculate current elevation (y-rotation) and rotation (x-rotation) angles from given 
            // vector using SPH coordinates
            double thetaValue, phiValue , rho;
            Utilities.cart2sph(direction.X, direction.Y, direction.Z, out thetaValue, out phiValue , out rho);

            double eA = 90 - Math.Round(Utilities.rad2deg(phiValue ));
            double rA = 90 - Math.Round(Utilities.rad2deg(thetaValue));

            elevationAngle = (useRounding ? Utilities.RoundSpecific(eA, Rounding) : eA);
            rotationAngle = (useRounding ? Utilities.RoundSpecific(rA, Rounding) : rA);
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAngle");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ElevationAngle");

            // run normal update with nice angles
            CalcReleaseDirectionFromAngles();
        }

        private void buttonStepBack_Click(object sender, RoutedEventArgs e)
        {
            StepInflow(false);
        }

        private void buttonStepForward_Click(object sender, RoutedEventArgs e)
        {
            StepInflow(true);
        }

        /// <summary>
        /// Asks the circle to nudge by NudgeIncrement in the chosen direction and reports the
        /// change. Does nothing without a circle.
        /// </summary>
        private void StepInflow(bool forwards)
        {
            if (Circle == null) return;
            else
            {
                Circle.Nudge(forwards, NudgeIncrement.Value);
                ShapeChanged?.Invoke(this, null);
            }

        }

        /// <summary>
        /// Acts only on a picked triangle with at least one picked point. The triangle normal is
        /// reversed when its dot product with the camera's location-to-target vector is positive,
        /// so the release direction points back toward the viewer. Angles are then taken from it
        /// with rounding, and the circle is optionally nudged forward before both events fire.
        /// </summary>
        private void CoordinateInputGroup_PickToolComplete(object sender, EventArgs e)
        {
            Insight.UserInterface.PickTool mPick = (sender as Insight.UserInterface.CoordinateInputGroup).pickTool;
            InsightTriangle triangle = mPick.PickedEntity as InsightTriangle;
            if (triangle != null && mPick.Points.Count > 0)
            {
                Vector3D normalTemp = triangle.GetNormal(true);
                var viewDirection = new Vector3D(AppViewModel.Viewport.Camera.Location, AppViewModel.Viewport.Camera.Target);
                if (Vector3D.Dot(normalTemp, viewDirection) > 0) normalTemp.Reverse();

                CalcAnglesFromReleaseDirection(normalTemp, true);
                if (AutoNudge) StepInflow(true);

                CenterChanged?.Invoke(this, null);
                ShapeChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The Rounding property already reflects the new selection here, so the current angles are
        /// snapped to the new step and the normal is re-derived from them.
        /// </summary>
        private void combobox_Rounding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // rounding already changed by this point - just utilize the property
            elevationAngle = Utilities.RoundSpecific(elevationAngle, Rounding);
            rotationAngle = Utilities.RoundSpecific(rotationAngle, Rounding);

            // raise property changed events
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAngle");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ElevationAngle");
            CalcReleaseDirectionFromAngles();
        }
        /// <summary>
        /// Replaces the circle with a fresh CircularInflow and resets both angles to 90 degrees.
        /// CalcReleaseDirectionFromAngles turns these into spherical angles of zero for the new
        /// normal.
        /// </summary>
        internal override void CreateNewDataContext()
        {
            Circle = new CircularInflow(new LengthPoint(0.1));

            elevationAngle = 90; rotationAngle = 90;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAngle");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ElevationAngle");
            CalcReleaseDirectionFromAngles();
        }
        /// <summary>
        /// Copies both values from the associated leak without asking it to recompute.
        /// AssociatedInflow must be set before calling, since it is dereferenced unconditionally.
        /// </summary>
        internal void UpdateFlowRateAndPower()
        {
            flowRate = AssociatedInflow.MassFlowRate;
            power = new Power(AssociatedInflow.TotalPower.Value);

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlowRate");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power");
        }
        /// <summary>
        /// The two visibility properties are computed from the combobox, so bindings refresh only
        /// when they are re-raised here.
        /// </summary>
        private void comboboxMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CenterAndDiameterVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ThreePointsVisibility");
        }
        /// <summary>
        /// The number of points picked so far chooses the slot: the first pick fills Point1, the
        /// second Point2, the third Point3, and further picks change nothing. The fields are
        /// written directly, so the circle is not rebuilt after each pick but only when
        /// PickCompleted fires.
        /// </summary>
        private void MultiPickTool_PointsChanged(object sender, EventArgs e)
        {
            Insight.UserInterface.PickTool pick = sender as Insight.UserInterface.PickTool;
            if (pick.Points != null && pick.Points.Count > 0)
            {
                int count = pick.Points.Count;
                if (count == 1)
                {
                    point1 = new LengthPoint3D(pick.Points[count - 1]);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
                }
                else if (count == 2)
                {
                    point2 = new LengthPoint3D(pick.Points[count - 1]);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
                }
                else if (count == 3)
                {
                    point3 = new LengthPoint3D(pick.Points[count - 1]);
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point3");
                }
            }
        }
        /// <summary>
        /// Requires the three points to be pairwise distinct, since coincident points cannot define
        /// a circle. The catch in CreateCircleFromPoints handles any other failure of the
        /// three-point construction.
        /// </summary>
        private bool PointsAreValid()
        {
            return Point1.DistanceTo(Point2) > 0 && Point1.DistanceTo(Point3) > 0 && Point2.DistanceTo(Point3) > 0;
        }
        /// <summary>
        /// Eyeshot's three-point Circle computes the centre, the plane normal (its AxisZ) and the
        /// diameter, keeping the units already on the inflow circle. If construction throws, the
        /// diameter is set to zero instead of leaving the previous circle in place. ShapeChanged
        /// fires in both cases, CenterChanged only on success.
        /// </summary>
        private void CreateCircleFromPoints()
        {
            // create circle from points
            try
            {
                var threePointCircle = new devDept.Eyeshot.Entities.Circle(Point1, Point2, Point3);
                Circle.Center = new LengthPoint3D(threePointCircle.Center, Circle.Center.Unit);
                Circle.Normal = new Vector3D(threePointCircle.Plane.AxisZ.X, threePointCircle.Plane.AxisZ.Y, threePointCircle.Plane.AxisZ.Z);
                Circle.Diameter = new LengthPoint(threePointCircle.Diameter, Circle.Diameter.Unit);

                if (AutoNudge) StepInflow(true);
                CenterChanged?.Invoke(this, null);
            }
            catch (Exception)
            {
                Circle.Diameter = new LengthPoint(0, Circle.Diameter.Unit);
            }
            ShapeChanged?.Invoke(this, null);
        }

        public event EventHandler CenterChanged;
        public event EventHandler ShapeChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Forwards a change of the circle to ShapeChanged listeners.
        /// </summary>
        private void circleChanged(object sender, EventArgs e)
        {
            // trigger the ShapeChanged event
            ShapeChanged?.Invoke(this, null);
        }

        /// <summary>
        /// After the circle flips, the inputs of the visible mode are brought back in line. In
        /// angle mode, the angles are recomputed from the new normal without any rounding. In
        /// three-point mode, Point1 and Point3 are swapped to reverse the order of the points; the
        /// fields are set directly, so no rebuild happens now.
        /// </summary>
        private void reverseButton_Click(object sender, RoutedEventArgs e)
        {
            // reverse the circle
            Circle.Reverse();

            // update the angles and picked points
            if (CenterAndDiameterVisibility == Visibility.Visible)
            {
                double thetaValue, phiValue, rho;
                Utilities.cart2sph(Circle.Normal.X, Circle.Normal.Y, Circle.Normal.Z, out thetaValue, out phiValue, out rho);
                elevationAngle = 90 - Utilities.rad2deg(phiValue);
                rotationAngle = 90 - Utilities.rad2deg(thetaValue);
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RotationAngle");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ElevationAngle");
            }
            else if (ThreePointsVisibility == Visibility.Visible)
            {
                LengthPoint3D temp = new LengthPoint3D(Point1);
                point1 = new LengthPoint3D(Point3);
                point3 = new LengthPoint3D(temp);

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point3");
            }
            

            ShapeChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Builds the circle once picking ends, from whichever three points the pick events stored.
        /// </summary>
        private void MultiPickTool_PickCompleted(object sender, EventArgs e)
        {
            CreateCircleFromPoints();
        }
    }
}
