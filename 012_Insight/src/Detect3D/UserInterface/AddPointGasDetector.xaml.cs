/*
 * Adds a point gas detector by binding a PointGasDetector to LayoutRoot. Each new detector first
 * takes the previous one's viewport labels off the view. It then carries over that detector's gas
 * type, low and high alarm concentrations and an auto-incremented name. GasTypeValues lists every
 * GasType member for selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using Insight.Common;
using Insight.ViewModels;
using Insight.Maths;
using Insight.Common.Units;
using Detect3D.GasMapping;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddPointGasDetector.xaml
    /// </summary>
    public partial class AddPointGasDetector : UserControl, INotifyPropertyChanged
    {
        public IEnumerable<GasType> GasTypeValues
        {
            // Enum.GetValues returns the members sorted by underlying value.
            get { return Enum.GetValues(typeof(GasType)).Cast<GasType>(); }
        }

        public PointGasDetector PointGasDetector { get { return LayoutRoot.DataContext as PointGasDetector; } }

        public AddPointGasDetector()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

        internal void Reset()
        {
            // Clearing the context first means nothing carries over: the type falls back to
            // Combustible, no alarms are copied and the detector keeps its default name.
            LayoutRoot.DataContext = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            // Remember variables for auto-increment name
            string prevName = "";
            if (PointGasDetector != null)
            {
                AppViewModel.Viewport.RemoveLabel(PointGasDetector.DetectorLabel);
                AppViewModel.Viewport.RemoveLabel(PointGasDetector.PreviewLabel);
                prevName = PointGasDetector.Name;
            }
            // Captured before the DataContext is replaced, since PointGasDetector reads from it;
            // the new detector gets fresh GasConcentration objects built from these values.
            GasConcentration lastLow = PointGasDetector == null ? null : PointGasDetector.LowAlarm;
            GasConcentration lastHigh = PointGasDetector == null ? null : PointGasDetector.HighAlarm;
            // Combustible is the gas type used when there is no previous detector.
            GasType type = PointGasDetector == null ? GasType.Combustible : PointGasDetector.GasDetectorType;

            // Create new point gas detector
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new PointGasDetector(type);
            
            // Pre-populate with an automatically incremented name if possible
            if (Insight.Common.Utilities.StringHasNumbersAtEnd(prevName))
            {
                string incremented = Insight.Common.Utilities.AutoIncrementNumberedString(prevName);
                // If incrementing leaves the name unchanged, the new detector's default name
                // stays.
                if (incremented != prevName)
                    PointGasDetector.Name = incremented;
            }

            // Also persist previous values if possible
            if (lastLow != null)
                PointGasDetector.LowAlarm = new GasConcentration(lastLow);
            if (lastHigh != null)
                PointGasDetector.HighAlarm = new GasConcentration(lastHigh);
        }

        private void PointGasDetectorUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
