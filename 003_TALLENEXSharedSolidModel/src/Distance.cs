/*
 * Computes distances between points, curves and surfaces by projecting the point onto the target
 * with its NearParameter(s) and EvaluatePosition methods. LineToLine also calls PointToCurve, both
 * for the parallel case and for extra candidate distances.
 */
using System;


using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    public static class Distance
    {
        public static double PointToCurve(Vector3 point, Curve curve)
        {
            var parameter = curve.NearParameter(point);
            var projection = curve.EvaluatePosition(parameter);
            return (projection - point).Length();
        }

        public static double PointToSurface(Vector3 point, Surface surface)
        {
            var parameters = surface.NearParameters(point);
            var projection = surface.EvaluatePosition(parameters);
            var normal = surface.EvaluateNormal(parameters);
            // The result is not passed through Math.Abs, so it keeps a sign set by the surface
            // normal at the projected point.
            return (point - projection) % normal;
        }

        public static double LineToLine(Line line1, Line line2)
        {
            double result = 0;
            double lineParallelness = (line1.Direction % line2.Direction);
            double sinSquared = 1 - lineParallelness * lineParallelness;
            // Below the tolerance the lines count as parallel, where the closest-point formulas
            // would divide by almost zero.
            if (sinSquared > Intersect.TinyTolerance)
            {
                var diff = line1.Position - line2.Position;
                var a = diff % line1.Direction;
                var b = diff % line2.Direction;
                // Example: line1 through the origin along x, line2 through (0,0,1) along y:
                // parallelness 0, sinSquared 1, a = b = 0, so t = tt = 0 and the result is 1.
                var t = (lineParallelness * b - a) / sinSquared;
                var tt = (b - lineParallelness * a) / sinSquared;
                var projection1 = line1.EvaluatePosition(t);
                var projection2 = line2.EvaluatePosition(tt);
                result = (projection1 - projection2).Length();
                var l1l2 = PointToCurve(line1.Position, line2);
                var l2l1 = PointToCurve(line2.Position, line1);
                result = Math.Min(l1l2, result);
                result = Math.Min(l2l1, result);
            }
            else
            {
                var l1l2 = PointToCurve(line1.Position, line2);
                var l2l1 = PointToCurve(line2.Position, line1);
                result = Math.Min(l1l2, l2l1);
            }
            return result;
        }
    }
}
