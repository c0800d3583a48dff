/*
 * Control for adding a grid to a canvas. Its only logic re-announces the project's active grid
 * whenever the control's visibility changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Insight;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Windows.Media.Animation;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// The UI for adding a grid to a canvas.
    /// </summary>
    public partial class AddGridUC : UserControl, INotifyPropertyChanged
    {
        internal AddGridUC()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Raised through this control's own event, with the GeometryProject as sender, so only
		/// this control's subscribers are notified.
		/// </summary>
		private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
		{
            this.PropertyChanged.Raise(Project.Current.GeometryProject, "ActiveGrid");
		}

        public event PropertyChangedEventHandler PropertyChanged;
	}
}
