/*
 * Shows a Maths.Vector3F as three numeric text boxes with configurable labels, visibilities and
 * box width. Setting SelectedVector copies X, Y and Z into nTextBoxXCoord, nTextBoxYCoord and
 * nTextBoxZCoord. valueChanged goes the other way, building a new vector from all three boxes and
 * assigning it to SelectedVector. Writing a box value equal to the one it already holds raises no
 * change, which keeps the two directions from repeating endlessly once values agree.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for Vector3FInputGroup.xaml
    /// </summary>
    public partial class Vector3FInputGroup : UserControl
    {
        public static readonly DependencyProperty XVisibilityProperty =
            DependencyProperty.Register("XVisibility", typeof(Visibility), typeof(Vector3FInputGroup), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty YVisibilityProperty =
            DependencyProperty.Register("YVisibility", typeof(Visibility), typeof(Vector3FInputGroup), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty ZVisibilityProperty =
            DependencyProperty.Register("ZVisibility", typeof(Visibility), typeof(Vector3FInputGroup), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Unlike the three axis labels, which start visible as x:, y: and z:, the end label starts
        /// Collapsed and its text starts empty.
        /// </summary>
        public static readonly DependencyProperty EndVisibilityProperty =
            DependencyProperty.Register("EndVisibility", typeof(Visibility), typeof(Vector3FInputGroup), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Defaults to the application's implicit TextBox style, looked up once when the type is
        /// initialized, and is null if none is found.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle", typeof(Style), typeof(Vector3FInputGroup), new PropertyMetadata(
                Application.Current.TryFindResource(typeof(TextBox)) as Style));

        public static readonly DependencyProperty XTextProperty =
            DependencyProperty.Register("XText", typeof(string), typeof(Vector3FInputGroup), new PropertyMetadata("x:"));

        public static readonly DependencyProperty YTextProperty =
            DependencyProperty.Register("YText", typeof(string), typeof(Vector3FInputGroup), new PropertyMetadata("y:"));

        public static readonly DependencyProperty ZTextProperty =
            DependencyProperty.Register("ZText", typeof(string), typeof(Vector3FInputGroup), new PropertyMetadata("z:"));

        public static readonly DependencyProperty EndTextProperty =
            DependencyProperty.Register("EndText", typeof(string), typeof(Vector3FInputGroup), new PropertyMetadata(""));

        public static readonly DependencyProperty TextBoxWidthProperty =
            DependencyProperty.Register("TextBoxWidth", typeof(double), typeof(Vector3FInputGroup), new PropertyMetadata(40.0));

        public static readonly DependencyProperty SelectedVectorProperty =
            DependencyProperty.Register("SelectedVector", typeof(Maths.Vector3F), typeof(Vector3FInputGroup),
            new PropertyMetadata(new PropertyChangedCallback(OnSelectedVectorChanged)));

        public Vector3FInputGroup()
        {
            InitializeComponent();
            // Outside the designer the control starts with a new vector rather than null, and
            // through OnSelectedVectorChanged this also fills the three boxes.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                SelectedVector = new Maths.Vector3F();
            }
        }

        private static void OnSelectedVectorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Vector3FInputGroup sendVector3FInputGroup = sender as Vector3FInputGroup;
            Maths.Vector3F newVector3FCoord = e.NewValue as Maths.Vector3F;
            // A null vector leaves the boxes unchanged. The components are written X, then Y, then
            // Z, each as a separate Value change of its box.
            if (newVector3FCoord != null)
            {
                sendVector3FInputGroup.nTextBoxXCoord.Value = newVector3FCoord.X;
                sendVector3FInputGroup.nTextBoxYCoord.Value = newVector3FCoord.Y;
                sendVector3FInputGroup.nTextBoxZCoord.Value = newVector3FCoord.Z;
            }
        }

        /// <summary>
        /// Get and set the 3D vector
        /// </summary>
        public Maths.Vector3F SelectedVector
        {
            get { return (Maths.Vector3F)GetValue(SelectedVectorProperty); }
            set { SetValue(SelectedVectorProperty, value); }
        }

        private void valueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectedVector == null)
            {
                SelectedVector = new Maths.Vector3F();
            }
            // Reads all three boxes, so the vector reflects their current values whichever box
            // raised the change.
            SelectedVector = new Maths.Vector3F(nTextBoxXCoord.Value, nTextBoxYCoord.Value, nTextBoxZCoord.Value);
        }
    }
}
