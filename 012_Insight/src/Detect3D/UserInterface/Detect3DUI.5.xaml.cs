using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Timers;
using Ookii.Dialogs.Wpf;
using Insight.ViewModels;
using Insight;
using Detect3D.ViewModels;
using Detect3D.GasMapping;
using Insight.Common;
using Insight.UserInterface;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// User control for the Detect3D Tab Item on the ribbon control.
    /// </summary>
    public partial class Detect3DUI : UserControl, INotifyPropertyChanged
    {
        #region Grouped Handling

        /// <summary>
        /// Standard event-handler signature, so any control event can be wired here to force a
        /// redraw of the main viewport.
        /// </summary>
        private void InvalidateMainViewport(object sender, EventArgs e)
        {
            this.viewport.Invalidate();
        }

        #endregion

        #region Manual Optimization Controls

        
        /// <summary>
        /// Each weighting setter raises a change notification under its own property name on every
        /// assignment, even when the value is unchanged. A wrong name string silently stops the
        /// bound control from refreshing.
        /// </summary>
        public double VisibleConesNumericContribution
        {
            get { return visibleConesNumericContribution; }
            set
            {
                visibleConesNumericContribution = value;
                NotifyPropertyChanged("VisibleConesNumericContribution");
            }
        }
        public double ColouredOpacityTransparentContribution
        {
            get { return colouredOpacityTransparentContribution; }
            set
            {
                colouredOpacityTransparentContribution = value;
                NotifyPropertyChanged("ColouredOpacityTransparentContribution");
            }
        }
        public double ColouredConesNumericContribution
        {
            get { return colouredConesNumericContribution; }
            set
            {
                colouredConesNumericContribution = value;
                NotifyPropertyChanged("ColouredConesNumericContribution");
            }
        }
        public double FullConeAverageContribution
        {
            get { return fullConeAverageContribution; }
            set
            {
                fullConeAverageContribution = value;
                NotifyPropertyChanged("FullConeAverageContribution");
            }
        }
        public double VisibleConesAverageContribution
        {
            get { return visibleConesAverageContribution; }
            set
            {
                visibleConesAverageContribution = value;
                NotifyPropertyChanged("VisibleConesAverageContribution");
            }
        }
        public double ColouredConesAverageContribution
        {
            get { return colouredConesAverageContribution; }
            set
            {
                colouredConesAverageContribution = value;
                NotifyPropertyChanged("ColouredConesAverageContribution");
            }
        }
        public double ColouredOpacityTransparentAverageContribution
        {
            get { return colouredOpacityTransparentAverageContribution; }
            set
            {
                colouredOpacityTransparentAverageContribution = value;
                NotifyPropertyChanged("ColouredOpacityTransparentAverageContribution");
            }
        }

        /// <summary>
        /// The layer check box is mirrored only when the project has geometry layers. Setting
        /// IsChecked from code does not raise Click, so checkBoxGeometryLayer_Click does not run
        /// from here.
        /// </summary>
        private void checkBoxGeometry_Click(object sender, RoutedEventArgs e)
        {
            if(project.GeometryLayers.Count>0)
            checkBoxGeometryLayer.IsChecked = checkBoxGeometry.IsChecked;

            project.VisibleForOptimization = (bool)checkBoxGeometry.IsChecked;
        }
        /// <summary>
        /// Applies the project's VisibleForOptimization flag, not this check box's own state, so it
        /// relies on checkBoxGeometry having set that flag first.
        /// </summary>
        private void checkBoxGeometryLayer_Click(object sender, RoutedEventArgs e)
        {
            project.LayersVisibility(project.VisibleForOptimization);
        }
        #endregion

        #region Context Menus
        #region EditCamera
        private System.Collections.Generic.List<int> lockIcoTypes = new List<int> { 1, 71, 81 };
        #endregion
        #endregion
    }

}
