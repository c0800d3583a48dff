using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A visual entity that defines a line streamline inside a CFD simulation.
    /// </summary>
    [Serializable()]
    [DisplayName("Streamlines")]
    public class CFDLineStreamlines : CFDStreamlines, INotifyPropertyChanged
    {
        #region Field Variables
        // shown in grid
        private bool showSeedLine;

        // not shown in grid
        [NonSerialized()]
        private Entity seedLineEntity;
        /// <summary>
        /// Point1 and Point2 start as a one-unit line at height 1. Auto-seed is on by default, so
        /// SetAutoSeedPoint replaces them once a wrapper is set.
        /// </summary>
        private LengthPoint3D point1 = new LengthPoint3D(0, 0, 1);
        private LengthPoint3D point2 = new LengthPoint3D(1, 0, 1);
        private bool autoSetSeedLine = true;
        private LengthPoint autoSeedOffset = new LengthPoint(1.0);
        #endregion

        #region Properties
        #region Grid Properties
        /// <summary>
        /// The first point of the starting line.
        /// </summary>
        [Category("Streamlines Parameters"), DisplayName("Point 1"), Description("The first point of the starting line.")]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            // Point1 and Point2 hold global coordinates. GetStartPoints converts them to octree
            // coordinates.
            get { return point1; }
            set
            {
                // The property setter sets the field directly, so it fires notifications and the
                // AutoSetSeedLine side effect. SetAutoSeedPoint writes the field instead, so
                // auto-seeding never switches itself off.
                point1 = value;
                NotifyChanged("Point1");

                // Ensure Auto-Seed is turned off
                if (InProject) AutoSetSeedLine = false;

                // Values have been re-calculated
                StreamlinesUpToDate = false;
                // Both flags are cleared so that the streamlines and the entities are rebuilt from
                // the new point.
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// The second point of the starting line.
        /// </summary>
        [Category("Streamlines Parameters"), DisplayName("Point 2"), Description("The second point of the starting line.")]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                // Editing Point2 turns auto-seed off, just as Point1 does, but only while
                // InProject. Otherwise the next wrapper change would replace the user's point.
                point2 = value;
                NotifyChanged("Point2");

                // Ensure Auto-Seed is turned off
                if (InProject) AutoSetSeedLine = false;

                // Values have been re-calculated
                StreamlinesUpToDate = false;
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// Automatically set the seed point.
        /// </summary>
        [Category("Streamlines Parameters"), DisplayName("Auto-Seed"), Description("Automatically set the seed point.")]
        public bool AutoSetSeedLine
        {
            get { return autoSetSeedLine; }
            set
            {
                // Turning auto-seed on recomputes both points at once. Turning it off keeps
                // whatever points are currently set.
                autoSetSeedLine = value;
                if (autoSetSeedLine) SetAutoSeedPoint();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoSetSeedLine");
            }
        }

        /// <summary>
        /// The offset of the auto-seed from the base of the simulation's domain.
        /// </summary>
        [Category("Streamlines Parameters"), DisplayName("Auto-Seed Offset"), Description("The offset of the auto-seed from the base of the simulation's domain.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint AutoSeedOffset
        {
            get { return autoSeedOffset; }
            set
            {
                autoSeedOffset = value;
                // With auto-seed off, the offset is only stored. It is applied when auto-seed is
                // next turned on.
                if (autoSetSeedLine) SetAutoSeedPoint();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoSeedOffset");
            }
        }

        /// <summary>
        /// Shows the seed line for the streamline in the viewwing window.
        /// </summary>
        [Category("Appearance"), DisplayName("Show Seed Line"), Description("Shows the seed line for the streamline in the viewwing window.")]
        public bool ShowSeedLine
        {
            get { return showSeedLine; }
            set
            {
                // Boolean has changed (will invalidate)
                if (showSeedLine != value)
                {
                    showSeedLine = value;

                    // Entity visible now
                    if (Visible)
                    {
                        // If the visual is hidden, only the flag changes. AddEntities adds the
                        // seed line when the visual is shown again.
                        if (showSeedLine)
                            AddSeedLineEntities();
                        else
                            RemoveSeedLineEntities();
                    }
                }

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowSeedLine");
            }
        }
        #endregion

        /// <summary>
        /// The Eyeshot entity that represents the start line for the streamline.
        /// </summary>
        [Browsable(false)]
        internal Entity SeedLineEntity
        {
            get { return seedLineEntity; }
            set { seedLineEntity = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a CFD Streamline.
        /// </summary>
        internal CFDLineStreamlines()
        {
            InstantiatePreviewLabel("Preview: Streamlines");
            Variable = new PostVariable(Scalar.UMag, 1f, 0f, 1f, "", "");
        }

        /// <summary>
        /// Makes a deep copy of the input streamlines
        /// </summary>
        /// <param name="another">The streamline to clone</param>
        internal CFDLineStreamlines(CFDLineStreamlines another) :
            this ( another.SimulationWrapper, another.NumStreamlines, another.Point1, another.Point2, another.Direction, (float)another.TimeStep, another.NumTimeSteps, another.IntegrationMethod)
        { }

        /// <summary>
        /// Instantiates a CFD Streamline.
        /// </summary>
        internal CFDLineStreamlines(CFDSimulationWrapper wrapper, int numStreamlines, LengthPoint3D p1, LengthPoint3D p2,
            StreamlineDirection direction = StreamlineDirection.Forward, float timeStep = 0.5f, int maxTimeSteps = 100,
            StreamlineIntegrationMethod method = StreamlineIntegrationMethod.SecondOrderMidPoint, string name = null) :
            this()
        {
            // The wrapper is assigned before the points. The point setters read InProject and
            // clear the up-to-date flags.
            SimulationWrapper = wrapper; 
            NumStreamlines = numStreamlines;
            Direction = direction;
            TimeStep = timeStep;
            NumTimeSteps = maxTimeSteps;
            IntegrationMethod = method;

            // A new LengthPoint3D is built from each input, rather than keeping the caller's
            // instance.
            Point1 = new LengthPoint3D(p1);
            Point2 = new LengthPoint3D(p2);

            // IsUpToDate is set after the entities are generated, because the point setters above
            // set it to false. AutoRegen is switched on only after that.
            Entities = GenerateEntities();
            IsUpToDate = true;
            AutoRegen = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the start points based on the input line.
        /// </summary>
        internal override List<Point3D> GetStartPoints()
        {
            // Point i of the result takes x[i], y[i] and z[i] from the three linspace arrays, so
            // the points follow the line from Point1 to Point2.
            List<Point3D> points = new List<Point3D>(NumStreamlines);

            // Get arrays and convert to octree co-ordinates
            double[] x = Utilities.linspace(Point1.X, Point2.X, NumStreamlines, true);
            double[] y = Utilities.linspace(Point1.Y, Point2.Y, NumStreamlines, true);
            double[] z = Utilities.linspace(Point1.Z, Point2.Z, NumStreamlines, true);

            // DomainAngleFromX is in degrees and is converted to radians for the rotation into
            // octree coordinates.
            double angleFromX = Utilities.deg2rad(SimulationWrapper.DomainAngleFromX);
            for (int i = 0; i < NumStreamlines; ++i) points.Add(Utilities.FromGlobalToOctree(x[i], y[i], z[i], angleFromX));

            // Return the result
            return points;
        }

        /// <summary>
        /// Removes and adds the start line to the viewport.
        /// </summary>
        private void RefreshSeedLineEntities()
        {
            // The removal does not invalidate. AddSeedLineEntities invalidates once by default, or
            // the viewport stays untouched if the visual is hidden.
            RemoveSeedLineEntities(false);
            if (Visible) AddSeedLineEntities();
        }

        /// <summary>
        /// Adds the seed line to the viewport.
        /// </summary>
        private void AddSeedLineEntities(bool autoInvalidate = true)
        {
            // Remove previous seed line entity
            RemoveSeedLineEntities(false);

            // The line uses the global points directly, so unlike the plane quads it needs no
            // transformation.
            SeedLineEntity = new Line(Point1, Point2)
            {
                Color = Color.Black,
                ColorMethod = colorMethodType.byEntity,
                LineWeight = 5.0f,
                LineWeightMethod = colorMethodType.byEntity,
            };

            Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(SeedLineEntity, Layer, true, autoInvalidate);
        }

        /// <summary>
        /// Removes the seed line from the viewport.
        /// </summary>
        private void RemoveSeedLineEntities(bool autoInvalidate = true)
        {
            if (SeedLineEntity != null) Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(SeedLineEntity, Layer, false, autoInvalidate);
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Adds the entities to the visualisation window.
        /// </summary>
        protected override void AddEntities(bool invalidate = true)
        {
            // The seed line is added without invalidating, and the base call invalidates once for
            // all entities.
            if (ShowSeedLine) AddSeedLineEntities(false);
            base.AddEntities(invalidate);
        }

        /// <summary>
        /// Remove the current entities from the visualisation window.
        /// </summary>
        protected override void RemoveEntities(bool invalidate = true)
        {
            // Removing without a guard is fine, because RemoveSeedLineEntities does nothing when
            // no seed line was ever created.
            RemoveSeedLineEntities(false);
            base.RemoveEntities(invalidate);
        }

        /// <summary>
        /// Sets the auto seed point.
        /// </summary>
        internal void SetAutoSeedPoint()
        {
            // Without a wrapper the points keep their current values and nothing is invalidated.
            if (SimulationWrapper != null)
            {
                // Ventilation is a special case, where the seed line is defined in line with the direction the air is flowing
                if (SimulationWrapper is VentilationSimulation)
                {
                    // The line runs diagonally in plan from the domain's min corner to its max
                    // corner. For example, min (0,0,0), max (10,4,3) and offset 1 give (0,0,1) to
                    // (10,4,1) before rotation to global.
                    LengthPoint3D minPoint = SimulationWrapper.Domain.MinPoint;
                    LengthPoint3D maxPoint = SimulationWrapper.Domain.MaxPoint;
                    Point3D p1 = new Point3D(minPoint.X, minPoint.Y, AutoSeedOffset.Value + minPoint.Z);
                    Point3D p2 = new Point3D(maxPoint.X, maxPoint.Y, AutoSeedOffset.Value + minPoint.Z);
                    // The fields are written directly so that auto-seed is not switched off. The
                    // notifications are raised explicitly below instead.
                    point1 = new LengthPoint3D(Utilities.FromOctreeToGlobal(p1, Utilities.deg2rad(SimulationWrapper.DomainAngleFromX)));
                    point2 = new LengthPoint3D(Utilities.FromOctreeToGlobal(p2, Utilities.deg2rad(SimulationWrapper.DomainAngleFromX)));
                }

                // All other types of solver add the line offset from the domain
                else
                {
                    // Get values for domain (in wrapper co-ordinates)
                    Point3D minPoint = SimulationWrapper.Domain.MinPoint;
                    Point3D maxPoint = SimulationWrapper.Domain.MaxPoint;
                    // The line is parallel to Y at a quarter of the domain's X length and spans
                    // the middle half in Y. For example, min (0,0,0), max (10,4,3) and offset 1
                    // give (2.5,1,1) to (2.5,3,1).
                    Point3D halfwayPoint = 0.5 * (minPoint + maxPoint);
                    Point3D diffPoint = maxPoint - minPoint;

                    // Get the two new points
                    Point3D p1 = new Point3D(halfwayPoint.X - 0.25 * diffPoint.X, halfwayPoint.Y - 0.25 * diffPoint.Y, AutoSeedOffset.Value + minPoint.Z);
                    Point3D p2 = new Point3D(halfwayPoint.X - 0.25 * diffPoint.X, halfwayPoint.Y + 0.25 * diffPoint.Y, AutoSeedOffset.Value + minPoint.Z);
                    point1 = new LengthPoint3D(Utilities.FromOctreeToGlobal(p1, Utilities.deg2rad(SimulationWrapper.DomainAngleFromX)));
                    point2 = new LengthPoint3D(Utilities.FromOctreeToGlobal(p2, Utilities.deg2rad(SimulationWrapper.DomainAngleFromX)));
                }

                // Notify UI
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");

                // Values have been re-calculated
                StreamlinesUpToDate = false;
                // Clearing these flags makes the streamlines and entities rebuild from the new
                // seed line.
                IsUpToDate = false;
            }
        }

        /// <summary>
        /// Handles actions that should occur when the AutoSeedPoint and StreamlinesUpToDate become false.
        /// </summary>
        internal override void HandleWrapperChanged()
        {
            // Temporarily turn off auto-regen
            bool temp = AutoRegen;
            // AutoRegen is off only while the seed points are reset. It is restored before the
            // base handler runs, so that handler sees the caller's setting.
            AutoRegen = false;

            // Reset the seed points
            if (AutoSetSeedLine) SetAutoSeedPoint();

            // Turn auto-regen back on (if it was on)
            AutoRegen = temp;

            // Streamlines will be updated
            StreamlinesUpToDate = false;

            // Run base method
            base.HandleWrapperChanged();
        }

        /// <summary>
        /// Handles a change to the colour map.
        /// </summary>
        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Map_PropertyChanged(sender, e);
        }
        #endregion

        #region Interface Implementations
        /// <summary>
        /// Event to handle changed properties.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies of a change in a property.
        /// </summary>
        /// <param name="propertyName">The name of the property to be changed.</param>
        internal override void NotifyChanged(string propertyName)
        {
            // Base-class notifications are routed to this class's own event. The event is not
            // serialized, so it has no subscribers after deserialization.
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion
    }
}
