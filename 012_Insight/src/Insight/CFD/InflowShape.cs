/*
 * Base shape for an inflow surface: it holds a centre and a normal, and keeps rotation and
 * elevation angles in step with that normal. Subclasses supply the area, the characteristic length
 * and a mesh in the XY plane, which CreateSurface maps onto the plane at Center facing Normal.
 * Property changes raise PropertyChanged, while ShapeChanged fires only through
 * NotifyShapeChanged. After deserialization the angles are rebuilt from the normal.
 */
using Insight.Common;
using System.ComponentModel;
using System;
using System.Runtime.Serialization;
using devDept.Geometry;
using Insight.Common.Units;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Collections.Generic;
using Insight.Maths;

using System.Linq;
using devDept.Eyeshot.Entities;
using System.Windows.Forms;
using Insight.UserInterface.Custom_Editors;

namespace Insight.CFD
{
    [Serializable]
    public class InflowShape : INotifyPropertyChanged, IDeserializationCallback
    {
        #region Variables

        private LengthPoint3D center = new LengthPoint3D();
        private Vector3D normal = new Vector3D(0, 0, 1);
        private double rotation = 0;
        private double elevation = 0;

        #endregion

        #region Properties

        [DisplayName("Area"), Description("The surface area of the inflow."), PropertyOrder(10), ReadOnly(true)]
        public virtual Area Area { get; }

        [DisplayName("Center"), Description("The center point of the inflow."), PropertyOrder(1), ReadOnly(true)]
        public LengthPoint3D Center { get { return center; } set { center = value; NotifyChanged("Center"); } }

        [DisplayName("Normal"), Description("The direction of the inflow."), PropertyOrder(2), ReadOnly(true)]
        [Editor(typeof(CleanVector3DViewer), typeof(CleanVector3DViewer))]
        public Vector3D Normal { get { return normal; } set { normal = value; NotifyChanged("Normal"); SetAnglesFromNormal(false); } }

        [DisplayName("Rotation Angle"), Description("The horizontal angle of the inflow."), PropertyOrder(3), ReadOnly(true)]
        public double Rotation { get { return rotation; } set { rotation = value; NotifyChanged("Rotation"); AlignNormalWithAngles(); } }

        [DisplayName("Elevation Angle"), Description("The elevation angle of the inflow from the horizontal plane."), PropertyOrder(4), ReadOnly(true)]
        public double Elevation { get { return elevation; } set { elevation = value; NotifyChanged("Elevation"); AlignNormalWithAngles(); } }

        internal virtual double CharacteristicLength { get; }

        internal void SetAnglesFromNormal(bool alignNormal = true, double rounding = 45)
        {
            double r; double th; double phi;
            if (Normal != null)
            {
                Utilities.cart2sph(Normal.X, Normal.Y, Normal.Z, out phi, out th, out r);
                // Both angles are rounded to whole degrees and stored as 90 minus the converted
                // angles; they are written to the fields so the setters do not rebuild the normal.
                elevation = 90 - Math.Round(Utilities.rad2deg(th));
                rotation = 90 - Math.Round(Utilities.rad2deg(phi));
                NotifyChanged("Elevation");
                NotifyChanged("Rotation");
                // When true, the normal is rebuilt from the rounded angles, snapping it to a
                // whole-degree direction.
                if (alignNormal) { AlignNormalWithAngles(); }
            }
        }

        internal void AlignNormalWithAngles()
        {
            double r; double th; double phi;
            // The reverse of SetAnglesFromNormal: 90 minus each angle, converted to radians, with
            // unit radius. The three outputs are written as X, Y and Z whatever their names.
            Utilities.sph2cart(Utilities.deg2rad(90 - Rotation), Utilities.deg2rad(90 - Elevation), 1, out r, out th, out phi);
            Normal.X = r; Normal.Y = th; Normal.Z = phi;
            NotifyChanged("Normal");
        }

        private double RoundAngle(double angle, double rounding)
        {
            // Rounds to the nearest multiple, so 50 with a rounding of 45 gives 45; a rounding of
            // 0 returns the angle unchanged.
            return (rounding == 0) ? angle : Math.Round(angle / rounding, 0) * rounding;
        }
        #endregion

        #region Methods

        internal virtual InsightMesh CreateSurface()
        {
            InsightMesh mesh = CreateXYSurface();
            Transformation xform = new Transformation();
            xform.ChangeBasis(new Plane(Center, Normal), Plane.XY);
            // An empty mesh is returned untransformed.
            if (mesh.Triangles != null && mesh.Triangles.Length > 0) { mesh.TransformBy(xform); }
            return mesh;
        }

        protected virtual InsightMesh CreateXYSurface()
        {
            return null;
        }

        internal virtual void Nudge(bool forward, double increment)
        {
            int dp = 3;
            // The offset is the normal times the increment, each component rounded to 3 places; a
            // normal of (0,0,1) and an increment of 0.25 give (0,0,0.25).
            Vector3D direction = new Vector3D(Math.Round(Normal.X * increment, dp), Math.Round(Normal.Y * increment, dp), Math.Round(Normal.Z * increment, dp));
            if (!forward) { direction.Reverse(); }
            // The moved centre keeps the unit of the previous centre.
            Center = new LengthPoint3D(Center + direction, Center.Unit);
            NotifyChanged("Center");
        }

        internal virtual void Reverse()
        {
            // The normal is flipped in place, then the angles are recomputed without snapping the
            // normal.
            Normal.Reverse();
            NotifyChanged("Normal");
            SetAnglesFromNormal(false);
        }


        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        [field: NonSerialized]
        public event EventHandler ShapeChanged;

        internal virtual bool IsValid()
        {
            // A shape is valid with a centre, a non-zero normal and a positive area.
            return Center != null && Normal != null && Normal.Length > 0 && Area != null && Area.Value > 0;
        }

        internal virtual List<Point3D> GetPickPoints()
        {
            if (Center != null)
            {
                return new List<Point3D>(1) { Center };
            }
            else
            {
                return new List<Point3D>();
            }
        }

        internal virtual bool IsSameAs(InflowShape another)
        {
            // Centres must coincide and normals must match component by component exactly; if
            // either normal is null, rotation and elevation are compared instead.
            return (another != null && another.Center.HasSameCoordinates(Center) && (Normal != null && another.normal != null ? another.Normal.X == Normal.X && another.Normal.Y == Normal.Y && another.Normal.Z == Normal.Z : another.Rotation == Rotation && another.Elevation == Elevation));
        }

        internal virtual void Transform(Transformation xform)
        {
            Center.TransformBy(xform);
            Normal.TransformBy(xform);
            NotifyChanged("Center"); NotifyChanged("Normal");
            // This uses the default alignNormal, so after any transform the normal snaps to
            // whole-degree angles.
            SetAnglesFromNormal();
        }

        internal void NotifyShapeChanged()
        {
            ShapeChanged?.Invoke(this, null);
        }

        public void OnDeserialization(Object sender)
        {
            // Deserialized shapes also get their normal snapped to whole-degree angles.
            SetAnglesFromNormal();
        }
        #endregion
    }
}
