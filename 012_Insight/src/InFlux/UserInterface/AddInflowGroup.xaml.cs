/*
 * Builds a new InflowGroup from inflows the user picks in a multi-select list box shown in a
 * popup. Each selection change rebuilds the button's summary text, sets the group's Inflows to the
 * selected non-group inflows and refreshes the viewport preview. CreateNewDataContext replaces the
 * group, removing the old group's labels and incrementing its numbered name. The base class
 * reaches the group through the Inflow override.
 */
using Insight;
using Insight.Common;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Markup;

namespace InFlux.UserInterface
{
    public partial class AddInflowGroup : BaseAddInflowUC, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        Insight.CFD.InflowGroup inflowGroup;

        /// <summary>
        /// Gives the base class access to the group through the shared Inflow property.
        /// </summary>
        public override Insight.CFD.Inflow Inflow { get { return InflowGroup; } }

        /// <summary>
        /// A plain auto-property, so its change is raised by hand at the end of the selection
        /// handler.
        /// </summary>
        public string InflowText { get; set; }

        public Insight.CFD.InflowGroup InflowGroup
        {
            get { return inflowGroup; }
            set
            {
                inflowGroup = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "InflowGroup");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
            }
        }

        /// <summary>
        /// Groups are filtered out so a group never contains another group. Before the list box
        /// exists, an empty list is returned.
        /// </summary>
        internal List<Insight.CFD.Inflow> SelectedInflows
        {
            get
            {
                if (this.listBoxInflows != null)
                    return this.listBoxInflows.SelectedItems.Cast<Insight.CFD.Inflow>().Where(inf => !(inf is Insight.CFD.InflowGroup)).ToList();
                else
                    return new List<Insight.CFD.Inflow>();
            }
        }

        public AddInflowGroup()
        {
            this.DataContext = this;
            InitializeComponent();
        }


        /// <summary>
        /// The group is nulled first, so CreateNewDataContext removes no labels and does not carry
        /// an old name forward.
        /// </summary>
        internal void Reset()
        {
            InflowGroup = null;
            listBoxInflows.UnselectAll();
            CreateNewDataContext();
        }

        public override void CreateNewDataContext()
        {
            string inflowName = "";
            if (InflowGroup != null)
            {
                AppViewModel.Viewport.RemoveLabel(InflowGroup.Label, false);
                AppViewModel.Viewport.RemoveLabel(InflowGroup.PreviewLabel, false);
                inflowName = InflowGroup.Name;
            }

            InflowGroup = new Insight.CFD.InflowGroup(null);

            // The name is changed only when the old name ends in digits and incrementing it gives
            // a different string; otherwise the constructor's name stays.
            if (Insight.Common.Utilities.StringHasNumbersAtEnd(inflowName))
            {
                string name = inflowName.AutoIncrementNumberedString();
                if (name != inflowName)
                    InflowGroup.Name = name;
            }
            listBoxInflows.UnselectAll();
        }

        /// <summary>
        /// Groups take no template, so this override does nothing.
        /// </summary>
        public override void SetTemplate(Insight.CFD.Inflow inflow)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonWindInflows_Click(object sender, RoutedEventArgs e)
        {
            popupInflows.IsOpen = true;
            // Unchecks the toggle button when the popup closes, so the button reflects the popup's
            // state.
            popupInflows.Closed += (senderClosed, eClosed) =>
            {
                buttonWindInflows.IsChecked = false;
            };
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = (sender as Popup);
            if (popup != null)
                popup.IsOpen = false;
        }

        private void ListBoxInflow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (sender as ListBox);

            // For selected items A and B, the builder holds "A, B, "; Trim gives "A, B," and
            // TrimEnd(',') gives "A, B".
            if (listBox.SelectedItems == null || listBox.SelectedItems.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Insight.CFD.Inflow insp in (sender as ListBox).SelectedItems.Cast<Insight.CFD.Inflow>().Where(inf => !(inf is Insight.CFD.InflowGroup)))
                {
                    sb.AppendFormat("{0}, ", insp.ToString());
                }
                InflowText = sb.ToString().Trim().TrimEnd(',');
                buttonWindInflows.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Colors.Black);
            }
            else
            {
                // With nothing selected, a placeholder is shown in gray.
                InflowText = "Select Inflows";
                buttonWindInflows.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Colors.Gray);
            }
            // The field is tested so that no group is changed and no preview is drawn before a
            // group exists.
            if (this.inflowGroup != null)
            {
                InflowGroup.Inflows = SelectedInflows;

                InfluxUI.InFluxUserInterface.UpdatePreview();
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "InflowText");
        }

        /// <summary>
        /// Forwards the base class's change requests to this control's own PropertyChanged event.
        /// </summary>
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }

    }
}
