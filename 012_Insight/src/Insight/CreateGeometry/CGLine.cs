/*
 * Represents one user-created line in the geometry project. It holds the curve, the viewport
 * entities that draw it, and the name, visibility, colour and layer shown in the property grid,
 * raising PropertyChanged for bound views. Visibility, colour and layer changes are pushed onto
 * every entity, and the shared viewport in AppViewModel is redrawn. Swapping the entity list
 * through its setter moves the old set out of the viewport and the new set in while the line is
 * visible. Remove hides the line before taking it out of the project's line list.
 */
using Insight.Common;
using Insight.Geometry;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Insight.CreateGeometry
{
    [DisplayName("Line")]
    [Serializable()]
    public class CGLine : INotifyPropertyChanged
    {
        /// <summary>
        /// The handler list is excluded from serialization, so a deserialized line starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read on every access, so it follows whichever project is current rather than the one
        /// present at construction.
        /// </summary>
        private CreateGeometryProject GeometryProject
        {
            get
            {
                return Project.Current.GeometryProject;
            }
        }
        private List<devDept.Eyeshot.Entities.Entity> entities;
        private bool visible;
        private Color entityColor;
        private LayerViewModel geomLayer;


        [Category("Information"), Description("The name of the line.")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                PropertyChanged.Raise(this, "Name");
            }
        }
        private string name { get; set; }

        [Browsable(false)]
        public devDept.Eyeshot.Entities.ICurve Line { get; set; }

        [Browsable(false)]
        public List<devDept.Eyeshot.Entities.Entity> Entities
        {
            get { return entities; }
            set
            {
                // While visible, the old entities leave the viewport before the new ones are added
                // on the current Layer, so both sets are never shown together. The colour reported
                // as EntityColor comes from the first new entity, so a non-null list is expected
                // to hold at least one.
                if (value != null)
                {
                    if (Visible)
                        AppViewModel.Viewport.AddRemoveEntities(entities, Layer, false, true);
                    entities = value;
                    entityColor = entities[0].Color;
                    PropertyChanged.Raise(this, "EntityColor");
                    if (Visible)
                        AppViewModel.Viewport.AddRemoveEntities(entities, Layer, true, true);
                }
                else
                    entities = value;
            }
        }

        [Category("Appearance"), Description("The visibility of the line in the main window.")]
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                // An unchanged value returns early, which avoids a redundant notification and
                // redraw.
                if (visible == value)
                    return;
                visible = value;
                if (Entities != null)
                    Entities.ForEach(e => e.Visible = value);

                PropertyChanged.Raise(this, "Visible");
                AppViewModel.InvalidateViewport(false);
            }
        }

        [DisplayName("Entity Color"), Category("Appearance"), Description("The color of the line in the main window.")]
        public Color EntityColor
        {
            get { return entityColor; }
            set
            {
                // Each entity switches to per-entity colouring so this colour is drawn instead of
                // the layer's. With no entities, only the field changes.
                entityColor = value;
                if (Entities != null)
                {
                    foreach (devDept.Eyeshot.Entities.Entity entity in Entities)
                    {
                        entity.Color = entityColor;
                        entity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    }
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Browsable(false)]
        public devDept.Eyeshot.Layer Layer
        {
            get
            {
                if (geomLayer != null)
                    return geomLayer.Layer;
                else
                    return AppViewModel.Viewport.CreateLayer;
            }
        }

        [DisplayName("Line Type")]
        public AddLineViewModel.LineType Type { get; private set; }

        [DisplayName("Layer")]
        public LayerViewModel GeomLayer
        {
            get
            {
                return geomLayer;
            }
            set
            {
                // Null is ignored, so the line keeps its last assigned layer.
                if (value == null)
                    return;
                geomLayer = value;
                PropertyChanged.Raise(this, "GeomLayer");
                if (Entities != null && geomLayer != null && Entities.Count > 0)
                {
                    // Only the first entity is checked against the viewport's entity collection.
                    // The remove-and-re-add around the index change runs only when the line is
                    // visible and already shown; otherwise entities just get the new index.
                    bool entityInLayer = AppViewModel.Viewport.Entities.Contains(Entities[0]);

                    if (Visible && entityInLayer)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, false);
                    // LayerIndex is the chosen layer's position in the viewport's layer list, and
                    // IndexOf yields -1 when it is absent.
                    Entities.ForEach(e => e.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(geomLayer.Layer));
                    if (Visible && entityInLayer)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, true);
                }
            }
        }

        [Browsable(false)]
        public System.Windows.Input.ICommand RemoveCommand
        {
            get
            {
                return new DelegateCommand(Remove);
            }
        }

        [Browsable(false)]
        public Canvas ParentCanvas { get; set; }

        public CGLine(AddLineViewModel.LineType type)
        {
            Name = GetCGLineName(type);
            Type = type;
            Visible = false;
            // Picks the Canvases entry equal to the active canvas, or null when no canvas is
            // active.
            ParentCanvas = GeometryProject.ActiveCanvas == null ? null : Project.Current.GeometryProject.Canvases[Project.Current.GeometryProject.Canvases.IndexOf(Project.Current.GeometryProject.ActiveCanvas)];
        }

        private string GetCGLineName(AddLineViewModel.LineType type)
        {
            // Counts lines of the same type and appends the next number padded to two digits. With
            // two such lines present, the suffix is 03.
            int n = 0;
            if (Project.Current.GeometryProject.Geometry != null)
            {
                foreach (CGLine line in Project.Current.GeometryProject.Geometry.Lines)
                    if (line.Type == type)
                        n++;
            }
            return AddLineViewModel.LineTypes[type] + " " + (n + 1).ToString("00");
        }

        public void Remove(object obj)
        {
            // Hiding first clears each entity's visible flag and redraws before the line leaves
            // the geometry's list.
            if (Visible)
                Visible = false;
            Project.Current.GeometryProject.Geometry.Lines.Remove(this);
            Project.Current.GeometryProject.NotifyChanged();
        }
    }
}
