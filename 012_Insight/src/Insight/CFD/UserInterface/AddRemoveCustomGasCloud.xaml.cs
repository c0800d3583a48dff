/*
 * Lets the user build a custom gas cloud from a chosen variable, an inequality and a lower and
 * upper bound, and add it to the current CFD project. It also lets the user pick an existing cloud
 * and remove it. CloudAdded or CloudRemoved is raised afterwards. The control is its own
 * DataContext, so the XAML binds directly to SelectableVariables, SelectedVariable, LowerValue and
 * UpperValue. Each time its visibility changes, it rebuilds the variable list from the standard
 * wind variables or from the project's simulations, then reselects the closest match to the
 * previous choice through DefaultVariable.
 */
using Insight.Common;
using Insight.CFD.PostProcessing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for AddRemoveCustomGasCloud.xaml
    /// </summary>
    public partial class AddRemoveCustomGasCloud : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Determines whether the list of variables shown is restricted to only those variables in a Wind Model (true) or whether
        /// the variables of all simulations in the project are shown (false).  Default is False
        /// </summary>
        public bool VentilationOnlyMode
        {
            get { return (bool)GetValue(VentilationOnlyModeProperty); }
            set { SetValue(VentilationOnlyModeProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it defaults to false and has no change callback; a new
        /// value takes effect only when SetSelectableVariables next runs, which happens on a
        /// visibility change.
        /// </summary>
        internal static readonly DependencyProperty VentilationOnlyModeProperty = DependencyProperty.Register(
            "VentilationOnlyMode", typeof(bool), typeof(AddRemoveCustomGasCloud)
        );

        #endregion

        private PostVariable selectedVariable;
        private double lowerValue;
        /// <summary>
        /// Starts at 1.0 so a new cloud's default bounds are 0 to 1.
        /// </summary>
        private double upperValue = 1.0;



        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<PostVariable> SelectableVariables { get; set; }

        public PostVariable SelectedVariable
        {
            get { return selectedVariable; }
            set
            {
                selectedVariable = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
            }
        }

        public double LowerValue
        {
            get { return lowerValue; }
            set
            {
                lowerValue = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LowerValue");
            }
        }
        public double UpperValue
        {
            get { return upperValue; }
            set
            {
                upperValue = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UpperValue");
            }
        }

        public event EventHandler CloudAdded;

        public event EventHandler CloudRemoved;


        public AddRemoveCustomGasCloud()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach this control's own properties without a
            // separate view model.
            this.DataContext = this;
        }


        private void buttonAddCustom_Click(object sender, RoutedEventArgs e)
        {
            // GreaterThan is the fallback, used whenever neither the less-than item nor the
            // between item is selected.
            Inequalities inequality = Inequalities.GreaterThan;
            if (cboxItemLessThan.IsSelected) inequality = Inequalities.LessThan;
            else if (cboxItemBetween.IsSelected) inequality = Inequalities.Between;
            // Both bounds are passed whatever inequality is chosen.
            CustomGasCloud cgc = new CustomGasCloud(selectedVariable, inequality, LowerValue, UpperValue);
            // Duplicates are judged by CustomGasCloud.Equals against each cloud already in the
            // project; a match shows a message, adds nothing and does not raise CloudAdded.
            if (CFDProject.CurrentCFDProject.CustomGasClouds.Any(c => c.Equals(cgc)))
            {
                InsightApp.IssueInfo("This cloud already exists in the current project", "Custom Cloud");
                return;
            }
            cgc.AddToProject();
            CloudAdded?.Invoke(this, null);
        }


        /// <summary>
        /// Sets the ObservableCollection "SelectableVariables" of available variables. Also sets the actual "SelectedVariable" property.
        /// </summary>
        private void SetSelectableVariables(bool resetSelected = true)
        {
            // The old selection is captured before the list is replaced so DefaultVariable can
            // find its counterpart in the new list, which may hold different instances.
            PostVariable currentVariable = SelectedVariable;

            List<PostVariable> postVariables;
            if (VentilationOnlyMode)
            {
                postVariables = WindSimulation.StandardWindSimulationPostVariables();
            }
            else
            {
                postVariables = PostVariable.GetAllPostVariables(CFDProject.CurrentCFDProject.AllSimulations.ToList());
            }
            // When the project yields no variables, whether null or empty, the standard wind
            // variables are used instead.
            if (postVariables == null || postVariables.Count == 0)
            {
                postVariables = WindSimulation.StandardWindSimulationPostVariables();
            }
            // A new collection is assigned rather than the old one being refilled, so the property
            // change must be raised explicitly for bindings to see it.
            SelectableVariables = new ObservableCollection<PostVariable>(postVariables);
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectableVariables");
            SelectedVariable = DefaultVariable(currentVariable);
        }

        /// <summary>
        /// Picks the variable to select from "SelectableVariables", keeping the current variable where possible.
        /// </summary>
        private PostVariable DefaultVariable(PostVariable currentVariable = null)
        {
            if (SelectableVariables != null)
            {
                List<PostVariable> theVariables = SelectableVariables.ToList();
                if (currentVariable == null) { currentVariable = SelectedVariable; }
                // With nothing selected, a flammable gas variable is preferred, then a volume
                // fraction of any fluid other than air, then the first entry.
                if (currentVariable == null && theVariables.Count > 0)        //if no variable yet set, we need to figure a default out
                {
                    if (SelectableVariables.Any(pv => pv is FlammableGasPostVariable))
                    {
                        return SelectableVariables.First(pv => pv is FlammableGasPostVariable);
                    }
                    else if (SelectableVariables.Any(pv => (pv is VolumeFractionPostVariable) && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air)))
                    {
                        return SelectableVariables.First(pv => (pv is VolumeFractionPostVariable) && !(pv as VolumeFractionPostVariable).Fluid.Equals(Fluid.Air));
                    }
                    else if (SelectableVariables.Count > 0)
                    {
                        return SelectableVariables[0];
                    }
                    else
                    {
                        return null;
                    }
                }
                // With a previous variable, matching tries the same FullName, then equal value
                // functions, then the same BaseScalar, and finally the first entry; e.g. if the
                // old name is gone but an entry shares its BaseScalar, that entry is chosen. On an
                // empty list the predicates never run, so null is returned without touching
                // currentVariable.
                PostVariable newVar = theVariables.FirstOrDefault(v => (v.FullName == currentVariable.FullName));
                if (newVar == null) newVar = theVariables.FirstOrDefault(v => v.EqualValueFuncs(currentVariable));
                if (newVar == null) newVar = theVariables.FirstOrDefault(v => v.BaseScalar == currentVariable.BaseScalar);
                if (newVar == null && theVariables.Count > 0) return theVariables[0];
                return newVar;
            }
            return null;
        }


        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            popupAddCustomCloud.IsOpen = true;
            // Whenever the popup closes, the toggle button is unchecked so its state follows the
            // popup.
            popupAddCustomCloud.Closed += new EventHandler((senderClosed, eClosed) =>
            {
                buttonAdd.IsChecked = false;
            });
        }

        private void buttonRemoveCustom_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the combo box holds a CustomGasCloud; removal and the
            // CloudRemoved event happen only after a Yes answer.
            if (cboxCloudsToRemove.SelectedValue is CustomGasCloud)
            {
                var toRemove = cboxCloudsToRemove.SelectedValue as CustomGasCloud;
                if (InsightApp.IssueYesNoQuestion("Custom data for '" + toRemove + "' is about to be removed.\n\nAre you sure?", "Custom Cloud Remove") == MessageBoxResult.Yes)
                {
                    toRemove.RemoveFromProject();
                    CloudRemoved?.Invoke(this, null);
                }
            }
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            popupRemoveCustomCloud.IsOpen = true;
            popupRemoveCustomCloud.Closed += new EventHandler((senderClosed, eClosed) =>
            {
                buttonRemove.IsChecked = false;
            });
        }

        /// <summary>
        /// Occurs if we click a button inside a popup
        /// - Closes the popup.
        /// </summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when the sender is the Popup itself; any other sender leaves the popups as
            // they are.
            Popup fe = sender as Popup;
            if (fe != null)
            {
                fe.IsOpen = false;
            }
        }

        private void ComboboxVariable_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the variable combo box opens the add popup, or keeps it open.
            popupAddCustomCloud.IsOpen = true;
        }

        private void CboxCloudsToRemove_GotFocus(object sender, RoutedEventArgs e)
        {
            popupRemoveCustomCloud.IsOpen = true;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding, so the list reflects the project's current
            // simulations each time the control appears.
            SetSelectableVariables(false);
        }
    }
}
