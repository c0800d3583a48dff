/*
 * Rotation contract using Eyeshot geometry types; update defaults to false when omitted.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.Common.Interfaces
{
    interface IRotate
    {
        void Rotate(double angle, Vector3D axis, Point3D center, bool update = false);
    }
}
