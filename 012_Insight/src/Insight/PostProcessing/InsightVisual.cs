/*
 * Base for displayable post-processing entities that build their meshes in the background and keep
 * them in the viewport, the legend and the color scheme. A change that marks the visual out of
 * date can start a regeneration through the derived RegenInBackground. The derived DoWork builds
 * the meshes, and WorkCompleted adds them to the viewport, marks the visual up to date, notifies
 * the legend and raises RegenComplete. Coloring follows either a constant color or a ColorMap
 * whose change events are subscribed by HookUpEvents and must be released by UnhookEvents, which
 * Remove does.
 */
using Insight.CFD;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.PostProcessing
{
    /// <summary>
    /// An abstraction of a visual display entity.
    /// </summary>
    [Serializable]
    public abstract class InsightVisual
    {
        #region Protected Fields

        /// <summary>
        /// True while a regeneration is running. It blocks AddEntities and the redraw on rename,
        /// and is left out of serialization so a loaded visual starts as false.
        /// </summary>
        [NonSerialized]
        protected bool IsRegenActive;

        protected bool autoName = true;

        protected bool autoRegen;

        protected bool visible = true;

        protected string name;

        protected bool isUpToDate;

        protected ColorStyle colorMethod = ColorStyle.ColorMap;
        protected System.Drawing.Color color = System.Drawing.Color.Blue;

        /// <summary>
        /// Built from the current project's default color map when the object is created, so a
        /// current project must already exist.
        /// </summary>
        protected ColorMap map = new ColorMap(CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap);

        protected List<InsightMesh> entities = new List<InsightMesh>();

        #endregion Protected Fields

        #region Internal Properties

        [Browsable(false)]
        internal abstract bool InProject { get; }

        #endregion Internal Properties

        #region Public Properties

        [Browsable(false)]
        public virtual bool AutoRegen
        {
            // Auto regeneration is always off for solver files, whatever was stored.
            get { return autoRegen && !CFDProject.CurrentCFDProject.IsSolverFile; }
            set { autoRegen = value; }
        }

        [Category("Information")]
        [DisplayName("Auto-name"), Description("Sets whether the entity is automatically named.")]
        public bool AutoName
        {
            get { return autoName; }
            set
            {
                autoName = value;
                NotifyChanged("AutoName");
                // Turning auto-naming on renames the visual at once, while turning it off keeps
                // the current name.
                if (autoName)
                {
                    SetAutoName();
                }
            }
        }

        [Category("Appearance")]
        [DisplayName("Color Method"), Description("The method used to color the visual entity. 'Constant' uses the entity color while 'ColorMap' uses the color map."), PropertyOrder(1)]
        public virtual ColorStyle ColorMethod
        {
            get { return colorMethod; }
            set
            {
                colorMethod = value;
                NotifyChanged("ColorMethod");
                RecolorEntities();
            }
        }

        [Category("Information")]
        [Description("The name of the visual entity.")]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyChanged("Name");
                // While a regeneration is running, the redraw is left to WorkCompleted.
                if (!IsRegenActive)
                {
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        public abstract PostVariable Variable { get; set; }

        internal abstract bool VariableIsValid { get; }

        [Browsable(false)]
        public virtual bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                // Background regeneration starts only on a real change to false with auto
                // regeneration on and the visual in the project. For example, true to false
                // regenerates, but false to false or any change to true does not.
                var regen = !(isUpToDate == value);
                isUpToDate = value;
                NotifyChanged("IsUpToDate");

                if ((!IsUpToDate && AutoRegen) && regen && InProject)
                {
                    RegenInBackground(null);
                }
            }
        }

        [Category("Appearance")]
        [Description("The visibility of the entity in the main window.")]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // Hiding a hidden visual returns with no notifications, but showing an already
                // visible one still re-adds its entities and notifies.
                if (!visible && !value) return;

                visible = value;
                AddEntitiesToViewport(visible);
                NotifyChanged("Visible");
                CFDProject.CurrentCFDProject.Legend.NotifyOfVisualVisibilityChange(this);
                AppViewModel.InvalidateViewport(false);
            }
        }

        [Category("Appearance")]
        [DisplayName("Color"), Description("The color of the visual entity when the color method is set to 'Constant'.")]
        public virtual System.Drawing.Color Color
        {
            get { return color; }
            set
            {
                color = value;
                NotifyChanged("Color");
                RecolorEntities();
            }
        }

        [Category("Appearance"), DisplayName("Color Map"), Description("Sets the coloring of the visual entity.")]
        [ExpandableObject]
        public ColorMap Map
        {
            get { return map; }
            set
            {
                // The old map is unsubscribed before it is replaced so it stops driving recolors.
                // A null map is stored and left unsubscribed.
                UnhookEvents();
                map = value;
                NotifyChanged("Map");
                if (map != null)
                {
                    HookUpEvents();
                }
            }
        }

        [Browsable(false)]
        public bool IsLinkedToLegend
        {
            get
            {
                // This is reference equality, so only this exact instance counts as linked.
                return CFDProject.CurrentCFDProject.Legend.AssociatedVisual == this;
            }
        }



        #endregion Public Properties

        #region Internal Properties

        [Browsable(false)]
        internal abstract devDept.Eyeshot.Layer Layer { get; }

        #endregion Internal Properties

        #region Internal Events

        /// <summary>
        /// Handlers are not serialized, so subscribers must attach again after loading.
        /// </summary>
        [field: NonSerialized]
        internal virtual event EventHandler RegenComplete;

        #endregion Internal Events

        #region Preview

        /// <summary>
        /// Shows a small preview of the visual entity.
        /// </summary>
        public abstract void Preview();

        [Browsable(false)]
        internal devDept.Eyeshot.Labels.LeaderAndText PreviewLabel { get; set; }

        internal void InstantiatePreviewLabel(string name)
        {
            // The label is created on the UI thread at the origin, and the viewport is redrawn
            // once it exists.
            InsightApp.InUIThread(() =>
            {
                PreviewLabel = ProjectOptions.DefaultLabel(new devDept.Geometry.Point3D(0, 0, 0), name);
                AppViewModel.InvalidateViewport(false);
            });
        }

        #endregion Preview

        #region Entities

        [Browsable(false)]
        internal List<InsightMesh> Entities
        {
            get { return entities; }
            set { entities = value; }
        }


        #endregion Entities

        #region Commands

        [Browsable(false)]
        public virtual ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }

        [Browsable(false)]
        public ICommand RegenCommand { get { return new DelegateCommand(RegenInBackground); } }

        [Browsable(false)]
        public ICommand LinkToLegendCommand { get { return new DelegateCommand(LinkToLegend); } }

        [Browsable(false)]
        public ICommand UnLinkFromLegendCommand { get { return new DelegateCommand(UnLinkFromLegend); } }

        #endregion Commands



        #region Protected Methods

        /// <summary>
        /// Waits in the background for the generation of entities to be completed.
        /// </summary>
        internal abstract void RegenInBackground(object param);


        /// <summary>
        /// Called to perform the work of generating entities. This depends on the derived type.
        /// </summary>
        protected abstract void DoWork();



        protected virtual void WorkCompleted()
        {
            // A plain completion is treated as having produced current entities.
            WorkCompleted(true);
        }

        protected virtual void WorkCompleted(bool updated)
        {
            // The flag is cleared first because AddEntities does nothing while it is set.
            IsRegenActive = false;

            if (Visible)
            {
                AddEntities(invalidate: false);
            }

            AppViewModel.InvalidateViewport(false);
            if (updated)
            {
                // Setting true cannot start another regeneration, because the setter only
                // regenerates on a change to false. With updated false the stale state and its
                // grayscale coloring stay.
                IsUpToDate = true;
            }
            NotifyLegend();
            RegenComplete?.Invoke(this, null);
        }

        internal void NotifyLegend()
        {
            if (InProject)
            {
                CFDProject.CurrentCFDProject.Legend.NotifyOfVisualVisibilityChange(this);
            }
        }

        protected abstract void SetAutoName();




        protected virtual void ClearEntities()
        {
            // A new list replaces the old one, and this does not remove the old meshes from the
            // viewport.
            Entities = new List<InsightMesh>();
        }



        internal abstract void AddToContainer();

        internal abstract void RemoveFromContainer();

        /// <summary>
        /// Does nothing for visuals outside the project. If this visual was the legend's, another
        /// visual is chosen for the legend before events are released and the display is refreshed.
        /// </summary>
        public void Remove(object param)
        {
            if (InProject)
            {
                RemoveFromContainer();
                RemoveEntities();
                if (CFDProject.CurrentCFDProject.Legend.AssociatedVisual == this)
                {
                    CFDProject.CurrentCFDProject.Legend.FindNewAssociatedVisual();
                }

                UnhookEvents();

                AppViewModel.InvalidateViewport(false);
                Project.Current.NotifyDisplayObjectsChanged(true);
            }
        }

        internal abstract void NotifyChanged(string propertyName);

        #endregion Protected Methods

        #region Entity Handling

        internal void RecolorEntities()
        {
            if (ColorMethod == ColorStyle.Constant) ColorByEntityColor();
            else ColorByColorMap();
        }

        internal abstract void ColorByColorMap();

        internal virtual void ColorByEntityColor()
        {
            InsightApp.InUIThread(new Action(() =>
            {
                // Visuals that are out of date and in the project are drawn in a grayscale version
                // of their color to show they are stale.
                var entityColor = IsUpToDate || !InProject ? Color : Color.MakeGrayscale();

                if (Entities != null)
                {
                    Entities.ForEach(e =>
                    {
                        // Null meshes in the list are skipped.
                        if (e != null) e.Color = entityColor;
                    });
                }

                AppViewModel.InvalidateViewport(false);
            }));
        }

        protected void AddEntitiesToViewport(bool add)
        {
            if (add) AddEntities();
            else RemoveEntities();
        }

        [NonSerialized]
        private static System.Drawing.Color[] randomColors = Utilities.GetRandomColors(ColorScheme.Bright, 50, 128).ToArray();

        protected virtual void AddEntities(bool invalidate = true)
        {
            // Adding waits until no regeneration is running, and with no viewport nothing is done.
            if (AppViewModel.Viewport != null && !IsRegenActive)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
            }
        }

        protected virtual void RemoveEntities(bool invalidate = true)
        {
            // Removal, unlike adding, also runs during a regeneration.
            if (AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
            }
        }

        #endregion Entity Handling

        internal abstract List<InsightMesh> GenerateEntities();

        /// <summary>
        /// Writes the backing field so no background regeneration starts, while listeners are still
        /// notified.
        /// </summary>
        internal void SetIsUpToDateWithoutRegen(bool value)
        {
            isUpToDate = value;
            NotifyChanged("IsUpToDate");
        }


        #region Map handling

        internal void HookUpEvents()
        {
            // A null map is replaced by a copy of the project default.
            if (map == null)
            {
                map = new ColorMap(CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap);
            }

            // Each call adds another subscription, so calls must be paired with UnhookEvents to
            // avoid duplicate handlers.
            Map.ColormapChanged += Map_PropertyChanged;
            if (CFDProject.CurrentCFDProject != null)
            {
                CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap.ColormapChanged += DefaultColorMap_PropertyChanged;
            }
        }
        internal void UnhookEvents()
        {
            if (Map != null)
            {
                Map.ColormapChanged -= Map_PropertyChanged;
            }
            if (CFDProject.CurrentCFDProject != null)
            {
                CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap.ColormapChanged -= DefaultColorMap_PropertyChanged;
            }
        }

        private void DefaultColorMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to the project default map are forwarded only while the color method is
            // Constant.
            if (ColorMethod == ColorStyle.Constant) Map_PropertyChanged(sender, e);
        }

        protected abstract void Map_PropertyChanged(object sender, PropertyChangedEventArgs e);

        #endregion Map handling

        #region Serialization

        internal virtual void AddEntitiesAfterDeserialization()
        {
            // Viewport entities and event subscriptions are not restored by deserialization, so
            // they are rebuilt here.
            if (Visible)
            {
                AddEntities(invalidate: false);
            }
            HookUpEvents();
        }

        #endregion Serialization

        #region Legend

        /// <summary>
        /// Command to set this visual as the legend's associated visual.
        /// </summary>
        internal void LinkToLegend(object obj)
        {
            CFDProject.CurrentCFDProject.Legend.AssociatedVisual = this;
        }

        /// <summary>
        /// Command to release the association of the legend and this visual.
        /// </summary>
        internal void UnLinkFromLegend(object obj)
        {
            // Only clears the legend link if it points at this visual, so another visual's link is
            // left alone.
            if (IsLinkedToLegend)
            {
                CFDProject.CurrentCFDProject.Legend.AssociatedVisual = null;
            }
        }

        #endregion Legend
    }
}
