/*
 * Backs the input form for a new acoustic leak detector, whose bound controls edit a fresh
 * detector object held as the layout root's data context. Each time the context is replaced, the
 * previous detector's labels are removed from the viewport. Its name is carried forward with the
 * trailing number incremented, and its range and up range are copied, so the next detector starts
 * from the same settings. While the preview check box is ticked, focusing the azimuth or elevation
 * box draws a compass in the viewport and losing focus removes it. The visibility flags make a
 * removal happen only after a compass was added.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Insight.Maths;
using Insight.UserInterface;
using Insight.Common;
using Insight.ViewModels;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddAcousticLeakDetector.xaml
    /// </summary>
    public partial class AddAcousticLeakDetector : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// True only while an azimuth compass added on focus is still in the viewport; the
        /// lost-focus handler checks it before removing anything.
        /// </summary>
        bool azCompassVisible;
        bool elCompassVisible;
        /// <summary>
        /// The entities last added for each compass, kept so that the same lists are removed on
        /// lost focus.
        /// </summary>
        List<devDept.Eyeshot.Entities.Entity> azCompassEntities;
        List<devDept.Eyeshot.Entities.Entity> elCompassEntities;

        public GasMapping.AcousticLeakDetector AcousticDetector
        {
            // Null before a context is created, or when the context is not an acoustic leak
            // detector.
            get { return LayoutRoot.DataContext as GasMapping.AcousticLeakDetector; }
        }

        public AddAcousticLeakDetector()
        {
            InitializeComponent();
            // Skipped in the designer, so design-time rendering neither creates a detector nor
            // touches the viewport.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            // Clearing first means CreateNewDataContext finds no previous detector, so it removes
            // no labels and does not carry over the name, range or up range.
            LayoutRoot.DataContext = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            string currentName = "";
            if (AcousticDetector != null)
            {
                AppViewModel.Viewport.RemoveLabel(AcousticDetector.DetectorLabel, false);
                AppViewModel.Viewport.RemoveLabel(AcousticDetector.PreviewLabel, false);
                currentName = AcousticDetector.Name;
            }

            // Read before the context is replaced, because AcousticDetector reads from the data
            // context and would then return the new, empty detector.
            LengthPoint range = AcousticDetector == null ? null : AcousticDetector.Range;
            LengthPoint upRange = AcousticDetector == null ? null : AcousticDetector.UpRange;

            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new GasMapping.AcousticLeakDetector();

            // Attempt to autoincrement the name from the previous Gas Detector.
            if (Utilities.StringHasNumbersAtEnd(currentName))
            {
                // The result is only applied when it differs from the old name.
                string changedName = Utilities.AutoIncrementNumberedString(currentName);
                if (changedName != currentName)
                {
                    AcousticDetector.Name = changedName;
                }
            }

            if (range != null)
            {
                // A new LengthPoint is built from the old one, so the new detector gets its own
                // instance rather than the previous detector's object.
                AcousticDetector.Range = new LengthPoint(range);
            }
            if (upRange != null)
            {
                AcousticDetector.UpRange = new LengthPoint(upRange);
            }
        }

        private void AzimuthNumTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true shows the compass, and an
            // unchecked or indeterminate box leaves the flag false.
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
            {
                // Show compass
                azCompassVisible = true;
                azCompassEntities = AcousticDetector.GenerateAzimuthCompassEntities(System.Drawing.Color.Black);
                AppViewModel.Viewport.AddRemoveEntities(azCompassEntities, true, true);
            }
            else
            {
                azCompassVisible = false;
            }
        }

        private void AzimuthNumTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (azCompassVisible)
            {
                // Hide compass
                AppViewModel.Viewport.AddRemoveEntities(azCompassEntities, false, true);
                azCompassVisible = false;
            }
        }

        private void ElevationNumTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Detect3DUI.Detect3DUserInterface.checkBoxAddItemPreview.IsChecked == true)
            {
                // Show compass
                elCompassVisible = true;
                elCompassEntities = AcousticDetector.GenerateElevationCompassEntities(System.Drawing.Color.Black);
                AppViewModel.Viewport.AddRemoveEntities(elCompassEntities, true, true);
            }
            else
            {
                elCompassVisible = false;
            }
        }

        private void ElevationNumTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (elCompassVisible)
            {
                // Hide compass
                AppViewModel.Viewport.AddRemoveEntities(elCompassEntities, false, true);
                elCompassVisible = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
