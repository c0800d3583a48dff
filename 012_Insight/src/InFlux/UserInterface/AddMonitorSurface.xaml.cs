/*
 * A WPF control whose bindable state defines a new monitor surface: a MonitorSurface held as
 * LayoutRoot's data context, an emissivity taken from a preset table or typed in, a color and an
 * optional monitor group. When the equipment picker's hull changes, the surface mesh is replaced
 * with the picked triangles, or with an empty mesh if nothing is picked. CreateNewDataContext
 * removes the previous surface's labels from the viewport and builds a fresh surface. If the old
 * name ends in digits, the new surface gets the incremented name. Reset also clears the group, and
 * the group buttons either clear the choice or create, register and select a new group.
 */
using System;
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.UserInterface;
using Insight.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Insight.Maths;
using Insight.Common;
using Insight.UserInterface;
using System.Data;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.Windows.Forms.VisualStyles;
using Insight.Common;
using Ookii.Dialogs.Wpf;
using Insight.UserInterface;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddMonitorSurface.xaml
    /// </summary>
    public partial class AddMonitorSurface : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// The field initializer bypasses the setter, so Emissivity keeps its own default until the
        /// user picks an entry.
        /// </summary>
        KeyValuePair<string, double> selectedEmissivity = EmissivityDict.First(); 
        public KeyValuePair<string, double> SelectedEmissivity
        {
            get => selectedEmissivity;
            set
            {
                selectedEmissivity = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(SelectedEmissivity) );
                // NaN marks the "User-Defined" entry. Picking it leaves Emissivity at its last
                // value, so a typed-in value is not overwritten.
                if ( !Double.IsNaN( SelectedEmissivity.Value ) )
                {
                    Emissivity = SelectedEmissivity.Value;
                    NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, "Emissivity" );
                }
            }
        }
        /// <summary>
        /// Static and shared by every instance. Each name maps to an emissivity value, with NaN
        /// standing for a value the user enters.
        /// </summary>
        public static Dictionary<string, double> EmissivityDict = new Dictionary<string, double>
        {
            { "User-Defined", Double.NaN },
            { "Aluminum, heavily oxidized", .25 },
            { "Aluminum, highly polished", .045 },
            { "Aluminum, anodized", .77 },
            { "Black Body", 1.0 },
            { "Black Epoxy Paint", .89 },
            { "Brick", .93 },
            { "Cast Iron", .44 },
            { "Cement", .54 },
            { "Concrete", .85 },
            { "Concrete, rough", .94 },
            { "Glass, smooth", .93 },
            { "Iron, plate rusted red", .61 },
            { "Iron, dark gray surface", .31 },
            { "Mild Steel", .25 },
            { "Steel, oxidized", .79 },
            { "Steel, polished", .07 },
            { "Stainless Steel, weathered", .85 },
            { "Stainless Steel, polished", .075 },
            { "Steel, galvanized old", .88 },
            { "Steel, galvanized new", .23 },
            { "Wrought Iron", .94 }
        };
        /// <summary>
        /// Assigning this directly raises no PropertyChanged; only the SelectedEmissivity setter
        /// raises "Emissivity".
        /// </summary>
        public double Emissivity { get; set; } = 0.8;

        public MonitorSurface MonitorSurface
        {
            // Yields null whenever LayoutRoot's context is not a MonitorSurface, including right
            // after Reset clears it, which CreateNewDataContext checks for.
            get => LayoutRoot.DataContext as MonitorSurface;
        }
        Color color = Colors.Chartreuse;
        public Color Color
        {
            get => color;
            set 
            { 
                color = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(Color) );
            }
        }
        MonitorGroup group;
        public MonitorGroup Group
        {
            get => group;
            set
            {
                group = value;
                NotifyPropertyChanged.RaiseFromUI( PropertyChanged, this, nameof(Group) );
            }
        }
        public MonitorPurpose Purpose { get => MonitorPurpose.DataCollection; }

        public AddMonitorSurface()
        {
            this.InitializeComponent();

                // In the designer no surface is created, so AppViewModel's viewport is never
                // touched there.
                if ( !DesignerProperties.GetIsInDesignMode( this ) )
                    CreateNewDataContext();

        }

        internal void Reset()
        {
            // With the context cleared first, the following call sees no current surface, so it
            // neither removes the old labels nor carries the old name forward.
            LayoutRoot.DataContext = null;
            Group = null;
            CreateNewDataContext();
        }
        internal void CreateNewDataContext(string name = null)
        {
            string lastName = "";
            if (MonitorSurface != null)
            {
                // Both labels are removed without redrawing; the viewport is not invalidated here.
                AppViewModel.Viewport.RemoveLabel(MonitorSurface.MonitorLabel, autoInvalidateViewport: false);
                AppViewModel.Viewport.RemoveLabel(MonitorSurface.PreviewLabel, autoInvalidateViewport: false);
                lastName = MonitorSurface.Name;
            }

            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new MonitorSurface(new InsightMesh(), 0.8, null, null);

            // The incremented name is only applied when the helper returns something different.
            // Otherwise the new surface keeps the name its constructor gave it.
            if ( Utilities.StringHasNumbersAtEnd( lastName ) )
            {
                var nextName = Utilities.AutoIncrementNumberedString( lastName );
                if( nextName != lastName ) 
                    MonitorSurface.Name = nextName;

            }
        }

        private void clearGroupSelection_Click(object sender, RoutedEventArgs e)
        {
            Group = null;
        }
        private void createGroup_Click(object sender, RoutedEventArgs e)
        {
            // The name counts the existing groups plus one, two digits wide: with four groups it
            // proposes "Group 05". MakeNameUnique then resolves a clash with an existing name, for
            // example after a group was deleted.
            var newGroup = new MonitorGroup(
                groupName: Utilities.MakeNameUnique(
                    "Group " + (CFDProject.CurrentCFDProject.MonitorGroups.Count + 1).ToString("00"),
                    CFDProject.CurrentCFDProject.MonitorGroups.Select(g => g.Name).ToList()
                    ),
                groupColor: Utilities.GetRandomColor( ColorScheme.Bright, 128 ) );
            // The group is added to the project and the display is notified before it becomes
            // Group, so any list bound to the project's groups already contains it when it is
            // selected.
            CFDProject.CurrentCFDProject.MonitorGroups.Add( newGroup );
            MonitorGroup.UpdateActiveWindows( newGroup, true );
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged( fireEvent: true);
            Group = newGroup;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void equipmentPick_HullUpdated(object sender, EventArgs e)
        {
            // A null selection maps to an empty mesh, so Surface is never left null by this
            // handler.
            if( equipmentPicker.SelectedTriangles != null)
                MonitorSurface.Surface = equipmentPicker.GetSelectedAsMesh();
            else
                MonitorSurface.Surface = new InsightMesh();
        }

        private void equipmentHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OpenURL hands back an exception instead of throwing, and a non-null result is shown
            // as an error.
            var uriException = Utilities.OpenURL(new Uri("https://help.example/equipment_pick_tool.html"));
            if( uriException != null )
            {
                InsightApp.IssueError(uriException, "URL Error");
            }
        }
    }
}
