/*
 * Mirrors the canvas point for a length vector. The base holds the global X, Y, Z, private fields
 * hold the same vector in the canvas frame in display units, and setters on either side recompute
 * the other through SetGlobalPoints or SetCanvasPoints. Unlike the point, this type builds its own
 * canvas transformations by changing basis between the global XY plane and the canvas plane, and
 * its display strings always use two decimals. UseGlobal picks the frame that DisplayValue and
 * DisplayString report, and the input control flips it when its coordinate system changes.
 */
using System;
using devDept.Geometry;
using System.ComponentModel;
using Insight.UserInterface;

using Insight.Maths;
using Insight.Common.Units;

namespace Insight.CreateGeometry
{
  [Serializable]
  public class CanvasVector3D : LengthVector3D, INotifyPropertyChanged
  {
    private Canvas canvas;

    private double displayCanvasX;
    private double displayCanvasY;
    private double displayCanvasZ;
    private bool useGlobal;
    private bool snappedToGrid;

    public Canvas Canvas
    {
      get { return canvas; }
      set
      {
        canvas = value;
        // Both transformations are reset first, so without a canvas the vector keeps fresh
        // transformations. With a canvas they are built as a pair of opposite basis changes:
        // global XY to the canvas plane, and back.
        FromGlobalToCanvas = new Transformation();
        FromCanvasToGlobal = new Transformation();

        if(Canvas != null)
        {
          FromGlobalToCanvas.ChangeBasis(Plane.XY, Canvas.Plane);
          FromCanvasToGlobal.ChangeBasis(Canvas.Plane, Plane.XY);
        }
      }
    }

    public Transformation FromGlobalToCanvas { get; set; }
    public Transformation FromCanvasToGlobal { get; set; }

