/*
 * A disk-shaped inflow defined by a diameter, a centre and a normal. Setting the diameter clamps a
 * negative display value to zero and raises change notices for Diameter, Area and the shape. The
 * surface is built in the XY plane as a circle centred at the origin.
 */
using Insight.Maths;
using Insight.Common;
using System;
using System.ComponentModel;
using devDept.Geometry;
using Insight.Common.Units;
using devDept.Eyeshot.Entities;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD
{
    [Serializable]
    public class CircularInflow : InflowShape, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private LengthPoint diameter = new LengthPoint(1);
        [DisplayName("Diameter")]
        [Description("The diameter of the inflow.")]
        [PropertyOrder(2)]
        [ReadOnly(true)]
        public LengthPoint Diameter
        {
            get { return diameter; }
            set
            {
                diameter = value;
                // The clamp is applied after the assignment, so it acts on the stored object.
                if (diameter.DisplayValue < 0) { diameter.DisplayValue = 0; }
                NotifyChanged("Diameter");
                NotifyChanged("Area");
                NotifyShapeChanged();
            }
        }

        internal override double CharacteristicLength { get { return (Diameter == null) ? 0 : Diameter.Value; } }
        /// <summary>
        /// The area is pi/4 times d squared, in the diameter's unit; for example, d = 2 gives about
        /// 3.1416.
        /// </summary>
        public override Common.Units.Area Area { get { return (Diameter != null) ? new Common.Units.Area(Math.PI / 4 * Utilities.Squared(Diameter.Value), Diameter.Unit) : new Common.Units.Area(); } }

        public CircularInflow() { }
        /// <summary>
        /// Copies another disk's centre, normal and diameter through the full constructor.
        /// </summary>
        public CircularInflow(CircularInflow another) : this(another.Center, another.Normal, another.Diameter) {}
        public CircularInflow(LengthPoint diameter) : this() { this.Diameter = new LengthPoint(diameter); }
        public CircularInflow(LengthPoint3D center, Vector3D normal, LengthPoint diameter) : this(diameter)
        {
            this.Center = new LengthPoint3D(center);
            // The normal is rebuilt from its components, so it is not shared with the argument.
            this.Normal = new Vector3D(normal.X, normal.Y, normal.Z);
        }

        protected override InsightMesh CreateXYSurface()
        {
            // The radius is half the diameter, and the second argument also scales with the
            // diameter. A diameter of zero or less gives an empty mesh.
            if (Diameter.Value > 0) { return new InsightMesh(new Circle(Point3D.Origin, 0.5 * Diameter.Value), 0.005 * Diameter.Value); }
            return new InsightMesh();
        }

        internal override bool IsSameAs(InflowShape another)
        {
            CircularInflow ci = another as CircularInflow;
            // Diameters must match exactly as doubles before the base comparison is made.
            return ci != null && ci.Diameter.Value == this.Diameter.Value && base.IsSameAs(another);
        }

        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            // A null diameter gives the plain label "Disk".
            if (Diameter == null) { return "Disk"; }
            return Diameter.ToNeatString() + " diameter disk";
        }
    }
}
