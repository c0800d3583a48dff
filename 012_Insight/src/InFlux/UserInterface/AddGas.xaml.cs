/*
 * Backs a WPF panel for defining a gas either as a single fluid or as a mixture of components with
 * volume fractions. The mixture keeps its Components and VolumeFractions arrays parallel, with
 * NumComponents as their count. Each add or remove rewrites both arrays and calls CalcProperties.
 * SetComponents then rebuilds the bound Components list, and SetRemainingConcentration proposes
 * the unused fraction as the next concentration. Index 1 of comboBoxType selects the pure-gas
 * view, and the concentration checks treat a value of 1.0 as 100 %vol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Insight;
using Insight.CFD;
using Insight.Common.Units;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace InFlux.UserInterface
{   
    /// <summary>
    /// Display pair for one mixture entry, built by SetComponents from matching indexes of the
    /// mixture's arrays. Assigning its properties does not change the mixture.
    /// </summary>
    public class Component
    {
        public Fluid Fluid { get; set; }
        public VolumeFraction Concentration { get; set; }

        public Component(Fluid fluid, VolumeFraction concentration)
        {
            Fluid = fluid;
            Concentration = concentration;
        }
    }

    public partial class AddGas : UserControl, INotifyPropertyChanged
    {
        private Fluid singleComponentFluid = new Fluid(Fluid.Air);
        private Fluid selectedTemplate;
        private FluidMixture fluidMixture = new FluidMixture("Mixture");
        private ObservableCollection<Component> components = new ObservableCollection<Component>();
        private Fluid selectedComponent = Fluid.Air;
        private VolumeFraction concentration = new VolumeFraction(1.0f, VolumeFractionUnit.percentVolume);

        public AddGas()
        {
            // The mixture and the remaining concentration are prepared before DataContext and
            // InitializeComponent, so bindings first see filled-in values. While comboBoxType is
            // still null, PureGasSelected reports true.
            this.CreateNewDataContext();
            this.SetComponents();
            this.SetRemainingConcentration();
            this.DataContext = this;
            InitializeComponent();          
        }

        private void SetComponents()
        {            
            // Replaces the collection rather than clearing it. Components has no setter, so the
            // raised Components notice is how bindings pick up the new instance. The loop relies
            // on NumComponents matching the array lengths.
            this.components = new ObservableCollection<Component>();
            for (int i = 0; i < this.fluidMixture.NumComponents; i++)
            {
                this.components.Add(new Component(this.fluidMixture.Components[i], this.fluidMixture.VolumeFractions[i]));
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Components");                        
        }

        public Fluid SingleComponentFluid
        {
            get { return this.singleComponentFluid; }
            set { this.singleComponentFluid = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "SingleComponentFluid"); }
        }

        public FluidMixture FluidMixture
        {
            get { return this.fluidMixture; }
            set
            {
                // Assigning a new mixture also rebuilds the component list and resets the proposed
                // concentration to whatever the new mixture leaves free.
                this.fluidMixture = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "FluidMixture");
                this.SetComponents();
                this.SetRemainingConcentration();
            }
        }

        public ObservableCollection<Component> Components
        {
            get { return this.components; }
        }

        public Fluid SelectedTemplate
        {
            get { return this.selectedTemplate; }
            // A non-null template replaces SingleComponentFluid with a new Fluid built from it.
            // Setting null leaves SingleComponentFluid as it is.
            set { this.selectedTemplate = value; if (this.selectedTemplate != null) this.SingleComponentFluid = new Fluid(this.SelectedTemplate); NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedTemplate"); }
        }

        public Fluid SelectedComponent
        {
            get { return this.selectedComponent; }
            set { this.selectedComponent = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedComponent"); }
        }

        public VolumeFraction Concentration
        {
            get { return this.concentration; }
            set { this.concentration = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Concentration"); }
        }

        public bool PureGasSelected
        {
            // The two visibility properties below are computed from this, so
            // comboBoxType_SelectionChanged re-announces all three when the type changes.
            get { return this.comboBoxType == null || this.comboBoxType.SelectedIndex == 1; }
        }

        public Visibility PureGasVisibility
        {
            get { return this.PureGasSelected ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility GasMixtureVisibility
        {
            get { return this.PureGasSelected ? Visibility.Collapsed : Visibility.Visible; }
        }

        internal void Reset()
        {
            this.CreateNewDataContext();
        }

        public void CreateNewDataContext()
        {
            // Resets the pure-gas fluid and template and selects Air as the next component. It
            // also starts a new mixture named Mixture, whose setter rebuilds Components and
            // Concentration. The type combo is left untouched.
            this.SingleComponentFluid = new Fluid(Fluid.Air);
            this.SelectedTemplate = null;
            this.FluidMixture = new FluidMixture("Mixture");
            this.SelectedComponent = Fluid.Air;
        }

        private void comboBoxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PureGasSelected");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PureGasVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GasMixtureVisibility");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected entry by its Fluid, then rebuilds the list and proposes the
            // freed fraction as the next concentration.
            if (this.listBox_Components.SelectedValue != null)
            {
                Component comp = this.listBox_Components.SelectedValue as Component;
                this.RemoveComponentFromMixture(comp);
                this.SetComponents();
                this.SetRemainingConcentration();
            }
        }

        private void addSelectedComponent_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: a negative value, a value above 1.0, a mixture already at 1.0
            // within 1e-5, then a sum that would pass 1.0. In the last case, answering Yes
            // replaces Concentration with the remainder before adding. Example: fractions 0.6 and
            // 0.3 sum to 0.9, and adding 0.2 would give 1.1, so Yes lowers it to 0.1 and the
            // mixture reaches 1.0.
            if (this.SelectedComponent != null)
            {                
                if (this.Concentration.Value < 0.0f)
                {   
                    InsightApp.IssueError("The selected concentration must be greater than zero.", "Concentration Error", true);
                    return;
                }
                else if (this.Concentration.Value > 1.0f)
                {                    
                    InsightApp.IssueError("The selected concentration must be less than 100 %vol", "Concentration Error", true);
                    return;
                }
                else if (this.fluidMixture.VolumeFractions.Sum(vf => vf.Value) >= 1.0f - 1e-5f)
                {                    
                    InsightApp.IssueError("The current volume fractions in the gas mixture equal 100 %vol.\n\nNo further components can be added to the mixture.", "Concentration Error", true);
                    return;                                        
                }
                else if (this.fluidMixture.VolumeFractions.Sum(vf => vf.Value) + this.Concentration.Value > 1.0f)
                {
                    if (InsightApp.IssueYesNoQuestion("The selected concentration would result in the total concentration of the gas mixture exceeding 100%.\n\nAdjust the concentration to the maximum allowable value?", "Concentration Error") ==  MessageBoxResult.Yes)
                        this.SetRemainingConcentration();            
                    else
                        return;
                }

                this.AddComponentToMixture(this.SelectedComponent);
                this.SetComponents();
                this.SetRemainingConcentration();
            }
            else
            {
                InsightApp.IssueError("Please select a gas to add to the mixture.", "Component Error", true);
            }
        }

        private void SetRemainingConcentration()
        {
            // Proposes the fraction still unassigned, keeping the current unit; fractions summing
            // to 0.7 give 0.3.
            this.Concentration = new VolumeFraction(1.0f - this.FluidMixture.VolumeFractions.Sum(vf => vf.Value), this.Concentration.Unit);
        }

        private void AddComponentToMixture(Fluid component)
        {
            // A fluid already present has its fraction raised by Concentration rather than being
            // listed twice, so 0.5 plus 0.2 gives 0.7. A new fluid is appended to both arrays at
            // the same index, and NumComponents grows by one. CalcProperties runs after either
            // path.
            if (this.FluidMixture.Components.Contains(component)) // if it already exists then simply increment the volume fraction
            {
                int index = Array.IndexOf(this.FluidMixture.Components, component);                
                this.FluidMixture.VolumeFractions[index] = new VolumeFraction(this.FluidMixture.VolumeFractions[index].Value + this.Concentration.Value, this.FluidMixture.VolumeFractions[index].Unit);
            }
            else // otherwise add the fluid and volume fraction to the list of components and fractions
            {
                List<Fluid> fluids = this.FluidMixture.Components.ToList();
                List<VolumeFraction> vFractions = this.FluidMixture.VolumeFractions.ToList();

                fluids.Add(component);
                vFractions.Add(this.Concentration);

                this.FluidMixture.Components = fluids.ToArray();
                this.FluidMixture.VolumeFractions = vFractions.ToArray();
                this.FluidMixture.NumComponents++;
            }

            this.FluidMixture.CalcProperties();
        }

        private void RemoveComponentFromMixture(Component component)
        {
            // Finds the fluid's index and removes it from both arrays so they stay aligned, then
            // decrements NumComponents and recalculates. A fluid that is not found leaves the
            // mixture unchanged.
            if (this.FluidMixture.Components.Contains(component.Fluid))
            {
                int index = Array.IndexOf(this.FluidMixture.Components, component.Fluid);                               
                List<Fluid> fluids = this.FluidMixture.Components.ToList();
                List<VolumeFraction> vFractions = this.FluidMixture.VolumeFractions.ToList();

                fluids.RemoveAt(index);
                vFractions.RemoveAt(index);

                this.FluidMixture.Components = fluids.ToArray();
                this.FluidMixture.VolumeFractions = vFractions.ToArray();
                this.FluidMixture.NumComponents--;
                this.FluidMixture.CalcProperties();
            }       
        }
    }
}