    /// <summary>
    /// Standard-unit canvas components, the form that SetGlobalPoints transforms back into global
    /// components.
    /// </summary>
    public double CanvasX { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasX, Unit); } }
    public double CanvasY { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasY, Unit); } }
    public double CanvasZ { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasZ, Unit); } }

    public double DisplayCanvasX
    {
      get { return Math.Round(displayCanvasX, DisplayAccuracy); }
      set
      {
        // Writing a canvas component makes the canvas side the source and rewrites the global
        // components at once.
        displayCanvasX = value;
        SetGlobalPoints();
      }
    }

    public double DisplayCanvasY
    {
      get { return Math.Round(displayCanvasY, DisplayAccuracy); }
      set
      {
        displayCanvasY = value;
        SetGlobalPoints();
      }
    }

    public double DisplayCanvasZ
    {
      get { return Math.Round(displayCanvasZ, DisplayAccuracy); }
      set
      {
        displayCanvasZ = value;
        SetGlobalPoints();
      }
    }

    public double DisplayValueX
    {
      get
      {
        // Reports the same vector in either frame, chosen by UseGlobal; both values are in display
        // units.
        if(!UseGlobal) { return DisplayCanvasX; }

        return DisplayX;
      }
    }

    public double DisplayValueY
    {
      get
      {
        if(!UseGlobal) { return DisplayCanvasY; }

        return DisplayY;
      }
    }

    public double DisplayValueZ
    {
      get
      {
        if(!UseGlobal) { return DisplayCanvasZ; }

        return DisplayZ;
      }
    }

    /// <summary>
    /// These strings are fixed at two decimals, while the component getters round to the base
    /// DisplayAccuracy.
    /// </summary>
    public string DisplayGlobal { get { return LengthPoint3D.RenderString(DisplayX, DisplayY, DisplayZ, 2); } }
    public string DisplayCanvas { get { return LengthPoint3D.RenderString(DisplayCanvasX, DisplayCanvasY, DisplayCanvasZ, 2); } }

    public override string DisplayString
    {
      get
      {
        if(UseGlobal) { return DisplayGlobal; }

        return DisplayCanvas;
      }
    }

    public string DisplayStringWithUnits { get { return DisplayString + " [ " + Insight.Common.Units.Units.UnitTypes[Unit] + " ]"; } }

    public bool UseGlobal
    {
      get { return useGlobal; }
      set
      {
        // No component is recomputed; only the properties whose value depends on the chosen frame
        // are announced.
        useGlobal = value;

        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayValueX");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayValueY");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayValueZ");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayString");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayStringWithUnits");
      }
    }

    public bool SnappedToGrid
    {
      get { return snappedToGrid; }
      set
      {
        snappedToGrid = value;
        if(snappedToGrid) { SnapToGrid(); }
      }
    }

    public bool IsSnappable { get { return false; } }

    public CanvasVector3D() : this(0, 0, 0) { }
    public CanvasVector3D(double x, double y, double z) : this(x, y, z, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, Project.Current.GeometryProject.ActiveCanvas) { }
    public CanvasVector3D(double x, double y, double z, LengthUnit unit) : this(x, y, z, unit, Project.Current.GeometryProject.ActiveCanvas) { }

    public CanvasVector3D(Vector3D v) : this(v.X, v.Y, v.Z, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, Project.Current.GeometryProject.ActiveCanvas) { }
    public CanvasVector3D(Vector3D v, LengthUnit unit) : this(v.X, v.Y, v.Z, unit, Project.Current.GeometryProject.ActiveCanvas) { }
    public CanvasVector3D(Vector3D v, LengthUnit unit, bool valuesAreGlobal = true, bool displayGlobal = true) : this(v.X, v.Y, v.Z, unit, Project.Current.GeometryProject.ActiveCanvas, valuesAreGlobal, displayGlobal) { }
    public CanvasVector3D(LengthVector3D v, bool valuesAreGlobal = true, bool displayGlobal = true) : this(v.X, v.Y, v.Z, v.Unit, Project.Current.GeometryProject.ActiveCanvas, valuesAreGlobal, displayGlobal) { }

    /// <summary>
    /// Canvas is assigned first because both conversions read its transformations. When the input
    /// is in canvas coordinates, the base's display-unit values become the canvas components.
    /// SetGlobalPoints then overwrites the base with the global vector.
    /// </summary>
    public CanvasVector3D(double x, double y, double z, LengthUnit unit, Canvas canvas, bool inputValuesAreGlobal = true, bool displayGlobal = true) : base(x, y, z, unit, 2)
    {
      this.Canvas = canvas;

      UseGlobal = displayGlobal;

      if(inputValuesAreGlobal) { SetCanvasPoints(); }
      else
      {
        displayCanvasX = DisplayX;
        displayCanvasY = DisplayY;
        displayCanvasZ = DisplayZ;

        SetGlobalPoints();
      }

      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayString");
      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayStringWithUnits");
    }

    public void SetCanvasPoints()
    {
      // Global components in standard units are turned into the canvas frame, then converted to
      // display units for the canvas fields.
      Vector3D returnVector = new Vector3D(X, Y, Z);
      returnVector.TransformBy(FromGlobalToCanvas);

      displayCanvasX = Insight.Common.Units.Units.ConvertFromStandard(returnVector.X, Unit);
      displayCanvasY = Insight.Common.Units.Units.ConvertFromStandard(returnVector.Y, Unit);
      displayCanvasZ = Insight.Common.Units.Units.ConvertFromStandard(returnVector.Z, Unit);

      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayString");
      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayStringWithUnits");
    }

    public void SetGlobalPoints()
    {
      // The inverse of SetCanvasPoints: the canvas fields are taken back to standard units and
      // transformed into global components.
      Vector3D returnVector = new Vector3D(CanvasX, CanvasY, CanvasZ);
      returnVector.TransformBy(FromCanvasToGlobal);

      X = returnVector.X;
      Y = returnVector.Y;
      Z = returnVector.Z;
    }

    public void SnapToGrid()
    {
      // Treats the vector's components as a point. In the canvas plane, X and Y are rounded to the
      // nearest multiple of the minor spacing and Z becomes 0. With spacing 0.25, local (0.6, 0.1)
      // becomes (0.5, 0), because 2.4 rounds to 2 and 0.4 rounds to 0. Needs a canvas and an
      // active grid.
      double minorSpacing = Project.Current.GeometryProject.ActiveGrid.MinorGridSpacing.Value;

      Point3D local = Canvas.ChangeBasisToCanvas(new Point3D(X, Y, Z), canvas.Plane);
      Point3D global = Canvas.ChangeBasisToGlobal(new Point3D(Math.Round(local.X / minorSpacing) * minorSpacing,
                                                                  Math.Round(local.Y / minorSpacing) * minorSpacing, 0), canvas.Plane);

      // The snapped values go in through the display-unit setters, then the canvas fields are
      // derived again from them.
      DisplayX = Insight.Common.Units.Units.ConvertFromStandard(global.X, Unit);
      DisplayY = Insight.Common.Units.Units.ConvertFromStandard(global.Y, Unit);
      DisplayZ = Insight.Common.Units.Units.ConvertFromStandard(global.Z, Unit);

      SetCanvasPoints();
    }

    [field:NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
