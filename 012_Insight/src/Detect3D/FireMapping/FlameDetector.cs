/*
 * Models one flame detector: its placement, aim, sensor model and on-screen entities, plus a
 * ray-cast picture of what it can see past the project geometry. calcTvalue fires a grid of rays
 * from the origin through an octree of the enabled geometry and stores in each ray the fraction T
 * of its length that is clear. It then refines the grid where neighbouring rays disagree.
 * CalcVisibilityOfPoint and VoxelFOVIntersection read that ray mesh to classify points and zone
 * voxels. Setting a property that changes the geometry marks the detector stale through
 * IsUpToDate, and the Regen and DoWork paths rebuild it. The casting scratch values are instance
 * fields, so two casts on one instance must not overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;

using devDept.Eyeshot.Entities;
using DEEntities = devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;


namespace Detect3D.FireMapping
{
    /// <summary>
    /// A class that contains all settings and analysis results for a flame detector.
    /// </summary>
    [Serializable()]
    [Obfuscation(Feature = "encryptmethod", Exclude = false)]
    [DisplayName("Flame Detector")]
    public class FlameDetector : Detector, IDataErrorInfo, ISerializable, IViewModel
    {
        #region Static Fields

        /// <summary>
        /// Offsets, in the next, doubled grid, of the five rays a subdivided quad adds, measured
        /// from its corner V0 as (i, j): (1,0) is mid V0-V1, (0,1) is mid V0-V3, (1,1) is the
        /// centre, (2,1) is mid V1-V2 and (1,2) is mid V3-V2.
        /// </summary>
        static readonly int[] iincr = { 1, 0, 1, 2, 1 };
        static readonly int[] jincr = { 0, 1, 1, 1, 2 };
        /// <summary>
        /// Half of each grid offset above, used as bilinear weights over the four parent corners
        /// when the elevation and radius of each new ray are built. For example, the centre ray has
        /// weights 0.5 and 0.5, so each corner contributes a quarter.
        /// </summary>
        static readonly double[] ifact = { 0.5, 0.0, 0.5, 1.0, 0.5 };
        static readonly double[] jfact = { 0.0, 0.5, 0.5, 0.5, 1.0 };

        #endregion Static Fields

        #region Private Fields

        bool vectorVisible = true;
        /// <summary>
        /// Checked together with isReportingProgress in ReportProgress. The parallel load update
        /// turns it off so that many detectors do not drive the single progress bar at once.
        /// </summary>
        private bool reportProgress = true;

        /// <summary>
        /// Not serialized. The compass entity lists are rebuilt by GenerateAllEntities, which
        /// OnDeserialization calls.
        /// </summary>
        [NonSerialized()]
        private List<Entity> azimuthCompassEntities = new List<Entity>();
        [NonSerialized()]
        private List<Entity> declinationCompassEntities = new List<Entity>();


        private double azimuth;
        private double elevation;
        private bool obstructedVisible;
        private bool aimingRayVisible;
        private double resolution; // this records the smallest unit cell size, i.e. the angle in radians between the smallest divisions in azimuth and elevation
        private FlameDetectorModel model;
        /// <summary>
        /// Kept in the range 0 to 4 by the NumRefinements setter. calcTvalue runs one casting pass
        /// more than this count.
        /// </summary>
        private int numRefinements;
        /// <summary>
        /// Written as false by every GetObjectData call. When the key is absent on load, the
        /// deserialization constructor treats the data as the older field-by-field format.
        /// </summary>
        private bool usesOldSerialization;

        [NonSerialized()]
        private List<Quad> QuadList;
        [NonSerialized()]
        private double[] azimuthRange;
        [NonSerialized()]
        private double[] elevationRange;

        /// <summary>
        /// Backing field for IsUpToDate. It is true only after a cast has filled RayMesh with T
        /// values that match the current settings.
        /// </summary>
        private bool isUpToDate;
        /// <summary>
        /// Scratch references for calcTvalue: ray is the ray being cast, and ray0 to ray3 are the
        /// four corners of the quad being tested for subdivision.
        /// </summary>
        [NonSerialized()]
        private Ray ray, ray0, ray1, ray2, ray3;

        // Vectors in the ray casting - named the exact same as the pseudocode version of the Moller-Trumbore algorithm, see https://topic.alibabacloud.com/a/cpu-efficient-triangle-ray-intersection-algorithm-ray-casting-moller-trumbore-_8_8_30614891.html
        // uses fewer operations and object creations as well
        [NonSerialized()]
        private Vector3D D, P, Q, T, E1, E2, TNormal, d;
        /// <summary>
        /// Results of the triangle test: u and v are the barycentric coordinates of the hit, t is
        /// the hit position as a fraction of the ray vector D, and a is the determinant, which is
        /// zero when the ray is parallel to the triangle.
        /// </summary>
        [NonSerialized()]
        private double u, v, t, a;
        /// <summary>
        /// Largest change of T per radian across a quad, along azimuth and along elevation. If
        /// either exceeds epsilon, the quad is split.
        /// </summary>
        [NonSerialized()]
        private double dtdEl, dtdAz;
        /// <summary>
        /// Angular width of the quad under test, and the largest spread between its corners in
        /// hit-plane angle and hit-plane offset. These spreads decide whether the corners hit one
        /// flat surface.
        /// </summary>
        [NonSerialized()]
        private double dAz, dEl, maxAngleDifference, maxOffsetDifference;
        /// <summary>
        /// Starts at the mesh azimuth spacing and is halved after each casting pass.
        /// </summary>
        [NonSerialized()]
        private double deltaAz;
        [NonSerialized()]
        private bool test1, test2, test3;
        [NonSerialized()]
        private double progInv;
        /// <summary>
        /// Threshold on the T gradients. calcTvalue sets it to zero, so any change in T between the
        /// corners of a quad triggers subdivision.
        /// </summary>
        [NonSerialized()]
        private double epsilon;
        /// <summary>
        /// minT is the smallest accepted hit fraction, so the cast ignores surfaces within a hair
        /// of the origin. numRefineInv is 1 / (passes) and scales the progress percentage.
        /// </summary>
        [NonSerialized()]
        private double minT, numRefineInv;
        /// <summary>
        /// Last percentage sent to the progress bar. Unchanged values are not sent again.
        /// </summary>
        private int currentProgress;
        private int numInLoop;
        [NonSerialized()]
        private double numElInv;
        /// <summary>
        /// True when the detector origin lies inside a leaf voxel of the octree. In that case every
        /// ray starts its traversal there, and none needs its own entry search.
        /// </summary>
        [NonSerialized()]
        private bool startingVoxelFound;
        /// <summary>
        /// Set once a triangle in the current voxel has shortened the ray. The traversal then stops
        /// stepping into further voxels.
        /// </summary>
        [NonSerialized()]
        private bool IntersectionInVoxel;
        /// <summary>
        /// M maps a cell of the current row-major grid (elevation × numAz + azimuth) to the index
        /// of its ray in RayMesh.Rays. N holds the grid cells of the five rays a split quad needs.
        /// </summary>
        [NonSerialized()]
        private int[] M, N;
        [NonSerialized()]
        private MeshQuad q;

        [NonSerialized()]
        private int progress, currentNumAz, currentNumEl, currentNumRays, newNumAz, newNumEl, newNumRays, numSubQuads;
        /// <summary>
        /// ii and jj are the coordinates of a split quad's V0 in the next grid; jval is the start
        /// of the current grid row; n is a ray index or a grid cell, depending on the step.
        /// </summary>
        [NonSerialized()]
        private int ii, jj, jval, n;
        /// <summary>
        /// Ray parameters during octree traversal: currentT is where the ray is, and exitT is where
        /// it leaves the current voxel. 1.0 is the far end of the ray.
        /// </summary>
        [NonSerialized()]
        private double exitT, currentT;
        /// <summary>
        /// One flag per cell of the current grid. Only flagged cells are cast in a pass, so after a
        /// refinement only the newly added rays are traced.
        /// </summary>
        [NonSerialized()]
        private bool[] currentIsActive;
        /// <summary>
        /// Corners of the box the octree is built over, and the scratch centroid of a hit triangle.
        /// </summary>
        [NonSerialized()]
        private Point3D minPoint, maxPoint, Centroid;
        /// <summary>
        /// Box around every project geometry item. It is used to clip the octree bounds so that
        /// rays reaching beyond the geometry do not enlarge the tree.
        /// </summary>
        [NonSerialized()]
        private Point3D overallGeometryMin, overallGeometryMax;
        #endregion Private Fields

        #region Public Properties

        private string name;
        /// <summary>
        /// The name of the detector.
        /// </summary>
        [Category("Information")]
        [Description("The name of the detector.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute(1)]
        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                // The floating name label and the info label both show the name, so each is
                // updated only if it already exists.
                if (DetectorLabel != null)
                {
                    DetectorLabel.Text = Name;
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DetectorLabel");
                }
                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }
                AppViewModel.InvalidateViewport(false);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override bool IsUpToDate
        {
            get
            {
                return isUpToDate;
            }
            set
            {
                // DetectorIsNotUpToDate is raised only on a change from true to false while the
                // detector is part of the project. Repeated false assignments do not raise it
                // again.
                if(value == false && isUpToDate == true && this.InProject)
                {
                    this.DetectorIsNotUpToDate(EventArgs.Empty);
                }
                isUpToDate = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                // When a cast that showed progress finishes, the bar is reset to zero and the flag
                // cleared, so later casts start clean.
                if (isUpToDate && isReportingProgress)
                {
                    this.ReportProgress(0);
                    isReportingProgress = false;
                }
                // This runs on every false assignment in a project. Fire zones are marked stale
                // unless Transform suppressed that through communicateUpToDate. The timing is
                // cleared, and a fresh RayMesh drops the old T values, so the obstructed view
                // shows the unobstructed shape until the next cast.
                if (!this.IsUpToDate && InProject)
                {
                    if (communicateUpToDate)
                    {
                        foreach (FireZone item in Detect3D.Project.Current.FireProject.FireZones)
                        {
                            item.IsUpToDate = false;
                        }
                    }
                    this.simulationTime = 0;
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "SimulationTime");
                    this.RayMesh = new RayMesh(this);
                    RefreshEntities();
                }
            }
        }

        /// <summary>
        /// The flame detector model associated with the flame detector.
        /// </summary>
        [Category("Information")]
        [DisplayName("Model")]
        [Description("The flame detector model associated with the flame detector.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute(2)]
        public FlameDetectorModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                if (model != null)
                {
                    // The squared range is cached so that CalcVisibilityOfPoint can reject far
                    // points without a square root. For example, a 20 m model gives 400.
                    ModelMaxRangeSquared = Insight.Common.Utilities.IntegerPower(model.MaxRange, 2);
                }
                // A model change always invalidates the cast, even when the new model is null, and
                // it refreshes the project database that lists the models in use.
                IsUpToDate = false;
                Detect3D.Project.Current.FireProject.RefreshProjectDatabase();
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }
            }
        }

        /// <summary>
        /// The multiplier applied to the model's maximum range, set by the default risk grade.
        /// </summary>
        [Category("Information")]
        [DisplayName("Model Multiplier")]
        [Description("The multiplier applied to the model's maximum range, set by the default risk grade.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute(10)]
        [ReadOnly(true)]
        internal double DisplayMultiplier
        {
            get
            {
                // When no default risk grade exists, the multiplier is 1, so the drawn field of
                // view uses the full model range.
                return RiskGrade.Default != null ? RiskGrade.Default.FOVMultiplier : 1;
            }
        }

        private bool enabled = true;

        /// <summary>
        /// The enabled state of the detector.
        /// </summary>
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute(3)]
        public override bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // tmp records whether the value really changed. Only a real change raises the
                // property and the project notification below, but the stale-detector event and
                // the recolouring run on every assignment.
                var tmp = !(value == enabled);
                enabled = value;

                DetectorIsNotUpToDate(EventArgs.Empty);
                // Reassigning EntityColor re-applies the enabled, disabled or highlight colour to
                // the field-of-view entities.
                EntityColor = entityColor;
                // While highlighted, the highlight colour wins, so model colours are only touched
                // when not highlighted. The enabled branch expects ModelEntities to have at least
                // two entries: the body in ModelColor and a second part in black.
                if (ModelEntities != null && !Highlighted)
                {
                    if (!enabled)
                    {
                        ModelEntities.ForEach(e => { e.Color = DisabledColor; });
                        VectorEntity[0].Color = DisabledColor;
                        AimingRayEntity.ForEach(e => { e.Color = DisabledColor; });
                        PlumblineEntity.ForEach(e => { e.Color = DisabledColor; });
                    }
                    else
                    {
                        ModelEntities[0].Color = ModelColor;
                        ModelEntities[1].Color = System.Drawing.Color.Black;
                        VectorEntity[0].Color = System.Drawing.Color.Yellow;
                        AimingRayEntity.ForEach(e => { e.Color = System.Drawing.Color.Red; });
                        PlumblineEntity.ForEach(e => { e.Color = System.Drawing.Color.Black; });
                    }
                }

                // Handling changes externally (not from constructor)
                if (tmp)
                {
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                    Detect3D.Project.Current.FireProject.NotifyFlameDetectorsChanged(null);
                }
            }
        }

        private bool highlighted = false;
        /// <summary>
        /// Set to true to highlight the detector in the main window.
        /// </summary>
        public override bool Highlighted
        {
            get
            {
                return highlighted;
            }
            set
            {
                // Colour precedence for the model and arrow is highlight first, then disabled
                // grey, then the normal colours. Setting EntityColor first applies the same order
                // to the field-of-view meshes.
                highlighted = value;
                EntityColor = entityColor;
                if (ModelEntities != null)
                {
                    if (highlighted)
                    {
                        ModelEntities.ForEach(e => { e.Color = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor; });
                        VectorEntity[0].Color = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor;
                    }
                    else if (!enabled)
                    {
                        ModelEntities.ForEach(e => { e.Color = DisabledColor; });
                        VectorEntity[0].Color = DisabledColor;
                    }
                    else
                    {
                        ModelEntities[0].Color = ModelColor;
                        ModelEntities[1].Color = System.Drawing.Color.Black;
                        VectorEntity[0].Color = System.Drawing.Color.Yellow;
                    }
                }
                AppViewModel.InvalidateViewport(false);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Gets the name of the model used for the display in the UI.
        /// </summary>
        [Browsable(false)]
        internal string DisplayModelName
        {
            get
            {
                // Throws when Model is null, unlike GetDetectorInfoString, which prints "null".
                return Model.Name;
            }
        }

        /// <summary>
        /// The angular resolution of the generated ray mesh.
        /// </summary>
        [Browsable(false)]
        internal double Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                // An equal value returns at once, so no notification, ray count update or
                // invalidation happens.
                if (resolution == value)
                {
                    return;
                }
                // Resolution never goes below 0.25° (about 0.00436 rad). For example, 0.1° entered
                // is stored as 0.25°, which keeps the base grid to at most about 1441 azimuth
                // columns.
                double minRes = Insight.Common.Utilities.deg2rad(0.25);
                value = Math.Max(value, minRes);
                resolution = value;
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Resolution"); // Need to notify because of display property.
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "NumRays");
                // TotalNumRays shows the base grid count, NumAz × NumEl, until a cast replaces it
                // with the real count including refinement rays.
                totalNumRays = NumRays;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TotalNumRays");
                // When the stored value equals the floor, the degree display may differ from what
                // was typed, so the display property is refreshed from the UI thread.
                if (resolution == minRes)
                {
                    Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayResolutionInDegrees");
                }
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// The angular resolution of the generated ray mesh in degrees.
        /// </summary>
        [Category("Ray Casting")]
        [DisplayName("Angular Resolution")]
        [Description("The resolution of the rays cast from the detector in degrees.")]
        public double DisplayResolutionInDegrees
        {
            get
            {
                // The value is rounded to two decimals for display. For example, 0.0174533 rad
                // shows as 1.
                return Math.Round(Insight.Common.Utilities.rad2deg(Resolution), 2);
            }
            set
            {
                Resolution = Insight.Common.Utilities.deg2rad(value);
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this);
            }
        }

        /// <summary>
        /// The number of adaptive refinements to perform.
        /// </summary>
        [Category("Ray Casting")]
        [DisplayName("Adaptive Refinements")]
        [Description("The number of adaptive refinements to perform.")]
        public int NumRefinements
        {
            get
            {
                return numRefinements;
            }
            set
            {
                if (numRefinements == value)
                {
                    return;
                }
                // The value is clamped to 0 to 4; for example, -3 gives 0 and 7 gives 4. The early
                // return compares the unclamped value, so assigning 7 again when 4 is stored still
                // runs the notifications and invalidation.
                numRefinements = value < 0 ? 0 : value;
                numRefinements = Math.Min(numRefinements, 4);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                totalNumRays = NumRays;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TotalNumRays");
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// The azimuth angle of the detector in radians.
        /// </summary>
        [Browsable(false)]
        internal double Azimuth
        {
            get
            {
                return azimuth;
            }
            set
            {
                if (azimuth == value)
                {
                    return;
                }
                azimuth = value;
                // Sine and cosine are cached because the visibility and frame conversion code
                // reads them often. The early return above means they are only refreshed when the
                // angle really changes.
                SinAz = Math.Sin(value);
                CosAz = Math.Cos(value);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
                IsUpToDate = false;
                // Keeps the degree field in step when the radian value is set directly, for
                // example by Transform or the constructor.
                CheckDisplayAzimuthSync();
            }
        }

        private double displayAzimuthInDegrees;

        /// <summary>
        /// The display azimuth in degrees.
        /// </summary>
        [Category("Location and Orientation")]
        [DisplayName("Azimuth")]
        [Description("The angle of the flame detector in the horizontal plane.")]
        public double DisplayAzimuthInDegrees
        {
            get
            {
                return displayAzimuthInDegrees;
            }
            set
            {
                // The typed value is stored as given and converted only for the internal angle.
                // With ClockwiseFromY, the internal counter-clockwise-from-X angle is 90 minus the
                // display value, wrapped into one positive turn. For example, 30 gives 60, and 135
                // gives -45 before wrapping.
                displayAzimuthInDegrees = value;
                double newAz = displayAzimuthInDegrees;
                if (Detect3D.Project.Current != null && Detect3D.Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
                {
                    newAz = 90 - newAz;
                    newAz = Insight.Common.Utilities.LimitAngleToPositiveSingleCycle(newAz);
                }
                Azimuth = Insight.Common.Utilities.deg2rad(newAz);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }
                // The Azimuth setter does not retest blockage, unlike Elevation, so the test runs
                // here after a display change.
                TestDetectorBlockage();
            }
        }

        /// <summary>
        /// The elevation angle of the detector in radians.  Positive points down
        /// </summary>
        [Browsable(false)]
        internal double Elevation
        {
            get
            {
                return elevation;
            }
            set
            {
                if (elevation == value)
                {
                    return;
                }
                elevation = value;
                // Cached like the azimuth trig values, and refreshed only when the elevation
                // actually changes.
                SinEl = Math.Sin(value);
                CosEl = Math.Cos(value);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
                IsUpToDate = false;
                TestDetectorBlockage();
            }
        }

        /// <summary>
        /// The declination angle of the detector in radians.  Positive points down.
        /// </summary>
        [Browsable(false)]
        public double Declination
        {
            get
            {
                // Declination is the negated elevation. For example, a declination of 10° stores
                // an elevation of -10° in radians.
                return -Elevation;
            }
            set
            {
                Elevation = -value;
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
                // Elevation has no display field of its own, so only the info label text needs
                // refreshing here.
                if (InfoLabel != null)
                {
                    UpdateDetectorInfoText();
                }
            }
        }

        /// <summary>
        /// The declination angle value in degrees.
        /// </summary>
        [Category("Location and Orientation")]
        [DisplayName("Declination")]
        [Description("The angle of the flame detector in the vertical plane. 0 degrees is horizontal, positive looks downwards.")]
        public double DisplayDeclinationInDegrees
        {
            get
            {
                // Converted on every read, with no rounding and no cached degree value.
                return Insight.Common.Utilities.rad2deg(Declination);
            }
            set
            {
                Declination = Insight.Common.Utilities.deg2rad(value);
            }
        }

        private double simulationTime = 0;

        /// <summary>
        /// The runtime in milliseconds.
        /// </summary>
        [Category("Ray Casting")]
        [DisplayName("Simulation time (ms)")]
        [Description("The wall-clock time taken to perform the ray casting analysis in milliseconds (read-only).")]
        public double SimulationTime
        {
            get
            {
                // Written by DoWork, RegenWithoutProjectNotify and the parallel load update as
                // whole milliseconds. It is reset to 0 whenever the detector becomes stale.
                return simulationTime;
            }
        }

        private int totalNumRays;
        /// <summary>
        /// The total number of rays cast.
        /// </summary>
        [Category("Ray Casting")]
        [DisplayName("Number of Rays")]
        [Description("The total number of rays cast for this flame detector (read-only).")]
        public int TotalNumRays
        {
            get
            {
                // Set from the resolution and refinement setters as the base grid count, and after
                // each cast as the real RayMesh ray count.
                return totalNumRays;
            }
        }

        /// <summary>
        /// The normal vector of the detector.
        /// </summary>
        [Browsable(false)]
        internal Vector3D Normal { get; set; }

        /// <summary>
        /// Set to true to display the detector in the main window.
        /// </summary>
        [Category("Appearance")]
        [Description("The visibility of the flame detector in the main window.")]
        public override bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Visibility changes are ignored while a progress-reporting cast runs, so entities
                // are not added or removed mid-update.
                if (isReportingProgress) { return; }
                visible = value;
                // Hiding removes every entity group and label whatever its own flag. Showing
                // re-adds each group with its own flag, so groups switched off stay hidden.
                if (!visible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(VectorEntity, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(AimingRayEntity, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(PlumblineEntity, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(ObstructedEntities, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);
                    
                    // Labels are removed only if the viewport holds them, because RemoveLabel is
                    // not guarded for absent labels here.
                    if (plumblineLabels != null) { plumblineLabels.ForEach(l => { if (AppViewModel.Viewport.Labels.Contains(l)) { AppViewModel.Viewport.RemoveLabel(l, false); } }); }
               
                    AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(declinationCompassEntities, Layer, false, true);

                    if (DetectorLabel != null) { AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, false, true); }
                }
                else
                {
                    AppViewModel.Viewport.AddRemoveEntities(VectorEntity, Layer, vectorVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(AimingRayEntity, Layer, aimingRayVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(PlumblineEntity, Layer, plumblineVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, modelVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(ObstructedEntities, Layer, obstructedVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, fovVisible, false);

                    if (plumblineLabels != null && plumblineVisible) { plumblineLabels.ForEach(l => { AppViewModel.Viewport.AddLabel(l, false); }); }

                    AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, azimuthCompassVisible, false);
                    AppViewModel.Viewport.AddRemoveEntities(declinationCompassEntities, Layer, declinationCompassVisible, false);

                    if (DetectorLabel != null && labelVisible)
                    {
                        AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, true, false);
                    }
                }
                AppViewModel.InvalidateViewport(false);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Set to true to display the For Your Information (FYI) coverage (which ignores obstruction effects).
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Unobstructed FOV")]
        [Description("Displays the unobstructed field-of-view. Visible must be set to True for this to have an effect.")]
        public override bool FOVVisible
        {
            get
            {
                return fovVisible;
            }
            set
            {
                fovVisible = value;
                // The group is shown only when both this flag and Visible are true. The same rule
                // applies to the other display toggles below.
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, fovVisible && visible, true);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Set to true to show the arrow in the main plot showing the detector vector direction.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Direction")]
        [Description("Displays an arrow in the main window showing the orientation of the flame detector. Visible must be set to True for this to have an effect.")]
        public bool VectorVisible
        {
            get
            {
                return vectorVisible;
            }
            set
            {
                vectorVisible = value;
                AppViewModel.Viewport.AddRemoveEntities(VectorEntity, Layer, vectorVisible && visible, true);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Set to true to show a line of sight line from the detector to assist with simple FYI estimation.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Aiming Ray")]
        [Description("Displays an ray along the centreline of the flame detector, which is useful for positioning. Visible must be set to True for this to have an effect.")]
        public bool AimingRayVisible
        {
            get
            {
                return aimingRayVisible;
            }
            set
            {
                aimingRayVisible = value;
                // The aiming ray is rebuilt when switched on, because its end point depends on the
                // current aim and on the T of the central ray.
                if (aimingRayVisible)
                {
                    AimingRayEntity = GenerateAimingRayEntities();
                }
                AppViewModel.Viewport.AddRemoveEntities(AimingRayEntity, Layer, aimingRayVisible && visible, true);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Set to true to display the obstructed field-of-view.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Obstructed FOV")]
        [Description("Displays the obstructed field-of-view. Visible must be set to True for this to have an effect.")]
        public bool ObstructedVisible
        {
            get
            {
                return obstructedVisible;
            }
            set
            {
                obstructedVisible = value;
                AppViewModel.Viewport.AddRemoveEntities(ObstructedEntities, Layer, obstructedVisible && visible, true);
                Insight.NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this);
            }
        }

        private bool azimuthCompassVisible = false;

        /// <summary>
        /// Set to true to display the compass displaying the Azimuth angle in the main plot.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Compass Azimuth")]
        [Description("Shows a compass for the azimuth angle to help with positioning the detector.")]
        public bool AzimuthCompassVisible
        {
            get
            {
                return azimuthCompassVisible;
            }
            set
            {
                if (azimuthCompassVisible == value)
                {
                    return;
                }
                azimuthCompassVisible = value;
                // The list is built only when missing. Otherwise the existing list is shown as is
                // and is not rebuilt for the current aim.
                if (azimuthCompassVisible && azimuthCompassEntities == null)
                {
                    azimuthCompassEntities = GenerateAzimuthCompassEntities(System.Drawing.Color.White);
                }
                AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, azimuthCompassVisible, true);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
            }
        }

        private bool declinationCompassVisible = false;

        /// <summary>
        /// Set to true to display the compass depicting the declination angle of the flame detector in the main plot.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Compass Declination")]
        [Description("Shows a compass for the declination angle to help with positioning the detector.")]
        public bool DeclinationCompassVisible
        {
            get
            {
                return declinationCompassVisible;
            }
            set
            {
                if (declinationCompassVisible == value)
                {
                    return;
                }
                declinationCompassVisible = value;
                if (declinationCompassVisible && declinationCompassEntities == null)
                {
                    declinationCompassEntities = GenerateDeclinationCompassEntities();
                }
                AppViewModel.Viewport.AddRemoveEntities(declinationCompassEntities, Layer, declinationCompassVisible, true);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
            }
        }

        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("The color of the field-of-view in the main window.")]
        public override System.Drawing.Color EntityColor
        {
            get
            {
                return entityColor;
            }
            set
            {
                // The chosen colour is always stored, even when the shown colour is overridden.
                // Disabled grey replaces it, and highlight replaces both.
                entityColor = value;
                System.Drawing.Color tmp = Enabled ? entityColor : DisabledColor;
                if (Highlighted)
                {
                    tmp = Detect3D.Project.Current.ProjectSettings.AutoHighlightColor;
                }
                if (Entities != null)
                {
                    Entities.ForEach(e => { e.Color = tmp; });
                }
                if (ObstructedEntities != null)
                {
                    ObstructedEntities.ForEach(e => { e.Color = tmp; });
                }
                AppViewModel.InvalidateViewport(false);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this);
            }
        }

        internal override System.Drawing.Color DefaultModelColor { get { return System.Drawing.Color.Red; } }

        [NonSerialized()]
        private List<Entity> obstructedEntities = new List<Entity>();
        /// <summary>
        /// This represents the obstructed field-of-view.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> ObstructedEntities
        {
            get
            {
                return obstructedEntities;
            }
            set
            {
                obstructedEntities = value;
            }
        }

        [NonSerialized()]
        private List<Entity> vectorEntity = new List<Entity>();
        /// <summary>
        /// The entity representing the arrow show the bearing of the detector.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> VectorEntity
        {
            get
            {
                return vectorEntity;
            }
            set
            {
                vectorEntity = value;
            }
        }

        [NonSerialized()]
        private List<Entity> aimingRayEntity = new List<Entity>();
        /// <summary>
        /// The entity representing the line of sight aiming ray entity.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> AimingRayEntity
        {
            get
            {
                return aimingRayEntity;
            }
            set
            {
                aimingRayEntity = value;
            }
        }

        /// <summary>
        /// Gets the number of azimuth rays.
        /// </summary>
        [Browsable(false)]
        internal int NumAz
        {
            get
            {
                // One column per resolution step round the full circle, plus a repeated seam
                // column. For example, 1° gives round(360) + 1 = 361. With no model the count is
                // 0.
                if (Model != null)
                {
                    return (int)(Math.Round(2 * Math.PI / Resolution) + 1);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets the number of elevation rays.
        /// </summary>
        [Browsable(false)]
        internal int NumEl
        {
            get
            {
                if (Model != null)
                {
                    // One row per resolution step up to the model's largest elevation angle, plus
                    // one. For example, a 45° limit at 1° gives 46 rows.
                    return (int)(Math.Round(Model.MaxElevationAngle / Resolution) + 1);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Get the total number of rays defining the detector solid angle.
        /// </summary>
        [Browsable(false)]
        internal int NumRays
        {
            get
            {
                // Base grid size before refinement. For example, 361 × 46 = 16606 rays.
                return NumAz * NumEl;
            }
        }

        /// <summary>
        /// A minimum required distance for a clear line of sight for a ray to the edge of the detector capability at full range sensing
        /// </summary>
        [Browsable(false)]
        internal double MinObstructionRange { get; set; }

        /// <summary>
        /// The sine of the elevation angle.
        /// </summary>
        [Browsable(false)]
        internal double SinEl { get; private set; }

        /// <summary>
        /// The sine of the azimuth angle.
        /// </summary>
        [Browsable(false)]
        internal double SinAz { get; private set; }

        /// <summary>
        /// The cosine of the elevation angle.
        /// </summary>
        [Browsable(false)]
        internal double CosEl { get; private set; }

        /// <summary>
        /// The cosine of the azimuth angle.
        /// </summary>
        [Browsable(false)]
        internal double CosAz { get; private set; }

        /// <summary>
        /// The multiplier set by the default risk grade or project specific multiplier.
        /// </summary>
        [Browsable(false)]
        internal double Multiplier { get; set; }

        [NonSerialized()]
        private RayMesh rayMesh;

        /// <summary>
        /// The square of the model's maximum range.  This is used to speed up the hit testing in the CalcVisibilityOfPoint function.
        /// </summary>
        [Browsable(false)]
        internal double ModelMaxRangeSquared { get; set; }

        /// <summary>
        /// The flame detector's ray mesh.
        /// </summary>

        [Browsable(false)]
        internal RayMesh RayMesh
        {
            get
            {
                return rayMesh;
            }
            set
            {
                rayMesh = value;
            }
        }

        /// <summary>
        /// Gets the number of azimuth angles.
        /// </summary>
        [Browsable(false)]
        internal double NumAzimuth
        {
            get
            {
                // Number of azimuth cells, one fewer than the column count. CalcVisibilityOfPoint
                // uses it to turn an azimuth into a cell index.
                return this.RayMesh.naz - 1;
            }
        }

        /// <summary>
        /// Gets the number of elevation angles.
        /// </summary>
        [Browsable(false)]
        internal double NumElevation
        {
            get
            {
                return this.RayMesh.nel - 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we must serialize the rayMesh and run for the first time after deserializing (this is because we do not want to do these actions silently).
        /// </summary>
        [Browsable(false)]
        internal bool UpdateOnDeserialization { get; set; }

        /// <summary>
        /// Lowest triangle count and deepest level passed to the octree build in calcTvalue.
        /// Changing either invalidates the cast.
        /// </summary>
        private int octreeNumTriangles = 8;
        /// <summary>
        /// The octree minimum number of triangles.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Octree Min Triangles")]
        internal int OctreeNumTriangles { get {return octreeNumTriangles; } set { octreeNumTriangles = value; IsUpToDate = false; } }

        private int octreeNumLevels=12;
        /// <summary>
        /// The octree maximum depth/levels.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Octree Max Level")]
        internal int OctreeNumLevels { get { return octreeNumLevels; } set { octreeNumLevels = value; IsUpToDate = false; } }
       
        /// <summary>
        /// The number of Octree Levels that have been refined by Ray Triangle Intersections.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Octree Levels Used")]
        internal int OctreeNumLevelsUsed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the detector is selected.
        /// </summary>
        [Browsable(false)]
        internal bool IsSelected { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FlameDetector"/> class.
        /// </summary>
        /// <param name="quiet"> Used to suppress screen updates when initializing from a deserialization or copying. </param>
        internal FlameDetector(bool quiet = false) : this(Detect3DAppSetup.Singleton.DefaultModelDatabase.Models[0], new Point3D(0, 0, 0), 0.0, 0.0, Insight.Common.Utilities.deg2rad(1), 2, null, quiet: quiet)
        {
          
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlameDetector"/> class from an existing instance.
        /// Used for cloning.
        /// </summary>
        /// <param name="another"> The instance of the flame detector to clone. </param>
        /// <param name="quiet"> Used to suppress screen updates when initializing from a copying. </param>
        /// <param name="initializeRayMesh">Used to suppress the ray mesh initialization.</param>
        internal FlameDetector(FlameDetector another, bool quiet = false, bool initializeRayMesh = true) : this(another.Model, another.Origin, another.Azimuth, another.Elevation, another.Resolution,
            another.NumRefinements, another.Name, quiet, initializeRayMesh)
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlameDetector"/> class.
        /// </summary>
        /// <param name="fdmodel"> The flame detector model. </param>
        /// <param name="origin"> The origin. </param>
        /// <param name="azimuth"> The azimuth. </param>
        /// <param name="elevation"> The elevation. </param>
        /// <param name="resolution"> The resolution. </param>
        /// <param name="numRefinements"> The number of refinements. </param>
        /// <param name="name"> The name of the flame detector. </param>
        /// <param name="quiet"> Used to suppress screen updates when initializing from a deserialization or copying. </param>
        /// <param name="initializeRayMesh">Used to suppress the ray mesh initialization.</param>
        internal FlameDetector(FlameDetectorModel fdmodel, Point3D origin, double azimuth, double elevation, double resolution, int numRefinements = 0, string name = null, bool quiet = false, bool initializeRayMesh = true)
        {
            // With no name given, the name comes from the project's detector count plus one, in
            // two digits. For example, with four detectors the new one is "Flame Detector 05".
            this.Name = name == null ? "Flame Detector " + (Detect3D.Project.Current.FireProject.FlameDetectors.Count + 1).ToString("00") : name;
            // Quiet construction sets the backing field so the Model setter's invalidation,
            // database refresh and label update are skipped. The squared range is still needed by
            // CalcVisibilityOfPoint.
            if (quiet)
            {
                model = fdmodel;
                this.ModelMaxRangeSquared = Insight.Common.Utilities.IntegerPower(model.MaxRange, 2);
            }
            else
            {
                Model = fdmodel;
            }
            this.Origin = new LengthPoint3D(origin.X, origin.Y, origin.Z);
            this.Azimuth = azimuth;
            this.Elevation = elevation;
            // Explicit trig is needed because the Azimuth and Elevation setters return early when
            // the value equals the current one. A zero angle therefore never reaches them from a
            // fresh object, and without this SinAz and CosAz would both stay 0.
            this.SinAz = Math.Sin(azimuth);
            this.CosAz = Math.Cos(azimuth);
            this.SinEl = Math.Sin(elevation);
            this.CosEl = Math.Cos(elevation);
            // Resolution is set after the model because its setter reads NumRays, which is 0 while
            // Model is null.
            this.Resolution = resolution;
            this.NumRefinements = numRefinements;
            if (initializeRayMesh)
            {
                // Suppressed by clones that supply the ray mesh themselves. The mesh built here
                // holds no cast results yet, because the setters above have marked the detector
                // stale.
                this.RayMesh = new RayMesh(this);
            }
            if (quiet == false)
            {
                // Entities and labels are built only for a visible, non-quiet detector. Quiet
                // copies get them later, for example through AddEntitiesAfterDeserialization.
                this.InitializeEntitiesAndLabels();
            }
            Validation.Validate(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlameDetector"/> class.
        /// Used for deserialization.
        /// </summary>
        /// <param name="info"> The information. </param>
        /// <param name="context"> The context. </param>
        internal FlameDetector(SerializationInfo info, StreamingContext context)
        {
            // Reading a key that is not present throws, so the absence of the flag is what marks
            // the older format.
            try
            {
                this.usesOldSerialization = (bool)info.GetValue("usesOldSerialization", typeof(bool));
            }
            catch (Exception)
            {
                this.usesOldSerialization = true;
            }
            if (usesOldSerialization)
            {
                DeserializeOldFormat(info);
            }
            else
            {
                DeserializeNewFormat(info);
            }
        }

        /// <summary>
        /// Builds every entity, then sets a half-transparent colour, which recolours the
        /// field-of-view meshes through the EntityColor setter. It then creates the name, preview
        /// and info labels at the origin and redraws.
        /// </summary>
        internal void InitializeEntitiesAndLabels()
        {
            GenerateAllEntities(System.Drawing.Color.Black);
            EntityColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Chartreuse);
            DetectorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Origin), Name);
            PreviewLabel = ProjectOptions.DefaultLabel(Origin, "Preview: Flame Detector");
            this.CreateDetectorInfoLabel();
            AppViewModel.InvalidateViewport(false);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets the detector info string.  This is used to update the detector info text in the main window.
        /// </summary>
        /// <returns> The detector information text. </returns>
        internal override string GetDetectorInfoString()
        {
            // Produces five lines: name, model, origin, azimuth and declination. For example: "FD
            // 01\nX Flame Detector\n(1, 2, 3)\n90° azimuth\n10° declination".
            var modelName = Model == null ? "null" : Model.Name;
            return Name + "\n" + modelName + " Flame Detector" + "\n" + Origin.ToString() + "\n" + DisplayAzimuthInDegrees.ToString() + "° azimuth\n" + DisplayDeclinationInDegrees.ToString() + "° declination";
        }

        /// <summary>
        /// Removes the detector from the project list, viewport and optimizations without the
        /// project-wide notification. It refuses during a progress-reporting cast and returns
        /// false, and it also returns false when the detector is not in the project.
        /// </summary>
        internal override bool RemoveWithoutNotify()
        {
            if (Detect3D.Project.Current.FireProject.FlameDetectors.Contains(this))
            {
                if (isReportingProgress)
                {
                    InsightApp.IssueInfo("This item cannot be removed as it is currently updating. Please wait until the update is complete, and then remove the item.", "Remove Info");
                    return false;
                }
                Detect3D.Project.Current.FireProject.FlameDetectors.Remove(this);
                RemoveEntities();
                AppViewModel.Viewport.RemoveLabel(DetectorLabel, false);
                AppViewModel.Viewport.RemoveLabel(InfoLabel, false);
                RemoveFromOptimizations();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the detector out of the initial layout of every fire zone's optimization that has
        /// a problem definition. It then refreshes that layout's notifications and location values.
        /// </summary>
        private void RemoveFromOptimizations()
        {
            foreach (var fireZone in Detect3D.Project.Current.FireProject.FireZones)
            {
                if (fireZone.Optimization != null && fireZone.Optimization.ProblemDefinition != null)
                {
                    // The problem definition is taken to be a flame detector layout. The result of
                    // the as cast is used without a null check.
                    var ddefinition = fireZone.Optimization.ProblemDefinition as Detect3D.Optimization.FlameDetectorLayout;
                    if (ddefinition.Settings.InitialLayout.Contains(this))
                    {
                        ddefinition.Settings.InitialLayout.Remove(this);
                        ddefinition.Settings.NotifyInitialLayoutChanged();
                        ddefinition.Settings.UpdateAllLocationValues();
                    }
                }
            }
        }

        /// <summary>
        /// Raises the project-level notifications after a change: the detector list, display
        /// objects and project database, then redraws the viewport.
        /// </summary>
        internal override void NotifyProject()
        {
            Detect3D.Project.Current.FireProject.NotifyFlameDetectorsChanged(null);
            AppViewModel.InvalidateViewport(false);
            Detect3D.Project.Current.FireProject.NotifyDisplayObjectsChanged();
            Detect3D.Project.Current.FireProject.RefreshProjectDatabase();
        }

        /// <summary>
        /// Adds to the viewport only the groups whose flags are on, and only while Visible is true.
        /// </summary>
        protected override void AddEntities(bool autoInvalidate = true)
        {
            if (Visible)
            {
                if (FOVVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, autoInvalidate);
                }

                if (ObstructedVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(ObstructedEntities, Layer, true, autoInvalidate);
                }

                if (ModelVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, true, autoInvalidate);
                }

                if (VectorVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(VectorEntity, Layer, true, autoInvalidate);
                }
            }
            // The aiming ray and plumb line are rebuilt on every call, visible or not, because
            // both depend on the current position and cast result.
            AimingRayEntity = GenerateAimingRayEntities();
            PlumblineEntity = GeneratePlumbLineEntities(); 
            if (Visible)
            {
                if (AimingRayVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(AimingRayEntity, Layer, true, autoInvalidate);
                }

                if (PlumblineVisible)
                {
                    AddPlumblineEntities(autoInvalidate);
                }

                if (AzimuthCompassVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, true, autoInvalidate);
                }

                if (DeclinationCompassVisible)
                {
                    AppViewModel.Viewport.AddRemoveEntities(declinationCompassEntities, Layer, true, autoInvalidate);
                }
            }
            // Reassigning the label flag runs its setter, which shows or hides the label to match.
            this.LabelVisible = labelVisible;
        }

        /// <summary>
        /// Mirrors AddEntities: it removes only the groups that would be on screen, then hides both
        /// labels without any condition.
        /// </summary>
        protected override void RemoveEntities(bool autoInvalidate = true)
        {
            if (Visible && FOVVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, autoInvalidate);
            }
            if (Visible && ObstructedVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(ObstructedEntities, Layer, false, autoInvalidate);
            }
            if (Visible && ModelVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, false, autoInvalidate);
            }
            if (Visible && VectorVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(VectorEntity, Layer, false, autoInvalidate);
            }
            if (Visible && AimingRayVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(AimingRayEntity, Layer, false, autoInvalidate);
            }
            if (Visible && PlumblineVisible)
            {
                RemovePlumblineEntities(autoInvalidate);
            }
            if (Visible && AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(azimuthCompassEntities, Layer, false, autoInvalidate);
            }
            if (Visible && DeclinationCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntities(declinationCompassEntities, Layer, false, autoInvalidate);
            }
            AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, false, true);
            AppViewModel.Viewport.SetLabelVisibility(InfoLabel, false, true);
        }



        /// <summary>
        /// Rebuilds the field-of-view, obstructed, arrow, model and compass entities. The aiming
        /// ray and plumb line are left to AddEntities.
        /// </summary>
        internal override void GenerateAllEntities(System.Drawing.Color color)
        {
            Entities = GenerateEntities(color, false);
            ObstructedEntities = GenerateObstructedEntities(color);
            VectorEntity = GenerateVectorEntity();
            ModelEntities = GenerateModelEntities();
            azimuthCompassEntities = GenerateAzimuthCompassEntities();
            declinationCompassEntities = GenerateDeclinationCompassEntities();
        }

        /// <summary>
        /// Queues a background cast only when stale. On completion only the detector itself
        /// updates; the project list is not notified.
        /// </summary>
        internal override void RegenWithoutProjectNotifyInBackground(object param)
        {
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompletedWithoutProjectNotify, "Updating Flame Detector '" + Name + "'");
            }
        }

        /// <summary>
        /// Same queueing as the method above, but its completion handler also notifies the
        /// project's detector list.
        /// </summary>
        internal override void RegenInBackground(object param)
        {
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Flame Detector '" + Name + "'");
            }
        }

        /// <summary>
        /// Runs on the worker: it casts the rays and retests blockage, and times both together. It
        /// does not mark the detector up to date; the completion handlers do that.
        /// </summary>
        protected override void DoWork()
        {
            currentProgress = 0;
            isReportingProgress = true;
            DateTime t0 = DateTime.UtcNow;
            calcTvalue();
            TestDetectorBlockage();
            DateTime t1 = DateTime.UtcNow;
            simulationTime = Math.Round((t1 - t0).TotalMilliseconds);
        }

        protected override void WorkCompleted()
        {
            WorkCompletedWithoutProjectNotify();
            Detect3D.Project.Current.FireProject.NotifyFlameDetectorsChanged(null);
        }

        /// <summary>
        /// Marking up to date here also resets the progress bar, because DoWork set
        /// isReportingProgress. RefreshEntities then redraws with the new cast.
        /// </summary>
        protected override void WorkCompletedWithoutProjectNotify()
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "SimulationTime");
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayMultiplier");
            IsUpToDate = true;
            RefreshEntities();
        }

        /// <summary>
        /// Synchronous rebuild followed by the project notification. The parameter is passed
        /// through to both calls.
        /// </summary>
        protected override void Regen(object param)
        {
            RegenWithoutProjectNotify(param);
            Detect3D.Project.Current.FireProject.NotifyFlameDetectorsChanged(param);
        }

        internal override void RegenWithoutProjectNotify(object param)
        {
            if (!IsUpToDate)
            {
                // When given, the parameter must be a boxed bool; true turns on progress reporting
                // for this cast.
                if (param != null && (bool)param)
                {
                    this.isReportingProgress = true;
                }
                // Old entities come off the viewport first, because GenerateAllEntities replaces
                // the lists and the old ones could no longer be removed.
                RemoveEntities(true);
                DateTime t0 = DateTime.UtcNow;
                calcTvalue();
                DateTime t1 = DateTime.UtcNow;
                simulationTime = Math.Round((t1 - t0).TotalMilliseconds);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "SimulationTime");
                // Marked up to date before the entities are built, because
                // GenerateObstructedEntities uses the cast result only when IsUpToDate is true.
                IsUpToDate = true;
                GenerateAllEntities((EntityColor));
                AddEntities();
            }
        }

        /// <summary>
        /// The same as RegenWithoutProjectNotify except it doesn't touch the UI
        /// </summary>
        /// <param name="param"></param>
        internal void RegenWithoutProjectNotifySilent(object param = null)
        {
            // Casts with no progress, no entity rebuild and no timing. This suits callers that
            // only need the ray mesh for visibility queries.
            if (!IsUpToDate)
            {
                this.isReportingProgress = false;
                calcTvalue();
                IsUpToDate = true;
            }
        }

        /// <summary>
        /// Generates the FOV entities (not obstructed).
        /// </summary>
        /// <param name="color"> The color. </param>
        /// <param name="forPreview"> if set to <c> true </c> [for preview]. </param>
        /// <returns> the FOV entity. </returns>
        internal override System.Collections.Generic.List<Entity> GenerateEntities(System.Drawing.Color color, bool forPreview = false)
        {
            // Previews keep the given colour, while normal entities pass it through CheckColor.
            // The mesh is not selectable, so clicks reach other objects.
            List<Entity> entity = new List<Entity>(1);
            entity.Add(GetUnobstructedFOVMesh());
            entity[0].Color = forPreview ? color : CheckColor(color);               
            entity[0].ColorMethod = colorMethodType.byEntity;
            entity[0].Selectable = false;
            return entity;
        }

        internal override List<Entity> GenerateModelEntities()
        {
            // The model supplies its body entities already placed at the origin and turned to the
            // aim. Each is coloured through CheckColor.
            List<Entity> entities = Model.ModelEntities(Origin, Azimuth, Elevation);
            entities.ForEach(e => e.Color = CheckColor(ModelColor));
            return entities;
        }

        /// <summary>
        /// Generate the obstructed field-of-view entities.
        /// </summary>
        /// <param name="color"> The color. </param>
        /// <returns> the obstructed entity. </returns>
        private List<Entity> GenerateObstructedEntities(System.Drawing.Color color)
        {
            List<Entity> entity = new List<Entity>(1);
            entity.Add(GetObstructedFOVMesh());
            // While stale, the mesh is the unobstructed shape, because GetObstructedFOVMesh falls
            // back to it. It is drawn in the disabled colour to show that it does not reflect
            // obstructions.
            entity[0].Color = IsUpToDate ? CheckColor(color) : DisabledColor; 
            entity[0].ColorMethod = colorMethodType.byEntity;
            return entity;
        }
        
        /// <summary>
        /// Generate the arrow entity.
        /// </summary>
        /// <returns> the arrow entity.</returns>
        private List<Entity> GenerateVectorEntity()
        {
            Entity entity;
            // Sizes are given in feet and multiplied by 0.3048 to get metres: 0.125 ft becomes
            // 0.0381 m and 2.5 ft becomes 0.762 m.
            double mag = 0.125 * 0.3048;
            double sizeScale = 2.5 * 0.3048;
            entity = Mesh.CreateArrow(mag, sizeScale, 3 * mag, 0.5 * sizeScale, 20, meshNatureType.RichSmooth);
            entity.Color = CheckColor(System.Drawing.Color.Yellow);
            entity.ColorMethod = colorMethodType.byEntity;
            // The arrow is rotated while still at the world origin and moved afterwards, so the
            // rotation does not swing it around the origin of the world.
            Insight.Common.Utilities.RotateEntity(Azimuth, Elevation, ref entity);
            entity.Translate(Origin.X, Origin.Y, Origin.Z);
            List<Entity> entity1 = new List<Entity>(1);
            entity1.Add(entity);
            return entity1;
        }

        /// <summary>
        /// Generate the aiming ray entities.
        /// </summary>
        /// <returns> the aiming ray entity.</returns>
        private List<Entity> GenerateAimingRayEntities()
        {
            // Direction of the central ray, with length R, the scaled range. Adding π/2 turns the
            // declination into the polar angle sph2cartV expects. RayMesh must hold at least one
            // ray.
            var v = Insight.Common.Utilities.sph2cartV(Azimuth, Declination + (Math.PI / 2), RayMesh.Rays[0].R);
            var endPt = new Point3D();
            // T below 1 means the central cast hit something, so the line stops at the hit, Origin
            // + T·v.
            if (RayMesh.Rays[0].T < 1.0)
            {
                endPt = Origin + RayMesh.Rays[0].T * v;
            }
            else
            {
                int dt = 4;
                double tend = 1;
                try
                {
                    tend = Geometry.RayIntersection(Origin, dt * v, Detect3D.Project.Current.Geometry.Where(g => g.Enabled == true).ToList());
                }
                catch (Exception)
                {
                   // An error in RayIntersection indicates that it was run in parallel with other processes which is okay
                }
                endPt = Origin + tend * (dt * v);
            }
            var lines = new List<Entity>(1);
            Entity l = new Line(Origin, endPt);
            l.LineWeight = 2;
            l.LineWeightMethod = colorMethodType.byEntity;
            lines.Add(l);
            // A small sphere of radius 0.06 marks the end point of the aiming line.
            Entity sphere = Mesh.CreateSphere(0.06, 10, 10);
            sphere.Translate(new Vector3D(Point3D.Origin, endPt));
            lines.Add(sphere);

            foreach (var item in lines)
            {
                item.Color = System.Drawing.Color.Red;
                item.ColorMethod = colorMethodType.byEntity;
            }

            return lines;
        }


        internal override List<Entity> GenerateDeclinationCompassEntities(System.Drawing.Color color)
        {
            // Vertical plane through the origin that holds the horizontal aim direction and the Z
            // axis. The compass spans -90° to 90° within it.
            Plane P = new Plane(Origin, Origin + new Vector3D(CosAz, SinAz, 0), Origin + new Vector3D(0, 0, 1));
            return GenerateCompassEntities(P, color, -90, 90, true, 0, 0);
        }


        /// <summary>
        /// The old entities must leave the viewport before the list is replaced, or they could no
        /// longer be found and removed.
        /// </summary>
        internal void RegenAzimuthCompassEntities()
        {
            if (AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(azimuthCompassEntities, Layer, false, false);
            }
            azimuthCompassEntities = GenerateAzimuthCompassEntities(System.Drawing.Color.White);
            if (AzimuthCompassVisible)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(azimuthCompassEntities, Layer, true, true);
            }
        }
        #endregion Methods

        #region ICommand Properties

        /// <summary>
        /// Gets a command that cycles through the field-of-view display options.
        /// </summary>
        [Browsable(false)]
        public ICommand ToggleFOVCommand
        {
            get
            {
                return new DelegateCommand(ToggleFOVs);
            }
        }

        /// <summary>
        /// Cycles the two field-of-view meshes: both on becomes both off, both off becomes
        /// unobstructed only, and one on swaps to the other. Starting from off, repeated clicks
        /// therefore alternate between the two single views.
        /// </summary>
        private void ToggleFOVs(object obj)
        {
            if (this.FOVVisible && this.ObstructedVisible)
            {
                this.FOVVisible = false;
                this.ObstructedVisible = false;
            }
            else if (!this.FOVVisible && !this.ObstructedVisible)
            {
                this.FOVVisible = true;
            }
            else
            {
                this.FOVVisible = !this.FOVVisible;
                this.ObstructedVisible = !this.ObstructedVisible;
            }
        }

        /// <summary>
        /// Gets a command that shows only the obstructed FOV.
        /// </summary>
        [Browsable(false)]
        public ICommand TurnOnObstructedFOVCommand
        {
            get
            {
                return new DelegateCommand(ShowObstructedFOVOnly);
            }
        }

        /// <summary>
        /// Turns the unobstructed view off and the obstructed view on. Each setter runs only when
        /// it would change something.
        /// </summary>
        private void ShowObstructedFOVOnly(object obj)
        {
            if (this.FOVVisible)
            {
                this.FOVVisible = false;
            }
            if (!this.ObstructedVisible)
            {
                this.ObstructedVisible = true;
            }
        }

        /// <summary>
        /// Gets a command that shows only the unobstructed FOV.
        /// </summary>
        [Browsable(false)]
        public ICommand TurnOnUnObstructedFOVCommand
        {
            get
            {
                return new DelegateCommand(ShowUnObstructedFOVOnly);
            }
        }

        /// <summary>
        /// Turns the obstructed view off and the unobstructed view on, again only where needed.
        /// </summary>
        private void ShowUnObstructedFOVOnly(object obj)
        {
            if (this.ObstructedVisible)
            {
                this.ObstructedVisible = false;
            }
            if (!this.FOVVisible)
            {
                this.FOVVisible = true;
            }
        }

        /// <summary>
        /// Gets a command that hides all FOVs.
        /// </summary>
        [Browsable(false)]
        public ICommand TurnOffFOVCommand
        {
            get
            {
                return new DelegateCommand(TurnOffAllFOVs);
            }
        }

        /// <summary>
        /// Turns off whichever field-of-view meshes are on.
        /// </summary>
        private void TurnOffAllFOVs(object obj)
        {
            if (this.FOVVisible)
            {
                this.FOVVisible = false;
            }
            if (this.ObstructedVisible)
            {
                this.ObstructedVisible = false;
            }
        }

        /// <summary>
        /// Gets a command that will copy the angular resolution value to all other detectors.
        /// </summary>
        [Browsable(false)]
        public ICommand CopyResolutionCommand
        {
            get
            {
                return new DelegateCommand(CopyResolution);
            }
        }

        /// <summary>
        /// Gets a command that moves the detector a small step along its direction.
        /// </summary>
        [Browsable(false)]
        public ICommand NudgeCommand
        {
            get
            {
                return new DelegateCommand(NudgeDetector);
            }
        }

        /// <summary>
        /// Copies this detector's resolution and refinement count to every other detector in the
        /// project. Each copy goes through the setters, so every changed detector is marked stale.
        /// </summary>
        private void CopyResolution(object obj)
        {
            foreach (var item in Detect3D.Project.Current.FireProject.FlameDetectors)
            {
                if (!item.Equals(this))
                {
                    item.DisplayResolutionInDegrees = DisplayResolutionInDegrees;
                    item.NumRefinements = NumRefinements;
                }
            }
        }
        #endregion ICommand Properties

        #region Copying and Transforming

        /// <summary>
        /// Check the detector model to ensure it's valid.
        /// </summary>
        internal void AffirmModel()
        {
            var comp = new ModelEqualityComparer();

            // Builds the combined model database on first use, so the lookup below has something
            // to search.
            if (Detect3D.Project.Current.FireProject.CombinedDatabase == null)
            {
                Detect3D.Project.Current.FireProject.RefreshCombinedModelDatabase();
                
            }

            // Replaces the model with the equal instance held by the combined database, so
            // detectors share that instance. The backing field is set directly, so this does not
            // invalidate the cast.
            if (Detect3D.Project.Current.FireProject.CombinedDatabase.Models.Contains(this.Model, comp)) //if it is in a fire project
            {
                model = Detect3D.Project.Current.FireProject.CombinedDatabase.Models.First(m => comp.Equals(m, model));
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Model");
            }
        }

        /// <summary>
        /// Check the displayed azimuth to make sure it's synchronized to the underlying value.
        /// </summary>
        internal void CheckDisplayAzimuthSync()
        {
            // Rounds to three decimals so that floating-point noise in the radian value does not
            // rewrite the display. For example, π/2 shows as 90; with ClockwiseFromY it shows as
            // 0.
            double newAz = Math.Round(Insight.Common.Utilities.rad2deg(Azimuth), 3);
            if (Detect3D.Project.Current != null && Detect3D.Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
            {
                newAz = 90 - newAz;
            }
            // Both sides are wrapped before comparison, so 360 and 0 count as equal and raise no
            // change.
            if (Insight.Common.Utilities.LimitAngleToPositiveSingleCycle(newAz) != Insight.Common.Utilities.LimitAngleToPositiveSingleCycle(displayAzimuthInDegrees))
            {
                displayAzimuthInDegrees = Insight.Common.Utilities.LimitAngleToPositiveSingleCycle(newAz);
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DisplayAzimuthInDegrees");
            }
        }

        /// <summary>
        /// Gets the points associated with the detector.
        /// </summary>
        /// <returns>A collection of points associated with the detector.</returns>
        internal override List<Point3D> GetPointList()
        {
            var pts = base.GetPointList();
            // Adds a point just inside the far end of a visible aiming line, stepped back by 1e-6
            // along its end tangent, to the points the base class lists.
            if (AimingRayVisible && AimingRayEntity != null && AimingRayEntity.Count > 0)
            {
                if (AimingRayEntity[0] is Line)
                {
                    var line = AimingRayEntity[0] as Line;
                    var mp = line.EndPoint - 0.000001 * line.EndTangent; // Times by 0.000001 to insure the point is inside the detector when drawn
                    pts.Add(new Point3D(mp.X, mp.Y, mp.Z));
                }
            }
            return pts;
        }

        /// <summary>
        /// Transforms the specified xform to the detector.
        /// <paramref name="xform"/> The xform.
        /// <paramref name="update"/> If true flame detector is marked as "not up to date" so that it is updated during the next regeneration; otherwise it is no.
        /// </summary>
        internal override void Transform(Transformation xform, bool update)
        {
            // A false update flag keeps the IsUpToDate setter from marking every fire zone stale
            // during this move. The flag is set back to true afterwards.
            communicateUpToDate = update;
            Origin.TransformBy(xform);
            this.DetectorLabel.AnchorPoint.TransformBy(xform);
            try
            {
                this.InfoLabel.AnchorPoint.TransformBy(xform);
            }
            catch (Exception)
            {
                // It can happen that there is no info label yet; this is okay.				                
            }

            // For rotations, a unit point along the aim is transformed and converted back to
            // angles. The π/2 offsets convert between elevation and the polar angle used by
            // sph2cart and cart2sph.
            if (xform is Rotation)
            {
                var newDir = Origin + Insight.Common.Utilities.sph2cart(Azimuth, Elevation + (Math.PI / 2), 1);
                newDir.TransformBy(xform);
                double newAz;
                double newEl;
                double newR;
                Insight.Common.Utilities.cart2sph(newDir - Origin, out newAz, out newEl, out newR);
                Azimuth = newAz;
                Elevation = newEl - (Math.PI / 2);
            }

            AppViewModel.CurrentBase.AssertObject(this);

            IsUpToDate = false;
            communicateUpToDate = true;
            // The background cast starts only when asked. Blockage is retested either way, because
            // the origin or aim has moved.
            if (update)
            {
                RegenInBackground(null);
            }
            TestDetectorBlockage();
        }

        internal void Nudge(double increment = 0.1)
        {
            var tmp = GetDetectorDirectionVector();
            var decPlace = 3;
            // Steps along the aim by the increment, with each component rounded to three decimals.
            // For example, aim (0.7071, 0.7071, 0) at 0.1 moves (0.071, 0.071, 0). The origin
            // keeps its length unit.
            var dirVector = new Vector3D(Math.Round(tmp.X * increment, decPlace), Math.Round(tmp.Y * increment, decPlace), Math.Round(tmp.Z * increment, decPlace));
            Origin = new LengthPoint3D(Origin + dirVector, Origin.Unit);
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "Origin");
            IsUpToDate = false;
        }

        private void NudgeDetector(object obj)
        {
            Nudge();
        }

        /// <summary>
        /// Create a clone of the flame detector and add it to the project.
        /// </summary>
        /// <returns>
        /// The clone.
        /// </returns>
        public object AddDeepCloneToProject()
        {
            // The copy gets a name not used by any other detector, gets its entities on the
            // viewport, and joins the project list, which then raises its change notification.
            var clone = Insight.Common.Utilities.DeepClone(this);
            clone.MakeNameUnique(Detect3D.Project.Current.FireProject.FlameDetectors.ToList<Detector>());
            clone.AddEntitiesAfterDeserialization();
            Detect3D.Project.Current.FireProject.FlameDetectors.Add(clone);
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, Detect3D.Project.Current.FireProject, "FlameDetectors");
            return clone;
        }

        #endregion Copying and Transforming

        #region Update Flame Detector

        /// <summary>
        /// Tests whether or not the detector is blocked by testing the line of sight of the flame detector's aiming ray.
        /// </summary>
        internal override void TestDetectorBlockage()
        {
            try
            {
                // The detector counts as blocked if geometry lies along the aim, or along any of
                // eight rays on a 20° cone around it. tan 20° ≈ 0.364 is the sideways offset for a
                // forward step of 1.
                var detectorDir = GetDetectorDirectionVector();
                if (Geometry.DoesRayIntersectAnyGeometry(Origin, detectorDir))
                {
                    IsBlocked = true;
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsBlocked");
                }
                else
                {
                    var tanTest = Math.Tan(Insight.Common.Utilities.deg2rad(20.0));
                    var numRays = 8;
                    var plane = new Plane(Origin, detectorDir);
                    // Each iteration turns the test point 45° about the aim before use. The first
                    // ray tested is at 45° and the eighth is back at the start.
                    var rotation = new Rotation((2 * Math.PI) / numRays, detectorDir, Origin);
                    var testPoint = Origin + (plane.AxisX * tanTest);
                    for (int i = 0; i < numRays; i++)
                    {
                        testPoint.TransformBy(rotation);
                        var endPoint = testPoint + detectorDir;
                        if (Geometry.DoesRayIntersectAnyGeometry(Origin, Vector3D.Subtract(endPoint, Origin)))
                        {
                            IsBlocked = true;
                            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsBlocked");
                            return;
                        }
                    }
                    IsBlocked = false;
                    Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsBlocked");
                }
            }
            catch (Exception)
            {
                IsBlocked = false;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "IsBlocked");
            }
        }

        /// <summary>
        /// Updates the preview label on the UI thread, and only for a detector not yet in the
        /// project, that is, one still being placed.
        /// </summary>
        internal override void UpdatePreviewLabelForBlockage()
        {
            InsightApp.InUIThread(() =>
                {
                    if (Detect3D.Project.Current != null && !Detect3D.Project.Current.FireProject.FlameDetectors.Contains(this))
                    {
                        if (IsBlocked)
                        {
                            PreviewLabel.Text = "Preview: Flame Detector" + "\n" + "\n" + "WARNING: The detector may be blocked by nearby geometry.";
                        }
                        else
                        {
                            PreviewLabel.Text = "Preview: Flame Detector";
                        }
                        AppViewModel.InvalidateViewport(false);
                    }
                });
        }

        #endregion Update Flame Detector

        #region Ray Casting

        /// <summary>
        /// Casts the rays of the ray mesh against the enabled geometry, adaptively refining the mesh, and stores the transmission of each ray.
        /// </summary>
        private void calcTvalue()
        {
            // Fresh per-cast arrays and lists, so nothing from an earlier cast is reused.
            azimuthRange = new double[2];
            elevationRange = new double[2];

            //Initialize M and N
            N = new int[5];
            progInv = 1.0 / (NumRefinements + 1); 
            QuadList = new List<Quad>();

            // The multiplier is refreshed from the project unless the load update is casting, in
            // which case the saved multiplier is kept.
            if (!UpdateOnDeserialization)
            {
                Multiplier = Detect3D.Project.Current.MaxFOVMultiplier();
            }
            // A new mesh drops earlier rays and refinements. Each ray's radius is scaled by the
            // multiplier and its end point recomputed, so T is a fraction of the scaled length.
            this.RayMesh = new RayMesh(this);
            this.RayMesh.Rays.ForEach(r => { r.R *= Multiplier; r.CalcCartesianCoordinates(this); });
            currentNumAz = this.RayMesh.naz;
            currentNumEl = this.RayMesh.nel;
            currentNumRays = this.RayMesh.NumRays;
            deltaAz = this.RayMesh.DeltaAz;
            // Grid origin in angle, used during refinement to turn a corner's angles back into
            // grid indices. Rotated cones start at 0; other models start at minus the horizontal
            // and minus the downward half-angles.
            var az0 = Model.FOVType == FOVType.Rotated ? 0 : -Model.HorizAngle;
            var el0 = Model.FOVType == FOVType.Rotated ? 0 : -Model.DownAngle;

            // At the base level every cell holds a ray, and the cell index equals the list index.
            currentIsActive = new bool[RayMesh.NumRays];
            M = new int[RayMesh.NumRays];
            for (int i = 0; i < RayMesh.NumRays; i++)
            {
                currentIsActive[i] = true;
                M[i] = i;
            }

            epsilon = 0;
            // Hits nearer than 0.01 of the origin's length unit are ignored. For example, 0.01 m
            // over a 20 m scaled ray gives a minT of 0.0005.
            minT = Units.ConvertToStandard(0.01, this.Origin.Unit) / (Model.MaxRange * Multiplier);

            MinObstructionRange = Model.MaxRange * Multiplier;
            D = new Vector3D();
            T = new Vector3D();
            E1 = new Vector3D();
            E2 = new Vector3D();
            TNormal = new Vector3D();
            Centroid = new Point3D();
            numInLoop = 0;
            numRefineInv = 1.0 / (NumRefinements + 1);
            Insight.Octrees.GeometryVoxel temp1, candidate;
            exitT = 1;
            currentT = 0.0;
            currentNumAz = this.RayMesh.naz;
            currentNumEl = this.RayMesh.nel;
            numElInv = 1.0 / currentNumEl;
            if (isReportingProgress)
            {
                InsightApp.Current.ReportProgress("Task : Preparing...");
            }

            // The octree box starts at the origin, grows to take in every ray end point, and is
            // then clipped to the geometry's extent.
            minPoint = new Point3D(Origin.X, Origin.Y, Origin.Z);
            maxPoint = new Point3D(Origin.X, Origin.Y, Origin.Z);

            d = Vector3D.Subtract(new Point3D(this.RayMesh.Rays[0].X, this.RayMesh.Rays[0].Y, this.RayMesh.Rays[0].Z), Origin);

            for (int i = 0; i < RayMesh.NumRays; i++)
            {
                if (this.RayMesh.Rays[i].X < minPoint.X)
                {
                    minPoint.X = this.RayMesh.Rays[i].X;
                }

                if (this.RayMesh.Rays[i].Y < minPoint.Y)
                {
                    minPoint.Y = this.RayMesh.Rays[i].Y;
                }

                if (this.RayMesh.Rays[i].Z < minPoint.Z)
                {
                    minPoint.Z = this.RayMesh.Rays[i].Z;
                }

                if (this.RayMesh.Rays[i].X > maxPoint.X)
                {
                    maxPoint.X = this.RayMesh.Rays[i].X;
                }

                if (this.RayMesh.Rays[i].Y > maxPoint.Y)
                {
                    maxPoint.Y = this.RayMesh.Rays[i].Y;
                }

                if (this.RayMesh.Rays[i].Z > maxPoint.Z)
                {
                    maxPoint.Z = this.RayMesh.Rays[i].Z;
                }
            }

            // The geometry box spans every project item, enabled or not. With no geometry, the box
            // stays the extent of the rays.
            if (Detect3D.Project.Current.Geometry.Count > 0)
            {
                overallGeometryMin = new Point3D(Detect3D.Project.Current.Geometry[0].MinPoint.X, Detect3D.Project.Current.Geometry[0].MinPoint.Y, Detect3D.Project.Current.Geometry[0].MinPoint.Z);
                overallGeometryMax = new Point3D(Detect3D.Project.Current.Geometry[0].MaxPoint.X, Detect3D.Project.Current.Geometry[0].MaxPoint.Y, Detect3D.Project.Current.Geometry[0].MaxPoint.Z);

                for (int j = 1; j < Detect3D.Project.Current.Geometry.Count; j++)
                {
                    if (Detect3D.Project.Current.Geometry[j].MinPoint.X < overallGeometryMin.X)
                    {
                        overallGeometryMin.X = Detect3D.Project.Current.Geometry[j].MinPoint.X;
                    }

                    if (Detect3D.Project.Current.Geometry[j].MinPoint.Y < overallGeometryMin.Y)
                    {
                        overallGeometryMin.Y = Detect3D.Project.Current.Geometry[j].MinPoint.Y;
                    }

                    if (Detect3D.Project.Current.Geometry[j].MinPoint.Z < overallGeometryMin.Z)
                    {
                        overallGeometryMin.Z = Detect3D.Project.Current.Geometry[j].MinPoint.Z;
                    }

                    if (Detect3D.Project.Current.Geometry[j].MaxPoint.X > overallGeometryMax.X)
                    {
                        overallGeometryMax.X = Detect3D.Project.Current.Geometry[j].MaxPoint.X;
                    }

                    if (Detect3D.Project.Current.Geometry[j].MaxPoint.Y > overallGeometryMax.Y)
                    {
                        overallGeometryMax.Y = Detect3D.Project.Current.Geometry[j].MaxPoint.Y;
                    }

                    if (Detect3D.Project.Current.Geometry[j].MaxPoint.Z > overallGeometryMax.Z)
                    {
                        overallGeometryMax.Z = Detect3D.Project.Current.Geometry[j].MaxPoint.Z;
                    }
                }

                if (minPoint.X < overallGeometryMin.X)
                {
                    minPoint.X = overallGeometryMin.X;
                }

                if (minPoint.Y < overallGeometryMin.Y)
                {
                    minPoint.Y = overallGeometryMin.Y;
                }

                if (minPoint.Z < overallGeometryMin.Z)
                {
                    minPoint.Z = overallGeometryMin.Z;
                }

                if (maxPoint.X > overallGeometryMax.X)
                {
                    maxPoint.X = overallGeometryMax.X;
                }

                if (maxPoint.Y > overallGeometryMax.Y)
                {
                    maxPoint.Y = overallGeometryMax.Y;
                }

                if (maxPoint.Z > overallGeometryMax.Z)
                {
                    maxPoint.Z = overallGeometryMax.Z;
                }
            }

            // Padding of 0.01 on each side, slightly more at the top, keeps points that lie on the
            // box faces inside the tree.
            minPoint -= voxelOffset;
            maxPoint += voxelOffset * 1.01;

            // The tree holds only enabled geometry. It builds in parallel except during the
            // parallel load update, and it splits a level while its object density is above 20.
            Insight.Octrees.GeometryOctree tree = new Insight.Octrees.GeometryOctree(Detect3D.Project.Current.Geometry.Where(g => g.Enabled == true).ToList(),
                    OctreeNumLevels, OctreeNumTriangles, int.MaxValue, 0.0, minPoint, maxPoint,
                    !updatingInParallel, levelDivideConditionForFlameDetectors);

            OctreeNumLevelsUsed = tree.Levels.Count - 1;
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "OctreeNumLevelsUsed");

            // Runs one cast pass per refinement level. Each pass except the last then splits the
            // quads whose corners disagree.
            for (int refinement = 0; refinement < NumRefinements + 1; refinement++)
            {
                // Check to see if flame detector is in an octree voxel
                candidate = tree.GetContainingVoxel(Origin);
                // When the origin is outside every leaf voxel, each ray must search for its own
                // entry voxel and entry parameter.
                startingVoxelFound = candidate != null;
                if (!startingVoxelFound)
                {
                    candidate = tree.Voxel;
                }

                // Ray Casting Loop
                for (int de = 0; de < currentNumEl; de++)
                {
                    // Need these to make the ray mesh grid from 1 dimensional array
                    jval = currentNumAz * de;
                    // Overall progress across passes. For example, with one refinement, halfway
                    // through the rows of the first pass gives 0.5 × (0 + 0.5) × 100 = 25.
                    progress = (int)(numRefineInv * (refinement + (de*numElInv)) * 100);
                    if (progress != currentProgress)
                    {
                        ReportProgress(progress);
                        currentProgress = progress;
                    }

                    for (int da = 0; da < currentNumAz; da++)
                    {
                        // After a refinement only the new rays are flagged, so rays cast in
                        // earlier passes keep their T.
                        if (currentIsActive[jval + da])
                        {
                            n = M[jval + da] ;
                            ray = RayMesh.Rays[n];
                            // Directions blocked by the model's limiter count as fully blocked.
                            // Their plane data is zeroed, so neighbouring limited rays look
                            // coplanar during refinement.
                            if (Model.ObstructedByLimiter(ray.Az, ray.El))
                            {
                                ray.T = 0;
                                ray.MinTrianglePlaneAngle = 0;
                                ray.MinTriangleOffset = 0;
                                continue;
                            }

                            // Calculate direction vector for current ray
                            D.X = ray.X - Origin.X;
                            D.Y = ray.Y - Origin.Y;
                            D.Z = ray.Z - Origin.Z;

                            // Each ray starts at the origin, and its first voxel is assumed to
                            // last to the end of the ray until exitT is computed.
                            currentT = 0.0;

                            exitT = 1.0;

                            temp1 = candidate;
                            if (!startingVoxelFound)
                            {
                                // If the ray never enters the tree, it is skipped and keeps the T
                                // it was created with.
                                temp1 = tree.FindStartingVoxel(Origin, D, out currentT);
                                if (temp1 == null)
                                {
                                    continue;
                                }
                            }

                            exitT = temp1.GetExitT(Origin, D);

                            IntersectionInVoxel = false;

                            // Steps through voxels along the ray until a hit shortens it or the
                            // ray passes its end.
                            while (!IntersectionInVoxel && currentT < 1.0)
                            {
                                foreach (var tri in temp1.ContainedObjects)
                                {
                                    (var p0, var p1, var p2) = tri.GetPoints();
                                    // Calculate the edge vector pair to examine
                                    E1.X = p1.X - p0.X;
                                    E1.Y = p1.Y - p0.Y;
                                    E1.Z = p1.Z - p0.Z;
                                    E2.X = p2.X - p0.X;
                                    E2.Y = p2.Y - p0.Y;
                                    E2.Z = p2.Z - p0.Z;

                                    // Perform the triangle intersection test
                                    // Ray vector x edge 2
                                    P = Vector3D.Cross(D, E2);
                                    // a is the determinant of the intersection test. Zero means
                                    // the ray runs parallel to the triangle plane. Either sign is
                                    // accepted, so both faces of a triangle block.
                                    a = Vector3D.Dot(P, E1);
                                    if (a != 0.0)
                                    {
                                        // displace from origin to P0
                                        T.X = Origin.X - p0.X;
                                        T.Y = Origin.Y - p0.Y;
                                        T.Z = Origin.Z - p0.Z;
                                        // u outside 0 to 1 puts the hit beyond edge E1's span, so
                                        // v and t are not computed.
                                        u = Vector3D.Dot(T, P) / a;
                                        test1 = u >= 0.0 && u <= 1.0;
                                        if (test1)
                                        {
                                            Q = Vector3D.Cross(T, E1);
                                            v = Vector3D.Dot(Q, D) / a;

                                            // v must be non-negative and u + v at most 1 for the
                                            // hit to lie inside the triangle.
                                            test2 = v >= 0.0 && u + v <= 1.0;
                                            if (test2)
                                            {
                                                // Only hits beyond minT and within this voxel count.
                                                // Hits past exitT are found later in the voxel that
                                                // holds them. Comparing with ray.T keeps the nearest
                                                // hit among the voxel's triangles.
                                                t = Vector3D.Dot(Q, E2) / a;
                                                test3 = minT < t && t <= exitT;
                                                if (test3 && t < ray.T)
                                                {
                                                    ray.T = t;

                                                    // Store minimum triangle angle from z-x plane in degrees
                                                    TNormal = Vector3D.Cross(p1 - p0, p0 - p2); 
                                                    // The unit normal of the hit triangle. Its tilt is
                                                    // stored so that refinement can tell whether
                                                    // neighbouring rays struck surfaces of the same
                                                    // orientation.
                                                    TNormal /= TNormal.Length;
                                                    ray.MinTrianglePlaneAngle = Math.Abs(TNormal.AngleFromXY);

                                                    // Store minimum triangle offset
                                                    Centroid = DEEntities.Triangle.Centroid(p0, p1, p2);
                                                    // Stores d in the plane equation n·x + d = 0. Two
                                                    // rays that hit the same plane get the same normal
                                                    // and offset.
                                                    ray.MinTriangleOffset = -(TNormal.X * Centroid.X + TNormal.Y * Centroid.Y + TNormal.Z * Centroid.Z);

                                                    // Update entity obstruction range
                                                    MinObstructionRange = Math.Min(MinObstructionRange, ray.T * ray.R);
                                                    // The remaining triangles in this voxel are still
                                                    // tested, so a nearer hit can replace this one
                                                    // before traversal stops.
                                                    IntersectionInVoxel = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!IntersectionInVoxel)
                                {
                                    // With no hit here, the ray moves to the next voxel. A null
                                    // voxel means it has left the tree, and currentT = 2 ends the
                                    // loop.
                                    tree.IncrementTraversalByOne(ref temp1, ref currentT, ref exitT, Origin, D);
                                    if (temp1 == null)
                                    {
                                        currentT = 2.0;
                                    }
                                }
                            }
                        }
                    }
                }

                if (refinement != NumRefinements)
                {
                    // Each refinement inserts a column between every pair and a row between every
                    // pair. For example, 361 × 46 becomes 721 × 91 = 65611 cells.
                    newNumAz = 2 * currentNumAz - 1;
                    newNumEl = 2 * currentNumEl - 1;
                    newNumRays = newNumAz * newNumEl;

                    currentIsActive = new bool[newNumRays];
                    M = new int[newNumRays];

                    foreach (MeshQuadParent parent in RayMesh.Quads)
                    {
                        // The count is taken before the loop, so quads added in this pass are not
                        // examined until the next one.
                        numSubQuads = parent.ContainedQuads.Count;
                        for (int k = 0; k < numSubQuads; k++)
                        {
                            q = parent.ContainedQuads[k];
                            // The first pass examines every base quad. Later passes visit only
                            // parents split in an earlier pass, and among their quads only those
                            // created by the last split.
                            if (refinement <= 0 || parent.IsSubdivided)
                            {
                                if (q.Level >= refinement)
                                {                                    
                                    ray0 = RayMesh.Rays[q.V[0]];
                                    ray1 = RayMesh.Rays[q.V[1]];
                                    ray2 = RayMesh.Rays[q.V[2]];
                                    ray3 = RayMesh.Rays[q.V[3]];

                                    // If all four corners hit planes with offsets within 0.5 and
                                    // tilts within 20 of corner 0, the quad is treated as one flat
                                    // surface and is not split. Four corners on the same wall give
                                    // spreads of 0.
                                    maxOffsetDifference = Insight.Common.Utilities.Max3(Math.Abs(ray0.MinTriangleOffset - ray1.MinTriangleOffset), Math.Abs(ray0.MinTriangleOffset - ray2.MinTriangleOffset), Math.Abs(ray0.MinTriangleOffset - ray3.MinTriangleOffset));
                                    if (maxOffsetDifference < 0.5)
                                    {
                                        maxAngleDifference = Insight.Common.Utilities.Max3(Math.Abs(ray0.MinTrianglePlaneAngle - ray1.MinTrianglePlaneAngle), Math.Abs(ray0.MinTrianglePlaneAngle - ray2.MinTrianglePlaneAngle), Math.Abs(ray0.MinTrianglePlaneAngle - ray3.MinTrianglePlaneAngle));
                                        if (maxAngleDifference < 20.0)
                                        {
                                            continue;                                            
                                        }
                                    }
                                    // Differences in T along both azimuth edges (0 to 1 and 3 to
                                    // 2) and both elevation edges (0 to 3 and 1 to 2). The larger
                                    // of each pair is divided by the quad width.
                                    var dt0 = ray1.T - ray0.T;
                                    var dt1 = ray2.T - ray3.T;
                                    var dt2 = ray3.T - ray0.T;
                                    var dt3 = ray2.T - ray1.T;

                                    dAz = ray1.Az - ray0.Az;
                                    dEl = ray3.El - ray0.El;
                                    dtdAz = Math.Max(Math.Abs(dt0), Math.Abs(dt1)) / dAz;
                                    dtdEl = Math.Max(Math.Abs(dt2), Math.Abs(dt3)) / dEl;
                                    if (dtdAz > epsilon || dtdEl > epsilon)
                                    {
                                        // V0's indices in the new grid are twice its current
                                        // indices. For example, V0 three cells from az0 gives ii =
                                        // 6. Rounding absorbs floating-point error in the angles.
                                        ii = (int)Math.Round((2 * (RayMesh.Rays[q.V[0]].Az - az0)) / dAz);
                                        jj = (int)Math.Round((2 * (RayMesh.Rays[q.V[0]].El - el0)) / dEl);
                                        
                                        // n is V0's cell in the new grid. The five N cells follow
                                        // the offset tables: mid-bottom, mid-left, centre,
                                        // mid-right and mid-top.
                                        n = jj * newNumAz + ii;
                                        N[0] = n + 1;
                                        N[1] = n + newNumAz;
                                        N[2] = n + 1 + newNumAz;
                                        N[3] = n + 2 + newNumAz;
                                        N[4] = n + 1 + newNumAz * 2;

                                        for (int i = 0; i < 5; i++)
                                        {
                                            // A neighbouring quad that shares an edge may already
                                            // have added a midpoint ray. In that case its index is
                                            // reused through M instead of adding a duplicate.
                                            if (!currentIsActive[N[i]])
                                            {
                                                // The new ray's azimuth steps along the bottom edge.
                                                // Its elevation and radius are bilinear blends of
                                                // the four corners, because elevation spacing
                                                // differs between columns.
                                                RayMesh.Rays.Add(new Ray(RayMesh,
                                                    ii + iincr[i], jj + jincr[i], refinement + 1, 
                                                    ray0.Az + ifact[i] * dAz,
                                                    (1 - ifact[i]) * (1 - jfact[i]) * ray0.El + (0 + ifact[i]) * (1 - jfact[i]) * ray1.El + (0 + ifact[i]) * (0 + jfact[i]) * ray2.El + (1 - ifact[i]) * (0 + jfact[i]) * ray3.El,
                                                    (1 - ifact[i]) * (1 - jfact[i]) * ray0.R + (0 + ifact[i]) * (1 - jfact[i]) * ray1.R + (0 + ifact[i]) * (0 + jfact[i]) * ray2.R + (1 - ifact[i]) * (0 + jfact[i]) * ray3.R, false));
                                                RayMesh.Rays[RayMesh.Rays.Count - 1].CalcCartesianCoordinates(this);
                                                currentIsActive[N[i]] = true;
                                                M[N[i]] = RayMesh.Rays.Count - 1;
                                            }
                                        }

                                        // The four children keep the corner order V0, V1, V2, V3:
                                        // bottom-left, bottom-right, top-right and top-left of the
                                        // parent.
                                        parent.ContainedQuads.Add(new MeshQuad(refinement + 1, q.V[0], M[N[0]], M[N[2]], M[N[1]]));
                                        parent.ContainedQuads.Add(new MeshQuad(refinement + 1, M[N[0]], q.V[1], M[N[3]], M[N[2]]));
                                        parent.ContainedQuads.Add(new MeshQuad(refinement + 1, M[N[2]], M[N[3]], q.V[2], M[N[4]]));
                                        parent.ContainedQuads.Add(new MeshQuad(refinement + 1, M[N[1]], M[N[2]], M[N[4]], q.V[3]));
                                        // The flags let the next pass find this parent's children,
                                        // and let the point lookup skip the split quad.
                                        q.IsSubdivided = true;
                                        parent.IsSubdivided = true;
                                    }
                                }
                            }
                        }
                    }

                    currentNumAz = newNumAz;
                    currentNumEl = newNumEl;
                    currentNumRays = newNumRays;
                    numElInv = 1.0 / currentNumEl;
                }

                // Halved once per pass, the last pass included.
                deltaAz = deltaAz * 0.5;
            }

            // Update the total number of rays
            totalNumRays = RayMesh.Rays.Count;
            // TotalNumRays now reports the real count, refinement rays included, and the tree is
            // released after the cast.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "TotalNumRays");
            tree.Clear();
            tree = null;
        }

        /// <summary>
        /// Generate an unobstructed field-of-view mesh.
        /// </summary>
        /// <returns> The unobstructed FOV mesh.</returns>
        internal Mesh GetUnobstructedFOVMesh()
        {
            // The drawn unobstructed shape uses the default risk grade's multiplier, not the
            // project maximum used for casting.
            var quadMesh = Model.GetFOVMesh(Azimuth, Elevation, DisplayMultiplier);
            quadMesh.Translate(Origin.X, Origin.Y, Origin.Z);
            return quadMesh;
        }

        /// <summary>
        /// Generate an obstructed field-of-view mesh.
        /// </summary>
        /// <returns> The obstructed field-of-view mesh. </returns>
        private Mesh GetObstructedFOVMesh()
        {
            if (!IsUpToDate)
            {
                return GetUnobstructedFOVMesh();
            }
            // Rays were cast at the project's largest multiplier. The ratio rescales them to the
            // display multiplier; for example, 0.8 over 1.0 draws them at 80 % length.
            return RayMesh.Triangulate(Origin, true, DisplayMultiplier / Detect3D.Project.Current.MaxFOVMultiplier());
        }

        /// <summary>
        /// Gets a vector pointing in the direction of the detector.
        /// </summary>
        /// <returns>Unit vector of the declination angle of the detector.</returns>
        internal Vector3D GetDetectorDirectionVector()
        {
            // The unit X axis is turned by the same rotation used for the model and the arrow, so
            // the vector matches the drawn aim.
            Entity tmp = new Point(new Point3D(1, 0, 0));
            Insight.Common.Utilities.RotateEntity(Azimuth, Elevation, ref tmp);
            var dirVector = Vector3D.Subtract(((Point)tmp).StartPoint, new Point3D(0, 0, 0));
            dirVector.Normalize();
            return dirVector;
        }

        /// <summary>
        /// Splits an octree level while its objects per voxel exceed 20.
        /// </summary>
        private static Func<Level<Insight.Octrees.GeometryVoxel, Insight.Octrees.GeometryFace, InsightTriangle, Insight.Octrees.GeometryOctree>, bool> levelDivideConditionForFlameDetectors = (Level<Insight.Octrees.GeometryVoxel, Insight.Octrees.GeometryFace, InsightTriangle, Insight.Octrees.GeometryOctree> level) => { return level.GetContainedObjectDensity() > 20.0; };

        /// <summary>
        /// Padding added around the octree box before the tree is built.
        /// </summary>
        [NonSerialized()]
        private Vector3D voxelOffset = new Vector3D(0.01, 0.01, 0.01);

        #endregion

        #region Visibility

        /// <summary>
        /// Determines how a zone voxel lies relative to the obstructed field-of-view of the detector.
        /// </summary>
        /// <param name="voxel"> The zone voxel. </param>
        /// <param name="reference"> The coverage reference. </param>
        /// <returns> Whether the voxel is inside, outside or intersected by the field-of-view. </returns>
        internal override Detect3D.Octrees.VoxelType VoxelFOVIntersection(Detect3D.Octrees.ZoneVoxel voxel, CoverageReference reference)
        {
            // Classifies the voxel's bounding sphere against the detector's reach. It returns as
            // soon as the sphere is found to be fully out, fully in or straddling.
            double az = 0.0;
            double el = 0.0;
            double range = 0.0;
            (var centerX, var centerY, var centerZ) = voxel.GetCenterPoint();
            double x = centerX;
            double y = centerY;
            double z = centerZ;
            double boundingRadius = voxel.GetBoundingRadius();
            // The copies x, y and z are converted in place to the detector frame. The world centre
            // is kept in centerX, centerY and centerZ for the cone tests.
            CalcDetectorSphericalCoordinates(ref x, ref y, ref z, ref az, ref el, ref range);
            double distance = range;

            // Unit vector along the central ray of the detector
            double dirX = this.RayMesh.Rays[0].X - Origin.X;
            double dirY = this.RayMesh.Rays[0].Y - Origin.Y;
            double dirZ = this.RayMesh.Rays[0].Z - Origin.Z;
            double dirLength = Math.Sqrt(dirX * dirX + dirY * dirY + dirZ * dirZ);
            if (dirLength > 0)
            {
                dirX /= dirLength;
                dirY /= dirLength;
                dirZ /= dirLength;
            }

            // Rays were cast at MaxRange × Multiplier, so reach is capped at this fraction of the
            // cast length. For example, reference 0.8 with multiplier 1 caps T at 0.8.
            double tReference = reference.Value / Multiplier;
            // A sphere whose nearest point lies beyond the reference range cannot be seen at all.
            if (distance > Model.MaxRange * reference.Value + boundingRadius)
            {
                return Detect3D.Octrees.VoxelType.Outside;
            }

            if (Model.FOVType == FOVType.Rotated)
            {
                // The cone half-angle depends on azimuth. Moving the apex back by r / sin θ widens
                // the cone by r, so a centre outside it means the whole sphere is outside.
                double coneAngle = Model.CalcTheta0(az);
                double sinCone = Math.Sin(coneAngle);
                double cosCone = Math.Cos(coneAngle);

                // Cone apex moved back so that the cone encloses the whole voxel sphere
                double apexX = Origin.X - boundingRadius / sinCone * dirX;
                double apexY = Origin.Y - boundingRadius / sinCone * dirY;
                double apexZ = Origin.Z - boundingRadius / sinCone * dirZ;
                double toCenterX = centerX - apexX;
                double toCenterY = centerY - apexY;
                double toCenterZ = centerZ - apexZ;
                if (Insight.Common.Utilities.DotProduct(dirX, dirY, dirZ, toCenterX, toCenterY, toCenterZ) >= Insight.Common.Utilities.Length(toCenterX, toCenterY, toCenterZ) * cosCone)
                {
                    // Cone apex moved forward so that the whole voxel sphere lies inside the cone
                    apexX = Origin.X + boundingRadius / sinCone * dirX;
                    apexY = Origin.Y + boundingRadius / sinCone * dirY;
                    apexZ = Origin.Z + boundingRadius / sinCone * dirZ;
                    toCenterX = centerX - apexX;
                    toCenterY = centerY - apexY;
                    toCenterZ = centerZ - apexZ;
                    if (Insight.Common.Utilities.DotProduct(dirX, dirY, dirZ, toCenterX, toCenterY, toCenterZ) >= Insight.Common.Utilities.Length(toCenterX, toCenterY, toCenterZ) * cosCone)
                    {
                        // Angular half-size of the sphere seen from the detector in azimuth and
                        // elevation. These set which mesh cells must be scanned.
                        double horizontalDistance = Math.Sqrt(x * x + y * y);
                        double azHalfWidth = Math.Asin(boundingRadius / horizontalDistance);
                        double elHalfWidth = Math.Atan(horizontalDistance / z) - Math.Atan((horizontalDistance - boundingRadius) / z);
                        int azStart, azEnd, elStart, elEnd;
                        double minDeltaEl, maxDeltaEl;

                        if (el - elHalfWidth > 0)
                        {
                            // Near azimuth 0 the range wraps. For example, with naz 361, 1°
                            // spacing, az 0.5° and a 2° half-width, the indices run from 358 to
                            // 364 and are wrapped to 358, 359, 360, 0, 1, 2, 3.
                            if (az < azHalfWidth)
                            {
                                azStart = (int)Math.Floor((az - azHalfWidth + 2 * Math.PI) / this.RayMesh.DeltaAz);
                                azEnd = (int)Math.Ceiling((az + azHalfWidth) / this.RayMesh.DeltaAz) + this.RayMesh.naz;
                            }
                            else
                            {
                                azStart = (int)Math.Floor((az - azHalfWidth) / this.RayMesh.DeltaAz);
                                azEnd = (int)Math.Ceiling((az + azHalfWidth) / this.RayMesh.DeltaAz);
                            }
                            // Elevation spacing varies by column. The widest spacing sets the
                            // start and the narrowest sets the end, so the cells covered never
                            // fall short of the sphere.
                            minDeltaEl = this.RayMesh.DeltaEl[azStart];
                            maxDeltaEl = this.RayMesh.DeltaEl[azStart];
                            for (int azIndex = azStart + 1; azIndex <= azEnd; azIndex++)
                            {
                                int wrapped = azIndex > this.RayMesh.naz - 1 ? azIndex - this.RayMesh.naz : azIndex;
                                if (this.RayMesh.DeltaEl[wrapped] < minDeltaEl)
                                {
                                    minDeltaEl = this.RayMesh.DeltaEl[wrapped];
                                }
                                if (this.RayMesh.DeltaEl[wrapped] > maxDeltaEl)
                                {
                                    maxDeltaEl = this.RayMesh.DeltaEl[wrapped];
                                }
                            }
                            elStart = (int)Math.Floor((el - elHalfWidth) / maxDeltaEl);
                            elEnd = (int)Math.Ceiling((el + elHalfWidth) / minDeltaEl);
                        }
                        else
                        {
                            // A sphere reaching the cone axis takes in every azimuth, so the scan
                            // starts at elevation 0 across all columns.
                            azStart = 0;
                            azEnd = this.RayMesh.naz - 1;
                            minDeltaEl = this.RayMesh.DeltaEl[azStart];
                            for (int azIndex = azStart + 1; azIndex <= azEnd; azIndex++)
                            {
                                if (this.RayMesh.DeltaEl[azIndex] < minDeltaEl)
                                {
                                    minDeltaEl = this.RayMesh.DeltaEl[azIndex];
                                }
                            }
                            elStart = 0;
                            elEnd = (int)Math.Ceiling((el + elHalfWidth) / minDeltaEl);
                        }

                        bool inside = true;
                        bool outside = true;
                        // Cells past the mesh edge cannot be checked, so a clipped scan never
                        // reports the voxel as fully inside.
                        if (elEnd > this.RayMesh.nel - 1)
                        {
                            elEnd = this.RayMesh.nel - 1;
                            inside = false;
                        }

                        for (int elIndex = elStart; elIndex <= elEnd; elIndex++)
                        {
                            for (int azIndex = azStart; azIndex <= azEnd; azIndex++)
                            {
                                int wrapped = azIndex > this.RayMesh.naz - 1 ? azIndex - this.RayMesh.naz : azIndex;
                                // Indexes the base grid row by row, which relies on the base rays
                                // sitting first in the list, in grid order.
                                int rayIndex = elIndex * this.RayMesh.naz + wrapped;
                                var cellRay = this.RayMesh.Rays[rayIndex];
                                if (Model.UsesLimiter && Model.ObstructedByLimiter(cellRay.Az, cellRay.El))
                                {
                                    inside = false;
                                }
                                else
                                {
                                    // Compares the ray's clear reach with the sphere. For example,
                                    // with distance 10 and radius 1: a reach of 12 covers it, 8
                                    // falls short, and 10.5 cuts through it, which returns at
                                    // once.
                                    double reach = cellRay.R * Math.Min(cellRay.T, tReference);
                                    if (reach > distance + boundingRadius)
                                    {
                                        outside = false;
                                    }
                                    else if (reach < distance - boundingRadius)
                                    {
                                        inside = false;
                                    }
                                    else
                                    {
                                        return Detect3D.Octrees.VoxelType.Intersected;
                                    }
                                }
                            }
                        }

                        // Every scanned ray covered the sphere, so it is inside; if none reached
                        // it, it is outside. A mixture means it is intersected.
                        if (inside)
                        {
                            return Detect3D.Octrees.VoxelType.Inside;
                        }
                        if (outside)
                        {
                            return Detect3D.Octrees.VoxelType.Outside;
                        }
                        return Detect3D.Octrees.VoxelType.Intersected;
                    }
                    return Detect3D.Octrees.VoxelType.Intersected;
                }
                return Detect3D.Octrees.VoxelType.Outside;
            }

            double absEl = el;
            if (absEl < 0)
            {
                absEl = -absEl;
            }
            // For other models, the sphere is compared with the upper or lower elevation edge of
            // the field of view, according to which side of the axis its centre lies on.
            double limitAngle = el > 0 ? Model.UpAngle : Model.DownAngle;
            double smallerAngle = Model.UpAngle < Model.DownAngle ? Model.UpAngle : Model.DownAngle;
            double beyondLimit = absEl - limitAngle;
            double beyondSmaller = absEl - smallerAngle;
            // distance × sin(angle) approximates how far the centre lies from the edge plane. For
            // example, 10 m at 10° past the edge gives 1.74 m, which is beyond a 1 m radius.
            double offsetBeyondLimit = Math.Abs(distance * Math.Sin(beyondLimit));
            double offsetBeyondSmaller = Math.Abs(distance * Math.Sin(beyondSmaller));
            if (beyondLimit > 0 && offsetBeyondLimit > boundingRadius)
            {
                return Detect3D.Octrees.VoxelType.Outside;
            }
            if (beyondSmaller < 0 && offsetBeyondSmaller > boundingRadius)
            {
                // Fully inside by angle is reported as Inside only with no limiter and when the
                // sphere lies within both the nearest obstruction and the edge-efficiency range.
                // Anything else is Intersected.
                if (!Model.UsesLimiter && distance + boundingRadius <= MinObstructionRange && distance + boundingRadius <= Model.EdgeEfficiency * Model.MaxRange * reference.Value)
                {
                    return Detect3D.Octrees.VoxelType.Inside;
                }
                return Detect3D.Octrees.VoxelType.Intersected;
            }
            return Detect3D.Octrees.VoxelType.Intersected;
        }

        /// <summary>
        /// Given a world location, determine the visibility of the detector given a set of reference coverage criteria.
        /// </summary>
        /// <param name="X"> The x location. </param>
        /// <param name="Y"> The y location. </param>
        /// <param name="Z"> The z location. </param>
        /// <param name="reference"> The reference. </param>
        /// <returns> The visibility characteristic. </returns>
        internal override int CalcVisibilityOfPoint(ref double X, ref double Y, ref double Z, ref CoverageReference reference)
        {
            // A disabled detector sees nothing.
            if (!Enabled)
            {
                return 0;
            }

            var az = 0.0;
            var el = 0.0;
            var R = 0.0;
            int i, j, k;
            bool NewRayTest;
            double tReference;
            var hitTest = false;
            int y1 = 0;
            double t1;

            // X, Y, Z are variables that hold location of a single heat zone
            double Xo = X;
            // Copies are converted to the detector frame, so the caller's X, Y and Z stay in world
            // coordinates.
            double Yo = Y;
            double Zo = Z;                      
            // Reach is capped at this fraction of the cast length, matching the reference range;
            // see VoxelFOVIntersection.
            tReference = reference.Value / Multiplier;

            // First check if point is beyond limits of model
            // In world coordinates
            double Rsq = CalcRDcsSquared(ref Xo, ref Yo, ref Zo);
            var refRange = reference.Value;

            // Squared distances avoid a square root. For example, a 20 m model at reference 0.8
            // rejects points farther than 16 m, that is, Rsq above 256.
            if (Rsq > ModelMaxRangeSquared * refRange * refRange)
            { 
                return 0;
            }
            // A point at the origin counts as visible, which also keeps the angle conversion from
            // dividing by zero.
            if (Rsq == 0)
            {
                return (int)visibilityValues.Visible;
            }

            // Gets azimuth, elevation, and displacement of the point from the detectors perspective (xo, yo, zo are world coordinates. r z x are spherical coordinates)
            CalcDetectorSphericalCoordinates(ref Xo, ref Yo, ref Zo, ref az, ref el, ref R);

            // Check if outside cone or just outside the bottom edge
            bool test = Model.FOVType == FOVType.Rotated;
            // Rotated cones start at azimuth 0 and span elevation 0 up to the cone angle at this
            // azimuth. Other models span from the down angle to the up angle and start at minus
            // the horizontal angle.
            var theta0 = test ? 0 : -Model.HorizAngle;
            var phi0 = test ? Model.CalcTheta0(az) : Model.UpAngle;
            var phi1 = test ? 0 : -Model.DownAngle;
           
            if (el > Model.MaxElevationAngle || el < phi1 || el > phi0)
            {
                return 0;
            }

            // Then Radius check
            if (!(R <= Model.CalcFOVRadius(az, el, false) * refRange))
            {
                return 0;
            }

            // If the point passes all of the conditions above and obstrctions are turned off results are returned as visibile.
            if (Model.UsesLimiter == false && R <= MinObstructionRange)
            {
                return (int)visibilityValues.Visible;
            }

            // Adding safety to this step as small changes in the point's position (the azimuth a and elevation b used here) can potentially make for huge errors in 
            // the value of i and make it out of range of the highest value in the array or in rare cases outside the maximum double value which causes an immediate exception.
            i = Math.Min((int)Math.Floor((az - theta0) * (1 / (2 * Math.PI)) * NumAzimuth), RayMesh.Size[0]-2);

            if (el > phi0)
            {
                return 0;
            }
            // Elevation spacing belongs to the column. The row is clamped so that the quad's upper
            // corners exist. For example, 5.3° above phi1 with 1° spacing gives row 5.
            var deltaEl = this.RayMesh.DeltaEl[i];
            j = Math.Min((int)Math.Floor((el - phi1) / deltaEl), RayMesh.Size[1] - 2);
            // Flattens column and row into the index of the base quad that holds the point.
            k = Insight.Common.Utilities.sub2ind(this.RayMesh.SizeQuads, i, j);

            y1 = 0;
            hitTest = false; 
            MeshQuad q = new MeshQuad();
            // A split base quad lists its children after itself. The search walks them from index
            // 1 for an unsplit child whose azimuth span and interpolated elevation edges hold the
            // point. If none does, it falls back to the base quad.
            if (this.RayMesh.Quads[k].ContainedQuads.Count > 1)
            {
                while (hitTest == false)
                {
                    y1++;
                    if (this.RayMesh.Quads[k].ContainedQuads[y1].IsSubdivided == false)
                    {
                        q = this.RayMesh.Quads[k].ContainedQuads[y1];

                        var az0 = RayMesh.Rays[q.V[0]].Az;
                        var az1 = RayMesh.Rays[q.V[1]].Az;
                        var elLow = Insight.Common.Utilities.Interp1(az0, az1, RayMesh.Rays[q.V[0]].El, RayMesh.Rays[q.V[1]].El, az);
                        var elHigh = Insight.Common.Utilities.Interp1(az0, az1, RayMesh.Rays[q.V[3]].El, RayMesh.Rays[q.V[2]].El, az);
                        hitTest = az >= az0 && az <= az1 && el >= elLow && el <= elHigh;
                    }
                    if (y1 == this.RayMesh.Quads[k].ContainedQuads.Count - 1 && hitTest == false)  
                    {
                        q = this.RayMesh.Quads[k].ContainedQuads[0];
                        hitTest = true;
                    }
                }
            }
            else
            {
                q = this.RayMesh.Quads[k].ContainedQuads[y1];

            }

            // When every corner is clear to at least the reference fraction, the whole quad is
            // clear to the range the radius check already passed, so no interpolation is needed.
            NewRayTest = true;
            for (int y2 = 0; y2 < 4; y2++)
            {
                if (this.RayMesh.Rays[q.V[y2]].T < tReference)
                {
                    NewRayTest = false;
                    break;
                }
            }

            if (NewRayTest)
            {
                return (int)visibilityValues.Visible;
            }

            // Interpolated clear distance in the point's direction. The point is visible if it
            // lies no farther than that.
            t1 = BilinearInterpolation(q, az, el, tReference);
            
            if (R <= t1)
            {
                return (int)visibilityValues.Visible;
            }
            return 0;
        }

        /// <summary>
        /// The bilinear interpolation.
        /// </summary>
        /// <param name="quad">This is a quad representing the rays's spherical coordinates relevant to the point being evaluated, and the rays's spherical coordinates are used to interpolate the
        ///  transmissivity t in the following four step process:  1) determine relative distances in Az and El from the rays defining the quad; 2) now define tha boundaries of a second quad defined by t values; 
        ///  3) compute the relative distances in Az and El from the rays defining the quad, and then finally 4) return the value (between zero and one)
        /// </param>
        /// <param name="az">
        /// The azimuth angle of the location of interest between the values of the quad's rays' azimuth angles
        /// </param>
        /// <param name="el">
        /// The elevation angle of the location of interest between the values of the quad's rays' elevation angles.
        /// </param>
        /// <param name="tlimit">
        /// The upper limit to be applied to the ray transmittance values t
        /// </param>
        /// <returns>
        /// The bilinear interpolated transmissivity t given an azimuth azd and elevation el. Note that value is capped to the value of tlimit, so will never be larger than this
        /// value.
        /// </returns>
        private double BilinearInterpolation(MeshQuad quad, double az, double el, double tlimit)
        {
            double azPos0 = this.RayMesh.Rays[quad.V[0]].Az;
            double azPos1 = RayMesh.Rays[quad.V[1]].Az;
            // The point's fraction across the quad in azimuth. The same fraction places the bottom
            // and top edges in elevation and blends their reaches.
            double azPosInterp = Insight.Common.Utilities.Interp1(azPos0, azPos1, 0, 1, az);

            double elTop = (1 - azPosInterp) * this.RayMesh.Rays[quad.V[0]].El + azPosInterp * this.RayMesh.Rays[quad.V[1]].El;
            double elBot = (1 - azPosInterp) * this.RayMesh.Rays[quad.V[3]].El + azPosInterp * this.RayMesh.Rays[quad.V[2]].El;

            // Each corner's reach is its capped T times its radius, so the result is a distance,
            // not a fraction. For example, corner reaches of 10 and 20 at the middle give 15.
            double tTop = (1 - azPosInterp) * Math.Min(this.RayMesh.Rays[quad.V[0]].T, tlimit) * this.RayMesh.Rays[quad.V[0]].R + azPosInterp * Math.Min(this.RayMesh.Rays[quad.V[1]].T, tlimit) * RayMesh.Rays[quad.V[1]].R;
            double tBot = (1 - azPosInterp) * Math.Min(this.RayMesh.Rays[quad.V[3]].T, tlimit) * this.RayMesh.Rays[quad.V[3]].R + azPosInterp * Math.Min(this.RayMesh.Rays[quad.V[2]].T, tlimit) * this.RayMesh.Rays[quad.V[2]].R;

            // Blends the two edge reaches by elevation. For example, 15 along V0-V1 and 10 along
            // V3-V2 give 12.5 halfway between them.
            return Insight.Common.Utilities.Interp1(elTop, elBot, tTop, tBot, el);
        }

        /// <summary>
        /// Perform the barycentric interpolation.
        /// </summary>
        /// <param name="quad">
        /// The quad.
        /// </param>
        /// <param name="az">
        /// The azimuth.
        /// </param>
        /// <param name="el">
        /// The elevation.
        /// </param>
        /// <returns>
        /// The barycentric variable.
        /// </returns>
        private double BarycentricInterpolation(MeshQuad quad, double az, double el)
        {
            // Interpolate inside raymesh triangle to get the point.  
            var relativeError = 1e-8;

            // Treats the quad as triangles V0-V1-V2 and V0-V2-V3. The point lies in the first when
            // its three sub-areas sum to the whole within a relative 1e-8.
            var i = quad.V[0];
            var j = quad.V[1];
            var k = quad.V[2];
            Point2D testP = new Point2D(az, el);
            Point2D P1 = new Point2D(this.RayMesh.Rays[i].Az, this.RayMesh.Rays[i].El);
            Point2D P2 = new Point2D(this.RayMesh.Rays[j].Az, this.RayMesh.Rays[j].El);
            Point2D P3 = new Point2D(this.RayMesh.Rays[k].Az, this.RayMesh.Rays[k].El);
            var totalArea = Insight.Common.Utilities.TriangleArea(P1, P2, P3);
            var area1 = Insight.Common.Utilities.TriangleArea(testP, P2, P3);
            var area2 = Insight.Common.Utilities.TriangleArea(testP, P3, P1);
            var area3 = Insight.Common.Utilities.TriangleArea(testP, P1, P2);
            if (!(Math.Abs(((area1 + area2 + area3 - totalArea) / totalArea)) < relativeError))
            {
                // Then the triangle is the other one.
                i = quad.V[0];
                // Otherwise the second triangle is used and its areas are recomputed, without a
                // containment check.
                j = quad.V[2];
                k = quad.V[3];
                P1 = new Point2D(this.RayMesh.Rays[i].Az, this.RayMesh.Rays[i].El);
                P2 = new Point2D(this.RayMesh.Rays[j].Az, this.RayMesh.Rays[j].El);
                P3 = new Point2D(this.RayMesh.Rays[k].Az, this.RayMesh.Rays[k].El);
                totalArea = Insight.Common.Utilities.TriangleArea(P1, P2, P3);
                area1 = Insight.Common.Utilities.TriangleArea(testP, P2, P3);
                area2 = Insight.Common.Utilities.TriangleArea(testP, P3, P1);
                area3 = Insight.Common.Utilities.TriangleArea(testP, P1, P2);
            }
            // Area ratios are the barycentric weights. The result blends the corners' uncapped
            // reaches, T × R.
            var l1 = area1 / totalArea;
            var l2 = area2 / totalArea;
            var l3 = area3 / totalArea;
            var T1 = this.RayMesh.Rays[i].R * this.RayMesh.Rays[i].T;
            var T2 = this.RayMesh.Rays[j].R * this.RayMesh.Rays[j].T;
            var T3 = this.RayMesh.Rays[k].R * this.RayMesh.Rays[k].T;
            return l1 * T1 + l2 * T2 + l3 * T3;
        }

        /// <summary>
        /// Calculates the square of a vector defined as the difference between a given point and the origin of the detector; i.e. the square of the map coordinate system distance between the given point and the detector
        /// </summary>
        /// <param name="X"> The X coordinate of the point being evaluated </param>
        /// <param name="Y"> The Y coordinate of the point being evaluated </param>
        /// <param name="Z"> The Z coordinate of the point being evaluated </param>
        /// <returns> The value of the distance between the given point and the detector origin </returns>
        private double CalcRDcsSquared(ref double X, ref double Y, ref double Z)
        {
            // Squared straight-line distance from the detector origin in world coordinates.
            return Insight.Common.Utilities.Squared(X - Origin.X) + Insight.Common.Utilities.Squared(Y - Origin.Y) + Insight.Common.Utilities.Squared(Z - Origin.Z);
        }

        /// <summary>
        /// Methods for transforming between detector horizontal and vertical angles to locations on a unit cube; i.e. generates Azimuth and Elevation angles for a point in the detector frame of reference
        /// </summary>
        /// <param name="X"> Cartesian x for point in world coordinates </param>
        /// <param name="Y"> Cartesian y for point in world coordinates </param>
        /// <param name="Z"> Cartesian z for point in world coordinates </param>
        /// <param name="Az"> The azimuth </param>
        /// <param name="El"> The elevation </param>
        /// <param name="R"> Range </param>
        internal void CalcDetectorSphericalCoordinates(ref double X, ref double Y, ref double Z, ref double Az, ref double El, ref double R)
        {
            // Converts the point in place to the detector frame, so callers pass copies.
            Utilities.fromWorldToDetector(this, ref X, ref Y, ref Z);           
            if (Model.FOVType == FOVType.Rotated)
            {
                Insight.Common.Utilities.cart2sph(X, Y, Z, out Az, out El, out R);
            }
            else
            {
                // For other models the detector Z axis is forward: elevation is asin(Y / R) and
                // azimuth is atan2(X, Z). R = 0 gives NaN here.
                R = Math.Sqrt(X * X + Y * Y + Z * Z);
                El = Math.Asin(Y / R);
                Az = Math.Atan2(X, Z);
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Updates all detectors' up to date values if needed.
        /// </summary>
        internal static void UpdateAllUpToDate(Project proj = null)
        {
            // Defaults to the current project. The work is split across parallel tasks, one
            // detector at a time within each range.
            if (proj == null)
            {
                proj = Detect3D.Project.Current.FireProject;
            }
            OrderablePartitioner<Tuple<int, int>> detectorPartitioner =
                Insight.Common.Utilities.CreatePartitioner(Detect3D.Project.Current.FireProject.FlameDetectors.Count, -1, 1);
            Parallel.ForEach(detectorPartitioner,
                (partRange) =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        var detector = proj.FlameDetectors[i];
                        // Only detectors flagged after loading and already marked up to date are
                        // recast. Progress is off and the octree builds without its own
                        // parallelism while other detectors cast alongside.
                        if (detector.UpdateOnDeserialization && detector.IsUpToDate)
                        {
                            DateTime t0 = DateTime.UtcNow;
                            detector.reportProgress = false;
                            detector.updatingInParallel = true;
                            detector.calcTvalue();
                            detector.updatingInParallel = false;
                            detector.reportProgress = true;
                            DateTime t1 = DateTime.UtcNow;
                            detector.simulationTime = Math.Round((t1 - t0).TotalMilliseconds);
                            // The obstructed mesh is rebuilt to match the new cast, and the flag
                            // is cleared so later loads skip this detector.
                            detector.ObstructedEntities = detector.GenerateObstructedEntities(detector.EntityColor);
                            detector.UpdateOnDeserialization = false;
                        }
                    }
                });
        }

        /// <summary>
        /// Updates all detectors' entity values asynchronously if needed.
        /// </summary>
        internal static void UpdateAll()
        {
            // Queues the parallel rebuild as one work unit with no completion handler.
            InsightApp.Current.AddWorkUnit(UpdateAllAction, null, "Updating Flame Detectors");
        }

        /// <summary>
        /// Rebuilds every stale detector in parallel with the progress bar in indeterminate mode.
        /// Each call runs without the project notification, and the bar is reset at the end.
        /// </summary>
        internal static void UpdateAllAction()
        {
            if (Detect3D.Project.Current.FireProject.FlameDetectors == null || Detect3D.Project.Current.FireProject.FlameDetectors.Count == 0)
            {
                return;
            }
            InsightApp.Current.MakeProgressIndeterminate("Updating Flame Detectors");
            {              
                OrderablePartitioner<Tuple<int, int>> detectorPartitioner =
                      Insight.Common.Utilities.CreatePartitioner(Detect3D.Project.Current.FireProject.FlameDetectors.Count, -1, 1);
                Parallel.ForEach(detectorPartitioner,
                    (partRange) =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            var det = Detect3D.Project.Current.FireProject.FlameDetectors[i];
                            det.updatingInParallel = true;
                            det.RegenWithoutProjectNotify(null);
                            det.updatingInParallel = false;
                        }
                    });
            }
            InsightApp.Current.ResetProgress();
        }

        /// <summary>
        /// Walks the list backwards, so removals do not shift indices still to be visited. The last
        /// detector, at index 0, goes through Remove rather than RemoveWithoutNotify.
        /// </summary>
        internal static void RemoveAll()
        {
            for (int i = Detect3D.Project.Current.FireProject.FlameDetectors.Count - 1; i >= 0; i--)
            {
                if (i > 0)
                {
                    Detect3D.Project.Current.FireProject.FlameDetectors[i].RemoveWithoutNotify();
                }
                else
                {
                    Detect3D.Project.Current.FireProject.FlameDetectors[i].Remove();
                }
            }
        }

        /// <summary>
        /// Adds the flame detector to all unstarted optimizations.
        /// </summary>
        internal void AddToUnstartedOptimizations()
        {
            // Only optimizations that have not run yet get the detector, and never twice in the
            // same layout.
            foreach (var cZone in Detect3D.Project.Current.FireProject.FireZones)
            {
                if (cZone.Optimization != null && !cZone.Optimization.HasRunAtLeastOnce && cZone.Optimization.ProblemDefinition != null)
                {
                    var ddefinition = cZone.Optimization.ProblemDefinition as Detect3D.Optimization.FlameDetectorLayout;
                    if (!ddefinition.Settings.InitialLayout.Contains(this))
                    {
                        ddefinition.Settings.InitialLayout.Add(this);
                        ddefinition.Settings.NotifyInitialLayoutChanged();
                        ddefinition.Settings.UpdateAllLocationValues();
                    }
                }
            }
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info"> The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data. </param>
        /// <param name="context"> The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization. </param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always writes the new format. Ray radii and end points are not saved; they are
            // rebuilt from the multiplier and the mesh on load.
            this.usesOldSerialization = false;
#pragma warning disable SA1129 // Do not use default value type constructor
            info.AddValue("usesOldSerialization", this.usesOldSerialization);
            info.AddValue("Name", Name);
            info.AddValue("Notes", Notes);
            info.AddValue("LabelVisible", LabelVisible);
            info.AddValue("ModelVisible", ModelVisible);
            info.AddValue("Highlighted", Highlighted);
            info.AddValue("Origin", Origin);
            info.AddValue("Enabled", Enabled);
            info.AddValue("FOVVisible", FOVVisible);
            info.AddValue("Visible", Visible);
            info.AddValue("EntityColor", EntityColor);
            info.AddValue("IsUpToDate", IsUpToDate);
            info.AddValue("Model", Model);
            info.AddValue("Multiplier", Multiplier);
            info.AddValue("Resolution", Resolution);
            info.AddValue("NumRefinements", NumRefinements);
            info.AddValue("Azimuth", Azimuth);
            info.AddValue("Elevation", Elevation);
            info.AddValue("Declination", Declination);
            info.AddValue("Normal", Normal);
            info.AddValue("VectorVisible", VectorVisible);
            info.AddValue("AimingRayVisible", AimingRayVisible);
            info.AddValue("PlumblineVisible", PlumblineVisible);
            info.AddValue("ObstructedVisible", ObstructedVisible);
            info.AddValue("AzimuthCompassVisible", AzimuthCompassVisible);
            info.AddValue("DeclinationCompassVisible", DeclinationCompassVisible);
            info.AddValue("totalNumRays", totalNumRays);
            info.AddValue("simulationTime", simulationTime);
            info.AddValue("MinObstructionRange", MinObstructionRange);
            info.AddValue("SinEl", SinEl);
            info.AddValue("SinAz", SinAz);
            info.AddValue("CosEl", CosEl);
            info.AddValue("CosAz", CosAz);
            info.AddValue("ModelMaxRangeSquared", ModelMaxRangeSquared);
            info.AddValue("UpdateOnDeserialization", UpdateOnDeserialization);
            info.AddValue("DisplayAzimuthInDegrees", DisplayAzimuthInDegrees);
            info.AddValue("Group", Group);
            info.AddValue("DeviceColorMethod", DeviceColorMethod);
#pragma warning restore SA1129 // Do not use default value type constructor

            info.AddValue("DetectorLabel", DetectorLabel);
            info.AddValue("PreviewLabel", PreviewLabel);
            info.AddValue("StickyNotes", StickyNotes);
            info.AddValue("RayMesh_naz", RayMesh.naz);
            info.AddValue("RayMesh_nel", RayMesh.nel);
            info.AddValue("RayMesh_TotalNumRays", RayMesh.Rays.Count);

            // Ray data is saved compactly: T as floats per ray, plus a quad record whose size is
            // counted first so the reader can allocate it.
            info.AddValue("Rays_T", RayMesh.GetFloatingT());

            var Rays__TotalNumQuads = RayMesh.GetQuadCount();
            info.AddValue("Rays_TotalNumQuads", Rays__TotalNumQuads);
            info.AddValue("RayMesh_QuadRecord", RayMesh.GetQuadRecord(Rays__TotalNumQuads));
        }

        /// <summary>
        /// Performs desesrialization at the end of the compiled process.
        /// </summary>
        /// <param name="sender">
        /// The detector.
        /// </param>
        public override void OnDeserialization(object sender)
        {
            // A missing model is replaced with the project default before anything reads it.
            if (Model == null)
            {
                Model = Detect3D.Project.Current.ProjectSettings.DefaultFlameDetectorModel;
            }

            // Old-format data carries no usable mesh, so a fresh one is built at multiplier 1.
            if (usesOldSerialization)
            {
                // Set the multiplier so that the legacy full distance FOV is used
                this.RayMesh = new RayMesh(this);
                Multiplier = 1;
            }
            // Radii are scaled and end points recomputed from the loaded angles. Plane data is not
            // saved, so it is marked NaN.
            for (int i = 0; i < this.RayMesh.Rays.Count; i++)
            {
                this.RayMesh.Rays[i].R *= this.Multiplier;
                this.RayMesh.Rays[i].CalcCartesianCoordinates(this);
                this.RayMesh.Rays[i].MinTrianglePlaneAngle = double.NaN;
                this.RayMesh.Rays[i].MinTriangleOffset = double.NaN;
            }
            // Entities are built only when the running product is Detect3D.
            if(InsightAppSetup.ThisProduct == Products.Detect3D)
            {
                this.GenerateAllEntities(EntityColor);
            }
            // The level limit is reset to 12 on every load, because it is not among the saved
            // values.
            octreeNumLevels = 12;
            base.OnDeserialization(sender);
        }

        /// <summary>
        /// Copies each saved entry into the field of the same name using reflection. A name holding
        /// '+' is looked up after the '+' on the base type; for example, "Detector+origin" sets
        /// origin. Entries with no matching field are skipped.
        /// </summary>
        internal void DeserializeOldFormat(SerializationInfo info)
        {
            Type objectType = GetType();
            BindingFlags fieldFilter = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            FieldInfo field;
            int index;
            string fieldName;
            SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                SerializationEntry entry = infoEnumerator.Current;
                fieldName = entry.Name;
                bool containsMarker = fieldName.Contains("+");
                if (containsMarker)
                {
                    index = fieldName.IndexOf("+");
                    fieldName = fieldName.Substring(index + 1, fieldName.Length - 1 - index);
                }
                field = containsMarker ? objectType.BaseType.GetField(fieldName, fieldFilter) : objectType.GetField(fieldName, fieldFilter);
                if (field != null)
                {
                    field.SetValue(this, entry.Value);
                }
            }
            // Old data holds no valid cast, so the detector is flagged for a recast on load.
            UpdateOnDeserialization = true;
        }

        internal void DeserializeNewFormat(SerializationInfo info)
        {
            this.Entities = null; // Entities must be regenerated with pre-computed raymesh for speed ( The calcTval computation is bypassed if these are null)
            this.ModelEntities = null;
            this.AimingRayEntity = null;
            this.PlumblineEntity = null;
            this.ObstructedEntities = null;
            this.VectorEntity = null;

            // Backing fields are set directly, so the setters' invalidation, viewport and
            // notification work is skipped while loading.
            name = info.GetString("Name");
            Notes = info.GetString("Notes");
            labelVisible = info.GetBoolean("LabelVisible");
            modelVisible = info.GetBoolean("ModelVisible");
            highlighted = info.GetBoolean("Highlighted");
            origin = (LengthPoint3D)info.GetValue("Origin", typeof(LengthPoint3D));
            enabled = info.GetBoolean("Enabled");
            fovVisible = info.GetBoolean("FOVVisible");
            visible = info.GetBoolean("Visible");
            entityColor = (System.Drawing.Color)info.GetValue("EntityColor", typeof(System.Drawing.Color));
            model = (FlameDetectorModel)info.GetValue("Model", typeof(FlameDetectorModel));
            // Optional keys are read inside try blocks, and data without them gets defaults:
            // multiplier 1, plumb line hidden, no group.
            try
            {
                Multiplier = (double)info.GetDouble("Multiplier");
            }
            catch
            {
                Multiplier = 1;
            }
            resolution = info.GetDouble("Resolution");
            numRefinements = info.GetInt32("NumRefinements");
            azimuth = info.GetDouble("Azimuth");
            elevation = info.GetDouble("Elevation");
            Normal = (Vector3D)info.GetValue("Normal", typeof(Vector3D));
            vectorVisible = info.GetBoolean("VectorVisible");
            aimingRayVisible = info.GetBoolean("AimingRayVisible");
            try
            {
                plumblineVisible = info.GetBoolean("PlumblineVisible");
            }
            catch
            {
                plumblineVisible = false;
            }
            try
            {
                group = (DetectorGroup)info.GetValue("Group", typeof(DetectorGroup));
                deviceColorMethod = (DeviceColorSystem)info.GetValue("DeviceColorMethod", typeof(DeviceColorSystem));
                if (group != null)
                {
                    // The group's changes are forwarded to this detector again, because event
                    // subscriptions are not serialized.
                    group.PropertyChanged += new PropertyChangedEventHandler(Group_PropertyChanged);
                }
            }
            catch (Exception)
            {
                group = null;
            }            
            obstructedVisible = info.GetBoolean("ObstructedVisible");   
            azimuthCompassVisible = info.GetBoolean("AzimuthCompassVisible");
            declinationCompassVisible = info.GetBoolean("DeclinationCompassVisible");
            totalNumRays = info.GetInt32("totalNumRays");
            simulationTime = info.GetDouble("simulationTime");
            MinObstructionRange = info.GetDouble("MinObstructionRange");
            SinEl = info.GetDouble("SinEl");
            SinAz = info.GetDouble("SinAz");
            CosEl = info.GetDouble("CosEl");
            CosAz = info.GetDouble("CosAz");
            ModelMaxRangeSquared = info.GetDouble("ModelMaxRangeSquared");
            UpdateOnDeserialization = info.GetBoolean("UpdateOnDeserialization");         
            try
            {
                displayAzimuthInDegrees = info.GetDouble("DisplayAzimuthInDegrees");
            }
            catch (Exception)
            {
                // Without a saved display value, the radian azimuth is shown in plain degrees,
                // with no azimuth-system conversion.
                displayAzimuthInDegrees = Insight.Common.Utilities.rad2deg(azimuth);
            }
            try
            {
                this.StickyNotes = (StickyNoteCollection)info.GetValue("StickyNotes", typeof(StickyNoteCollection));
            }
            catch (Exception)
            {
                this.StickyNotes = new StickyNoteCollection();
            }
            IsUpToDate = info.GetBoolean("IsUpToDate");
            UpdateOnDeserialization = false;
            DetectorLabel = (LeaderAndText)info.GetValue("DetectorLabel", typeof(LeaderAndText));
            PreviewLabel = (LeaderAndText)info.GetValue("PreviewLabel", typeof(LeaderAndText));
            var naz = info.GetInt32("RayMesh_naz");
            var nel = info.GetInt32("RayMesh_nel");

            if (Model == null)
            {
                Model = Detect3D.Project.Current.ProjectSettings.DefaultFlameDetectorModel;
            }
            var totalNumRays2 = info.GetInt32("RayMesh_TotalNumRays");
            var totalNumQuads = info.GetInt32("Rays_TotalNumQuads");

            // The mesh is sized from the saved counts, then filled from the float T values and the
            // quad record.
            this.RayMesh = new RayMesh(Model, naz, nel, totalNumRays2, totalNumQuads, false);
            var _Rays__T_float = (float[])info.GetValue("Rays_T", typeof(float[]));

            // these are stored as ints on the file side
            var RayMesh_quadRecord = (int[,])info.GetValue("RayMesh_QuadRecord", typeof(int[,]));

            this.RayMesh.PopulateFromRecord(_Rays__T_float, RayMesh_quadRecord, totalNumQuads);
        }

        #endregion Serialization


        #region Report Progress

        /// <summary>
        /// Sends a percentage only when this detector may report and a progress run is active.
        /// </summary>
        private void ReportProgress(int percentComplete)
        {
            if (this.reportProgress && isReportingProgress)
            {
                InsightApp.Current.ReportProgress(percentComplete);
            }
        }

        #endregion Report Progress

        #region IDataErrorInfo

        private bool isvalid = false;

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            // Set from outside and raised from the UI thread so that bound views update safely.
            get
            {
                return isvalid;
            }
            set
            {
                isvalid = value;
                Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this);
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        [Browsable(false)]
        public string Error
        {
            get
            {
                // No object-level error is reported; checks are per property through the indexer.
                return null;
            }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">The name of the property whose error message to get.</param>
        /// <returns>The error message.</returns>
        public string this[string columnName]
        {
            get
            {
                // Checks only the origin and the two display angles. Any other property name
                // reports no error.
                switch (columnName)
                {
                    case "Origin":
                        if (Origin == null || !Origin.IsValid())
                        {
                            return "Origin is not valid";
                        }
                        break;
                    case "DisplayAzimuthInDegrees":
                        if (Double.IsNaN(DisplayAzimuthInDegrees))
                        {
                            return "Azimuth is not valid";
                        }
                        break;
                    case "DisplayDeclinationInDegrees":
                        if (Double.IsNaN(DisplayDeclinationInDegrees))
                        {
                            return "Declination is not valid";
                        }
                        break;
                    default:
                        break;
                        
                }
                return null;
            }
        }
        #endregion


        internal override void NotifyPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged for a given name on behalf of shared detector code.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        #region INotifyPropertyChanges

        /// <summary>
        /// Occurs when PropertyChanged event is invoked.
        /// </summary>
        [field: NonSerialized()]
        public override event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
