/*
 * Wraps an Eyeshot Layer for a property grid and the geometry that owns it. Changes to colour,
 * line weight, name and visibility are copied onto the layer and onto the geometry's images, lines
 * and surfaces, and most setters then ask the viewport to redraw. Colour keeps a separate unfaded
 * alpha, so Faded can drop opacity to 30% and later restore it. Constructors either create a new
 * layer and register it in the viewport or wrap an existing one. The geometry link comes from the
 * constructor or SetGeometry; Remove needs it, and without it Visible only changes the layer. The
 * second class lists the colour methods for a property grid dropdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Insight.Common;
using Insight.ViewModels;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;

namespace Insight.Geometry
{
    [Serializable]
    [DisplayName("Layer")]
    public class LayerViewModel : INotifyPropertyChanged {
        [NonSerialized]
        public bool considered = false;

        [Browsable(false)]
        public Layer Layer { get; set; }

        /// <summary>
        /// Not serialized. It is set by the constructor or SetGeometry and cleared at the end of
        /// Remove.
        /// </summary>
        [NonSerialized]
        Insight.Geometry.Geometry geometry;

        [Browsable(false)]
        public bool IsActive { get { return isActive; } set { isActive = value; } }
        bool isActive = false;

        [Category("Appearance")]
        [Description("The color of the layer faces. Only effective if Color Method of the parent geometry is set to byLayer.")]
        public Color Color {
            get { return color; }
            set {
                color = value;
                // When the layer is inactive, the colour is only stored here and the Eyeshot layer
                // keeps its old colour.
                if (IsActive && Layer != null) {
                    Layer.Color = Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                // While faded, unfadedAlpha keeps the alpha from before fading, so turning Faded
                // off can bring it back.
                if (!Faded) {
                    unfadedAlpha = color.A;
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Color");
                AppViewModel.InvalidateViewport(false);
            }
        }
        /// <summary>
        /// When false, Visible skips SetVisibilityFromLayers on the geometry and skips the viewport
        /// redraw, but still updates the layer's items and raises the change event.
        /// </summary>
        public bool communicateVisible = true;
        int unfadedAlpha = 255;
        Color color = Color.LightBlue;

        [Category("Appearance")]
        [DisplayName("Line Width")]
        [Description("The width of the wireframe lines.")]
        [Browsable(false)]
        public float LineWeight {
            get { return Layer.LineWeight; }
            set {
                Layer.LineWeight = value;
                AppViewModel.InvalidateViewport(false);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LineWeight");
            }
        }

        [Category("Information")]
        [Description("The name of the layer.")]
        public string Name { get { return Layer.Name; } set { Layer.Name = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Name"); } }

        [Category("Appearance")]
        [Description("The visibility of the layer in the main window.")]
        public bool Visible {
            get { return Layer.Visible; }
            set {
                Layer.Visible = value;
                // With no geometry attached, only the Eyeshot layer flag changes.
                if (geometry != null) {
                    if (communicateVisible) {
                        geometry.SetVisibilityFromLayers();
                    }
                    foreach (var img in geometry.Images) {
                        if (img.Layer == Layer) {
                            img.Visible = value;
                        }
                    }
                    // Only show lines in the selected geometry
                    if (Project.Current.GeometryProject.Geometry == geometry) {
                        foreach (var line in geometry.Lines) {
                            if (line.Layer == Layer) {
                                line.Visible = value;
                            }
                        }
                    }
                    else {
                        // In a geometry that is not the current one, this layer's lines are hidden
                        // even when the layer is being shown.
                        foreach (var line in geometry.Lines) {
                            if (line.Layer == Layer) {
                                line.Visible = false;
                            }
                        }
                    }

                    foreach (var s in geometry.Surfaces) {
                        if (s.Layer == Layer) {
                            s.Visible = value;
                        }
                    }
                    // Entities are re-added to the viewport only when showing the layer, not when
                    // hiding it.
                    if (value) {
                        geometry.AddEntitiesToViewport(true);
                    }
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
                if (communicateVisible) {
                    if (AppViewModel.Viewport != null) {
                        AppViewModel.InvalidateViewport(false);
                    }
                }
            }
        }

        [Browsable(false)]
        public bool Faded {
            get { return faded; }
            set {
                faded = value;
                // faded is assigned before the Color setter runs, so that setter does not
                // overwrite unfadedAlpha. Example: with unfadedAlpha 200, fading sets alpha to
                // round(0.3*200)=60, and unfading sets it back to 200.
                Color = faded ? Color.FromArgb((int)Math.Round(0.3 * unfadedAlpha), Color) : Color.FromArgb(unfadedAlpha, Color);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Color");
            }
        }
        bool faded = false;

        #region Commands

        [Browsable(false)]
        public ICommand RemoveCommand {
            get {
                // Each read returns a new command that passes its command parameter to Remove.
                return new DelegateCommand(Remove);
            }
        }

        #endregion

        [Browsable(false)]
        public int RecordedLayerIndex { get; set; }

        #region Construtors
        /// <summary>
        /// The colour comes from Utilities.GetRandomColor using the Bright scheme.
        /// </summary>
        public LayerViewModel(string name) : this(name, Utilities.GetRandomColor(ColorScheme.Bright, 128)) {

        }

        /// <summary>
        /// When a viewport exists, the name is made unique among its layer names and the new layer
        /// is added to it. Without a viewport, the layer is not registered anywhere. No geometry is
        /// attached until SetGeometry is called.
        /// </summary>
        public LayerViewModel(string name, Color c) {
            if (AppViewModel.Viewport != null) {
                name = Utilities.MakeNameUnique(name, AppViewModel.Viewport.Layers.Select(l => l.Name).ToList(), true);
            }
            var layer = new Layer(name, c);
            if (AppViewModel.Viewport != null) {
                AppViewModel.Viewport.Layers.Add(layer);
            }
            this.Layer = layer;
            this.color = layer.Color;
            this.unfadedAlpha = this.color.A;
        }

        /// <summary>
        /// Wraps an existing layer without adding it to the viewport. The current layer colour
        /// becomes both the colour and the unfaded alpha.
        /// </summary>
        public LayerViewModel(Layer layer, Geometry geometry = null) {
            this.Layer = layer;
            this.geometry = geometry;
            this.color = layer.Color;
            this.unfadedAlpha = this.color.A;
        }
        #endregion

        #region Edit methods

        /// <summary>
        /// param false keeps the geometry's entities. Any other value removes the entities whose
        /// LayerIndex equals this layer's position in the viewport. Only null also triggers
        /// regeneration and notifies listeners about LayerViewModels.
        /// </summary>
        public void Remove(object param) {
            var removedEntities = false;
            if (param is bool && !(bool)param) {
                removedEntities = false;
            }
            else {
                removedEntities = geometry.Entities.Any(e => e.LayerIndex == AppViewModel.Viewport.Layers.IndexOf(Layer));
                geometry.Entities.RemoveAll(e => e.LayerIndex == AppViewModel.Viewport.Layers.IndexOf(Layer));
            }
            // The loop runs backwards so that RemoveAt does not shift items that have not been
            // checked yet.
            for (int i = geometry.Surfaces.Count - 1; i >= 0; i--) {
                if (geometry.Surfaces[i].GeomLayer == this) {
                    geometry.Surfaces.RemoveAt(i);
                }
            }
            for (int i = geometry.Lines.Count - 1; i >= 0; i--) {
                if (geometry.Lines[i].GeomLayer == this) {
                    geometry.Lines.RemoveAt(i);
                }
            }
            for (int i = geometry.Images.Count - 1; i >= 0; i--) {
                if (geometry.Images[i].GeomLayer == this) {
                    geometry.Images.RemoveAt(i);
                }
            }
            if (removedEntities) {
                // The layer is emptied on the UI thread, and only when entities were actually
                // removed.
                InsightApp.InUIThread(() => {
                    AppViewModel.Viewport.Layers.Empty(AppViewModel.Viewport.Layers.IndexOf(Layer));
                    AppViewModel.InvalidateViewport(false);
                });
            }
            // Renaming to a random unique string frees the old name. The rename goes through the
            // Name setter, so it also changes the Eyeshot layer.
            Name = Utilities.MakeNameUnique(Utilities.GetRandomString(8), AppViewModel.Viewport.Layers.Select(l => l.Name).ToList(), true);
            geometry.LayerViewModels.Remove(this);
            if (param == null) {
                if (removedEntities) {
                    geometry.IsUpToDate = false;
                    geometry.RegenInBackground(null);
                }
                geometry.NotifyPropertyChanged("LayerViewModels");
            }
            // Detaches from the geometry. Any later Remove on this instance has no geometry to
            // work on.
            geometry = null;
        }

        public void SetGeometry(Geometry g) {
            geometry = g;
        }

        /// <summary>
        /// Moves entities from the merged layers onto this layer by rewriting their LayerIndex. The
        /// merged view models and their layers are left in place, and the viewport is not redrawn.
        /// </summary>
        internal void MergeWith(List<LayerViewModel> toMerge) {
            var rootIndex = AppViewModel.Viewport.Layers.IndexOf(Layer);
            foreach (var l in toMerge) {
                var mergeIndex = AppViewModel.Viewport.Layers.IndexOf(l.Layer);
                foreach (var e in geometry.Entities.Where(e => e.LayerIndex == mergeIndex)) {
                    e.LayerIndex = rootIndex;
                }
            }
        }

        #endregion

        #region Public methods

        public override string ToString() {
            return Name;
        }
        #endregion

        #region Interface implementation

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }

    /// <summary>
    /// Pairs each GeometryColorMethod value with the label shown in the property grid.
    /// </summary>
    public class GeometryColorMethodItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues() {
            return new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection() {
                { GeometryColorMethod.Entity, "Entity" },
                { GeometryColorMethod.Layer, "Layer" },
                { GeometryColorMethod.Geometry, "Geometry" },
                { GeometryColorMethod.ProjectDefault, "Project Default" }
            };
        }
    }
}
