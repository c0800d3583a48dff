/*
 * Holds the ordered coedges bounding one face and derives geometry from them. For planar faces,
 * area comes from a shoelace sum over the coedge end points, plus a circular-segment correction
 * for each arc. Point containment is tested by winding angles over the facet polyline. Cone loops
 * are mapped into unwrapped parameter space. Every query except GetLoopFacets reads the parent
 * face's surface, so ParentFace must be set before calling them.
 */
namespace TALLENEX.Shared.SolidModel {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TALLENEX.Shared.Geometry;
    using TALLENEX.Shared.Utility;

    [Serializable]
    public class Loop {
        private Face mParentFace;
        private List<Coedge> mCoedgeList = new List<Coedge>();

        public Loop() { }

        /// <summary>
        /// Each coedge passed here is re-pointed at this loop. The single-coedge AddCoedge overload
        /// and the CoedgeList setter leave each coedge's parent loop as it is.
        /// </summary>
        public Loop(params Coedge[] coedgeArray) {
            this.mCoedgeList.AddRange(coedgeArray);
            this.mCoedgeList.ForEach(coedge => coedge.ParentLoop = this);
        }

        public Face ParentFace {
            get {
                return this.mParentFace;
            }
            internal set {
                this.mParentFace = value;
            }
        }

        public List<Coedge> CoedgeList {
            get {
                return this.mCoedgeList;
            }
            set {
                this.mCoedgeList = value;
            }
        }

        public Coedge AddCoedge(Edge edge, Coedge.Direction direction) {
            Coedge coedge = new Coedge(this, edge, direction);
            this.mCoedgeList.Add(coedge);
            return coedge;
        }

        public void AddCoedge(Coedge coedge) {
            this.mCoedgeList.Add(coedge);
        }

        /// <summary>
        /// The index must lie in 0..Count, as List.Insert requires; the new coedge is parented to
        /// this loop.
        /// </summary>
        public Coedge InsertCoedge(int index, Edge edge, Coedge.Direction direction) {
            Coedge coedge = new Coedge(this, edge, direction);
            this.mCoedgeList.Insert(index, coedge);
            return coedge;
        }

        public void CompactMemoryUsage() {
            this.mCoedgeList.TrimExcess();
            // A vertex shared by two coedges is reached once as an end and once as a start, so it
            // may be compacted more than once.
            this.mCoedgeList.ForEach(x => x.StartVertex.CompactMemoryUsage());
            this.mCoedgeList.ForEach(x => x.EndVertex.CompactMemoryUsage());
        }

        public double GetArea() {
            if (this.mParentFace != null && this.mParentFace.Surface is Plane) {
                Double area = 0.0;
                Plane p = (Plane)this.mParentFace.Surface;
                // Rotating the plane normal onto Z turns the loop into an XY polygon, so a 2D
                // shoelace formula applies.
                Quaternion rotation = p.Normal.GetRotationTo(Vector3.ZAxis);
                foreach (Coedge coedge in this.mCoedgeList) {
                    Vector3 pos1 = coedge.StartVertex.Position;
                    Vector3 pos2 = coedge.EndVertex.Position;
                    pos1 = rotation * pos1;
                    pos2 = rotation * pos2;

                    // Shoelace term for the straight chord. For a counterclockwise unit square
                    // (0,0),(1,0),(1,1),(0,1), the terms are 0, 0.5, 0.5 and 0, giving an area of
                    // 1.
                    area += ((pos1.X * pos2.Y) - (pos2.X * pos1.Y)) / 2;

                    if (coedge.Edge != null && coedge.Edge.Curve is Arc) {
                        // Need to add additional area for arcs in the loop.
                        bool isClockwise = true;
                        Arc arc = (Arc)coedge.Edge.Curve;
                        Vector3 symmPoint = rotation * arc.Centre;

                        Vector3 v1 = pos1 - symmPoint;
                        Vector3 v2 = pos2 - symmPoint;
                        Double theta1 = Math.Atan2(v1.Y, v1.X);
                        Double theta2 = Math.Atan2(v2.Y, v2.X);
                        // This is the sweep from start to end about the arc centre; its sign and
                        // range are fixed below from the arc normal and the coedge orientation.
                        Double deltaTheta = theta2 - theta1;

                        if (p.Normal % arc.Normal < 0) {
                            isClockwise = !isClockwise;
                        }
                        if (coedge.Orientation == Coedge.Direction.Reversed) {
                            isClockwise = !isClockwise;
                        }
                        // When the flag stays set, the sweep is forced positive, with 2π added if
                        // it is below the tolerance; otherwise it is forced negative. A full
                        // circle whose start and end points coincide gives a sweep of 0, which
                        // becomes 2π.
                        if (isClockwise && deltaTheta < Intersect.AngularTolerance) {
                            deltaTheta += 2 * Math.PI;
                        } else if (!isClockwise && deltaTheta > -Intersect.AngularTolerance) {
                            deltaTheta -= 2 * Math.PI;
                        }

                        Double circleArea = Math.PI * arc.Radius * arc.Radius;
                        Double sectorArea = circleArea * deltaTheta / (2 * Math.PI);
                        Double halfTheta = deltaTheta / 2;
                        Double x = arc.Radius * Math.Cos(halfTheta);
                        Double y = arc.Radius * Math.Sin(halfTheta);
                        Double triangleArea = x * y;
                        // This is the area between the chord and the arc: sector minus the
                        // triangle r²·cos(Δ/2)·sin(Δ/2). For a quarter arc with r = 1, the sector
                        // is 0.785, the triangle is 0.5 and the segment is 0.285. For a full
                        // circle, the triangle is 0 and the chord term is 0, so the area is πr².
                        Double segmentArea = sectorArea - triangleArea;
                        area += segmentArea;
                    }
                }
                return area;
            } else {
                // Non-planar faces and loops without a parent face report zero area.
                return 0.0;
            }
        }

