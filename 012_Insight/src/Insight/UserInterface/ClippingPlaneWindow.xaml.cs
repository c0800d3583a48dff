/*
 * Lets the user edit the viewport's first clipping plane by picking one of three axis-aligned
 * planes, flipping its facing and setting an offset. Each of the three property setters writes
 * straight to AppViewModel.Viewport.ClippingPlane1, raises PropertyChanged for the bindings (the
 * window is its own DataContext) and redraws the viewport. The constructor works the other way,
 * reading the plane's current normal and distance back into those properties. Setters depend on
 * each other's state, so the constructor sets SelectedUserPlane before Reversed and Offset last.
 */
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for ClippingPlaneWindow.xaml
    /// </summary>
    public partial class ClippingPlaneWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public ObservableCollection<UserPlane> PlaneOptions { get; set; }
       
        UserPlane selectedUserPlane;
        /// <summary>
        /// Sets the clipping normal to the plane's Z axis, flipped when Reversed is true. The
        /// distance is rewritten only once Offset exists, which lets the constructor set this
        /// before any offset is known.
        /// </summary>
        public UserPlane SelectedUserPlane
        {
            get { return selectedUserPlane; }
            set
            {
                selectedUserPlane = value;
                AppViewModel.Viewport.ClippingPlane1.Normal = Reversed ? selectedUserPlane.Plane.AxisZ.Reversed() : selectedUserPlane.Plane.AxisZ;
                if (Offset != null)
                    AppViewModel.Viewport.ClippingPlane1.Distance = Reversed ? -Offset.Value : Offset.Value;

                PropertyChanged.Raise(this, "SelectedUserPlane");
                AppViewModel.InvalidateViewport(false);
            }
        }

        bool reversed;
        /// <summary>
        /// Dereferences selectedUserPlane, so a plane must already be selected before this is set.
        /// </summary>
        public bool Reversed
        {
            get { return reversed; }
            set
            {
                reversed = value;
                AppViewModel.Viewport.ClippingPlane1.Normal = reversed ? selectedUserPlane.Plane.AxisZ.Reversed() : selectedUserPlane.Plane.AxisZ;
                if (Offset != null)
                    AppViewModel.Viewport.ClippingPlane1.Distance = Reversed ? -Offset.Value : Offset.Value;

                PropertyChanged.Raise(this, "Reversed");
                AppViewModel.InvalidateViewport(false);
            }
        }

        LengthPoint offset;
        /// <summary>
        /// Distance is stored with its sign flipped when Reversed, so Offset is always measured
        /// along the unflipped plane axis.
        /// </summary>
        public LengthPoint Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                AppViewModel.Viewport.ClippingPlane1.Distance = Reversed ? -offset.Value : offset.Value;
                PropertyChanged.Raise(this, "Offset");
                AppViewModel.InvalidateViewport(false);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal ClippingPlaneWindow()
        {
            InitializeComponent();

            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            this.DataContext = this;
            Owner = Application.Current.MainWindow;

            // The three choices are the XY, YZ and ZX planes, whose Z axes are the world Z, X and
            // Y axes.
            PlaneOptions = new ObservableCollection<UserPlane>
            {
                new UserPlane(devDept.Geometry.Plane.XY, "XY Plane", "Z"),
                new UserPlane(devDept.Geometry.Plane.YZ, "YZ Plane", "X"),
                new UserPlane(devDept.Geometry.Plane.ZX, "ZX Plane", "Y"),
            };
            PropertyChanged.Raise(this, "PlaneOptions");

            var normal = AppViewModel.Viewport.ClippingPlane1.Normal;
            // First throws if the current normal is not along one of the three axes, in either
            // direction.
            SelectedUserPlane = PlaneOptions.First(p => p.Plane.AxisZ == normal || p.Plane.AxisZ == normal.Reversed());
            // Example: with a normal of (0,0,-1), XY is chosen because its axis (0,0,1) equals the
            // reversed normal, so Reversed becomes true and the normal stays (0,0,-1).
            Reversed = SelectedUserPlane.Plane.AxisZ == normal.Reversed();
            // Undoes the sign that the setters apply: a distance of 2 with Reversed gives an
            // Offset of -2 m, and the Offset setter writes back -(-2) = 2, leaving the plane
            // unchanged.
            Offset = new LengthPoint(Reversed ? -AppViewModel.Viewport.ClippingPlane1.Distance : AppViewModel.Viewport.ClippingPlane1.Distance, Insight.Common.Units.LengthUnit.meters);
        }

        private void DrawPreview()
        {
        }

        /// <summary>
        /// Gives focus back to the main window when this owned window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }
    }

}
