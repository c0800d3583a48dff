using Insight.Common;
using Insight.Risk;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using iTextSharp.text;
using Utilities = Insight.Common.Utilities;
using Insight.UserInterface.RiskAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using Window = System.Windows.Window;
using Insight.CFD.UserInterface;
using System.Windows.Input;
using System.Xml.Serialization;
using InFlux.ViewModels;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// An object that allows for collecting and plotting of data.
    /// </summary>
    [Serializable]
    public abstract class Monitor
    {
        /// <summary>
        /// The persistent guid that is used to identify this monitor between projects and instances of insight.
        /// </summary>
        protected Guid id = Guid.NewGuid();

        /// <summary>
        /// These runtime-only fields are not restored by formatter-based deserialization, and field
        /// initializers do not run there, so they come back as false.
        /// </summary>
        [NonSerialized]
        private bool wasVisible;
        [NonSerialized]
        private bool labelWasVisible;
        [NonSerialized]
        private bool temporaryVisibilitySet;
        /// <summary>
        /// While this is true, EvaluateStatus does nothing. SetAllToPurpose sets it around each
        /// Purpose change so the database is queried once for the whole batch.
        /// </summary>
        [NonSerialized]
        internal bool holdEvaluateStatus;

        /// <summary>
        /// Gets the persistent guid that is used to identify this monitor between projects and instances of insight.
        /// </summary>
        [Browsable(false)]
        public Guid ID { get { return id; } }

        /// <summary>
        /// Whether the monitor is visible in the ViewportLayout.
        /// </summary>
        internal bool visible = true;

        /// <summary>
        /// The name of the monitor.
        /// </summary>
        protected string name;
       
        /// <summary>
        /// Gets and sets the name of the monitor.
        /// </summary>
        [Category("Information")]
        [Description("The name of the monitor.")]
        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyChanged("Name");
                // The label mirrors the name, so a rename redraws the viewport only when a label
                // exists.
                if (MonitorLabel != null)
                {
                    MonitorLabel.Text = Name;
                    AppViewModel.InvalidateViewport();
                }
            }
        }

        private bool isUpToDate = false;
        
        /// <summary>
        /// True if the monitor data has been properly generated for all completed simulations, false otherwise.
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate
        {
            get
            {
                return isUpToDate;
            }
            set
            {
                isUpToDate = value;
                NotifyChanged("IsUpToDate");
            }
        }

        internal Color color;

        /// <summary>
        /// The way in which the monitor is colored.
        /// </summary>
        protected MonitorColorSystem monitorColorMethod = MonitorColorSystem.Default;

        /// <summary>
        /// Gets or sets whether the pick point is visible.
        /// </summary>
        [Category("Appearance")]
        [Description("The visibility of the point in the main window.")]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Hiding an already hidden monitor returns early. Its entities are then not
                // removed from the viewport a second time, and no change is raised.
                if (!visible && !value)
                {
                    return;
                }
                visible = value;

                if (AppViewModel.Viewport != null)
                {
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
                }

                // The label shows only while the monitor is visible. Showing the monitor restores
                // the label to whatever LabelVisible says.
                if (visible == false)
                {
                    if (MonitorLabel != null)
                    {
                        MonitorLabel.Visible = false;
                    }                    
                }
                else
                {
                    if (MonitorLabel != null)
                    {
                        MonitorLabel.Visible = LabelVisible;
                    }
                }

                NotifyChanged("Visible");
                AppViewModel.InvalidateViewport();
                if (Group != null)
                {
                    Group.CheckVisibility();
                }
            }
        }

        /// <summary>
        /// Gets the layer that the monitors will appear on.
        /// </summary>
        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer
        {
            get
            {
                // This requires AppViewModel.Viewport to be set.
                return AppViewModel.Viewport.MonitorsLayer;
            }
        }

        /// <summary>
        /// Gets or sets the preview label that will be shown when due, then deleted.
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; set; }

        /// <summary>
        /// This field is not serialized, and its initializer does not run on deserialization. It
        /// stays null until Entities is assigned again, which is why users of Entities check for
        /// null.
        /// </summary>
        [NonSerialized]
        private List<Entity> entities = new List<Entity>(); 

        /// <summary>
        /// Gets and sets the entities that are drawn in the graphics window to present the pick points.
        /// </summary>
        [Browsable(false)]
        internal List<Entity> Entities
        {
            get
            {
                return entities;
            }
            set
            {
                entities = value;
            }
        }

        internal abstract bool InProject { get; }

        /// <summary>
        /// Gets and sets the color of the monitor point.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("The color of the monitor point.")]
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                NotifyChanged("Color");
                // Entities are repainted only under individual coloring. Under group coloring,
                // only this color's alpha reaches the entities.
                if (MonitorColorMethod == MonitorColorSystem.Default)
                {
                    SetEntityColor();
                }
            }
        }

        /// <summary>
        /// Gets the color in which the monitor's entities are drawn.
        /// </summary>
        [Browsable(false)]
        public Color EntityColor
        {
            get
            {
                // Under group coloring the hue comes from the group and the alpha from the
                // monitor's own Color. For example, Color = ARGB(128, 0, 255, 0) in a red group
                // draws as ARGB(128, 255, 0, 0).
                if (MonitorColorMethod != MonitorColorSystem.Default && Group != null)
                {
                    return System.Drawing.Color.FromArgb(Color.A, Group.Color);
                }
                else
                {
                    return Color;
                }
            }
        }

        /// <summary>
        /// Gets or sets the way the point is colored.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Color Method")]
        [Description("Set how the monitor is colored.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public MonitorColorSystem MonitorColorMethod
        {
            get
            {
                return monitorColorMethod;
            }
            set
            {
                // EntityColor depends on the method, so entities are repainted on every change.
                monitorColorMethod = value;
                RaiseAndRefreshPropertyGrid("MonitorColorMethod");
                SetEntityColor();
            }
        }

        /// <summary>
        /// Instantiates all the labels associated with this monitor.
        /// </summary>
        internal abstract void InstantiateLabels();

        /// <summary>
        /// Gets or sets the label associated with this monitor.
        /// </summary>
        [Browsable(false)]
        internal LeaderAndText MonitorLabel { get; set; }

        /// <summary>
        /// Creates the preview label that will appear on monitor placement.
        /// </summary>
        internal abstract void CreatePreviewLabel();

        /// <summary>
        /// Raises the property changed notification for the given property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        internal abstract void NotifyChanged(string propertyName);
        
        /// <summary>
        /// The group to which the monitor belongs.
        /// </summary>
        protected MonitorGroup group;

        /// <summary>
        /// Gets or sets the group to which the monitor belongs.
        /// </summary>
        [Category("Information")]
        [DisplayName("Group")]
        [Description("The group that the monitor belongs to.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        public MonitorGroup Group
        {
            get
            {
                // An unset group reads as MonitorGroup.NullGroup rather than null.
                if (this.group == null)
                {
                    return MonitorGroup.NullGroup;
                }
                return this.group;
            }
            set
            {
                this.group = value;
                NotifyChanged("Group");
                // The entity color depends on the group only under group coloring.
                if (MonitorColorMethod == MonitorColorSystem.Group)
                {
                    SetEntityColor();
                }
                MonitorGroup.NotifyGroupChanged();
                UpdateMonitorGroupManagerWindow();

            }
        }

        /// <summary>
        /// Sets the persistent guid to a new guid value.
        /// </summary>
        internal void SetNewGuid()
        {
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// The purpose of the monitor.
        /// </summary>
        protected MonitorPurpose purpose = MonitorPurpose.DataCollection;

        /// <summary>
        /// Gets or sets the purpose of the monitor.
        /// </summary>
        [Category("Information")]
        [DisplayName("Purpose")]
        [Description("The purpose of the monitor.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public virtual MonitorPurpose Purpose
        {
            get
            {
                return this.purpose;
            }
            set
            {
                this.purpose = value;
                NotifyChanged("Purpose");
                // Only monitors in the project have database rows to check, so status is
                // re-evaluated only for those.
                if (this.InProject)
                {
                    this.EvaluateStatus();
                }
            }
        }

        internal abstract  List<Point3D> GetPickPoints();

        /// <summary>
        /// Sets whether or not the label is visible.
        /// </summary>
        protected bool labelVisible = false;

        /// <summary>
        /// Gets or sets whether the label is showing.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Show Label")]
        [Description("Sets whether the label is shown for the point. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get
            {
                return this.labelVisible;
            }
            set
            {
                labelVisible = value;
                if (AppViewModel.Viewport != null)
                {
                    // The label needs both the label flag and the monitor to be visible. The flag
                    // is kept either way, so it takes effect once the monitor is shown.
                    AppViewModel.Viewport.SetLabelVisibility(MonitorLabel, value && visible);
                }
                NotifyChanged("LabelVisible");
            }
        }

        /// <summary>
        /// Instructions to the Main Window to handle the change in data that this monitor is associated with.
        /// </summary>
        public virtual void HandleChangeToPoint()
        {
            // A project monitor has entities in the viewport, which must be swapped. A monitor
            // outside the project only gets a fresh list.
            if (InProject)
            {
                RefreshEntities();
            }
            else
            {
                Entities = GenerateEntities(EntityColor);
            }
            // A change to the monitor invalidates its stored results. It is marked stale here and,
            // if it is in the project, its rows for all simulations are flagged for regeneration.
            IsUpToDate = false;
            if (InProject && !IsUpToDate)
            {
                SetDataOutOfDate();
            }
        }

        /// <summary>
        /// Whether the monitor is selected in a window.
        /// </summary>
        [Browsable(false)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Whether the monitor point is set to be highlighted.
        /// </summary>
        private bool highlighted = false;

        /// <summary>
        /// Gets or sets whether the monitor point is set to be highlighted.
        /// </summary>
        [Browsable(false)]
        public bool Highlighted
        {
            get
            {
                return highlighted;
            }
            set
            {
                highlighted = value;

                if (Entities != null)
                {
                    Entities.ForEach(e => e.Color = highlighted ? CFDProject.CurrentCFDProject.ProjectSettings.AutoHighlightColor : EntityColor);
                }
                
                NotifyChanged("Highlighted");
                AppViewModel.InvalidateViewport();
            }

        }

        private StickyNoteCollection stickyNotes = new StickyNoteCollection();

        /// <summary>
        /// Gets and sets stick notes associated with the monitor.
        /// </summary>
        [Browsable(false)]
        public StickyNoteCollection StickyNotes
        {
            get
            {
                return stickyNotes;
            }
            set
            {
                stickyNotes = value;
                NotifyChanged("StickyNotes");
            }
        }

        /// <summary>
        /// Gets the command that, when executed, removes the monitor.
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand
        {
            get { return new DelegateCommand(Remove); }
        }

        /// <summary>
        /// Gets the command that, when executed, regenerates the monitor data.
        /// </summary>
        [Browsable(false)]
        public ICommand RegenCommand
        {
            get { return new DelegateCommand(FullDataRegen); }
        }

        /// <summary>
        /// Gets the command that, when executed, moves the view so the monitor is in the center.
        /// </summary>
        [Browsable(false)]
        public ICommand LookAtCommand
        {
            get { return new DelegateCommand(LookAt); }
        }

        /// <summary>
        /// Gets the command that, when executed, toggles the visibility of the label.
        /// </summary>
        [Browsable(false)]
        public ICommand ToggleLabelCommand
        {
            get { return new DelegateCommand(ToggleLabel); }
        }

        /// <summary>
        /// Gets the command that, when executed, assigns the monitor to the given group.
        /// </summary>
        [Browsable(false)]
        public ICommand SetGroupCommand
        {
            get { return new DelegateCommand(SetGroup); }
        }

        /// <summary>
        /// Gets the command that, when executed, removes the monitor from its group.
        /// </summary>
        [Browsable(false)]
        public ICommand ClearGroupCommand
        {
            get { return new DelegateCommand(ClearGroup); }
        }

        /// <summary>
        /// Toggles the visibility of the monitor label.
        /// </summary>
        /// <param name="obj">Reserved for command binding.</param>
        public abstract void ToggleLabel(object obj);

        /// <summary>
        /// Moves the view of the main window to focus on the monitor.
        /// </summary>
        /// <param name="obj">Reserved for command binding.</param>
        public abstract void LookAt(object obj);

        internal virtual void Regen(object param)
        {
            this.EvaluateStatus();
            this.RefreshEntities();
            if (this.PreviewLabel != null)
                this.PreviewLabel.Visible = false;
        }

        internal virtual void EvaluateStatus()
        {
            if (!holdEvaluateStatus)
            {
                Monitor.EvaluateAllStatus(this);
            }
        }

        /// <summary>
        /// Replaces the entities associated with a point.
        /// </summary>
        internal void RefreshEntities(bool invalidate = true)
        {
            // This runs on the UI thread because it changes viewport contents. The old entities
            // are removed without a redraw so the swap invalidates only once, at the final add.
            // Entities are regenerated even when hidden, so showing the monitor later adds current
            // geometry.
            InsightApp.InUIThread(() =>
            {
                RemoveEntities(false);
                Entities = GenerateEntities(EntityColor);
                AddEntities(invalidate);
            });
        }

        /// <summary>
        /// Adds all of the entities to the viewport.
        /// </summary>
        internal void AddEntities(bool invalidate = true)
        {
            // A hidden monitor's entities are not in the viewport, so adding and removing act only
            // while Visible. The Visible setter handles the toggle itself.
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
            }
        }

        /// <summary>
        /// Removes all of the entities from the viewport.
        /// </summary>
        internal void RemoveEntities(bool invalidate = true)
        {
            if (Visible)
            {
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
            }
        }

        internal abstract List<Entity> GenerateEntities(Color color);

        /// <summary>
        /// Raises the change notification for the property and refreshes the property grid.
        /// </summary>
        private void RaiseAndRefreshPropertyGrid(string property)
        {
            NotifyChanged(property);
            AppViewModel.CurrentBase.AssertObject(this);
        }

        /// <summary>
        /// Applies the entity color to all of the entities of the monitor.
        /// </summary>
        internal void SetEntityColor(bool invalidate = true)
        {
            Color c = EntityColor;
            if (Entities != null)
            {
                // byEntity makes Eyeshot draw each entity in its own color instead of its layer's
                // color.
                Entities.ForEach(e => { e.Color = c; e.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;});
                if (invalidate)
                {
                    AppViewModel.InvalidateViewport();
                }
            }
            // This is raised even when there are no entities yet, so bound views still update.
            NotifyChanged("EntityColor");
        }

        private void SetGroup(object obj)
        {
            // A null or non-group argument becomes a null group, which reads back as NullGroup.
            MonitorGroup newGroup = obj as MonitorGroup;
            if (newGroup != Group)
            {
                Group = newGroup;
            }
        }

        private void ClearGroup(object obj)
        {
            SetGroup(null);
        }

        /// <summary>
        /// Action to be executed upon deserialization.
        /// </summary>
        /// <param name="sender"></param>
        public virtual void OnDeserialization(object sender)
        {
            // A monitor restored with an empty ID gets a fresh one, since the ID keys its rows in
            // the monitor database.
            if (this.ID == Guid.Empty)
            {
                this.id = Guid.NewGuid();
            }
            // Label styling is applied on the UI thread as a white fill at alpha 220 of 255.
            InsightApp.InUIThread(() =>
            {
                if (MonitorLabel != null)
                {
                    MonitorLabel.Fill = true;
                    MonitorLabel.FillColor = System.Drawing.Color.FromArgb(220, System.Drawing.Color.White);
                }
            });
            // A null collection after deserialization is replaced with an empty one, so callers
            // need not check for null.
            if (StickyNotes == null)
            {
                this.StickyNotes = new StickyNoteCollection();
            }
        }

        /// <summary>
        /// Removes this monitor with the Remove command.
        /// </summary>
        /// <param name="param">An object passed using the command.</param>
        public virtual void Remove(object param)
        {
            if (InProject)
            {
                // The monitor leaves the project collection and the database first. Saved layouts,
                // viewport entities and the label follow, with a single redraw at the end.
                RemoveFromContainer();
                DeleteFromDb();
                if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
                {
                    // ToList is there to allow List.ForEach. Each saved layout drops this monitor.
                    CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.ToList().ForEach(d => d.Remove(this));
                }
                RemoveEntities(false);
                MonitorGroup.NotifyGroupChanged();
                AppViewModel.Viewport.RemoveLabel(MonitorLabel, false);

                UpdateActiveWindows(this, false);

                AppViewModel.InvalidateViewport();
                Project.Current.NotifyDisplayObjectsChanged();
			}

        }

        /// <summary>
        /// Adds the monitor to its responsive container, that is the MonitorPoints, -Lines, or -Regions CFDProject collections.
        /// </summary>
        internal abstract void AddToContainer();

        /// <summary>
        /// Removes the monitor from its responsive container, that is the MonitorPoints, -Lines, or -Regions CFDProject collections.
        /// </summary>
        internal abstract void RemoveFromContainer();

        internal void FullDataRegen(object param)
        {
            // Status and entities are refreshed first. Then only simulations whose data for this
            // monitor is missing or stale are regenerated.
            Regen(null);
            if (Project.Current != null)
            {
                List<CFDSimulationWrapper> requiringUpdates = Monitor.GetAllRequiringUpdates(this);
                if (CFDProject.CurrentCFDProject.IsSolverFile)
                {
                    // In a solver file, only simulations archived at this project's path are
                    // regenerated.
                    requiringUpdates = requiringUpdates.Where(w => w.ArchivePath == CFDProject.CurrentCFDProject.ProjectPath).ToList();
                }
                CFDSimulationWrapper.UpdateAllPostData(requiringUpdates, null, false);
            }
        }

        /// <summary>
        /// Gets all of the pick points on the monitors in the Monitor Point Manager.
        /// </summary>
        internal static List<Point3D> GetAllPickPoints()
        {
            List<Point3D> points = new List<Point3D>();
            points.AddRange(MonitorPoint.GetAllPickPoints());
            // Hidden lines, regions and surfaces contribute no pick points.
            points.AddRange(CFDProject.CurrentCFDProject.MonitorLines.Where(m => m.Visible).SelectMany(m => m.GetPickPoints()));
            points.AddRange(CFDProject.CurrentCFDProject.MonitorRegions.Where(m => m.Visible).SelectMany(m => m.GetPickPoints()));
            points.AddRange(CFDProject.CurrentCFDProject.MonitorSurfaces.Where(m => m.Visible).SelectMany(m => m.GetPickPoints()));
            return points;
        }

        /// <summary>
        /// Completes the deserialization of the monitor.
        /// </summary>
        internal abstract void CompleteDeserialization();

        protected Monitor() { }

        /// <summary>
        /// Sets the temporary visibility of the monitor.
        /// </summary>
        /// <param name="visibility">True to render visible, false not to.</param>
        internal void SetTemporaryVisibility(bool visibility)
        {
            SetTemporaryVisibility(visibility, visibility);
        }

        /// <summary>
        /// Sets the temporary visibility of the monitor.
        /// </summary>
        /// <param name="visibility">True to render visible, false not to.</param>
        /// <param name="labelVisibility">True to render the label visible.</param>
        internal void SetTemporaryVisibility(bool visibility, bool labelVisibility)
        {
            // Only the first call saves the state, so repeated temporary changes still restore the
            // state from before the first one.
            if (!temporaryVisibilitySet)
            {
                wasVisible = Visible;
                labelWasVisible = LabelVisible;
                temporaryVisibilitySet = true;
            }
            if (visibility != Visible)
            {
                Visible = visibility;
            }
            if (labelVisibility != LabelVisible)
            {
                LabelVisible = labelVisibility;
            }
        }

        /// <summary>
        /// Transitions the point out of temporary visibility state to its previous state.
        /// </summary>
        internal void ReturnFromTemporaryVisibility()
        {
            // This is meant to follow SetTemporaryVisibility. Without that call the saved fields
            // hold false, and both the monitor and its label get hidden.
            if (Visible != wasVisible)
            {
                Visible = wasVisible;
            }
            if (LabelVisible != labelWasVisible)
            {
                LabelVisible = labelWasVisible;
            }
            temporaryVisibilitySet = false;
        }

        /// <summary>
        /// Evaluates the status for all monitors in the project.
        /// </summary>
        internal static void EvaluateAllStatus()
        {
            EvaluateAllStatus(MonitorPoint.AllInProject());
            EvaluateAllStatus(MonitorLine.AllInProject());
            EvaluateAllStatus(MonitorSurface.AllInProject());
            EvaluateAllStatus(MonitorRegion.AllInProject());
        }

        /// <summary>
        /// This is the bulk form of the Visible setter. The field is written directly so monitors
        /// do not each trigger a redraw, entities are added or removed without invalidation, and
        /// the viewport is invalidated once at the end. Group visibility is not rechecked here.
        /// </summary>
        internal static void SetVisibility(List<Monitor> monitors, bool value)
        {
            // Monitors already in the requested state are skipped, so their entities are not added
            // or removed twice.
            List<Monitor> resetting = monitors.Where(m => m.Visible != value).ToList();

            foreach (Monitor m in resetting)
            {
                m.visible = value;
                if (AppViewModel.Viewport != null)
                {
                    AppViewModel.Viewport.AddRemoveEntities(m.Entities, m.Layer, value, false);
                }
                m.NotifyChanged("Visible");
            }

            // Labels follow in a second pass: hidden monitors hide their label, and shown ones
            // restore LabelVisible.
            foreach (Monitor m in resetting)
            {
                if (value == false)
                {
                    if (m.MonitorLabel != null)
                    {
                        m.MonitorLabel.Visible = false;
                    }
                }
                else
                {
                    if (m.MonitorLabel != null)
                    {
                        m.MonitorLabel.Visible = m.LabelVisible;
                    }
                }
            }
                AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Gets a list of all the CFDSimulationWrappers that have been 
        /// invalidated by changes made to the monitor.
        /// </summary>
        internal static List<CFDSimulationWrapper> GetAllRequiringUpdates()
        {
            // Union drops duplicates by default equality, so a simulation that is stale for
            // several monitor kinds appears once.
            return MonitorPoint.GetAllRequiringPointUpdates().Union(MonitorLine.GetAllRequiringLineUpdates())
                .Union(MonitorSurface.GetAllRequiringSurfaceUpdates().Union(MonitorRegion.GetAllRequiringRegionUpdates())).ToList();
        }

        /// <summary>
        /// The field is written directly to skip the property grid refresh and redraw done by the
        /// MonitorColorMethod setter. Entities are recolored without invalidation, and the viewport
        /// is invalidated once. No MonitorColorMethod change notification is raised.
        /// </summary>
        internal static void SetColorMethod(List<Monitor> monitors, MonitorColorSystem method)
        {
            foreach (Monitor m in monitors.Where(m => m.MonitorColorMethod != method).ToList())
            {
                m.monitorColorMethod = method;
                m.SetEntityColor(false);
            }
            AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Monitors already holding the purpose are skipped and not re-evaluated.
        /// </summary>
        internal static void SetAllToPurpose(List<Monitor> monitors, MonitorPurpose purpose)
        {
            List<Monitor> changed = monitors.Where(m => m.Purpose != purpose).ToList();

            foreach (Monitor m in changed)
            {
                // Holding evaluation makes the Purpose setter skip its per-monitor database query.
                // The changed monitors are then evaluated together in one call.
                m.holdEvaluateStatus = true;
                m.Purpose = purpose;
                m.holdEvaluateStatus = false;
            }
            Monitor.EvaluateAllStatus(changed);
        }

        internal static void UpdateActiveWindows(Monitor monitor, bool add)
        {
            UpdateActiveWindows(new List<Monitor>() { monitor }, add);
        }

        internal static void UpdateActiveWindows(List<Monitor> monitors, bool add)
        {
            // The first monitor decides the kind for the whole list, which must be non-empty and
            // hold a single kind. Region monitors are not passed to gas detector optimization
            // windows.
            if (!(monitors[0] is MonitorRegion))
            {
                foreach (GasDetectorOptimization window in Application.Current.Windows.OfType<GasDetectorOptimization>())
                {
                    if (add)
                    {
                        window.PublicSettings.AddToMonitorSets(monitors);
                    }
                    else
                    {
                        window.PublicSettings.RemoveFromMonitorSets(monitors);
                    }
                }
            }
            UpdateMonitorGroupManagerWindow();
        }

        internal static void UpdateMonitorGroupManagerWindow()
        {
            // This runs on the UI thread because it enumerates and updates WPF windows.
            InsightApp.InUIThread(() =>
            {
                foreach (MonitorGroupManager window in Application.Current.Windows.OfType<MonitorGroupManager>())
                {
                    window.SetSelectableMonitors();
                }
            });
        }

        /// <summary>
        /// Removes the given monitors on a background worker and removes 
        /// them from any Set.
        /// </summary>
        internal static void Remove(List<Monitor> monitors)
        {
            // Only monitors still in the project are removed. The notification window opens only
            // when there is something to remove, and the completion handler hides it.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += RemoveWorker_DoWork;
            worker.RunWorkerCompleted += RemoveWorker_RunWorkerCompleted;

            List<Monitor> removed = monitors.Where(m => m.InProject).ToList();

            if (removed.Count > 0)
            {
                worker.RunWorkerAsync(removed);
                InsightApp.Current.NewNotificationWindow("Remove Monitors", "Removing " + removed.Count.ToString() + " monitors from the project...");

                // Open windows are updated right away, without waiting for the worker to finish.
                UpdateActiveWindows(removed, false);
            }
        }

        private static void RemoveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<Monitor> removed = (List<Monitor>)e.Argument;
            // The first element picks which project collection is rebuilt, so the list must hold a
            // single monitor kind. The collection is replaced by a new one rather than edited in
            // place.
            if (removed[0] is MonitorPoint)
            {
                CFDProject.CurrentCFDProject.MonitorPoints = new ObservableCollection<MonitorPoint>(CFDProject.CurrentCFDProject.MonitorPoints.Except(removed.Select(m => (m as MonitorPoint))));
            }
            else if (removed[0] is MonitorLine)
            {
                CFDProject.CurrentCFDProject.MonitorLines = new ObservableCollection<MonitorLine>(CFDProject.CurrentCFDProject.MonitorLines.Except(removed.Select(m => (m as MonitorLine))));
            }
            else if (removed[0] is MonitorRegion)
            {
                CFDProject.CurrentCFDProject.MonitorRegions = new ObservableCollection<MonitorRegion>(CFDProject.CurrentCFDProject.MonitorRegions.Except(removed.Select(m => (m as MonitorRegion))));
            }
            else if (removed[0] is MonitorSurface)
            {
                CFDProject.CurrentCFDProject.MonitorSurfaces = new ObservableCollection<MonitorSurface>(CFDProject.CurrentCFDProject.MonitorSurfaces.Except(removed.Select(m => (m as MonitorSurface))));
            }
            DeleteFromDb(removed.ToList());
            if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
            {
                foreach (Monitor monitor in removed)
                {
                    CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.ToList().ForEach(d => d.Remove(monitor));
                }
            }

            List<Entity> entities = new List<Entity>();
            // Only visible monitors have entities in the viewport.
            removed.Where(m => m.visible).ToList().ForEach(m => entities.AddRange(m.Entities));
            AppViewModel.Viewport.AddRemoveEntities(entities, false, false);
            MonitorGroup.NotifyGroupChanged();
            AppViewModel.Viewport.RemoveLabels(removed.Select(m => m.MonitorLabel).ToList<Label>(), false);
        }

        /// <summary>
        /// When started from a thread with a synchronization context, BackgroundWorker raises
        /// RunWorkerCompleted back on that thread. The final redraw and notification therefore run
        /// there.
        /// </summary>
        private static void RemoveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AppViewModel.InvalidateViewport();
            Project.Current.NotifyDisplayObjectsChanged();
            InsightApp.Current.NotificationWindow.HideWindow("Monitors removed successfully");
        }

        #region Database methods

        /// <summary>
        /// Sets the monitor to be out of date in the database given the monitor and each simulation it needs updated for.
        /// </summary>
        internal void SetDataOutOfDate()
        {
            try
            {
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                {
                    conn.Open();

                    // All of this monitor's rows are marked stale, whatever the simulation. If the
                    // monitor has no row, GetMonitorDbID gives -1 and nothing is updated.
                    SQLiteCommand command = new SQLiteCommand("UPDATE " + GetMonitorDataTableName(this) + " SET isuptodate = 0 WHERE monitor = " + GetMonitorDbID(), conn);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex, "SQL Error");
            }
        }

        /// <summary>
        /// Sets the given monitors to be out of date in the database given the monitor and each simulation it needs updated for.
        /// </summary>
        /// <param name="monitors">The monitors to set out of date.</param>
        internal static void SetDataOutOfDate(List<Monitor> monitors)
        {
            if (monitors.Count > 0)
            {
                try
                {
                    // GetMonitorDbIDs also inserts any monitor that has no row yet, so each
                    // monitor has an id to mark. The data table comes from the first monitor, so
                    // all must be of one kind.
                    List<int> ids = GetMonitorDbIDs(monitors);
                    using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                    {
                        conn.Open();

                        SQLiteCommand command = new SQLiteCommand("UPDATE " + GetMonitorDataTableName(monitors[0]) + " SET isuptodate = 0 WHERE monitor IN (" + string.Join(",", ids) + ")", conn);

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    InsightApp.IssueError(ex, "SQL Error");
                }
            }
        }

        /// <summary>
        /// Sets the given monitors to be out of date in the database given the monitor and each simulation it needs updated for.
        /// </summary>
        /// <param name="monitors">The monitors to set out of date.</param>
        internal static void SetDataOutOfDate(List<Monitor> monitors, List<CFDSimulationWrapper> wrappers)
        {
            if (monitors.Count > 0)
            {
                try
                {
                    // Only rows for the given simulations are marked. An empty wrapper list yields
                    // IN(), which SQLite treats as matching nothing.
                    List<int> sids = CFDSimulationWrapper.GetMonitorDbIDs(wrappers);
                    List<int> ids = GetMonitorDbIDs(monitors);
                    using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                    {
                        conn.Open();

                        SQLiteCommand command = new SQLiteCommand("UPDATE " + GetMonitorDataTableName(monitors[0]) + " SET isuptodate = 0 WHERE monitor IN (" + string.Join(",", ids) + ") AND simulation IN(" + string.Join(", ", sids) + ")", conn);

                        command.ExecuteNonQuery();
                    }

                }
                catch (Exception ex)
                {
                    InsightApp.IssueError(ex, "SQL Error");
                }
            }
        }

        internal int GetMonitorDbID()
        {
            // -1 means no row was found, or the query failed and the error was reported. If the
            // stored value cannot be parsed, TryParse sets id to 0.
            int id = -1;
            try
            {
                using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                {
                    conn.Open();

                    // ID is concatenated in its default string form, which is the same form
                    // AddToDb writes, so the text comparison matches.
                    SQLiteCommand command = new SQLiteCommand("SELECT id FROM " + GetMonitorTableName(this) + " WHERE guid = '" + ID + "'", conn);
                    object result = command.ExecuteScalar();
                    if (result != null)
                    {
                        int.TryParse(result.ToString(), out id);
                    }
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex, "SQL Error");
            }
            return id;
        }

        /// <summary>
        /// Deletes the monitor from the database.
        /// </summary>
        internal void DeleteFromDb()
        {
            DeleteFromDb(new List<Monitor>() { this });
        }

        /// <summary>
        /// Deletes the given monitor from the database given the monitor.
        /// </summary>
        /// <param name="monitors">The monitors to delete.</param>
        internal static void DeleteFromDb(List<Monitor> monitors)
        {
            if (monitors.Count > 0)
            {

                try
                {
                    using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                    {
                        conn.Open();

                        // Rows are matched by guid, so a monitor never added to the database
                        // simply matches nothing.
                        SQLiteCommand command = new SQLiteCommand("DELETE FROM " + GetMonitorTableName(monitors[0]) + " WHERE guid IN ('" +
                            string.Join("','", monitors.Select(p => p.ID.ToString())) + "')", conn);
                        command.ExecuteNonQuery();

                        // VACUUM rewrites the whole database file to reclaim freed pages, so it
                        // runs only after batch deletions and not for every single removal.
                        if (monitors.Count > 1)
                        {
                            command.CommandText = "VACUUM";
                            command.ExecuteNonQuery();
                        }
                    }

                }
                catch (Exception ex)
                {
                    InsightApp.IssueError(ex, "SQL Error");
                }

            }
        }

        /// <summary>
        /// Removes the monitor from the database.
        /// </summary>
        internal void RemoveFromDb()
        {
            RemoveFromDb(new List<Monitor>() { this });
        }

        /// <summary>
        /// Removes the given monitor from the database given the monitor.
        /// </summary>
        /// <param name="monitors">The monitors to remove.</param>
        internal static void RemoveFromDb(List<Monitor> monitors)
        {
            if (monitors.Count > 0)
            {
                try
                {
                    using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(true))
                    {
                        conn.Open();

                        SQLiteCommand command = new SQLiteCommand("DELETE FROM " + GetMonitorDataTableName(monitors[0]) + " WHERE monitor IN (" + string.Join(",", GetMonitorDbIDs(monitors)) + ")", conn);
                        command.ExecuteNonQuery();
                    }

                }
                catch (Exception ex)
                {
                    InsightApp.IssueError(ex, "SQL Error");
                }
            }
        }

        /// <summary>
        /// Adds the monitor to the monitors table in the database if it does not exist.
        /// </summary>
        internal void AddToDb()
        {
            AddToDb(new List<Monitor>() { this });
        }

        /// <summary>
        /// Adds the given monitors to the monitors table in the database if it does not exist.
        /// </summary>
        /// <param name="monitors">The monitors to add.</param>
        internal static void AddToDb<T>(List<T> monitors, CFDProject project = null) where T : Monitor
        {
            if (project == null)
            {
                project = CFDProject.CurrentCFDProject;
            }

            if (monitors.Count > 0)
            {
                try
                {
                    using (SQLiteConnection conn = project.GetMonitorDbConnection(false))
                    {
                        conn.Open();

                        StringBuilder query = new StringBuilder();
                        // INSERT OR IGNORE skips any row that violates a table constraint instead
                        // of failing the statement. An existing row therefore keeps its id and its
                        // stored name.
                        query.Append("INSERT OR IGNORE INTO " + GetMonitorTableName(monitors[0]) + " (guid, name) VALUES ");

                        // Single quotes in names are doubled for the SQL literal, so Tank 'A' is
                        // written as Tank ''A''. A null name is stored as an empty string. Each
                        // tuple ends with a comma, and the last one is trimmed below.
                        monitors.ForEach(m => query.Append("('" + m.ID + "','" + (m.Name ?? string.Empty).Replace("'", "''") + "'),"));
                        query.Remove(query.Length - 1, 1);
                        query.Append(";");

                        using (SQLiteCommand command = new SQLiteCommand(query.ToString(), conn))
                        {
                            // A write is recorded only when at least one new row was inserted.
                            if (command.ExecuteNonQuery() > 0)
                            {
                                CFDProject.CurrentCFDProject.RecordLocalDbWriteOperation();
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    InsightApp.IssueError(ex, "SQL Error");
                }
            }
        }

        /// <summary>
        /// Evaluates whether the monitor data is up to date for all simulations in the project. 
        /// </summary>
        /// <param name="monitor">The monitor to evaluate status for.</param>
        /// <returns>True if data is complete, false if not.</returns>
        internal static bool EvaluateAllStatus(Monitor monitor)
        {
            return EvaluateAllStatus(new List<Monitor>() { monitor });
        }

        /// <summary>
        /// Evaluates whether the monitor data is up to date for all simulations in the project. 
        /// </summary>
        /// <param name="monitors">The monitors to evaluate status for.</param>
        /// <returns>True if data is complete, false if not.</returns>
        internal static bool EvaluateAllStatus(List<Monitor> monitors)
        {
            // This checks against every completed simulation in the project, so allNormal can hold
            // and monitors can be marked up to date.
            return EvaluateAllStatus(monitors, CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList());
        }

        /// <summary>
        /// Evaluates whether the monitor data is up to date for the given simulations and monitors. 
        /// </summary>
        /// <param name="monitors">The monitors to evaluate status for.</param>
        /// <param name="wrappers">The wrappers to evaluate status for.</param>
        /// <returns>True if data is complete, false if not.</returns>
        internal static bool EvaluateAllStatus(List<Monitor> monitors, List<CFDSimulationWrapper> wrappers)
        {
            List<CFDSimulationWrapper> valid = wrappers.Where(w => !w.IsCrashed && w.IsComplete).ToList();

            // check if there are any simulations corrupted.
            bool allNormal = CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList().Where(w => !w.IsCrashed).Except(valid).Count() == 0;

            // Only data collection monitors are checked against the database. The first one
            // decides the data table and the monitor kind, so the list must hold a single kind.
            List<Monitor> dataMonitors = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();

            List<int> idsToMove = new List<int>();
            if (dataMonitors.Count > 0)
            {
                // Surface monitors only count fire simulations, so no other simulation can make
                // them out of date.
                if (dataMonitors[0] is MonitorSurface)
                {
                    valid = valid.Where(w => w is FireSimulation).ToList();
                }

                if (valid.Count > 0)
                {
                    List<int> sids = CFDSimulationWrapper.GetMonitorDbIDs(valid);

                    // mmap maps a database id to the monitor's index in dataMonitors. ids lists
                    // the ids in the same order as dataMonitors.
                    var map = GetMap(dataMonitors);
                    Dictionary<int, int> mmap = map.Item1;
                    List<int> ids = map.Item2;

                    int vcount = valid.Count;
                    // This is the expected number of transient rows per monitor across all valid
                    // simulations. Two transient simulations with 10 and 5 saved times give 15
                    // distinct (simulation, time) rows. Transient simulations without saved times
                    // add 0 and are covered by the steady check alone.
                    int savedTimes = valid.Where(w => w.Simulation.IsTransient && w.Simulation.HasSavedTimeData).Sum(w => w.Simulation.SavedTimeData.Count);

                    List<int> validIds = new List<int>(dataMonitors.Count);

                    try
                    {
                        using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                        {
                            conn.Open();

                            string simConditions = "simulation IN(" + string.Join(",", sids) + ")";
                            string monConditions = "monitor IN(" + string.Join(", ", ids) + ")";
                            string uptodate = "isuptodate = 1";
                            string steady = "transient = 0";
                            string transient = "transient = 1";

                            // A monitor passes the steady check only with up-to-date steady rows
                            // for every valid simulation. With vcount = 3 it needs three distinct
                            // (monitor, simulation) pairs. Transient simulations count here too,
                            // so they must also have steady rows.
                            SQLiteCommand command = new SQLiteCommand(
                                "SELECT monitor FROM(SELECT DISTINCT monitor, simulation FROM " + GetMonitorDataTableName(dataMonitors[0]) + " WHERE " +
                                Utilities.ChainSQLConditions(uptodate, steady, monConditions, simConditions) + ") GROUP BY monitor HAVING COUNT(*) = " + vcount, conn);
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.HasRows && reader.Read())
                                {
                                    validIds.Add(reader.GetInt32(0));
                                }
                            }

                            // A monitor must pass both the steady count and the transient count.
                            if (savedTimes > 0)
                            {
                                List<int> transientValid = new List<int>(dataMonitors.Count);

                                command.CommandText = "SELECT monitor FROM(SELECT DISTINCT monitor, simulation, time FROM " + GetMonitorDataTableName(dataMonitors[0]) +
                                " WHERE " + Utilities.ChainSQLConditions(uptodate, transient, monConditions, simConditions) + ") GROUP BY monitor HAVING COUNT(*) = " + savedTimes;
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.HasRows && reader.Read())
                                    {
                                        transientValid.Add(reader.GetInt32(0));
                                    }
                                }

                                validIds = validIds.Intersect(transientValid).ToList();
                            }

                            if (dataMonitors[0] is MonitorRegion)
                            {
                                // Custom gas cloud columns are checked only for region monitors,
                                // and only when an inflow simulation is among the wrappers.
                                if (wrappers.Any(w => w is InflowSimulation) && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0)
                                {
                                    // The columns must exist before the query below names them.
                                    CustomGasCloud.AddColumnsIfNotExistInDb();
                                    List<int> customValid = new List<int>(dataMonitors.Count);

                                    // SUM over a CASE with no ELSE stays NULL when no row met the
                                    // condition. HAVING ... IS NULL therefore keeps monitors none
                                    // of whose rows has any custom cloud column still NULL. The
                                    // query covers the whole table, not only the given monitors
                                    // and simulations; the intersection below narrows it.
                                    command.CommandText = "SELECT monitor FROM MonitorRegionData GROUP BY monitor HAVING SUM(CASE WHEN " +
                                        string.Join(" OR ", CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName() + " IS NULL").ToList()) +
                                        " THEN 1 END) IS NULL";

                                    using (SQLiteDataReader reader = command.ExecuteReader())
                                    {
                                        while (reader.HasRows && reader.Read())
                                        {
                                            customValid.Add(reader.GetInt32(0));
                                        }
                                    }
                                    validIds = validIds.Intersect(customValid).ToList();
                                }
                            }
                        }


                        // allNormal is false when some uncrashed completed simulation of the
                        // project is not among the valid ones, for example when only a subset of
                        // wrappers was passed. In that case monitors can be marked out of date
                        // here but never up to date.
                        if (allNormal)
                        {
                            validIds.ForEach(id => dataMonitors[mmap[id]].IsUpToDate = true);
                        }

                        // Monitors that failed any check are marked out of date whatever allNormal
                        // is. The method returns true only when none failed.
                        idsToMove = ids.Except(validIds).ToList();
                        idsToMove.ForEach(id => dataMonitors[mmap[id]].IsUpToDate = false);

                    }
                    catch (Exception ex)
                    {
                        InsightApp.IssueError(ex, "SQL Error");
                    }
                }
                else if (allNormal)
                {
                    // With no valid simulations there is nothing to query. Data monitors are then
                    // up to date only if allNormal holds, and the method returns true.
                    dataMonitors.ForEach(m => m.IsUpToDate = true);
                }
            }
            // Monitors not collecting data have nothing to regenerate and are marked up to date
            // here.
            monitors.Where(m => m.Purpose != MonitorPurpose.DataCollection).ToList().ForEach(m => m.IsUpToDate = true);
            return idsToMove.Count() == 0;
        }

        /// <summary>
        /// Gets all of the simulations requiring updates for the given monitor.
        /// </summary>
        /// <param name="monitor">The monitor to create the query from.</param>
        /// <returns></returns>
        internal static List<CFDSimulationWrapper> GetAllRequiringUpdates(Monitor monitor)
        {
            return GetAllRequiringUpdates(new List<Monitor>() { monitor });
        }

        /// <summary>
        /// Gets all of the simulations requiring updates for the given monitors.
        /// </summary>
        /// <param name="monitors">The monitors to create the query from.</param>
        /// <returns></returns>
        internal static List<CFDSimulationWrapper> GetAllRequiringUpdates(List<Monitor> monitors)
        {
            // Crashed simulations and those not accessible to the project are never returned as
            // needing updates.
            List<CFDSimulationWrapper> allCompleted = CFDProject.CurrentCFDProject.AllCompletedSimulations.Where(w => !w.IsCrashed && w.AccessibleToProject).ToList();

            List<CFDSimulationWrapper> returned = new List<CFDSimulationWrapper>();

            List<Monitor> dataMonitors = monitors.Where(m => m.Purpose == MonitorPurpose.DataCollection).ToList();
            if (dataMonitors.Count > 0)
            {
                if (dataMonitors[0] is MonitorSurface)
                {
                    allCompleted = allCompleted.Where(w => w is FireSimulation).ToList();
                }

                if (allCompleted.Count > 0)
                {
                    // wmap maps a simulation's database id to its index in allCompleted. sids is
                    // also read by index alongside allCompleted below, so it must list the ids in
                    // that order.
                    var map = CFDSimulationWrapper.GetMap(allCompleted);
                    Dictionary<int, int> wmap = map.Item1;
                    List<int> sids = map.Item2;

                    List<int> ids = GetMap(dataMonitors).Item2;
                    string monConditions = "monitor IN(" + string.Join(",", ids) + ")";
                    string uptodate = "isuptodate = 1";
                    string steady = "transient = 0";
                    string transient = "transient = 1";
                    string simConditions = "simulation IN(" + string.Join(",", sids) + ")";

                    List<int> validIds = new List<int>(allCompleted.Count);

                    // No exception is caught in this method, so SQL errors reach the caller.
                    using (SQLiteConnection conn = CFDProject.CurrentCFDProject.GetMonitorDbConnection(false))
                    {
                        conn.Open();

                        SQLiteCommand command = new SQLiteCommand(conn);
                        // A simulation passes the steady check only with up-to-date steady rows
                        // for every data monitor. With 4 monitors it needs 4 distinct (monitor,
                        // simulation) pairs.
                        command.CommandText = "SELECT simulation FROM(SELECT DISTINCT monitor, simulation FROM " + GetMonitorDataTableName(dataMonitors[0]) + " WHERE " +
                            Utilities.ChainSQLConditions(uptodate, steady, monConditions, simConditions) + ") GROUP BY simulation HAVING COUNT(*) = " +
                            dataMonitors.Count;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.HasRows && reader.Read())
                            {
                                validIds.Add(reader.GetInt32(0));
                            }
                        }

                        if (allCompleted.Any(w => w.Simulation.IsTransient))
                        {
                            // This counts distinct (monitor, time) rows per simulation. A
                            // transient simulation with saved times passes only when every time is
                            // present for every monitor: 20 saved times and 4 monitors need 80
                            // rows. One without saved times passes on any transient row.
                            command.CommandText = "SELECT simulation, COUNT(*) FROM(SELECT DISTINCT monitor, simulation, time FROM " + GetMonitorDataTableName(dataMonitors[0]) +
                                " WHERE " + Utilities.ChainSQLConditions(uptodate, transient, monConditions, simConditions) + ") GROUP BY simulation";

                            List<int> transientValid = new List<int>(allCompleted.Count);
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.HasRows && reader.Read())
                                {
                                    int id = reader.GetInt32(0);
                                    CFDSimulationWrapper wrapper = allCompleted[wmap[id]];
                                    if (!wrapper.Simulation.HasSavedTimeData || reader.GetInt32(1) == wrapper.Simulation.SavedTimeData.Count * dataMonitors.Count)
                                    {
                                        transientValid.Add(id);
                                    }
                                }
                            }

                            //steady sims and sims with no saved time points all should get steady output.
                            for (int i = 0; i < allCompleted.Count; i++)
                            {
                                // Steady simulations and those without saved times have no
                                // transient requirement, so they are added here to survive the
                                // intersection. A transient simulation with saved times but no
                                // transient rows is absent from transientValid and is returned as
                                // needing an update.
                                if (allCompleted[i].Simulation.IsSteady || !allCompleted[i].Simulation.HasSavedTimeData)
                                {
                                    transientValid.Add(sids[i]);
                                }
                            }

                            validIds = validIds.Intersect(transientValid).ToList();
                        }

                        // Unlike EvaluateAllStatus, this check runs for region monitors whenever
                        // custom gas clouds exist, whether or not an inflow simulation is present.
                        // The query spans the whole table, and the intersection narrows it.
                        if (dataMonitors[0] is MonitorRegion && CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0)
                        {
                            CustomGasCloud.AddColumnsIfNotExistInDb();
                            List<int> customValid = new List<int>(allCompleted.Count);

                            command.CommandText = "SELECT simulation FROM MonitorRegionData GROUP BY simulation HAVING SUM(CASE WHEN " +
                                string.Join(" OR ", CFDProject.CurrentCFDProject.CustomGasClouds.Select(c => c.DbColumnName() + " IS NULL").ToList()) +
                                " THEN 1 END) IS NULL";

                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.HasRows && reader.Read())
                                {
                                    customValid.Add(reader.GetInt32(0));
                                }
                            }
                            validIds = validIds.Intersect(customValid).ToList();
                        }

                        // Every simulation failing any check is returned, in sids order.
                        returned = sids.Except(validIds).Select(i => allCompleted[wmap[i]]).ToList();
                    }
                }
            }

            return returned;
        }

        internal static string GetMonitorTableName<T>(T monitor)
        {
            if (monitor is MonitorPoint)
            {
                return "MonitorPoints";
            }
            else if (monitor is MonitorLine)
            {
                return "MonitorLines";
            }
            else if (monitor is MonitorRegion)
            {
                return "MonitorRegions";
            }
            else if (monitor is MonitorSurface)
            {
                return "MonitorSurfaces";
            }
            else
            {
                return null;
            }
        }

        internal static string GetMonitorDataTableName<T>(T monitor)
        {
            if (monitor is MonitorPoint)
            {
                return "MonitorPointData";
            }
            else if (monitor is MonitorLine)
            {
                return "MonitorLineData";
            }
            else if (monitor is MonitorRegion)
            {
                return "MonitorRegionData";
            }
            else if (monitor is MonitorSurface)
            {
                return "MonitorSurfaceData";
            }
            else
            {
                return null;
            }
        }

        internal static List<int> GetMonitorDbIDs<T>(List<T> monitors, CFDProject project = null, bool sorted = true) where T : Monitor
        {
            // The table is chosen from the first monitor, so the list must be non-empty and hold a
            // single kind.
            return GetMonitorDbIDs(monitors, GetMonitorTableName(monitors[0]), project, sorted);
        }

        internal static List<int> GetMonitorDbIDs<T>(List<T> monitors, string tableName, CFDProject project = null, bool sorted = true) where T : Monitor
        {
            if (project == null)
            {
                project = CFDProject.CurrentCFDProject;
            }

            List<Guid> guids = monitors.Select(m => m.ID).ToList();
            // Inserting first means every monitor has a row to look up, unless the insert fails.
            AddToDb(monitors, project);
            
            List<int> ids = new List<int>(guids.Count);

            List<string> guidStrings = guids.Select(id => id.ToString()).ToList();

            try
            {
                using (SQLiteConnection conn = project.GetMonitorDbConnection(false))
                {
                    conn.Open();

                    SQLiteCommand command = new SQLiteCommand("SELECT id, guid FROM " + tableName + " WHERE guid IN ('" + string.Join("', '", guidStrings) + "');", conn);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // When sorted, there is exactly one id per input monitor, in input order,
                        // with -1 where no row was found; GetMap relies on this by position. When
                        // unsorted, the ids come in reader order and missing ones are left out.
                        if (sorted)
                        {
                            Dictionary<string, int> dict = new Dictionary<string, int>(guids.Count);

                            while (reader.HasRows && reader.Read())
                            {
                                dict.Add(reader.GetString(1), reader.GetInt32(0));
                            }
                            foreach (string guid in guidStrings)
                            {
                                ids.Add(dict.ContainsKey(guid) ? dict[guid] : -1);
                            }
                        }
                        else
                        {
                            while (reader.HasRows && reader.Read())
                            {
                                ids.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error the list may hold fewer ids than there are monitors.
                InsightApp.IssueError(ex, "SQL Error");
            }
            return ids;
        }

        /// <summary>
        /// Item1 maps a database id to the monitor's position in the list. Item2 holds the ids in
        /// list order.
        /// </summary>
        internal static ValueTuple<Dictionary<int, int>, List<int>> GetMap<T>(List<T> monitors) where T : Monitor
        {
            List<int> sids = GetMonitorDbIDs(monitors);
            Dictionary<int, int> mmap = new Dictionary<int, int>(monitors.Count);

            for (int i = 0; i < monitors.Count; i++)
            {
                // Add throws if two monitors resolve to the same id, for example the same monitor
                // listed twice, or two monitors that both got -1.
                mmap.Add(sids[i], i);
            }

            return new ValueTuple<Dictionary<int, int>, List<int>>(mmap, sids);
        }
        #endregion
    }
}
