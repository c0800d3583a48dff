/*
 * Mirrors a line pick tool's selection for binding: each time the tool raises SelectionUpdated,
 * its SelectedLines are copied into a new collection, PropertyChanged is raised for SelectedLines,
 * and then LineSelectionChanged tells outside listeners. Reset swaps in an empty collection and
 * notifies bindings, but does not raise LineSelectionChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using Insight.ViewModels;
using Insight.UserInterface;

namespace Insight.CreateGeometry
{
    public partial class SelectLinesUC : UserControl, INotifyPropertyChanged
    {
        public ObservableCollection<Entity> SelectedLines { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler LineSelectionChanged;

        public SelectLinesUC()
        {
            SelectedLines = new ObservableCollection<Entity>();
            InitializeComponent();
            // Bindings in the control's own XAML resolve against this instance, so SelectedLines
            // can be bound directly.
            this.DataContext = this;
            linePickTool.SelectionUpdated += handleUpdatedSelection;
        }

        private void handleUpdatedSelection(object sender, EventArgs e)
        {
            // A new collection is assigned, not the old one refilled, so the PropertyChanged call
            // below is what lets bindings pick up the change.
            SelectedLines = new ObservableCollection<Entity>(linePickTool.SelectedLines);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedLines");
            LineSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            SelectedLines = new ObservableCollection<Entity>();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedLines");
        }
    }
}
