/*
 * A window with four tabs for monitor exceedance data: points, lines, surfaces and regions, each
 * hosting a control with its own dataHeader. Every constructor goes through the int constructor,
 * which runs ConstructorTasks and then selects a tab by index 0 to 3. The header constructors then
 * copy a header into the matching tab's control. On Loaded, only the selected tab gets data: it is
 * generated if missing, otherwise the graph is redrawn. Closing unsubscribes all four headers and
 * hands focus back to the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Insight.Common;
using Insight.CFD.PostProcessing;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorExceedanceWindow.xaml
    /// </summary>
    public partial class MonitorExceedanceWindow : Window
    {
        /// <summary>
        /// AutoSelectTabFromProject is an argument to the chained constructor, so it reads the
        /// current project before ConstructorTasks runs.
        /// </summary>
        public MonitorExceedanceWindow() : this(AutoSelectTabFromProject()) { }

        /// <summary>
        /// Must run before any tab is selected, because the tab items exist only after
        /// InitializeComponent.
        /// </summary>
        public void ConstructorTasks()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            Loaded += MonitorExceedanceWindow_Loaded;
        }

        private void MonitorExceedanceWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tabs that are not selected are left untouched here.
            if (tabItemPoints.IsSelected)
            {
                if (!pointUC.dataHeader.HasData)
                    pointUC.dataHeader.GenerateData();
                else
                    pointUC.UpdateGraph();
            }
            else if (tabItemLines.IsSelected)
            {
                if (!lineUC.dataHeader.HasData)
                    lineUC.dataHeader.GenerateData();
                else
                    lineUC.UpdateGraph();
            }
            else if (tabItemSurfaces.IsSelected)
            {
                if (!surfaceUC.dataHeader.HasData)
                    surfaceUC.dataHeader.GenerateData();
                else
                    surfaceUC.UpdateGraph();
            }
            else if (tabItemRegions.IsSelected)
            {
                if (!regionUC.dataHeader.HasData)
                    regionUC.dataHeader.GenerateData();
                else
                    regionUC.UpdateGraph();
            }
        }

        public MonitorExceedanceWindow(int selectedTab)
        {
            ConstructorTasks();

            // An index outside 0 to 3 selects no tab, so the tab selected in the XAML stays
            // selected.
            if (selectedTab == 0)
                tabItemPoints.IsSelected = true;
            else if (selectedTab == 1)
                tabItemLines.IsSelected = true;
            else if (selectedTab == 2)
                tabItemSurfaces.IsSelected = true;
            else if (selectedTab == 3)
                tabItemRegions.IsSelected = true;
        }

        /// <summary>
        /// The chained this(0) runs first, so pointUC exists before the header is copied into it.
        /// </summary>
        public MonitorExceedanceWindow(MonitorPointDataHeader header) : this(0)
        {
            pointUC.SetHeaderFrom(header);
        }

        public MonitorExceedanceWindow(MonitorLineDataHeader header) : this(1)
        {
            lineUC.SetHeaderFrom(header);
        }

        public MonitorExceedanceWindow(MonitorSurfaceDataHeader header) : this(2)
        {
            surfaceUC.SetHeaderFrom(header);
        }

        /// <summary>
        /// Regions win over surfaces, surfaces over points, and lines are the fallback even when
        /// the project has none; a project with two points and one surface gives 2.
        /// </summary>
        private static int AutoSelectTabFromProject()
        {
            if (CFDProject.CurrentCFDProject.MonitorRegions.Count > 0)
            {
                return 3;
            }
            else if (CFDProject.CurrentCFDProject.MonitorSurfaces.Count > 0)
            {
                return 2;
            }
            else if (CFDProject.CurrentCFDProject.MonitorPoints.Count > 0)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Only the first monitor decides the tab, and any type that is not a point, line or
        /// surface maps to 3.
        /// </summary>
        private static int GetSelectedTabFrom(List<Monitor> selectedMonitors)
        {
            if (selectedMonitors[0] is MonitorPoint)
                return 0;
            else if (selectedMonitors[0] is MonitorLine)
                return 1;
            else if (selectedMonitors[0] is MonitorSurface)
                return 2;
            else
                return 3;
        }

        private void MonitorExceedance_Closing(object sender, CancelEventArgs e)
        {
            // All four headers are unsubscribed, whichever tabs were actually used.
            pointUC.dataHeader.UnsubscribeEvents();
            lineUC.dataHeader.UnsubscribeEvents();
            surfaceUC.dataHeader.UnsubscribeEvents();
            regionUC.dataHeader.UnsubscribeEvents();
            System.Windows.Application.Current.MainWindow.Activate();
            System.Windows.Application.Current.MainWindow.Focus();
        }
    }
}
