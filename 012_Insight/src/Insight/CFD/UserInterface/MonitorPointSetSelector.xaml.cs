/*
 * Lets the user pick a subset of the project's monitor points. The subset is stored as the
 * control's DataContext and copied onto each point's IsSelected flag. List box selection changes,
 * the AllChecked toggle and the control becoming visible each rebuild the subset as a new list.
 * Each of these paths also refreshes the IsSelected flags and raises ValueChanged so listeners can
 * read MonitorPointSet.
 */
namespace Insight.CFD.UserInterface
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Insight.CFD.PostProcessing;

    /// <summary>
    /// Interaction logic for MonitorPointSetSelector.xaml
    /// </summary>
    public partial class MonitorPointSetSelector : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Carries no data, so handlers read MonitorPointSet to get the new subset.
        /// </summary>
        public event EventHandler ValueChanged;

        public MonitorPointSetSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings in the view follow the subset because it lives in DataContext. A null or
        /// non-list DataContext reads back as null.
        /// </summary>
        public List<MonitorPoint> MonitorPointSet
        {
            get { return DataContext as List<MonitorPoint>; }
            set
            {
                DataContext = value;
                PropertyChanged.RaiseFromUI(this, "DataContext");
                PropertyChanged.RaiseFromUI(this, "MonitorPointSet");
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public bool AllChecked
        {
            get { return allChecked; }
            // SelectAll and ClearSelection raise ValueChanged themselves, and this setter then
            // raises it once more.
            set
            {
                allChecked = value;
                if (allChecked)
                {
                    SelectAll();
                }
                else
                    ClearSelection();
                PropertyChanged.RaiseFromUI(this, "AllChecked");
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }
        private bool allChecked;

        private void selectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The flags are refreshed first, and then only the counts are compared. For
                // example, a set of 3 points in a project of 3 points turns AllChecked on, which
                // replaces the set with the project's full list.
                SetIsSelected();
                // if the set holds every monitor point
                if (MonitorPointSet != null && MonitorPointSet.Count == CFDProject.CurrentCFDProject.MonitorPoints.Count)
                    AllChecked = true;

                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        private void monitorsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts from a copy of the current set, because the event arguments list only what
            // was added and removed. For example, set {A, B} with C added and A removed gives {B,
            // C}.
            List<MonitorPoint> changedMonitors = new List<MonitorPoint>(); 
            if (MonitorPointSet != null)
                changedMonitors.AddRange(MonitorPointSet);

            MonitorPoint pt;
            foreach (object o in e.AddedItems)
            {
                pt = o as MonitorPoint;
                if (pt != null && !changedMonitors.Contains(pt))
                    changedMonitors.Add(pt);
            }
            foreach (object o in e.RemovedItems)
            {
                pt = o as MonitorPoint;
                if (pt != null && changedMonitors.Contains(pt))
                    changedMonitors.Remove(pt);
            }

            MonitorPointSet = new List<MonitorPoint>(changedMonitors);
            SetIsSelected();
            ValueChanged?.Invoke(this, new EventArgs());
        }

        private void SetIsSelected()
        {
            List<MonitorPoint> changedMonitors = new List<MonitorPoint>();
            if (MonitorPointSet != null)
                changedMonitors.AddRange(MonitorPointSet);
            // Every project point outside the set is cleared, so no flag is left over from an
            // earlier set.
            List<MonitorPoint> notSelected = CFDProject.CurrentCFDProject.MonitorPoints.Except(changedMonitors).ToList();

            changedMonitors.ForEach(m => m.IsSelected = true);
            notSelected.ForEach(m => m.IsSelected = false);

            CFDProject.CurrentCFDProject.MonitorPoints.ToList().ForEach(mp => mp.NotifyChanged("IsSelected"));
        }

        private void SelectAll()
        {
            foreach (MonitorPoint mp in CFDProject.CurrentCFDProject.MonitorPoints)
            {
                mp.IsSelected = true;
                mp.NotifyChanged("IsSelected");
            }
            MonitorPointSet = new List<MonitorPoint>(CFDProject.CurrentCFDProject.MonitorPoints);
            ValueChanged?.Invoke(this, new EventArgs());
        }

        private void ClearSelection()
        {
            // Flags are reset only when a set exists, but the list box selection and the set are
            // emptied either way.
            if (MonitorPointSet != null)
            {
                foreach (MonitorPoint mp in CFDProject.CurrentCFDProject.MonitorPoints)
                {
                    mp.IsSelected = false;
                    mp.NotifyChanged("IsSelected");
                }
            }

            monitorsListbox.SelectedItems.Clear();
            MonitorPointSet = new List<MonitorPoint>();
            ValueChanged?.Invoke(this, new EventArgs());
        }
    }
}
