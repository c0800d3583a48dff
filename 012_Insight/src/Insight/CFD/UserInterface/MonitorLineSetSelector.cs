/*
 * Keeps the chosen monitor lines as a list in the control's DataContext and mirrors that list onto
 * the IsSelected flag of each monitor line in CFDProject.CurrentCFDProject. List-box selection
 * changes, the AllChecked toggle, the clear button and the control becoming visible each rebuild
 * or resync that list. They then raise ValueChanged so listeners can re-read MonitorLineSet. The
 * project's monitor lines are shared state: this control writes their IsSelected flags directly
 * and raises their IsSelected notifications so other bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Insight.CFD.PostProcessing;

namespace Insight.CFD.UserInterface
{
  /// <summary>
  /// Interaction logic for MonitorLineSetSelector.xaml
  /// </summary>
  public partial class MonitorLineSetSelector : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Backed by DataContext rather than a field so XAML bindings see the list; a DataContext of
    /// any other type reads back as null. Both property names are raised so bindings on either one
    /// refresh.
    /// </summary>
    public List<MonitorLine> MonitorLineSet
    {
      get { return DataContext as List<MonitorLine>; }
      set
      {
        DataContext = value;
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DataContext");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorLineSet");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public event EventHandler ValueChanged;
    private bool allChecked = false;
    /// <summary>
    /// Setting true puts every project line in the set; setting false empties it, even if it was
    /// already false. SelectAll and ClearSelection raise ValueChanged themselves, so listeners
    /// receive it twice for one assignment.
    /// </summary>
    public bool AllChecked
    {
      get
      {
        return allChecked;
      }
      set
      {
        allChecked = value;
        if (allChecked)
        {
          SelectAll();
        }
        else
        {
          ClearSelection();
        }
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllChecked");
        ValueChanged?.Invoke(this, new EventArgs());
      }
    }

    public MonitorLineSetSelector()
    {
      InitializeComponent();

    }

    /// <summary>
    /// On becoming visible, flags are resynced from the stored set, and a set whose count equals
    /// the project's line count is treated as "all". Only counts are compared, and that assignment
    /// replaces the set with the full project list.
    /// </summary>
    private void selectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue == true)
      {
        SetIsSelected();
        if (MonitorLineSet != null && MonitorLineSet.Count == CFDProject.CurrentCFDProject.MonitorLines.Count)
          AllChecked = true;
        ValueChanged?.Invoke(this, new EventArgs());
      }
    }

    /// <summary>
    /// Builds a fresh list from the current set plus added items minus removed ones, skipping
    /// non-MonitorLine items and duplicates; e.g. set {A, B}, added C, removed A gives {B, C}. A
    /// new list instance is assigned so the DataContext notifications fire.
    /// </summary>
    private void monitorsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      List<MonitorLine> toSet = new List<MonitorLine>();
      if (this.MonitorLineSet != null)
        toSet.AddRange(this.MonitorLineSet);
      MonitorLine ml;
      foreach (object o in e.AddedItems)
      {
        ml = o as MonitorLine;
        if (ml != null && !toSet.Contains(ml))
          toSet.Add(ml);
      }
      foreach (object o in e.RemovedItems)
      {
        ml = o as MonitorLine;
        if (ml != null && toSet.Contains(ml))
          toSet.Remove(ml);
      }
      this.MonitorLineSet = new List<MonitorLine>(toSet);
      SetIsSelected();
      ValueChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// The all-monitors box is unticked first so it no longer shows "all" once the set is emptied.
    /// </summary>
    private void buttonClearSelection_Click(object sender, RoutedEventArgs e)
    {
      if (AllChecked)
        checkBox_AllMonitors.IsChecked = false;
      ClearSelection();
    }

    /// <summary>
    /// Project lines absent from the set get false via Except, and lines in the set get true. Every
    /// project line is then notified, whether its flag changed or not.
    /// </summary>
    private void SetIsSelected()
    {
      List<MonitorLine> selected = new List<MonitorLine>();
      if (this.MonitorLineSet != null)
        selected.AddRange(this.MonitorLineSet);
      List<MonitorLine> notSelected = CFDProject.CurrentCFDProject.MonitorLines.Except(selected).ToList();
      selected.ForEach(m => m.IsSelected = true);
      notSelected.ForEach(m => m.IsSelected = false);
      CFDProject.CurrentCFDProject.MonitorLines.ToList().ForEach(m => m.NotifyChanged("IsSelected"));
    }

    /// <summary>
    /// The set becomes a copy of the project list, not the project's own collection.
    /// </summary>
    private void SelectAll()
    {
      foreach (MonitorLine ml in CFDProject.CurrentCFDProject.MonitorLines)
      {
        ml.IsSelected = true;
        ml.NotifyChanged("IsSelected");
      }
      this.MonitorLineSet = new List<MonitorLine>(CFDProject.CurrentCFDProject.MonitorLines);
      ValueChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Flags are reset only when a set exists; the list box selection and the set are cleared in
    /// either case.
    /// </summary>
    private void ClearSelection()
    {
      if (this.MonitorLineSet != null)
      {
        foreach (MonitorLine ml in CFDProject.CurrentCFDProject.MonitorLines)
        {
          ml.IsSelected = false;
          ml.NotifyChanged("IsSelected");
        }
      }
      monitorsListbox.SelectedItems.Clear();
      MonitorLineSet = new List<MonitorLine>();
      ValueChanged?.Invoke(this, new EventArgs());
    }

  }
}
