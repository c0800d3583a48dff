/*
 * Writes a Point3D's X, Y and Z under prefix-qualified keys, so one SerializationInfo can hold
 * several points.
 */
using devDept.Geometry;
using System.Runtime.Serialization;

namespace Insight.Maths
{
    static class Point3DExtensions
    {
        internal static void Serialize(this Point3D p, SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "X", p.X);
            info.AddValue(prefix + "Y", p.Y);
            info.AddValue(prefix + "Z", p.Z);
        }
    }
}
