/*
 * A WPF control that is its own data context and holds the RiskContour being set up, three plane
 * choices and tables that give display text for enum values. Choosing a plane replaces the
 * contour's plane with one built from that plane's Z axis and updates the shown coordinate string.
 * CreateNewDataContext removes the previous contour's preview label. It then either deep-clones
 * that contour or builds a fresh one on the first plane option, using the project's first risk
 * analysis if there is one. Both paths turn on AutoRegen. When the control's visibility changes
 * while it has no contour or no analysis, it rebuilds linked to the previous contour.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Insight;
using Insight.Maths;
using Insight.UserInterface;
using Insight.Risk.PostProcessing;
using Insight.Risk;
using Insight.ViewModels;
using Insight.Common;
using Insight.PostProcessing;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddRiskContour.xaml
    /// </summary>
    public partial class AddRiskContour : UserControl, INotifyPropertyChanged
    {

        RiskContour riskContour = new RiskContour();
        public RiskContour RiskContour
        {
            get => riskContour;
            set
            {
                riskContour = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(RiskContour) );
            }
        }

        public ObservableCollection<UserPlane> PlaneOptions { get; set; } 
        UserPlane selectedUserPlane;
        public UserPlane SelectedUserPlane
        {
            get => selectedUserPlane;
            set
            {
                selectedUserPlane = value;
                // The setter dereferences both the new value and RiskContour, so neither may be
                // null. This is why CreateNewDataContext assigns a new contour before selecting a
                // plane.
                RiskContour.Plane = new Insight.Maths.SimplePlane( selectedUserPlane.Plane.AxisZ );
                CurrentCoordinateString = selectedUserPlane.CoordinateString;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(SelectedUserPlane) );
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, "CurrentCoordinateString" );
            }
        }

        string currentCoordinateString;
        public string CurrentCoordinateString
        {
            get => currentCoordinateString;
            set
            {
                currentCoordinateString = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(CurrentCoordinateString) );
            }
        }

        /// <summary>
        /// Unlike the isosurface control's table, this one includes Probability.
        /// </summary>
        public Dictionary<RiskDataType, string> DataTypeDescription { get; } = new Dictionary<RiskDataType, string>()
        {
            { RiskDataType.Scenario,        "Scenario" },
            { RiskDataType.Frequency,       "Frequency" },
            { RiskDataType.Risk,            "Risk" },
            { RiskDataType.Probability,     "Probability" }
        };

        public Dictionary<OffsetSystem, string> OffsetSystemDescription { get; } = new Dictionary<OffsetSystem, string>()
        {
            { OffsetSystem.Global, "Global" },
            { OffsetSystem.Domain, "Domain" }
        };

        public Dictionary<ExceedanceType, string> ExceedanceTypeDict { get; } = new Dictionary<ExceedanceType, string>()
        {
            { ExceedanceType.GreaterThan, "Greater than"},
            { ExceedanceType.LessThan, "Less than" }
        };

        public AddRiskContour()
        {
            // Built before InitializeComponent and CreateNewDataContext, because the latter
            // indexes PlaneOptions[0] and the bindings read the collection on load.
            PlaneOptions = new ObservableCollection<UserPlane>() {
                new UserPlane(Plane.XY, "XY Plane", "Z"),
                new UserPlane(Plane.YZ, "YZ Plane", "X"),
                new UserPlane(Plane.ZX, "ZX Plane", "Y")
            };

            // Set before InitializeComponent so XAML bindings resolve against this control's
            // properties.
            DataContext = this;
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode( this ))
            {
                CreateNewDataContext( linkToPrevious: false );
            }
        }
        internal void Reset()
        {
            CreateNewDataContext( linkToPrevious: false );
        }
        internal void CreateNewDataContext(bool linkToPrevious = true)
        {
            // The field initializer makes this non-null on the first call, so even the first
            // rebuild removes a preview label.
            var lastContour = RiskContour;
            if (lastContour != null)
            {
                AppViewModel.Viewport.RemoveLabel(lastContour.PreviewLabel, autoInvalidateViewport: false);
            }

            if( linkToPrevious && lastContour != null )
            {
                // The clone keeps every setting of the previous contour. Events are hooked on the
                // clone, and the analysis falls back to the project's first when the previous
                // contour had none.
                RiskContour = lastContour.DeepClone();
                RiskContour.HookUpEvents();
                RiskContour.Analysis = lastContour.Analysis ?? (Project.Current.RiskAnalyses.Count > 0 ? Project.Current.RiskAnalyses[0] : null);
            }
            else
            {
                RiskContour = new RiskContour();
                // Selects the XY option, which also sets the new contour's plane and the
                // coordinate string.
                SelectedUserPlane = PlaneOptions[0];
                RiskContour.PlaneOffset = new LengthPoint( 1 );
                // With no analyses in the project, Analysis stays null. A later visibility change
                // then retries with a linked rebuild.
                if( RiskContour.Analysis == null && Project.Current.RiskAnalyses.Count > 0)
                {
                    RiskContour.Analysis = Project.Current.RiskAnalyses[0];
                }
            }

            RiskContour.AutoRegen = true;

        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RiskContourUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires on both showing and hiding. A rebuild happens only while no analysis is
            // attached, for example when analyses were added after the control was created.
            if (RiskContour == null || RiskContour.Analysis == null )
            {
                CreateNewDataContext( linkToPrevious: true);
            }
        }
    }
}