        public Face.PointOnFaceState IsInLoop(Vector3 point, double tolerance) {
            Face.PointOnFaceState state = Face.PointOnFaceState.NotOnFace;
            if (this.mParentFace.Surface is Plane) {
                Plane plane = this.mParentFace.Surface as Plane;
                // This is the signed distance of the point from the plane. Points within tolerance
                // are projected onto it before the winding test, and any other point stays
                // NotOnFace.
                Double distance = point % plane.Normal + plane.Distance;
                if (Math.Abs(distance) < tolerance) {
                    point -= distance * plane.Normal;
                    Double totalAngle = 0.0;
                    List<Vector3> facetList = this.GetLoopFacets();
                    for (int i = 0; i < facetList.Count; i++) {
                        // j is the previous facet index, wrapping so that i = 0 pairs with the
                        // last facet point.
                        int j = (i - 1) >= 0 ? (i - 1) : facetList.Count - 1;
                        Vector3 pos1 = facetList[i];
                        Vector3 pos2 = facetList[j];
                        double angle = (pos2 - point).AngleWithVector(pos1 - point, plane.Normal);
                        totalAngle += angle;
                        // An angle of about 180 means the point lies between the two consecutive
                        // facet points, so it is on the boundary and the loop stops early.
                        if (Math.Abs(angle - 180) < 0.001) {
                            state = Face.PointOnFaceState.OnBoundary;
                            break;
                        }
                    }
                    // The summed signed angles are about ±360 for a point inside and about 0 for
                    // one outside, so any non-zero total counts as inside.
                    if (state == Face.PointOnFaceState.NotOnFace && Math.Abs(totalAngle) > 0.001) {
                        state = Face.PointOnFaceState.OnFace;
                    }
                }
            }
            return state;
        }

        public List<Vector2> GetSurfaceLoop() {
            List<Vector2> list = new List<Vector2>();
            // Only cone surfaces produce a parameter loop; any other surface yields an empty list.
            // Coedge.Edge must be non-null here, because its curve is read.
            if (this.mParentFace.Surface is Cone) {
                Cone cone = this.mParentFace.Surface as Cone;

                foreach (Coedge coedge in this.mCoedgeList) {
                    Vector2 pos1 = cone.NearParameters(coedge.StartVertex.Position);
                    Vector2 pos2 = cone.NearParameters(coedge.EndVertex.Position);

                    if (coedge.Edge.Curve is Arc) {
                        Arc arc = coedge.Edge.Curve as Arc;
                        double normalAxisDot = arc.Normal % cone.Axis;
                        // An arc advances the angular parameter upward when its normal agrees with
                        // the cone axis on a forward coedge, or disagrees on a reversed one.
                        bool isPositiveAngle = (normalAxisDot > 0) == (coedge.Orientation == Coedge.Direction.Forward);

                        // Adjust second parameter for this edge.
                        if (isPositiveAngle) {
                            // The end angle is unwrapped past the start in the direction of
                            // travel. For example, going upward from 5.5 to 0.5 makes the end 0.5
                            // + 2π ≈ 6.78.
                            if (pos2.X <= pos1.X) {
                                pos2.X += 2 * Math.PI;
                            }
                        } else {
                            if (pos2.X >= pos1.X) {
                                pos2.X -= 2 * Math.PI;
                            }
                        }
                    }

                    // Adjust for this and/or all previous edges.
                    if (list.Count > 0 && pos1.X != list.Last().X) {
                        pos2 += list.Last() - pos1;
                    }

                    // Only end points are stored; in a closed loop the final end stands in for the
                    // first start.
                    list.Add(pos2);
                }
            }
            return list;
        }

        public List<Vector3> GetLoopFacets() {
            List<Vector3> retval = new List<Vector3>();
            foreach (Coedge coedge in this.mCoedgeList) {
                retval.AddRange(coedge.GetPiecewiseLinearCurve());
                // Each coedge's polyline ends at the next coedge's start, so its last point is
                // dropped and, in a closed loop, every shared point appears once.
                retval.RemoveAt(retval.Count - 1);
            }
            return retval;
        }
    }
}
