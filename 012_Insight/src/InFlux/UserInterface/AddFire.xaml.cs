/*
 * A form control that collects the settings for adding a fire: selected ventilation simulations,
 * inflows, a fluid component, expansion, transient and output options, and a name prefix and
 * suffix. The control is its own DataContext, so the XAML binds straight to these properties, and
 * each setter raises PropertyChanged. When the list selections change, the summary texts shown on
 * the popup buttons are rebuilt. A change to the inflows also narrows FluidComponents to the
 * fluids that every selected inflow group shares. Reset and visibility changes select the first
 * item in an empty list, which in turn triggers the same selection handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Insight;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using InFlux.UserInterface;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddFire.xaml
    /// </summary>
    public partial class AddFire : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Builds a new list on every read from the list box's current selection, so callers get a
        /// snapshot and not a live view.
        /// </summary>
        public List<CFDSimulationWrapper> SelectedVentilationSimulations
        {
            get
            {
                return listBoxVentilation.SelectedItems.Cast<CFDSimulationWrapper>().ToList();
            }
        }

        public List<Inflow> SelectedInflows
        {
            get
            {
                return listBoxInflows.SelectedItems.Cast<Inflow>().ToList();
            }
        }

        /// <summary>
        /// Defaults to 0.05 percent by volume until the user or a binding changes it.
        /// </summary>
        private VolumeFraction expansionConcentration = new VolumeFraction(0.05f, VolumeFractionUnit.percentVolume);
        public VolumeFraction ExpansionConcentration
        {
            get
            {
                return this.expansionConcentration;
            }
            set
            {
                this.expansionConcentration = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "ExpansionConcentration");
            }
        }

        Fluid selectedFluid;
        public Fluid SelectedFluid
        {
            get
            {
                return this.selectedFluid;
            }
            set
            {
                this.selectedFluid = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "SelectedFluid");
            }
        }

        ObservableCollection<Fluid> fluidComponents;
        public ObservableCollection<Fluid> FluidComponents
        {
            get
            {
                return this.fluidComponents;
            }
            set
            {
                this.fluidComponents = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "FluidComponents");
            }
        }

        /// <summary>
        /// True when any expansion option after the first is chosen; index 0 means no expansion.
        /// </summary>
        public bool Expand
        {
            get
            {
                return this.comboBoxExpansionType.SelectedIndex > 0;
            }
        }

        /// <summary>
        /// This setter does not notify, so UpdateVentilationText raises PropertyChanged for it by
        /// hand.
        /// </summary>
        public string VentilationText { get; set; }

        private Time timeDuration = new Time(60);
        public Time TimeDuration
        {
            get
            {
                return timeDuration;
            }
            set
            {
                this.timeDuration = value;
                NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TimeDuration");
            }
        }

        public bool TransientSelected
        {
            get
            {
                return itemTransient.IsSelected;
            }
        }

        public string InflowsText { get; set; }

        /// <summary>
        /// DataContext is assigned before InitializeComponent, so the XAML bindings use this
        /// control as their source when they are created.
        /// </summary>
        public AddFire()
        {
            this.DataContext = this;

            InitializeComponent();
        }

        internal void Reset()
        {
            ResetSelections();
          
        }
        
        #region  Event Handlers

        /// <summary>
        /// Opens the list popup, and the Closed handler unchecks the toggle button again whenever
        /// the popup closes.
        /// </summary>
        private void buttonVentilation_Click(object sender, RoutedEventArgs e)
        {
            popupVentilation.IsOpen = true;
            popupVentilation.Closed += new EventHandler((senderClosed, eClosed) => buttonVentilation.IsChecked = false);
        }

        private void buttonInflows_Click(object sender, RoutedEventArgs e)
        {
            popupInflows.IsOpen = true;
            popupInflows.Closed += new EventHandler((senderClosed, eClosed) => buttonInflows.IsChecked = false);
        }
        
        /// <summary>
        /// Only closes the sender when it is a Popup; other senders are ignored.
        /// </summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Popup)
                (sender as Popup).IsOpen = false;
        }

        private void ListBoxVentilation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateVentilationText();
        }

        /// <summary>
        /// The text is refreshed first, and then the fluid list and transient scheme are recomputed
        /// from the new inflow selection.
        /// </summary>
        private void ListBoxInflows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateInflowText();
            HandleChangeToInflows();
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Lists the names of selected simulations that have no Simulation or are not flagged
        /// Crashed. For example, if A and B are selected from two items and neither has crashed,
        /// the text is "All Ventilation"; if B has crashed, it is "A". With one item only, its name
        /// is shown, because "All" needs more than one. If nothing is selected or every selected
        /// item has crashed, the placeholder is shown in gray.
        /// </summary>
        private void UpdateVentilationText()
        {
            if (listBoxVentilation != null && listBoxVentilation.SelectedItems != null && listBoxVentilation.SelectedItems.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                int count = 0;
                foreach (CFDSimulationWrapper simWrap in listBoxVentilation.SelectedItems)
                {
                    if (simWrap.Simulation == null || !simWrap.Simulation.Status.HasFlag(SimulationStatus.Crashed))
                    {
                        sb.AppendFormat("{0}, ", simWrap.SimulationName);
                        count++;
                    }
                }

                if (count > 0)
                {
                    // "A, B, " is trimmed to "A, B," and then loses its trailing comma to become
                    // "A, B".
                    this.VentilationText = (count == listBoxVentilation.Items.Count && count > 1) ? "All Ventilation" : sb.ToString().Trim().TrimEnd(',');
                    buttonVentilation.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    this.VentilationText = "Select Ventilation";
                    buttonVentilation.Foreground = new SolidColorBrush(Colors.Gray);
                }
            }
            else
            {
                this.VentilationText = "Select Ventilation";
                buttonVentilation.Foreground = new SolidColorBrush(Colors.Gray);
            }

            NotifyPropertyChanged.Raise(this.PropertyChanged, this, "VentilationText");
        }

        /// <summary>
        /// Works like UpdateVentilationText, but no inflow is filtered out, so the "All Inflows"
        /// test compares the raw selected count with the item count.
        /// </summary>
        private void UpdateInflowText()
        {
            if (listBoxInflows != null && listBoxInflows.SelectedItems != null && listBoxInflows.SelectedItems.Count > 0)
            {
                if (listBoxInflows.SelectedItems.Count == listBoxInflows.Items.Count && listBoxInflows.Items.Count > 1)
                {
                    InflowsText = "All Inflows";
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Inflow inflow in listBoxInflows.SelectedItems)
                    {
                        sb.AppendFormat("{0}, ", inflow.Name);
                    }
                    InflowsText = sb.ToString().Trim().TrimEnd(',');
                }
                buttonInflows.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                InflowsText = "Select Inflow";
                buttonInflows.Foreground = new SolidColorBrush(Colors.Gray);
            }

            NotifyPropertyChanged.Raise(this.PropertyChanged, this, "InflowsText");
        }

        /// <summary>
        /// Clears both lists and selects the first item again when the current project has any.
        /// That fires the SelectionChanged handlers, which refresh the texts and the fluid list.
        /// Prefix and Suffix go back to empty strings.
        /// </summary>
        public void ResetSelections()
        {
            listBoxVentilation.UnselectAll();
            if (listBoxVentilation != null && listBoxVentilation.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0)
                listBoxVentilation.SelectedIndex = 0;

            listBoxInflows.UnselectAll();
            if (listBoxInflows != null && listBoxInflows.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.Inflows.Count > 0)
                listBoxInflows.SelectedIndex = 0;
            this.Prefix = "";
            this.Suffix = "";
        }

        /// <summary>
        /// With no inflows selected, the fluid choice is cleared and the transient scheme returns
        /// to index 0. Otherwise the inflows are grouped by Fluid, and the component list of the
        /// first inflow in each group is intersected with FluidComparer, stopping early once
        /// nothing is shared. For example, groups with components {X, Y} and {Y, Z} leave {Y}.
        /// </summary>
        private void HandleChangeToInflows()
        {
            if (SelectedInflows == null || SelectedInflows.Count == 0)
            {
                FluidComponents = new ObservableCollection<Fluid>();
                comboBoxTransientScheme.SelectedIndex = 0;
                SelectedFluid = null;
                return;
            }
            // Keep a copy of what the previous fluid selection was (if any exists)
            Fluid previousSelection = SelectedFluid;
            // Group the selected inflows by their fluids
            var fluidGroups = SelectedInflows.GroupBy(inf => inf.Fluid);
            
            // Grab a list of all the components in the first fluid
            List<Fluid> commonSelected = fluidGroups.First().ToList().First().GetAllFluids(true);

            FluidComparer comparer = new FluidComparer();
            
            foreach (var fluidGrouping in fluidGroups)
            { 
                if (fluidGrouping == fluidGroups.First())
                    continue;

                List<Fluid> componentSet = fluidGrouping.ToList().First().GetAllFluids(true);
                commonSelected = componentSet.Intersect(commonSelected, comparer).ToList();
                if (commonSelected.Count == 0)
                    break;
            }

            // Distinct uses default equality to drop repeated entries left by the intersection.
            FluidComponents = new ObservableCollection<Fluid>(commonSelected.Distinct().ToList());

            if (FluidComponents.Count == 0)
            {
                SelectedFluid = null;
            }
            else
            {
                // The previous fluid is kept if it is still offered (Contains uses default
                // equality); otherwise the first shared component is chosen.
                if (previousSelection != null && FluidComponents.Contains(previousSelection))
                    SelectedFluid = previousSelection;
                else
                    SelectedFluid = FluidComponents[0];
            }

            int prevTransientSelect = comboBoxTransientScheme.SelectedIndex;
            // Index 1 is chosen when at least one selected inflow is transient, and index 0
            // otherwise.
            comboBoxTransientScheme.SelectedIndex = (SelectedInflows.Any(inf => inf.IsTransient)) ? 1 : 0;
            // The expander is opened only when this recalculation actually changed the scheme, so
            // the user sees the automatic switch.
            if (prevTransientSelect != comboBoxTransientScheme.SelectedIndex)
            {
                if (!transientExpander.IsExpanded)
                    transientExpander.IsExpanded = true;
            }
        }
        #endregion
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs on both show and hide. It selects the first item in an empty list when the project
        /// has items, then refreshes both texts, because a selection that is already set raises no
        /// SelectionChanged.
        /// </summary>
        private void FireUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listBoxInflows != null && listBoxInflows.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.Inflows.Count > 0)
                listBoxInflows.SelectedIndex = 0;

            if (listBoxVentilation != null && listBoxVentilation.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0)
                listBoxVentilation.SelectedIndex = 0;

            UpdateVentilationText();
            UpdateInflowText();
        }



        /// <summary>
        /// Maps the output scheme to a save time increment: indexes 0 and 1 give 1, 2 gives 2, 3
        /// gives 5, 4 gives 10. Index 5, any other index, or a missing combo box gives
        /// float.MaxValue.
        /// </summary>
        internal float SaveTimeIncrement
        {
            get
            {
                if (comboBoxOutputScheme != null)
                {
                    switch (comboBoxOutputScheme.SelectedIndex)
                    {
                        case 0: return 1.0f;
                        case 1: return 1.0f;
                        case 2: return 2.0f;
                        case 3: return 5.0f;
                        case 4: return 10.0f;
                        case 5: return float.MaxValue;
                    }
                }
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Only output scheme index 0 gives a step increment of 1; every other case gives
        /// float.MaxValue. Index 0 therefore sets both increments to 1, while index 1 sets only the
        /// time increment.
        /// </summary>
        internal float SaveStepIncrement
        {
            get
            {
                if (comboBoxOutputScheme != null)
                {
                    switch (comboBoxOutputScheme.SelectedIndex)
                    {
                        case 0: return 1.0f;
                        default: return float.MaxValue;
                    }
                }
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Notifies on every set; ResetSelections sets it back to an empty string.
        /// </summary>
        public string Prefix
        {
            get
            {
                return this.prefix;
            }
            set
            {
                this.prefix = value;
                NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Prefix");
            }
        }

        public string Suffix
        {
            get
            {
                return this.suffix;
            }
            set
            {
                this.suffix = value;
                NotifyPropertyChanged.Raise(this.PropertyChanged, this, "Suffix");
            }
        }

        /// <summary>
        /// Both start empty, so the bound text boxes never show null.
        /// </summary>
        string prefix = "";
        string suffix = "";






    }
}
