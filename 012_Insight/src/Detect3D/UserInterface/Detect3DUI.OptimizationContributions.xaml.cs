/*
 * Adds to the Detect3D ribbon user control a handler that redraws the main viewport, together with
 * notifying properties for the manual optimization contributions. Each contribution property
 * stores its value in a backing field and raises PropertyChanged with its own name. Bound displays
 * therefore update whenever a value is assigned. The properties are plain doubles with no range
 * checks, so any value, including negatives or NaN, is stored as given.
 */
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
        /// Has the EventHandler shape, so it can be attached to any event that should trigger a
        /// viewport redraw; it ignores both its arguments.
        /// </summary>
        private void InvalidateMainViewport(object sender, EventArgs e)
        {
            this.EyeshotViewport.Invalidate();
        }

        #endregion

        #region Manual Optimization Controls

        /// <summary>
        /// Backing fields for the contribution properties below; each holds 0 until assigned.
        /// </summary>
        private double visibleConesNumericContribution, colouredOpacityTransparentContribution, colouredConesNumericContribution,
            fullConeAverageContribution, visibleConesAverageContribution, colouredConesAverageContribution, colouredOpacityTransparentAverageContribution;
        
        public double VisibleConesNumericContribution
        {
            get { return visibleConesNumericContribution; }
            set
            {
                visibleConesNumericContribution = value;
                // There is no equality check, so assigning the same number still raises the event
                // and refreshes bindings.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibleConesNumericContribution");
            }
        }
        public double ColouredOpacityTransparentContribution
        {
            get { return colouredOpacityTransparentContribution; }
            set
            {
                colouredOpacityTransparentContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ColouredOpacityTransparentContribution");
            }
        }
        public double ColouredConesNumericContribution
        {
            get { return colouredConesNumericContribution; }
            set
            {
                colouredConesNumericContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ColouredConesNumericContribution");
            }
        }
        /// <summary>
        /// Among these properties, the full cone has an average contribution but no numeric one,
        /// unlike the visible and coloured cones.
        /// </summary>
        public double FullConeAverageContribution
        {
            get { return fullConeAverageContribution; }
            set
            {
                fullConeAverageContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "FullConeAverageContribution");
            }
        }
        public double VisibleConesAverageContribution
        {
            get { return visibleConesAverageContribution; }
            set
            {
                visibleConesAverageContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "VisibleConesAverageContribution");
            }
        }
        public double ColouredConesAverageContribution
        {
            get { return colouredConesAverageContribution; }
            set
            {
                colouredConesAverageContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ColouredConesAverageContribution");
            }
        }
        public double ColouredOpacityTransparentAverageContribution
        {
            get { return colouredOpacityTransparentAverageContribution; }
            set
            {
                colouredOpacityTransparentAverageContribution = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ColouredOpacityTransparentAverageContribution");
            }
        }

        #endregion

        #region Context Menus
        #region EditCamera
        /// <summary>
        /// A separate, mutable list of integer codes is created for each control instance.
        /// </summary>
        private System.Collections.Generic.List<int> lockIcoTypes = new List<int> { 1, 71, 81 };
        #endregion
        #endregion
    }

}
