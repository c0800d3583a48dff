/*
 * A devDept Vector3D whose X, Y and Z components are kept in the standard unit, plus a display
 * unit and accuracy for showing each component. DisplayX, DisplayY and DisplayZ convert and round
 * each component, and the Exact variants skip the rounding. Unlike the scalar unit types, this
 * class raises no change events. Its Unit setter also rewrites the stored components instead of
 * only changing how they are shown.
 */
using System;
using devDept.Geometry;

namespace Insight.Common.Units
{
    [Serializable]
    public class Velocity : Vector3D
    {
        VelocityUnit unit;

        int displayAccuracy = 2;

        public int DisplayAccuracy
        {
            get
            {
                // Accuracy is based on the converted vector length, so all three components share
                // one accuracy.
                return Utilities.GetCleanAccuracy(Units.ConvertFromStandard(this.Length, this.Unit), displayAccuracy, 6);
            }
            set
            {
                displayAccuracy = value;
            }
        }

        public VelocityUnit Unit
        {
            get { return unit; }
            set
            {
                // Reads each shown component in the old unit, already rounded, and stores it as if
                // it were in the new unit, so the shown numbers stay the same and the stored
                // vector changes. The unit field is set last so the Display reads still use the
                // old unit. Y and Z are read after X changes, so the accuracy for them comes from
                // a length that already includes the new X.
                this.X = Units.ConvertToStandard(this.DisplayX, value);
                this.Y = Units.ConvertToStandard(this.DisplayY, value);
                this.Z = Units.ConvertToStandard(this.DisplayZ, value);
                this.unit = value;
            }
        }

        public double DisplayX
        {
            get { return Math.Round(Units.ConvertFromStandard(this.X, this.Unit), this.DisplayAccuracy); }
            // Input is in the display unit; X keeps the converted standard value.
            set { X = Units.ConvertToStandard(value, this.Unit); }
        }
        public double DisplayY
        {
            get { return Math.Round(Units.ConvertFromStandard(this.Y, this.Unit), this.DisplayAccuracy); }
            set { Y = Units.ConvertToStandard(value, this.Unit); }
        }
        public double DisplayZ
        {
            get { return Math.Round(Units.ConvertFromStandard(this.Z, this.Unit), this.DisplayAccuracy); }
            set { Z = Units.ConvertToStandard(value, this.Unit); }
        }

        /// <summary>
        /// Unrounded components. ToString uses them.
        /// </summary>
        public double DisplayXExact
        {
            get { return Units.ConvertFromStandard(this.X, this.Unit); }
        }
        public double DisplayYExact
        {
            get { return Units.ConvertFromStandard(this.Y, this.Unit); }
        }
        public double DisplayZExact
        {
            get { return Units.ConvertFromStandard(this.Z, this.Unit); }
        }

        internal Velocity()
            : this(0, 0, 0)
        { }
        /// <summary>
        /// Reads Project.Current with no null check, so a current project must exist before this
        /// constructor or the parameterless one is called.
        /// </summary>
        internal Velocity(double x, double y, double z)
            : this(x, y, z, Project.Current.ProjectSettings.DefaultVelocityUnit, 2)
        { }
        internal Velocity(Velocity another)
            : this(another.X, another.Y, another.Z, another.Unit, 2)
        { }
        internal Velocity(Vector3D v, VelocityUnit unit)
            : this(v.X, v.Y, v.Z, unit, 2)
        { }
        /// <summary>
        /// Same as the previous constructor, with dp as the display accuracy.
        /// </summary>
        internal Velocity(Vector3D v, VelocityUnit unit, int dp)
            : this(v.X, v.Y, v.Z, unit, dp)
        { }
        internal Velocity(double x, double y, double z, VelocityUnit unit, int displayAccuracy = 2)
            : base(x, y, z)
        {
            // The base constructor takes the components as standard-unit values. unit only selects
            // the display.
            this.unit = unit;
            this.DisplayAccuracy = displayAccuracy;
        }

        internal static Velocity GetVelocityFromSphericals(double speed, double azimuth, double elevation, VelocityUnit unit)
        {
            double u, v, w;
            // Utilities.sph2cart turns azimuth, elevation and speed into cartesian parts. Speed is
            // therefore taken in the standard unit.
            Utilities.sph2cart(azimuth, elevation, speed, out u, out v, out w);
            return new Velocity(u, v, w, unit);
        }

        internal bool Valid()
        {
            // Invalid if any component is NaN.
            return !(double.IsNaN(this.X) || double.IsNaN(this.Y) || double.IsNaN(this.Z));
        }
        public override string ToString()
        {
            return "(" + Utilities.StringFormat(this.DisplayXExact, this.DisplayAccuracy, true) + ", " + Utilities.StringFormat(this.DisplayYExact, this.DisplayAccuracy, true) + ", " + Utilities.StringFormat(this.DisplayZExact, this.DisplayAccuracy, true) + ") [ " + Units.VelocityUnitTypes[Unit] + " ]";
        }
    }
}
