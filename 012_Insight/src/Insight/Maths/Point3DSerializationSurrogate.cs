/*
 * Lets binary serialization store a Point3D as the three doubles X, Y and Z and rebuild it from
 * them, for types that cannot serialize themselves.
 */
using devDept.Geometry;
using System.Runtime.Serialization;

namespace Insight.Maths
{
    class Point3DSerializationSurrogate : ISerializationSurrogate
    {
        private string xKey = "X";
        private string yKey = "Y";
        private string zKey = "Z";

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            Point3D point = obj as Point3D;
            info.AddValue(xKey, point.X);
            info.AddValue(yKey, point.Y);
            info.AddValue(zKey, point.Z);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // The passed obj is ignored; a new Point3D is built from the three stored doubles and
            // returned in its place.
            return new Point3D(info.GetDouble(xKey), info.GetDouble(yKey), info.GetDouble(zKey));
        }
    }
}
