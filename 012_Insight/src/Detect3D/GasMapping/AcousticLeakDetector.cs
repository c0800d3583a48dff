/*
 * Models an acoustic gas-leak detector that sits in the gas project's detector list. Its coverage
 * is a solid of revolution: the full Range below and around the detector, shrinking smoothly to
 * UpRange straight up. Setting Range, UpRange, Azimuth or Elevation caches the sines and cosines,
 * marks the detector out of date and, once it is in the project, redraws its coverage mesh, model
 * and compasses. Coverage analysis calls VoxelFOVIntersection to sort whole voxels first and
 * CalcVisibilityOfPoint for single points. Both use the same radius profile as the drawn mesh, and
 * both treat fire references as never covered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Insight;
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using System.Drawing;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows.Input;
using Detect3D.Octrees;
using static Detect3D.Octrees.VoxelType;
using Insight.Common.Interfaces;

namespace Detect3D.GasMapping
{
    /// <summary>
    /// Acoustic detector exposed to the property grid; besides its own fields, it relies on the
    /// base Detector for Origin, labels, layers and entity management.
    /// </summary>
    [Obfuscation(Feature = "encryptmethod", Exclude = false)]
    [DisplayName("Acoustic Leak Detector")]
    [Serializable]
    public class AcousticLeakDetector : Detector, IAnalysisObject, IViewModel
    {
        /// <summary>
        /// Puts the detector at the zero point with zero azimuth and elevation; the null name makes
        /// the main constructor choose a numbered default name.
        /// </summary>
        internal AcousticLeakDetector() : this(new LengthPoint3D(0, 0, 0), 0, 0, null) {}

        /// <summary>
        /// Copies only position, orientation and name; Range and UpRange start again at their field
        /// defaults of 10 and 5.
        /// </summary>
        internal AcousticLeakDetector(AcousticLeakDetector another) : this(another.Origin, another.Azimuth, another.Elevation, another.Name) {}

        /// <summary>
        /// Compass meshes are rebuilt rather than serialized, so after deserialization this field
        /// holds no list until something regenerates it.
        /// </summary>
        [NonSerialized]
        List<Entity> azimuthCompassEntities = new List<Entity>();

        bool isUpToDate;
        string name;
        bool highlighted;
        bool enabled = true;

        /// <summary>
        /// The defaults keep UpRange no larger than Range, which the setters, the validation
        /// indexer and VoxelFOVIntersection all rely on.
        /// </summary>
        internal LengthPoint range = new LengthPoint(10f);
        internal LengthPoint upRange = new LengthPoint(5f);

        double azimuth;
        /// <summary>
        /// Angle as the user typed it, in degrees and in the project's azimuth convention; Azimuth
        /// holds the matching value in radians.
        /// </summary>
        double displayAzimuthInDegrees;
        double elevation;
        bool azimuthCompassVisible;
        [NonSerialized]
        List<Entity> elevationCompassEntities = new List<Entity>();
        bool elevationCompassVisible;
        /// <summary>
        /// Backing field for IsValid.
        /// </summary>
        bool isvalid;

        [Category("Information")]
        [Description("The name of the detector.")]
        [PropertyOrder(1)]
        public override string Name { get => name;
            set
            {
                name = value;
                // The label text is updated after the name change is raised, so it always mirrors
                // the current Name.
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Name");
                if (DetectorLabel != null)
                {
                    DetectorLabel.Text = Name;
                    Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "DetectorLabel");
                }
                AppViewModel.InvalidateViewport();
            }            
        }

        [Browsable(false)]
        public override bool IsUpToDate { get => isUpToDate;
            set
            {
                // The not-up-to-date event fires only on a true-to-false change and only for a
                // detector that belongs to the project.
                if (!value && isUpToDate && InProject)
                {
                    DetectorIsNotUpToDate(EventArgs.Empty);
                }

                isUpToDate = value;
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "IsUpToDate");

                // Becoming up to date ends any progress reporting, which also unblocks
                // RemoveWithoutNotify.
                if (isUpToDate && isReportingProgress)
                {
                    isReportingProgress = false;
                }

                // Every gas zone depends on detector coverage, so all zones are marked stale.
                // Transform clears communicateUpToDate to skip this cascade when it is called with
                // update set to false.
                if (!IsUpToDate && communicateUpToDate && InProject)
                {
                    foreach (var zone in Detect3D.Project.Current.GasProject.GasZones)
                    {
                        zone.IsUpToDate = false;
                    }
                    RefreshEntities();
                }
            }
        }

        public override bool Enabled
        {
            get => enabled; 
            set
            {
                // The change is recorded before assignment so the property event and the project
                // notification fire only on a real change. The not-up-to-date event, however,
                // fires on every set.
                var raiseEvent = value != enabled;
                enabled = value;
                DetectorIsNotUpToDate(EventArgs.Empty);

                EntityColor = entityColor; //Update DependentColors

                // While highlighted, the highlight colour is left alone; Highlighted restores
                // normal colours when it is turned off. Index 0 is the antenna and index 1 is the
                // box, as built by GenerateModelEntities.
                if (ModelEntities != null && !Highlighted)
                {
                    if (!enabled)
                    {
                        ModelEntities.ForEach(e => { e.Color = DisabledColor; });
                        if (PlumblineEntity != null)
                        { PlumblineEntity.ForEach(e => { e.Color = DisabledColor; }); }
                    }
                    else
                    {
                        ModelEntities[0].Color = System.Drawing.Color.Black;
                        ModelEntities[1].Color = System.Drawing.Color.Green;
                        if (PlumblineEntity != null)
                        { PlumblineEntity.ForEach(e => { e.Color = System.Drawing.Color.Black; }); }
                    }
                }

                if (raiseEvent)
                {
                    Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Enabled");
                    Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
                }

                AppViewModel.InvalidateViewport();
            } 
        }


        public override bool Highlighted
        {
            get => highlighted;
            set
            {
                highlighted = value;

                EntityColor = entityColor;

                if (ModelEntities != null)
                {
                    if (highlighted)
                    {
                        // The highlight colour is read from the current project settings each
                        // time, not cached.
                        ModelEntities.ForEach(e => { e.Color = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor; });
                    }
                    else
                    {
                        if (!enabled)
                        {
                            ModelEntities.ForEach(e => { e.Color = DisabledColor; });
                        }
                        else
                        {
                            ModelEntities[0].Color = System.Drawing.Color.Blue;
                            ModelEntities[1].Color = System.Drawing.Color.Black;
                        }
                    }
                }

                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Highlighted");
            }
        }


        [Category("Analysis")]
        [DisplayName("Range")]
        [Description("The maximum range of the acoustic leak detector. ")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint Range {
            get { return range; }
            set
            {
                // Null or negative input is silently ignored, so the property keeps its previous
                // value.
                if (value == null || value.Value < 0) { return; }
                range = value;
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Range");
                IsUpToDate = false;
                if (Detect3D.Project.Current.GasProject.AcousticDetectors.Contains(this))
                {
                    // UpRange is clamped down so it never exceeds Range. For example, setting
                    // Range to 3 while UpRange is 5 replaces UpRange with 3. This only happens
                    // once the detector is in the project's list.
                    if (Range.Value < UpRange.Value)
                    {
                        upRange = new LengthPoint(Range);
                        Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "UpRange");
                    }
                    RefreshEntities();
                }
            }
        }

        [Category("Analysis")]
        [DisplayName("Up Range")]
        [Description("The range vertically up from the acoustic detector - this is normally lower than the maximum range due to the microphone's directionality.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint UpRange
        {
            get { return upRange; }
            set
            {
                if (value == null || value.Value < 0) { return; }
                upRange = value;
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "UpRange");
                IsUpToDate = false;
                if (Detect3D.Project.Current.GasProject.AcousticDetectors.Contains(this))
                {
                    // This mirrors the Range setter. Raising UpRange to 12 while Range is 10 lifts
                    // Range to 12, so UpRange still never exceeds Range.
                    if (UpRange.Value > Range.Value)
                    {
                        range = new LengthPoint(UpRange);
                        Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Range");
                    }
                    RefreshEntities();
                }
            }
        }


        /// <summary>
        /// The sine and cosine values are cached by the Azimuth and Elevation setters, so
        /// RotateEntity and CalcVisibilityOfPoint do no trigonometry on the angles per call.
        /// </summary>
        [Browsable(false)]
        public double SinEl { get; private set; }
        [Browsable(false)]
        public double SinAz { get; private set; }
        [Browsable(false)]
        public double CosEl { get; private set; }
        [Browsable(false)]
        public double CosAz { get; private set; }


        [Browsable(false)]
        public double Azimuth
        {
            get => azimuth;
            set
            {
                // Only a real change marks the detector stale, but the cached trig values and the
                // display sync are refreshed every time.
                var raiseEvent = azimuth != value;

                azimuth = value;
                SinAz = Math.Sin(value);
                CosAz = Math.Cos(value);
                Insight.NotifyPropertyChanged.RaiseAndValidate(this.PropertyChanged, this, "Azimuth");

                if (raiseEvent)
                {
                    IsUpToDate = false;
                }

                // This keeps the degree value shown in the grid consistent when Azimuth is set
                // directly in radians.
                CheckDisplayAzimuthSync();
            }
        }

        [Category("Location and Orientation")]
        [DisplayName("Azimuth")]
        [Description("The angle of the detector in the horizontal plane.")]
        public double DisplayAzimuthInDegrees
        {
            get => displayAzimuthInDegrees;
            set
            {
                // The field is stored before Azimuth is assigned, so the sync check triggered by
                // the Azimuth setter compares against the new value and does not overwrite it.
                displayAzimuthInDegrees = value;
                double temp = displayAzimuthInDegrees;
                if (Detect3D.Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
                {
                    // The clockwise-from-Y convention is converted to the internal
                    // counter-clockwise-from-X angle. For example, a display value of 30 gives 90
                    // - 30 = 60 degrees, which becomes about 1.047 radians.
                    temp = 90 - temp;
                    temp = Utilities.LimitAngleToPositiveSingleCycle(temp);
                }
                Azimuth = Utilities.deg2rad(temp);

                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "DisplayAzimuthInDegrees");

                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }

                // The blockage test runs after every change to the display azimuth, even when the
                // value is the same.
                TestDetectorBlockage();
            }
        }

        [Browsable(false)]
        public double Elevation
        {
            get => elevation;
            set
            {
                var raiseEvent = elevation != value;
                elevation = value;
                SinEl = Math.Sin(value);
                CosEl = Math.Cos(value);
                // Elevation has no separate display field; DisplayElevationInDegrees converts this
                // radian value on every read.
                Insight.NotifyPropertyChanged.RaiseAndValidate(this.PropertyChanged, this, "Elevation");
                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }

                if (raiseEvent)
                {
                    IsUpToDate = false;
                }
            }
        }

        [Category("Location and Orientation")]
        [DisplayName("Elevation")]
        [Description("The angle of the detector in the vertical plane.")]
        public double DisplayElevationInDegrees { get => Utilities.rad2deg(Elevation); set => Elevation = Utilities.deg2rad(value); }

        [Category("Appearance")]
        [DisplayName("Show Compass Azimuth")]
        [Description("Shows a compass for the azimuth angle to help with positioning the detector.")]
        public bool AzimuthCompassVisible
        {
            get => azimuthCompassVisible;
            set
            {
                // Setting the current value again is a no-op, so the compass is never added to the
                // viewport twice.
                if (azimuthCompassVisible == value)
                { return; }

                azimuthCompassVisible = value;
                // only create the compass when first shown
                if (azimuthCompassVisible && azimuthCompassEntities == null)
                {
                    azimuthCompassEntities = GenerateAzimuthCompassEntities(Color.White);
                }

                // The same call adds or removes the entities, depending on the new visibility.
                AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, azimuthCompassVisible);
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "AzimuthCompassVisible");
            }
        }

        [Category("Appearance")]
        [DisplayName("Show Compass Elevation")]
        [Description("Shows a compass for the elevation angle to help with positioning the detector.")]
        public bool ElevationCompassVisible
        {
            get => elevationCompassVisible;
            set
            {
                if (elevationCompassVisible == value)
                { return; }

                elevationCompassVisible = value;
                // only create the compass when first shown
                if (elevationCompassVisible && elevationCompassEntities == null)
                {
                    elevationCompassEntities = GenerateElevationCompassEntities();
                }

                AppViewModel.Viewport.AddRemoveEntities(elevationCompassEntities, Layer, elevationCompassVisible);
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "ElevationCompassVisible");
            }
        }

        [Browsable(false)]
        public bool IsValid { get => isvalid; set { isvalid = value; Insight.NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "IsValid"); } }

        internal override Color DefaultModelColor => Color.Green;

        [Browsable(false)]
        public ICommand CopyRangeSettingsCommand { get => new DelegateCommand(CopyRangeSettings); }

        internal AcousticLeakDetector(LengthPoint3D origin, double azimuth = 0, double elevation = 0, string name = null)
        {
            // The default name numbers the detector after those already in the project, padded to
            // two digits. With two existing detectors, the name becomes "Acoustic Leak Detector
            // 03".
            Name = (name == null) ? "Acoustic Leak Detector " + (Detect3D.Project.Current.GasProject.AcousticDetectors.Count + 1).ToString("00") : name;

            // Origin is a new LengthPoint3D built from the argument's coordinates and unit, so
            // later changes to the argument do not move the detector.
            this.Origin = new LengthPoint3D(origin.X, origin.Y, origin.Z, origin.Unit);

            // Going through the setters rather than the fields fills the cached sine and cosine
            // values that GenerateAllEntities needs for rotation.
            Azimuth = azimuth;
            Elevation = elevation;
            GenerateAllEntities(Color.Black);

            // applied after entity generation
            EntityColor = Color.FromArgb(128, Color.DarkOrchid);

            DetectorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Origin), Name);
            PreviewLabel = ProjectOptions.DefaultLabel(Origin, "Preview: Acoustic Leak Detector");

            CreateDetectorInfoLabel();

            AppViewModel.InvalidateViewport();
            // The object is validated only after every property and label is in place.
            Validation.Validate(this);
        }

        internal override bool RemoveWithoutNotify()
        {
            if (Detect3D.Project.Current.GasProject.AcousticDetectors.Contains(this))
            {
                // Removal is refused while the detector is reporting progress, with a message to
                // the user. The method returns false in that case and also when the detector is
                // not in the project.
                if (isReportingProgress)
                {
                    InsightApp.IssueInfo("This item cannot be removed as it is currently updating. Please wait until the update is complete, and then remove the item.", "Remove Info");
                    return false;
                }

                Detect3D.Project.Current.GasProject.AcousticDetectors.Remove(this);
                RemoveEntities(true);
                AppViewModel.Viewport.RemoveLabel(DetectorLabel);
                return true;
            }
            return false;
        }

        internal override void NotifyProject()
        {
            Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
            AppViewModel.InvalidateViewport();
            Detect3D.Project.Current.GasProject.NotifyDisplayObjectsChanged();
        }

        internal override List<Entity> GenerateEntities(Color color, bool forPreview = false)
        {
            // The list stays empty when either range is zero, so the caller draws no coverage.
            var entities = new List<Entity>(1);

            if (Range.Value > 0 && UpRange.Value > 0)
            {
                // For UpRange > 0; 
                // R(a) = 0.5*(RUp + R0) + 0.5*(Ro - RUp)*cos(2*a)
                // a = 0..PI
                var theta = Utilities.linspace(-Math.PI / 2, Math.PI / 2, 51);
                // The 51 samples run from straight down (-PI/2) to straight up (PI/2) in the local
                // XZ half-plane. With Range 10 and UpRange 5, the radius is 10 at or below the
                // horizontal, 7.5 at PI/4 and 5 straight up.
                var pts = new Point3D[theta.Length];
                for (int j = 0; j < theta.Length; j++)
                {
                    var rad = calcRadius(theta[j]);
                    pts[j] = new Point3D(rad * Math.Cos(theta[j]), 0, rad * Math.Sin(theta[j]));
                };
                // The profile is revolved in 40 steps about the local Z axis. It is then moved to
                // Origin before RotateEntity, because the rotations pivot about Origin.
                var entity = Mesh.Revolve(pts, 0, 2 * Math.PI, Vector3D.AxisZ, Point3D.Origin, 40);
                entity.Translate(Origin.X, Origin.Y, Origin.Z);
                RotateEntity(entity);
                entities.Add(entity);
                // Preview meshes keep the caller's colour; otherwise the colour goes through
                // CheckColor first.
                entities.ForEach(e => { e.Color = forPreview ? color : CheckColor(color); });
                entities.ForEach(e => { e.ColorMethod = colorMethodType.byEntity; });
            }
            return entities;
        }

        internal override void GenerateAllEntities(Color color)
        {
            base.GenerateAllEntities(color);

            // The compasses are regenerated along with the coverage and model, so they follow the
            // new orientation.
            azimuthCompassEntities = GenerateAzimuthCompassEntities();
            elevationCompassEntities = GenerateElevationCompassEntities();
        }

        protected override void AddEntities(bool autoInvalidate = true)
        {
            base.AddEntities(autoInvalidate);

            // Compasses are only added when the detector is visible and the matching compass flag
            // is set.
            if (Visible)
            {
                if (AzimuthCompassVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, true, autoInvalidate);
                }

                if (ElevationCompassVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(elevationCompassEntities, Layer, true, autoInvalidate);
                }
            }
        }

        protected override void RemoveEntities(bool autoInvalidate = true)
        {
            base.RemoveEntities(autoInvalidate);

            // The removal conditions match AddEntities, so only compasses that could have been
            // added are removed.
            if (Visible && AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, false, autoInvalidate);
            }

            if (Visible && ElevationCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(elevationCompassEntities, Layer, false, autoInvalidate);
            }
        }

        private void RotateEntity(Entity e)
        {
            // First the entity is turned about the vertical axis through Origin by Azimuth. Then
            // it is tilted by Elevation about the horizontal axis through Origin that lies at
            // right angles to the azimuth direction, given by the point offset (-SinAz, CosAz, 0).
            e.Rotate(Azimuth, Vector3D.AxisZ, Origin);
            e.Rotate(-Elevation, Origin, new Point3D(Origin.X - SinAz, Origin.Y + CosAz, Origin.Z));
        }

        private double calcRadius(double angle) //angle = 0 to PI
        {
            // With equal ranges the shape is a sphere, so the cosine blend is skipped.
            if (UpRange.Value == Range.Value)
            { return Range.Value; }

            // Any angle outside 0..PI, including every angle below the horizontal, gets the full
            // Range.
            if (angle > Math.PI || angle < 0)
            { return Range.Value; }

            // The radius blends between Range at angle 0 and UpRange at PI/2. With Range 10 and
            // UpRange 4, diff is 3, so angle 0 gives 7 + 3 = 10, angle PI/4 gives 7 and angle PI/2
            // gives 7 - 3 = 4.
            var diff = 0.5 * (Range.Value - UpRange.Value);
            return 0.5 * (Range.Value + UpRange.Value) + diff * Math.Cos(2 * angle);
        }

        internal override List<Entity> GenerateModelEntities()
        {
            List<Entity> entities = new List<Entity>();

            // model information & dimensions
            double detOffset = 0.2032;
            double baseWidth = 0.1016;
            // With a baseWidth of 0.1016, the box is 0.3048 wide and deep and 0.21336 high.
            double boxWidth = 2 * (1.5 * baseWidth);
            double boxDepth = boxWidth;
            double boxHeight = 0.7 * boxWidth;

            // build up antenna using revolved profile
            var antProfile = new List<Point3D>() { new Point3D(baseWidth, 0, detOffset), new Point3D(baseWidth, 0, baseWidth) };
            int numGeoCurvePts = 5;
            double Angle = 0;
            // The step is PI/12, so five steps reach 75 degrees. The final point at (0,0,0) is
            // where the arc ends at 90 degrees, closing the antenna's rounded tip on the axis.
            double ConeCurveGeoStep = 0.5 * Math.PI / (numGeoCurvePts + 1);
            for (int k = 0; k < numGeoCurvePts; k++)
            {
                Angle += ConeCurveGeoStep;
                antProfile.Add(new Point3D(baseWidth * Math.Cos(Angle), 0, baseWidth * (1 - Math.Sin(Angle))));
            };
            antProfile.Add(new Point3D(0, 0, 0));

            // The profile is revolved in 20 steps without end caps.
            Mesh antEntity = Mesh.Revolve(antProfile, 0, 2 * Math.PI, Vector3D.AxisZ, Point3D.Origin, 20, capOnOpenEnds: false);
            antEntity.Color = Color.Black;

            Entity boxEntity = Mesh.CreateBox(boxDepth, boxWidth, boxHeight);
            // The box is centred on the Z axis and starts 0.01 below the top of the antenna
            // profile, so the two pieces overlap instead of leaving a gap.
            boxEntity.Translate(-0.5 * boxDepth, -0.5 * boxWidth, detOffset - 0.01);
            boxEntity.Color = ModelColor;

            // After this shift, the box centre sits 0.01 below the local origin and the antenna
            // tip hangs down at about -0.31. That matches the detection axis, which points
            // straight down at zero elevation.
            double offset = -(detOffset + 0.5 * boxHeight);
            antEntity.Translate(0, 0, offset);
            boxEntity.Translate(0, 0, offset);

            entities.Add(antEntity);
            entities.Add(boxEntity);

            // Both parts get the same translation and rotation as the coverage mesh, so model and
            // coverage stay aligned.
            foreach (var e in entities)
            {
                e.ColorMethod = colorMethodType.byEntity;
                e.Translate(Origin.X, Origin.Y, Origin.Z);
                RotateEntity(e);
            }
            return entities;
        }

        internal override void RegenInBackground(object param)
        {
            // Work is only queued when the detector is stale. The two variants differ only in the
            // completion callback, which decides whether detector-change listeners are notified.
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, $"Updating Acoustic Leak Detector '{Name}'");
            }
        }

        internal override void RegenWithoutProjectNotifyInBackground(object param = null)
        {
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompletedWithoutProjectNotify, $"Updating Acoustic Leak Detector '{Name}'");
            }
        }

        protected override void WorkCompleted()
        {
            WorkCompletedWithoutProjectNotify();

            Detect3D.Project.Current.GasProject.NotifyGasDetectorsChanged();
        }

        internal override void Transform(Transformation xform, bool update)
        {
            // When update is false, the IsUpToDate change below skips the gas-zone invalidation
            // and refresh. The flag is restored to true afterwards.
            communicateUpToDate = update;
            Origin.TransformBy(xform);
            DetectorLabel.AnchorPoint.TransformBy(xform);

            try
            {
                InfoLabel.AnchorPoint.TransformBy(xform);
            }
            catch (Exception) { }//not a problem if not there
            AppViewModel.CurrentBase.AssertObject(this);
            // The detector is marked stale after the origin and label anchors have moved and the
            // object has been asserted.
            IsUpToDate = false;

            communicateUpToDate = true;

            if (update)
            {
                RegenInBackground(null);
            }
        }

        public object AddDeepCloneToProject()
        {
            // The clone's name is made unique against the current acoustic detector list before it
            // is added, so two detectors never share a generated name.
            var another = this.DeepClone();
            another.MakeNameUnique(Detect3D.Project.Current.GasProject.AcousticDetectors.ToList<Detector>());
            another.AddEntitiesAfterDeserialization();
            Detect3D.Project.Current.GasProject.AcousticDetectors.Add(another);
            // The change notification is raised with the gas project as sender and
            // "AcousticDetectors" as the property name.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, Detect3D.Project.Current.GasProject, "AcousticDetectors");
            return another;
        }

        internal override string GetDetectorInfoString()
        {
            // The result is a multi-line label text: name, type, range, origin, then the displayed
            // azimuth and elevation in degrees.
            return Name + "\nAcoustic Leak Detector\nRange " + Range.ToString() + '\n' + Origin.ToString() +
                '\n' + DisplayAzimuthInDegrees.ToString() + '°' + " azimuth\n" + DisplayElevationInDegrees.ToString()
                + '°' + " elevation";
        }

        internal void SetRanges(LengthPoint max, LengthPoint up)
        {
            // The fields are assigned directly, skipping the setters' null and negative checks and
            // their cross-clamping, so the caller must pass a pair with up no larger than max.
            upRange = up;
            range = max;
            IsUpToDate = false;
            Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Range");
            Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "UpRange");
            RefreshEntities();
            if (Detect3D.Project.Current.GasProject.AcousticDetectors.Contains(this))
            {
                RefreshEntities();
            }
        }

        private void CopyRangeSettings(object obj)
        {
            foreach (var det in Detect3D.Project.Current.GasProject.AcousticDetectors)
            {
                // Each other detector gets new LengthPoint objects built from this detector's
                // values, rather than the same instances.
                if (!det.Equals(this))
                {
                    det.SetRanges(new LengthPoint(Range), new LengthPoint(UpRange));
                }
            }
        }

        internal override List<Entity> GenerateElevationCompassEntities(Color color)
        {
            // The compass lies in the vertical plane spanned by the straight-down direction and
            // the horizontal azimuth direction (CosAz, SinAz, 0), so it shows the tilt that
            // Elevation applies.
            var plane = new devDept.Geometry.Plane(Origin, Origin + new Vector3D(0, 0, -1), Origin + new Vector3D(CosAz, SinAz, 0));

            return GenerateCompassEntities(plane, color, 0, 90, false);
        }

        public void CheckDisplayAzimuthSync()
        {
            // The value is rounded to three decimals so that small errors from the
            // degree-to-radian round trip do not count as a change.
            var temp = Math.Round(Utilities.rad2deg(Azimuth), 3);
            if (Detect3D.Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
            {
                temp = 90 - temp;
            }

            // Both sides are normalised with LimitAngleToPositiveSingleCycle before comparing. The
            // field is only rewritten, and the event only raised, when they differ after that
            // normalisation.
            if (Utilities.LimitAngleToPositiveSingleCycle(temp) != Utilities.LimitAngleToPositiveSingleCycle(displayAzimuthInDegrees))
            {
                displayAzimuthInDegrees = Utilities.LimitAngleToPositiveSingleCycle(temp);
                Insight.NotifyPropertyChanged.Raise(this.PropertyChanged, this, "DisplayAzimuthInDegrees");
            }
        }

        public void RegenAzimuthCompassEntities()
        {
            if (AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(azimuthCompassEntities, Layer, false, false);//needed
            }

            // The compass is rebuilt even when hidden, so it is current the next time it is shown.
            azimuthCompassEntities = GenerateAzimuthCompassEntities(Color.White);
            if (AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(azimuthCompassEntities, Layer, true, true);
            }
        }

        /// <summary>
        /// Checks whether the voxel, by its center and bounding radius, lies within the detector's range.
        /// </summary>
        /// <param name="voxel">Voxel to check.</param>
        /// <returns>Intersection status of the voxel with the detector's range.</returns>
        internal override VoxelType VoxelFOVIntersection(ZoneVoxel voxel, CoverageReference reference)
        {
            // Acoustic detectors never cover fire references, so every voxel counts as outside.
            if (reference.Type == CoverageType.Fire)
            {
                return Outside;
            }

            var (x, y, z) = voxel.GetCenterPoint();
            var distOriginVoxel = Utilities.DistanceBetween(Origin, x, y, z);
            var boundingRadius = voxel.GetBoundingRadius();

            // If the voxel's nearest possible point is beyond Range, no direction can reach it.
            // For example, a distance of 12 with a bounding radius of 1 gives 11, which is more
            // than a Range of 10.
            if (distOriginVoxel - boundingRadius > Range.Value)
            {
                return Outside;
            }

            // UpRange is the smallest radius of the coverage shape, given that UpRange does not
            // exceed Range. A voxel whose farthest point is within UpRange is therefore covered in
            // every direction.
            if (distOriginVoxel + boundingRadius <= UpRange.Value)
            {
                return Inside;
            }

            // Voxels between the two bounds need a point-by-point check through
            // CalcVisibilityOfPoint.
            return Intersected;
        }

        internal override int CalcVisibilityOfPoint(ref double X, ref double Y, ref double Z, ref CoverageReference reference)
        {
            // A disabled detector sees nothing. The result is 1 for a visible point and 0
            // otherwise.
            if (!Enabled)
            { return 0; }

            if (reference.Type == CoverageType.Fire)
            {
                return 0;
            }

            //get point relative to detector centre
            var rx = X - Origin.X;
            var ry = Y - Origin.Y;
            var rz = Z - Origin.Z;
            //Get vector for ray from detector centre:
            var yx = SinEl * CosAz;
            // The axis (SinEl*CosAz, SinEl*SinAz, -CosEl) is a unit vector that points straight
            // down at zero elevation and tilts towards the azimuth direction as Elevation grows.
            var yy = SinEl * SinAz;
            var yz = -CosEl;
            //and calculate dist from detector centre
            var distsq = Math.Sqrt(rx * rx + ry * ry + rz * rz);

            if (distsq == 0) //if at detector centre, then visible
            { return 1; }

            // theta is the angle between the point's direction and the detector axis, from 0 along
            // the axis to PI directly opposite it.
            var theta = Math.Acos((rx * yx + ry * yy + rz * yz) / distsq);

            // Subtracting PI/2 maps theta onto the profile used by GenerateEntities. theta up to
            // PI/2 gives full Range, and theta = PI gives calcRadius(PI/2) = UpRange. With Range
            // 10 and UpRange 4, a point at theta = 3PI/4 at distance 8 is not visible, because the
            // limit there is 7.
            if (distsq > calcRadius(theta - 0.5 * Math.PI))
            { return 0; }
            else
            { return 1; }
        }

        private double CalcRDcsSquared(ref double X, ref double Y, ref double Z)
        {
            // This is the squared distance from (X, Y, Z) to Origin.
            return Utilities.Squared(X - Origin.X) + Utilities.Squared(Y - Origin.Y) + Utilities.Squared(Z - Origin.Z);
        }

        internal static void UpdateAll()
        {
            // The work unit is queued with no completion callback.
            InsightApp.Current.AddWorkUnit(UpdateAllAction, null, "Updating Acoustic Leak Detectors");
        }

        internal static void UpdateAllAction()
        {
            if (Detect3D.Project.Current.GasProject.AcousticDetectors == null)
            { return; }
            InsightApp.Current.MakeProgressIndeterminate("Updating Acoustic Leak Detectors");
            // Each detector regenerates in parallel without notifying the project, and progress is
            // reset once all of them are done.
            Parallel.For(0, Detect3D.Project.Current.GasProject.AcousticDetectors.Count, i =>
            {
                Detect3D.Project.Current.GasProject.AcousticDetectors[i].RegenWithoutProjectNotify();
            });
            InsightApp.Current.ResetProgress();
        }

        internal static void RemoveAll()
        {
            // The loop runs from the end so that removals never shift indices it has not yet
            // visited; an empty list skips it.
            for (int i = Detect3D.Project.Current.GasProject.AcousticDetectors.Count - 1; i >= 0; i--)
            {
                // Every detector except the one at index 0 is removed with RemoveWithoutNotify;
                // index 0 goes through Remove instead.
                if (i > 0)
                {
                    Detect3D.Project.Current.GasProject.AcousticDetectors[i].RemoveWithoutNotify();
                }
                else
                {
                    Detect3D.Project.Current.GasProject.AcousticDetectors[i].Remove();
                }
            }
        }

        [Browsable(false)]
        public string Error { get => null; }

        /// <summary>
        /// The indexer returns an error message for an invalid Origin, Range or UpRange, and null
        /// for valid values or any other column. Range and UpRange are also checked against each
        /// other, matching the clamping in their setters.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Origin):
                        if (Origin == null || !Origin.IsValid())
                            return "Origin is not valid";
                        break;
                    case nameof(Range):
                        if (Range.Value < 0 || Range.Value < UpRange.Value)
                            return "Range is not valid";
                        break;
                    case nameof(UpRange):
                        if (UpRange.Value < 0 || UpRange.Value > Range.Value)
                            return "Up Range is not valid";
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Subscribers are not serialized with the detector; the event starts with no handlers
        /// after deserialization.
        /// </summary>
        [field:NonSerialized]
        public override event PropertyChangedEventHandler PropertyChanged;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            // Base-class code and helpers raise this detector's PropertyChanged event through this
            // method.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}
