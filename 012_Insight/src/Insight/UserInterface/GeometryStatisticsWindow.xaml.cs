/*
 * Builds a one-time summary of the project's enabled geometries when the window is constructed. It
 * counts geometries and sums their layers, entities and triangles, so later project changes are
 * not shown until a new window is opened. Closing returns focus to the main window.
 */
namespace Insight.UserInterface
{
    using Insight.Common;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for GeometryStatisticsWindow.xaml
    /// </summary>
    public partial class GeometryStatisticsWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryStatisticsWindow" /> class.
        /// </summary>
        internal GeometryStatisticsWindow()
        {
            this.InitializeComponent();

            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct], UriKind.Absolute));

            this.Owner = Application.Current.MainWindow;

            int numGeoms = 0;
            int numLayers = 0;
            int numEntities = 0;
            int numTriangles = 0;

            // Disabled geometries are left out of all four counts.
            numGeoms = Project.Current.Geometry.Count(g => g.Enabled);

            foreach (Geometry.Geometry geom in Project.Current.Geometry.Where(g => g.Enabled))
                {
                numLayers += geom.LayerViewModels.Count;
                numEntities += geom.Entities.Count;
                numTriangles += geom.NumTriangles;
                }

            // The heading changes only for a non-blank project title; otherwise the text from the
            // markup stays.
            if (!string.IsNullOrWhiteSpace(Project.Current.ProjectTitle))
                this.title.Text = "for " + Project.Current.ProjectTitle;

            this.textBoxNumberOfGeometries.Text = numGeoms.ToString();
            // With "#,#" and the invariant culture, 12345 becomes "12,345", but zero becomes an
            // empty string.
            this.textBoxNumberOfLayers.Text = numLayers.ToString("#,#", CultureInfo.InvariantCulture);
            this.textBoxNumberOfEntities.Text = numEntities.ToString("#,#", CultureInfo.InvariantCulture);
            this.textBoxNumberOfTriangles.Text = numTriangles.ToString("#,#", CultureInfo.InvariantCulture);
        }

        private void GeomStatsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Requires a main window; focus and activation go back to it when this window closes.
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
            }
        }
}
