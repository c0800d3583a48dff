/*
 * The same pattern as the contour control, applied to a RiskIsosurface: the control is its own
 * data context and exposes the isosurface plus notifying value range, color and auto-color
 * properties. CreateNewDataContext removes the old preview label and either deep-clones the
 * previous isosurface or creates a new one with the first risk analysis, then turns on AutoRegen.
 * A combo-box selection change asks the isosurface's map to set its variable range, and a
 * visibility change rebuilds when no analysis is attached.
 */
using Insight;
using Insight.Common;
using Insight.Risk;
using Insight.Risk.PostProcessing;
using Insight.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddRiskIsosurface.xaml
    /// </summary>
    public partial class AddRiskIsosurface : UserControl, INotifyPropertyChanged
    {


        RiskIsosurface riskIsosurface = new RiskIsosurface();
        public RiskIsosurface RiskIsosurface
        {
            get => riskIsosurface;
            set
            {
                riskIsosurface = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(RiskIsosurface) );
            }
        }

        /// <summary>
        /// Omits Probability, which the contour control offers.
        /// </summary>
        public Dictionary<RiskDataType, string> DataTypeDescription { get; } = new Dictionary<RiskDataType, string>()
        {
            { RiskDataType.Scenario, "Scenario" },
            { RiskDataType.Frequency, "Frequency" },
            { RiskDataType.Risk, "Risk" }            
        };


        double minValue;
        public double MinValue
        {
            get => minValue;
            set
            {
                minValue = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(MinValue) );
            }
        }
        double maxValue;
        public double MaxValue
        {
            get => maxValue;
            set
            {
                maxValue = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(MaxValue) );
            }
        }

        System.Windows.Media.Color color = System.Windows.Media.Colors.Fuchsia;
        public System.Windows.Media.Color Color
        {
            get => color;
            set
            {
                color = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(Color) );
            }
        }

        bool autoColor = false;
        public bool AutoColor
        {
            get => autoColor;
            set
            {
                autoColor = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(AutoColor) );
            }
        }

        public AddRiskIsosurface()
        {
            // Set before InitializeComponent so bindings resolve against this control.
            DataContext = this;
            InitializeComponent();

            if ( !DesignerProperties.GetIsInDesignMode( this ) )
            {
                // Unlike the contour control, construction links to the previous isosurface. Here
                // that is the default one from the field initializer, so the first instance is a
                // clone of it.
                CreateNewDataContext( linkToPrevious: true );
            }
        }
        internal void Reset()
        {
            CreateNewDataContext( linkToPrevious: false );
        }
        internal void CreateNewDataContext(bool linkToPrevious = true)
        {
            var lastIsosurface = RiskIsosurface;
            if (lastIsosurface != null)
            {
                // Removed before the isosurface is replaced; afterwards nothing else refers to the
                // old label.
                AppViewModel.Viewport.RemoveLabel(lastIsosurface.PreviewLabel, autoInvalidateViewport: false);
            }

            if (linkToPrevious && lastIsosurface != null)
            {
                // The clone has its events hooked explicitly. Analysis is reassigned so it refers
                // to the same analysis instance as the previous isosurface, or to the first
                // analysis when that had none.
                RiskIsosurface = lastIsosurface.DeepClone();
                RiskIsosurface.HookUpEvents();
                RiskIsosurface.Analysis = lastIsosurface.Analysis ?? (Project.Current.RiskAnalyses.Count > 0 ? Project.Current.RiskAnalyses[0] : null);
            }
            else
            {
                RiskIsosurface = new RiskIsosurface();
                // Without analyses in the project, Analysis stays null until a visibility change
                // retries.
                if(RiskIsosurface.Analysis == null && Project.Current.RiskAnalyses.Count > 0)
                {
                    RiskIsosurface.Analysis = Project.Current.RiskAnalyses[0];
                }
            }

            // Set on both paths, after the analysis is assigned.
            RiskIsosurface.AutoRegen = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs for any selection change on the wired combo box, so the map's range follows the
            // current isosurface's settings.
            RiskIsosurface.Map.SetVariableRange(RiskIsosurface);
        }

        private void RiskIsosurfaceUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires when the control is shown and when it is hidden. A rebuild happens only while
            // the isosurface has no analysis, and the linked rebuild keeps its other settings.
            if (RiskIsosurface == null || RiskIsosurface.Analysis == null)
            {
                CreateNewDataContext(linkToPrevious: true);
            }
        }
    }
}
