/*
 * An inflow defined by an arbitrary triangle mesh that is kept where it is placed, not rebuilt in
 * the XY plane. When the given mesh has triangles, the constructor takes the centre from its
 * centroid and the normal from its area-weighted normal. Reverse, Nudge and Transform change the
 * mesh along with the base centre and normal, which keeps them in step. Area and characteristic
 * length come from the mesh's total area.
 */
using Insight.Maths;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Insight.Common;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD
{
    [Serializable]
    public class SurfaceInflow : InflowShape, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal InsightMesh Surface { get; set; }
        /// <summary>
        /// For example, a total area of 4 gives 2.
        /// </summary>
        internal override double CharacteristicLength { get { return Math.Sqrt(Area.Value); } }
        public override Common.Units.Area Area
        {
            get
            {
                if (Surface == null) { return new Common.Units.Area(); }
                return new Common.Units.Area(Surface.TotalArea());
            }
        }

        internal SurfaceInflow()
        {
            // The default is an empty mesh, regenerated as it is after a transform.
            Surface = new InsightMesh { Triangles = new IndexTriangle[0], Vertices = new Point3D[0] };
            Surface.Regen(1);
        }
        internal SurfaceInflow(SurfaceInflow another) : this(another.Surface) { }
        internal SurfaceInflow(InsightMesh mesh) 
        {
            Surface = new InsightMesh(mesh, true); //deep = true
            // An empty mesh leaves Center and Normal at their base values.
            if (mesh.Triangles != null && mesh.Triangles.Length > 0)
            {
                Center = new LengthPoint3D(mesh.GetCentroid());
                Normal = mesh.GetAreaWeightedNormal(true);
            }
        }

        internal override InsightMesh CreateSurface()
        {
            // CreateSurface is routed straight to the clone of Surface, since the stored mesh
            // already sits in its final place.
            return CreateXYSurface();
        }

        protected override InsightMesh CreateXYSurface()
        {
            return Utilities.DeepClone(Surface);
        }

        internal override void Reverse()
        {
            // The triangle winding is flipped only when IsValid holds; the base Reverse then runs
            // in every case.
            if (IsValid()) { Surface.ReverseTriangles(); }
            base.Reverse();
        }

        internal override void Nudge(bool forward, double increment)
        {
            int roundPlaces = 3;
            // The step along the normal is rounded to three places per component; for example,
            // normal (0,0,1) with increment 0.01234 gives (0,0,0.012).
            Vector3D normalIncrement = new Vector3D(Math.Round(Normal.X * increment, roundPlaces),
                                                    Math.Round(Normal.Y * increment, roundPlaces),
                                                    Math.Round(Normal.Z * increment, roundPlaces));
            // A backward nudge moves the same distance the other way.
            if (forward == false) { normalIncrement.Reverse(); }

            // The mesh moves here, and the base Nudge is called afterwards.
            Surface.Translate(normalIncrement);
            base.Nudge(forward, increment);
            NotifyChanged("Center");
            NotifyChanged("Surface");
        }

        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        internal override List<Point3D> GetPickPoints()
        {
            List<Point3D> pickPoints = base.GetPickPoints();
            if (Surface != null && Surface.Vertices != null)
            {
                pickPoints.AddRange(Surface.Vertices.ToList());
            }
            return pickPoints;
        }

        internal override void Transform(Transformation xform)
        {
            Center.TransformBy(xform);
            Normal.TransformBy(xform);
            Surface.TransformBy(xform);
            // Regenerates the mesh after the transform, as the default constructor does after
            // building it.
            Surface.Regen(1);
            NotifyChanged("Center");
            NotifyChanged("Normal");
            NotifyChanged("Surface");
        }

        internal override bool IsSameAs(InflowShape another)
        {
            SurfaceInflow si = another as SurfaceInflow;
            // Only total areas are compared, so two different meshes of equal area pass here if
            // the base comparison agrees.
            return si != null && si.Area.Value == this.Area.Value && base.IsSameAs(another);
        }

        public override string ToString()
        {
            if (Surface == null) { return "Surface"; }
            // The label counts triangles, not vertices.
            return Surface.Triangles.Length.ToString() + " triangle surface";
        }
    }
}
