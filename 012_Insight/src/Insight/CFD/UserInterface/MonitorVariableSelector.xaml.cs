/*
 * A header control for a monitor-point data view: the user picks one post-processing variable, a
 * subset of monitor points and, for transient results, a time mode of start, at a time, final or
 * peak. GenerateData turns those choices into the Data array and announces it through DataChanged.
 * Property setters, list-box and combobox handlers, project switches, point moves and
 * solar-radiation changes all funnel into GenerateData. The Hold flag blocks regeneration while
 * SetFrom copies another header's state, and UnsubscribeEvents detaches the static and project
 * events the constructor hooks. The chosen variable's hash code is stored in CFDAppSetup.Singleton
 * so a newly built header reopens on the same variable.
 */
namespace Insight.CFD.UserInterface
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using InFlux;
  using InFlux.ViewModels;
  using Insight.CFD.PostProcessing;

  /// <summary>
  /// Interaction logic for MonitorPointDataHeader.xaml
  /// </summary>
  public partial class MonitorPointDataHeader : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Registered with a default of true; the CLR wrapper below only calls GetValue and SetValue,
    /// so bindings that set the value skip it.
    /// </summary>
    internal static readonly DependencyProperty ShowPlotButtonProperty = DependencyProperty.Register(
      "ShowPlotButton", typeof(bool), typeof(MonitorPointDataHeader), new PropertyMetadata(true));

    public bool ShowPlotButton
    {
      get { return (bool)GetValue(ShowPlotButtonProperty); }
      set { SetValue(ShowPlotButtonProperty, value); }
    }

    /// <summary>
    /// Defaults to false, unlike ShowPlotButton.
    /// </summary>
    internal static readonly DependencyProperty ShowAutoHideProperty = DependencyProperty.Register(
     "ShowAutoHide", typeof(bool), typeof(MonitorPointDataHeader), new PropertyMetadata(false));

    public bool ShowAutoHide
    {
      get { return (bool)GetValue(ShowAutoHideProperty); }
      set { SetValue(ShowAutoHideProperty, value); }
    }

    /// <summary>
    /// [Time][Monitor]
    /// </summary>
    public float?[,] Data { get; set; }

    public string MonitorPointString { get; set; }


    /// <summary>
    /// While true, GenerateData and list-box selection handling do nothing; only SetFrom sets and
    /// clears it.
    /// </summary>
    bool Hold = false;
    /// <summary>
    /// The project whose SolarRadiationChanged is hooked, kept so the handler can be removed from
    /// that same project after CurrentCFDProject changes.
    /// </summary>
    CFDProject subscribedProject;

    /// <summary>
    /// True clears and then reselects every list item; false leaves the current list selection
    /// untouched. The point-count text is refreshed in both cases.
    /// </summary>
    public bool SelectAllPoints
    {
      get { return selectAllPoints; }
      set
      {
        selectAllPoints = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectAllPoints");
        if (selectAllPoints)
        {
          this.listBoxMonitorPoints.UnselectAll();
          this.listBoxMonitorPoints.SelectAll();
        }
        this.UpdateMonitorPointString();
      }
    }

    bool autoHide = false;
    /// <summary>
    /// Toggling changes which simulations ReportingSimulations returns, so data is regenerated at
    /// once.
    /// </summary>
    public bool AutoHide
    {
      get { return autoHide; }
      set
      {
        autoHide = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoHide");
        this.GenerateData();
      }
    }

    /// <summary>
    /// True only when a variable is chosen and at least one completed simulation is transient and
    /// valid for that variable.
    /// </summary>
    public bool TransientVisible
    {
      get
      {
        return this.SelectedVariable != null && CFDProject.CurrentCFDProject.AllCompletedSimulations.Any(w => w.Simulation.IsTransient == true && this.SelectedVariable.IsValid(w));
      }
    }

    double selectedTime;
    /// <summary>
    /// Regenerates only when the value really changes and the at-time mode is active, because the
    /// other modes ignore SelectedTime.
    /// </summary>
    public double SelectedTime
    {
      get { return selectedTime; }
      set
      {
        bool timeChanged = this.selectedTime != value;
        this.selectedTime = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedTime");

        if (this.comboboxitemAtTime.IsSelected && timeChanged)
          this.GenerateData();
      }
    }

    /// <summary>
    /// Start gives 0, at-time gives SelectedTime clamped at 0 (e.g. -3 gives 0, 12.5 gives 12.5),
    /// and final or peak give float.MaxValue.
    /// </summary>
    internal float RequestedTime
    {
      get
      {
        if (this.comboboxitemStart.IsSelected)
          return 0;
        else if (this.comboboxitemAtTime.IsSelected)
          return (float)Math.Max(this.SelectedTime, 0);
        else
          return float.MaxValue;
      }
    }

    /// <summary>
    /// Without applicable transient data, final values are always requested, whatever the combobox
    /// shows.
    /// </summary>
    internal bool RequestFinalData
    {
      get
      {
        return (!this.TransientVisible) || this.comboboxitemFinal.IsSelected;
      }
    }

    public ObservableCollection<PostVariable> UniqueVariables { get; set; }

    PostVariable selectedVariable;
    /// <summary>
    /// Besides storing the value, the setter records its hash code for later headers, refreshes
    /// TransientVisible and regenerates data.
    /// </summary>
    public PostVariable SelectedVariable
    {
      get
      {
        return selectedVariable;
      }
      set
      {
        selectedVariable = value;
        if (value != null)
          CFDAppSetup.Singleton.MonitorPointWindowSelectedVariableHashCode = value.GetHashCode();
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedVariable");
        NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TransientVisible");
        this.GenerateData();
      }
    }

    /// <summary>
    /// Only points whose purpose is DataCollection are returned, so the count can be below the list
    /// box's selection count.
    /// </summary>
    public List<MonitorPoint> SelectedMonitorPoints
    {
      get
      {
        List<MonitorPoint> selected = new List<MonitorPoint>();
        for (int i = 0; i < this.listBoxMonitorPoints.SelectedItems.Count; i++)
          selected.Add(this.listBoxMonitorPoints.SelectedItems[i] as MonitorPoint);
        return selected.Where(mp => mp.Purpose == MonitorPurpose.DataCollection).ToList();
      }
    }

    /// <summary>
    /// A new list is built on each read; with AutoHide on, simulations lacking data for the
    /// selected variable are dropped.
    /// </summary>
    public List<CFDSimulationWrapper> ReportingSimulations
    {
      get
      {
        List<CFDSimulationWrapper> result = CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList();
        if (AutoHide)
          result = result.Where(s => s.HasDataFor(this.SelectedVariable)).ToList();
        return result;
      }
    }

    public bool PeakTransientSelected { get { return this.comboboxitemPeakValue.IsSelected; } }

    public bool HasData
    {
      get
      {
        return Data != null && Data.Length > 0;
      }
    }

    public bool HasReportingSimulations
    {
      get
      {
        return ReportingSimulations != null && ReportingSimulations.Count > 0;
      }
    }

    public event EventHandler DataChanged;

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler PlotClicked;

    private bool selectAllPoints = true;

    /// <summary>
    /// The stored hash is read before GetUniquePostVariables because that method may assign
    /// SelectedVariable, whose setter overwrites the stored hash. At least one completed simulation
    /// is required, since Max over an empty sequence throws. The selected time starts at the
    /// largest simulation end time rounded up, e.g. 59.2 gives 60. DataContext is set before
    /// InitializeComponent so bindings resolve against this control. GenerateData does nothing here
    /// because the control is not loaded yet.
    /// </summary>
    public MonitorPointDataHeader()
    {
      //  This is awkward, but it allows us to read CFDAppSetup.Singleton.MonitorPointWindowSelectedVariableHashCode properly.
      {
        int hash = CFDAppSetup.Singleton.MonitorPointWindowSelectedVariableHashCode;

        this.GetUniquePostVariables();

        this.selectedTime = Math.Ceiling(CFDProject.CurrentCFDProject.AllCompletedSimulations.Max(s => s.Settings.MaxTime));
        this.DataContext = this;

        this.InitializeComponent();
        this.SelectedVariable = this.UniqueVariables.FirstOrDefault(pv => pv.GetHashCode() == hash);
      }

      // Falls back to the first variable when no stored hash matches; this requires
      // UniqueVariables to be non-empty.
      if (this.SelectedVariable == null)
        this.SelectedVariable = this.UniqueVariables[0];

      this.SelectAllPoints = true;

      // PointMoved is a static event, so it holds a reference to this control until
      // UnsubscribeEvents removes the handler.
      AppViewModel.Current.ProjectChanged += Current_ProjectChanged;
      Insight.CFD.PostProcessing.MonitorPoint.PointMoved += this.MonitorPoint_PointMoved;
      this.subscribedProject = CFDProject.CurrentCFDProject;
      this.subscribedProject.SiteConditions.SolarRadiationChanged += this.SiteConditions_SolarRadiationChanged;
    }

    /// <summary>
    /// Variables are collected in first-seen order across all completed simulations. A variable is
    /// skipped if its value functions equal one already held or if its FullName is already taken.
    /// E.g. sim A offers T and V, and sim B offers an equal T plus another variable also named V;
    /// the result is T, V. The current selection is then kept if an equal variable remains;
    /// otherwise the first one is chosen.
    /// </summary>
    private void GetUniquePostVariables()
    {
      this.UniqueVariables = new ObservableCollection<PostVariable>();

      foreach (CFDSimulationWrapper wrapper in CFDProject.CurrentCFDProject.AllCompletedSimulations)
        for (int i = 0; i < wrapper.ObservableVariables.Count; ++i)
          if (!this.UniqueVariables.Any(pv => wrapper.ObservableVariables[i].EqualValueFuncs(pv)))
          {
            if (!this.UniqueVariables.Any(pv => wrapper.ObservableVariables[i].FullName == pv.FullName))
            {
              //   Checking FullName here - do not allow two variables with sam full name.
              this.UniqueVariables.Add(wrapper.ObservableVariables[i]);
            }
          }

      NotifyPropertyChanged.Raise(this.PropertyChanged, this, "UniqueVariables");

      if (this.SelectedVariable == null || !this.UniqueVariables.Any(pv => this.SelectedVariable.EqualValueFuncs(pv)))
        this.SelectedVariable = this.UniqueVariables[0];
    }

    /// <summary>
    /// Skipped while Hold is set, while simulations are updating post data, or before the control
    /// is loaded. Peak mode asks for per-point maxima with no time. Other modes pass float.MaxValue
    /// for final data or RequestedTime otherwise.
    /// </summary>
    internal void GenerateData()
    {
      if (!Hold && !CFDSimulationWrapper.UpdatingPostData && IsLoaded)
      {
        this.Data = this.comboboxitemPeakValue.IsSelected ?
          CFDSimulationWrapper.GetMonitorDataMax(this.ReportingSimulations, this.SelectedMonitorPoints.ToList<Monitor>(), this.SelectedVariable, "value") :
           CFDSimulationWrapper.GetMonitorData(this.ReportingSimulations, this.SelectedMonitorPoints.ToList<Monitor>(), this.SelectedVariable, "value",
            this.RequestFinalData ? float.MaxValue : this.RequestedTime);
        DataChanged?.Invoke(this, null);
      }
    }

    /// <summary>
    /// The solar-radiation subscription moves to the new project before data is regenerated. All
    /// points are reselected only if the user had chosen "all".
    /// </summary>
    private void Current_ProjectChanged(object sender, EventArgs e)
    {
      if (this.subscribedProject != null)
        this.subscribedProject.SiteConditions.SolarRadiationChanged -= this.SiteConditions_SolarRadiationChanged;
      this.subscribedProject = CFDProject.CurrentCFDProject;
      this.subscribedProject.SiteConditions.SolarRadiationChanged += this.SiteConditions_SolarRadiationChanged;
      if (SelectAllPoints)
      {
        this.listBoxMonitorPoints.SelectAll();
      }
      GenerateData();
    }

    /// <summary>
    /// E.g. 1 gives "1 point selected" and 3 gives "3 points selected". The count reads 0 while the
    /// list box has not been created yet.
    /// </summary>
    private void UpdateMonitorPointString()
    {
      int count = this.listBoxMonitorPoints == null ? 0 : this.SelectedMonitorPoints.Count;
      this.MonitorPointString = count.ToString() + (count == 1 ? " point" : " points") + " selected";
      NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "MonitorPointString");
    }

    private void popup_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Controls.Primitives.Popup popup = sender as System.Windows.Controls.Primitives.Popup;
      if (popup != null)
        popup.IsOpen = false;
    }

    private void comboboxTransient_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.GenerateData();
    }

    /// <summary>
    /// Opens the points popup and unchecks the toggle button once the popup closes.
    /// </summary>
    private void buttonMonitorPoints_Click(object sender, RoutedEventArgs e)
    {
      this.popupMonitorPoints.IsOpen = true;
      popupMonitorPoints.Closed += delegate (object senderClosed, EventArgs eClosed)
      {
        this.buttonMonitorPoints.IsChecked = false;
      };
    }

    private void MonitorPoint_PointMoved(object sender, EventArgs e)
    {
      GenerateData();
    }

    private void listBoxMonitorPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!Hold)
      {
        this.UpdateMonitorPointString();
        GenerateData();
      }
    }

    private void buttonPlot_Click(object sender, RoutedEventArgs e)
    {
      PlotClicked?.Invoke(this, null);
    }

    /// <summary>
    /// Hold blocks the regeneration each setter would trigger, so DataChanged fires once at the end
    /// with the copied data. The other header's variable must match one here by hash code, since
    /// First throws otherwise. "All points" is detected by comparing counts only. Data is
    /// deep-cloned so the two headers never share one array.
    /// </summary>
    internal void SetFrom(MonitorPointDataHeader another)
    {
      this.Hold = true;

      this.SelectedVariable = this.UniqueVariables.First(pv => pv.EqualHashCodes(another.SelectedVariable));

      List<MonitorPoint> otherSelectedPoints = another.SelectedMonitorPoints;
      if (otherSelectedPoints.Count == this.listBoxMonitorPoints.Items.Count)
      {
        //  Other points in all points, so set 'all points' selection
        this.SelectAllPoints = true;
        //  Don't update String since SelectAllPoints will update it.
      }
      else
      {
        //  Other set don't equal all points, so set the list selection.
        this.SelectAllPoints = false;
        this.listBoxMonitorPoints.SelectedItems.Clear();
        foreach (MonitorPoint mp in otherSelectedPoints)
          this.listBoxMonitorPoints.SelectedItems.Add(mp);
        this.UpdateMonitorPointString();
      }

      this.Data = Insight.Common.Utilities.DeepClone(another.Data);

      //  Transient or static data header?
      if (another.TransientVisible)
      {
        //  Transient header.
        this.SelectedTime = another.SelectedTime;
        // Peak is checked first because a transient header in peak mode does not report
        // RequestFinalData. A header in at-time mode with SelectedTime at or below 0 reports
        // RequestedTime 0, so it is copied as start mode.
        if (another.PeakTransientSelected)
          this.comboboxitemPeakValue.IsSelected = true;
        else if (another.RequestFinalData)
          this.comboboxitemFinal.IsSelected = true;
        else if (another.RequestedTime == 0)
          this.comboboxitemStart.IsSelected = true;
        else
          this.comboboxitemAtTime.IsSelected = true;
      }
      //  Else is static data header and don't need to touch transient controls.

      this.Hold = false;
      DataChanged?.Invoke(this, null);
    }

    /// <summary>
    /// Only variables whose base scalar is G depend on solar radiation, so others skip
    /// regeneration.
    /// </summary>
    private void SiteConditions_SolarRadiationChanged(object sender, EventArgs e)
    {
      if (this.SelectedVariable.BaseScalar == Scalar.G)
        this.GenerateData();
    }

    /// <summary>
    /// Call this during client code instead of relying on garbage collection to call it.
    /// </summary>
    internal void UnsubscribeEvents()
    {
      // Each handler the constructor or a project switch attached is removed here; the project
      // handler is detached from the project it was attached to.
      AppViewModel.Current.ProjectChanged -= this.Current_ProjectChanged;
      if (this.subscribedProject != null)
        this.subscribedProject.SiteConditions.SolarRadiationChanged -= this.SiteConditions_SolarRadiationChanged;
      Insight.CFD.PostProcessing.MonitorPoint.PointMoved -= this.MonitorPoint_PointMoved;
    }
  }
}
