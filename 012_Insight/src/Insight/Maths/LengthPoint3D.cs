/*
 * A Point3D that carries a length unit and a number of decimals for display. X, Y and Z stay in
 * the standard unit. The Display properties convert them to Unit, or to the project default unit,
 * rounding to DisplayAccuracy. The Exact variants skip the rounding. Static Render helpers build
 * the "(x, y, z) [ unit ]" strings that this class and LengthVector3D share. The arithmetic
 * operators work on the raw coordinates and pass the left operand's unit on to the result.
 */
using System;

using devDept.Eyeshot;
using devDept.Geometry;

using Insight.Common;
using Insight.Common.Units;

namespace Insight.Maths
{
    [Serializable]
    public class LengthPoint3D : Point3D
    {
        private LengthUnit unit;

        int displayAccuracy = 2;
        internal int DisplayAccuracy
        {
            get { return displayAccuracy; }
            set { displayAccuracy = value; }
        }

        public LengthUnit Unit
        {
            get { return unit; }
            set
            {
                // X, Y and Z stay; only the shown numbers follow the new unit.
                unit = value;
            }
        }

        /// <summary>
        /// Reading rounds to DisplayAccuracy decimals. Writing converts the given value back to the
        /// standard unit without any rounding.
        /// </summary>
        public double DisplayX
        {
            get { return Math.Round(Units.ConvertFromStandard(X, Unit), DisplayAccuracy); }
            set { X = Units.ConvertToStandard(value, Unit); }
        }

        public double DisplayY
        {
            get { return Math.Round(Units.ConvertFromStandard(Y, Unit), DisplayAccuracy); }
            set { Y = Units.ConvertToStandard(value, Unit); }
        }

        public double DisplayZ
        {
            get { return Math.Round(Units.ConvertFromStandard(Z, Unit), DisplayAccuracy); }
            set { Z = Units.ConvertToStandard(value, Unit); }
        }

        public double DisplayXExact
        {
            get { return Units.ConvertFromStandard(X, Unit); }
        }

        public double DisplayYExact
        {
            get { return Units.ConvertFromStandard(Y, Unit); }
        }

        public double DisplayZExact
        {
            get { return Units.ConvertFromStandard(Z, Unit); }
        }

        /// <summary>
        /// The InDefaultUnit getters read Project.Current.ProjectSettings directly, so they need an
        /// open project that has settings.
        /// </summary>
        public double DisplayXInDefaultUnit
        {
            get { return Math.Round(Units.ConvertFromStandard(X, Project.Current.ProjectSettings.DefaultLengthUnit), DisplayAccuracy); }
        }

        public double DisplayYInDefaultUnit
        {
            get { return Math.Round(Units.ConvertFromStandard(Y, Project.Current.ProjectSettings.DefaultLengthUnit), DisplayAccuracy); }
        }

        public double DisplayZInDefaultUnit
        {
            get { return Math.Round(Units.ConvertFromStandard(Z, Project.Current.ProjectSettings.DefaultLengthUnit), DisplayAccuracy); }
        }

        public virtual string DisplayString
        {
            get
            {
                // These values are unrounded; only the formatting limits them to DisplayAccuracy
                // decimals.
                return RenderString(DisplayXExact, DisplayYExact, DisplayZExact, DisplayAccuracy);
            }
        }

        public virtual string DisplayStringWithUnits
        {
            get
            {
                return DisplayString + " [ " + Units.UnitTypes[Unit] + " ]";
            }
        }

        internal LengthPoint3D() : this(0.0, 0.0, 0.0) { }

        internal LengthPoint3D(Point3D p) : this(p.X, p.Y, p.Z) { }

        internal LengthPoint3D(Point3DLite p) : this(p.X, p.Y, p.Z) { }

        /// <summary>
        /// Falls back to meters when no project is open or it has no settings.
        /// </summary>
        internal LengthPoint3D(double x, double y, double z) : this(x, y, z, Project.Current?.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit) { }

        internal LengthPoint3D(Point3D p, LengthUnit unit) : this(p.X, p.Y, p.Z, unit) { }

        internal LengthPoint3D(Point3D p, LengthUnit unit, int dp=2) : this(p.X, p.Y, p.Z, unit, dp) { }

        //copy ctor
        internal LengthPoint3D(LengthPoint3D another) : this(another.X, another.Y, another.Z, another.Unit) { }

