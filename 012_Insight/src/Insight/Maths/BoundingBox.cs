/*
 * Keeps an axis-aligned 3D box as a minimum and a maximum corner and derives its size, volume,
 * corners and faces from those two points. Boxes are built from corner pairs, point lists or other
 * boxes, and they grow in place through the Include overloads. Min/max coordinates are changed in
 * place, so Size is only current after CalcSize runs. A box can carry a local CoordinateSystem,
 * and its extents are then read in that frame. The static minimum-volume search fills such framed
 * boxes, and Show/GetEntity draw a box as a mesh in the application viewport on the UI thread.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Geometry;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Quad = devDept.Eyeshot.Entities.Quad;
using System.ComponentModel;

namespace Insight.Maths {
    /// <summary>
    /// Raises PropertyChanged for Point1, Point2, MinPoint, MaxPoint, Size and Volume. The viewport
    /// entity and the event handlers carry NonSerialized, so neither is serialized with the box.
    /// </summary>
    [Serializable]
    public class BoundingBox : INotifyPropertyChanged {
        // entity
        [NonSerialized()] Entity Entity;

        // points and increments
        LengthPoint3D point1;
        /// <summary>
        /// Point1 and Point2 are editable corners in any order, and MinPoint/MaxPoint are derived
        /// from them once both are set. Boxes built from point lists or other boxes never set these
        /// fields, so they stay null there.
        /// </summary>
        public LengthPoint3D Point1 {
            get { return point1; }
            set {
                point1 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
                if (point1 != null && point2 != null)
                    HandlePointsUpdated();
            }
        }

        LengthPoint3D point2;
        public LengthPoint3D Point2 {
            get { return point2; }
            set {
                point2 = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");
                if (point1 != null && point2 != null)
                    HandlePointsUpdated();
            }
        }

        /// <summary>
        /// Writes the minPoint/maxPoint fields directly, bypassing their setters, and then
        /// recalculates Size once. The notifications let bound views refresh the derived corners.
        /// </summary>
        void HandlePointsUpdated() {
            minPoint = Utilities.GetMinPoint(Point1, Point2);
            maxPoint = Utilities.GetMaxPoint(Point1, Point2);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "MinPoint");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "MaxPoint");
            CalcSize();
        }

        LengthPoint3D minPoint;
        /// <summary>
        /// Each corner setter recalculates Size, which stays null until both corners exist.
        /// Changing a coordinate of the returned point (MinPoint.X = ...) does not run this setter,
        /// so Size goes stale until CalcSize is called.
        /// </summary>
        internal LengthPoint3D MinPoint {
            get { return minPoint; }
            set {
                minPoint = value;
                CalcSize();
            }
        }
        LengthPoint3D maxPoint;
        internal LengthPoint3D MaxPoint {
            get { return maxPoint; }
            set {
                maxPoint = value;
                CalcSize();
            }
        }

        // bbox dims
        internal Vector3D Size { get; set; }
        /// <summary>
        /// Volume is 0 while Size is null, that is, until both corners are set. With a non-null
        /// Size it is the signed product of the three extents.
        /// </summary>
        internal double Volume {
            get {
                if (Size != null) return Size.X * Size.Y * Size.Z;
                return 0;
            }
        }
        
        // local coordinate system
        internal CoordinateSystem CoordinateSystem { get; set; }

        /// <summary>
        /// The box is degenerate at the origin, so Include calls start growing from (0,0,0) rather
        /// than from their first point. The minimum-volume search overwrites both corners with its
        /// first projected point.
        /// </summary>
        internal BoundingBox()
            : this(new LengthPoint3D(), new LengthPoint3D()) { }

        // copy constructor
        internal BoundingBox(BoundingBox another)
            : this(new LengthPoint3D(another.MinPoint), new LengthPoint3D(another.MaxPoint)) { }

        /// <summary>
        /// Collects every box's min and max corners and includes them all, so the result encloses
        /// every box. The list must not be empty, because Include reads its first element.
        /// CoordinateSystem is not carried over.
        /// </summary>
        internal BoundingBox(List<BoundingBox> others) {
            List<LengthPoint3D> others_lowerBounds = others.Select(b => {
                return b.MinPoint;
            }).ToList();
            List<LengthPoint3D> others_upperBounds = others.Select(b => {
                return b.MaxPoint;
            }).ToList();

            // Because MinPoint is still null here, Include seeds both corners from the first
            // collected point. Size is then computed once, afterwards.
            Include(others_lowerBounds.Concat(others_upperBounds).ToList(), updateDims: false);
            CalcSize();
        }

        internal BoundingBox(Point3D min, Point3D max)
            : this(new LengthPoint3D(min), new LengthPoint3D(max)) { }
        
        internal BoundingBox(double x1, double y1, double z1, double x2, double y2, double z2)
            : this(new LengthPoint3D(x1, y1, z1), new LengthPoint3D(x2, y2, z2)) { }

        /// <summary>
        /// Copies both points so the new box never shares point objects with the caller. The
        /// arguments are taken as min and max without reordering. The backing fields of
        /// Point1/Point2 are assigned directly so HandlePointsUpdated does not run a second time.
        /// </summary>
        internal BoundingBox(LengthPoint3D min, LengthPoint3D max) {
            MinPoint = new LengthPoint3D(min);
            MaxPoint = new LengthPoint3D(max);
            // Only the fields are assigned so that HandlePointsUpdated does not run again. The
            // setters would recompute the corners and raise events a second time.
            point1 = new LengthPoint3D(min);
            point2 = new LengthPoint3D(max);
            CalcSize();
        }

        /// <summary>
        /// With a null or empty list, both corners and Size stay null, so Volume is 0 and Contains
        /// or GetNode would fail. Otherwise the first point seeds the box.
        /// </summary>
        internal BoundingBox(List<Point3F> points = null) {
            if (points != null && points.Count > 0) {
                Include(points, updateDims: false);
                CalcSize();
            }
        }

        internal BoundingBox(List<Point3D> points = null) {
            if (points != null && points.Count > 0) {
                Include(points, updateDims: false);
                CalcSize();
            }
        }

        internal BoundingBox(List<Point3DLite> points = null) {
            if (points != null && points.Count > 0) {
                Include(points, updateDims: false);
                CalcSize();
            }
        }

        internal void Include(Point3F point, bool updateDims = true) {
            Include(point.X, point.Y, point.Z, updateDims);
        }
        /// <summary>
        /// If either corner is missing, the first point seeds both, so this form needs a non-empty
        /// list when the box is empty. The list overloads differ in whether each point recalculates
        /// Size. The Point3F overload does it once, at the end.
        /// </summary>
        internal void Include(List<Point3F> points, bool updateDims = true) {
            if (MinPoint == null || MaxPoint == null) {
                SetStartingPoint(points[0].X, points[0].Y, points[0].Z);
            }
            points.ForEach(p => {
                Include(p, updateDims: false);
            });
            if (updateDims) CalcSize();
        }

        internal void Include(Point3D point, bool updateDims = true) {
            Include(point.X, point.Y, point.Z, updateDims);
        }
        internal void Include(List<Point3D> points, bool updateDims = true) {
            if (MinPoint == null || MaxPoint == null) {
                SetStartingPoint(points[0]);
            }
            points.ForEach(p => {
                Include(p, updateDims);
            });
            if (updateDims) CalcSize();
        }
        internal void Include(List<LengthPoint3D> points, bool updateDims = true) {
            if (MinPoint == null || MaxPoint == null) {
                SetStartingPoint(points[0]);
            }
            points.ForEach(p => {
                Include(p, updateDims);
            });
            if (updateDims) CalcSize();
        }

        internal void Include(Point3DLite point, bool updateDims = true) {
            Include(point.X, point.Y, point.Z, updateDims);
        }
        internal void Include(List<Point3DLite> points, bool updateDims = true) {
            if (MinPoint == null || MaxPoint == null) {
                SetStartingPoint(points[0].X, points[0].Y, points[0].Z);
            }
            points.ForEach(p => {
                Include(p, updateDims);
            });
            if (updateDims) CalcSize();
        }

        /// <summary>
        /// Widens each axis independently. Because min &lt;= max is assumed, a value below the
        /// minimum cannot also exceed the maximum, hence the else. Example: the box (0,0,0)-(1,1,1)
        /// including (2,-1,0.5) becomes (0,-1,0)-(2,1,1).
        /// </summary>
        internal void Include(double x, double y, double z, bool updateDims = true) {
            // x
            if (x < MinPoint.X) { MinPoint.X = x; }
            else if(x > MaxPoint.X) { MaxPoint.X = x; }

            // y
            if (y < MinPoint.Y) { MinPoint.Y = y; }
            else if (y > MaxPoint.Y) { MaxPoint.Y = y; }

            // z
            if (z < MinPoint.Z) { MinPoint.Z = z; }
            else if (z > MaxPoint.Z) { MaxPoint.Z = z; }

            if (updateDims) CalcSize();
        }

        void SetStartingPoint(Point3D point) {
            SetStartingPoint(point.X, point.Y, point.Z);
        }

        void SetStartingPoint(double x, double y, double z) {
            this.MinPoint = new LengthPoint3D(x, y, z);
            this.MaxPoint = new LengthPoint3D(x, y, z);
        }

        internal bool Contains(Point3D p) {
            return Contains(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// Bounds are inclusive, so points on faces, edges and corners count as inside. Example:
        /// with (0,0,0)-(1,1,1), (1,0.5,0) is contained and (1.01,0.5,0) is not.
        /// </summary>
        internal bool Contains(double x, double y, double z) {
            return x >= MinPoint.X && x <= MaxPoint.X &&
                     y >= MinPoint.Y && y <= MaxPoint.Y &&
                     z >= MinPoint.Z && z <= MaxPoint.Z;
        }

        internal bool Contains(Point3F p) {
            return Contains(p.X, p.Y, p.Z);
        }

        internal bool Contains(float x, float y, float z) {
            return x >= MinPoint.X && x <= MaxPoint.X &&
                     y >= MinPoint.Y && y <= MaxPoint.Y &&
                     z >= MinPoint.Z && z <= MaxPoint.Z;
        }

        internal Vector3F DistanceTo(Point3F point) {
            var xDist = DistanceTo(point.X, 0);
            var yDist = DistanceTo(point.Y, 1);
            var zDist = DistanceTo(point.Z, 2);

            return new Vector3F(xDist, yDist, zDist);
        }
        /// <summary>
        /// Direction is the axis index used by the corner indexer: 0 for X, 1 for Y, 2 for Z. The
        /// result is the positive gap to the nearer bound, or 0 inside. Example: X from 0 to 2
        /// gives 3 for p=5, 1 for p=-1 and 0 for p=1.
        /// </summary>
        internal float DistanceTo(float p, int direction) {
            if (p > MaxPoint[direction])
                return p - (float)MaxPoint[direction];
            else if (p < MinPoint[direction])
                return (float)MinPoint[direction] - p;
            return 0;
        }

        /// <summary>
        /// Runs on the UI thread. Any entity this box drew earlier is taken out of the viewport
        /// first. When on is true, a new entity is built with the given color and added, so calling
        /// Show again replaces the drawing instead of stacking copies.
        /// </summary>
        internal void Show(Color color, bool on = true) {
            InsightApp.InUIThread( 
        () => {
                // The Contains check skips the removal call when the old entity is no longer in
                // the viewport.
                if (Entity != null && AppViewModel.Viewport.Entities.Contains(Entity)) {
                    AppViewModel.Viewport.AddRemoveEntities(Entity, false, !on);
                }
                if (on) {
                    Entity = GetEntity(color);
                    if (Entity != null) {
                        AppViewModel.Viewport.AddRemoveEntities(Entity, true, true);
                    }
                }
            });
        }

        /// <summary>
        /// Needs Size to be non-null. A zero-length size yields null, and so does any exception
        /// thrown while building the mesh, so callers must handle a null entity.
        /// </summary>
        internal Entity GetEntity(Color color) {
            var size = Size;
            var aMin = Utilities.GetMinPoint(MinPoint, MaxPoint);

            Entity thisEntity = null;
            if (size.Length > 0) {
                try {
                    thisEntity = Mesh.CreateBox(
                        Math.Abs(size.X),
                        Math.Abs(size.Y),
                        Math.Abs(size.Z),
                        meshNatureType.Smooth
                    );
                    // CreateBox builds the mesh from the absolute extents. Translating it to the
                    // component-wise minimum corner places it over the stored extents even if min
                    // and max were swapped.
                    thisEntity.Translate(aMin.X, aMin.Y, aMin.Z);

                    thisEntity.ColorMethod = colorMethodType.byLayer;
                    thisEntity.Color = color;

                    // For framed boxes, such as those from the minimum-volume search, the corners
                    // are local-frame coordinates. The mesh is therefore transformed with the
                    // frame's ReverseBasisTransformation.
                    if (CoordinateSystem != null) {
                        thisEntity.TransformBy(this.CoordinateSystem.ReverseBasisTransformation());
                    }
                } catch (Exception e) { }
            }
            return thisEntity;
        }

        internal void RepositionCenter(Point3D newCenter) {
            // The shift is the new center minus the current center (min + size/2). Both corners
            // move by it, so Size is unchanged. Example: min (0,0,0) with size (2,4,6) and
            // newCenter (10,10,10) gives a shift of (9,8,7).
            var shift = newCenter - MinPoint - 0.5 * Size;

            MinPoint.X += shift.X;
            MinPoint.Y += shift.Y;
            MinPoint.Z += shift.Z;

            MaxPoint.X += shift.X;
            MaxPoint.Y += shift.Y;
            MaxPoint.Z += shift.Z;
        }

        /// <summary>
        /// The bits of n pick the corner. Bit 0 adds Size.X, bit 1 adds Size.Y and n &gt; 3 adds
        /// Size.Z, so 0..7 covers all eight corners. Example: n=5 gives (maxX, minY, maxZ). Zero or
        /// a negative n gives the minimum corner.
        /// </summary>
        internal Point3D GetNode(int n) {
            var p = new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z);
            if (n > 0) {
                if (n == 1 || n == 3 || n == 5 || n == 7)
                    p.X += Size.X;
                if (n == 2 || n == 3 || n == 6 || n == 7)
                    p.Y += Size.Y;
                if (n > 3)
                    p.Z += Size.Z;
            }
            return p;
        }

        internal Point3D[] GetNodes() {
            return new Point3D[] { GetNode(0), GetNode(1), GetNode(2), GetNode(3), GetNode(4), GetNode(5), GetNode(6), GetNode(7) };
        }

        /// <summary>
        /// Updates the existing Size vector in place when there is one, and raises Size and Volume
        /// either way. Call it after changing corner coordinates directly, because Volume and
        /// FrontalArea read Size.
        /// </summary>
        internal void CalcSize() {
            if (MinPoint != null && MaxPoint != null) {
                if(Size == null) {
                    Size = new Vector3D();
                }
                Size.X = MaxPoint.X - MinPoint.X;
                Size.Y = MaxPoint.Y - MinPoint.Y;
                Size.Z = MaxPoint.Z - MinPoint.Z;
            }
            else {
                // A missing corner clears Size, and Volume then reports 0.
                Size = null;
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Size");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Volume");
        }

        /// <summary>
        /// The area of the face whose normal is axis 0 (X), 1 (Y), or any other value (Z). Example:
        /// size (2,3,4) with direction 1 gives 2*4 = 8.
        /// </summary>
        internal double FrontalArea(int normalDirection) {
            if (normalDirection == 0) {
                return Size.Y * Size.Z;
            } else if (normalDirection == 1) {
                return Size.X * Size.Z;
            } else {
                return Size.X * Size.Y;
            }
        }

        /// <summary>
        /// Counts the extents strictly below the threshold, giving 0 to 3. An extent equal to
        /// minEdgeLength is not counted.
        /// </summary>
        internal int NumberOfSmallEdges(double minEdgeLength) {
            var n = 0;
            if (Size.X < minEdgeLength)
                n++;
            if (Size.Y < minEdgeLength)
                n++;
            if (Size.Z < minEdgeLength)
                n++;
            return n;
        }

        /// <summary>
        /// Returns the center of the face at minimum X, that is, the point at MinPoint.X with Y and
        /// Z at their midpoints.
        /// </summary>
        internal Point3D GetUpstreamMidPoint() {
            return new Point3D(MinPoint.X, 0.5 * (MinPoint.Y + MaxPoint.Y), 0.5 * (MinPoint.Z + MaxPoint.Z));
        }

        /// <summary>
        /// Collapses the box onto the face at the minimum of its smallest extent, with ties falling
        /// through the comparisons. Example: size (5,1,3) fails X&lt;Y, then passes Y&lt;Z, so the
        /// quad lies in the plane Y = MinPoint.Y.
        /// </summary>
        internal Quad CrushIntoQuad() {
            CalcSize();
            if (Size.X < Size.Y) {
                if (Size.X < Size.Z) {
                    return new Quad(
                        new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                        new Point3D(MinPoint.X, MaxPoint.Y, MinPoint.Z),
                        new Point3D(MinPoint.X, MaxPoint.Y, MaxPoint.Z),
                        new Point3D(MinPoint.X, MinPoint.Y, MaxPoint.Z));
                } else {
                    return new Quad(
                        new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                        new Point3D(MaxPoint.X, MinPoint.Y, MinPoint.Z),
                        new Point3D(MaxPoint.X, MaxPoint.Y, MinPoint.Z),
                        new Point3D(MinPoint.X, MaxPoint.Y, MinPoint.Z));
                }
            }
            // Reached when X is not smaller than Y. A Y strictly below Z flattens Y, and any other
            // case flattens Z.
            if (Size.Y < Size.Z) {
                return new Quad(
                    new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                    new Point3D(MaxPoint.X, MinPoint.Y, MinPoint.Z),
                    new Point3D(MaxPoint.X, MinPoint.Y, MaxPoint.Z),
                    new Point3D(MinPoint.X, MinPoint.Y, MaxPoint.Z));
            }
            // The Z-flattened face at MinPoint.Z. Equal sizes on all three axes also end here.
            return new Quad(
                new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                new Point3D(MaxPoint.X, MinPoint.Y, MinPoint.Z),
                new Point3D(MaxPoint.X, MaxPoint.Y, MinPoint.Z),
                new Point3D(MinPoint.X, MaxPoint.Y, MinPoint.Z));
        }

        public override string ToString() {
            return MinPoint.ToString() + " to " + MaxPoint.ToString();
        }

        // http://www.geometrictools.com/Documentation/MinimumVolumeBox.pdf
        // O'Rourke ...
        internal static BoundingBox GetMinimumVolumeBoundingBox(List<Point3D> points) {
            // Returns a box whose corners are coordinates in its CoordinateSystem, or null when no
            // frame can be built or the hull fails. Coplanar input (tolerance 1e-6) gets a frame
            // from its first points. All other input takes the smallest box among the frames built
            // on each convex-hull face.
            BoundingBox bounds = null;

            var O = new Point3D();
            var tempCoord = new Point3D();
            var dif = new Vector3D();

            // coplanar points get a frame built in their own plane
            if (Utilities.ArePointsCoplanar(points, 1e-6)) {
                // The origin is the first point. f0 runs toward the first point that differs from
                // it, with points[1] as a fallback.
                O = points[0];

                // FirstOrDefault skips points equal to the origin. Otherwise the first in-plane
                // direction would be a zero vector and could not be normalized.
                var O2 = points.FirstOrDefault(p => Vector3D.Subtract(p, O).Length > 0) ?? points[1];
                bool hasNormal = false;
                Vector3D prvf1 = null;
                Vector3D f0 = Vector3D.Subtract(O2, O);
                f0.Normalize();
                Vector3D f1;
                Vector3D f2;

                // The first point from index 2 onward that is not on the f0 line gives a non-zero
                // cross product, which is the plane normal. If every point is on that line, no
                // frame exists and the method returns null.
                for (int i = 2; i < points.Count; i++) {
                    prvf1 = Vector3D.Cross(Vector3D.Subtract(points[i], O), f0);
                    if (prvf1.Length > 0) {
                        hasNormal = true;
                        prvf1.Normalize();
                        break;
                    }
                }
                if (!hasNormal)
                    return null;

                f1 = prvf1;
                // f1 is the unit normal and is perpendicular to f0. Their cross product f2 is
                // therefore a unit vector in the plane, and f0, f2, f1 form an orthonormal frame.
                f2 = Vector3D.Cross(f1, f0);

                bool firstPoint = true;

                var box = new BoundingBox();

                foreach (var pt in points) {
                    dif.X = pt.X - O.X;
                    dif.Y = pt.Y - O.Y;
                    dif.Z = pt.Z - O.Z;

                    // Projects each offset onto the frame: along f0 into X, along f2 into Y, and
                    // along the normal f1 into Z, so the Z extent stays near zero for coplanar
                    // input.
                    tempCoord.X = dif.X * f0.X + dif.Y * f0.Y + dif.Z * f0.Z;
                    tempCoord.Y = dif.X * f2.X + dif.Y * f2.Y + dif.Z * f2.Z;
                    tempCoord.Z = dif.X * f1.X + dif.Y * f1.Y + dif.Z * f1.Z;

                    if (firstPoint) {
                        box.MinPoint.X = tempCoord.X;
                        box.MinPoint.Y = tempCoord.Y;
                        box.MinPoint.Z = tempCoord.Z;
                        box.MaxPoint.X = tempCoord.X;
                        box.MaxPoint.Y = tempCoord.Y;
                        box.MaxPoint.Z = tempCoord.Z;
                        firstPoint = false;
                    } else {
                        if (tempCoord.X < box.MinPoint.X)
                            box.MinPoint.X = tempCoord.X;
                        if (tempCoord.Y < box.MinPoint.Y)
                            box.MinPoint.Y = tempCoord.Y;
                        if (tempCoord.Z < box.MinPoint.Z)
                            box.MinPoint.Z = tempCoord.Z;
                        if (tempCoord.X > box.MaxPoint.X)
                            box.MaxPoint.X = tempCoord.X;
                        if (tempCoord.Y > box.MaxPoint.Y)
                            box.MaxPoint.Y = tempCoord.Y;
                        if (tempCoord.Z > box.MaxPoint.Z)
                            box.MaxPoint.Z = tempCoord.Z;
                    }
                }

                // The copy constructor copies the corners, and the initializer attaches the frame
                // with its axes in the same order used for the projected X, Y and Z.
                bounds = new BoundingBox(box) {
                    CoordinateSystem = new CoordinateSystem(new Point3D(O.X, O.Y, O.Z), f0, f2, f1)
                };

            } else {
                // Each coordinate gets ThreadSafeRandom.NextDouble() scaled by 1e-3 added before
                // hulling. The resulting box is fitted to these perturbed points, not to the exact
                // input.
                var cloud = new List<Insight.Maths.ConvexHull.Vertex>(points.Count);
                double cloudDisturb = 1e-3;
                for (int i = 0; i < points.Count; i++) {
                    cloud.Add(new Insight.Maths.ConvexHull.Vertex(
                        points[i].X + ThreadSafeRandom.NextDouble() * cloudDisturb,
                        points[i].Y + ThreadSafeRandom.NextDouble() * cloudDisturb,
                        points[i].Z + ThreadSafeRandom.NextDouble() * cloudDisturb));
                }

                MIConvexHull.ConvexHull<Insight.Maths.ConvexHull.Vertex, Insight.Maths.ConvexHull.Face> hull;

                try {
                    // Any exception from building the hull, including one wrapped by Result, makes
                    // the method return null.
                    hull = MIConvexHull.ConvexHull.Create<Insight.Maths.ConvexHull.Vertex, Insight.Maths.ConvexHull.Face>(cloud, 1e-10).Result;
                } catch (Exception e) {
                    return null;
                }

                var F1 = new Vector3D();
                var F2 = new Vector3D();
                var F3 = new Vector3D();

                // loop through faces. for each face
                var min = double.MaxValue;

                var box = new BoundingBox();

                // Each hull face gives a candidate frame. F3 is the face normal, O is the face's
                // first vertex and F1 is the unit direction of its first edge.
                foreach (var face in hull.Faces) {
                    F3.X = face.Normal[0];
                    F3.Y = face.Normal[1];
                    F3.Z = face.Normal[2];

                    O.X = face.Vertices[0].Position[0];
                    O.Y = face.Vertices[0].Position[1];
                    O.Z = face.Vertices[0].Position[2];

                    F1.X = face.Vertices[1].Position[0] - O.X;
                    F1.Y = face.Vertices[1].Position[1] - O.Y;
                    F1.Z = face.Vertices[1].Position[2] - O.Z;
                    F1.Normalize();

                    // F2 = F3 x F1, written out by components. With F1 lying in the face it is
                    // perpendicular to both, which completes the frame.
                    F2.X = F3.Y * F1.Z - F1.Y * F3.Z;
                    F2.Y = -(F3.X * F1.Z - F1.X * F3.Z);
                    F2.Z = F3.X * F1.Y - F1.X * F3.Y;

                    // loop through all points. get delta and sum over f1, f2, f3 components
                    // get min and max coordinates over f1, f2, f3. 
                    var firstPoint = true;
                    // Only hull vertices are projected, which suffices because the extents along
                    // any axis are set by the hull's extreme points.
                    foreach (var pt in hull.Points) {
                        dif.X = pt.Position[0] - O.X;
                        dif.Y = pt.Position[1] - O.Y;
                        dif.Z = pt.Position[2] - O.Z;

                        tempCoord.X = dif.X * F1.X + dif.Y * F1.Y + dif.Z * F1.Z;
                        tempCoord.Y = dif.X * F2.X + dif.Y * F2.Y + dif.Z * F2.Z;
                        tempCoord.Z = dif.X * F3.X + dif.Y * F3.Y + dif.Z * F3.Z;

                        if (firstPoint) {
                            box.MinPoint.X = tempCoord.X;
                            box.MinPoint.Y = tempCoord.Y;
                            box.MinPoint.Z = tempCoord.Z;
                            box.MaxPoint.X = tempCoord.X;
                            box.MaxPoint.Y = tempCoord.Y;
                            box.MaxPoint.Z = tempCoord.Z;
                            firstPoint = false;
                        } else {
                            if (tempCoord.X < box.MinPoint.X)
                                box.MinPoint.X = tempCoord.X;
                            if (tempCoord.Y < box.MinPoint.Y)
                                box.MinPoint.Y = tempCoord.Y;
                            if (tempCoord.Z < box.MinPoint.Z)
                                box.MinPoint.Z = tempCoord.Z;
                            if (tempCoord.X > box.MaxPoint.X)
                                box.MaxPoint.X = tempCoord.X;
                            if (tempCoord.Y > box.MaxPoint.Y)
                                box.MaxPoint.Y = tempCoord.Y;
                            if (tempCoord.Z > box.MaxPoint.Z)
                                box.MaxPoint.Z = tempCoord.Z;
                        }
                    }

                    // Corners were changed coordinate by coordinate without running setters, so
                    // Size must be recalculated before Volume is read.
                    box.CalcSize();

                    if (box.Volume < min) {
                        min = box.Volume;
                        // The copy constructor and the new vectors are needed because box, O and
                        // F1-F3 are reused and overwritten for the next face. Storing them
                        // directly would let later faces alter the kept result.
                        bounds = new BoundingBox(box) {
                            CoordinateSystem = new CoordinateSystem(
                                new Point3D(O.X, O.Y, O.Z),
                                new Vector3D(F1.X, F1.Y, F1.Z),
                                new Vector3D(F2.X, F2.Y, F2.Z),
                                new Vector3D(F3.X, F3.Y, F3.Z))
                        };
                    }
                }

            }
            return bounds;
        }
        
        /// <summary>
        /// Marked field:NonSerialized so that subscribers are not serialized with the box.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
