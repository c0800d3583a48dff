/*
 * Tracks which kind of surface is being created and exposes one Visibility per kind: Visible for
 * the selected kind and Collapsed for the rest, so one input panel shows at a time. SurfaceTypes
 * gives the text shown for each kind. Changing SelectedSurfaceType re-raises change notifications
 * for the visibility properties. They derive from the selection and cannot notify on their own.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Insight.CreateGeometry
{
    public class AddSurfaceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Order matters for the default: Cylinder is the zero value and so the initial selection.
        /// </summary>
        public enum SurfaceType
        {
            Cylinder,
            RoundedCylinder,
            Box,
            Sphere,
            Extrude,
            Triangulate,
            Revolve,
            Piping,
            Sweep,
            Copy
        }

        /// <summary>
        /// Built once in the static constructor and shared by all instances; the private setter
        /// keeps other code from replacing the dictionary.
        /// </summary>
        public static Dictionary<SurfaceType, string> SurfaceTypes { get; private set; }

        static AddSurfaceViewModel()
        {
            SurfaceTypes = new Dictionary<SurfaceType, string>() {
                { SurfaceType.Cylinder, "Cylinder" },
                { SurfaceType.RoundedCylinder, "Rounded Cylinder" } ,
                { SurfaceType.Box, "Box / Plane" },
                { SurfaceType.Sphere, "Sphere" },
                { SurfaceType.Extrude, "Extruded Surface" },
                { SurfaceType.Triangulate, "Triangulated Surface" },
                { SurfaceType.Revolve, "Revolution" },
                { SurfaceType.Piping, "Piping" },
                { SurfaceType.Sweep, "Swept Surface" },
                { SurfaceType.Copy, "Copied Surface" }
            };
        }

        /// <summary>
        /// Defaults to Cylinder, so CylinderUCVisisbility is Visible before any assignment.
        /// </summary>
        private SurfaceType selectedSurfaceType;
        public SurfaceType SelectedSurfaceType
        {
            get { return selectedSurfaceType; }
            // Raises notifications unconditionally, even when the same type is set again.
            set { selectedSurfaceType = value; NotifySelectionChanged(); }
        }

        /// <summary>
        /// Bindings find each property by this string, so it must match a property below character
        /// for character; renaming a property without updating its string here leaves its panel's
        /// visibility unrefreshed.
        /// </summary>
        private void NotifySelectionChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CylinderUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RoundedCylinderUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BoxUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlaneUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SphereUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ExtrudeUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TriangulateUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RevolveUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SweepUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CopyUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PipingUCVisisbility");
        }

        /// <summary>
        /// Each getter compares against the current selection on every read; with Sweep selected,
        /// SweepUCVisisbility returns Visible and the other nine return Collapsed.
        /// </summary>
        public Visibility CylinderUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Cylinder ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility RoundedCylinderUCVisisbility { get { return SelectedSurfaceType == SurfaceType.RoundedCylinder ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility BoxUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Box  ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility SphereUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Sphere ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ExtrudeUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Extrude ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility TriangulateUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Triangulate ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CopyUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Copy ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility RevolveUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Revolve ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility SweepUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Sweep ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility PipingUCVisisbility { get { return SelectedSurfaceType == SurfaceType.Piping ? Visibility.Visible : Visibility.Collapsed; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
