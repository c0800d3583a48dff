/*
 * Shows a confirmation message and starts an animation when a line is added to the geometry
 * project; lineAdded handles an event whose LineEventArgs carries the added CGLine.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for CreateLineUC.xaml
    /// </summary>
    public partial class CreateLineUC : UserControl
    {
        public CreateLineUC()
        {
            InitializeComponent();
        }

        public void ShowConfirmation(CGLine line)
        {
            imageAddLineFeeback.Visibility = Visibility.Visible;
            textBlockAddLineFeedback.Text = line.Name + " successfully added to geometry project.";
            (this.LayoutRoot.Resources["lineAddedConfirmationStoryboard"] as System.Windows.Media.Animation.Storyboard).Begin();
        }

        public void lineAdded(object sender, LineEventArgs args)
        {
            // Null arguments or a null line are ignored.
            if (args != null && args.Line != null)
                ShowConfirmation(args.Line);
        }
    }
    
    public class LineEventArgs : System.EventArgs
    {
        public CGLine Line { get; set; }
        public LineEventArgs(CGLine line)
        {
            Line = line;
        }
    }
}
