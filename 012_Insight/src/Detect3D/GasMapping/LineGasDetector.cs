/*
 * Models an open-path gas detector as a beam between two points and works out which gas-cloud
 * positions it would alarm on. A cloud is treated as a sphere, and the detector alarms when the
 * beam's chord through it is long enough to reach the low-alarm line integral at the cloud
 * concentration. That chord length and the cloud radius give an effective radius around the
 * segment. Point and alarm setters keep the derived state in step: angles, effective radius, local
 * profile stations and the beam blockage test are recomputed, and the detector is marked out of
 * date so the regeneration methods rebuild its meshes. Coverage queries rotate points into a local
 * frame where the beam runs along +X from Point1, then test them against a cylinder with
 * spherical-arc ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Windows.Input;
using Detect3D.Octrees;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.GasMapping
{
    [Serializable]
    [Obfuscation(Feature = "encryptmethod", Exclude = false)]
    [DisplayName(@"Open-Path Gas Detector")]
    public class LineGasDetector : Detector, INotifyPropertyChanged, IDataErrorInfo, IDeserializationCallback, ICopy, IRotate, IViewModel
    {
        #region Members

        /// <summary>
        /// Backing field for Enabled; a new detector takes part in gas mapping until this is
        /// cleared.
        /// </summary>
        bool enabled = true;
        /// <summary>
        /// Default alarms of 1 and 5 in %LEL units; the constructor assigns both again through the
        /// setters.
        /// </summary>
        GasConcentrationLineIntegral lowAlarm = new GasConcentrationLineIntegral(1, GasConcentrationUnit.percentLEL);
        GasConcentrationLineIntegral highAlarm = new GasConcentrationLineIntegral(5, GasConcentrationUnit.percentLEL);

        string name;
        bool highlighted;
        /// <summary>
        /// Within this class, lowAlarmSetting, highAlarmSetting, fullScaleSetting and alarm are
        /// read only in OnDeserialization, where they rebuild the alarm objects for a loaded
        /// detector.
        /// </summary>
        double lowAlarmSetting;
        internal double highAlarmSetting;
        GasType gasDetectorType;
        double fullScaleSetting;
        double alarm;

        #endregion

        #region Private Members For Modelling

        /// <summary>
        /// Changed through IsUpToDate, whose setter also spreads an out-of-date state to the gas
        /// zones.
        /// </summary>
        bool isUpToDate;
        /// <summary>
        /// Profile stations along the local beam axis, filled by UpdateBoundingBox: x0 and x3 are
        /// the outer tips of the end caps, and x1 and x2 are where the caps meet the straight
        /// cylinder.
        /// </summary>
        double x0, x1, x2, x3;
        /// <summary>
        /// L holds the effective radius and R holds half the displayed cloud diameter;
        /// UpdateBoundingBox refreshes both.
        /// </summary>
        double L, R;
        /// <summary>
        /// Angles from CalcAngles that rotate the local +X beam onto the Point1-to-Point2
        /// direction.
        /// </summary>
        double Az, El;
        /// <summary>
        /// Local-frame bounds of the coverage solid: x from x0 to x3, and y and z within plus or
        /// minus the effective radius.
        /// </summary>
        double minx, miny, minz;
        double maxx, maxy, maxz;
        internal CloudDiameterMode cloudDiameterSource;

        #endregion

        #region Public Properties

        /// <summary>
        /// The name of the detector.
        /// </summary>
        [Category(@"Information")]
        [Description(@"The name of the detector.")]
        [PropertyOrder(1)]
        public override string Name
        {
            get { return name; }
            set
            {
                // The constructor sets Name before it creates DetectorLabel and the info label, so
                // both labels are checked for null.
                name = value;
                NotifyPropertyChanged(@"Name");

                if (DetectorLabel != null)
                {
                    DetectorLabel.Text = Name;
                    NotifyPropertyChanged(@"DetectorLabel");
                }

                if (InfoLabel != null)
                    UpdateDetectorInfoText();

                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// The origin of the detector (just returns the line midpoint)
        /// </summary>
        [Browsable(false)]
        public override LengthPoint3D Origin
        {
            // Origin always reports the midpoint of the two end points. A value given to the
            // setter goes to the base property, but this getter never reads it back.
            get => MidPoint;
            set => base.Origin = value;
        }

        /// <summary>
        /// Sets whether the detector is enabled or not for gas mapping.
        /// </summary>

        public override bool Enabled
        {
            get { return enabled; }
            set
            {
                // Captured before the assignment so that the change notifications below fire only
                // on a real change, while the out-of-date call and the recolouring run on every
                // set.
                bool changed = value != enabled;

                enabled = value;
                DetectorIsNotUpToDate(EventArgs.Empty);
                EntityColor = entityColor;
                // A highlighted detector keeps its highlight colour; its normal or disabled
                // colours are applied when Highlighted is cleared.
                if (ModelEntities != null && !Highlighted)
                {
                    if (!enabled)
                    {
                        ModelEntities.ForEach(e => e.Color = DisabledColor);
                        if (PlumblineEntity != null)
                            PlumblineEntity.ForEach(e => e.Color = DisabledColor);
                    }
                    else
                    {
                        // Enabled model parts get their per-part colours back and the plumb lines
                        // return to black.
                        ColorModelEntities(ModelEntities);
                        if (PlumblineEntity != null)
                            PlumblineEntity.ForEach(e => e.Color = Color.Black);
                    }
                }
                if (changed)
                {
                    NotifyPropertyChanged(@"Enabled");
                    Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
                }

                AppViewModel.InvalidateViewport();
            }
        }

        public override bool Highlighted
        {
            get { return highlighted; }
            set
            {
                highlighted = value;
                EntityColor = entityColor;
                if (ModelEntities != null)
                {
                    // Highlight takes precedence over the disabled colour. An enabled,
                    // unhighlighted model resets only its first two parts, to blue and black, so
                    // ModelEntities needs at least two entries here.
                    if (highlighted)
                        ModelEntities.ForEach(e => e.Color = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor);
                    else if (!enabled)
                        ModelEntities.ForEach(e => e.Color = DisabledColor);
                    else
                    {
                        ModelEntities[0].Color = Color.Blue;
                        ModelEntities[1].Color = Color.Black;
                    }
                }

                NotifyPropertyChanged(@"Highlighted");
            }
        }

        /// <summary>
        /// Builds a fresh two-item list of the end points on every read.
        /// </summary>
        public override List<LengthPoint3D> HoverPoints => new List<LengthPoint3D>
        {
            Point1,
            Point2
        };

        /// <summary>
        /// Sets whether the gas detector is installed for Combustible or Toxic gas.
        /// </summary>
        [Category(@"Analysis")]
        [DisplayName(@"Gas Detector Type")]
        [Description(@"Sets whether the gas detector is combustible or toxic. This changes the unit of the alarm setting (combustible = LEL.m, toxic = ppm.m). Combustible detectors only affect risk grades with combustible gas clouds, and vice-versa.")]
        public GasType GasDetectorType
        {
            get { return gasDetectorType; }
            set
            {
                // Setting the same type returns early, so the alarm conversion below runs only on
                // a real change.
                if (gasDetectorType == value)
                    return;

                gasDetectorType = value;
                NotifyPropertyChanged(@"GasDetectorType");

                EntityColor = Color.FromArgb(128, gasDetectorType == GasType.Combustible ? Color.LightSkyBlue : Color.Yellow);
                NotifyPropertyChanged(@"EntityColor");

                // Goes through the LowAlarm setter, which aligns the high alarm's unit, recomputes
                // the effective radius and writes gasDetectorType back from the new alarm's Type.
                LowAlarm = new GasConcentrationLineIntegral(LowAlarm.Value, gasDetectorType);
                if (InfoLabel != null)
                    UpdateDetectorInfoText();
            }
        }

        /// <summary>
        /// Sets or returns the low alarm setting of the detector.
        /// </summary>
        [Category(@"Analysis")]
        [DisplayName(@"Low Alarm Setting")]
        [Description(@"The setting of the low alarm for the detector.")]
        [Editor(typeof(ConcentrationLengthEditorFixedUnit), typeof(ConcentrationLengthEditorFixedUnit))]
        public GasConcentrationLineIntegral LowAlarm
        {
            get { return lowAlarm; }
            set
            {
                // A null value is ignored, and so is one equal to the current alarm, so repeated
                // sets do no recomputation.
                if (value == null)
                    return;

                if (lowAlarm != null && lowAlarm.Equals(value))
                    return;

                lowAlarm = value;

                // The radius depends on LowAlarm.Value through CalcOverlapLength, so it must be
                // recomputed after the field is assigned.
                SetEffectiveRadius();

                NotifyPropertyChanged(@"LowAlarm");
                IsUpToDate = false;

                if (highAlarm != null)
                {
                    // The high alarm instance is edited in place rather than replaced and takes
                    // the low alarm's unit. For example, low 6 with high 5 leaves both at 6.
                    highAlarm.Unit = lowAlarm.Unit;

                    // keep the high alarm at or above the low alarm
                    if (lowAlarm.Value > HighAlarm.Value)
                        HighAlarm.Value = LowAlarm.Value;
                }

                NotifyPropertyChanged(@"HighAlarm");

                // The detector type follows the alarm, so an alarm of the other type also switches
                // the detector. The field is written directly, so the GasDetectorType setter is
                // not entered again.
                gasDetectorType = lowAlarm.Type;
                NotifyPropertyChanged(@"GasDetectorType");

                if (InfoLabel != null)
                    UpdateDetectorInfoText();

                // Entities are rebuilt only for detectors already in the project list, so previews
                // and detectors still being built do not refresh.
                if (Detect3D.Project.Current.GasProject.LineGasDetectors.Contains(this)) RefreshEntities();
            }
        }

        /// <summary>
        /// Sets or returns the high alarm setting of the detector.
        /// </summary>
        [Category(@"Analysis")]
        [DisplayName(@"High Alarm Setting")]
        [Description(@"The setting of the high alarm for the detector. This setting is not used for the gas mapping, and included only for completeness.")]
        [Editor(typeof(ConcentrationLengthEditorFixedUnit), typeof(ConcentrationLengthEditorFixedUnit))]
        public GasConcentrationLineIntegral HighAlarm
        {
            get => highAlarm;
            set
            {
                // Unlike LowAlarm, this setter makes no null, equality or ordering check; the
                // IDataErrorInfo indexer reports the low-versus-high ordering instead.
                highAlarm = value;
                NotifyPropertyChanged(@"HighAlarm");

                if (InfoLabel != null)
                    UpdateDetectorInfoText();
            }
        }

        /// <summary>
        /// CloudDiameter and CloudConcentration always come from the default risk grade. They drive
        /// SetEffectiveRadius, UpdateBoundingBox and the coverage mesh, while coverage queries take
        /// their cloud values from the CoverageReference passed in.
        /// </summary>
        [Category(@"Appearance")]
        [DisplayName(@"Displayed Gas Cloud Diameter")]
        [Description(@"The cloud diameter for the visualization of the results. Always returns the cloud diameter of the visible risk grade.")]
        internal LengthPoint CloudDiameter => RiskGrade.Default.GasCloudDiameterLoAlarm;

        [Category(@"Appearance")]
        [DisplayName(@"Displayed Gas Cloud Concentration")]
        [Description(@"The cloud concentration for the visualization of the results. Always returns the cloud concentration of the visible risk grade.")]
        internal GasConcentration CloudConcentration => RiskGrade.Default.GasCloudConcentration;

        /// <summary>
        /// Sets or returns the effective radius of the gas detector. This is the detection radius from the line segment of the detector that creates an identical FOV to the FlameArray model.
        /// </summary>
        [Browsable(false)]
        internal double EffectiveRadius
        {
            get => effectiveRadius;
            set
            {
                // Caches the square for volume calculations. Once both end points exist, it also
                // refreshes the local profile stations, which depend on the radius.
                effectiveRadius = value;
                effectiveRadiusSquared = Utilities.IntegerPower(effectiveRadius, 2);

                if (Point1 != null && Point2 != null)
                    UpdateBoundingBox();
            }
        }

        /// <summary>
        /// Returns the effective radius squared of the beam detector (used in volume calculations where the radius is always squared.
        /// </summary>
        [Browsable(false)]
        internal double EffectiveRadiusSquared => effectiveRadiusSquared;

        double effectiveRadius;
        double effectiveRadiusSquared;

        /// <summary>
        /// Gets or sets whether the gas mapping for this gas detector is currently up to date.
        /// </summary>
        [Browsable(false)]
        public override bool IsUpToDate
        {
            get => isUpToDate;
            set
            {
                // DetectorIsNotUpToDate is raised only on a true-to-false transition of a detector
                // that is in the project.
                if (!value && (isUpToDate && InProject))
                    DetectorIsNotUpToDate(EventArgs.Empty);

                isUpToDate = value;
                NotifyPropertyChanged(@"IsUpToDate");

                // A finished update clears the progress flag that RemoveWithoutNotify uses to
                // refuse removal.
                if (isUpToDate && isReportingProgress)
                    isReportingProgress = false;

                // Unlike the transition check above, this runs on every false assignment.
                // Transform clears communicateUpToDate while it moves the detector, which
                // suppresses the zone invalidation and entity refresh.
                if (!IsUpToDate && communicateUpToDate && InProject)
                {
                    foreach (GasZone zone in Detect3D.Project.Current.GasProject.GasZones)
                        zone.IsUpToDate = false;
                        
                    RefreshEntities();
                }
            }
        }

        /// <summary>
        /// Model body colour: blue for combustible, yellow for toxic.
        /// </summary>
        internal override Color DefaultModelColor => GasDetectorType == GasType.Combustible ? Color.Blue : Color.Yellow;

        /// <summary>
        /// Returns or sets the first point of the detector line.
        /// </summary>
        [Category(@"Location")]
        [DisplayName(@"Point 1")]
        [Description(@"The first end point of the gas detector.")]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                // The value is checked through a Point2D cast; an invalid point is ignored
                // silently and the old one stays in place.
                if (!((Point2D)value).IsValid())
                    return;

                point1 = value;

                NotifyPropertyChanged(@"Point1");
                NotifyPropertyChanged(@"MidPoint");
                NotifyPropertyChanged(@"Origin");

                if (DetectorLabel != null)
                    DetectorLabel.AnchorPoint = MidPoint;

                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                    // When the info label exists, the detector label anchor is set again as a
                    // plain Point3D copy of the midpoint.
                    DetectorLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
                }

                // Angles, profile stations and the blockage test need both end points, so they are
                // skipped while Point2 is still unset during construction.
                if (Point2 != null)
                {
                    CalcAngles();
                    UpdateBoundingBox();
                    TestDetectorBlockage();
                }

                // Marking the detector out of date lets regeneration rebuild the coverage mesh for
                // the new position.
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// Returns or sets the second point of the detector line.
        /// </summary>
        [Category(@"Location")]
        [DisplayName(@"Point 2")]
        [Description(@"The second end point of the gas detector.")]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                if (!((Point2D)value).IsValid())
                    return;

                point2 = value;

                NotifyPropertyChanged(@"Point2");
                NotifyPropertyChanged(@"MidPoint");
                NotifyPropertyChanged(@"Origin");

                if (DetectorLabel != null)
                    DetectorLabel.AnchorPoint = MidPoint;

                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                    DetectorLabel.AnchorPoint = new Point3D(MidPoint.X, MidPoint.Y, MidPoint.Z);
                }

                // Mirrors the Point1 setter. The constructor sets Point1 first, so this is where a
                // new detector first gets its angles and blockage state.
                if (Point1 != null)
                {
                    CalcAngles();
                    UpdateBoundingBox();
                    TestDetectorBlockage();
                }

                IsUpToDate = false;
            }
        }

        /// <summary>
        /// Returns the midpoint of the detector.
        /// </summary>
        [Browsable(false)]
        internal LengthPoint3D MidPoint => new LengthPoint3D(0.5 * (Point1.X + Point2.X), 0.5 * (Point1.Y + Point2.Y), 0.5 * (Point1.Z + Point2.Z));

        /// <summary>
        /// Returns the effective length of the gas detector, based on the line end points.
        /// </summary>
        [Browsable(false)]
        internal double Length => Point3D.Distance(Point1, Point2);

        LengthPoint3D point1;
        LengthPoint3D point2;

        #endregion

        #region Copy Command

        /// <summary>
        /// Returns a command for copying the alarm parameters of this detector to other detectors of the same type in the project.
        /// </summary>
        [Browsable(false)]
        public ICommand CopyAlarmSettingsCommand => new DelegateCommand(CopyAlarmSettings);

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor. Creates a default gas detector.
        /// </summary>
        /// 
        internal LineGasDetector() : this(GasType.Combustible) { }

        /// <summary>
        /// Class constructor.
        /// </summary>
        internal LineGasDetector(GasType type) : this(new Point3D(0, 0, 0), new Point3D(10, 0, 0), type) { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        internal LineGasDetector(LineGasDetector another) : this(another.Point1, another.Point2, another.GasDetectorType, another.HighAlarm, another.LowAlarm, another.Name) { }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="p1">The first point of the detector line.</param>
        /// <param name="p2">The second point of the detector line.</param>
        /// <param name="type">The type of gas detector (combustible or toxic).</param>
        /// <param name="hiAlarm">The high alarm setting</param>
        /// <param name="loAlarm">The low alarm setting</param>
        /// <param name="name">Gas detector name</param>
        internal LineGasDetector(Point3D p1, Point3D p2, GasType type, GasConcentrationLineIntegral hiAlarm = null, GasConcentrationLineIntegral loAlarm = null, string name = null)
        {
            // A default name numbers the detector one past the current project count, written with
            // two digits. For example, three existing detectors give 'Open-Path Gas Detector 04'.
            Name = name == null ? $@"Open-Path Gas Detector {Detect3D.Project.Current.GasProject.LineGasDetectors.Count + 1:00}" : name;
            // The end points are copied into new LengthPoint3D objects, so the detector shares no
            // point instance with the caller or with a detector being copied.
            Point1 = new LengthPoint3D(p1.X, p1.Y, p1.Z);
            Point2 = new LengthPoint3D(p2.X, p2.Y, p2.Z);

            // Written straight to the field, skipping the GasDetectorType setter's alarm
            // conversion; the LowAlarm assignment below then sets the type from its own alarm.
            gasDetectorType = type;

            // HighAlarm is assigned before LowAlarm so the LowAlarm setter can align the high
            // alarm's unit and raise it when needed. Supplied alarms are copied, not shared.
            HighAlarm = hiAlarm == null ? new GasConcentrationLineIntegral(5, type) : new GasConcentrationLineIntegral(hiAlarm);
            LowAlarm = loAlarm == null ? new GasConcentrationLineIntegral(1, type) : new GasConcentrationLineIntegral(loAlarm);

            // Builds the coverage and model entities now that both points and the low alarm are
            // set.
            GenerateAllEntities(Color.Black);
            EntityColor = Color.FromArgb(128, type == GasType.Combustible ? Color.LightSkyBlue : Color.Yellow);

            // The detector label gets its own copy of the midpoint; the preview label is anchored
            // at the computed midpoint directly.
            DetectorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(MidPoint), Name, true);
            PreviewLabel = ProjectOptions.DefaultLabel(MidPoint, @"Preview: Open-Path Gas Detector", true);
            CreateDetectorInfoLabel();
            AppViewModel.InvalidateViewport();
            Validation.Validate(this);
        }
        #endregion

        #region Internal Remove Method

        /// <summary>
        /// Removes all the entities and labels from the viewport. Internal use only
        /// </summary>
        internal override bool RemoveWithoutNotify()
        {
            // Only a detector in the project list can be removed, and removal is refused while a
            // background update is reporting progress. A false result tells the caller that
            // nothing was removed.
            if (Detect3D.Project.Current.GasProject.LineGasDetectors.Contains(this))
            {
                if (isReportingProgress)
                {
                    InsightApp.IssueInfo(@"This item cannot be removed as it is currently updating. Please wait until the update is complete, and then remove the item.", @"Remove Info");
                    return false;
                }

                Detect3D.Project.Current.GasProject.LineGasDetectors.Remove(this);
                RemoveEntities(true);
                AppViewModel.Viewport.RemoveLabel(DetectorLabel);
                return true;
            }

            return false;
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Raises the project's detector-list and display-object change notifications around a
        /// viewport redraw.
        /// </summary>
        internal override void NotifyProject()
        {
            Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
            AppViewModel.InvalidateViewport();

            Detect3D.Project.Current.GasProject.NotifyDisplayObjectsChanged();
        }

        #endregion

        #region Modelling Methods

        /// <summary>
        /// Uses the default risk grade's cloud diameter and concentration. Assigning
        /// EffectiveRadius also refreshes the cached square and, when both points exist, the
        /// profile stations.
        /// </summary>
        internal void SetEffectiveRadius()
        {
            EffectiveRadius = CalcEffectiveRadius(CloudDiameter.Value, CloudConcentration.Value);
        }

        /// <summary>
        /// A spherical cloud of radius D/2 whose centre is at distance r from the beam cuts a chord
        /// of length 2·sqrt((D/2)² − r²). Setting that chord equal to the overlap length gives the
        /// largest r that still alarms. For example, D = 5 and overlap 2 give sqrt(6.25 − 1) ≈
        /// 2.29. An overlap of 0 gives r = D/2, and an overlap clipped to D gives r = 0.
        /// </summary>
        internal double CalcEffectiveRadius(double cloudDiameter, double cloudConcentration)
        {
            return Math.Sqrt(Utilities.Squared(0.5 * cloudDiameter) - Utilities.Squared(0.5 * CalcOverlapLength(cloudDiameter, cloudConcentration)));
        }

        internal double CalcOverlapLength(LengthPoint cloudDiameter, GasConcentration cloudConcentration)
        {
            return CalcOverlapLength(cloudDiameter.Value, cloudConcentration.Value);
        }

        /// <summary>
        /// Path length the beam must spend inside the cloud for the low-alarm line integral to be
        /// reached: the alarm value divided by the cloud concentration. A non-positive
        /// concentration returns 0 instead of dividing by zero or going negative.
        /// </summary>
        internal double CalcOverlapLength(double cloudDiameter, double cloudConcentration)
        {
            if (cloudConcentration <= 0)
                return 0;

            // For example, combustible with low alarm 1 and a 50 %LEL cloud gives 1 / (50 × 0.01)
            // = 2 m; the toxic case uses the concentration unchanged.
            double normaliser = GasDetectorType == GasType.Combustible ? 0.01 : 1;

            // normaliser means that the integrated concentration is in the same units as the cloud concentration (%LEL or ppm) for a length in m
            double overlapLength = LowAlarm.Value / (cloudConcentration * normaliser);

            // if the overlap length is more than the cloud diameter, clip the value to that diameter
            if (overlapLength > cloudDiameter)
                overlapLength = cloudDiameter;

            return overlapLength;
        }

        /// <summary>
        /// cart2sph splits the Point1-to-Point2 vector into the two angles written to Az and El. El
        /// is then replaced by π/2 minus its value, the form that PositionMesh and
        /// CalcVisibilityOfPoint rotate by.
        /// </summary>
        void CalcAngles()
        {
            // angles for rotating the detector model into position
            Utilities.cart2sph(point2 - point1, out Az, out El, out _);
            El = -(El - (0.5 * Math.PI));
        }

        /// <summary>
        /// Places a mesh built along local +X from the origin: rotate by Az about Z, then by El
        /// about the horizontal axis (sin Az, −cos Az, 0), then move the origin to Point1.
        /// CalcVisibilityOfPoint undoes these rotations in reverse order.
        /// </summary>
        internal void PositionMesh(ref Mesh e)
        {
            e.Rotate(Az, new Vector3D(0, 0, 1));
            e.Rotate(El, new Vector3D(Math.Sin(Az), -Math.Cos(Az), 0));
            e.Translate(Vector3D.Subtract(Point1, Point3D.Origin));
        }

        /// <summary>
        /// Builds the coverage solid as a profile revolved about local X, then positions it the
        /// same way as the model. Coincident end points or a zero effective radius give an empty
        /// list.
        /// </summary>
        internal override List<Entity> GenerateEntities(Color color, bool forPreview = false)
        {
            // compose an array with all the entities
            List<Entity> entities = new List<Entity>(1);

            if (Point3D.Distance(Point1, Point2) == 0)
                return entities;

            // Recomputed here so that the profile stations match the current alarm and default
            // risk grade before they are read.
            SetEffectiveRadius();
            UpdateBoundingBox();

            if (EffectiveRadius == 0)
                return entities;

            int circleFaceCount = 60;
            int arcPoints = 30;
            double r = EffectiveRadius;
            // This local R hides the field R and holds the effective radius, which caps every
            // profile height.
            double R = L;

            // calculate the angle of the arc on the cloud from the edge of the detector. This angle will be from the radius of the cloud
            double theta = Math.Acos(CalcOverlapLength(CloudDiameter, CloudConcentration) / CloudDiameter.Value);

            if (r > 0)
            {
                // The profile starts on the axis at x0, the tip of the first end cap.
                List<Point3D> pts = new List<Point3D>
                {
                    new Point3D(x0, 0, 0)
                };

                double dalpha = theta / arcPoints;
                double alpha = 0;

                double R1 = 0.5 * CloudDiameter.Value;

                // local X length of detector
                double Lx = Length;

                for (int i = 0; i < arcPoints - 1; i++)
                {
                    alpha += dalpha;
                    // The end cap is an arc of radius R1 centred on the axis at 2·x1, the overlap
                    // length. Alpha = 0 would give x0, so these points run from just past the tip
                    // to just short of theta, with heights capped at the effective radius.
                    pts.Add(new Point3D(-R1 * Math.Cos(alpha) + 2 * x1, Math.Min(R1 * Math.Sin(alpha), R), 0));
                }

                // The straight part of the profile runs at the effective radius from x1 to x2.
                pts.Add(new Point3D(x1, R, 0));
                pts.Add(new Point3D(x2, R, 0));

                // Mirrors arc points pts[29] down to pts[1] about the middle of the beam (x
                // becomes Length − x), which gives the far cap.
                for (int i = 0; i < arcPoints - 1; i++)
                {
                    int ind = arcPoints - 1 - i;
                    pts.Add(new Point3D(Lx - pts[ind].X, pts[ind].Y, 0));
                }

                // x3 = Length − x0 brings the profile back to the axis, so the revolved mesh is
                // closed at both ends.
                pts.Add(new Point3D(x3, 0, 0));


                // revolve the profile about the detector axis
                Mesh n = Mesh.Revolve(pts, 0, 2 * Math.PI, Vector3D.AxisX, Point3D.Origin, circleFaceCount);

                PositionMesh(ref n);

                // add entity to list 
                entities.Add(n);
                // Preview meshes keep the requested colour; all others pass through CheckColor.
                entities[0].Color = forPreview ? color : CheckColor(color);
                entities[0].ColorMethod = colorMethodType.byEntity;
            }
            return entities;
        }

        /// <summary>
        /// Builds the physical model in the local frame: a housing at each end with a 4 inch
        /// radius, extending 8 inches behind Point1 and beyond Point2, a thin beam cylinder between
        /// them, and a curved hood at each end. Coincident end points give an empty list.
        /// </summary>
        internal override List<Entity> GenerateModelEntities()
        {
            if (Point3D.Distance(Point1, Point2) == 0)
                return new List<Entity>();

            // meshes
            Mesh[] meshes = new Mesh[7];

            // length constants
            double lambda = 0.5 * 16 * 0.0254; // 16 inch long
            double R = 4 * 0.0254; // 4 inch radius
            // lambda1, 1% of lambda, sets the short neck where the 0.6R cylinder joins each
            // housing to the beam end.
            double lambda1 = 0.01 * lambda;
            double angle = Utilities.deg2rad(75);

            // Hood depth along the beam axis.
            double gap = 0.1;

            double Lx = Length;

            List<Entity> entities = new List<Entity>(5);

            // transmitter end
            meshes[0] = Mesh.CreateCylinder(R, new Point3D(-lambda, 0, 0), new Point3D(-lambda1, 0, 0), 20);
            meshes[1] = Mesh.CreateCylinder(0.6 * R, new Point3D(-lambda1, 0, 0), Point3D.Origin, 20);


            // middle
            if (Lx > 0)
                meshes[2] = Mesh.CreateCylinder(0.1 * R, Point3D.Origin, new Point3D(Lx, 0, 0), 10);
            else
                meshes[2] = new Mesh();

            // closed end
            meshes[3] = Mesh.CreateCylinder(R, new Point3D(Lx + lambda1, 0, 0), new Point3D(Lx + lambda, 0, 0), 20);
            meshes[4] = Mesh.CreateCylinder(0.6 * R, new Point3D(Lx, 0, 0), new Point3D(Lx + lambda1, 0, 0), 20);

            // Both hoods are arcs in the YZ plane with radius 0.95R, spanning ±75° about the angle
            // π/2, extruded along X by gap. One sits at the transmitter end; the other is extruded
            // the opposite way at the far end.
            double n = 0.5 * Math.PI;
            Arc arc = new Arc(Plane.YZ, Point2D.Origin, R * 0.95, n - angle, n + angle);
            Arc arc1 = new Arc(Plane.YZ, Point2D.Origin, R * 0.95, n - angle, n + angle);

            // Regen tessellates each arc so its Vertices can be extruded.
            arc.Regen(0.0005);
            arc1.Regen(0.0005);

            meshes[5] = Mesh.Extrude(arc.Vertices.ToList(), new Vector3D(gap, 0, 0), false);
            meshes[5].Translate(-lambda1, 0, 0);

            meshes[6] = Mesh.Extrude(arc1.Vertices.ToList(), new Vector3D(-gap, 0, 0), false);
            meshes[6].Translate(Lx + lambda1, 0, 0);

            // Meshes that are null or have no vertices are skipped; each kept mesh is moved into
            // world space and coloured per entity.
            for (int i = 0; i < meshes.Length; i++)
            {
                if (meshes[i] != null)
                    if (meshes[i].Vertices != null)
                    {
                        PositionMesh(ref meshes[i]);

                        meshes[i].ColorMethod = colorMethodType.byEntity;
                        entities.Add(meshes[i]);
                    }
            }
            ColorModelEntities(entities);
            return entities;
        }

        /// <summary>
        /// Indexes 0 to 6 follow the mesh order of GenerateModelEntities, so the list needs all
        /// seven: the housings and hoods take ModelColor, the necks black and the beam red.
        /// </summary>
        private void ColorModelEntities(List<Entity> e)
        {
            Color col = ModelColor;

            e[0].Color = CheckColor(col);
            e[1].Color = CheckColor(Color.Black);
            e[2].Color = CheckColor(Color.Red);
            e[3].Color = CheckColor(col);
            e[4].Color = CheckColor(Color.Black);
            e[5].Color = CheckColor(col);
            e[6].Color = CheckColor(col);
        }

        /// <summary>
        /// Queues DoWork only when the detector is out of date; WorkCompleted adds the project-wide
        /// notification afterwards.
        /// </summary>
        internal override void RegenInBackground(object param)
        {
            if (!IsUpToDate)
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, $@"Updating Open-Path Gas Detector '{Name}'");
        }

        /// <summary>
        /// Same queueing, but completion skips the project notification.
        /// </summary>
        internal override void RegenWithoutProjectNotifyInBackground(object param)
        {
            if (!IsUpToDate)
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompletedWithoutProjectNotify, $@"Updating Open-Path Gas Detector '{Name}'");
        }

        /// <summary>
        /// Background step: recomputes the radius, profile stations and blockage without touching
        /// any entities.
        /// </summary>
        protected override void DoWork()
        {
            SetEffectiveRadius();
            UpdateBoundingBox();

            TestDetectorBlockage();
        }

        #endregion

        /// <summary>
        /// Synchronous rebuild. It skips an up-to-date detector; otherwise it recomputes the
        /// geometry, replaces the entities, marks itself current and adds the entities back.
        /// UpdateAllAction runs this on several detectors at once.
        /// </summary>
        internal override void RegenWithoutProjectNotify(object param)
        {
            if (IsUpToDate)
                return;

            SetEffectiveRadius();
            UpdateBoundingBox();

            RemoveEntities(true);
            GenerateAllEntities(entityColor);

            // IsUpToDate is set before AddEntities; setting it to true raises no zone
            // invalidation.
            IsUpToDate = true;

            AddEntities(true);
        }

        protected override void WorkCompleted()
        {
            // Does the shared completion work first, then raises the project-level detector
            // change.
            WorkCompletedWithoutProjectNotify();

            Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
        }

        #region Internal Transform Method 

        /// <summary>
        /// Apply a transform to the detector.
        /// </summary>
        /// <param name="xform">The transform.</param>
        /// <param name="update">Whether an update should be called.</param>
        internal override void Transform(Transformation xform, bool update)
        {
            // While update is false, the IsUpToDate assignment below neither invalidates the gas
            // zones nor refreshes entities; the flag is restored afterwards.
            communicateUpToDate = update;

            // The points are changed in place, which bypasses the Point1 and Point2 setters, so
            // their notifications, angles and bounding box are redone by hand below.
            Point1.TransformBy(xform);
            Point2.TransformBy(xform);

            NotifyPropertyChanged(@"Point1");
            NotifyPropertyChanged(@"Point2");

            DetectorLabel.AnchorPoint.TransformBy(xform);
            // Any exception while moving the info label is swallowed so the rest of the transform
            // still runs.
            try
            {
                InfoLabel.AnchorPoint.TransformBy(xform);
            }
            catch (Exception)
            {
                // ignored
            }

            CalcAngles();
            UpdateBoundingBox();
            AppViewModel.CurrentBase.AssertObject(this);
            IsUpToDate = false;
            communicateUpToDate = true;

            // Blockage is tested after the move whether or not a regeneration was queued.
            if (update)
                RegenInBackground(null);

            TestDetectorBlockage();
        }

        #endregion

        #region GetPointList Method
        /// <summary>
        /// Returns copies of both end points, to which AddPlumblinePickPoint may append.
        /// </summary>
        internal override List<Point3D> GetPointList()
        {
            List<Point3D> pts = new List<Point3D>(2)
            {
                new Point3D(Point1.X, Point1.Y, Point1.Z),
                new Point3D(Point2.X, Point2.Y, Point2.Z)
            };

            AddPlumblinePickPoint(pts);

            return pts;
        }

        #endregion

        #region Deserialization Handler
        /// <summary>
        /// Rebuilds alarms from older serialized fields. A non-zero fullScaleSetting becomes the
        /// high alarm, and a non-zero alarm is taken as a percentage of it: full scale 10 and alarm
        /// 20 give high 10 and low 0.01 × 20 × 10 = 2, both in %LEL. High is set first because the
        /// low value is computed from it.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            // cover for the case that a project is loaded from a pre 000.100.007 project file that doesn't have the low and high alarms serialized
            if (fullScaleSetting != 0)
            {
                HighAlarm = new GasConcentrationLineIntegral(fullScaleSetting, GasConcentrationUnit.percentLEL);
                NotifyPropertyChanged("HighAlarm");
            }
            if (alarm != 0)
            {
                LowAlarm = new GasConcentrationLineIntegral(0.01 * alarm * HighAlarm.Value, GasConcentrationUnit.percentLEL);
                NotifyPropertyChanged("LowAlarm");
            }

            // When no alarm object was loaded and the older fields supplied none, lowAlarmSetting
            // and highAlarmSetting are used instead.
            if (LowAlarm == null)
                LowAlarm = new GasConcentrationLineIntegral(lowAlarmSetting, GasConcentrationUnit.percentLEL);

            if (HighAlarm == null)
                HighAlarm = new GasConcentrationLineIntegral(highAlarmSetting, GasConcentrationUnit.percentLEL);

            base.OnDeserialization(sender);
        }
        #endregion

        #region Beam Blockage Detection

        /// <summary>
        /// Casts a downward ray from each end point and draws a line to the hit point, with a small
        /// sphere there. The hit point is Point + distance × n, so the returned distance scales the
        /// 100-unit vector n.
        /// </summary>
        protected override List<Entity> GeneratePlumbLineEntities()
        {
            Vector3D n = new Vector3D(0, 0, -100);

            double distance1 = Geometry.RayIntersection(Point1, n, false);
            double distance2 = Geometry.RayIntersection(Point2, n, false);

            Point3D pt1 = Point1 + distance1 * n;
            Point3D pt2 = Point2 + distance2 * n;

            List<Entity> e = new List<Entity>(2);

            Line l1 = new Line(Point1, pt1);
            Line l2 = new Line(Point2, pt2);

            l1.LineWeight = 2;
            l1.LineWeightMethod = colorMethodType.byEntity;

            l2.LineWeight = 2;
            l2.LineWeightMethod = colorMethodType.byEntity;

            e.Add(l1);
            e.Add(l2);

            Mesh m1 = Mesh.CreateSphere(0.06, 10, 10);
            m1.Translate(new Vector3D(Point3D.Origin, pt1));

            Mesh m2 = Mesh.CreateSphere(0.06, 10, 10);
            m2.Translate(new Vector3D(Point3D.Origin, pt2));

            e.Add(m1);
            e.Add(m2);

            foreach(Entity ent in e)
            {
                ent.Color = Color.Black;
                ent.ColorMethod = colorMethodType.byEntity;
            }

            return e;
        }

        /// <summary>
        /// Removes any earlier plumb-line labels from the viewport, then labels each of the first
        /// two plumb lines at its midpoint with its length, following the entity order that
        /// GeneratePlumbLineEntities uses.
        /// </summary>
        protected override void AddNewPlumlineLabels()
        {
            if (plumblineLabels != null)
                plumblineLabels.ForEach(l =>
                {
                    if (AppViewModel.Viewport.Labels.Contains(l))
                        AppViewModel.Viewport.Labels.Remove(l);
                });

            if (PlumblineEntity.Count > 1)
            {
                Line l1 = PlumblineEntity[0] as Line;
                Line l2 = PlumblineEntity[1] as Line;

                plumblineLabels = new List<LeaderAndText>(2)
                {
                    new LeaderAndText(l1.MidPoint, new LengthPoint(l1.Length()).ToString(), new Font(@"Tahoma", 8.25f, FontStyle.Bold), Color.Black, new Vector2D(0, 0)),
                    new LeaderAndText(l2.MidPoint, new LengthPoint(l2.Length()).ToString(), new Font(@"Tahoma", 8.25f, FontStyle.Bold), Color.Black, new Vector2D(0, 0))
                };

                plumblineLabels.ForEach(l =>
                {
                    l.Visible = true;
                    l.Fill = true;
                    l.FillColor = Color.FromArgb(220, Color.White);

                    l.Alignment = ContentAlignment.MiddleCenter;

                    AppViewModel.Viewport.AddLabel(l, false);
                });

                AppViewModel.InvalidateViewport();
            }
        }

        /// <summary>
        /// Multi-line info-label text: name, gas type, both alarms and both end points.
        /// </summary>
        internal override string GetDetectorInfoString()
        {
            return Name + "\n" + (GasDetectorType == GasType.Combustible ? "Combustible" : "Toxic") + " Open-Path Gas Detector" + "\nHigh Alarm " + HighAlarm + "\nLow Alarm " + LowAlarm + "\n" + Point1 + "\n" + Point2;
        }

        /// <summary>
        /// Each assignment goes through the target's LowAlarm setter, which recomputes its radius
        /// and may raise its high alarm. HighAlarm is assigned afterwards, so the target ends with
        /// the source's high value.
        /// </summary>
        private void CopyAlarmSettings(object obj)
        {
            foreach (LineGasDetector detector in Detect3D.Project.Current.GasProject.LineGasDetectors)
            {
                // Every other line gas detector of the same type receives the settings. Each gets
                // its own new instances, so no alarm object is shared.
                if (detector.Equals(this) || detector.GasDetectorType != GasDetectorType)
                    continue;

                detector.LowAlarm = new GasConcentrationLineIntegral(LowAlarm);
                detector.HighAlarm = new GasConcentrationLineIntegral(HighAlarm);
            }
        }

        /// <summary>
        /// Tests whether the beam of the line gas detector, or any ray within the beam clearance around it, intersects any geometry. If it does, it sets the IsBlocked property to true, otherwise sets it false.
        /// </summary>
        internal override void TestDetectorBlockage()
        {
            // Any exception during ray casting leaves the detector reported as not blocked.
            try
            {
                Point3D origin = new Point3D(Point1.X, Point1.Y, Point1.Z);
                Vector3D n = Vector3D.Subtract(new Point3D(Point2.X, Point2.Y, Point2.Z), origin);

                // Coincident end points leave no beam to test.
                if (n.Length == 0)
                {
                    IsBlocked = false;
                    NotifyPropertyChanged(@"IsBlocked");
                    return;
                }

                // The direction n is the full Point1-to-Point2 vector, not a normalised one.
                if (Geometry.DoesRayIntersectAnyGeometry(origin, n))
                {
                    IsBlocked = true;
                    NotifyPropertyChanged(@"IsBlocked");
                    return;
                }

                if (Detect3D.Project.Current.ProjectSettings.OpenPathBeamClearance.Value > 0)
                {
                    // Ring count is the clearance divided by 0.1, rounded up and clamped to 2..5.
                    // For example, clearance 0.25 gives 3 rings and clearance 1 gives 5.
                    int rings = (int)Math.Max(Math.Min(Math.Ceiling(Detect3D.Project.Current.ProjectSettings.OpenPathBeamClearance.Value / 0.1), 5), 2);
                    int individualRays = 8;

                    // Radii run from the clearance down to zero. The r > 0 check below skips a
                    // zero radius, whose ray would repeat the centre beam already tested.
                    List<double> rList = Utilities.linspace(Detect3D.Project.Current.ProjectSettings.OpenPathBeamClearance.Value, 0, rings).ToList();

                    Point3D p;
                    Vector3D ac = new Vector3D(n.X, n.Y, n.Z);
                    ac.Normalize();
                    Plane plane = new Plane(origin, ac);
                    // Eight rays per ring, 45° apart; alternate rings start a further 22.5° round
                    // so rays on neighbouring rings do not line up.
                    Transformation thetaStep = new Rotation(2 * Math.PI / individualRays, ac, origin);
                    Transformation phiStep = new Rotation(Math.PI / individualRays, ac, origin);

                    bool offset = false;

                    foreach (double r in rList)
                    {
                        if (r > 0)
                        {
                            // Each ring starts from a point offset by r along the plane's X axis.
                            // The point is rotated before each test, so its rays sit at 45°, 90° …
                            // 360° from that start, plus the offset on alternate rings.
                            p = origin + plane.AxisX * r;

                            if (offset)
                                p.TransformBy(phiStep);

                            offset = !offset;

                            for (int i = 0; i < individualRays; i++)
                            {
                                p.TransformBy(thetaStep);
                                // The first ray that hits geometry marks the beam blocked and ends
                                // the test.
                                if (Geometry.DoesRayIntersectAnyGeometry(p, n))
                                {
                                    IsBlocked = true;
                                    NotifyPropertyChanged(@"IsBlocked");
                                    return;
                                }
                            }
                        }
                    }

                    IsBlocked = false;
                    NotifyPropertyChanged(@"IsBlocked");

                }
                else
                {
                    IsBlocked = false;
                    NotifyPropertyChanged(@"IsBlocked");
                }
            }
            catch (Exception)
            {
                IsBlocked = false;
                NotifyPropertyChanged(@"IsBlocked");
            }
        }

        /// <summary>
        /// Runs on the UI thread and changes the preview label only for a detector not yet in the
        /// project, adding a warning line when the beam is blocked.
        /// </summary>
        internal override void UpdatePreviewLabelForBlockage()
        {
            InsightApp.InUIThread(() =>
            {
                if (Detect3D.Project.Current != null && !Detect3D.Project.Current.GasProject.LineGasDetectors.Contains(this))
                {
                    if (IsBlocked)
                        PreviewLabel.Text = @"Preview: Open-Path Gas Detector" + "\n\nWARNING: The detector's beam may be blocked by geometry.";
                    else
                        PreviewLabel.Text = @"Preview: Open-Path Gas Detector";

                    AppViewModel.InvalidateViewport();
                }
            });
        }

        #endregion

        #region Detection Methods

        /// <summary>
        /// True when the default risk grade's gas type matches this detector's type.
        /// </summary>
        internal bool CheckReferenceAlignment() =>
            RiskGrade.Default.GasType == GasDetectorType;

        /// <summary>
        /// Combustible detectors match combustible-gas references and toxic detectors match
        /// toxic-gas references; any other reference type matches neither.
        /// </summary>
        internal bool CheckReferenceAlignment(CoverageReference reference) =>
            (reference.Type == CoverageType.CombustibleGas && GasDetectorType == GasType.Combustible) ||
            (reference.Type == CoverageType.ToxicGas && GasDetectorType == GasType.Toxic);

        /// <summary>
        /// Classifies a voxel as Outside, Inside or Intersected against the coverage for the
        /// reference cloud, from the distance of the voxel centre to the beam and the voxel's
        /// bounding radius.
        /// </summary>
        internal override VoxelType VoxelFOVIntersection(ZoneVoxel voxel, CoverageReference reference)
        {
            if (!CheckReferenceAlignment(reference))
                return VoxelType.Outside;

            if (EffectiveRadius == 0)
                return VoxelType.Outside;

            // reference.Value and Value2 are read as cloud diameter and concentration, the same
            // way CalcVisibilityOfPoint reads them.
            double cloudRadius = CalcEffectiveRadius(reference.Value, reference.Value2);
            double t = 0;
            // arcFootX is where the cylinder meets the end caps, as a fraction of Length, taken
            // from the x1 stored by UpdateBoundingBox. For example, x1 = 1 on a 10 m beam gives
            // 0.1, so fully covered voxels with t below 0.1 or above 0.9 are reported Intersected.
            double arcFootX = x1 / Length;
            (double X, double Y, double Z) = voxel.GetCenterPoint();

            // evaluate the distance between the voxel center and the detector
            double c = Utilities.DistanceFromPointToRay(Point1, Point2, X, Y, Z, out t);

            double voxelBoundingRadius = voxel.GetBoundingRadius();

            // is the entire voxel outside the cloud? if the entire voxel is outside the cloud, return out
            if (c - voxelBoundingRadius > cloudRadius)
                return VoxelType.Outside;

            // if the entire voxel is within the cloud
            if (c + voxelBoundingRadius <= cloudRadius)
            {
                // if the crossing point is outside the arc region. Needs the voxel-less radius because even though the voxel crosses the cylinder, the point we need is within the cylinder
                if (t < arcFootX || t > 1 - arcFootX)
                    return VoxelType.Intersected;

                return VoxelType.Inside;
            }

            // if the radius is within the cloud, then it intersects the cloud surface
            return VoxelType.Intersected;
        }

        /// <summary>
        /// Sets the local profile stations from the default risk grade. With overlap 2, cloud
        /// radius 2.5 and Length 10, the stations are x0 = −0.5, x1 = 1, x2 = 9 and x3 = 10.5, so
        /// the solid reaches half a metre past each end point. An overlap of 0 gives x0 = −R.
        /// </summary>
        internal void UpdateBoundingBox()
        {
            L = EffectiveRadius;
            R = 0.5 * CloudDiameter.Value;

            x0 = CalcOverlapLength(CloudDiameter, CloudConcentration) - R;
            x1 = 0.5 * CalcOverlapLength(CloudDiameter, CloudConcentration);
            x2 = Length - x1;
            x3 = Length - x0;

            minx = x0;
            maxx = x3;
            miny = -L;
            maxy = L;
            minz = -L;
            maxz = L;
        }

        /// <summary>
        /// Returns 1 when a cloud centred at (X, Y, Z) would be detected and 0 otherwise. Disabled
        /// detectors and references of the other gas type always give 0, and the ref parameters are
        /// only read.
        /// </summary>
        internal override int CalcVisibilityOfPoint(ref double X, ref double Y, ref double Z, ref CoverageReference reference)
        {
            if (!Enabled)
                return 0;

            if (!CheckReferenceAlignment(reference))
                return 0;

            double r = CalcEffectiveRadius(reference.Value, reference.Value2);

            double R1 = 0.5 * reference.Value;

            double cloudDiameter = reference.Value;
            double cloudConcentration = reference.Value2;

            // path length of plume
            double pathLength = CalcOverlapLength(cloudDiameter, cloudConcentration);

            double Ltot = Length;

            // geometric parameters, in local coordinates
            double m = pathLength - 0.5 * cloudDiameter;
            double n = 0.5 * pathLength;
            double p = Ltot - n;
            double t = Ltot - m;

            double x1 = m;
            double x2 = t;

            double y1 = -r;
            double y2 = r;

            double z1 = -r;
            double z2 = r;

            // evaluate value
            if (r == 0)
                return 0;

            bool pointVisible = false;

            // The point is shifted so Point1 is the origin, then rotated by −El and then −Az,
            // reversing PositionMesh, so the beam lies along local +X.
            Point3D pInt = new Point3D(X - Point1.X, Y - Point1.Y, Z - Point1.Z);

            // forward transform
            Transformation xf2 = new Transformation(), xf = new Transformation();

            xf2.Rotation(-Az, new Vector3D(0, 0, 1));
            xf.Rotation(-El, new Vector3D(Math.Sin(Az), -Math.Cos(Az), 0));

            pInt.TransformBy(xf);
            pInt.TransformBy(xf2);

            // box test
            if (pInt.X < x1 || pInt.X > x2 || pInt.Y < y1 || pInt.Y > y2 || pInt.Z < z1 || pInt.Z > z2)
                pointVisible = false;
            // cylinder test
            else if (Math.Sqrt(Utilities.Squared(pInt.Y) + Utilities.Squared(pInt.Z)) > r)
                pointVisible = false;
            // spherical end test
            else if (pInt.X >= n && pInt.X <= p) // in the middle part of the cylinder
                pointVisible = true;
            else
            {
                // In an end zone, the point must lie within the cloud radius of the point
                // pathLength in from the nearer end, which is the centre of the matching spherical
                // cap in the mesh.
                double pp;

                if (pInt.X < n)
                    pp = Math.Sqrt(Utilities.Squared(pathLength - pInt.X) + Utilities.Squared(pInt.Y) + Utilities.Squared(pInt.Z));
                else
                    pp = Math.Sqrt(Utilities.Squared(pInt.X - Ltot + pathLength) + Utilities.Squared(pInt.Y) + Utilities.Squared(pInt.Z));

                if (pp < R1)
                    pointVisible = true;
            }

            if (!pointVisible)
                return 0;

            return 1;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Deep-clones this detector, renames the clone if its name is taken, recreates its
        /// entities and adds it to the project. It then raises this detector's PropertyChanged
        /// handlers with the gas project as sender.
        /// </summary>
        public object AddDeepCloneToProject()
        {
            // create an exact replica of the gas detector
            LineGasDetector detector = Utilities.DeepClone(this);

            // ensure the name is unique
            detector.MakeNameUnique(Detect3D.Project.Current.GasProject.LineGasDetectors.ToList<Detector>());
            detector.AddEntitiesAfterDeserialization();

            Detect3D.Project.Current.GasProject.LineGasDetectors.Add(detector);
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, Detect3D.Project.Current.GasProject, @"LineGasDetectors");

            return detector;
        }
        #endregion

        #region Global Test Method

        /// <summary>
        /// Re-runs the blockage test for each project detector in turn.
        /// </summary>
        internal static void TestAllBeamBlockages()
        {
            foreach (LineGasDetector flame in Detect3D.Project.Current.GasProject.LineGasDetectors)
                flame.TestDetectorBlockage();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Walks backwards so that removals do not shift indexes still to be visited. Every
        /// detector except index 0 goes through RemoveWithoutNotify, which refuses one that is
        /// mid-update; index 0 is removed last through Remove.
        /// </summary>
        internal static void RemoveAll()
        {
            for (int i = Detect3D.Project.Current.GasProject.LineGasDetectors.Count - 1; i >= 0; i--)
                if (i > 0)
                    Detect3D.Project.Current.GasProject.LineGasDetectors[i].RemoveWithoutNotify();
                else
                    Detect3D.Project.Current.GasProject.LineGasDetectors[i].Remove();
        }

        /// <summary>
        /// Queues UpdateAllAction as one work unit with no completion callback.
        /// </summary>
        internal static void UpdateAll()
        {
            InsightApp.Current.AddWorkUnit(UpdateAllAction, null, @"Updating Open-Path Gas Detectors");
        }

        /// <summary>
        /// Rebuilds every out-of-date detector in parallel without project notifications, with
        /// indeterminate progress shown meanwhile.
        /// </summary>
        internal static void UpdateAllAction()
        {
            if (Detect3D.Project.Current.GasProject.LineGasDetectors == null)
                return;
            InsightApp.Current.MakeProgressIndeterminate(@"Updating Open-Path Gas Detectors");
            Parallel.For(0, Detect3D.Project.Current.GasProject.LineGasDetectors.Count, i => { Detect3D.Project.Current.GasProject.LineGasDetectors[i].RegenWithoutProjectNotify(null); });
            InsightApp.Current.ResetProgress();
        }

        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Member implementation of a property changed Event
        /// </summary>
        [field: NonSerialized]
        public override event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns whether the gas detector is currently valid.
        /// </summary>
        [Browsable(false)]
        public bool IsValid { get => isvalid;
            set
            {
                isvalid = value;
                // This change is raised through RaiseFromUI, not through Raise as the other
                // properties are.
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, @"IsValid");
            }
        }
        private bool isvalid;

        /// <summary>
        /// There is no object-level error; the indexer below reports validation per property.
        /// </summary>
        [Browsable(false)]
        public string Error => null;

        /// <summary>
        /// Returns a message for an invalid property and null otherwise; property names not listed
        /// are always valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case @"Origin":
                        if (Origin == null || !Origin.IsValid())
                            return @"Origin is not valid";
                        break;
                    case @"Point1":
                        if (Point1 == null || !Point1.IsValid())
                            return @"Point1 is not valid";
                        break;
                    case @"Point2":
                        if (Point2 == null || !Point2.IsValid())
                            return @"Point2 is not valid";
                        break;
                    case @"LowAlarm":
                        // The low alarm must be a non-negative number no higher than the high
                        // alarm. For example, low 6 with high 5 makes both LowAlarm and HighAlarm
                        // report an error.
                        if (double.IsNaN(LowAlarm.Value) || LowAlarm.Value < 0 || LowAlarm.Value > HighAlarm.Value)
                            return @"Low Alarm Setting is not valid";
                        break;
                    case @"HighAlarm":
                        if (double.IsNaN(HighAlarm.Value) || HighAlarm.Value < 0 || HighAlarm.Value < LowAlarm.Value)
                            return @"High Alarm Setting is not valid";
                        break;
                }
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Every property notification in this class goes through here, with this detector as
        /// sender.
        /// </summary>
        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}
