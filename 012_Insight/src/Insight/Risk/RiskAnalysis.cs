/*
 * Holds one risk data set: an octree of one post variable's values, sampled over a bounding domain
 * from several CFD simulations, plus the ID lists that say which simulations belong to it. Three
 * lists drive everything: AllSimulationIDs is what should be included, IncludedSimulationIDs is
 * what has been accepted, and OctreeSimulationIDs is what has values in the octree, in value-index
 * order. The octree lives in memory (awake), in a local serialized file written by Sleep, or in an
 * ID-named folder of the project zip written by Archive. Wake and RetrieveArchive load it back.
 * Edits clear ArchivedDataCurrent, and EvaluateStatus compares the lists to set IsUpToDate, which
 * cascades to dependent contours and isosurfaces.
 */
#region

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.Risk.PostProcessing;
using Insight.UserInterface.Custom_Editors;
using Insight.UserInterface.RiskAnalysis;
using Insight.ViewModels;
using MoreLinq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace Insight.Risk
{
    /// <summary>
    /// Persisted through ISerializable, so the SerializationInfo constructor and GetObjectData
    /// decide by key what is stored. A new field is saved only if both are changed.
    /// </summary>
    [Serializable, DisplayName("Risk Dataset")]
    public class RiskAnalysis : INotifyPropertyChanged, ISerializable, IUpToDate
    {
        #region Public Events

        /// <summary>
        /// Raised at the end of Wake_WorkComplete whether or not the octree was loaded, so handlers
        /// should check IsAwake.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler WakeComplete;

        /// <summary>
        /// Raised by Sleep after the octree has been written to the local file and released from
        /// memory.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SleepComplete;

        /// <summary>
        /// Raised from Archive_WorkComplete after the archive worker finishes, including when it
        /// failed and an error was shown.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ArchiveComplete;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Fields

        /// <summary>
        /// Guards the regeneration of OctreeEntities in GenerateOctreeEntities.
        /// </summary>
        private object octreeEntityLock = new object();
        /// <summary>
        /// True when the project zip already holds this analysis's current octree. Archive can then
        /// skip rewriting it, and Archive_DoWork or Copy_DoWork only free memory. Every change to
        /// the octree or its ID lists clears it, and Archive sets it again.
        /// </summary>
        internal bool ArchivedDataCurrent = true;
        /// <summary>
        /// Identity of the data set: it names the folder that Archive writes in the project zip and
        /// prefixes LocalFileName. Copy_DoWork gives a clone a new one, so the clone's archive
        /// folder differs.
        /// </summary>
        internal Guid ID = Guid.NewGuid();

        #endregion Fields

        #region Constructors

        public RiskAnalysis()
        {
            // When no name is held yet, one is built from the project's current count. For
            // example, with two analyses already in the project the name becomes "Risk Data 03".
            // Labels are built after naming because InstantiateLabels reads Name and Domain.
            Name = name == null ? "Risk Data " + (CFDProject.CurrentCFDProject.RiskAnalyses.Count + 1).ToString("00") : name;
            InstantiateLabels();
        }

        public RiskAnalysis(List<CFDSimulationWrapper> simulations) : this()
        {
            // Records the given simulations as the All list only; nothing is loaded until
            // AddSimulationData or Update runs. The auto-include flags keep their field defaults.
            AllSimulationIDs = simulations.Select(s => s.ID).ToList();
        }

        #endregion Constructors

        #region Properties

        [Category("Information"), Description("The name of the risk data set.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public string Name
        {
            get { return name; }
            set
            {
                // Renaming also retitles the region label in the viewport when that label exists.
                name = value;
                NotifyChanged("Name");
                if (RegionLabel != null)
                {
                    RegionLabel.Text = Name;
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        /// <summary>
        /// IDs the analysis should contain. With all auto-include flags off this is a hand-kept
        /// list; otherwise SetAllSimulationList rebuilds it as the union of the project's
        /// simulations of the selected kinds.
        /// </summary>
        internal List<Guid> AllSimulationIDs { get; set; }

        /// <summary>
        /// IDs whose values are stored in the octree. The position of an ID here is the index
        /// passed to RiskOctree.RemoveSimulationValues and used by MergeData, so an entry may only
        /// leave together with the matching octree values.
        /// </summary>
        internal List<Guid> OctreeSimulationIDs { get; set; }

        /// <summary>
        /// Zero while the list is still null, for example before the first load. Wake uses it as
        /// the octree capacity.
        /// </summary>
        internal int NumSimulationsInOctree
        {
            get
            {
                if (OctreeSimulationIDs == null)
                    return 0;

                return OctreeSimulationIDs.Count;
            }
        }

        /// <summary>
        /// IDs accepted into the data set by AddSimulationData or MergeData. AddSimulationData
        /// skips crashed simulations, which EvaluateStatus allows for by counting them separately.
        /// </summary>
        internal List<Guid> IncludedSimulationIDs { get; set; }

        /// <summary>
        /// The cached wrapper lists behind these properties are refreshed only by
        /// GetSimulationsFromIDs. After editing an ID list, call it before reading them.
        /// </summary>
        [Category("Information"), DisplayName("Included Simulations")]
        [Description("The simulations currently included in the data set.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        public List<CFDSimulationWrapper> IncludedSimulations => includedSimulations;
        [Category("Information"), DisplayName("Octree Simulations")]
        [Description("The simulations that are actually in the octree.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [Browsable(false)]
        public List<CFDSimulationWrapper> OctreeSimulations => octreeSimulations;

        [Category("Information"), DisplayName("All Simulations")]
        [Description("All the simulations to be included in the data set.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        [Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
        [Browsable(false)]
        public List<CFDSimulationWrapper> AllSimulations => allSimulations;
        internal RiskOctree Octree { get; set; }

        internal RiskOctreeSettings OctreeSettings { get; set; }

        [Category("Information"), DisplayName("Node Count")]
        [Description("The number of nodes in the risk octree.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        [ReadOnly(true)]
        public int NumNodes
        {
            get { return numNodes; }
            set
            {
                numNodes = value;
                NotifyChanged("NumNodes");
            }
        }

        [Category("Information"), Description("The bounding box showing the domain of the analysis."), Editor(typeof(BoundingBoxEditor), typeof(BoundingBoxEditor))]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        [ReadOnly(true)]
        public BoundingBox Domain
        {
            get { return domain; }
            set
            {
                domain = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Domain");
            }
        }

        [Category("Information"), Description("The variable considered by the risk analysis.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        [ReadOnly(true)]
        public CFD.PostVariable Variable
        {
            get { return variable; }
            set
            {
                variable = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Variable");
            }
        }

        /// <summary>
        /// True when no auto-include flag is set, which means AllSimulationIDs is a hand-kept list
        /// that SetAllSimulationList leaves alone.
        /// </summary>
        internal bool SetSimulationList => !IncludeVentilationSimulations && !IncludeDispersionSimulations && !IncludeFireSimulations;

        [Category("Information"), Description("Auto-add fire simulations to this analysis."), DisplayName("Add New Fire Simulations")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(8)]
        [ReadOnly(true)]
        public bool IncludeFireSimulations
        {
            get { return includeFireSimulations; }
            set
            {
                includeFireSimulations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IncludeFireSimulations");
                // Changing any auto-include flag rebuilds AllSimulationIDs at once and
                // re-evaluates IsUpToDate through SetAllSimulationList.
                SetAllSimulationList();
            }
        }

        [Category("Information"), Description("Auto-add dispersion simulations to this analysis."), DisplayName("Add New Dispersion Simulations")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(7)]
        [ReadOnly(true)]
        public bool IncludeDispersionSimulations
        {
            get { return includeDispersionSimulations; }
            set
            {
                includeDispersionSimulations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IncludeDispersionSimulations");
                SetAllSimulationList();
            }
        }

        [Category("Information"), Description("Auto-add ventilation simulations to this analysis."), DisplayName("Add New Ventilation Simulations")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(8)]
        [ReadOnly(true)]
        public bool IncludeVentilationSimulations
        {
            get { return includeVentilationSimulations; }
            set
            {
                includeVentilationSimulations = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IncludeVentilationSimulations");
                SetAllSimulationList();
            }
        }

        [Browsable(false)]
        public bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                isUpToDate = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
                // Marking the data stale cascades to every contour and isosurface built from this
                // analysis. Setting it true leaves them untouched.
                if (!IsUpToDate)
                {
                    CFDProject.CurrentCFDProject.RiskContours.Where(c => c.Analysis == this).ToList().ForEach(c => c.IsUpToDate = false);
                    CFDProject.CurrentCFDProject.RiskIsosurfaces.Where(c => c.Analysis == this).ToList().ForEach(c => c.IsUpToDate = false);
                }
            }
        }

        [Browsable(false)]
        public string IncompleteWarning => GetWarningString();

        /// <summary>
        /// True when at least one complete simulation waits to be added or at least one octree
        /// entry must be removed.
        /// </summary>
        internal bool CanUpdate => SimulationsToAdd().Count + SimulationsToRemove().Count > 0;

        [Browsable(false)]
        public bool HasData => Octree != null || SerializedOctreeExists() || ArchivedDataCurrent;

        [Browsable(false)]
        internal bool CanRunGasDetectorOptimization => (Variable is VolumeFractionPostVariable) || Variable is FlammableGasPostVariable;

        [Browsable(false)]
        internal List<Entity> Entities { get; set; }

        [Browsable(false)]
        internal List<Entity> OctreeEntities
        {
            get { return octreeEntities; }
            set { octreeEntities = value; }
        }

        [Category("Mesh"), DisplayName("Mesh Color"), Description("The color of the mesh in the main window.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public Color OctreeColor
        {
            get { return octreeColor; }
            set
            {
                octreeColor = value;
                NotifyChanged("OctreeColor");
                if (OctreeEntities != null)
                {
                    OctreeEntities.ForEach(e => e.Color = octreeColor);
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Mesh"), DisplayName("Mesh Visible"), Description("The visibility of the mesh in the main window.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public bool OctreeVisible
        {
            get { return octreeVisible; }
            set
            {
                octreeVisible = value;
                NotifyChanged("OctreeVisible");

                // Showing the mesh takes the first route that applies. Cached entities are reused
                // if present. If the octree is not loaded and the archive is current, the octree
                // is woken in the background and Wake_DoWork then builds the mesh. If the octree
                // is loaded, entities are rebuilt from it. If no route applies, nothing is drawn.
                if (octreeVisible)
                {
                    if (OctreeEntities != null)
                        AddOctreeEntities();
                    else if (!IsAwake)
                    {
                        if (ArchivedDataCurrent)
                            Wake(silent: false, asBackgroundTask: true);
                    }
                    else
                    {
                        if (Octree != null)
                            RefreshOctreeEntities();
                    }
                }
                else
                    RemoveOctreeEntities();
            }
        }

        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; set; }

        [Category("Appearance"), Description("The visibility of the analysis in the main window.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // Does no work when the analysis is already hidden and is set hidden again.
                // Otherwise the domain entities follow the new value, and the region label is
                // shown only if LabelVisible is also set.
                if (visible || value)
                {
                    visible = value;
                    if (AppViewModel.Viewport != null)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);

                    if (!visible)
                    {
                        if (RegionLabel != null)
                            RegionLabel.Visible = false;
                    }
                    else
                    {
                        if (RegionLabel != null)
                            RegionLabel.Visible = LabelVisible;
                    }

                    NotifyChanged("Visible");
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Appearance"), DisplayName("Show Label"),
         Description("Sets whether the label is shown for the risk domain. Visible must be set to True for this to have an effect.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public bool LabelVisible
        {
            get { return labelVisible; }
            set
            {
                labelVisible = value;
                // The label shows only when both this flag and Visible are true; the Visible
                // setter keeps the same rule.
                if (AppViewModel.Viewport != null)
                    AppViewModel.Viewport.SetLabelVisibility(RegionLabel, value && visible);

                NotifyChanged("LabelVisible");
            }
        }

        [Browsable(false)]
        internal devDept.Eyeshot.Layer Layer => AppViewModel.Viewport.RiskLayer;

        [Browsable(false)]
        internal LeaderAndText RegionLabel { get; set; }

        [Browsable(false)]
        internal bool InProject => CFDProject.CurrentCFDProject.RiskAnalyses != null && CFDProject.CurrentCFDProject.RiskAnalyses.Contains(this);

        [Browsable(false)]
        public bool IsAwake => Octree != null;

        internal string Path { get; set; }

        [Browsable(false)]
        public ICommand RemoveCommand => new Common.DelegateCommand(Remove);

        [Browsable(false)]
        public ICommand RegenCommand => new Common.DelegateCommand(RegenInBackground);

        [Browsable(false)]
        public ICommand ResetCommand => new Common.DelegateCommand(Reset);

        [Browsable(false)]
        public ICommand WakeNowCommand => new Common.DelegateCommand(WakeNow);

        [Browsable(false)]
        public ICommand ArchiveCommand => new Common.DelegateCommand(ArchiveNow);

        [Browsable(false)]
        public ICommand ShowAllSimulationsCommand => new Common.DelegateCommand(ShowAllSimulations);

        internal string LocalFileName
        {
            get
            {
                // Generated once per instance and not serialized, so each session writes its local
                // file under a fresh name. The name is built from the first five characters of ID
                // and of a new GUID.
                if (string.IsNullOrEmpty(localFileName))
                    localFileName = "RiskHelper_" + ID.ToString().Substring(0, 5) + "_" + Guid.NewGuid().ToString().Substring(0, 5);
                return localFileName;
            }
        }

        #endregion Properties

        #region Methods

        #region Create Data

        internal void Create()
        {
            // Builds fresh octree settings from the current Variable and Domain before loading, so
            // a new analysis picks up any domain or variable set since construction.
            SetOctreeSettings();
            Update();
        }

        internal void Update()
        {
            // Existing settings are kept whenever data exists in memory, on disk or in the
            // archive; only an analysis without data gets new ones.
            if (!HasData)
                SetOctreeSettings();

            List<CFDSimulationWrapper> needsUpdates = GetSimulationsRequiringUpdates();

            if (OctreeSimulationIDs == null)
                OctreeSimulationIDs = new List<Guid>();

            // The candidates from GetSimulationsRequiringUpdates go to
            // CFDSimulationWrapper.UpdateAllPostData. The call is also made with an empty list
            // when the octree already holds simulations.
            if (needsUpdates.Count > 0 || OctreeSimulationIDs.Count > 0)
            {
                CFDSimulationWrapper.UpdateAllPostData(needsUpdates, null, false);
            }
        }

        internal void SetOctreeSettings()
        {
            // Fixes the octree depth at 10 levels and copies the domain corners into new Point3D
            // objects, so later edits to those Domain points do not change these settings.
            OctreeSettings = new RiskOctreeSettings()
            {
                MaxLevel = 10,
                Variable = Variable,
                MinPoint = new Point3D(Domain.MinPoint.X, Domain.MinPoint.Y, Domain.MinPoint.Z),
                MaxPoint = new Point3D(Domain.MaxPoint.X, Domain.MaxPoint.Y, Domain.MaxPoint.Z)
            };
        }

        internal bool IncludeThisSimulation(CFDSimulationWrapper wrapper)
        {
            // Membership is decided by kind when any auto-include flag is on, otherwise by the
            // hand-kept list. For example, with only dispersion on, a non-fire inflow simulation
            // passes. A fire simulation fails, and a wind simulation fails even if its ID is in
            // AllSimulationIDs.
            if (IncludeVentilationSimulations && (wrapper is VentilationSimulation || wrapper is WindSimulation))
                return true;

            if (IncludeDispersionSimulations && wrapper is InflowSimulation && !(wrapper is FireSimulation))
                return true;

            if (IncludeFireSimulations && wrapper is FireSimulation)
                return true;

            return !IncludeVentilationSimulations && !IncludeDispersionSimulations && !IncludeFireSimulations &&
                   (AllSimulationIDs != null && AllSimulationIDs.Contains(wrapper.ID));
        }

        internal void SetAllSimulationList()
        {
            // With any flag on, the list is discarded and rebuilt as the union of matching project
            // simulations that have data for Variable; Union also drops duplicates. With all flags
            // off, the existing list is kept and only the wrapper caches and status are refreshed.
            if (!SetSimulationList)
                AllSimulationIDs = new List<Guid>();
            if (IncludeDispersionSimulations)
                AllSimulationIDs = AllSimulationIDs.Union(CFDProject.CurrentCFDProject.InflowSimulations.Where(w => w.HasDataFor(Variable, false)).Select(w => w.ID)).ToList();
            if (IncludeFireSimulations)
                AllSimulationIDs = AllSimulationIDs.Union(CFDProject.CurrentCFDProject.FireSimulations.Where(w => w.HasDataFor(Variable, false)).Select(w => w.ID)).ToList();
            if (IncludeVentilationSimulations)
                AllSimulationIDs = AllSimulationIDs.Union(
                    CFDProject.CurrentCFDProject.VentilationSimulations.Where(w => w.HasDataFor(Variable, false)).Select(w => w.ID)).ToList();

            GetSimulationsFromIDs();
            EvaluateStatus();
        }

        internal static void UpdateSimulationLists()
        {
            // Re-evaluates every analysis in the project. The ToList copy means the project's
            // collection itself is not what gets enumerated.
            CFDProject.CurrentCFDProject.RiskAnalyses.ToList().ForEach(r => r.SetAllSimulationList());
        }

        internal bool CanAdd(CFDSimulationWrapper wrapper)
        {
            // A simulation can be added only when all of these hold: it has data for Variable,
            // belongs by IncludeThisSimulation, is complete, is not crashed, is in
            // AllSimulationIDs, and is not yet included.
            return wrapper.HasDataFor(Variable, false) && IncludeThisSimulation(wrapper) && wrapper.IsComplete && !wrapper.IsCrashed && AllSimulationIDs.Contains(wrapper.ID) &&
                   (IncludedSimulationIDs == null || !IncludedSimulationIDs.Contains(wrapper.ID));
        }

        internal void AddSimulationData(CFDSimulationWrapper wrapper, bool silent = false)
        {
            // Adds one simulation's values to the octree and updates all three ID lists. A
            // simulation with no data, or one that no longer belongs, is removed from
            // AllSimulationIDs instead. One already included only gets list bookkeeping.
            bool simAdded = false;
            if (OctreeSettings == null)
                SetOctreeSettings();

            if (wrapper.HasDataFor(Variable, false) && IncludeThisSimulation(wrapper))
            {
                // In auto-include mode a matching simulation is put on the All list here, since
                // CanAdd requires it to be there.
                if (!SetSimulationList && !AllSimulationIDs.Contains(wrapper.ID))
                    AllSimulationIDs.Add(wrapper.ID);

                if (CanAdd(wrapper))
                {
                    if (!IsAwake)
                    {
                        if (!silent)
                            InsightApp.Current.NotificationWindow.UpdateText("Creating data set for " + Name);

                        // Loads synchronously before adding, asking for room for one more
                        // simulation than is stored.
                        Wake(NumSimulationsInOctree + 1, true, false);
                    }

                    // Reached when octree IDs exist but no stored octree could be retrieved. A new
                    // empty octree is started and both the included and octree lists are reset.
                    if (Octree == null)
                    {
                        Octree = new RiskOctree(OctreeSettings);
                        Octree.SetCapacity(AllSimulationIDs.Count);
                        IncludedSimulationIDs = new List<Guid>();
                        OctreeSimulationIDs = new List<Guid>();
                        NotifyChanged("HasData");
                    }
                    else if (OctreeSimulationIDs != null && OctreeSimulationIDs.Contains(wrapper.ID))
                    {
                        // The simulation is already in the octree but not in the included list, so
                        // its old values are removed first. When it is the only one, an empty
                        // octree is built instead of removing values.
                        if (OctreeSimulationIDs.Count == 1)
                        {
                            Octree.Clear();
                            Octree = new RiskOctree(OctreeSettings);
                            Octree.SetCapacity(AllSimulationIDs.Count);
                            OctreeSimulationIDs.Remove(wrapper.ID);
                        }
                        else
                            RemoveSimulationDataFromOctree(wrapper.ID);
                    }

                    // Adapt brings in the simulation's values, and its ID is appended last to
                    // match its new value index. The local file is deleted because it no longer
                    // matches memory.
                    Octree.Adapt(wrapper);
                    simAdded = true;
                    if (OctreeSimulationIDs == null)
                        OctreeSimulationIDs = new List<Guid>();
                    OctreeSimulationIDs.Add(wrapper.ID);
                    DeleteSerializedOctree();
                }
            }
            else
                AllSimulationIDs.Remove(wrapper.ID);

            // The included list is updated on every call where the ID is still in the All list,
            // even when CanAdd refused the add.
            if (IncludedSimulationIDs == null)
                IncludedSimulationIDs = new List<Guid>();

            if (!IncludedSimulationIDs.Contains(wrapper.ID) && AllSimulationIDs.Contains(wrapper.ID))
                IncludedSimulationIDs.Add(wrapper.ID);

            GetSimulationsFromIDs();

            if (simAdded)
            {
                // Cached mesh entities are dropped so the next display rebuilds them from the
                // changed octree. Linked gas detector layouts are fully regenerated.
                OctreeEntities = null;
                NumNodes = Octree.AllNodes.Count;

                CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList().ForEach(d => d.FullRegen());
            }
            // Any call, even one that added nothing, marks the archive as out of date.
            ArchivedDataCurrent = false;
        }

        internal void RemoveSimulation(Guid id)
        {
            // Removes one simulation's data but keeps its ID in the All list while the simulation
            // is still in the project, so a later update can add it back.
            RemoveSimulationDataFromOctree(id);

            if (AllSimulationIDs.Contains(id) && !CFDProject.CurrentCFDProject.SimulationInProject(id))
                AllSimulationIDs.Remove(id);

            if (IncludedSimulationIDs != null)
            {
                // The inverse map is taken before the ID leaves the included list, so gas detector
                // layouts can be remapped from old positions to new ones.
                List<int> map = Utilities.GetInverseMap(IncludedSimulationIDs, new List<Guid>() { id });
                IncludedSimulationIDs.Remove(id);
                CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList().ForEach(d => d.ReMap(map, true));
            }

            GetSimulationsFromIDs();
            // Dependent contours and isosurfaces are only flagged stale, without being
            // regenerated.
            CFDProject.CurrentCFDProject.RiskContours.Where(c => c.IsUpToDate && c.Analysis == this).ToList().ForEach(v => v.SetIsUpToDateWithoutRegen(false));
            CFDProject.CurrentCFDProject.RiskIsosurfaces.Where(c => c.IsUpToDate && c.Analysis == this).ToList().ForEach(v => v.SetIsUpToDateWithoutRegen(false));
            EvaluateStatus();
            ArchivedDataCurrent = false;
        }

        internal void RemoveSimulationDataFromOctree(Guid id)
        {
            // Removes a simulation's values from whichever copy exists. That is the loaded octree,
            // or else a helper read from the local file or the archive, which is then written back
            // as the local file.
            if (OctreeSimulationIDs != null && OctreeSimulationIDs.Contains(id))
            {
                RiskOctreeSerializationHelper helper = null;
                if (Octree == null)
                {
                    if (OctreeSimulationIDs != null && OctreeSimulationIDs.Count > 0)
                        helper = SerializedOctreeExists() ? RetrieveSerializedOctree() : RetrieveArchive();
                }
                if (Octree != null || helper != null)
                {
                    // The ID's list position is its value index, so it is looked up before the ID
                    // is removed.
                    int index = OctreeSimulationIDs.IndexOf(id);
                    if (index != -1)
                    {
                        if (Octree != null)
                            Octree.RemoveSimulationValues(index);
                        if (helper != null)
                        {
                            helper.RemoveData(id);
                            SaveData(helper);
                        }
                        OctreeSimulationIDs.Remove(id);
                        // Removing the last simulation resets the analysis silently, which deletes
                        // its local file and archive folder.
                        if (OctreeSimulationIDs.Count == 0)
                            Reset(true);

                        ArchivedDataCurrent = false;
                    }
                }
            }
        }

        internal void RemoveSimulations(List<CFDSimulationWrapper> wrappers)
        {
            RemoveSimulations(wrappers.Select(w => w.ID).ToList());
        }

        internal void RemoveSimulations(List<Guid> ids)
        {
            // An empty ID list changes nothing, not even status.
            if (ids.Count == 0)
                return;

            if (OctreeSimulationIDs != null)
            {
                // The map comes from the octree list before any change and drives both the octree
                // values and the new octree list. An empty map is treated as nothing remaining, so
                // the octree is dropped rather than edited.
                List<int> map = Utilities.GetInverseMap(OctreeSimulationIDs, ids);
                if (Octree != null)
                {
                    if (map.Count == 0)
                    {
                        Octree.Clear();
                        Octree = null;
                        NumNodes = 0;
                    }
                    else
                        Octree.RemoveSimulationValues(map);
                }
                // The local file is edited too so it matches memory; nothing happens if no local
                // file can be read.
                RiskOctreeSerializationHelper helper = RetrieveSerializedOctree();
                if (helper != null)
                {
                    helper.RemoveData(ids);
                    SaveData(helper);
                }
                OctreeSimulationIDs = Utilities.ReMap(OctreeSimulationIDs, map);
            }

            // IDs leave the All list only when their simulation is gone from the project;
            // simulations still present stay eligible for re-adding.
            AllSimulationIDs = Utilities.ReMap(AllSimulationIDs, ids.Where(id => CFDProject.CurrentCFDProject.SimulationInProject(id) == false).ToList());
            if (IncludedSimulationIDs == null)
                IncludedSimulationIDs = new List<Guid>();
            // One inverse map over the included list drives both its own remap and the remap of
            // linked gas detector layouts, which keeps the two aligned.
            var inverseMap = Utilities.GetInverseMap(IncludedSimulationIDs, ids);
            IncludedSimulationIDs = Utilities.ReMap(IncludedSimulationIDs, inverseMap);
            GetSimulationsFromIDs();
            CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList().ForEach(d => d.ReMap(inverseMap, true));
            EvaluateStatus();
            ArchivedDataCurrent = false;

            // When no simulation is left in the octree, the analysis resets silently.
            if (OctreeSimulationIDs.Count == 0)
                Reset(true);
        }

        internal List<Guid> SimulationsToAdd()
        {
            // Returns the complete simulations listed in All but not yet in the octree. For
            // example, with All {A,B,C}, octree {A} and C incomplete, the result is {B}.
            List<Guid> allIDs = AllSimulationIDs == null ? new List<Guid>() : AllSimulationIDs;
            List<Guid> added = OctreeSimulationIDs == null ? new List<Guid>() : OctreeSimulationIDs;
            return CFDProject.CurrentCFDProject.GetSimulationsFromIDs(allIDs.Except(added)).Where(w => w != null && w.IsComplete).Select(w => w.ID).ToList();
        }

        internal List<Guid> SimulationsToRemove()
        {
            List<Guid> allIDs = AllSimulationIDs == null ? new List<Guid>() : AllSimulationIDs;
            List<Guid> included = IncludedSimulationIDs == null ? new List<Guid>() : IncludedSimulationIDs;
            List<Guid> octreeIDs = OctreeSimulationIDs == null ? new List<Guid>() : OctreeSimulationIDs;

            // Returns octree simulations no longer in All, not in Included, or now incomplete,
            // without duplicates. For example, with octree {A,B,C}, All {A,B}, Included {A} and C
            // incomplete, the result is {C,B}.
            List<Guid> output = octreeIDs.Except(allIDs).ToList().Concat(octreeIDs.Except(included)).Distinct().ToList();
            output.AddRange(CFDProject.CurrentCFDProject.GetSimulationsFromIDs(octreeIDs).Where(w => w != null && !w.IsComplete).Select(w => w.ID).ToList());

            return output.Distinct().ToList();
        }

        internal List<CFDSimulationWrapper> GetCrashedSimulations()
        {
            if (AllSimulations != null)
                return AllSimulations.Where(w => w.IsCrashed).ToList();
            return new List<CFDSimulationWrapper>();
        }

        internal string GetWarningString()
        {
            // Returns null when nothing crashed. Otherwise it returns the heading followed by one
            // line per crashed simulation name.
            List<CFDSimulationWrapper> crashed = GetCrashedSimulations();
            if (crashed.Count == 0)
                return null;

            string output = "Data not loaded for: ";
            for (int i = 0; i < crashed.Count; i++)
                output += "\n" + crashed[i].SimulationName;
            return output;
        }

        #endregion Create Data

        #region Preview

        public void Preview()
        {
            // Draw the domain red
            Entity bb = GetDomainEntity(Color.FromArgb(128, Color.Red));
            AppViewModel.Viewport.AddRemoveEntities(bb, AppViewModel.Viewport.PreviewLayer, true, false);

            if (PreviewLabel != null && Domain != null)
            {
                PreviewLabel.AnchorPoint = Domain.MinPoint;
                PreviewLabel.Visible = true;
            }

            AppViewModel.InvalidateViewport(false);
        }

        #endregion Preview

        #region Display

        internal void InstantiateLabels()
        {
            // Both labels start anchored at the domain's maximum corner; Preview later moves the
            // preview label to the minimum corner.
            RegionLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Domain.MaxPoint), Name, true, false);

            PreviewLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Domain.MaxPoint), "Preview: Risk Data", true, false);
        }

        #endregion Display

        #region Resets

        internal void RegenInBackground(object obj)
        {
            // Only a boxed true counts. When it is set, the information messages are suppressed.
            // Update runs only when the data is stale and there is something to add or remove.
            bool notify = obj is bool && (bool)obj;

            if (IsUpToDate)
            {
                if (!notify)
                    InsightApp.IssueInfo("The risk data is already up to up to date.", "Regenerate Data");
            }
            else if (!CanUpdate)
            {
                if (!notify)
                {
                    if (CFDProject.CurrentCFDProject.AllCompletedSimulations.Count == 0)
                        InsightApp.IssueInfo("The risk data cannot be completed as there are no simulations in the project.", "Regenerate Data");
                    else
                        InsightApp.IssueInfo("The risk data cannot be updated at this point.\n\nThis may be due to some incomplete simulations.",
                            "Regenerate Data");
                }
            }
            else
                Update();
        }

        internal void Reset(object obj)
        {
            // A boxed true skips the confirmation. The prompt appears only when an octree is
            // loaded with included simulations, and any answer but Yes leaves the data untouched.
            bool silent = obj is bool && (bool)obj;

            if (Octree != null && IncludedSimulations != null & IncludedSimulations.Count > 0 && !silent)
            {
                MessageBoxResult result = InsightApp.IssueYesNoWarning("Resetting the risk data will erase all the current data.\n\nThis action cannot be undone. Continue?",
                    "Risk Analysis Reset Warning");
                if (result != MessageBoxResult.Yes)
                    return;
            }
            // Wipes the data from memory, the local file and the archive folder. It then clears
            // the included and octree lists, deletes linked gas detector layouts and marks
            // dependent contours and isosurfaces stale. AllSimulationIDs is kept, so a later
            // update can rebuild from it.
            if (Octree != null)
                Octree.Clear();
            Octree = null;
            ArchivedDataCurrent = false;
            DeleteSerializedOctree();
            DeleteArchive();
            OctreeSimulationIDs = new List<Guid>();
            NumNodes = 0;
            if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
                foreach (var detector in CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList())
                    CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Remove(detector);
            OctreeEntities = null;
            IncludedSimulationIDs = new List<Guid>();
            GetSimulationsFromIDs();
            CFDProject.CurrentCFDProject.RiskContours.Where(c => c.Analysis == this).ToList().ForEach(v => v.IsUpToDate = false);
            CFDProject.CurrentCFDProject.RiskIsosurfaces.Where(c => c.Analysis == this).ToList().ForEach(v => v.IsUpToDate = false);
            EvaluateStatus();
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
        }

        private void Remove(object obj)
        {
            // Takes the analysis out of the project and the viewport and detaches contours and
            // isosurfaces by clearing their Analysis. It also deletes linked gas detector layouts
            // and frees the octree and local file. It does nothing if the analysis is not in the
            // project.
            if (InProject)
            {
                CFDProject.CurrentCFDProject.RiskAnalyses.Remove(this);

                if (Visible)
                    RemoveEntities(false);
                if (OctreeVisible)
                    RemoveOctreeEntities(false);
                CFDProject.CurrentCFDProject.RiskContours.Where(c => c.Analysis == this).ToList().ForEach(c => c.Analysis = null);
                CFDProject.CurrentCFDProject.RiskIsosurfaces.Where(c => c.Analysis == this).ToList().ForEach(c => c.Analysis = null);
                if (CFDProject.CurrentCFDProject.SavedGasDetectorLayouts != null)
                    foreach (var detector in CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList())
                        CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Remove(detector);
                if (Octree != null)
                {
                    Octree.Clear();
                    Octree = null;
                }
                DeleteSerializedOctree();

                AppViewModel.Viewport.RemoveLabel(RegionLabel, false);
                AppViewModel.InvalidateViewport(false);
                Project.Current.NotifyDisplayObjectsChanged();
            }
        }

        internal void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public override string ToString() => Name;

        #endregion Resets

        #region Wake/Sleep

        /// <summary>
        /// The capacity passed is the number of simulations currently in the octree.
        /// </summary>
        private void WakeNow(object obj) => Wake(OctreeSimulationIDs.Count);

        internal void Wake(bool silent = false, bool asBackgroundTask = true)
        {
            Wake(NumSimulationsInOctree, silent, asBackgroundTask);
        }

        internal void Wake(int capacity, bool silent = false, bool asBackgroundTask = true)
        {
            // Loads only when no octree is in memory. As a background task the work joins the
            // app's work queue; otherwise both steps finish on the calling thread before
            // returning, which AddSimulationData and MergeData depend on.
            if (Octree == null)
            {
                if (!silent)
                    InsightApp.Current.NewNotificationWindow("Load Risk Data", "Retrieving data for " + Name);

                // The silent flag sits at index 0 and the capacity at index 1, the layout that
                // Wake_DoWork and Wake_WorkComplete unpack.
                object args = new object[] { silent, capacity };
                if (asBackgroundTask)
                    InsightApp.Current.AddWorkUnit(Wake_DoWork, Wake_WorkComplete, "Preparing " + Name + "...", args);
                else
                {
                    Wake_DoWork(args);
                    Wake_WorkComplete(args);
                }
            }
        }

        private void Wake_DoWork(object args)
        {
            if (Octree == null)
            {
                RiskOctreeSerializationHelper serializedOctree = null;
                int capacity = (int)((object[])args)[1];
                if (OctreeSimulationIDs != null && OctreeSimulationIDs.Count > 0)
                {
                    // The local file is preferred over the archive when it exists. An analysis
                    // with no stored simulations gets an empty octree from its settings instead.
                    serializedOctree = SerializedOctreeExists() ? RetrieveSerializedOctree() : RetrieveArchive();
                    if (serializedOctree != null)
                        Octree = serializedOctree.CreateOctree(this, capacity);
                    serializedOctree = null;
                }
                else
                {
                    OctreeSimulationIDs = new List<Guid>();
                    if (OctreeSettings == null)
                        SetOctreeSettings();

                    if (Octree == null)
                        Octree = new RiskOctree(OctreeSettings);
                }
                // NumNodes and the mesh are refreshed from whatever was loaded. If retrieval
                // failed, the octree stays null.
                if (Octree != null)
                    NumNodes = Octree.AllNodes.Count;

                if (OctreeVisible)
                    RefreshOctreeEntities();
            }
        }

        private void Wake_WorkComplete(object args)
        {
            // Hides the notification window that a non-silent Wake opened. It reports an error if
            // included simulations exist but nothing could be loaded, except in a solver file.
            if (!(bool)((object[])args)[0])
                InsightApp.Current.NotificationWindow.HideWindowNow();
            if (!IsAwake && IncludedSimulations != null && IncludedSimulations.Count > 0 && !CFDProject.CurrentCFDProject.IsSolverFile)
                InsightApp.IssueError("The data could not be retrieved from memory.", "Risk Data");

            NotifyChanged("IsAwake");
            WakeComplete?.Invoke(this, null);
        }

        internal void ArchiveNow(object obj)
        {
            // Archives on a BackgroundWorker. Archive_DoWork catches exceptions and stores them in
            // Result, so completion reads Result rather than Error.
            InsightApp.Current.NewNotificationWindow("Risk Data", "Archiving " + Name);
            BackgroundWorker args = new BackgroundWorker();
            args.DoWork += Archive_DoWork;
            args.RunWorkerCompleted += Archive_WorkComplete;
            args.RunWorkerAsync();
        }

        private void Archive_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // When the archive is already current, archiving only frees the octree from
                // memory. Otherwise the project zip is opened for update and Archive writes the
                // data, which also sleeps a loaded octree.
                if (ArchivedDataCurrent)
                {
                    if (IsAwake)
                    {
                        Octree.Clear();
                        Octree = null;
                    }
                }
                else
                {
                    using (ZipArchive zip = ZipFile.Open(CFDProject.CurrentCFDProject.ProjectPath, ZipArchiveMode.Update))
                        Archive(zip);
                }
            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        private void Archive_WorkComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result == null)
                InsightApp.Current.NotificationWindow.HideWindow("Archive complete");
            else
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                InsightApp.IssueError(e.Result as Exception, "Archive Error");
            }
            NotifyChanged("IsAwake");

            // Forces a collection after archiving, when a large octree may just have been
            // released.
            GC.Collect();

            ArchiveComplete?.Invoke(this, null);
        }

        internal RiskOctreeSerializationHelper Sleep()
        {
            // Turns the loaded octree into a serialization helper, frees the octree and writes the
            // helper to the local file. The helper is returned so Archive and Copy_DoWork can use
            // it without reading the file back. Returns null when nothing was loaded.
            if (Octree != null)
            {
                RiskOctreeSerializationHelper serializedOctree = new RiskOctreeSerializationHelper(Octree, OctreeSimulationIDs);
                Octree.Clear();
                Octree = null;
                SaveData(serializedOctree);

                SleepComplete?.Invoke(this, null);

                return serializedOctree;
            }
            return null;
        }

        internal void SaveData(RiskOctreeSerializationHelper serializedOctree)
        {
            Utilities.Serialize(serializedOctree, GetLocalPath());
        }

        internal string GetLocalFolder()
        {
            // With a debugger attached and a saved project, local files go next to the project
            // file; otherwise they go in the application directory.
            if (Debugger.IsAttached && CFDProject.CurrentCFDProject.ProjectFileExists)
                return System.IO.Path.GetDirectoryName(CFDProject.CurrentCFDProject.ProjectPath);

            return InsightAppSetup.AppDirectory;
        }

        internal string GetLocalPath()
        {
            return System.IO.Path.Combine(GetLocalFolder(), LocalFileName);
        }

        internal bool SerializedOctreeExists() => File.Exists(GetLocalPath());

        internal void DeleteSerializedOctree()
        {
            // Nothing happens when the file is absent.
            if (SerializedOctreeExists())
            {
                // A full collection and a finalizer pass run before the file is deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                File.Delete(GetLocalPath());
            }
        }

        internal RiskOctreeSerializationHelper RetrieveSerializedOctree()
        {
            // Any read failure, including a missing file, yields null, which lets callers fall
            // back to RetrieveArchive.
            try
            {
                return Utilities.Deserialize<RiskOctreeSerializationHelper>(GetLocalPath());
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion Wake/Sleep

        #region Included/All Simulation Retrieval

        private void ShowAllSimulations(object obj)
        {
            new SimulationsViewer(this).Show();
        }

        internal List<CFDSimulationWrapper> GetSimulationsRequiringUpdates()
        {
            // Candidates are the All-list wrappers that CanAdd accepts. In a solver file, only
            // those archived in this project's file are kept.
            List<CFDSimulationWrapper> output = AllSimulations.Where(w => CanAdd(w)).ToList();

            if (CFDProject.CurrentCFDProject.IsSolverFile)
                output = output.Where(w => w.ArchivePath == CFDProject.CurrentCFDProject.ProjectPath).ToList();

            return output;
        }

        internal void GetSimulationsFromIDs()
        {
            // Resolves all three ID lists into wrapper lists and announces the changes. The
            // IncompleteWarning notification makes bound views recompute the crashed-simulation
            // text.
            allSimulations = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(AllSimulationIDs);
            includedSimulations = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(IncludedSimulationIDs);
            octreeSimulations = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(OctreeSimulationIDs);

            NotifyPropertyChanged.Raise(PropertyChanged, this, "AllSimulations");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "IncludedSimulations");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "OctreeSimulations");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "IncompleteWarning");
        }

        internal void EvaluateStatus()
        {
            NotifyChanged("HasData");
            int totalAllIDs = AllSimulationIDs == null ? 0 : AllSimulationIDs.Count;
            int totalIncludedIDs = IncludedSimulationIDs == null ? 0 : IncludedSimulationIDs.Count;
            int octreeCount = OctreeSimulationIDs == null ? 0 : OctreeSimulationIDs.Count;
            int numCrashed = GetCrashedSimulations().Count;
            // Up to date means every All simulation is included or crashed, every included
            // simulation is in the octree, and nothing needs removing. For example, All 5 with 1
            // crashed, Included 4, octree 4 and no removals gives true; Included 3 gives false.
            IsUpToDate = totalAllIDs == totalIncludedIDs + numCrashed && totalIncludedIDs == octreeCount && SimulationsToRemove().Count == 0;
        }

        internal static void EvaluateAllStatus()
        {
            CFDProject.CurrentCFDProject.RiskAnalyses.ToList().ForEach(r => r.EvaluateStatus());
        }

        #endregion Included/All Simulation Retrieval

        #region Deserialization and Merging

        internal void CompleteDeserialization()
        {
            // Upgrades older files that embedded the octree but had no included list: every All
            // simulation counts as included, and the embedded data is written to the local file.
            if (IncludedSimulationIDs == null && obsoleteHelper != null)
            {
                IncludedSimulationIDs = new List<Guid>(AllSimulationIDs);
                SaveData(obsoleteHelper);
                obsoleteHelper = null;
            }

            if (IncludedSimulationIDs == null)
                IncludedSimulationIDs = new List<Guid>();

            // Duplicates are dropped. An octree list missing from older files is taken to match
            // the included list.
            IncludedSimulationIDs = IncludedSimulationIDs.Distinct().ToList();

            if (OctreeSimulationIDs == null)
                OctreeSimulationIDs = new List<Guid>(IncludedSimulationIDs);

            // Stale octree entries are then removed, the All list is rebuilt for the auto-include
            // flags, and display entities are rebuilt.
            RemoveSimulations(SimulationsToRemove());
            SetAllSimulationList();
            RefreshEntities();
            RefreshOctreeEntities();
        }

        internal void MergeData(RiskAnalysis analysis, CFDProject containingProject, DataFile file)
        {
            MergeData(analysis, GetIDsToMerge(analysis, containingProject, file));
        }

        internal List<Guid> GetIDsToMerge(RiskAnalysis analysis, CFDProject containingProject, DataFile file)
        {
            // Finds simulations whose values the other analysis holds that this one lists in All
            // but has not included. For example, other octree {A,B,C}, All {A,B,D} and Included
            // {A} give {B} before the archive-location filter.
            if (IncludedSimulationIDs == null)
                IncludedSimulationIDs = new List<Guid>();

            if (analysis.OctreeSimulationIDs == null)
                analysis.OctreeSimulationIDs = new List<Guid>();

            List<Guid> toMerge = analysis.OctreeSimulationIDs.Intersect(AllSimulationIDs).Except(IncludedSimulationIDs).ToList();
            toMerge = file.FilterByArchiveLocation(toMerge);

            // When the other analysis comes from another project, simulations whose source data is
            // not newer than the current project's are skipped. The loop pairs
            // sourceSimulations[i], currentSimulations[i] and toMerge[i] by index.
            if (containingProject != null && containingProject != CFDProject.CurrentCFDProject)
            {
                List<Guid> notNewer = new List<Guid>();
                List<CFDSimulationWrapper> sourceSimulations = containingProject.GetSimulationsFromIDs(toMerge);
                List<CFDSimulationWrapper> currentSimulations = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(toMerge);
                for (int i = 0; i < sourceSimulations.Count; i++)
                {
                    if (sourceSimulations[i] != null && currentSimulations[i] != null && !sourceSimulations[i].HasNewerDataThan(currentSimulations[i], true))
                        notNewer.Add(toMerge[i]);
                }
                toMerge = toMerge.Except(notNewer).ToList();
            }

            return toMerge;
        }

        internal void MergeData(DataFile file)
        {
            // Merges from the matching analysis recorded in the data file, if one exists.
            var recorded = file.GetEquivalentRecordedAnalysis(this);
            if (recorded.Item1 != null)
                MergeData(recorded.Item1, recorded.Item2);
        }

        internal void MergeData(RiskAnalysis analysis, List<Guid> idsToMerge)
        {
            if (idsToMerge.Count > 0)
            {
                bool wasAwake = IsAwake;
                // Both analyses are woken synchronously. This one is sized for its current octree
                // count plus the incoming simulations.
                if (!IsAwake)
                    Wake(OctreeSimulationIDs.Count + idsToMerge.Count, true, false);

                if (!analysis.IsAwake)
                    analysis.Wake(true, false);

                if (analysis.Octree != null && IsAwake)
                {
                    // Each incoming ID becomes its value index in the other octree, in idsToMerge
                    // order. The other octree is released after merging, and this one is put back
                    // to sleep if it was asleep, so its local file holds the merged data.
                    List<int> indices = idsToMerge.Select(id => analysis.OctreeSimulationIDs.IndexOf(id)).ToList();
                    Octree.Merge(analysis.Octree, indices);
                    IncludedSimulationIDs.AddRange(idsToMerge);
                    if (OctreeSimulationIDs == null)
                        OctreeSimulationIDs = new List<Guid>();
                    OctreeSimulationIDs = OctreeSimulationIDs.Union(idsToMerge).ToList();
                    analysis.Octree.Clear();
                    analysis.Octree = null;
                    NumNodes = Octree.AllNodes.Count;
                    ArchivedDataCurrent = false;
                    GetSimulationsFromIDs();
                    CFDProject.CurrentCFDProject.SavedGasDetectorLayouts.Where(d => d.AssociatedRiskAnalysis == this).ToList().ForEach(d => d.FullRegen());

                    if (!wasAwake)
                        Sleep();
                }

                // These refreshes run even when either octree could not be loaded.
                GetSimulationsFromIDs();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IncludedSimulationIDs");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "IncompleteWarning");
                EvaluateStatus();
            }
        }

        #endregion Deserialization and Merging

        #region ISerializable and Constructor

        internal RiskAnalysis(SerializationInfo info, StreamingContext context)
        {
            // Keys missing from older files are tolerated by the try blocks below, which leave
            // defaults in place.
            name = info.GetString("Name");
            OctreeSettings = (RiskOctreeSettings)info.GetValue("OctreeSettings", typeof(RiskOctreeSettings));
            try
            {
                AllSimulationIDs = (List<Guid>)info.GetValue("SimulationIDs", typeof(List<Guid>));
            }
            catch
            {
            }
            try
            {
                IncludedSimulationIDs = (List<Guid>)info.GetValue("IncludedSimulationIDs", typeof(List<Guid>));
            }
            catch
            {
            }
            variable = (CFD.PostVariable)info.GetValue("Variable", typeof(CFD.PostVariable));
            visible = (bool)info.GetValue("Visible", typeof(bool));
            octreeColor = (Color)info.GetValue("OctreeColor", typeof(Color));
            octreeVisible = info.GetBoolean("OctreeVisible");
            isUpToDate = info.GetBoolean("IsUpToDate");
            domain = (BoundingBox)info.GetValue("Domain", typeof(BoundingBox));
            octreeEntityLock = new object();
            // Older formats embedded the octree either as an object or as a compressed byte array.
            // Whichever is found is held in obsoleteHelper until CompleteDeserialization writes it
            // out.
            try
            {
                obsoleteHelper = (RiskOctreeSerializationHelper)info.GetValue("SerializedOctree", typeof(RiskOctreeSerializationHelper));
            }
            catch (Exception)
            {
            }
            if (obsoleteHelper == null)
            {
                try
                {
                    byte[] serializedOctreeBytes = (byte[])info.GetValue("SerializedOctreeCompressedStream", typeof(byte[]));
                    obsoleteHelper = (RiskOctreeSerializationHelper)Utilities.ByteArrayToObject(serializedOctreeBytes, compressed: true);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // A file without an ID gets a new one, so its archive folder and local file name
                // start fresh.
                ID = (Guid)info.GetValue("ID", typeof(Guid));
            }
            catch (Exception)
            {
                ID = Guid.NewGuid();
            }
            try
            {
                // Without a stored flag, the archive is not assumed to hold current data.
                ArchivedDataCurrent = info.GetBoolean("ArchivedDataCurrent");
            }
            catch (Exception)
            {
                ArchivedDataCurrent = false;
            }
            try
            {
                OctreeSimulationIDs = (List<Guid>)info.GetValue("OctreeSimulationIDs", typeof(List<Guid>));
            }
            catch
            {
            }
            // If the ventilation or dispersion flag is missing, both are switched on through the
            // properties, which also rebuilds the All list. A missing fire flag leaves fire
            // simulations off.
            try
            {
                includeVentilationSimulations = info.GetBoolean("IncludeVentilationSimulations");
                includeDispersionSimulations = info.GetBoolean("IncludeDispersionSimulations");
            }
            catch (Exception)
            {
                IncludeVentilationSimulations = true;
                IncludeDispersionSimulations = true;
            }
            try
            {
                includeFireSimulations = info.GetBoolean("IncludeFireSimulations");
            }
            catch (Exception)
            {
                includeFireSimulations = false;
            }
            try
            {
                NumNodes = info.GetInt32("NumNodes");
            }
            catch (Exception)
            {
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("OctreeSettings", OctreeSettings);
            info.AddValue("SimulationIDs", AllSimulationIDs);
            info.AddValue("IncludedSimulationIDs", IncludedSimulationIDs);
            info.AddValue("OctreeSimulationIDs", OctreeSimulationIDs);
            info.AddValue("Variable", Variable);
            info.AddValue("Domain", Domain);
            info.AddValue("IsUpToDate", IsUpToDate);
            info.AddValue("OctreeColor", OctreeColor);
            // The mesh is always saved hidden, and ArchivedDataCurrent is always saved true, so a
            // reloaded analysis starts undrawn and treats the project archive as holding its
            // octree.
            info.AddValue("OctreeVisible", false);
            info.AddValue("Visible", Visible);
            info.AddValue("IncludeVentilationSimulations", IncludeVentilationSimulations);
            info.AddValue("IncludeDispersionSimulations", IncludeDispersionSimulations);
            info.AddValue("IncludeFireSimulations", IncludeFireSimulations);
            info.AddValue("ID", ID);
            info.AddValue("NumNodes", NumNodes);
            info.AddValue("ArchivedDataCurrent", true);
        }

        #endregion ISerializable and Constructor

        #region Copy Data

        internal void Copy(List<CFDSimulationWrapper> toInclude, string newName)
        {
            // Builds a copy on a BackgroundWorker, which receives the simulations to keep and the
            // new name in one object array.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Copy_DoWork;
            bw.RunWorkerCompleted += Copy_RunWorkerCompleted;
            bw.RunWorkerAsync(new object[] { toInclude, newName });
            InsightApp.Current.NewNotificationWindow("Risk Data", "Creating new data set...");
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
        }

        private void Copy_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] args = (object[])e.Argument;
                List<CFDSimulationWrapper> toInclude = (List<CFDSimulationWrapper>)args[0];
                string newName = (string)args[1];
                // The source octree is taken from the local file first. Otherwise it comes from
                // memory: freed outright if the archive is current, or slept to produce a helper.
                // Failing both, it is read from the archive.
                RiskOctreeSerializationHelper helper = RetrieveSerializedOctree();
                if (helper == null)
                {
                    InsightApp.Current.NotificationWindow.UpdateText("Retrieving data from " + Name + "...");
                    if (IsAwake)
                    {
                        if (ArchivedDataCurrent)
                        {
                            Octree.Clear();
                            Octree = null;
                        }
                        else
                            helper = Sleep();
                    }
                    if (helper == null)
                        helper = RetrieveArchive();
                }

                if (helper != null)
                {
                    // The source is archived first when needed; an archiving failure is ignored
                    // and the copy proceeds.
                    if (!ArchivedDataCurrent)
                    {
                        try
                        {
                            InsightApp.Current.NotificationWindow.UpdateText("Archiving " + Name + "...");
                            using (ZipArchive zip = ZipFile.Open(CFDProject.CurrentCFDProject.ProjectPath, ZipArchiveMode.Update))
                                Archive(zip);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    InsightApp.Current.NotificationWindow.UpdateText("Copying " + Name + "...");
                    // The clone gets a new ID and is marked unarchived. The helper is written as
                    // its local file, so it can load data without this analysis's storage.
                    RiskAnalysis newData = Utilities.DeepClone(this);
                    newData.ID = Guid.NewGuid();
                    newData.ArchivedDataCurrent = false;
                    newData.Name = newName;
                    newData.SaveData(helper);

                    InsightApp.Current.NotificationWindow.UpdateText("Creating Data...");
                    // Simulations not chosen are removed from the clone's All list and its data.
                    List<Guid> toRemove = newData.AllSimulationIDs.Except(toInclude.Select(w => w.ID)).ToList();
                    if (toRemove.Count > 0)
                    {
                        newData.AllSimulationIDs = Utilities.ReMap(newData.AllSimulationIDs, toRemove);
                        newData.RemoveSimulations(newData.SimulationsToRemove());
                        // The flags are cleared through the fields rather than the properties, so
                        // SetAllSimulationList does not run and refill the list with the removed
                        // simulations.
                        newData.includeVentilationSimulations = false;
                        newData.includeDispersionSimulations = false;
                        newData.includeFireSimulations = false;
                    }

                    newData.GetSimulationsFromIDs();
                    // TrimExcess runs only if removal left a loaded octree in the clone.
                    if (newData.Octree != null)
                        newData.Octree.TrimExcess();
                    newData.RefreshEntities();
                    newData.EvaluateStatus();
                    e.Result = newData;
                }
                else
                    throw new Exception("Risk data could not be retrieved.");
            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        private void Copy_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The new analysis is added to the project only on success; otherwise the stored
            // exception is reported.
            if (e.Result is RiskAnalysis)
            {
                CFDProject.CurrentCFDProject.RiskAnalyses.Add(e.Result as RiskAnalysis);

                InsightApp.Current.NotificationWindow.HideWindow("Risk data successfully created.");
            }
            else
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                InsightApp.IssueError(e.Result as Exception, "Risk Data Error");
            }
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
        }

        #endregion Copy Data

        #region Entities

        internal virtual void GenerateEntities()
        {
            // The only default entity is the domain box in translucent light blue; nothing is
            // added if Domain returns no entity.
            Entities = new List<Entity>();
            Entity bounds = Domain.GetEntity(Color.FromArgb(100, Color.LightBlue));
            if (bounds != null)
                Entities.Add(bounds);
        }

        internal void RefreshEntities()
        {
            // Runs on the UI thread. Old entities are removed before the list is replaced, since
            // RemoveEntities works from the current list.
            InsightApp.InUIThread(() =>
            {
                RemoveEntities(false);
                GenerateEntities();
                AddEntities();
            });
        }

        internal void AddEntities(bool invalidate = true)
        {
            // Adds and removes act only while Visible, because the Visible setter adds or removes
            // the same list itself.
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
        }

        internal void RemoveEntities(bool invalidate = true)
        {
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
        }

        internal Entity GetDomainEntity(Color color)
        {
            if (Domain == null)
                return null;
            return Domain.GetEntity(color);
        }

        internal void GenerateOctreeEntities()
        {
            // Nothing is built while no octree is loaded.
            if (Octree != null)
                lock (octreeEntityLock)
                    OctreeEntities = Octree.GetEntities(OctreeColor);
        }

        protected void RefreshOctreeEntities()
        {
            // Removes any old mesh first, then builds and adds a new one only if an octree is
            // loaded.
            RemoveOctreeEntities(false);
            if (Octree != null)
            {
                OctreeEntities = Octree.GetEntities(OctreeColor);
                AddOctreeEntities();
            }
        }

        protected virtual void RemoveOctreeEntities(bool invalidate = true)
        {
            // Removal runs synchronously on the UI thread.
            if (OctreeEntities != null)
                InsightApp.InUIThread(() => AppViewModel.Viewport.AddRemoveEntitiesSync(OctreeEntities, false, invalidate));
        }

        protected virtual void AddOctreeEntities(bool invalidate = true)
        {
            AppViewModel.Viewport.AddRemoveEntities(OctreeEntities, Layer, true, invalidate);
        }

        #endregion Entities

        #region Static

        /// <summary>
        /// Returns completed simulations the project can access that at least one analysis in the
        /// project would accept through CanAdd.
        /// </summary>
        internal static List<CFDSimulationWrapper> GetAllRequiringUpdates() => CFDProject.CurrentCFDProject.AllCompletedSimulations.Where(w => w.AccessibleToProject && CFDProject.CurrentCFDProject.RiskAnalyses.Any(r => r.CanAdd(w))).ToList();

        #endregion Static

        #region Archiving

        internal void Archive(ZipArchive zip)
        {
            // Writes the octree, uncompressed, into the project zip under the ID folder. The
            // helper without its value chunks goes in as "RiskHelper", then each chunk becomes its
            // own "Part NN" entry. When the archive is already current, only the notification
            // runs.
            if (!ArchivedDataCurrent)
            {
                // A loaded octree is slept first, which also refreshes the local file; otherwise
                // the helper comes from the local file.
                RiskOctreeSerializationHelper helper = IsAwake ? Sleep() : RetrieveSerializedOctree();
                if (helper != null)
                {
                    string folder = ID.ToString();
                    // Chunks are detached before the helper is written, so the RiskHelper entry
                    // carries none of them. Each chunk reference is dropped once written.
                    List<float>[] cachedChunks = helper.ChunkedNodeValues;
                    helper.ChunkedNodeValues = new List<float>[0];

                    BinaryFormatter serializer = new BinaryFormatter();

                    Utilities.WriteData(zip, folder, "RiskHelper", helper, CompressionLevel.NoCompression, serializer);
                    List<string> names = new List<string>();
                    for (int i = 0; i < cachedChunks.Length; i++)
                    {
                        names.Add("Part " + i.ToString("00"));
                        Utilities.WriteData(zip, folder, names[i], cachedChunks[i], CompressionLevel.NoCompression, serializer);
                        cachedChunks[i] = null;
                    }
                    // Part entries left from an earlier, larger archive are deleted. For example,
                    // five old parts and three new ones remove Part 03 and Part 04.
                    List<string> toRemove = Utilities.GetAllEntryNamesInFolder(zip, folder).Where(p => p.Contains("Part")).Select(p => System.IO.Path.GetFileName(p)).ToList().Except(names).ToList();
                    if (toRemove.Count > 0)
                        toRemove.ForEach(p => Utilities.RemoveEntry(zip, folder, p));

                    helper = null;
                }
                ArchivedDataCurrent = true;
            }
            NotifyChanged("IsAwake");
        }

        internal void DeleteArchive()
        {
            Utilities.RemoveEntryFolder(CFDProject.CurrentCFDProject.ProjectPath, ID.ToString());
        }

        internal RiskOctreeSerializationHelper RetrieveArchive()
        {
            // Reads from Path when set, else from the project file. The helper is read first, and
            // the number of entries under the folder whose names contain "Part" sets the chunk
            // count.
            string path = string.IsNullOrEmpty(Path) ? CFDProject.CurrentCFDProject.ProjectPath : Path;
            string folder = ID.ToString();
            var entryNames = Utilities.GetAllEntryNames(path).Where(s => s.Contains(folder)).ToList();
            var helper = Utilities.GetEntry<RiskOctreeSerializationHelper>(path, folder, "RiskHelper", new BinaryFormatter { Binder = new SavedFileBinder() });
            if (helper != null)
            {
                var parts = entryNames.Where(e => e.Contains("Part")).ToList();
                helper.ChunkedNodeValues = new List<float>[parts.Count];
                var chunkPartitions = Utilities.CreatePartitioner(parts.Count, parts.Count);
                // Parts are read in parallel while ArchiveLock is held, each worker opening its
                // own read-only zip. Each partition's Item1 serves as the part index.
                lock (Utilities.ArchiveLock)
                {
                    Parallel.ForEach(chunkPartitions, (part, loopState) =>
                    {
                        BinaryFormatter deserializer = new BinaryFormatter { Binder = new SavedFileBinder() };
                        using (ZipArchive zip = ZipFile.OpenRead(path))
                        {
                            var parse = Utilities.GetEntry<object>(Utilities.GetArchiveEntry(zip, folder, GetPartString(part.Item1)), deserializer);
                            // A part stored as a float list is used directly; one stored as bytes
                            // is converted through ConvertChunk.
                            if (parse is List<float>)
                                helper.ChunkedNodeValues[part.Item1] = (List<float>)parse;
                            else if (parse is byte[])
                                helper.ChunkedNodeValues[part.Item1] = helper.ConvertChunk((byte[])parse);
                        }
                    });
                }
                // A helper saved without its simulation list takes the octree ID list.
                if (helper.IncludedSimulations == null)
                    helper.IncludedSimulations = OctreeSimulationIDs;
            }
            return helper;
        }

        /// <summary>
        /// Must match the names Archive writes: "Part " plus a two-digit index, so 7 gives "Part
        /// 07".
        /// </summary>
        private string GetPartString(int i) => "Part " + i.ToString("00");

        #endregion Archiving

        #endregion Methods

        #region Private Fields

        protected string name;
        private List<CFDSimulationWrapper> includedSimulations = new List<CFDSimulationWrapper>();
        private List<CFDSimulationWrapper> octreeSimulations = new List<CFDSimulationWrapper>();
        private List<CFDSimulationWrapper> allSimulations = new List<CFDSimulationWrapper>();
        private int numNodes;
        /// <summary>
        /// Default domain until one is set: the box from (0,0,0) to (10,10,10).
        /// </summary>
        protected BoundingBox domain = new BoundingBox(new LengthPoint3D(0, 0, 0), new LengthPoint3D(10, 10, 10));
        private CFD.PostVariable variable;
        /// <summary>
        /// Octree data read from an older file format, kept only until CompleteDeserialization
        /// saves it to the local file.
        /// </summary>
        [NonSerialized]
        private RiskOctreeSerializationHelper obsoleteHelper;
        /// <summary>
        /// New analyses auto-include fire and dispersion simulations, with ventilation off.
        /// </summary>
        private bool includeFireSimulations = true;
        private bool includeDispersionSimulations = true;
        private bool includeVentilationSimulations;
        private bool isUpToDate;
        /// <summary>
        /// The mesh defaults to translucent white, and the domain starts visible.
        /// </summary>
        private Color octreeColor = Color.FromArgb(100, Color.White);
        private List<Entity> octreeEntities;
        private bool octreeVisible;
        protected bool labelVisible;
        private bool visible = true;
        [NonSerialized]
        private string localFileName;

        #endregion Private Fields
    }
}
