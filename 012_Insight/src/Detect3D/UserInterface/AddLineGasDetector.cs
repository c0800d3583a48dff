/*
 * Runs the panel for placing a new line gas detector, held in LayoutRoot's DataContext. Each new
 * detector takes the previous detector's gas type, new alarm objects built from its low and high
 * alarms, and an incremented name. The previous detector's labels are removed from the viewport.
 * When there is no previous detector, the gas type is Combustible and the constructor's alarms
 * stay.
 */
namespace Detect3D.UserInterface {
    using Detect3D.GasMapping;
    using Insight;
    using Insight.Common;
    using Insight.Common.Units;
    using Insight.Maths;
    using Insight.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddLineGasDetector
    /// </summary>
    public partial class AddLineGasDetector : UserControl, INotifyPropertyChanged {

        #region Variables and Properties

        /// <summary>
        /// Lists every GasType value for the gas type selector.
        /// </summary>
        public IEnumerable<GasType> GasTypeValues {
            get {
                return Enum.GetValues( typeof( GasType ) ).Cast<GasType>();
            }
        }

        public LineGasDetector LineGasDetector { get { return LayoutRoot.DataContext as LineGasDetector; } }

        #endregion

        #region Constructors

        public AddLineGasDetector() {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                CreateNewDataContext();
            }
        }

        #region Methods

        internal void Reset() {
            // Clearing the context first leaves CreateNewDataContext with no previous detector. No
            // labels are removed, no name or alarms carry over, and the gas type goes back to
            // Combustible.
            LayoutRoot.DataContext = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext() {
            string lastUsedName = "";
            if (LineGasDetector != null) {
                AppViewModel.Viewport.RemoveLabel(LineGasDetector.DetectorLabel, false);
                AppViewModel.Viewport.RemoveLabel(LineGasDetector.PreviewLabel, false);
                lastUsedName = LineGasDetector.Name;
            }
            // The alarms and gas type are captured before the context is replaced, since
            // LineGasDetector reads the context.
            GasConcentrationLineIntegral lastUsedLowAlarm = LineGasDetector == null ? null : LineGasDetector.LowAlarm;
            GasConcentrationLineIntegral lastUsedHighAlarm = LineGasDetector == null ? null : LineGasDetector.HighAlarm;
            GasType gasType = LineGasDetector == null ? GasType.Combustible : LineGasDetector.GasDetectorType;
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new LineGasDetector( gasType );

            if (Utilities.StringHasNumbersAtEnd(lastUsedName)) {
                string newName = Utilities.AutoIncrementNumberedString(lastUsedName);
                if (newName != lastUsedName) {
                    LineGasDetector.Name = newName;
                }
            }
            if (lastUsedLowAlarm != null) {
                // A new GasConcentrationLineIntegral is built from the old one, so the two
                // detectors do not hold the same alarm object.
                LineGasDetector.LowAlarm = new GasConcentrationLineIntegral(lastUsedLowAlarm);
            }
            if (lastUsedHighAlarm != null) {
                LineGasDetector.HighAlarm = new GasConcentrationLineIntegral(lastUsedHighAlarm);
            }

            // The new detector starts unblocked, and the change is raised with the detector as
            // sender.
            LineGasDetector.IsBlocked = false;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, LineGasDetector, "IsBlocked");
        }

        private void LineGasDetectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

       
        #endregion
    }
}
