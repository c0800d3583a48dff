using Insight.Common;

namespace Insight.Rays
{
    /// <summary>
    /// Defines a ray including auxilary fields relevant to the ray-launch process
    /// </summary>
    internal class Ray
    {
        #region Fields
        protected double x, y, z;
        protected double az, el, r;
        double t = 1;
        private double minTrianglePlaneAngle;
        private double minTriangleOffset;
        #endregion

        #region Properties
        internal double X
        {
            get => x;

            set => x = value;
        }

        internal double Y
        {
            get => y;

            set => y = value;
        }

        internal double Z
        {
            get => z;

            set => z = value;
        }

        internal double Az
        {
            get => az;

            set => az = value;
        }

        internal double El
        {
            get => el;

            set => el = value;
        }

        internal double R
        {
            get => r;

            set => r = value;
        }

        internal int I { get; set; }

        internal int J { get; set; }

        internal int Level { get; set; }

        internal double T
        {
            get => t;

            set => t = value;
        }

        internal double MinTrianglePlaneAngle { get => minTrianglePlaneAngle; set => minTrianglePlaneAngle = value; }
        internal double MinTriangleOffset { get => minTriangleOffset; set => minTriangleOffset = value; }
        #endregion

        #region Methods
        #region Constructors
        public Ray() { }

        public Ray(double az, double el)
        {
            this.Az = az;
            this.El = el;
        }
        #endregion

        internal virtual void CalcCartesianCoordinates()
        {
            // Writes straight into the backing fields through out, so X, Y and Z reflect Az, El
            // and R only after this call and go stale if those change later.
            Utilities.sph2cart(this.Az, this.El, this.R, out x, out y, out z);
        }
        #endregion
    }
}
