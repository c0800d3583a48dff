/*
 * A Vector3D that carries a length unit and a number of display decimals, in the same way
 * LengthPoint3D does for points. Components stay in the standard unit. DisplayX, DisplayY and
 * DisplayZ convert and round them, and their setters convert back. DisplayString and DisplayLength
 * build text with the unit name using the Render helpers. Subtract turns the difference of two
 * LengthPoint3D into a vector in the first point's unit.
 */
using System;

using devDept.Eyeshot;
using devDept.Geometry;

using Insight.Common;
using Insight.Common.Units;

namespace Insight.Maths
{
    [Serializable]
    public class LengthVector3D : Vector3D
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
        /// The getter rounds to DisplayAccuracy decimals; the setter stores the exact conversion
        /// back to the standard unit.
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

        public virtual string DisplayString
        {
            get
            {
                // The components are rounded to DisplayAccuracy first. The LengthPoint3D helper
                // then formats them with its default of 2 decimals.
                return LengthPoint3D.RenderStringWithUnits(DisplayX, DisplayY, DisplayZ, Unit);
            }
        }

        public string DisplayLength
        {
            get
            {
                // Length is the magnitude in the standard unit. It is converted, rounded to
                // DisplayAccuracy and then formatted with 2 decimals.
                return RenderDoubleStringWithUnits(Math.Round(Units.ConvertFromStandard(Length, Unit), DisplayAccuracy), Unit);
            }
        }

        internal LengthVector3D() : this(0.0, 0.0, 0.0) { }

        /// <summary>
        /// Falls back to meters when no project is open or it has no settings.
        /// </summary>
        internal LengthVector3D(double x, double y, double z) : this(x, y, z, Project.Current?.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit) { }

        //copy ctor
        internal LengthVector3D(LengthVector3D another) : this(another.X, another.Y, another.Z, another.Unit) { }

        internal LengthVector3D(Vector3D v, LengthUnit unit) : this(v.X, v.Y, v.Z, unit) { }

        internal LengthVector3D(Vector3D v, LengthUnit unit, int dp) : this(v.X, v.Y, v.Z, unit, dp) { }

        internal LengthVector3D(double x, double y, double z, LengthUnit unit, int displayAccuracy = 2) : base(x, y, z)
        {
            this.unit = unit;
            DisplayAccuracy = displayAccuracy;
        }

        public override string ToString()
        {
            return RenderStringWithUnits(DisplayXExact, DisplayYExact, DisplayZExact, Unit, DisplayAccuracy);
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

        internal static LengthVector3D Subtract(LengthPoint3D p0, LengthPoint3D p1)
        {
            // Computes p0 - p1 and keeps p0's unit. For example, (3,4,0) - (1,1,0) gives (2,3,0).
            return new LengthVector3D(Vector3D.Subtract(p0, p1), p0.Unit);
        }
    }
}
