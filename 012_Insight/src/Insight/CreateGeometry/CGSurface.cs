/*
 * Represents one user-created surface, backed by a single viewport entity, with the name,
 * visibility, colour and layer exposed to the property grid and bound views through
 * PropertyChanged. Appearance and layer changes go straight to that entity and redraw the shared
 * viewport. Names are numbered per surface type from the surfaces already in the geometry. Remove
 * can ask for confirmation before discarding the surface and its entity from both the viewport and
 * the geometry.
 */
using Insight.Common;
using Insight.Geometry;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace Insight.CreateGeometry
{
    [Serializable()]
    public class CGSurface : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private CreateGeometryProject GeometryProject
        {
            get
            {
                return Project.Current.GeometryProject;
            }
        }

        private bool visible;
        private Color entityColor;
        private LayerViewModel geomLayer;

        [Category("Information"), Description("The name of the surface.")]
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

        [Category("Appearance"), Description("The visibility of the surface in the main window.")]
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                // An unchanged value returns early. Otherwise the entity, if any, takes the flag,
                // listeners are told, and the viewport is redrawn.
                if (visible == value)
                    return;
                visible = value;
                if (Entity != null)
                    Entity.Visible = value;

                PropertyChanged.Raise(this, "Visible");
                AppViewModel.InvalidateViewport(false);
            }

        }

        [DisplayName("Entity Color"), Category("Appearance"), Description("The color of the surface in the main window.")]
        public Color EntityColor
        {
            get { return entityColor; }
            set
            {
                // Per-entity colouring lets this colour override the layer's. The notification and
                // redraw still run when no entity is attached.
                entityColor = value;
                if (Entity != null)
                {
                    Entity.Color = entityColor;
                    Entity.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                }
                PropertyChanged.Raise(this, "EntityColor");
                AppViewModel.InvalidateViewport(false);
            }
        }

        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer
        {
            get
            {
                // Falls back to the viewport's CreateLayer until a layer view model is assigned.
                if (geomLayer != null)
                    return geomLayer.Layer;
                else
                    return AppViewModel.Viewport.CreateLayer;
            }
        }

        [DisplayName("Surface Type")]
        public AddSurfaceViewModel.SurfaceType Type { get; private set; }

        [DisplayName("Layer")]
        public LayerViewModel GeomLayer
        {
            get
            {
                return geomLayer;
            }
            set
            {
                // Null is ignored, so the surface keeps its last assigned layer.
                if (value == null)
                    return;
                geomLayer = value;
                PropertyChanged.Raise(this, "GeomLayer");
                if (Entity != null && geomLayer != null)
                {
                    // The entity changes layer by removing it, setting LayerIndex to the layer's
                    // position in the viewport's list, and adding it back. The remove and re-add
                    // happen only when it is visible and already among the viewport's entities.
                    bool entityInLayer = AppViewModel.Viewport.Entities.Contains(Entity);

                    if (Visible && entityInLayer)
                        AppViewModel.Viewport.AddRemoveEntities(Entity, Layer, false, false);
                    Entity.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(geomLayer.Layer);
                    if (Visible && entityInLayer)
                        AppViewModel.Viewport.AddRemoveEntities(Entity, Layer, true, true);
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
        internal Canvas ParentCanvas { get; set; }

        [Browsable(false)]
        internal devDept.Eyeshot.Entities.Entity Entity { get; set; }

        internal CGSurface(AddSurfaceViewModel.SurfaceType type)
        {
            Name = GetCGSurfaceName(type);
            Type = type;
            Visible = false;
            // Uses the Canvases entry equal to the active canvas, or null when none is active.
            ParentCanvas = GeometryProject.ActiveCanvas == null ? null : Project.Current.GeometryProject.Canvases[Project.Current.GeometryProject.Canvases.IndexOf(Project.Current.GeometryProject.ActiveCanvas)];
        }

        private string GetCGSurfaceName(AddSurfaceViewModel.SurfaceType type)
        {
            // With three surfaces of this type already in the geometry, the name ends in 04.
            int n = 0;
            if (Project.Current.GeometryProject.Geometry != null)
            {
                foreach (CGSurface surface in Project.Current.GeometryProject.Geometry.Surfaces)
                    if (surface.Type == type)
                        n++;
            }
            return AddSurfaceViewModel.SurfaceTypes[type] + " " + (n + 1).ToString("00");
        }

        internal void Remove(object obj)
        {
            // Confirmation is asked only when the current project's geometry list holds this
            // geometry and the entity belongs to that geometry's entities. Any answer other than
            // Yes leaves everything unchanged.
            if (Project.Current.Geometry.Contains(Project.Current.GeometryProject.Geometry) && Entity != null && Project.Current.GeometryProject.Geometry.Entities.Contains(Entity))
                if (InsightApp.IssueYesNoWarning("This action will permanently remove the surface from the geometry.\n\nContinue?", "Geometry Removal Warning") != MessageBoxResult.Yes)
                    return;

            // Hiding before removal clears the entity's flag and redraws, then the surface leaves
            // the Surfaces list and its entity leaves the viewport.
            if (Visible)
                Visible = false;

            Project.Current.GeometryProject.Geometry.Surfaces.Remove(this);
            AppViewModel.Viewport.RemoveEntity(Entity, true);
            Project.Current.GeometryProject.NotifyChanged();

            // An entity that is part of the geometry itself is also dropped from the geometry's
            // entities, and the geometry is flagged as not up to date.
            if (Entity != null && Project.Current.GeometryProject.Geometry.Entities.Contains(Entity))
            {
                Project.Current.GeometryProject.Geometry.Entities.Remove(Entity);
                AppViewModel.Viewport.RemoveEntity(Entity, true);
                Project.Current.GeometryProject.Geometry.IsUpToDate = false;
            }

            AppViewModel.InvalidateViewport(false);
        }
    }
}
