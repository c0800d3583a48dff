/*
 * A WPF control gathers the input for new monitor points in one of five modes chosen by
 * methodCombobox: single point, free list, line, area grid or volume grid. The control is its own
 * DataContext and raises PropertyChanged by hand through NotifyPropertyChanged.RaiseFromUI.
 * Changing an endpoint or a count regenerates SelectedMonitorPoints through UpdateLineLocations,
 * UpdateAreaLocations or UpdateVolumeLocations. Each of those hides the preview, rebuilds the list
 * and then refreshes the preview through InFluxUserInterface. CreateNewDataContext and
 * MethodComboBox_SelectionChanged share the same sequence: remove the old viewport labels, replace
 * the selections, regenerate for the current mode and re-notify.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using devDept.Geometry;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using static InFlux.UserInterface.InfluxUI;
using Insight;


namespace InFlux.UserInterface
{
    /// <summary> Interaction logic for AddMonitorPoint.xaml </summary>
    public partial class AddMonitorPoint : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for MonitorName; CreateNewDataContext fills it from an incremented
        /// previous name or from GetDefaultName.
        /// </summary>
        private string name;
        private MonitorPoint selectedPoint = new MonitorPoint();
        /// <summary>
        /// Line endpoints; by default they span 10 units along X.
        /// </summary>
        private LengthPoint3D point1 = new LengthPoint3D();
        private LengthPoint3D point2 = new LengthPoint3D(10, 0, 0);
        /// <summary>
        /// Opposite corners of the area grid; the default spans a 10 by 10 square in the XY plane.
        /// </summary>
        private LengthPoint3D areaPoint1 = new LengthPoint3D();
        private LengthPoint3D areaPoint2 = new LengthPoint3D(10, 10, 0);
        /// <summary>
        /// Opposite corners of the volume grid; the default is a 10-unit cube starting at the
        /// origin.
        /// </summary>
        private LengthPoint3D volumePoint1 = new LengthPoint3D();
        private LengthPoint3D volumePoint2 = new LengthPoint3D(10, 10, 10);
        private Color color = Colors.Chartreuse;
        private MonitorGroup group;
        /// <summary>
        /// Requested counts are held as doubles. With these defaults a line has 10 points, an area
        /// 5 x 5 = 25 points and a volume 5 x 5 x 5 = 125 points.
        /// </summary>
        private double numPoints = 10.0;
        private double numAreaPointsX = 5;
        private double numAreaPointsY = 5;
        private double numVolumePointsX = 5;
        private double numVolumePointsY = 5;
        private double numVolumePointsZ = 5;
		
        public AddMonitorPoint()
        {
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this control's own properties.
            DataContext = this;
            InitializeComponent();
            // CreateNewDataContext is skipped in the designer, because it reaches into
            // AppViewModel.Viewport and the current project.
            if (!DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

		public string MonitorName
        {
            get { return name; }
            set
            {
                name = value;
                // Every setter in this control raises its change through RaiseFromUI with the
                // literal property name, so a rename must keep these strings in step.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MonitorName");
            }
        }

		/// <summary> Selected point when in single point mode </summary>
        public MonitorPoint SelectedPoint
        {
            get { return selectedPoint; }
            set
            {
                selectedPoint = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoint");
            }
        }

        /// <summary> Selected points when in multi points, line, area or volume mode </summary>
        public List<MonitorPoint> SelectedMonitorPoints { get; set; }

        /// <summary> Selected points as LengthPoint3D objects (for use on selection panel) </summary>
        public ObservableCollection<LengthPoint3D> SelectedPoints { get; set; }

        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
                // The line is rebuilt only in line mode, and only once the other endpoint is set,
                // so editing a hidden panel's value leaves SelectedMonitorPoints alone.
                if (InLineMode && (Point2 != null))
                    UpdateLineLocations();
            }
        }

        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
                if (InLineMode && (Point1 != null))
                    UpdateLineLocations();
            }
        }

        public LengthPoint3D AreaPoint1
        {
            get { return areaPoint1; }
            set
            {
                areaPoint1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AreaPoint1");
                // Same rule as the line endpoints: area corners rebuild the grid only in area mode
                // and only when both corners exist.
                if (InAreaMode && (AreaPoint2 != null))
                    UpdateAreaLocations();
            }
        }

        public LengthPoint3D AreaPoint2
        {
            get { return areaPoint2; }
            set
            {
                areaPoint2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AreaPoint2");
                if (InAreaMode && (AreaPoint1 != null))
                    UpdateAreaLocations();
            }
        }

        public LengthPoint3D VolumePoint1
        {
            get { return volumePoint1; }
            set
            {
                volumePoint1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VolumePoint1");
                // Volume corners rebuild the grid only in volume mode and only when both corners
                // are present.
                if (InVolumeMode && (VolumePoint2 != null))
                    UpdateVolumeLocations();
            }
        }

        public LengthPoint3D VolumePoint2
        {
            get { return volumePoint2; }
            set
            {
                volumePoint2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VolumePoint2");
                if (InVolumeMode && (VolumePoint1 != null))
                    UpdateVolumeLocations();
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Color");
            }
        }

        /// <summary> MonitorGroup to which selected point(s) belong </summary>
        public MonitorGroup Group
        {
            get { return group; }
            set
            {
                group = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Group");
            }
        }

        /// <summary>
        /// Read-only. Before the control is loaded it reports DataCollection. After loading it
        /// reads the two combo box items, and it falls back to DataCollection when neither is
        /// selected.
        /// </summary>
        public MonitorPurpose Purpose
        {
            get
            {
                if (IsLoaded)
                {
                    if (cboxItem_PurposeDataCollection.IsSelected)
                    {
                        return MonitorPurpose.DataCollection;
                    }
                    if (cboxItem_PurposeDetectorOptimization.IsSelected)
                    {
                        return MonitorPurpose.DetectorOptimization;
                    }
                }
                return MonitorPurpose.DataCollection;
            }
        }

        /// <summary>
        /// These five flags map SelectedIndex 0 to 4 onto the modes. Each yields false while
        /// methodCombobox is still null, so setters that test them before InitializeComponent has
        /// assigned the field do not throw.
        /// </summary>
        public bool InSingleMode => methodCombobox != null && (methodCombobox.SelectedIndex == 0);
        public bool InMultiMode => methodCombobox != null && (methodCombobox.SelectedIndex == 1);
        public bool InLineMode => methodCombobox != null && (methodCombobox.SelectedIndex == 2);
        public bool InAreaMode => methodCombobox != null && (methodCombobox.SelectedIndex == 3);
        public bool InVolumeMode => methodCombobox != null && (methodCombobox.SelectedIndex == 4);

        public double NumPoints
        {
            get { return numPoints; }
            set
            {
                numPoints = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPoints");
                // NPoints is derived from NumPoints, so its change is announced too.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NPoints");
                // The line is rebuilt whenever both endpoints exist, whatever mode is selected.
                if ((Point2 != null) && (Point1 != null))
                    UpdateLineLocations();
            }
        }

        /// <summary>
        /// The count is made positive, raised to at least 2 and rounded with Math.Round's default
        /// to-even rule. For example 0.4 gives 2, -7.6 gives 8 and 4.5 gives 4.
        /// </summary>
        public int NPoints => (int)System.Math.Round(Math.Max(Math.Abs(NumPoints), 2));

        public double NumAreaPointsX
        {
            get { return numAreaPointsX; }
            set
            {
                numAreaPointsX = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumAreaPointsX");
                // The derived total NAreaPoints changes with either axis count, so it is
                // re-announced here.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NAreaPoints");
                if ((AreaPoint2 != null) && (AreaPoint1 != null))
                    UpdateAreaLocations();
            }
        }

        public double NumAreaPointsY
        {
            get { return numAreaPointsY; }
            set
            {
                numAreaPointsY = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumAreaPointsY");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NAreaPoints");
                if ((AreaPoint2 != null) && (AreaPoint1 != null))
                    UpdateAreaLocations();
            }
        }

        /// <summary>
        /// Each axis count is made positive, raised to at least 2 and rounded before multiplying.
        /// For example 3.6 x -1 gives 4 x 2 = 8.
        /// </summary>
        public int NAreaPoints => (int)(System.Math.Round(Math.Max(Math.Abs(NumAreaPointsX), 2)) * System.Math.Round(Math.Max(Math.Abs(NumAreaPointsY), 2)));

        public double NumVolumePointsX
        {
            get { return numVolumePointsX; }
            set
            {
                numVolumePointsX = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumVolumePointsX");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NVolumePoints");
				if ((VolumePoint1 != null) && (VolumePoint2 != null))
                    UpdateVolumeLocations();
            }
        }

        public double NumVolumePointsY
        {
            get { return numVolumePointsY; }
            set
            {
                numVolumePointsY = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumVolumePointsY");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NVolumePoints");
                if ((VolumePoint2 != null) && (VolumePoint1 != null))
                    UpdateVolumeLocations();
            }
        }

        public double NumVolumePointsZ
        {
            get { return numVolumePointsZ; }
            set
            {
                numVolumePointsZ = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumVolumePointsZ");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NVolumePoints");
                if ((VolumePoint2 != null) && (VolumePoint1 != null))
                    UpdateVolumeLocations();
            }
        }

        /// <summary>
        /// Three-axis product built the same way as NAreaPoints. For the defaults it is 5 x 5 x 5 =
        /// 125.
        /// </summary>
        public int NVolumePoints => (int)(
                System.Math.Round(Math.Max(Math.Abs(NumVolumePointsX), 2)) *
                System.Math.Round(Math.Max(Math.Abs(NumVolumePointsY), 2)) *
                System.Math.Round(Math.Max(Math.Abs(NumVolumePointsZ), 2)));

        /// <summary>
        /// Raised only through NotifyPropertyChanged.RaiseFromUI calls in this class, including for
        /// the auto-properties SelectedPoints and SelectedMonitorPoints, which do not notify on
        /// their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void clearGroupSelection_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the group leaves the existing groups in the project untouched; only this
            // control's selection is dropped.
            Group = null;
        }
        private void createGroup_Click(object sender, RoutedEventArgs e)
        {
            // The default name is zero-padded while there are fewer than nine groups. With 3
            // groups the proposal is "Group 04"; with 9 groups it is "Group 10". MakeNameUnique
            // then checks the proposal against every existing group name.
            MonitorGroup newGroup = new MonitorGroup(CFDProject.CurrentCFDProject.MonitorGroups.Count < 9
                ? Utilities.MakeNameUnique(
                    "Group 0" + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1),
                    CFDProject.CurrentCFDProject.MonitorGroups.Select(g => g.Name).ToList())
                : Utilities.MakeNameUnique(
                    "Group " + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1),
                    CFDProject.CurrentCFDProject.MonitorGroups.Select(g => g.Name).ToList()),
                Utilities.GetRandomColor(ColorScheme.Bright, 128));
            // The group is added to the project, the active windows and display objects are
            // refreshed, and only then is it selected, so a binding on Group already sees it in
            // the project's list.
            CFDProject.CurrentCFDProject.MonitorGroups.Add(newGroup);
            MonitorGroup.UpdateActiveWindows(newGroup, true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
            Group = newGroup;
        }
        internal void Reset()
        {
            // The selections are nulled first, so CreateNewDataContext removes no labels and seeds
            // the new point at a default LengthPoint3D instead of the previous location.
            SelectedPoint = null;
            SelectedPoints = null;
            SelectedMonitorPoints = null;
            Group = null;
            CreateNewDataContext();
            // The purpose selector returns to DataCollection, which matches the fallback that
            // Purpose reports.
            cboxItem_PurposeDataCollection.IsSelected = true;
        }
		
        /// <summary>
        /// Replaces all selections with fresh objects placed at the previous location and picks the
        /// next name. previousName may be null, in which case the default name is used.
        /// </summary>
        internal void CreateNewDataContext(string previousName = null)
        {
            LengthPoint3D oldPoint = new LengthPoint3D();
            // When both selections exist, SelectedPoint is checked second, so its location
            // overrides the first entry of SelectedMonitorPoints as the seed.
            if (SelectedMonitorPoints != null && SelectedMonitorPoints.Count > 0)
            {
                foreach (var m in SelectedMonitorPoints)
                {
                    // The old points' monitor and preview labels are removed from the viewport
                    // before the lists are replaced, otherwise they would stay drawn with no
                    // object left to reach them.
                    AppViewModel.Viewport.RemoveLabel(m.MonitorLabel);
                    AppViewModel.Viewport.RemoveLabel(m.PreviewLabel);
                }

                oldPoint = new LengthPoint3D(SelectedMonitorPoints.First().Point);
            }

            if (SelectedPoint != null)
            {
                AppViewModel.Viewport.RemoveLabel(SelectedPoint.MonitorLabel);
                AppViewModel.Viewport.RemoveLabel(SelectedPoint.PreviewLabel);
                oldPoint = new LengthPoint3D(SelectedPoint.Point);
            }

            SelectedPoint = new MonitorPoint(oldPoint);
            SelectedPoints = new ObservableCollection<LengthPoint3D>();
            if (SelectedMonitorPoints != null && SelectedMonitorPoints.Count > 0)
                SelectedMonitorPoints.Where(m => m.PreviewLabel != null).ToList().ForEach(l => l.PreviewLabel.Visible = false);
            SelectedMonitorPoints = new List<MonitorPoint> { new MonitorPoint(oldPoint) };


            // A name ending in digits is auto-incremented. If incrementing leaves it unchanged,
            // the default name is used instead.
            if (Utilities.StringHasNumbersAtEnd(previousName))
            {
                string newName = Utilities.AutoIncrementNumberedString(previousName);
                MonitorName = newName != previousName ? newName : GetDefaultName();
            }
            else
                MonitorName = GetDefaultName();

            // In line, area or volume mode the single seed entry is at once replaced by the
            // generated set for that mode.
            if (InLineMode)
                UpdateLineLocations();
            else if (InAreaMode)
                UpdateAreaLocations();
            else if (InVolumeMode)
                UpdateVolumeLocations();
            // The newly generated points start with hidden preview labels; UpdatePreview in the
            // generators decides what is drawn.
            if (SelectedMonitorPoints != null)
                SelectedMonitorPoints.Where(m => m.PreviewLabel != null).ToList().ForEach(l => l.PreviewLabel.Visible = false);
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitorPoints");
        }

        /// <summary>
        /// Numbering uses the current project's monitor point count plus one, zero-padded below
        /// nine. Count 4 gives "Monitor Point 05", count 12 gives "Monitor Point 13", and no
        /// project gives "Monitor Point 01".
        /// </summary>
        private string GetDefaultName()
        {
            return "Monitor Point " + (Project.Current != null ?
                ((Project.Current.MonitorPoints.Count < 9) ?
                    "0" + (Project.Current.MonitorPoints.Count + 1) : (Project.Current.MonitorPoints.Count + 1).ToString()) : "01");
        }
		
        /// <summary>
        /// Fires when the multi-point editor adds an entry. SelectedMonitorPoints is rebuilt so
        /// that it has one MonitorPoint per entry in SelectedPoints, in the same order.
        /// </summary>
        private void multi_PointAdded(object sender, EventArgs e)
        {
            InFluxUserInterface.ShowPreview(false, ViewModels.AddItemViewModel.AddItemType.MonitorPoint);
            if (SelectedPoints != null)
            {
                SelectedMonitorPoints = new List<MonitorPoint>(SelectedPoints.Count);
                foreach (var p in SelectedPoints)
                    SelectedMonitorPoints.Add(new MonitorPoint(p));
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitorPoints");
            InFluxUserInterface.UpdatePreview();
        }

        /// <summary>
        /// Builds the line from per-axis arrays returned by Utilities.linspace. Point i combines
        /// the i-th X, Y and Z value, so all three arrays must have nPoints entries.
        /// </summary>
        private void UpdateLineLocations()
        {
            InFluxUserInterface.ShowPreview(false, ViewModels.AddItemViewModel.AddItemType.MonitorPoint);
            int nPoints = NPoints;
            SelectedMonitorPoints = new List<MonitorPoint>();
            // SelectedPoints is cleared here, so the multi-point editor list is emptied whenever
            // the line is regenerated.
            SelectedPoints.Clear();
            if (nPoints > 0)
            {
                double[] xPoints = Utilities.linspace(Point1.X, Point2.X, nPoints);
                double[] yPoints = Utilities.linspace(Point1.Y, Point2.Y, nPoints);
                double[] zPoints = Utilities.linspace(Point1.Z, Point2.Z, nPoints);
                MonitorPoint p;
                // Points are filled into a fixed array and appended in a single AddRange, keeping
                // the order from Point1 towards Point2.
                var array = new MonitorPoint[nPoints];
                for (int i = 0; i < nPoints; i++)
                {
                    p = new MonitorPoint
                    {
                        Point = new LengthPoint3D(xPoints[i], yPoints[i], zPoints[i])
                    };

                    array[i] = p;
                }
                SelectedMonitorPoints.AddRange(array);
            }
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FirstMonitorPoint");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitorPoints");
            InFluxUserInterface.UpdatePreview();
        }

        private void UpdateAreaLocations()
        {
            InFluxUserInterface.ShowPreview(false, ViewModels.AddItemViewModel.AddItemType.MonitorPoint);
            // The grid counts come from a plain int cast, so 5.9 gives 5. The clamp to 2 and the
            // absolute value used by NAreaPoints are not applied here.
            var nPointsX = (int)NumAreaPointsX;
            var nPointsY = (int)NumAreaPointsY;
            int maxPoints = nPointsX * nPointsY;
            SelectedPoints.Clear();
            // With a zero count on either axis the list becomes empty rather than null.
            if (maxPoints > 0)
            {
                SelectedMonitorPoints = new List<MonitorPoint>(maxPoints);
                double[] xPoints = Utilities.linspace(AreaPoint1.X, AreaPoint2.X, nPointsX);
                double[] yPoints = Utilities.linspace(AreaPoint1.Y, AreaPoint2.Y, nPointsY);

                MonitorPoint p;
                var array = new MonitorPoint[maxPoints];
                int index = 0;
                // The grid is capped at 10000 points. Rows run along Y with X varying fastest, so
                // for 200 x 100 = 20000 requested points only the first 50 Y rows of 200 points
                // are kept.
                int maxAreaPoints = 10000;
                foreach (double y in yPoints)
                {
                    foreach (double x in xPoints)
                    {
                        // The break leaves only the inner loop. Each later row therefore breaks at
                        // once, and its unfilled array slots stay null until the filter below
                        // drops them.
                        if (index >= maxAreaPoints) break;
                        p = new MonitorPoint
                        {
                            Point = new LengthPoint3D(x, y, AreaPoint1.Z)
                        };
                        array[index] = p;
                        index++;
                    }
                }

                SelectedMonitorPoints.AddRange(array.Where(m => m != null));
            }
            else SelectedMonitorPoints = new List<MonitorPoint>();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitorPoints");
            InFluxUserInterface.UpdatePreview();
        }

        private void UpdateVolumeLocations()
        {
            InFluxUserInterface.ShowPreview(false, ViewModels.AddItemViewModel.AddItemType.MonitorPoint);
            // Counts are truncated by an int cast, like the area grid and unlike NVolumePoints.
            var nPointsX = (int)NumVolumePointsX;
            var nPointsY = (int)NumVolumePointsY;
            var nPointsZ = (int)NumVolumePointsZ;

            int maxPoints = nPointsX * nPointsY * nPointsZ;
            SelectedPoints.Clear();
            if (maxPoints > 0)
            {
                SelectedMonitorPoints = new List<MonitorPoint>(maxPoints);
                double[] xPoints = Utilities.linspace(VolumePoint1.X, VolumePoint2.X, nPointsX);
                double[] yPoints = Utilities.linspace(VolumePoint1.Y, VolumePoint2.Y, nPointsY);
                double[] zPoints = Utilities.linspace(VolumePoint1.Z, VolumePoint2.Z, nPointsZ);

                MonitorPoint p;
                var array = new MonitorPoint[maxPoints];
                int index = 0;
                // Shares the 10000-point cap with the area grid. With Z outermost and X fastest,
                // 30 x 30 x 30 = 27000 requested points keeps 11 full 900-point layers plus 100
                // points of the twelfth layer.
                int maxAreaPoints = 10000;

                foreach (double z in zPoints)
                {
                    foreach (double y in yPoints)
                    {
                        foreach (double x in xPoints)
                        {
                            // The break leaves only the innermost loop, so the outer loops keep
                            // running but add nothing. The remaining null slots are filtered out
                            // before AddRange.
                            if (index >= maxAreaPoints) break;
                            p = new MonitorPoint
                            {
                                Point = new LengthPoint3D(x, y, z)
                            };

                            array[index] = p;
                            index++;
                        }
                    }
                }
                SelectedMonitorPoints.AddRange(array.Where(m => m != null));
            }
            else SelectedMonitorPoints = new List<MonitorPoint>();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedPoints");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedMonitorPoints");
            InFluxUserInterface.UpdatePreview();
        }

        /// <summary>
        /// Switching mode discards the current points. Unlike CreateNewDataContext, the new seed is
        /// a default MonitorPoint, so the previous location is not carried over.
        /// </summary>
        private void MethodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The labels of the outgoing points are removed from the viewport before the lists are
            // replaced.
            if (SelectedMonitorPoints != null && SelectedMonitorPoints.Count > 0)
            {
                foreach (var m in SelectedMonitorPoints)
                {
                    AppViewModel.Viewport.RemoveLabel(m.MonitorLabel);
                    AppViewModel.Viewport.RemoveLabel(m.PreviewLabel);
                }
            }

            SelectedPoint = new MonitorPoint();
            SelectedPoints = new ObservableCollection<LengthPoint3D>();
            if (SelectedMonitorPoints != null && SelectedMonitorPoints.Count > 0)
                SelectedMonitorPoints.Where(m => m.PreviewLabel != null).ToList().ForEach(l => l.PreviewLabel.Visible = false);
            SelectedMonitorPoints = new List<MonitorPoint> { new MonitorPoint() };

            // The set for the newly chosen mode is generated from the stored endpoints and counts,
            // which keep their values across mode switches.
            if (InLineMode)
                UpdateLineLocations();
            else if (InAreaMode)
                UpdateAreaLocations();
            else if (InVolumeMode)
                UpdateVolumeLocations();
            if (SelectedMonitorPoints != null)
                SelectedMonitorPoints.Where(m => m.PreviewLabel != null).ToList().ForEach(l => l.PreviewLabel.Visible = false);

            InFluxUserInterface.UpdatePreview();

            // The panels bind to these five visibility properties, which are computed from
            // SelectedIndex, so all five are re-announced after every change.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SinglePointVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MultiPointVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LineVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AreaVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VolumeVisibility");
        }

        /// <summary>
        /// For any given SelectedIndex from 0 to 4, exactly one of these five properties is
        /// Visible. Any other index, such as -1, collapses all five.
        /// </summary>
        public Visibility SinglePointVisibility
        {
            get { return methodCombobox.SelectedIndex != 0 ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility MultiPointVisibility
        {
            get { return methodCombobox.SelectedIndex != 1 ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility LineVisibility
        {
            get { return methodCombobox.SelectedIndex != 2 ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility AreaVisibility
        {
            get { return methodCombobox.SelectedIndex != 3 ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility VolumeVisibility
        {
            get { return methodCombobox.SelectedIndex != 4 ? Visibility.Collapsed : Visibility.Visible; }
        }
    }
}
