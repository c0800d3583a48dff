/*
 * A user control that gathers the inputs of a rotation: a fixed point, an axis picked from a combo
 * box, and an angle. RotateIsValid reports whether the point is set and valid and an angle has
 * been entered, before callers read RotationAxis and RotationAngle.
 */
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;
using Insight.Maths;
using Windows = System.Windows;
using System.Windows.Media;
using Insight.Common;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for RotateItem.xaml
    /// </summary>
    public partial class RotateItem : System.Windows.Controls.UserControl
    {

        Insight.Maths.LengthPoint3D fixedPoint = new LengthPoint3D();

        internal bool RotateIsValid
        {
            // A NaN angle is treated as not entered.
            get { return fixedPoint != null && fixedPoint.IsValid() && !double.IsNaN(nTextBoxAngle.Value); }
        }

        public RotateItem()
        {
            InitializeComponent();
        }

        public Insight.Maths.LengthPoint3D FixedPoint
        {
            get
            {
                return fixedPoint;
            }
            set
            {
                fixedPoint = value;
            }
        }
        /// <summary>
        /// Combo index 0, 1 and 2 map to the unit X, Y and Z axes. Any other index, such as -1 when
        /// nothing is selected, returns the vector from new Vector3D().
        /// </summary>
        public devDept.Geometry.Vector3D RotationAxis
        {
            get
            {
                Vector3D axis = new Vector3D();
                switch (comboBoxAxis.SelectedIndex)
                {
                    case 0:
                        axis = new Vector3D(1, 0, 0);
                        break;
                    case 1:
                        axis = new Vector3D(0, 1, 0);
                        break;
                    case 2:
                        axis = new Vector3D(0, 0, 1);
                        break;
                }
                return axis;
            }
        }
        public double RotationAngle
        {
            // The value in the angle box is passed through Utilities.deg2rad before it is
            // returned.
            get { return Utilities.deg2rad(nTextBoxAngle.Value); }
        }

        /// <summary>
        /// Uses the same 0 = X, 1 = Y, 2 = Z order as RotationAxis.
        /// </summary>
        internal void SetRotationAxis(int axis)
        {
            comboBoxAxis.SelectedIndex = axis;
        }
    }
}
