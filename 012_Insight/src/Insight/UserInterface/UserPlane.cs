/*
 * Named plane paired with a display string of its coordinates; the constructor stores a clone
 * rather than the caller's plane instance.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace Insight.UserInterface
{
    public class UserPlane
    {
        public string Name { get; set; }
        public string CoordinateString { get; set; }
        internal Plane Plane { get; set; }

        internal UserPlane(Plane plane, string name, string coordinateString)
        {
            Plane = plane.Clone() as Plane;
            Name = name;
            CoordinateString = coordinateString;
        }
    }

}
