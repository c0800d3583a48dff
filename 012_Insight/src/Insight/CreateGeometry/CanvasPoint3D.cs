/*
 * Keeps a length point in two frames at once: the base class holds the global X, Y, Z, and three
 * private fields hold the same point in the canvas frame, in the point's display unit. Assigning
 * Canvas fixes the two transformations. SetCanvasPoints derives the canvas fields from the global
 * values and SetGlobalPoints does the reverse, so a setter on either side recomputes the other.
 * UseGlobal only chooses which frame the DisplayValue and DisplayString properties report, and
 * SnapToGrid rounds the point onto the active grid in the canvas plane.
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
  public class CanvasPoint3D : LengthPoint3D, INotifyPropertyChanged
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
        // Both transformations are reset before the check, so a null canvas leaves fresh
        // Transformation objects instead of the previous canvas's ones. With a canvas, the
        // canvas's own transformation objects are assigned as they are.
        FromGlobalToCanvas = new Transformation();
        FromCanvasToGlobal = new Transformation();

        if(Canvas != null)
        {
          FromGlobalToCanvas = Canvas.FromGlobalToCanvas;
          FromCanvasToGlobal = Canvas.FromCanvasToGlobal;
        }
      }
    }

    public Transformation FromGlobalToCanvas { get; set; }
    public Transformation FromCanvasToGlobal { get; set; }

    /// <summary>
    /// Canvas coordinates converted from the display-unit fields into standard units, the form that
    /// SetGlobalPoints feeds through the transformation.
    /// </summary>
    public double CanvasX { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasX, Unit); }  }
    public double CanvasY { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasY, Unit); }  }
    public double CanvasZ { get { return Insight.Common.Units.Units.ConvertToStandard(displayCanvasZ, Unit); }  }

    public double DisplayCanvasX
    {
      // Rounding to DisplayAccuracy happens only on reading, and the stored field keeps full
      // precision.
      get { return Math.Round(displayCanvasX, DisplayAccuracy); }
      set
      {
        // Writing a canvas coordinate makes the canvas side the source and immediately rewrites
        // the global X, Y, Z through SetGlobalPoints.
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
        // Reports the same point as a canvas or a global coordinate, depending on UseGlobal; both
        // are in the display unit.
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

    public string DisplayGlobal { get { return RenderString(DisplayX, DisplayY, DisplayZ, DisplayAccuracy); } }
    public string DisplayCanvas { get { return RenderString(DisplayCanvasX, DisplayCanvasY, DisplayCanvasZ, DisplayAccuracy); } }

    public override string DisplayString
    {
      get
      {
        if(!UseGlobal) { return DisplayCanvas; }

        return DisplayGlobal;
      }
    }

    public override string DisplayStringWithUnits { get { return DisplayString + " [ " + Insight.Common.Units.Units.UnitTypes[Unit] + " ]"; } }

    public bool UseGlobal
    {
      get { return useGlobal; }
      set
      {
        // Only the reported frame changes and no coordinate is recomputed, so notifications go out
        // for each property whose value depends on UseGlobal.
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
        // Setting the flag true snaps once at that moment; clearing it does not undo an earlier
        // snap.
        if(snappedToGrid) { SnapToGrid(); }
      }
    }

    public bool IsSnappable { get { return false; } }

    internal CanvasPoint3D() : this(0, 0, 0) { }
    internal CanvasPoint3D(double x, double y, double z) : this(x, y, z, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, Project.Current.GeometryProject.ActiveCanvas) { }
    internal CanvasPoint3D(double x, double y, double z, LengthUnit unit) : this(x, y, z, unit, Project.Current.GeometryProject.ActiveCanvas) { }

    internal CanvasPoint3D(Point3D p) : this(p.X, p.Y, p.Z, Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, Project.Current.GeometryProject.ActiveCanvas) { }
    internal CanvasPoint3D(Point3D p, LengthUnit unit) : this(p.X, p.Y, p.Z, unit, Project.Current.GeometryProject.ActiveCanvas) { }
    internal CanvasPoint3D(Point3D p, LengthUnit unit, bool valuesAreGlobal = true, bool displayGlobal = true) : this(p.X, p.Y, p.Z, unit, Project.Current.GeometryProject.ActiveCanvas, valuesAreGlobal, displayGlobal) { }
    internal CanvasPoint3D(Point3D p, LengthUnit unit, Canvas canvas, bool valuesAreGlobal = true, bool displayGlobal = true) : this(p.X, p.Y, p.Z, unit, canvas, valuesAreGlobal, displayGlobal) { }
    internal CanvasPoint3D(LengthPoint3D p, bool valuesAreGlobal = true, bool displayGlobal = true) : this(p.X, p.Y, p.Z, p.Unit, Project.Current.GeometryProject.ActiveCanvas, valuesAreGlobal, displayGlobal) { }
    internal CanvasPoint3D(CanvasPoint3D p, bool valuesAreGlobal = true) : this(p.X, p.Y, p.Z, p.Unit, p.Canvas, valuesAreGlobal, p.UseGlobal) { }

    /// <summary>
    /// Canvas must be set before either conversion runs, because both read the transformations its
    /// setter builds. When inputValuesAreGlobal is false the incoming numbers are canvas
    /// coordinates. They are read back from the base in display units and stored as canvas fields,
    /// then SetGlobalPoints replaces the base X, Y, Z with the transformed global point.
    /// </summary>
    internal CanvasPoint3D(double x, double y, double z, LengthUnit unit, Canvas canvas, bool inputValuesAreGlobal = true, bool displayGlobal = true) : base(x, y, z, unit, 2)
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

    internal void SetCanvasPoints()
    {
      // Global coordinates, in the standard units the base holds, are moved into the canvas frame
      // and then converted to the point's display unit.
      Point3D returnPoint = new Point3D(X, Y, Z);
      returnPoint.TransformBy(FromGlobalToCanvas);

      displayCanvasX = Insight.Common.Units.Units.ConvertFromStandard(returnPoint.X, Unit);
      displayCanvasY = Insight.Common.Units.Units.ConvertFromStandard(returnPoint.Y, Unit);
      displayCanvasZ = Insight.Common.Units.Units.ConvertFromStandard(returnPoint.Z, Unit);

      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayString");
      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayStringWithUnits");
    }

    internal void SetGlobalPoints()
    {
      Point3D returnPoint = new Point3D(CanvasX, CanvasY, CanvasZ);
      returnPoint.TransformBy(FromCanvasToGlobal);

      X = returnPoint.X;
      Y = returnPoint.Y;
      Z = returnPoint.Z;

      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayString");
      NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DisplayStringWithUnits");
    }

    internal void SnapToGrid()
    {
      // Needs a canvas and an active grid. In the canvas plane, X and Y are rounded to the nearest
      // multiple of the minor spacing and local Z is set to 0, so the point lands on the plane.
      // With spacing 0.5, local (1.26, 0.74) becomes (1.5, 0.5), because 2.52 rounds to 3 and 1.48
      // rounds to 1. Math.Round rounds halves to even, so a local X of 0.25 gives 0.5 and snaps to
      // 0.
      double minorSpacing = Project.Current.GeometryProject.ActiveGrid.MinorGridSpacing.Value;

      Point3D local = Canvas.ChangeBasisToCanvas(new Point3D(X, Y, Z), canvas.Plane);
      Point3D global = Canvas.ChangeBasisToGlobal(new Point3D(Math.Round(local.X / minorSpacing) * minorSpacing,
                                                                         Math.Round(local.Y / minorSpacing) * minorSpacing, 0), canvas.Plane);

      // The snapped global point goes in through the display-unit setters, and SetCanvasPoints
      // then brings the canvas fields back in line with it.
      DisplayX = Insight.Common.Units.Units.ConvertFromStandard(global.X, Unit);
      DisplayY = Insight.Common.Units.Units.ConvertFromStandard(global.Y, Unit);
      DisplayZ = Insight.Common.Units.Units.ConvertFromStandard(global.Z, Unit);

      SetCanvasPoints();
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
