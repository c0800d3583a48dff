using System.Windows.Controls;
using devDept.Geometry;
using Insight.Maths;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Edit-tab panel that takes the vector by which the selected items are moved.
    /// </summary>
    public partial class TranslateItem : UserControl
    {
        public TranslateItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The vector entered, in metres; a zero vector until one is entered.
        /// </summary>
        public Vector3D TranslateVector
        {
            get { return vectorInputGroup.SelectedVector ?? new LengthVector3D(); }
        }
    }
}
