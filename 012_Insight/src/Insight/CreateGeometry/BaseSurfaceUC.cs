/*
 * Base for surface-creation panels: subclasses give the surface kind, build a preview mesh from
 * their inputs and clear those inputs. Showing the panel starts a fresh CGSurface and hooks
 * main-window KeyUp and active-canvas changes; hiding it removes the preview and unhooks both.
 * addButton_Click, reached by button or Enter, hands the built mesh to the geometry project and
 * raises SurfaceAdded.
 */
using devDept.Eyeshot.Entities;
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Insight.CreateGeometry
{
    public class BaseSurfaceUC : UserControl
    {
        protected SystemType selectedSystemType = SystemType.Global;

        protected CGSurface surface;

        public BaseSurfaceUC()
        {
        }

        public virtual Canvas ActiveCanvas
        {
            get { return Project.Current.GeometryProject.ActiveCanvas; }
        }

        /// <summary>
        /// Subclasses override this; the base reports Cylinder, which is the kind every new
        /// CGSurface here is created with.
        /// </summary>
        protected virtual AddSurfaceViewModel.SurfaceType Type
        {
            get { return AddSurfaceViewModel.SurfaceType.Cylinder; }
        }

        public virtual SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set { selectedSystemType = value; }
        }

        public virtual InsightMesh PreviewEntity { get; set; }

        public virtual CGSurface Surface { get; set; }

        /// <summary>
        /// True when the geometry project has lines, or failing that when any geometry group holds
        /// an entity implementing ICurve.
        /// </summary>
        public bool LinesInProject
        {
            get
            {
                if (Project.Current.GeometryProject.Geometry.Lines.Count > 0)
                    return true;

                return Project.Current.Geometry.Any(g => g.Entities.Any(e => e is ICurve));
            }
        }


        /// <summary>
        /// Runs on both showing and hiding, and the fresh surface and reset points mean reopening a
        /// panel does not carry over earlier input. Subscribing on show and unsubscribing on hide
        /// keeps one handler per event as long as each show is paired with a hide.
        /// </summary>
        protected virtual void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            Surface = new CGSurface(Type);
            ResetPoints();

            if ((bool)e.NewValue == false)
            {
                RemoveEntities();
                AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
                Application.Current.MainWindow.KeyUp -= SurfaceUC_KeyUp;
            }
            else
            {
                AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
                Application.Current.MainWindow.KeyUp += SurfaceUC_KeyUp;
            }

            if (AppViewModel.Viewport.InLineSelection)
                AppViewModel.Viewport.SetLineSelction(false);
        }

        private void SurfaceUC_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter adds only while neither line nor equipment selection is active; Escape clears
            // the inputs and redraws the preview unless line selection is active.
            if (e.Key == Key.Return && 
                AppViewModel.Viewport.InLineSelection == false &&
                AppViewModel.Viewport.InEquipmentSelection == false)
            {
                addButton_Click(this, new RoutedEventArgs());
            }

            if (e.Key == Key.Escape && AppViewModel.Viewport.InLineSelection == false)
            {
                ResetPoints();
                RedrawPreview();
            }
        }

        protected virtual void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
        }

        protected virtual void RedrawPreview()
        {
            if (Visibility != Visibility.Visible)
                return;

            // The old mesh is taken out before GenerateEntity builds the new one, so repeated
            // redraws replace previews rather than stack them.
            RemoveEntities();
            AddEntities();
            AppViewModel.InvalidateViewport(false);
        }

        protected virtual void AddEntities()
        {
            // The base GenerateEntity returns null, so without an override nothing is added.
            PreviewEntity = GenerateEntity();
            if (PreviewEntity != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntity, AppViewModel.Viewport.PreviewLayer, true, true);
            }
        }

        protected virtual void RemoveEntities()
        {
            if (PreviewEntity != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntity, AppViewModel.Viewport.PreviewLayer, false, true);
            }
        }

        public event EventHandler<SurfaceEventArgs> SurfaceAdded;

        protected void addButton_Click(object sender, RoutedEventArgs e)
        {
            Surface.Visible = true;
            Surface.Entity = GenerateEntity();
            if (Surface.Entity != null)
            {
                Surface.EntityColor = Project.Current.GeometryProject.DefaultEntityColor;
                // First throws InvalidOperationException if the active layer is not among the
                // project's layer view models.
                Surface.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
                Project.Current.GeometryProject.Geometry.HandleNewCGSurface(Surface);
                SurfaceAdded?.Invoke(this, new SurfaceEventArgs(Surface));
            }

            if (AppViewModel.Viewport.InLineSelection)
                AppViewModel.Viewport.SetLineSelction(false);

            // Inputs are reset and a new CGSurface created whether or not an entity was built, so
            // later edits do not touch the surface just added.
            ResetPoints();
            Surface = null;
            Surface = new CGSurface(Type);
        }

        protected virtual InsightMesh GenerateEntity()
        {
            return null;
        }

        protected virtual void ResetPoints()
        {
        }
    }
}
