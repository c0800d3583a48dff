/*
 * Per-axis scaling about a fixed point; update defaults to false.
 */
namespace Insight.Common.Interfaces
{
    interface IScale
    {
        void Scale(devDept.Geometry.Point3D fixedPoint, double sx, double sy, double sz, bool update = false);
    }
}
