/*
 * Event data that carries a single 3D point.
 */
using System;

using devDept.Geometry;

namespace Insight.UserInterface
{
    public class PointEventArgs : EventArgs
    {
        internal Point3D Point { get; set; }
        internal PointEventArgs(Point3D p) { Point = p; }
    }
}
