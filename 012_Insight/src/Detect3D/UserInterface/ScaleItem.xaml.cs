using System.Windows.Controls;
using devDept.Geometry;
using Insight.Maths;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Edit-tab panel that takes the scale factors and the point that stays fixed while scaling.
    /// </summary>
    public partial class ScaleItem : UserControl
    {
        public ScaleItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fixed point; the origin until one is entered.
        /// </summary>
        public Point3D SelectedPoint
        {
            get { return coordsFixedPoint.SelectedPoint ?? new LengthPoint3D(); }
        }

        public Vector3D ScaleVector
        {
            get { return new Vector3D(nTextBoxScaleX.Value, nTextBoxScaleY.Value, nTextBoxScaleZ.Value); }
        }

        /// <summary>
        /// Every factor must be a positive number.
        /// </summary>
        internal bool ScaleIsValid
        {
            get
            {
                var v = ScaleVector;
                return v.X > 0 && v.Y > 0 && v.Z > 0;
            }
        }
    }
}
