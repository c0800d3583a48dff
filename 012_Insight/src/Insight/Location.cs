/*
 * A named point in the project, shown in the 3D viewport as a small three-axis cross with an
 * optional text label. Property setters keep the model, the viewport entities and the labels in
 * step, and they raise PropertyChanged with validation so bound editors refresh. The drawn
 * entities are not serialized. OnDeserialization rebuilds them from the stored point and color,
 * then AddAllEntitiesAfterDeserialization or AddEntitiesAfterDeserialization puts them and rebuilt
 * labels back into the viewport. Removal, cloning and the static helpers all work on
 * Project.Current.Locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Drawing;

using System.Windows.Input;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;

using Insight.Common.Units;
using Insight.Common.Interfaces;
using Insight.UserInterface.Custom_Editors;
using Insight.Common;
using Insight.ViewModels;
using Insight.Maths;

namespace Insight
{
  /// <summary>
  /// Defines a location in a project with a type and a location
  /// </summary>
  [Serializable]
  public class Location : IAnalysisObject, IUpToDate, ITranslate, ICopy, IViewModel, INotifyPropertyChanged, IDataErrorInfo, IDeserializationCallback
  {
    #region Fields

    #region Internal Properties

    /// <summary>
    /// Marked as not serialized so subscribers are not written along with the location.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Backing value for AutoNudge, 0.2 until it is set.
    /// </summary>
    double autoNudge = 0.2;
    Maths.LengthPoint3D locationPoint;
    bool visible = false;
    bool labelVisible = false;
    string name = null;

    System.Drawing.Color entityColor;

    /// <summary>
    /// Viewport entities are not serialized, so OnDeserialization rebuilds this list after loading.
    /// </summary>
    [NonSerialized]
    List<Entity> entities;

    bool isvalid = false;

    #endregion

    #endregion

    #region Properties

    #region Standard Properties

    [Category("Information")]
    [Description("The name of the location.")]
    public string Name
    {
      get
      {
        return name;
      }
      // During construction LocationLabel is still null, so only the notification and the viewport
      // refresh happen; the constructor builds the label from Name afterwards.
      set
      {
        name = value;
        NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Name");

        // change the label name
        if (LocationLabel != null)
        {
          LocationLabel.Text = Name;
          NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "LocationLabel");
        }
        AppViewModel.InvalidateViewport();
      }
    }

    [Category("Information")]
    [DisplayName("Point")]
    [Description("The coordinates of the location.")]
    [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
    public Maths.LengthPoint3D LocationPoint
    {
      get
      {
        return locationPoint;
      }
      // An invalid value is dropped without any notification, so the previous point stays.
      set
      {
        // check if the value is valid
        // only x,y check is enough because z is initialized with not null, only x and y is null in Wpf panel.
        if (value.IsValid())
        {
          locationPoint = value;
          if (LocationLabel != null && locationPoint != null)
            LocationLabel.AnchorPoint = locationPoint;
          if (PreviewLabel != null && locationPoint != null)
            PreviewLabel.AnchorPoint = locationPoint;
          NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "LocationPoint");

          // Entities are rebuilt only for locations already in the project; the constructor
          // creates its own entities after setting the point.
          if (InProject)
            Regen();

          AppViewModel.InvalidateViewport();
        }
      }
    }

    /// <summary>
    /// Get if this member is already in the project. 
    /// </summary>
    internal bool InProject
    {
      // Needs a current project; when there is none, the location counts as outside the project.
      get { return Project.Current != null && Project.Current.Locations.Contains(this); }
    }

    /// <summary>
    /// Always reports up to date and ignores assignments.
    /// </summary>
    [Browsable(false)]
    public bool IsUpToDate
    {
      get
      {
        return true;
      }
      set
      {
        ;
      }
    }

    #endregion

    #region Appearance Properties

    [Category("Appearance")]
    [DisplayName("Color")]
    [Description("The color of the location in the main window.")]
    public Color EntityColor
    {
      get
      {
        return entityColor;
      }
      // Requires Entities to exist, which is why the constructor builds them before it sets the
      // first color.
      set
      {
        entityColor = value;
        for (int i = 0; i < Entities.Count; i++)
          Entities[i].Color = entityColor;
        NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "EntityColor");
        AppViewModel.InvalidateViewport();
      }
    }

    [Category("Appearance")]
    [Description("The visibility of the location in the main window.")]
    public bool Visible
    {
      get
      {
        return visible;
      }

      // Adds the cross to the locations layer or removes it. The label follows LabelVisible only
      // while the location is shown, and it is hidden otherwise.
      set
      {
        visible = value;

        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible, true);
        NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Visible");

        if (visible)
        {
          if (LocationLabel != null)
            LocationLabel.Visible = LabelVisible;
        }
        else
        {
          if (LocationLabel != null)
            LocationLabel.Visible = false;
        }
      }
    }

    [Category("Appearance")]
    [DisplayName("Show Label")]
    [Description("Sets whether the label is shown for the location.")]
    public bool LabelVisible
    {
      get
      {
        return labelVisible;
      }
      // The label is drawn only when both this flag and Visible are true; LabelVisible true with
      // Visible false keeps it hidden.
      set
      {
        labelVisible = value;
        if (AppViewModel.Viewport != null)
          AppViewModel.Viewport.SetLabelVisibility(LocationLabel, value && visible, true);
        NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "LabelVisible");
      }
    }

    #endregion

    #region Non-Public Properties

    [Browsable(false)]
    internal LeaderAndText LocationLabel { get; set; }

    [Browsable(false)]
    internal LeaderAndText PreviewLabel { get; set; }

    /// <summary>
    /// Looked up on the viewport at each access, so a viewport must exist.
    /// </summary>
    [Browsable(false)]
    internal devDept.Eyeshot.Layer Layer
    { get { return AppViewModel.Viewport.LocationsLayer; } }

    [Browsable(false)]
    internal List<devDept.Eyeshot.Entities.Entity> Entities
    {
      get { return entities; }
      set { entities = value; }
    }

    [Browsable(false)]
    public System.Windows.Input.ICommand RemoveCommand
    {
      // Each read builds a new command that calls Remove.
      get
      {
        return new DelegateCommand(Remove);
      }
    }

    #endregion

    #region Improvement/Optimisation Properties
    [Browsable(false)]
    public bool IsSelected { get; set; }

    [Browsable(false)]
    public double AutoNudge
    {
      get { return autoNudge; }
      set { autoNudge = value; }
    }
    #endregion

    #endregion

    #region Functions

    #region Internal Methods

    /// <summary>
    /// This constructor is used for creating a new location preview in a project.
    /// </summary>
    internal Location()
      : this(0, 0, 0, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit)
    { }

    /// <summary>
    /// Copies the coordinates and unit from the given point; when no name is passed, the name is
    /// "location" rather than a numbered name.
    /// </summary>
    internal Location(LengthPoint3D another, string name = "location")
      : this(another.X, another.Y, another.Z, another.Unit, name)
    { }

    /// <summary>
    /// Copies only the point and the name; color, visibility and label settings take the
    /// constructor defaults.
    /// </summary>
    internal Location(Location another)
      : this(another.locationPoint.X, another.locationPoint.Y, another.locationPoint.Z, another.LocationPoint.Unit, another.Name)
    { }

    /// <summary>
    /// Order matters here. The point is set before GenerateEntities reads it, and Entities exists
    /// before the EntityColor and Visible setters walk it. The labels are made last, from the final
    /// name and point. With four locations in the project and no name given, the name becomes
    /// "Location 05".
    /// </summary>
    internal Location(double x, double y, double z, LengthUnit unit, string name = null)
    {
      Name = name == null ? string.Format("Location {0}", (Project.Current.Locations.Count + 1).ToString("00")) : name;
      LocationPoint = new LengthPoint3D(x, y, z, unit); // this is required because the no parameter constructor creates meter unit

      // The cross is built black, then the EntityColor setter turns it yellow.
      Entities = GenerateEntities(System.Drawing.Color.Black);
      EntityColor = System.Drawing.Color.Yellow;
      Visible = false;

      LocationLabel = ProjectOptions.DefaultLabel(locationPoint, Name, true, false);

      PreviewLabel = ProjectOptions.DefaultLabel(locationPoint, "Preview: Location", true, false);
      Validation.Validate(this);

      AppViewModel.InvalidateViewport();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Called by RemoveCommand, and it does nothing if the location is not in the current project.
    /// Otherwise it removes the entities and the label, refreshes the viewport, and tells the
    /// project its display objects and optimization set changed.
    /// </summary>
    public void Remove(object param)
    {
      if (Project.Current.Locations.Contains(this))
      {
        Project.Current.Locations.Remove(this);
        if (Visible)
          AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);
        AppViewModel.Viewport.Labels.Remove(LocationLabel);
        AppViewModel.InvalidateViewport();
        Project.Current.NotifyDisplayObjectsChanged();
        Project.Current.RemoveObjectFromOptimization(this);
      }
    }

    /// <summary>
    /// Does the same removal as Remove but without the viewport refresh or the display-change
    /// notice. That work is left to the caller, as RemoveAll does once after its loop.
    /// </summary>
    internal void RemoveSilently()
    {
      if (Project.Current.Locations.Contains(this))
      {
        Project.Current.Locations.Remove(this);
        if (Visible)
          AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, false);
        AppViewModel.Viewport.Labels.Remove(LocationLabel);
        Project.Current.RemoveObjectFromOptimization(this);
      }
    }

    /// <summary>
    /// Draws new red preview entities on the preview layer and shows the preview label at the
    /// current point; Regen hides the preview label again.
    /// </summary>
    public void Preview()
    {
      AppViewModel.Viewport.AddRemoveEntities(GetPreviewEntities(), AppViewModel.Viewport.PreviewLayer, true, false);
      // show the location label in preview
      PreviewLabel.AnchorPoint = LocationPoint;
      PreviewLabel.Visible = true;
      AppViewModel.InvalidateViewport();
    }

    #endregion

    #region Internal Methods

    internal List<devDept.Eyeshot.Entities.Entity> GetPreviewEntities()
    {
      // Each call builds new entities, so a preview never shares objects with the location's own
      // cross.
      List<Entity> pointEntitieList = GenerateEntities(Color.Red);
      // A small sphere marks the exact point inside the red cross.
      Solid sphere = Solid.CreateSphere(0.02, 10, 10);
      sphere.Translate(LocationPoint.X, LocationPoint.Y, LocationPoint.Z);
      sphere.Visible = true; // This is only where the sphere is shown as preview. If the solid entity visibility is not true, it is not shown.
      pointEntitieList.Add(sphere);
      return pointEntitieList;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds three lines of length 1.0, one per axis, crossing at the point. For a point (2, 3, 0)
    /// the X line runs from (1.5, 3, 0) to (2.5, 3, 0). The byEntity color method makes each line
    /// use the given color instead of its layer's color.
    /// </summary>
    private List<Entity> GenerateEntities(Color color)
    {
      List<Entity> Entities = new List<Entity>();
      double size = 0.5;

      Entities.Add(new Line(locationPoint.X - size, locationPoint.Y, locationPoint.Z,
        locationPoint.X + size, locationPoint.Y, locationPoint.Z));
      Entities.Add(new Line(locationPoint.X, locationPoint.Y + size, locationPoint.Z,
        locationPoint.X, locationPoint.Y - size, locationPoint.Z));
      Entities.Add(new Line(locationPoint.X, locationPoint.Y, locationPoint.Z + size,
        locationPoint.X, locationPoint.Y, locationPoint.Z - size));

      for (int i = 0; i < Entities.Count; i++)
      {
        Entities[i].ColorMethod = colorMethodType.byEntity;
        Entities[i].Color = color;
      }

      return Entities;
    }

    /// <summary>
    /// Replaces the cross after the point moves. The old entities leave the viewport first, or they
    /// would stay drawn at the old position. New ones at the current point are then added if the
    /// location is visible.
    /// </summary>
    internal void Regen()
    {
      if (Visible)
        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);
      Entities = GenerateEntities(this.entityColor);
      if (Visible)
        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, true);
      if (PreviewLabel != null)
        PreviewLabel.Visible = false;
    }

    /// <summary>
    /// Each call adds a separate Point entity on the vertices layer, whether or not the location is
    /// visible.
    /// </summary>
    internal void ShowVertices()
    {
      devDept.Eyeshot.Entities.Point point = new devDept.Eyeshot.Entities.Point(this.LocationPoint.X, this.LocationPoint.Y, this.LocationPoint.Z);
      AppViewModel.Viewport.Entities.Add(point, AppViewModel.Viewport.VerticesLayer.Name);
      AppViewModel.InvalidateViewport();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a one-element list holding the point as an Eyeshot Point3D.
    /// </summary>
    internal List<Point3D> GetPointList()
    {
      return new List<Point3D>(1) { new Point3D(this.LocationPoint.X, this.LocationPoint.Y, this.LocationPoint.Z) };
    }

    /// <summary>
    /// Location translation in project environment 
    /// </summary>
    public void Translate(double dx, double dy, double dz, bool update = false)
    {
      // Moves the stored point and the existing entities in place rather than going through the
      // LocationPoint setter. As a result, no PropertyChanged is raised and the entities are not
      // rebuilt.
      devDept.Geometry.Transformation matrix = new devDept.Geometry.Transformation();
      matrix.Translation(dx, dy, dz);
      locationPoint.TransformBy(matrix);

      // transform entities
      foreach (devDept.Eyeshot.Entities.Entity entity in Entities)
        entity.TransformBy(matrix);

      // Regenerates all viewport entities so the moved lines are redrawn.
      AppViewModel.Viewport.Entities.Regen();
      AppViewModel.InvalidateViewport();

      AppViewModel.CurrentBase.AssertObject(this);
    }

    // this will run the method just after the object has deserialized
    public void OnDeserialization(object sender)
    {
      // Runs after binary deserialization to recreate the non-serialized entity list in the saved
      // color.
      Entities = GenerateEntities(entityColor);
    }

    /// <summary>
    /// This deep clones the Element and tries to add it to the project
    /// This also adjust the referenced objects accordingly
    /// </summary>
    /// <returns>the deep clone if succeeds, otherwise null</returns>
    public object AddDeepCloneToProject()
    {
      // The clone is renamed before it joins the list, so MakeNameUnique never compares it with
      // itself.
      Location clone = this.DeepClone<Location>();
      clone.MakeNameUnique(Project.Current.Locations.ToList());

      // Puts the clone's entities and label into the viewport before the clone is added to the
      // project.
      clone.AddEntitiesAfterDeserialization();

      // add the object to the project
      Project.Current.Locations.Add(clone);
      Project.Current.NotifyPropertyChanged("Locations");

      return clone;
    }

    internal void AddEntitiesAfterDeserialization()
    {
      if (Visible)
        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);

      // Rebuilds the label from the deserialized one; its visibility again requires both Visible
      // and LabelVisible.
      this.LocationLabel = ProjectOptions.DefaultLabel(this.LocationLabel, true, false);
      this.LocationLabel.Visible = this.Visible && this.LabelVisible;
    }

    /// <summary>
    /// Repeats until no location in the list has this name, bumping a trailing "(n)" on each pass.
    /// "Location 01" becomes "Location 01 (1)", and if that is taken too, "Location 01 (2)". A
    /// bracketed non-number such as "A (x)" gets " (1)" appended.
    /// </summary>
    internal void MakeNameUnique(List<Location> locationList)
    {
      if (locationList == null || locationList.Count == 0)
        return;

      bool exists = true;
      while (exists)
      {
        exists = locationList.Any(g => g.Name.Equals(this.Name));
        if (exists)
        {
          int openingBracketIndex = this.Name.LastIndexOf('(');
          int closingBracketIndex = this.Name.LastIndexOf(')');
          int integer;
          int integerLength = closingBracketIndex - openingBracketIndex - 1;
          // A suffix counts only when "(" is not the first character, ")" ends the name, and at
          // least one character lies between them.
          if (openingBracketIndex > 0 && closingBracketIndex == Name.Length - 1 && integerLength > 0)
          {
            if (!int.TryParse(this.Name.Substring(openingBracketIndex + 1, integerLength), out integer))
              this.Name = this.Name + " (1)";
            else
              this.Name = this.Name.Substring(0, openingBracketIndex + 1) + (integer + 1).ToString() + ")";
          }
          else
            this.Name += " (1)";
        }
      }
    }

    #endregion

    #endregion

    #region Error Handler
    [Browsable(false)]
    public bool IsValid
    {
      get
      {
        return isvalid;
      }
      set
      {
        isvalid = value;
        // Raised through the UI path so the error window refreshes.
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsValid"); // This is just for making the error window refreshed.
      }
    }
    [Browsable(false)]
    public string Error
    {
      get { return null; } // return info about the whole object
    }

    /// <summary>
    /// IDataErrorInfo lookup in which only LocationPoint is checked; every other property reports
    /// no error.
    /// </summary>
    public string this[string columnName]   // return info about a single property of the location object
    {
      get
      {
        if (columnName == "LocationPoint")
        {
          if (locationPoint == null || !locationPoint.IsValid())
            return "Location point is not valid";
        }
        return null;
      }
    }
    public override string ToString()
    {
      return this.Name;
    }
    #endregion

    #region statics

    /// <summary>
    /// Adds a vertex point for every location in the project, visible or not.
    /// </summary>
    internal static void ShowAllVertices()
    {
      foreach (var locationObj in Project.Current.Locations)
        locationObj.ShowVertices();
    }

    /// <summary>
    /// Only visible locations contribute, one point each.
    /// </summary>
    internal static List<Point3D> GetAllVertices()
    {
      List<Point3D> vertices = new List<Point3D>();
      foreach (var location in Project.Current.Locations)
        if(location.Visible)
          vertices.AddRange(location.GetPointList());
      return vertices;
    }
    #endregion

    #region Project Opening
    /// <summary>
    /// Defaults to the current project. Entities of visible locations are gathered and added to the
    /// locations layer in one call. Every location, hidden or not, gets a rebuilt label that is
    /// added to the viewport.
    /// </summary>
    internal static void AddAllEntitiesAfterDeserialization(Project proj = null)
    {
      if (proj == null)
        proj = Project.Current;

      List<devDept.Eyeshot.Entities.Entity> AllEntities = new List<devDept.Eyeshot.Entities.Entity>();
      List<Label> labels = new List<Label>();
      foreach (var location in proj.Locations)
      {
        if (location.Visible)
          AllEntities.AddRange(location.Entities);

        // also add to project the labels from views because when they are deserialized, viewproperties become null
        location.LocationLabel = ProjectOptions.DefaultLabel(location.LocationLabel, false, false);
        location.LocationLabel.Visible = location.Visible && location.LabelVisible;
        labels.Add(location.LocationLabel);
      }
      AppViewModel.Viewport.AddRemoveEntities(AllEntities, AppViewModel.Viewport.LocationsLayer, true, true);
      AppViewModel.Viewport.Labels.AddRange(labels);
    }

    internal static void RemoveAll()
    {
      // Iterates backwards because RemoveSilently removes each item from this same list.
      for (int i = Project.Current.Locations.Count - 1; i >= 0; i--)
        Project.Current.Locations[i].RemoveSilently();
      // One refresh and one notification cover the whole batch.
      AppViewModel.InvalidateViewport(true);
      Project.Current.NotifyDisplayObjectsChanged();
    }
    #endregion
  }
}
