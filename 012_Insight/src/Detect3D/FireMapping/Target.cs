/*
 * Models a fire-mapping target as a point, a line or a cone, defined by two points and two radii.
 * It keeps three derived things in step with that definition: display entities for the viewport, a
 * cloud of sample points, and a label. The geometry setters regenerate entities and sample points
 * only once the target is in the current project's target list, and the visibility flags add or
 * remove those entities on the target layer. Sample points are tested against each flame detector,
 * after a cheap bounding-sphere check, to build a detector-by-target YES/NO table for export.
 * Derived lists are not serialized; they are rebuilt in OnDeserialization and put back in the
 * viewport by AddEntitiesAfterDeserialization.
 */
namespace Detect3D.FireMapping
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Linq;
    using System.Drawing;
    using System.Data;
    using System.Runtime.Serialization;
    using devDept.Geometry;
    using devDept.Eyeshot.Entities;
    using devDept.Eyeshot.Labels;
    using System.IO;
    using Insight;
    using Insight.Common;
    using System.Windows.Input;
    using devDept.Eyeshot;
    using Newtonsoft.Json;
    using Microsoft.VisualBasic;
    using ViewModels;
    using Insight.Maths;
    using System.Windows;
    using Insight.Common.Interfaces;

    /// <summary>
    /// Class <c>Target</c> is used to model areas which need to be seen by the flame detectors in addition to the protected area.
    /// </summary>
    /// 
    [Serializable]
    public class Target : INotifyPropertyChanged, ITranslate, IRotate, IScale, ICopy, IDeserializationCallback, IViewModel, IDataErrorInfo, IAnalysisObject, IUpToDate, IHighlight
    {
        /// <inheritdoc/>
        #region INotifyPropertyChanged Members
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private string name;
        private bool visible;
        private bool highlighted;
        private bool pointsVisible;
        /// <summary>
        /// The user's label choice is stored apart from what is drawn: the label is only drawn when
        /// this flag and the target's own visibility are both true.
        /// </summary>
        bool labelVisible;
        /// <summary>
        /// Black viewport markers, one per sample point, rebuilt by GeneratePoints every time the
        /// points change; not serialized.
        /// </summary>
        [field: NonSerialized] List<Entity> pointEntities = new List<Entity>();
        /// <summary>
        /// For a Point target, ChangeType keeps Point2 as a copy of Point1, and both generators
        /// treat equal points as a single point.
        /// </summary>
        private LengthPoint3D point1 = new LengthPoint3D(0, 0, 0);
        private LengthPoint3D point2 = new LengthPoint3D(0, 0, 0);
        /// <summary>
        /// The radii only shape a Cone; ChangeType sets both to zero for Point and Line targets.
        /// </summary>
        private LengthPoint radius1 = new LengthPoint();
        private LengthPoint radius2 = new LengthPoint();
        private Point3D labelAnchor = Point3D.Origin;
        /// <summary>
        /// Alpha 200 of 255 makes the default target colour slightly translucent.
        /// </summary>
        private Color entityColor = Color.FromArgb(200, Color.DarkMagenta);
        /// <summary>
        /// The drawn shape is not serialized, so it is null after loading until OnDeserialization
        /// regenerates it.
        /// </summary>
        [field: NonSerialized] private List<Entity> entities;
        TargetType type;
        /// <summary>
        /// The sample cloud used for detector visibility; like the entities it is rebuilt rather
        /// than stored.
        /// </summary>
        [field: NonSerialized] private List<Point3D> points = new List<Point3D>();
        /// <summary>
        /// Not serialized, so a loaded target reads as invalid until validation sets this again.
        /// </summary>
        [field: NonSerialized] bool isvalid = false;

        #region Properties
        [Category("Information")]
        [Description("The name of the target.")]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");

                // During construction Name is set before any label exists, so this is skipped and
                // the label is created afterwards with the final name.
                if (TargetLabel != null)
                {
                    TargetLabel.Text = Name;
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "TargetLabel");
                }
            }
        }

        [Category("Appearance")]
        [Description("The visibility of the target in the main window.")]
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Adds the entities to the target layer when true and removes them when false, so
                // the same call serves both directions.
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");

                // Hiding only the drawn label, not labelVisible, lets the user's label choice come
                // back when the target is shown again.
                if (!visible)   //clear label
                {
                    if (TargetLabel != null)
                        TargetLabel.Visible = false;
                }
                else if (TargetLabel != null)
                {
                    // Reassigning the stored choice reruns the LabelVisible setter, which now
                    // shows the label because visible is true.
                    LabelVisible = labelVisible;
                    
                }
                Insight.ViewModels.AppViewModel.InvalidateViewport();
            }
        }

        [Category("Appearance"), DisplayName("Highlight"), Description("Highlights the target in the main window.")]
        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                highlighted = value;
                // Reassigning the current colour reruns the EntityColor setter, which chooses the
                // highlight colour or the normal colour from the new flag.
                EntityColor = entityColor;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Highlighted");
            }
        }

        [Category("Appearance")]
        [Description("The points associated with the target.")]
        [Browsable(false)]
        public bool PointsVisible
        {
            get { return pointsVisible; }
            set
            {
                pointsVisible = value;
                // The point markers are toggled on the same target layer as the shape entities.
                if (pointEntities != null)
                {
                    Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(pointEntities, Layer, pointsVisible);
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
            }
        }

        [Category("Appearance"), DisplayName("Show Label"), Description("Sets whether the label is shown for the target.")]
        public bool LabelVisible
        {
            get
            { 
                return labelVisible;
            }
            set
            {
                labelVisible = value;
                // Passing value && visible keeps the label hidden on a hidden target while still
                // recording the request.
                Insight.ViewModels.AppViewModel.Viewport.SetLabelVisibility(TargetLabel, value && visible);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LabelVisible");
            }
        }

        [Category("Placement and Size")]
        [DisplayName("Defining Point 1")]
	    [Description("The second point of the target defined by the user (read-only).")]
        [Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor))]
        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
		        point1 = value;
                // A Point target is labelled at Point1; Line and Cone targets at the midpoint,
                // e.g. points (0,0,0) and (0,0,4) put the anchor at (0,0,2).
                LabelAnchor = Type == TargetType.Point ? point1 : 0.5*(point1 + point2);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");

                // Before the target joins the project list, such as during construction or
                // ChangeType, only the value and anchor change; entities and points are built by
                // the constructor instead.
                if (Detect3D.Project.Current.FireProject.Targets.Contains(this))
                {
                    RefreshEntities();
                    Regen();
                }
		    }
        }

        [Category("Placement and Size")]
        [DisplayName("Defining Point 2")]
	    [Description("The second point of the target defined by the user (ignore if type is point).")]
        [Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                LabelAnchor = Type == TargetType.Point ? point1 : 0.5 * (point1 + point2);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");

                // For a Point target, Point2 does not change the drawn shape, so no regeneration
                // is done.
                if (Detect3D.Project.Current.FireProject.Targets.Contains(this) && Type != TargetType.Point)
                {
                    RefreshEntities();
                    Regen();
                }
            }
        }

        [Category("Placement and Size")]
        [DisplayName("Radius 1")]
	    [Description("The radius of the target defined by the user about Point 1 (ignore if type is point or line).")]
        [Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor))]
        public LengthPoint Radius1
        {
            get { return radius1; }
            set
            {
                radius1 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Radius1");

                // Radii only reshape a cone, but the entities and points are regenerated for every
                // type once the target is in the project.
                if (Detect3D.Project.Current.FireProject.Targets.Contains(this))
                {
                    RefreshEntities();
                    Regen();
                }
            }
        }

        [Category("Placement and Size")]
        [DisplayName("Radius 2")]
	    [Description("The radius of the target defined by the user about Point 2 (ignore if type is point or line).")]
        [Editor(typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor), typeof(Insight.UserInterface.Custom_Editors.LengthPointEditor))]
        public LengthPoint Radius2
        {
            get { return radius2; }
            set
            {
                radius2 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Radius2");

                if (Detect3D.Project.Current.FireProject.Targets.Contains(this))
                {
                    RefreshEntities();
                    Regen();
                }
            }
        }

        [Browsable(false)]
        internal LeaderAndText TargetLabel { get; set; }

        [Browsable(false)]
        internal Point3D LabelAnchor
        {
            get { return labelAnchor; }
            set
            {
                labelAnchor = value;
                // The label is null while the constructor is running, so only the stored anchor
                // changes then.
                if (TargetLabel != null)
                    TargetLabel.AnchorPoint = labelAnchor;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LabelAnchor");
            }
        }
        
        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; private set; }

        [Browsable(false)]
        internal List<Entity> Entities
        {
            get { return entities; }
            set { entities = value; }
        }

        [Browsable(false)]
        public bool IsUpToDate
        {
            // Always reports up to date; assigned values are discarded.
            get { return true; }
            set { }
        }

        [Category("Appearance"), DisplayName("Color"), Description("The color of the target in the main window.")]
        public Color EntityColor
        {
            get
            {
                return entityColor;
            }
            set
            {
                entityColor = value;
                // When highlighted, every entity takes the project's auto-highlight colour, but
                // entityColor still holds the user's colour so it comes back when the highlight is
                // cleared.
                Color highlightColor = Highlighted ? Detect3D.Project.Current.ProjectSettings.AutoHighlightColor : entityColor;
                for (int i = 0; i < Entities.Count; i++)
                {
                    Entities[i].Color = highlightColor;
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "EntityColor");
                Insight.ViewModels.AppViewModel.InvalidateViewport(false);
            }
        }
        [Browsable(false)]
        internal Layer Layer
        { get { return ViewModels.AppViewModel.Viewport.TargetLayer; } }
        #endregion

        #region Type
        [Category("Information")]
        [Description("The type of the target.")]
        [ReadOnly(true)]
        public TargetType Type
        {
            get { return type; }
            set
            {
                // Assigning the same type does nothing, so ChangeType and its reset of Point2 and
                // the radii only run on a real change.
                if (type != value)
                {
                    type = value;
                    ChangeType();
                }
            }
        }
    #endregion

        [Browsable(false)]
        internal List<Point3D> Points
        {
            get { return points; }
            set { points = value; }
        }

        [Browsable(false)]
        public ICommand RemoveCommand
        {
            // A new DelegateCommand wrapping Remove is created on every read.
            get { return new DelegateCommand(Remove); }
        }

        #region Constructors
        internal Target() : this(TargetType.Point)
        { }

        internal Target(TargetType targetType, string _name = null)
        {
            // Set target values
            Name = _name == null ? "Target " + (Detect3D.Project.Current.FireProject.Targets.Count + 1).ToString("00") : _name;
            // The Type setter runs ChangeType only when targetType differs from the field's
            // default value; the target is not yet in the project list, so the setters it calls do
            // not regenerate anything.
            Type = targetType;
            // Entities and points are built here explicitly, because the setters above skip
            // regeneration for a target outside the project list.
            Entities = GenerateEntities(EntityColor);
            Points = GeneratePoints();

            // Target label
            TargetLabel = ProjectOptions.DefaultLabel(LabelAnchor, Name, true);

            // Both labels start at the anchor that the Type and point setters have just computed.
            PreviewLabel = ProjectOptions.DefaultLabel(LabelAnchor, "Preview: Target", true);
            Insight.ViewModels.AppViewModel.InvalidateViewport();

            Validation.Validate(this);

        }
