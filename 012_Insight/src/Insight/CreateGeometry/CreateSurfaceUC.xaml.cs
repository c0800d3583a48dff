/*
 * Shows a confirmation that a surface was added to the geometry project: the surface-added handler
 * passes non-null event data to ShowConfirmation, which fills in the feedback text and starts the
 * confirmation storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Insight;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight.CreateGeometry
{
    public partial class CreateSurfaceUC : UserControl
    {
        public CreateSurfaceUC()
        {
            InitializeComponent();
        }

        #region ConfirmationPopup
        //----------------CONFIRMATION MESSAGE-----------------
        public void ShowConfirmation(CGSurface surface)
        {
            imageAddSurfaceFeeback.Visibility = Visibility.Visible;
            textBlockAddSurfaceFeedback.Text = surface.Name + " successfully added to geometry project.";

            (LayoutRoot.Resources["surfaceAddedConfirmationStoryboard"] as Storyboard).Begin();
        }
        #endregion

        #region GeometryCreationEvents

        /// <summary>
        /// Handles surface-added events and ignores null arguments or a missing surface, so the
        /// confirmation only names a real surface.
        /// </summary>
        public void surfaceAdded(object sender, SurfaceEventArgs args)
        {
            if (args != null && args.Surface != null) ShowConfirmation(args.Surface);
        }

        #endregion
    }
}
