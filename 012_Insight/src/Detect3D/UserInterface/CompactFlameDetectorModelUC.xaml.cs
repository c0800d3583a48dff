/*
 * A compact user control that shows a flame detector model taken from its DataContext and, from
 * its view button, opens a 2D viewer for that model. Two bool dependency properties, HyperlinkName
 * and HideFavoriteStar, let the containing XAML set or bind display options. Both are registered
 * without metadata, so they default to false.
 */
using Insight;
using Insight.Common;
using Insight.UserInterface;
using Detect3D.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Detect3D.FireMapping;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for CompactFlameDetectorModelUC.xaml
    /// </summary>
    public partial class CompactFlameDetectorModelUC : UserControl
    {
        public static readonly DependencyProperty HyperlinkNameProperty =
            DependencyProperty.Register("HyperlinkName", typeof(bool), typeof(CompactFlameDetectorModelUC));

        public bool HyperlinkName
        {
            get {return (bool)GetValue(HyperlinkNameProperty); }
            set { SetValue(HyperlinkNameProperty, value); }
        }
        
        public static readonly DependencyProperty HideFavoriteStarProperty =
            DependencyProperty.Register("HideFavoriteStar", typeof(bool), typeof(CompactFlameDetectorModelUC));

        public bool HideFavoriteStar
        {
            get { return (bool)GetValue(HideFavoriteStarProperty); }
            set { SetValue(HideFavoriteStarProperty, value); }
        }
        
        /// <summary>
        /// Returns null when the DataContext is not a FlameDetectorModel.
        /// </summary>
        internal FlameDetectorModel model
        {
            get { return DataContext as FlameDetectorModel; }
        }

        public CompactFlameDetectorModelUC()
        {
            InitializeComponent();
        }

        #region Model Viewer
        private void btnViewModel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel();
        }

        private void ViewModel()
        {
            // Any other DataContext, including null, makes the button do nothing.
            if (DataContext is FlameDetectorModel)
            {
                // The viewer is only constructed here, and no reference to it is kept.
                new FlameDetectorModelViewer2D(DataContext as FlameDetectorModel);
            }
        }
        #endregion
    }
}
