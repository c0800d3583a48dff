/*
 * A rectangular inflow defined by a length, a width, a centre and a normal. The setters ignore
 * values that are zero or negative but accept null. The area and the characteristic length are
 * derived from the two sides. The surface is built in the XY plane around the origin, and its
 * vertices are added to the pick points.
 */
using Insight.Maths;
using Insight.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace Insight.CFD
{
    [Serializable]
    public class RectangularInflow : InflowShape, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private LengthPoint length = new LengthPoint(1);
        public LengthPoint Length
        {
            get { return length; }
            set
            {
                // A non-positive value is dropped with no notice, and the old side stays in place.
                if (value != null && value.Value <= 0) { return; }
                length = value;
                NotifyChanged("Length");
                NotifyChanged("Area");
            }
        }

        private LengthPoint width = new LengthPoint(1);
        public LengthPoint Width
        {
            get { return width; }
            set
            {
                // Same rule as Length: non-positive values are ignored, and null is stored.
                if (value != null && value.Value <= 0) { return; }
                width = value;
                NotifyChanged("Width");
                NotifyChanged("Area");
            }
        }

        /// <summary>
        /// This is the mean of the two sides; for example, 2 and 4 give 3.
        /// </summary>
        internal override double CharacteristicLength { get { return 0.5 * (Length.Value + Width.Value); } }

        public override Common.Units.Area Area
        {
            get
            {
                if (Length != null && Width != null)
                {
                    // For example, 2 by 3 gives 6 in Length's unit; Width's unit is not consulted.
                    return new Common.Units.Area(Length.Value * Width.Value, Length.Unit);
                }
                // When either side is null, a default Area is returned instead of throwing.
                return new Common.Units.Area();
            }
        }

        internal RectangularInflow() { }
        internal RectangularInflow(LengthPoint length, LengthPoint width) : this() { this.Length = new LengthPoint(length); this.Width = new LengthPoint(width); }
        internal RectangularInflow(LengthPoint3D center, Vector3D normal, LengthPoint length, LengthPoint width) : this(length, width)
        {
            this.Center = new LengthPoint3D(center);
            this.Normal = new Vector3D(normal.X, normal.Y, normal.Z);
        }

        protected override InsightMesh CreateXYSurface()
        {
            // Width runs along x and Length along y, as the following translation of half of each
            // shows.
            RectangularRegion region = new RectangularRegion(Width.Value, Length.Value);
            region.Translate(-0.5 * Width.Value, -0.5 * Length.Value, 0); //origin at center
            return new InsightMesh(region.Vertices, region.Triangles);
        }

        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            if (Width == null || Length == null) { return "Rectangle"; }
            return Length.ToNeatString() + " x " + Width.ToNeatString() + " rectangle";
        }

        internal override List<Point3D> GetPickPoints()
        {
            List<Point3D> pickPoints = base.GetPickPoints();
            // The corner vertices of the CreateSurface result are appended after the base pick
            // points.
            InsightMesh surface = CreateSurface();
            if (surface != null && surface.Vertices != null)
            {
                // Without the null check on the surface and its vertices, a missing mesh would
                // throw here.
                pickPoints.AddRange(surface.Vertices.ToList());
            }
            return pickPoints;
        }

        internal override bool IsSameAs(InflowShape another)
        {
            RectangularInflow ri = another as RectangularInflow;
            // Both sides must match exactly as doubles, then the base comparison decides.
            return ri != null && ri.Length.Value == this.Length.Value && ri.Width.Value == this.Width.Value && base.IsSameAs(another);
        }
    }
}
