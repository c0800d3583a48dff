/*
 * Computes intersections between the model's lines, arcs, planes and cones. Cases that are coded
 * return points or curves, and the rest throw NotImplementedException. SurfaceSurface dispatches
 * on runtime surface types to PlanePlane, PlaneCone and ConeCone; PlaneCone reuses LinePlane and
 * ConeCone reuses PointOnLine. The formulas use % as the dot product and * between two vectors as
 * the cross product, and take a plane as the points p with Normal % p + Distance = 0. They expect
 * unit-length directions and axes, and the static tolerances decide parallelism, tangency and
 * coincidence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.SolidModel
{
    using Geometry;

    /// <summary>
    /// Class for calculating intersection.
    /// </summary>
    public static class Intersect
    {
        /// <summary>
        /// Angular tolerance. 
        /// </summary>
        public static readonly double AngularTolerance = 0.000001;
        /// <summary>
        /// Distance tolerance.
        /// </summary>
        public static readonly double DistanceTolerance = 0.001;
        /// <summary>
        /// Tiny tolerance. Used instead of zero to prevent divisions by zero.
        /// </summary>
        public static readonly double TinyTolerance = 1E-20;
        #region internal

        /// <summary>
        /// Solves Normal % (Position + d·Direction) + Distance = 0 for d, and returns null when the
        /// line is within AngularTolerance of parallel to the plane. Example: plane z = 5 (Normal
        /// (0,0,1), Distance -5) and a line from the origin along z give dot 1, d = 5 and the point
        /// (0,0,5).
        /// </summary>
        internal static Vector3? LinePlane(Line line, Plane pln)
        {
            double dot = pln.Normal % line.Direction;

            if (Math.Abs(dot) > Intersect.AngularTolerance)
            {
                double d = -(pln.Distance + (pln.Normal % line.Position)) / dot;
                return line.Position + d * line.Direction;
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the runtime types of both surfaces. Cone with Plane is passed to PlaneCone
        /// with the plane first, so order does not matter for the mixed pair. Parallel planes give
        /// an empty array rather than null, and any surface other than Plane or Cone throws
        /// NotImplementedException.
        /// </summary>
        internal static Curve[] SurfaceSurface(Surface srf1, Surface srf2)
        {
            if (srf1 is Plane)
            {
                Plane pln = srf1 as Plane;

                if (srf2 is Plane)
                {
                    Plane pln2 = srf2 as Plane;
                    Line line = PlanePlane(pln, pln2);
                    if (line == null) return new Curve[0];
                    else return new Curve[] { line };
                }
                else if (srf2 is Cone)
                {
                    Cone cone = srf2 as Cone;
                    return PlaneCone(pln, cone);
                }
                throw new NotImplementedException();
            }
            else if (srf1 is Cone)
            {
                Cone cone1 = srf1 as Cone;

                if (srf2 is Plane)
                {
                    Plane pln = srf2 as Plane;
                    return PlaneCone(pln, cone1);
                }
                else if (srf2 is Cone)
                {
                    Cone cone2 = srf2 as Cone;
                    return ConeCone(cone1, cone2);
                }
                throw new NotImplementedException();
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// The line direction is the normalized cross product of the normals; a squared length of
        /// at most 1E-10 means the planes are parallel, and null is returned.
        /// </summary>
        internal static Line PlanePlane(Plane pln1, Plane pln2)
        {
            Vector3 intDir = pln1.Normal * pln2.Normal;
            if (intDir.LengthSquared() > 1E-10)
            {
                intDir = intDir.GetNormalizedCopy();
            }
            else
            {
                return null;
            }

            // k picks the largest component of the direction. Fixing that coordinate of the point
            // at zero leaves a 2x2 system in the other two coordinates. Its determinant den equals
            // that component of the unnormalized cross product, so it is the one furthest from
            // zero.
            int k = 0;
            if (Math.Abs(intDir[1]) > Math.Abs(intDir[k]))
            {
                k = 1;
            }
            if (Math.Abs(intDir[2]) > Math.Abs(intDir[k]))
            {
                k = 2;
            }

            Vector3 intPos = new Vector3(0.0, 0.0, 0.0);

            double den;
            // Cramer's rule for the two remaining coordinates. Example: z = 0 (Normal (0,0,1),
            // Distance 0) with x = 2 (Normal (1,0,0), Distance -2) gives direction (0,1,0) and k =
            // 1. Then den = 1, intPos[0] = (0·0 + 2·1)/1 = 2 and intPos[2] = 0, which is the line
            // through (2,0,0) along y.
            switch (k)
            {
                case 0:
                    den = pln1.Normal[1] * pln2.Normal[2] - pln2.Normal[1] * pln1.Normal[2];

                    intPos[1] = (pln2.Distance * pln1.Normal[2] - pln1.Distance * pln2.Normal[2]) / den;
                    intPos[2] = (pln1.Distance * pln2.Normal[1] - pln2.Distance * pln1.Normal[1]) / den;

                    break;
                case 1:

                    den = pln1.Normal[2] * pln2.Normal[0] - pln2.Normal[2] * pln1.Normal[0];

                    intPos[0] = (pln1.Distance * pln2.Normal[2] - pln2.Distance * pln1.Normal[2]) / den;
                    intPos[2] = (pln2.Distance * pln1.Normal[0] - pln1.Distance * pln2.Normal[0]) / den;
                    break;

                case 2:

                    den = pln1.Normal[0] * pln2.Normal[1] - pln2.Normal[0] * pln1.Normal[1];

                    intPos[0] = (pln2.Distance * pln1.Normal[1] - pln1.Distance * pln2.Normal[1]) / den;
                    intPos[1] = (pln1.Distance * pln2.Normal[0] - pln2.Distance * pln1.Normal[0]) / den;

                    break;
            }
            return new Line(intPos, intDir);
        }

        /// <summary>
        /// Handles two layouts: a plane perpendicular to the cone axis, which cuts one circle, and
        /// a plane parallel to a cylinder's axis, which can touch it along one line. Every other
        /// layout throws NotImplementedException, including a parallel plane that cuts a cylinder
        /// along two lines.
        /// </summary>
        internal static Curve[] PlaneCone(Plane pln, Cone cone)
        {
            // Look for orthogonal plane-cone intersection
            double orth = pln.Normal % cone.Axis;
            if (Math.Abs(orth) > 1 - Intersect.AngularTolerance)
            {
                // With orth above 1 - AngularTolerance, LinePlane sees the same non-zero dot and
                // returns a point, which is the circle's centre. height is the distance along the
                // generating line, the axial offset divided by SinAngle. The radius grows by
                // height times CosAngle, so for a cylinder (CosAngle about zero) it stays Radius.
                Line line = new Line(cone.Centre, cone.Axis);

                Vector3? point = LinePlane(line, pln);
                if (point != null)
                {
                    double height = (((Vector3)point - cone.Centre) % cone.Axis) / cone.SinAngle;
                    double radius = cone.Radius + height * cone.CosAngle;
                    // A plane through the apex, or past it where the formula gives a negative
                    // radius, yields an empty array.
                    if (radius > Intersect.DistanceTolerance)
                    {
                        Arc arc = new Arc((Vector3)point, pln.Normal, radius);
                        return new Curve[] { arc };
                    }
                    else
                    {
                        return new Curve[0];
                    }
                }
            }
            // Look for cone and parallel plane intersection
            else if (Math.Abs(orth) < Intersect.AngularTolerance && Math.Abs(cone.CosAngle) < Intersect.AngularTolerance)
            {
                // Determine intersection of circle with plane
                // Solution: http://trans4mind.com/personal_development/mathematics/analyticGeometry/cosecPythagoreanTheorem.htm
                // Expand normal vector in terms of cone axis and reference direction
                Vector3 u1 = cone.RefDirection;
                // Points of the cylinder's base circle are Centre + Radius(cos θ u1 + sin θ u2),
                // so their signed plane value is nc + n1 cos θ + n2 sin θ. Because the plane is
                // parallel to the axis, this circle decides for the whole cylinder. The value can
                // reach zero only when n1² + n2² ≥ nc², so radSq near zero means tangency and a
                // negative radSq means the plane misses.
                Vector3 u2 = (cone.Axis * u1).GetNormalizedCopy();
                double nc = cone.Centre % pln.Normal + pln.Distance;
                double n1 = cone.Radius * u1 % pln.Normal;
                double n2 = cone.Radius * u2 % pln.Normal;
                double radSq = n1 * n1 + n2 * n2 - nc * nc;

                // Intersection detected
                if (Math.Abs(radSq) < 0.01)
                {
                    double cosP, sinP;
                    cosP = -(nc * n2 / (n1 * n1 + n2 * n2));
                    sinP = -(nc * n1 / (n1 * n1 + n2 * n2));
                    // Atan2 receives cosP as its y argument and sinP as x, so cos θ and sin θ are
                    // proportional to -nc·n1 and -nc·n2. That direction gives n1 cos θ + n2 sin θ
                    // = -nc at tangency, and the touching line runs along the axis through that
                    // circle point.
                    double theta = Math.Atan2(cosP, sinP);
                    Vector3 point = cone.Centre + cone.Radius * (Math.Cos(theta) * u1 + Math.Sin(theta) * u2);

                    Line line = new Line(point, cone.Axis);
                    return new Curve[] { line };
                }

                // No intersection
                else if (!(radSq > Intersect.AngularTolerance))
                {
                    // Reached for radSq at or below -0.01 once the tangency band has been taken;
                    // radSq of 0.01 or more falls through to the exception.
                    return new Curve[0];
                }
            }

            throw new NotImplementedException("Plane Cone intersection not fully implemented");

        }

        /// <summary>
        /// Only coaxial cones are handled: the axes must be parallel within AngularTolerance and
        /// each Centre must lie within DistanceTolerance of the other's axis line. Any other pair
        /// throws NotImplementedException.
        /// </summary>
        internal static Curve[] ConeCone(Cone cone1, Cone cone2)
        {
            // Look for orthogonal cone-cone intersection
            double orth = cone1.Axis % cone2.Axis;
            bool axisOnAxis = PointOnLine(cone1.Centre, new Line(cone2.Centre, cone2.Axis)) && PointOnLine(cone2.Centre, new Line(cone1.Centre, cone1.Axis));
            if (Math.Abs(orth) > 1 - Intersect.AngularTolerance && axisOnAxis)
            {
                // Solves for the slant height h1 on cone1 at which its radius equals cone2's
                // radius at the same axial position. The relation is linear in h1, and orth (±1)
                // accounts for opposite axes. A den near zero means both radii change at the same
                // rate, as with two cylinders, and gives an empty array.
                double den = (orth * cone1.CosAngle) * cone2.SinAngle - cone1.SinAngle * cone2.CosAngle;
                if (Math.Abs(den) > Intersect.AngularTolerance)
                {
                    double h1 = ((cone1.Centre - cone2.Centre) % cone1.Axis * cone2.CosAngle
                              + orth * ((cone2.Radius - cone1.Radius) * cone2.SinAngle)) / den;
                    Vector3 centre = cone1.Centre + h1 * cone1.SinAngle * cone1.Axis;
                    double radius = cone1.Radius + h1 * cone1.CosAngle;
                    Arc arc = new Arc(centre, cone1.Axis, radius);
                    return new Curve[] { arc };
                }
                else
                {
                    return new Curve[0];
                }
            }
            throw new NotImplementedException("Cone Cone intersection not fully implemented");
        }

        /// <summary>
        /// Projects pnt onto the line and compares the squared gap with DistanceTolerance squared,
        /// so points within 0.001 pass. t gives the foot of the perpendicular only when Direction
        /// has unit length.
        /// </summary>
        internal static bool PointOnLine(Vector3 pnt, Line line)
        {
            double t = (pnt - line.Position) % line.Direction;
            Vector3 closest = line.Position + t * line.Direction;
            Vector3 vec = closest - pnt;
            return vec % vec < DistanceTolerance * DistanceTolerance;
        }

        /// <summary>
        /// Triple-product formula for three planes Normal % p + Distance = 0. den is the scalar
        /// triple product of the normals; a size of at most 1E-10 means two normals are parallel or
        /// all three lie in one plane, and null is returned. Example: x = 1, y = 2, z = 3 (axis
        /// normals, Distances -1, -2, -3) give den 1 and the point (1,2,3).
        /// </summary>
        internal static Vector3? PlanePlanePlane(Plane pln1, Plane pln2, Plane pln3)
        {
            double den = pln1.Normal % (pln2.Normal * pln3.Normal);

            if (Math.Abs(den) > 1E-10)
            {
                return -(pln1.Distance * (pln2.Normal * pln3.Normal)
                       + pln2.Distance * (pln3.Normal * pln1.Normal)
                       + pln3.Distance * (pln1.Normal * pln2.Normal)) / den;
            }

            return null;
        }

        /// <summary>
        /// Finds the parameters d1 and d2 of the closest points by making the gap vector
        /// perpendicular to both directions; det = 1 - dot² assumes unit directions. Parallel
        /// lines, and skew lines whose closest points are 0.001 or more apart, return null.
        /// Otherwise the midpoint of the two closest points is returned.
        /// </summary>
        internal static Vector3? LineLine(Line line1, Line line2)
        {
            double dot = line1.Direction % line2.Direction;
            if (Math.Abs(dot) < 1 - Intersect.AngularTolerance)
            {
                Vector3 posDiff = line1.Position - line2.Position;
                double dot1 = line1.Direction % posDiff;
                double dot2 = line2.Direction % posDiff;
                double det = 1 - dot * dot;

                double d1 = (-dot1 + dot2 * dot) / det;
                double d2 = (dot2 - dot1 * dot) / det;

                Vector3 point1 = line1.Position + d1 * line1.Direction;
                Vector3 point2 = line2.Position + d2 * line2.Direction;
                Vector3 connect = point2 - point1;
                if (connect % connect < Intersect.DistanceTolerance * Intersect.DistanceTolerance)
                {
                    return 0.5 * (point1 + point2);
                }
            }
            return null;
        }

        /// <summary>
        /// Intersects an infinite line with the cone and returns null when nothing is found,
        /// including a line parallel to a cylinder's axis. Both branches solve aa t² + bb t + cc =
        /// 0 in the line parameter. A discriminant within DistanceTolerance squared of zero counts
        /// as tangency and yields one point; a positive one yields two points, with the + root
        /// first.
        /// </summary>
        public static Vector3[] LineCone(Line line, Cone cone)
        {
            // Cone is cylinder
            if (Math.Abs(cone.CosAngle) < Intersect.AngularTolerance)
            {
                if (Math.Abs(line.Direction % cone.Axis) < 1 - Intersect.AngularTolerance)
                {
                    // Quadratic equation
                    Vector3 diffPos = line.Position - cone.Centre;
                    // With w = Position - Centre, the squared distance of Position + t·Direction
                    // from the axis is |w + tD|² minus the square of its axial part; setting it
                    // equal to Radius² gives aa, bb and cc.
                    double dot = cone.Axis % line.Direction;
                    double dot2 = diffPos % cone.Axis;
                    double aa = 1 - dot * dot;
                    double bb = 2 * (diffPos % line.Direction - dot * dot2);
                    double cc = diffPos % diffPos - cone.Radius * cone.Radius - dot2 * dot2; ;
                    double det2 = bb * bb - 4 * aa * cc;
                    if (Math.Abs(det2) < DistanceTolerance * DistanceTolerance)
                    {
                        Vector3[] intersect1 = new Vector3[1];
                        double dist = -bb / (2 * aa);
                        intersect1[0] = line.Position + dist * line.Direction;
                        return intersect1;
                    }
                    else if (det2 > 0)
                    {
                        Vector3[] intersect2 = new Vector3[2];
                        double det = Math.Sqrt(det2);
                        double dist = (-bb + det) / (2 * aa);
                        intersect2[0] = line.Position + dist * line.Direction;
                        dist = (-bb - det) / (2 * aa);
                        intersect2[1] = line.Position + dist * line.Direction;
                        return intersect2;
                    }
                }
            }

            // Cone
            else
            {
                // //http://www.geometrictools.com/Documentation/IntersectionLineCone.pdf

                Vector3 yy = cone.Centre - cone.Radius * cone.SinAngle / cone.CosAngle * cone.Axis;
                // yy is the apex, where Radius + h·CosAngle reaches zero at slant h =
                // -Radius/CosAngle, an axial offset of -Radius·SinAngle/CosAngle.
                Vector3 nn = line.Position - yy;

                double dot = cone.Axis % line.Direction;
                double dot2 = nn % cone.Axis;

                // A point X relative to the apex lies on the cone when (Axis % X)² =
                // SinAngle²·|X|². Substituting X = nn + t·Direction gives the quadratic, which
                // describes the full double cone through the apex.
                double gg = cone.SinAngle;
                gg *= gg;
                double aa = gg - dot * dot;
                double bb = 2 * (gg * nn % line.Direction - dot * dot2);
                double cc = gg * nn % nn - dot2 * dot2;
                double det2 = bb * bb - 4 * aa * cc;
                if (Math.Abs(det2) < DistanceTolerance * DistanceTolerance)
                {
                    Vector3[] intersect1 = new Vector3[1];
                    double dist = -bb / (2 * aa);
                    intersect1[0] = line.Position + dist * line.Direction;
                    return intersect1;
                }
                else if (det2 > 0)
                {
                    Vector3[] intersect2 = new Vector3[2];
                    double det = Math.Sqrt(det2);
                    double dist = (-bb + det) / (2 * aa);
                    intersect2[0] = line.Position + dist * line.Direction;
                    dist = (-bb - det) / (2 * aa);
                    intersect2[1] = line.Position + dist * line.Direction;
                    return intersect2;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds where a full circle meets the cone by sampling and root refinement rather than a
        /// closed form. Distance.PointToSurface must give a signed distance, since sign changes
        /// between samples mark crossings. The early rejection tests run only for cylinders, and
        /// null rather than an empty array means no intersection.
        /// </summary>
        public static Vector3[] ArcCone(Arc arc, Cone cone)
        {
            // Perform quick test to see if either:
            // - cone is parallel to arc: measure distance between parallel cone surfaces
            // - radius is same: measure distance between radial surfaces
            if (Math.Abs(cone.CosAngle) < Intersect.AngularTolerance)
            {
                // dot2 is the squared distance of the arc centre from the cylinder axis, taken
                // across the axis.
                Vector3 diff = arc.Centre - cone.Centre;
                double dot = diff % cone.Axis;
                double dot2 = diff.LengthSquared() - dot * dot;

                // too far one side, no intersection
                if (dot2 > Math.Pow(cone.Radius + arc.Radius, 2))
                {
                    return null;
                }

                // arc can't reach, no intersection
                if (cone.Radius > arc.Radius + Math.Sqrt(dot2))
                {
                    return null;
                }

                // cone can't reach, no intersection
                if (Math.Abs(arc.Normal % cone.Axis) > 1 - Intersect.AngularTolerance && arc.Radius > cone.Radius + Math.Sqrt(dot2))
                {
                    return null;
                }
            }

            List<double> pars = new List<double>();
            List<double> dists = new List<double>();

            double minDist = double.MaxValue;
            double maxDist = double.MinValue;

            // 13 samples at 30° steps cover θ = 0 to 2π inclusive, so the first and last sample
            // are the same circle point. If every sample lies beyond DistanceTolerance on the same
            // side, null is returned.
            int num = 12;

            // Sample points along arc
            for (int i = 0; i <= num; i++)
            {
                double theta = 2 * Math.PI * i / num;
                Vector3 point = arc.EvaluatePosition(theta);
                double dist = Distance.PointToSurface(point, cone);
                pars.Add(theta);
                dists.Add(dist);
                minDist = Math.Min(dist, minDist);
                maxDist = Math.Max(dist, maxDist);
            }

            if (minDist > Intersect.DistanceTolerance || maxDist < -Intersect.DistanceTolerance)
            {
                return null;
            }

            List<Vector3> list = new List<Vector3>();

            // A sample on the surface is recorded directly. Otherwise the next sample j is
            // checked, and when j is itself on the surface it is recorded on its own turn.
            // Bracketing therefore happens only between two off-surface samples of opposite sign;
            // for i = 12, j wraps to 0.
            for (int i = 0; i <= num; i++)
            {
                // Sign change
                if (Math.Abs(dists[i]) < Intersect.DistanceTolerance)
                {
                    Vector3 point = arc.EvaluatePosition(pars[i]);
                    list.Add(point);
                }
                else
                {
                    int j = (i + 1) % (num + 1);
                    if (Math.Abs(dists[j]) > Intersect.DistanceTolerance)
                    {
                        if (dists[i] * dists[j] < 0)
                        {
                            double par1 = pars[i];
                            double par2 = pars[j];

                            double dist1 = dists[i];
                            double dist2 = dists[i + 1];

                            int count = 0;
                            double distance = double.MaxValue;
                            Vector3 pnt = Vector3.Zero;
                            do
                            {
                                // Regula falsi: par is where the straight line through (par1,
                                // dist1) and (par2, dist2) crosses zero, and the bracket end with
                                // the same sign as the new value is replaced. Example: par1 = 0,
                                // dist1 = -1, par2 = π/6, dist2 = 1 give par = π/12.
                                double par = (dist2 * par1 - dist1 * par2) / (dist2 - dist1);
                                pnt = arc.EvaluatePosition(par);
                                double value = Distance.PointToSurface(pnt, cone);
                                distance = value;

                                if (Math.Sign(value) == Math.Sign(dist1))
                                {
                                    dist1 = value;
                                    par1 = par;
                                }
                                else
                                {
                                    dist2 = value;
                                    par2 = par;
                                }
                                count++;
                            }
                            while (Math.Abs(distance) > Intersect.DistanceTolerance && count < 20);
                            // The loop stops once |distance| is within DistanceTolerance or after
                            // 20 evaluations, and the point is kept only when count ended below
                            // 20.
                            if (count < 20) list.Add(pnt);
                        }
                    }
                }
            }

            if (list.Count > 0) return list.ToArray();

            return null;
        }
        #endregion
    }
}
