/*
 * Backs a WPF panel for setting up a dispersion case. The user picks ventilation simulations and
 * inflows in two popup list boxes, and the control is its own DataContext, so the XAML binds to
 * its properties. Selecting inflows rebuilds the caption on the inflow toggle button. It also
 * recomputes FluidComponents as the fluids shared by every selected inflow's fluid, keeping the
 * chosen fluid where it can. The output-scheme, expansion-type and transient choices are read
 * straight from named controls by the properties that callers query. Reset and visibility changes
 * restore a default first selection in each list and refresh both captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using Insight;
using Insight.CFD;
using Insight.CFD.UserInterface;
using Insight.Common.Units;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace InFlux.UserInterface
{
    public partial class AddDispersion : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Initial values the bound fields show until the user edits them. Reset only touches the
        /// list selections, Prefix and Suffix, so these values carry over across Reset.
        /// </summary>
        private VolumeFraction expansionConcentration = new VolumeFraction(0.05f, VolumeFractionUnit.percentVolume);
        private Time timeDuration = new Time(60);
        private Fluid selectedFluid;
        private ObservableCollection<Fluid> fluidComponents;

        public AddDispersion()
        {
            // Setting DataContext before InitializeComponent lets the XAML bindings resolve
            // against this control's own properties as soon as they are created.
            this.DataContext = this;
            InitializeComponent();
        }

        internal void Reset()
        {
            ResetSelections();
        }

        public List<CFDSimulationWrapper> SelectedVentilationSimulations
        {
            // Builds a new list from the current selection on each read, so callers get a snapshot
            // rather than a live view.
            get { return listBoxVentilation.SelectedItems.Cast<CFDSimulationWrapper>().ToList(); }
        }

        public List<Inflow> SelectedInflows
        {
            get { return listBoxInflows.SelectedItems.Cast<Inflow>().ToList(); }
        }

        public VolumeFraction ExpansionConcentration
        {
            get { return expansionConcentration; }
            set { expansionConcentration = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ExpansionConcentration"); }
        }

        public Fluid SelectedFluid
        {
            get { return selectedFluid; }
            set { selectedFluid = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedFluid"); }
        }

        public ObservableCollection<Fluid> FluidComponents
        {
            get { return fluidComponents; }
            set { fluidComponents = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FluidComponents"); }
        }

        public bool Expand
        {
            // True for any expansion type after the first entry. Index 0, and -1 when nothing is
            // selected, both give false.
            get { return comboBoxExpansionType.SelectedIndex > 0; }
        }

        /// <summary>
        /// Plain auto-property with no notification of its own. UpdateVentilationText raises the
        /// change itself after assigning it, and UpdateInflowText does the same for InflowsText.
        /// </summary>
        public string VentilationText
        { get; set; }

        public Time TimeDuration
        {
            get { return timeDuration; }
            set { timeDuration = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "TimeDuration"); }
        }

        public bool TransientSelected
        {
            get { return itemTransient.IsSelected; }
        }

        public string InflowsText
        { get; set; }

        private string prefix = "";
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Prefix"); }
        }

        private string suffix = "";
        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Suffix"); }
        }
        
        /// <summary>
        /// Maps the output-scheme combo index to a save interval. Indexes 0 and 1 give 1, and
        /// indexes 2 to 6 give 2, 5, 10, 30 and 60. float.MaxValue is returned for any other index,
        /// including -1 with nothing selected, and before the combo exists.
        /// </summary>
        internal float SaveTimeIncrement
        {
            get
            {
                if (this.comboBoxOutputScheme != null)
                {
                    switch (comboBoxOutputScheme.SelectedIndex)
                    {
                        case 0: return 1;
                        case 1: return 1;
                        case 2: return 2;
                        case 3: return 5;
                        case 4: return 10;
                        case 5: return 30;
                        case 6: return 60;
                        default: return float.MaxValue;                            
                    }
                }
                else
                {
                    return float.MaxValue;
                }
            }
        }

        /// <summary>
        /// Only scheme index 0 yields 1 here, so index 0 is the one choice that gives both a step
        /// and a time increment of 1. Every other index, and a missing combo, yields
        /// float.MaxValue.
        /// </summary>
        internal float SaveStepIncrement
        {
            get
            {
                if (this.comboBoxOutputScheme != null)
                {
                    return this.comboBoxOutputScheme.SelectedIndex == 0 ? 1 : float.MaxValue;
                }
                else
                {
                    return float.MaxValue;
                }
            }
        }

        private void buttonVentilation_Click(object sender, RoutedEventArgs e)
        {
            // Opens the ventilation popup and, once it closes, unchecks the toggle button so the
            // button state follows the popup.
            this.popupVentilation.IsOpen = true;
            this.popupVentilation.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                this.buttonVentilation.IsChecked = false;
            };
        }

        private void buttonInflows_Click(object sender, RoutedEventArgs e)
        {
            this.popupInflows.IsOpen = true;
            this.popupInflows.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                this.buttonInflows.IsChecked = false;
            };
        }
        
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Closes whichever Popup raised the event; senders of any other type are ignored.
            System.Windows.Controls.Primitives.Popup popUp = sender as System.Windows.Controls.Primitives.Popup;
            if (popUp != null)
                popUp.IsOpen = false;
        }

        private void ListBoxVentilation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateVentilationText();
        }

        private void ListBoxInflows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the inflows also changes which fluids can be chosen, so the caption refresh
            // is followed by recomputing FluidComponents.
            UpdateInflowText();
            HandleChangeToInflows();
        }

        private void UpdateVentilationText()
        {
            // Builds the caption from the selected simulations, leaving out any whose Simulation
            // has the Crashed flag; a null Simulation still counts. Example: three listed, all
            // selected, none crashed gives count 3, equal to Items.Count, so the caption is All
            // Ventilation. If one of them is crashed, count is 2 and the caption lists the two
            // names.
            if (this.listBoxVentilation != null && this.listBoxVentilation.SelectedItems != null && this.listBoxVentilation.SelectedItems.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                int count = 0;
                foreach (CFDSimulationWrapper sim in this.listBoxVentilation.SelectedItems)
                {
                    if (sim.Simulation == null || !sim.Simulation.Status.HasFlag(SimulationStatus.Crashed))
                    {
                        builder.AppendFormat("{0}, ", sim.SimulationName);
                        count++;
                    }
                }
                if (count > 0)
                {
                    // Trim then TrimEnd drop the trailing separator: "A, B, " becomes "A, B," and
                    // then "A, B". A list with a single item never shows All Ventilation, because
                    // count must exceed 1.
                    this.VentilationText = count == this.listBoxVentilation.Items.Count && count > 1 ? "All Ventilation" : builder.ToString().Trim().TrimEnd(',');
                    buttonVentilation.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else
                {
                    this.VentilationText = "Select Ventilation";
                    // Gray marks the placeholder caption. It is used both when only crashed
                    // simulations are selected and when nothing is selected.
                    buttonVentilation.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
            else
            {
                this.VentilationText = "Select Ventilation";
                buttonVentilation.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
            
            // Raised once at the end of every path, because VentilationText has no notifying
            // setter.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "VentilationText");
        }

        private void UpdateInflowText()
        {
            if (this.listBoxInflows != null && this.listBoxInflows.SelectedItems != null && this.listBoxInflows.SelectedItems.Count > 0)
            {
                // Unlike the ventilation caption, inflows are not filtered, so selecting every
                // item in a list of two or more gives All Inflows.
                if (this.listBoxInflows.SelectedItems.Count == this.listBoxInflows.Items.Count && this.listBoxInflows.Items.Count > 1)
                {
                    this.InflowsText = "All Inflows";
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (Inflow inf in this.listBoxInflows.SelectedItems)
                    {
                        builder.AppendFormat("{0}, ", inf.Name);        
                    }
                    this.InflowsText = builder.ToString().Trim().TrimEnd(',');
                }
                buttonInflows.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                this.InflowsText = "Select Inflow";
                buttonInflows.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "InflowsText");
        }

        public void ResetSelections()
        {
            // Clears both lists, then selects the first entry whenever the current project has any
            // ventilation simulations or inflows, so the panel starts with one of each chosen.
            // Selecting an inflow fires SelectionChanged, which recomputes the fluid list. Prefix
            // and Suffix are emptied, while ExpansionConcentration and TimeDuration keep their
            // values.
            this.listBoxVentilation.UnselectAll();
            if (listBoxVentilation != null && listBoxVentilation.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0)
            {
                this.listBoxVentilation.SelectedIndex = 0;
            }
            this.listBoxInflows.UnselectAll();
            if (listBoxInflows != null && listBoxInflows.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.Inflows.Count > 0)
            {
                this.listBoxInflows.SelectedIndex = 0;
            }
            this.Prefix = "";
            this.Suffix = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void DispersionUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fills an empty selection with the first item when the project has one, then
            // refreshes both captions whether or not a selection was made here.
            if (listBoxInflows != null && listBoxInflows.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.Inflows.Count > 0)
            {
                this.listBoxInflows.SelectedIndex = 0;
            }
            if (listBoxVentilation != null && listBoxVentilation.SelectedItems.Count == 0 && CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0)
            {
                this.listBoxVentilation.SelectedIndex = 0;
            }
            UpdateVentilationText();
            UpdateInflowText();
        }

        private void HandleChangeToInflows()
        {
            // Computes the fluids shared by every selected inflow. Inflows are grouped by their
            // Fluid, and the first inflow of each group supplies GetAllFluids(true). These lists
            // are intersected with FluidComparer, and the loop stops once nothing is shared.
            // Example: groups whose lists are {A, B, C} and {B, C, D} leave {B, C}.
            if (this.SelectedInflows == null || this.SelectedInflows.Count == 0)
            {
                this.FluidComponents = new ObservableCollection<Fluid>();
                this.SelectedFluid = null;
            }
            else
            {
                // Saved before FluidComponents is replaced so the user's choice can survive the
                // rebuild.
                Fluid curSelectedFluid = this.SelectedFluid;

                // Get list of common components from all fluids
                var fluidGroups = SelectedInflows.GroupBy(inf => inf.Fluid);
                List<Fluid> commonFluids = fluidGroups.First().ToList().First().GetAllFluids(true);
                FluidComparer comparer = new FluidComparer();
                foreach (var fluidGroup in fluidGroups)
                {
                    if (fluidGroup == fluidGroups.First())
                        continue;
                    // Intersect yields the elements of this group's list that the comparer finds
                    // in the running list, without duplicates and in this group's order.
                    commonFluids = fluidGroup.ToList().First().GetAllFluids(true).Intersect(commonFluids, comparer).ToList();

                    if (commonFluids.Count == 0)
                        break;
                }

                this.FluidComponents = new ObservableCollection<Fluid>(commonFluids.Distinct().ToList());
                // Keeps the previous fluid if the new collection holds it by default equality;
                // Contains does not use FluidComparer. Otherwise the first shared fluid is
                // selected, or null when none is shared.
                if (this.FluidComponents.Count == 0)
                    this.SelectedFluid = null;
                else if (curSelectedFluid != null && this.FluidComponents.Contains(curSelectedFluid))
                    this.SelectedFluid = curSelectedFluid;
                else
                    this.SelectedFluid = this.FluidComponents[0];
            }
        }
    }
}
