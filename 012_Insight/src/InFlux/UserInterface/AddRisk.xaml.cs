/*
 * A WPF form control for setting up a risk analysis, held as LayoutRoot's data context.
 * comboBoxAutoInclude chooses which simulations count: index 0 is inflow (dispersion), 1 is fire,
 * 2 is ventilation, and any other index is all simulations. The index drives both the analysis's
 * Include flags and the list of selectable post variables. SetSelectableVariables rebuilds that
 * list whenever the index changes, the control's visibility changes or a new analysis is created.
 * DefaultVariable then picks a selection that follows the previous variable where it can.
 * SelectedVariable writes through to the analysis.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Insight;
using Insight.ViewModels;

using Insight.CFD;
using Insight.Risk;
using InFlux.ViewModels;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddRisk.xaml
    /// </summary>
    public partial class AddRisk : UserControl, INotifyPropertyChanged
    {
        public RiskAnalysis RiskAnalysis
        {
            get
            {
                return LayoutRoot.DataContext as RiskAnalysis;
            }
        }

        /// <summary>
        /// Starts true, so SelectedSimulations returns every project simulation until the user
        /// turns it off.
        /// </summary>
        bool selectAll = true;
        public bool SelectAll
        {
            get { return selectAll; }
            set
            {
                selectAll = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectAll");
            }
        }

        List<CFDSimulationWrapper> selectedSimulations = new List<CFDSimulationWrapper>();
        public List<CFDSimulationWrapper> SelectedSimulations
        {
            get
            {
                // A new list is built on each call. With SelectAll off it comes from the list box
                // selection, where any item that is not a CFDSimulationWrapper becomes null
                // through the as cast.
                if (SelectAll)
                {
                    return CFDProject.CurrentCFDProject.AllSimulations.ToList();
                }
                List<CFDSimulationWrapper> simList = new List<CFDSimulationWrapper>();
                foreach (object o in listBoxSimulations.SelectedItems)
                {
                    simList.Add(o as CFDSimulationWrapper);
                }
                return simList;
            }
        }

        /// <summary>
        /// Replaced as a whole by SetSelectableVariables, which raises the change notification
        /// itself.
        /// </summary>
        public ObservableCollection<PostVariable> SelectableVariables { get; set; }

        PostVariable selectedVariable;
        public PostVariable SelectedVariable
        {
            get { return this.selectedVariable; }
            set
            {
                this.selectedVariable = value;
                // Written into the current analysis as well; with no analysis, the value is only
                // stored here.
                if (RiskAnalysis != null)
                    RiskAnalysis.Variable = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
            }
        }

        private void RiskUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SelectedSimulations == null)
                CreateNewDataContext();

            // Order of priority: ventilation only when the project has ventilation simulations and
            // no fire or inflow ones (index 2); otherwise any inflow (0); otherwise any fire (1);
            // otherwise the combo is left as it is. A project with ventilation and fire but no
            // inflow gets index 1. If the index actually changes,
            // ComboBoxAutoInclude_SelectionChanged also runs and sets the same flags.
            if (CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0 && CFDProject.CurrentCFDProject.FireAndInflowSimulations.Count == 0)
            {
                comboBoxAutoInclude.SelectedIndex = 2;
                RiskAnalysis.IncludeVentilationSimulations = true;
                RiskAnalysis.IncludeDispersionSimulations = false;
                RiskAnalysis.IncludeFireSimulations = false;
            }
            else if (CFDProject.CurrentCFDProject.InflowSimulations.Count > 0)
            {
                comboBoxAutoInclude.SelectedIndex = 0;
                RiskAnalysis.IncludeVentilationSimulations = false;
                RiskAnalysis.IncludeDispersionSimulations = true;
                RiskAnalysis.IncludeFireSimulations = false;
            }
            else if (CFDProject.CurrentCFDProject.FireSimulations.Count > 0)
            {
                comboBoxAutoInclude.SelectedIndex = 1;
                RiskAnalysis.IncludeVentilationSimulations = false;
                RiskAnalysis.IncludeDispersionSimulations = false;
                RiskAnalysis.IncludeFireSimulations = true;
            }

            SetSelectableVariables(true);
        }

        private void SetSelectableVariables(bool resetSelected = true)
        {
            if (comboBoxAutoInclude != null)
            {
                // Captured before the list is replaced, so DefaultVariable can look for the same
                // variable in the new list.
                PostVariable currentVariable = SelectedVariable;

                List<PostVariable> workingList = new List<PostVariable>();
                if (comboBoxAutoInclude.SelectedIndex == 0)
                    workingList = PostVariable.GetAllPostVariables(CFDProject.CurrentCFDProject.InflowSimulations.ToList<CFDSimulationWrapper>());
                else if (comboBoxAutoInclude.SelectedIndex == 1)
                    workingList = PostVariable.GetAllPostVariables(CFDProject.CurrentCFDProject.FireSimulations.ToList<CFDSimulationWrapper>());
                else if (comboBoxAutoInclude.SelectedIndex == 2)
                    workingList = PostVariable.GetAllPostVariables(CFDProject.CurrentCFDProject.VentilationSimulations.ToList());
                else
                    workingList = PostVariable.GetAllPostVariables(CFDProject.CurrentCFDProject.AllSimulations.ToList());

                // When the chosen simulations offer no variables, the standard wind post variables
                // are used instead.
                if (workingList == null || workingList.Count == 0)
                    workingList = WindSimulation.StandardWindSimulationPostVariables();

                // Age of air is kept only for the ventilation choice; elsewhere the first variable
                // based on it is removed.
                if (comboBoxAutoInclude.SelectedIndex != 2)
                {
                    if (workingList.Any(p => p.BaseScalar == Scalar.AgeOfAir))
                    {
                        workingList.Remove(workingList.First(p => p.BaseScalar == Scalar.AgeOfAir));
                    }
                }

                SelectableVariables = new ObservableCollection<PostVariable>(workingList);
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");

                if (resetSelected)
                    SelectedVariable = DefaultVariable(currentVariable);

            }
        }

        /// <summary>
        /// Returns null when there is no list or the list is empty. Otherwise it falls back to
        /// SelectedVariable when no variable is passed in.
        /// </summary>
        private PostVariable DefaultVariable(PostVariable currentVariable = null)
        {
            if (SelectableVariables != null)
            {
                if (currentVariable == null)
                    currentVariable = SelectedVariable;

                // With nothing to follow, the order of preference is the G scalar, then a
                // flammable-gas variable, then a volume fraction of any fluid other than air, then
                // the first entry.
                if (currentVariable == null && SelectableVariables.Count > 0)
                {
                    if (SelectableVariables.Any(pv => pv.BaseScalar == Scalar.G))
                        return SelectableVariables.First(pv => pv.BaseScalar == Scalar.G);
                    else if (SelectableVariables.Any(pv => pv is FlammableGasPostVariable))
                        return SelectableVariables.First(pv => pv is FlammableGasPostVariable);
                    else if (SelectableVariables.Any(pv => pv is VolumeFractionPostVariable && !((pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air))))
                        return SelectableVariables.First(pv => pv is VolumeFractionPostVariable && !((pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air)));
                    else if (SelectableVariables.Count > 0)
                        return SelectableVariables[0];
                    return null;
                }

                // The previous variable is matched in turn by full name, by EqualValueFuncs, and
                // by base scalar. For example, a variable whose name differs but whose base scalar
                // is the same is still kept; failing every match, the first entry is chosen.
                PostVariable match = SelectableVariables.FirstOrDefault(v => v.FullName == currentVariable.FullName);

                if (match == null)
                {
                    match = SelectableVariables.FirstOrDefault(v => v.EqualValueFuncs(currentVariable));
                }

                if (match == null)
                {
                    match = SelectableVariables.FirstOrDefault(v => v.BaseScalar == currentVariable.BaseScalar);
                }

                if (match == null && SelectableVariables.Count > 0)
                {
                    return SelectableVariables[0];
                }
                return match;

            }
            return null;
        }

        private void ComboBoxAutoInclude_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flags are written only once the control is loaded and an analysis exists. An
            // index outside 0 to 2 clears all three, while the variables are rebuilt in every
            // case.
            if (this.IsLoaded && RiskAnalysis != null)
            {
                RiskAnalysis.IncludeDispersionSimulations = (comboBoxAutoInclude.SelectedIndex == 0);
                RiskAnalysis.IncludeFireSimulations = (comboBoxAutoInclude.SelectedIndex == 1);
                RiskAnalysis.IncludeVentilationSimulations = (comboBoxAutoInclude.SelectedIndex == 2);
            }
            SetSelectableVariables(true);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public AddRisk()
        {
            this.InitializeComponent();

            // Unlike the other add-item controls, there is no design-mode check here, so an
            // analysis is always created.
            CreateNewDataContext();
        }

        internal void Reset()
        {
            LayoutRoot.DataContext = null;
            SelectedVariable = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new RiskAnalysis();

            // Clearing the selection means DefaultVariable chooses by preference rather than
            // following the previous analysis's variable.
            SelectedVariable = null;
            SetSelectableVariables(true);
        }

        private void BoxSelector_QuickBoxToolActivated(object sender, EventArgs e)
        {
            // The preview is hidden while the quick-box tool is active, if the preview box is
            // checked.
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(false, AddItemViewModel.AddItemType.RiskAnalysis);
        }

        private void BoxSelector_QuickBoxToolDeactivated(object sender, EventArgs e)
        {
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(true, AddItemViewModel.AddItemType.RiskAnalysis);
        }
    }
}