#endregion

    #region Code

    /// <summary>
    /// Regenerates target points
    /// </summary>
    internal void Regen()
        {
            // Rebuilds the sample points and their markers without touching the shape entities.
            Points = GeneratePoints();
        }

        internal List<Point3D> GeneratePoints()
        {
            // Writes the field directly and returns the same list, so callers assigning the result
            // to Points change nothing further.
            points = new List<Point3D>();
            // Coincident points always produce a single sample, whatever the declared type.
            TargetType generationType = Point1.Equals(Point2) ? TargetType.Point : Type;
            switch (generationType)
            {
                case TargetType.Point:
                    points.Add(new Point3D(point1.X, point1.Y, point1.Z));
                    break;
                case TargetType.Line:
                    // About one sample per 0.01 of length, passed to Limit with bounds 10 and
                    // 1000; a 2.5-long line gives 250 samples.
                    int points_Count = Utilities.Limit((int)Math.Round(
                        Point3D.Distance(point1, point2) / 0.01), 10, 1000);
                    double factor = 0;
                    for (int i = 0; i < points_Count; i++)
                    {
                        // factor runs from 0 to 1 inclusive, e.g. with 10 samples it steps by 1/9,
                        // so both end points are included.
                        factor = (double)i / (points_Count - 1);
                        points.Add((1 - factor) * Point1 + factor * Point2);
                    }
                    break;
                case TargetType.Cone:
                    // The cone is sampled in a local frame with its axis on +Z from the origin to
                    // z = length, then moved into place at the end.
                    double length = Point3D.Distance(point1, point2);
                    int numberOfLengthPoints, numberOfCirclePoints = 40;
                    double lengthPointI, x, y;
                    // With 40 points per ring the angle step is 2π/39.
                    double rotationalStep = (2 * Math.PI) / (numberOfCirclePoints - 1);
                    double rotationalAngle = 0;
                    double radiusSpacing, currentRadius, z;
                    double lengthStep, currentStepSize;

                    // Add the endpoints of the cone axis
                    points.Add(new Point3D(0, 0, 0));
                    // The two axis end points are added separately because the ring loops below
                    // start one spacing away from the centre.
                    points.Add(new Point3D(0, 0, length));

                    // Generate radius points at the two ends
                    for (int j = 0; j < 2; j++)   // first setup for j ==0 (Point1) and then j==1 (Point2)
                    {
                        z = j == 0 ? 0 : length;
                        // j = 0 builds the end disk at Point1 with Radius1, j = 1 the disk at
                        // Point2 with Radius2; a zero radius (a cone tip) adds no rings.
                        currentRadius = j == 0 ? Radius1.Value : Radius2.Value;
                        if (currentRadius > 0)
                        {
                            // Ring count is one per 0.01 of radius, passed to Limit with bounds 10
                            // and 50; a radius of 0.2 gives 20, spaced 0.2/19 apart.
                            numberOfLengthPoints = Utilities.Limit((int)Math.Round(currentRadius / 0.01), 10, 50);
                            radiusSpacing = currentRadius / (numberOfLengthPoints - 1);

                            // Rings start at one spacing from the axis and the loop runs from 1,
                            // so they reach the full radius on the last ring; the centre itself
                            // was added above.
                            currentRadius = radiusSpacing; // limits the number of points along the radius to 50

                            for (int i = 1; i < numberOfLengthPoints; i++)
                            {
                                // Offset rotational start angle each iteration to create point mesh instead of a 
                                // grid like structure. This enables flame detector viewing cone to capture points
                                // closer to actual cone endpoints center (on axis) than without the offset
                                rotationalAngle += (rotationalStep / 4);
                                for (int k = 0; k < numberOfCirclePoints; k++)
                                {
                                    Utilities.pol2cart(currentRadius, rotationalAngle, out x, out y);
                                    points.Add(new Point3D(x, y, z));
                                    rotationalAngle += rotationalStep;
                                }
                                // Ensures rotational angle always remains in range of [0, 2*PI]
                                if (rotationalAngle > 2 * Math.PI)
                                {
                                    rotationalAngle -= 2 * Math.PI;
                                }
                                currentRadius += radiusSpacing;
                            }
                        }
                    }
                    // Generate points along the axis
                    lengthPointI = Utilities.Limit((int)Math.Round(
                        length / 0.01), 10, 100); //limits the number of points along the axis to 100
                    lengthStep = length / (lengthPointI - 1);

                    // currentStepSize is the fraction along the axis used to interpolate the
                    // radius, starting at the first interior station.
                    currentStepSize = 1.0 / (lengthPointI - 1);
                    z = lengthStep; //initialize for second position

                    for (int i = 1; i < lengthPointI - 1; i++)
                    {
                        // Current radius of the cone based on linear interpolation
                        currentRadius = (1 - currentStepSize) * Radius1.Value + currentStepSize * Radius2.Value;

                        // Offset rotational start angle each iteration to create point mesh instead of a 
                        // grid like structure. This enables flame detector viewing cone to capture points
                        // closer to actual cone endpoints center (on axis) than without the offset
                        rotationalAngle += (rotationalStep / 4);
                        for (int j = 0; j < numberOfCirclePoints; j++)
                        {
                            Utilities.pol2cart(currentRadius, rotationalAngle, out x, out y);
                            points.Add(new Point3D(x, y, z));
                            rotationalAngle += rotationalStep;
                        }
                        // Ensures rotational angle always remains in range of [0, 2*PI]
                        if (rotationalAngle > 2 * Math.PI)
                        {
                            rotationalAngle -= 2 * Math.PI;
                        }
                        currentStepSize += 1 / (lengthPointI - 1);
                        z += lengthStep;
                    }

                    // Transform all the points to the correct orientation so they match the cone entities that were just created
                    Transformation translate = new Transformation(), rotate = new Transformation();
                    Transformation xform = new Transformation();
                    translate.Translation(point1.X, point1.Y, point1.Z);
                    rotate.Rotation(new Vector3D(0, 0, 1), Vector3D.Subtract(Point2, Point1), Point1);
                    xform = rotate * translate;
                    points.ForEach(p => p.TransformBy(xform));
                    break;
            }

            // Shuffle the points so that they are not in any kind of structure, which make triangulation more difficult      
            Utilities.Shuffle(points);

            // Regenerate solution points
            if (Visible && PointsVisible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(pointEntities, Layer, false);

            // Markers are rebuilt every time, whether or not they are shown, so turning
            // PointsVisible on later has current markers to add.
            pointEntities = new List<Entity>(points.Count);
            for (int index = 0; index < points.Count; index++)
            {
                pointEntities.Add(new devDept.Eyeshot.Entities.Point(points[index]));
                pointEntities[index].LineWeight = 3;
                pointEntities[index].LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                pointEntities[index].Color = Color.Black;
                pointEntities[index].ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            }
            if (Visible && PointsVisible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(pointEntities, Layer, true);

            return points;
        }


        /// <summary>
        /// Preview target before hit OK button
        /// </summary>
        public void Preview()
        {
            // Draws a half-transparent red copy of the shape on the preview layer and shows the
            // preview label at the current anchor; nothing here removes them.
            Layer previewLayer = Insight.ViewModels.AppViewModel.Viewport.PreviewLayer;
            Insight.ViewModels.AppViewModel.Viewport.Entities.AddRange(GenerateEntities(Color.FromArgb(128, Color.Red)), previewLayer.Name);
            PreviewLabel.AnchorPoint = LabelAnchor;
            PreviewLabel.Visible = true;
            Insight.ViewModels.AppViewModel.InvalidateViewport();
        }

        public void Remove(object param = null)
        {
            // Removing from the project first means later point or radius changes on this object
            // no longer regenerate anything.
            Detect3D.Project.Current.FireProject.Targets.Remove(this);
            if (Visible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);
            Insight.ViewModels.AppViewModel.Viewport.RemoveLabel(TargetLabel);
            Insight.ViewModels.AppViewModel.Viewport.RemoveLabel(PreviewLabel);

            // Markers are only removed when they were shown, matching the condition under which
            // they were added.
            if (PointsVisible && pointEntities != null)
            {
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(pointEntities, Layer, false);
            }

            Insight.ViewModels.AppViewModel.InvalidateViewport();
            Detect3D.Project.Current.FireProject.NotifyDisplayObjectsChanged();
        }

       

        #region Drawing

        /// <summary>
        /// Refreshes the entities used to represent the target
        /// </summary>
        internal void RefreshEntities()
        {
            // Removal skips invalidation and the add invalidates, so the viewport is only redrawn
            // once per refresh.
            RemoveEntities(false);
            Entities = GenerateEntities(entityColor);
            AddEntities(true);
        }
        /// <summary>
        /// Removes the target entities from the 3D scene
        /// </summary>
        void RemoveEntities(bool autoInvalidate = true)
        {
            // Hidden targets have nothing in the viewport, so add and remove are skipped for them.
            if (Visible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, autoInvalidate);
        }
        /// <summary>
        /// Adds the target entities to the 3D scene
        /// </summary>
        void AddEntities(bool autoInvalidate = true)
        {
            if (Visible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, autoInvalidate);
        }

        /// <summary>
        /// Generates the entities used to represent the target
        /// </summary>
        internal List<Entity> GenerateEntities(Color color)
        {
            List<Entity> entities = new List<Entity>();
            // Uses the same equal-points fallback as GeneratePoints, so entities and samples
            // always agree on the shape.
            TargetType generationType = Point1.Equals(Point2) ? TargetType.Point : Type;
            switch (generationType)
            {
                case TargetType.Point:
                    Entity point = new devDept.Eyeshot.Entities.Point(Point1, 5);
                    entities.Add(point);
                    break;
                case TargetType.Line:
                    Entity line = new devDept.Eyeshot.Entities.Line(Point1, Point2)
                    {
                        LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity,
                        LineWeight = 3
                    };
                    entities.Add(line);
                    break;
                case TargetType.Cone:                 
                    // An Eyeshot cone mesh whose two end radii are Radius1 at Point1 and Radius2
                    // at Point2.
                    Entity coneEntity = devDept.Eyeshot.Entities.Mesh.CreateCone(Radius1.Value, Radius2.Value, Point1, Point2, 100, 
                        devDept.Eyeshot.Entities.meshNatureType.NoSharing);
                    entities.Add(coneEntity);
                    break;
            }
            foreach (Entity entity in entities)
            {
                // byEntity makes the entity's own colour win over the layer colour.
                entity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                entity.Color = color;
            }

            return entities;
        }


        /// <summary>
        /// Changes the type of this target, modifying the points as necessary.
        /// </summary>
        internal void ChangeType()
        {
            // Remove previous geometry
            if (Visible && Entities != null)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);

            if (Type == TargetType.Point)
            {
                // A Point target has Point2 equal to Point1 and zero radii, which both generators
                // read as a single point.
                Point2 = new LengthPoint3D(Point1);
                Radius1 = new LengthPoint(0, Radius1.Unit);
                Radius2 = new LengthPoint(0, Radius2.Unit);
            }
            else if (Type == TargetType.Line)
            {
                // Line and Cone targets start one length unit above Point1, so a new line or cone
                // points straight up.
                Point2 = new LengthPoint3D(Point1.X, Point1.Y, Point1.Z + 1, Point1.Unit, 2);
                Radius1 = new LengthPoint(0, Radius1.Unit);
                Radius2 = new LengthPoint(0, Radius2.Unit);
            }
            else if (Type == TargetType.Cone)
            {
                Point2 = new LengthPoint3D(Point1.X, Point1.Y, Point1.Z + 1, Point1.Unit, 2);
                // A new cone has radius 1 at Point1 and 0 at Point2, i.e. its tip is at Point2.
                Radius1 = new LengthPoint(1, Radius1.Unit);
                Radius2 = new LengthPoint(0, Radius2.Unit);
            }
            // Add new target entities
            Entities = GenerateEntities(EntityColor);
            Points = GeneratePoints();
            // Reassigning Point2 reruns its setter so the label anchor and the change notification
            // reflect the new type.
            Point2 = point2;
            // New entities are only added when visible, matching the removal at the start.
            if (Visible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true);

        }

        #endregion Drawing

        #region Moving and Rotating

        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            Transformation xform = new Transformation();
            xform.Translation(dx, dy, dz);
            Transform(xform, update);
        }

        public void Scale(Point3D fixedPoint, double sx, double sy, double sz, bool update = false)
        {
            // A non-uniform scale would distort the circular cross-section that the single radius
            // scale below assumes, so for a cone it is silently ignored.
            if (Type == TargetType.Cone && (sx != sy || sy != sz))
            {
                return;
            }

            Transformation xform = new Transformation();
            xform.Scale(fixedPoint, sx, sy, sz);
            Transform(xform, update);
        }

        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            Transformation xform = new Rotation(angle, axis, center);
            Transform(xform, update);
        }

        private void Transform(Transformation xform, bool update)
        {
            // Entities, sample points, defining points and the anchor are transformed in place
            // rather than through their setters, so no RefreshEntities runs; the viewport is
            // regenerated directly below instead.
            foreach (Entity entity in Entities)
                entity.TransformBy(xform);

            foreach (Point3D point in Points)
                point.TransformBy(xform);

            Point1.TransformBy(xform);
            Point2.TransformBy(xform);
            // Both radii use only the X scale factor, which is why Scale refuses non-uniform
            // scaling for cones.
            Radius1.Value *= xform.ScaleFactorX;
            Radius2.Value *= xform.ScaleFactorX;
            LabelAnchor.TransformBy(xform);
            Insight.ViewModels.AppViewModel.Viewport.Entities.Regen();
            Insight.ViewModels.AppViewModel.InvalidateViewport();
        }

        #endregion

        #endregion Code

        #region Duplication and Naming
        /// <summary>
        /// Adds a deep clone of this target to the project.
        /// </summary>
        /// <returns>A clone of this target with the same properties but a different name and reference.</returns>
        public object AddDeepCloneToProject()
        {
            // Entities, points and markers are not serialized and the clone is not yet in the
            // project, so its viewport content is attached explicitly below.
            Target clonedTarget = Utilities.DeepClone(this);
            // The name is made unique before the clone is added; a target already in the list
            // would always match its own name.
            clonedTarget.MakeNameUnique(Detect3D.Project.Current.FireProject.Targets.ToList());
            clonedTarget.AddEntitiesAfterDeserialization();
            Detect3D.Project.Current.FireProject.Targets.Add(clonedTarget);
            // The notification is raised with the project as sender so views bound to the Targets
            // list refresh.
            NotifyPropertyChanged.Raise(PropertyChanged, Detect3D.Project.Current.FireProject, "Targets");
            return clonedTarget;
        }

        /// <summary>
        /// Makes this targets name unique if another target already has that name.
        /// </summary>
        /// <param name="targetList">The list of targets that this unique name should be relative to.</param>
        internal void MakeNameUnique(List<Target> targetList)
        {
            // With no other targets any name is unique.
            if (targetList == null || targetList.Count == 0) return;

            bool needsUniqueName = true;
            while (needsUniqueName)
            {
                // Rechecks after each rename, since the new name may also be taken, e.g. "Pump"
                // becomes "Pump (1)" and then "Pump (2)".
                needsUniqueName = targetList.Any(t => t.Name.Equals(Name));
                if (needsUniqueName)
                {
                    int leftParenIndex = Name.LastIndexOf('(');
                    int rightParenIndex = Name.LastIndexOf(')');
                    int numLength = (rightParenIndex - leftParenIndex) - 1;
                    int nameNumber;
                    // Only a trailing "(n)" with a parsable number is incremented, and the
                    // parenthesis cannot be the first character; "A (x)" becomes "A (x) (1)".
                    if (leftParenIndex > 0 && rightParenIndex == (Name.Length - 1) && numLength > 0
                        && int.TryParse(Name.Substring(leftParenIndex + 1, numLength), out nameNumber))
                    {
                        Name = Name.Substring(0, leftParenIndex + 1) + (nameNumber + 1).ToString() + ")";
                    }
                    else
                    {
                        Name += " (1)";
                    }
                }
            }
        }
        #endregion

        #region Highlight
        /// <inheritdoc/>
        public void Highlight(bool on, bool othersOff = true)
        {
            // Turning a highlight on clears every other highlight unless othersOff is false;
            // turning it off affects only this target.
            if (on && othersOff)
            {
                Detect3D.Project.Current.UnhighlightAllExcept(this);
            }
            Highlighted = on;
        }
        #endregion

        #region Serialization and Deserialization
        internal void AddEntitiesAfterDeserialization()
        {
            // Needs Entities and TargetLabel to exist already, as they do after OnDeserialization
            // or the constructor.
            if (Visible)
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true);
            TargetLabel.AnchorPoint = LabelAnchor;
            TargetLabel.Text = Name;

            Insight.ViewModels.AppViewModel.Viewport.AddLabel(TargetLabel);
            // Applies the same rule as LabelVisible: the label shows only when both flags are
            // true.
            TargetLabel.Visible = Visible && LabelVisible;
        }

        public void OnDeserialization(object sender)
        {
            // Shape entities and samples are rebuilt from the serialized points and radii because
            // their lists are not serialized.
            Entities = GenerateEntities(entityColor);
            Points = GeneratePoints();
            // Label styling is applied on the UI thread, since deserialization may run elsewhere.
            InsightApp.InUIThread(() =>
            {
                TargetLabel.Fill = true;
                TargetLabel.FillColor = Color.FromArgb(220, Color.White);
                TargetLabel.Selectable = true;
            });
        }
        #endregion Serialization and Deserialization

        #region Target Visibility
        /// <summary>
        /// Calculates whether any of the target points are visible to the specified flame detector
        /// </summary>
        internal bool IsVisisbleTo(FlameDetector detector)
        {
            bool isVisible = false;
            // One reference is passed by ref to every point check for this detector.
            CoverageReference reference = RiskGrade.Default.GetReference(true);
            // The sphere test rejects far-away detectors before any per-point check is made.
            if (CheckBoundingSpheres(detector))
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    // Only a result of exactly 1 counts as seen; the loop stops at the first point
                    // seen, so one visible sample makes the whole target visible.
                    isVisible = detector.CalcVisibilityOfPoint(Points[i], ref reference) == 1;
                    if (isVisible)
                        break;
                }
            }
            return isVisible;
        }

        internal bool CheckBoundingSpheres(FlameDetector detector)
        {
            // The target sphere is centred midway between the defining points, with a radius
            // reaching the rim of the larger cone end (half their distance when both radii are
            // zero). The detector sphere is centred on its origin, with the model's
            // maximum range as radius. Points 10 apart and a range of 20 pass when the origin is
            // within 25 of the midpoint.
            double r1 = Type == TargetType.Point ? 0 : Math.Sqrt(Math.Pow(0.5 * Point3D.Distance(Point1, Point2), 2)
                + Math.Pow(Math.Max(Radius1.Value, Radius2.Value), 2));
            double r2 = detector.Model.MaxRange;
            // The sphere centre matches the label anchor rule: Point1 for a point, the midpoint
            // otherwise.
            Point3D c1 = Type == TargetType.Point ? Point1 : (0.5 * (point1 + point2));

            return Point3D.Distance(detector.Origin, c1) <= r1 + r2;
        }
        #endregion Target Visibility

        #region ExportMethods
        internal static void ExportToExcel(string path)
        {
            try
            {
                // Builds the same detector-by-target table used for PDF export into a workbook;
                // failures in building or writing are passed to the shared save-error handler.
                OfficeOpenXml.ExcelPackage package = Insight.Export.Export.CreateDataWorkbook("Target Data", TargetData(), true, "Target Data");

                File.WriteAllBytes(path, package.GetAsByteArray());

                // Confirmation
                Insight.Export.Export.ShowFileSaveConfirmation(path);
            }
            catch (Exception ex)
            {
                Insight.Export.Export.HandleFileSavingException(ex);
            }
        }
        internal static void ExportToPDF(string path)
        {
            Export.ExportTargets(path);
        }

        internal static void ExportToCSV(string path)
        {
            Export.ExportTargetsCSV(path);
        }
        /// <summary>
        /// Creates a data table for adding to exported targets in PDF and Excel formats.
        /// </summary>
        /// <returns>Whether each target is visible to each flame detector, as a data table.</returns>
        internal static DataTable TargetData()
        {
            DataTable returnTable = new DataTable();

            int numberTargets = Detect3D.Project.Current.FireProject.Targets.Count;

            // The first column holds detector names; each following column is one target, in
            // project order.
            returnTable.Columns.Add("Flame Detectors", typeof(string));
            int numberOfDups = 0;
            for (int t = 0; t < Detect3D.Project.Current.FireProject.Targets.Count; t++)
            {
                var currentTarget = Detect3D.Project.Current.FireProject.Targets[t];

                if (t > 0)
                {
                    // Counts earlier targets with the same name, because DataTable column names
                    // must differ.
                    numberOfDups = Detect3D.Project.Current.FireProject.Targets.ToList().GetRange(0, t)
                        .Count(x => x.Name == currentTarget.Name);
                }

                // Repeated names get one trailing space per earlier duplicate, e.g. three targets
                // named "A" give columns "A", "A " and "A  ".
                returnTable.Columns.Add(currentTarget.Name + (numberOfDups > 0 ? new string(' ', numberOfDups) : ""), typeof(string));
            }

            // With no targets the table has only the detector column and no rows.
            if (numberTargets > 0)
            {
                foreach (FlameDetector detector in Detect3D.Project.Current.FireProject.FlameDetectors)
                {
                    object[] valuesToAdd = new object[numberTargets + 1];
                    valuesToAdd[0] = detector.Name;

                    for (int t = 0; t < numberTargets; t++)
                    {
                        // Each cell runs the full visibility test for one target and one detector,
                        // so the work grows with detectors × targets × sample points.
                        valuesToAdd[t + 1] = Detect3D.Project.Current.FireProject.Targets[t].IsVisisbleTo(detector) ? "YES" : "NO";
                    }
                    returnTable.Rows.Add(valuesToAdd);
                }
            }

            return returnTable;
        }
        #endregion

        #region Validation
        [XmlIgnore, Browsable(false)]
        public bool IsValid
        {
            get { return isvalid; }
            set
            {
                isvalid = value;
                // Notification goes through the UI-thread variant because validation may set this
                // from another thread.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsValid");
            }
        }
        [Browsable(false)]
        public string Error 
        { get { return null; } }

        public string this[string columnName]
        {
            get
            {
                // A null result means the named property is valid; unlisted properties are always
                // valid.
                switch (columnName)
                {
                    case "Point1":
                        {
                            if ((Point1 == null || !Point1.Valid()))
                                return "Point1 is not valid";
                            break;
                        }
                    case "Point2":
                        {
                            if (Type != TargetType.Point)
                            {
                                if ((Point2 == null || !Point2.Valid()))
                                    return "Point2 is not valid";
                                // Coinciding points are rejected for Line and Cone, because both
                                // generators would silently treat the target as a point.
                                if (Point2.Equals(Point1)) 
                                    return "The points cannot be the same";
                            }
                            break;
                        }
                    case "Radius1":
                        {
                            if (Type == TargetType.Cone)
                            {
                                if ((Radius1 == null || !Radius1.Valid()))
                                    return "Radius is not valid";
                                if (Radius1.Value < 0) 
                                    return "Radius must be greater than or equal to zero";
                                // Both radii zero would make a cone degenerate, so the rule is
                                // checked under each radius name and the editor flags whichever
                                // field is being checked.
                                if (Radius1.Value == 0 && Radius2.Value == 0)
                                    return "The cone cannot have both radii equal to zero";
                            }
                            break;
                        }
                    case "Radius2":
                        {
                            if (Type == TargetType.Cone)
                            {
                                if ((Radius2 == null || !Radius2.Valid()))
                                    return "Radius is not valid";
                                if (Radius2.Value < 0) 
                                    return "Radius must be greater than or equal to zero";
                                if (Radius1.Value == 0 && Radius2.Value == 0)
                                    return "The cone cannot have both radii equal to zero";
                            }
                            break;
                        }
                }
                return null;
            }
        }
        #endregion
    }
}