        /// <summary>
        /// Every constructor ends here. The copy constructor and most others leave DisplayAccuracy
        /// at 2 rather than taking it from the source.
        /// </summary>
        internal LengthPoint3D(double x, double y, double z, LengthUnit unit, int displayAccuracy=2) : base(x, y, z)
        {
            this.unit = unit;
            DisplayAccuracy = displayAccuracy;
        }

        public override string ToString()
        {
            return RenderStringWithUnits(DisplayXExact, DisplayYExact, DisplayZExact, Unit, DisplayAccuracy);
        }

        internal double DistanceTo(double x, double y, double z)
        {
            // The distance is measured in the standard unit; Unit plays no part.
            return Math.Sqrt(Utilities.Squared(X - x) + Utilities.Squared(Y - y) + Utilities.Squared(Z - z));
        }

        internal double DistanceTo(Point3DLite p)
        {
            return DistanceTo(p.X, p.Y, p.Z);
        }

        internal double DistanceTo(Point3F p)
        {
            return DistanceTo(p.X, p.Y, p.Z);
        }

        internal static string RenderString(double x, double y, double z, int dp=2)
        {
            return "(" + Utilities.StringFormat(x, dp, true) + ", " + Utilities.StringFormat(y, dp, true) + ", " + Utilities.StringFormat(z, dp, true) + ")";
        }

        internal static string RenderStringWithUnits(double x, double y, double z, LengthUnit unit, int dp=2)
        {
            return RenderString(x, y, z, dp) + " [ " + Units.UnitTypes[unit] + " ]";
        }

        internal static string RenderDoubleStringWithUnits(double d, LengthUnit unit, int dp=2)
        {
            return Utilities.StringFormat(d, dp, true) + " [ " + Units.UnitTypes[unit] + " ]";
        }

        internal bool Valid()
        {
            return !(double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z));
        }

        internal bool HasSameCoordinates(LengthPoint3D other)
        {
            // Compares the raw coordinates exactly and ignores Unit and DisplayAccuracy.
            return other != null && X == other.X && Y == other.Y && Z == other.Z;
        }

        internal double XYDistanceTo(LengthPoint3D other)
        {
            // A null point gives 0. Z is ignored, so (0,0,5) to (3,4,0) gives 5.
            if(other == null) return 0;
            return Math.Sqrt(Utilities.Squared(other.X - X) + Utilities.Squared(other.Y - Y));
        }

        //overloaded operators
        public static LengthPoint3D operator +(LengthPoint3D p, LengthVector3D v)
        {
            // The coordinates of both operands are in the standard unit, so they add directly. The
            // result takes p's unit and a DisplayAccuracy of 2.
            return new LengthPoint3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z, p.Unit);
        }

        public static LengthPoint3D operator +(LengthPoint3D p1, LengthPoint3D p2)
        {
            // Adds the coordinates component by component. For example, (1,2,3) + (4,5,6) gives
            // (5,7,9) in p1's unit.
            return new LengthPoint3D(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z, p1.Unit);
        }

        public static LengthPoint3D operator +(LengthPoint3D p, Vector3D v)
        {
            return new LengthPoint3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z, p.Unit);
        }

        public static LengthPoint3D operator -(LengthPoint3D p, LengthVector3D v)
        {
            return new LengthPoint3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z, p.Unit);
        }

        public static LengthPoint3D operator -(LengthPoint3D p, Vector3D v)
        {
            return new LengthPoint3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z, p.Unit);
        }

        public static LengthPoint3D operator * (LengthPoint3D p1, double v)
        {
            return new LengthPoint3D(v*p1.X, v * p1.Y, v * p1.Z, p1.Unit);
        }

        public static LengthPoint3D operator *(double v, LengthPoint3D p1)
        {
            return (p1 * v);
        }

        public static LengthPoint3D operator +(LengthPoint3D p, double d)
        {
            // Adds d to each coordinate, so (1,2,3) + 1 gives (2,3,4). The result takes the
            // project default unit, not p's unit.
            return new LengthPoint3D(p.X + d, p.Y + d, p.Z + d);
        }

        public static LengthPoint3D operator -(LengthPoint3D p, double d)
        {
            return new LengthPoint3D(p.X - d, p.Y - d, p.Z - d);
        }
    }
}
