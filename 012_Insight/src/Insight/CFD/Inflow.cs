/*
 * Defines the abstract base for a CFD inflow: a flow source with a surface, fluid, flow rates,
 * optional shutdown time and leak frequency. It draws itself in the Eyeshot viewport as a surface
 * mesh plus an arrow, with a name label and an info label. It also marks the octree boundary nodes
 * it feeds and builds its inlet boundary condition for a simulation. Subclasses supply the
 * boundary-condition temperature and velocity, the sameness test, the tooltip and NotifyChanged.
 * Most property setters notify, then recolor or regenerate entities and invalidate the viewport.
 * Regen has to run after geometry or flow properties change so the drawn entities, labels and
 * inflow mesh match the current surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Risk;
using Insight.UserInterface;
using Insight.ViewModels;

namespace Insight.CFD
{
	/// <summary>
	/// Serializable so a project can store it; the fields marked NonSerialized come back as false
	/// or null after deserialization, and OnDeserializationAction and
	/// AddEntitiesAfterDeserialization rebuild what drawing needs.
	/// </summary>
	[Serializable()]
	public abstract class Inflow : IAnalysisObject, IUpToDate, IHighlight, IDeserializationCallback, ITranslate, IInfoLabel
	{
		//////////////////////////////
		/// Instance data
		//// //////////////////////
		protected bool labelVisible;
		/// <summary>
		/// Positive infinity means no shutdown, so HasShutdown and IsTransient are false until a
		/// finite positive time is set.
		/// </summary>
		protected Time shutdownTime = new Time(double.PositiveInfinity, TimeUnit.seconds, 2);
		/// <summary>
		/// wasVisible, labelWasVisible and temporaryVisibilitySet hold the visibility saved by the
		/// first SetTemporaryVisibility call, which ReturnFromTemporaryVisibility restores.
		/// </summary>
		[NonSerialized()]
		private bool wasVisible;
		[NonSerialized()]
		private bool labelWasVisible;
		[NonSerialized()]
		private bool temporaryVisibilitySet;
		/// <summary>
		/// normal, origin and volumeFlowRate are used only through subclasses here; the geometry
		/// this class draws comes from FlowSurface.
		/// </summary>
		protected Vector3F normal;
		protected LengthPoint3D origin;
		protected string name;
		private Fluid fluid;

		protected VolumeFlowRate volumeFlowRate = new VolumeFlowRate(1);
		protected MassFlowRate massFlowRate = new MassFlowRate();
		
		/// <summary>
		/// Source of all geometry: center, normal, characteristic length and the mesh that is
		/// drawn.
		/// </summary>
		protected InflowShape flowSurface = new InflowShape();
		/// <summary>
		/// Surface mesh built from FlowSurface by GenerateInflowEntity; it is kept apart from
		/// Entities, which holds only what is drawn.
		/// </summary>
		private InflowMesh inflowEntity;
		protected Frequency leakFrequency = new Frequency(0);

		private bool visible = true;
		private bool highlighted;
		/// <summary>
		/// Base color; when ColorMethod is Group, GetEntityColor keeps only this color's alpha and
		/// takes RGB from the group.
		/// </summary>
		protected Color entityColor = Color.Pink;

		private StickyNoteCollection stickyNotes = new StickyNoteCollection();

		/// <summary>
		/// Not serialized, so after deserialization this is null until GenerateEntities runs; that
		/// is why the code checks Entities for null before using it.
		/// </summary>
		[NonSerialized()]
		private List<Entity> entities = new List<Entity>();
		/// <summary>
		/// May be null; the Group getter turns null into LeakGroup.NullGroup.
		/// </summary>
		private LeakGroup group;
		protected GroupColorSystem colorMethod;

		/// <summary>
		/// The info label is rebuilt by CreateInfoLabel and not stored with the project.
		/// </summary>
		[NonSerialized()]
		internal bool infoLabelVisible;
		[NonSerialized()]
		private devDept.Eyeshot.Labels.LeaderAndText infoLabel;
		//////////////////////////////
		/// Constructors
		//// //////////////////////
		protected Inflow() { }

		///////////////////////////////
		/// Properties
		//// //////////////////////
		[Category("Information")]
		[Description("The name of the inflow.")]
		[PropertyOrder(1)]
		public string Name
		{
			get { return name; }
			set {
				// Collected before the new name is assigned, so HasDefaultName is checked while
				// the old name is still in place; those simulations then get SetDefaultName("",
				// "") once the rename is done.
				var defaultFluidList = CFDProject.CurrentCFDProject.FireAndInflowSimulations.Where(w => w.Inflows.Contains(this) && w.HasDefaultName()).ToList();
				name = value;
				this.NotifyChanged("Name");

				if (Label != null)
				{
					Label.Text = Name;
					this.NotifyChanged("Label");
				}

				if (PreviewLabel != null)
				{
					PreviewLabel.Text = Name;
					this.NotifyChanged("PreviewLabel");
				}

				foreach (var sim in defaultFluidList)
					sim.SetDefaultName("", "");
				// The info label text begins with the name, so it is rebuilt here.
				UpdateInfoText();
				AppViewModel.InvalidateViewport();
			}
		}

		[Category("Information")]
		[Description("The composition of the inflow.")]
		[DisplayName("Composition")]
		[ReadOnly(true)]
		[PropertyOrder(3)]
		public virtual Fluid Fluid
		{
			get { return fluid; }
			set { fluid = value; this.NotifyChanged("Fluid"); }
		}

		/// <summary>
		/// Example: ShutdownTime of 30 s gives true; 0 or the default infinity gives false.
		/// </summary>
		[Browsable(false)]
		public virtual bool HasShutdown
		{
			get
			{
				return ShutdownTime != null && ShutdownTime.Value > 0 && ShutdownTime.Value < double.PositiveInfinity;
			}
		}

		/// <summary>
		/// The setter raises HasShutdown as well, because HasShutdown is derived from this value.
		/// </summary>
		[Category("Information")]
		[Description("The shutdown time if a shutdown is specified on this inflow.")]
		[DisplayName("Shutdown time")]
		[ReadOnly(true)]
		[PropertyOrder(6)]
		public virtual Time ShutdownTime
		{
			get { return shutdownTime; }
			set
			{
				shutdownTime = value;
				this.NotifyChanged("HasShutdown");
				this.NotifyChanged("ShutdownTime");
			}
		}

		/// <summary>
		/// An inflow is treated as time-dependent only when it has a finite shutdown time.
		/// </summary>
		[Browsable(false)]
		public virtual bool IsTransient
		{
			get { return this.HasShutdown; }
		}

		[Category("Information")]
		[DisplayName("Volume Flow Rate")]
		[Description("The volume flow rate of the inflow.")]
		[ReadOnly(true)]
		[PropertyOrder(4)]
		public virtual VolumeFlowRate VolumeFlowRate
		{
			get { return volumeFlowRate; }
			set { volumeFlowRate = value; this.NotifyChanged("VolumeFlowRate"); }
		}

		[Category("Information")]
		[DisplayName("Mass Flow Rate")]
		[Description("The mass flow rate of the inflow.")]
		[ReadOnly(true)]
		[PropertyOrder(5)]
		public virtual MassFlowRate MassFlowRate
		{
			get { return massFlowRate; }
			set { massFlowRate = value; this.NotifyChanged("MassFlowRate"); }
		}

		/// <summary>
		/// The label shows only when this flag and Visible are both true; Visible's setter
		/// reassigns this property to show the label again.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Show Label")]
		[Description("Sets whether the label is shown for the inflow. Visible must be set to True for this to have an effect.")]
		public bool LabelVisible
		{
			get { return labelVisible; }
			set
			{
				labelVisible = value;
				if (AppViewModel.Viewport != null)
					AppViewModel.Viewport.SetLabelVisibility(Label, value && visible);
				this.RaiseAndRefreshPropertyGrid("LabelVisible");
			}
		}

		/// <summary>
		/// Label displayed on the main viewport
		/// </summary>
		[Browsable(false)]
		internal devDept.Eyeshot.Labels.LeaderAndText Label { get; set; }

		/// <summary>
		/// Assigning a new surface refreshes the info text and, if the inflow belongs to the
		/// current project, regenerates its drawing.
		/// </summary>
		[ExpandableObject()]
		[Category("Information")]
		[DisplayName("Release Properties")]
		[Description("The surface of the inflow source.")]
		[ReadOnly(true)]
		[PropertyOrder(10)]
		public virtual InflowShape FlowSurface
		{
			get { return flowSurface; }
			set
			{
				flowSurface = value; 
				this.NotifyChanged("FlowSurface");
				

				UpdateInfoText();

				if (InProject)
					this.Regen();
			}
		}

		/// <summary>
		/// A frequency change triggers a risk update on every linked simulation and one
		/// project-wide risk change event; with no linked simulation nothing else happens.
		/// </summary>
		[Category("Risk Analysis")]
		[DisplayName("Leak Frequency")]
		[Description("The frequency of the inflow.")]
		[PropertyOrder(1)]
		public virtual Frequency LeakFrequency
		{
			get { return leakFrequency; }
			set
			{
				leakFrequency = value;
				this.NotifyChanged("LeakFrequency");

				var sims = LinkedSimulations;
				if (sims.Count > 0)
				{
					sims.ForEach(w => w.UpdateRisk());
					CFDProject.CurrentCFDProject.HandleRiskChanged();
				}
			}
		}

		/// <summary>
		/// Returns 0 when no surface is set; GetMaxLevel, FroudeNumber, the arrow size and
		/// time-step limits all scale with this value.
		/// </summary>
		[Browsable(false)]
		internal virtual double CharacteristicLength
		{
			get
			{
				if (FlowSurface == null)
					return 0;
				else
					return FlowSurface.CharacteristicLength;
			}
		}

		[Browsable(false)]
		internal InflowMesh InflowEntity
		{
			get { return inflowEntity; }
			set { inflowEntity = value; }
		}

		/// <summary>
		/// Returns 0 when either boundary condition is missing. Otherwise it is velocity / sqrt(L *
		/// 9.80665 * |1.204 - density| / 1.204), with the density computed at the boundary
		/// temperature, rounded to 2 significant figures.
		/// </summary>
		[Browsable(false)]
		public virtual double FroudeNumber
		{
			get
			{
				if (BoundaryConditionVelocity == null || BoundaryConditionTemperature == null)
					return 0;

				// Example: velocity 2, L 1 and |1.204 - density| / 1.204 = 0.5 give sqrt(4.903) ≈
				// 2.214, and 2 / 2.214 ≈ 0.903 rounds to 0.90.
				return (double)Utilities.RoundToSignificantFigures(BoundaryConditionVelocity.Value / Math.Sqrt(CharacteristicLength * 9.80665f * Math.Abs(1.204 - Fluid.CalcDensity(BoundaryConditionTemperature)) / 1.204), 2);
			}
		}

		/// <summary>
		/// Sums the reaction power of each expanded inflow whose fluid is a hydrocarbon; the result
		/// is an empty Power when none is.
		/// </summary>
		[Browsable(false)]
		public virtual Power TotalPower
		{
			get
			{
				// ExpandInflows lets a grouped inflow contribute each of its members rather than
				// itself.
				var expandedList = ExpandInflows().Where(i => i.Fluid.IsHydrocarbon).ToList();
				Power power = new Power();
				foreach (var i in expandedList)
				{
					HydrocarbonReaction react = new HydrocarbonReaction(i.Fluid);
					power.Value += react.TotalPower(i);
				}
				return power;
			}
		}

		/// <summary>
		/// Setting false while already hidden does nothing, not even a change notification; any
		/// other assignment updates the viewport, label and notification.
		/// </summary>
		[Category("Appearance")]
		[Description("The visibility of the inflow in the main window.")]
		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible == true || value == true)
				{
					visible = value;
					if (AppViewModel.Viewport != null)
						AppViewModel.Viewport.AddRemoveEntities(this.Entities, this.Layer, visible);
					this.NotifyChanged("Visible");

					if (!visible)
					{
						if (Label != null)
							Label.Visible = false;
					}
					else
					{
						// Reassigning LabelVisible reruns its setter, which shows the label again
						// only if labelVisible was true.
						if (Label != null)
							this.LabelVisible = labelVisible;
					}
					AppViewModel.InvalidateViewport();
				}
			}
		}

		/// <summary>
		/// Highlighting paints every entity in the project's auto-highlight color; removing it
		/// restores EntityColor, not the group-derived color.
		/// </summary>
		[Browsable(false)]
		public bool Highlighted
		{
			get { return highlighted; }
			set
			{
				highlighted = value;
				if (Entities != null)
				{
					Entities.ForEach(e =>
					{
            e.Color = highlighted ? CFDProject.CurrentCFDProject.ProjectSettings.AutoHighlightColor : this.EntityColor;
					});
				}

				this.NotifyChanged("Highlighted");
				AppViewModel.InvalidateViewport();
			}
		}

		/// <summary>
		/// Reads the viewport each time, so it needs AppViewModel.Viewport to be set.
		/// </summary>
		[Browsable(false)]
		internal Layer Layer
		{
			get { return AppViewModel.Viewport.InflowLayer; }
		}

		[Category("Appearance")]
		[DisplayName("Color")]
		[Description("The color of the inflow in the main window.")]
		public Color EntityColor
		{
			get { return entityColor; }
			set
			{
				entityColor = value;
        this.NotifyChanged("EntityColor");

				if (Entities != null)
				{
					Entities.ForEach(e =>
					{
						e.Color = this.EntityColor;
					});
				}
				AppViewModel.InvalidateViewport();
			}
		}

		/// <summary>
		/// When colored by group, a change of group recolors the entities at once; every group
		/// listener is notified either way.
		/// </summary>
		[Category("Information")]
		[DisplayName("Group")]
		[Description("The group that the inflow belongs to.")]
		[PropertyOrder(2)]
		public LeakGroup Group
		{
			get { return group ?? LeakGroup.NullGroup; }
			set
			{
				group = value;

				this.NotifyChanged("Group");
				if (ColorMethod == GroupColorSystem.Group)
					SetEntityColor();	//Group color has changed

				LeakGroup.NotifyGroupChanged();
			}
		}

		/// <summary>
		/// Changing the method also refreshes the property grid, because the object is re-asserted
		/// there, and then recolors the entities.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Color Method")]
		[Description("Set how the monitor is colored.")]
		[PropertyOrder(4)]
		public GroupColorSystem ColorMethod
		{
			get { return colorMethod; }
			set
			{
				colorMethod = value;
				RaiseAndRefreshPropertyGrid("ColorMethod");
				SetEntityColor();
			}
		}

		[Browsable(false)]
		internal devDept.Eyeshot.Labels.LeaderAndText PreviewLabel { get; set; }

		[Browsable(false)]
		public StickyNoteCollection StickyNotes
		{
			get { return stickyNotes; }
			set
			{
				stickyNotes = value;
				this.NotifyChanged("StickyNotes");
			}
		}

		/// <summary>
		/// True only when a current project with an HVAC collection exists and this inflow is in
		/// its Inflows or its HVAC list; many redraws are skipped when this is false.
		/// </summary>
		[Browsable(false)]
		internal bool InProject
		{
			get
			{
				return CFDProject.CurrentCFDProject != null && CFDProject.CurrentCFDProject.HVAC != null && (CFDProject.CurrentCFDProject.Inflows.Contains(this) || CFDProject.CurrentCFDProject.HVAC.Contains(this));
			}
		}

		/// <summary>
		/// In use means it is in the project and at least one simulation contains it.
		/// </summary>
		[Browsable(false)]
		public bool InUse
		{
			get { return this.InProject && this.LinkedSimulations.Count > 0; }
		}

		/// <summary>
		/// True only if a linked simulation has a live Simulation whose status is Initializing or
		/// Running.
		/// </summary>
		[Browsable(false)]
		internal bool InActiveUse
		{
			get
			{
				if (this.InProject)
					return this.LinkedSimulations.Any(s => (s.Simulation != null && (s.Simulation.Status.HasFlag(SimulationStatus.Initializing) || s.Simulation.Status.HasFlag(SimulationStatus.Running))));
				return false;
			}
		}

		/// <summary>
		/// A fresh list is built on each read by scanning all project simulations.
		/// </summary>
		[Browsable(false)]
		internal List<CFDSimulationWrapper> LinkedSimulations
		{
			get
			{
				return CFDProject.CurrentCFDProject.AllSimulations.Where(s => s.ContainsInflow(this)).ToList();
			}
		}

		[Browsable(false)]
		internal List<Entity> Entities
		{
			get { return entities; }
			set { entities = value; }
		}

		//////////////////////////
		/// Commands
		////////////////////////
		[Browsable(false)]
		public ICommand RemoveCommand
		{
			// Each read builds a new DelegateCommand bound to this instance.
			get { return new DelegateCommand(this.Remove); }
		}
		[Browsable(false)]
		public ICommand LookAtCommand
		{
			get { return new DelegateCommand(this.LookAt); }
		}
		[Browsable(false)]
		public ICommand ToggleLabelCommand
		{
			get { return new DelegateCommand(this.ToggleLabel); }
		}
		[Browsable(false)]
		public ICommand ViewTransientProfileCommand
		{
			get { return new DelegateCommand(this.ViewTransientProfile); }
		}
		[Browsable(false)]
		public ICommand SetGroupCommand
		{
			get { return new DelegateCommand(this.SetGroup); }
		}
		[Browsable(false)]
		public ICommand ClearGroupCommand
		{
			get { return new DelegateCommand(this.ClearGroup); }
		}

		//////////////////////////
		/// Abstract/Virtual methods
		///////////////////////////
		[Browsable(false)]
		public bool IsUpToDate { get; set; }

		/// <summary>
		/// Subclasses may point this at another collection; the base uses the project's Inflows.
		/// </summary>
		[Browsable(false)]
		internal virtual ObservableCollection<Inflow> Container
		{
			get { return CFDProject.CurrentCFDProject.Inflows; }
		}

		/// <summary>
		/// False unless the site's ground level is confirmed; then true when the surface center
		/// lies below it.
		/// </summary>
		[Browsable(false)]
		public virtual bool BelowGroundLevel
		{
			get { return CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed && FlowSurface.Center.Z < CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value; }
		}

		/// <summary>
		/// The boundary velocity and temperature feed the Froude number, the time-step limit and
		/// the inlet built by CreateBoundaryConditions.
		/// </summary>
		[Browsable(false)]
		internal abstract Insight.Common.Units.Temperature BoundaryConditionTemperature { get; }

		[Browsable(false)]
		internal abstract Speed BoundaryConditionVelocity { get; }

		/// <summary>
		/// Returns whether or not this inflow is of the same type and has the same source conditions as another. Mass flow rate does not determine sameness
		/// </summary>
		/// <param name="another">Other inflow</param>
		/// <returns>Whether or not they are the same</returns>
		internal abstract bool HasSameConditionsAs(Inflow another);

		/// <summary>
		/// String with which to notify tooltips.
		/// </summary>
		[Browsable(false)]
		public abstract string ToolTipSummary { get; }

		/// <summary>
		/// Every setter here sends its change notification through this subclass hook.
		/// </summary>
		internal abstract void NotifyChanged(string propertyName);

		/// <summary>
		/// The info label shows only when this flag and Visible are both true.
		/// </summary>
		[Browsable(false)]
		public bool InfoLabelVisible
		{
			get { return infoLabelVisible; }
			set
			{
				infoLabelVisible = value;
				if (AppViewModel.Viewport != null)
					AppViewModel.Viewport.SetLabelVisibility(InfoLabel, value && this.Visible);
			}
		}

		[Browsable(false)]
		public devDept.Eyeshot.Labels.LeaderAndText InfoLabel
		{
			get { return infoLabel; }
			set { infoLabel = value; }
		}

		/// <summary>
		/// A single hover point at the surface center, which subclasses may extend.
		/// </summary>
		[Browsable(false)]
		public virtual List<LengthPoint3D> HoverPoints 
		{
			get
			{
				return new List<LengthPoint3D>(){this.FlowSurface.Center };
			}	
		}

		//////////////////////////
		/// Methods
		///////////////////////////
		public void Remove(object param)
		{
			// silent is true only for an in-use inflow when param is the boolean false; any other
			// param gives false.
			bool silent = this.InUse && param is bool && !(bool)param;
			Remove(new List<Inflow>() { this }, silent);
		}

		/// <summary>
		/// Removes the given inflows and any simulations that use them, after checks and
		/// confirmations; it stops early with a message when any check fails.
		/// </summary>
		internal static void Remove(List<Inflow> inflows, bool silent = false)
		{
			// Inflows not in the current project are dropped first, so later steps only touch
			// project members.
			inflows = inflows.Where(inf => inf.InProject).ToList();

			// Any simulation sharing at least one inflow with the list will be deleted along with
			// it.
			var sims = CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.Inflows.Intersect(inflows).Count() > 0).ToList();

			// A running simulation blocks the whole removal; nothing is changed.
			if (sims.Any(w => w.IsRunning))
			{
				InsightApp.IssueInfo("Inflows cannot be removed when a simulation that is using them is currently running.", "Inflow Removal");
				return;
			}

			// Collects the groups that stay in the project, so removing a member of a group that
			// stays is refused below.
			var groupsNotForRemoval = CFDProject.CurrentCFDProject.Inflows.Where(i => i is InflowGroup).Except(inflows).Select(i => i as InflowGroup).ToList();
			if (inflows.Any(i => !(i is InflowGroup) && groupsNotForRemoval.Any(g => g.Inflows.Contains(i))))
			{
				InsightApp.IssueInfo("Inflows cannot be removed if they are part of an inflow group, and their inflow group has not been selected for removal.", "Inflow Removal");
				return;
			}

			// Two confirmations are needed only when simulations would be deleted; any answer but
			// Yes to either one cancels with nothing changed.
			if (sims.Count > 0)
			{
				if (InsightApp.IssueYesNoCancelWarning("Some inflows have have been selected for removal in use.\n\nRemoving them will also delete the simulations that use them.\n\nContinue?", "Data Removal Warning") != System.Windows.MessageBoxResult.Yes)
					return;
				// Example: 3 simulations give the message "3 simulations are about to be
				// removed…"; 1 gives "1 simulation…".
				if (InsightApp.IssueYesNoCancelWarning(sims.Count.ToString() + " simulation" + (sims.Count > 1 ? "s" : "") + " are about to be removed from the project.\n\nContinue?", "Data Removal Warning") != System.Windows.MessageBoxResult.Yes)
					return;
			}

			CFDSimulationWrapper.Remove(sims);

			// New collections are assigned rather than edited in place, so listeners on these
			// properties see a replacement.
			CFDProject.CurrentCFDProject.Inflows = new ObservableCollection<Inflow>(CFDProject.CurrentCFDProject.Inflows.Except(inflows));
			CFDProject.CurrentCFDProject.HVAC = new ObservableCollection<Inflow>(CFDProject.CurrentCFDProject.HVAC.Except(inflows));

			// Entities and labels are gathered from the removed inflows so the viewport drops
			// their drawings too.
			var entities = inflows.SelectMany(inf => inf.Entities).ToList();
			var labels = inflows.Select(inf => inf.Label).ToList();

			AppViewModel.Viewport.RemoveEntities(entities, false);
			AppViewModel.Viewport.RemoveLabels(labels.ToList<devDept.Eyeshot.Labels.Label>(), false);
			AppViewModel.InvalidateViewport();
			LeakGroup.NotifyGroupChanged();
			CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
		}

		/// <summary>
		/// Redraws the inflow in red on the preview layer on the UI thread; the old entities are
		/// removed before GenerateEntities replaces the list, and the new ones are added after.
		/// </summary>
		public void Preview()
		{
			InsightApp.InUIThread(() =>
			{
				AppViewModel.Viewport.AddRemoveEntitiesSync(this.Entities, AppViewModel.Viewport.PreviewLayer, false, false);
				GenerateEntities(Color.Red);
				AppViewModel.Viewport.AddRemoveEntitiesSync(this.Entities, AppViewModel.Viewport.PreviewLayer, true, false);

				if (PreviewLabel != null)
				{
					PreviewLabel.AnchorPoint = this.FlowSurface.Center;
					PreviewLabel.Visible = true;
				}
				AppViewModel.InvalidateViewport();
			});
		}

		/// <summary>
		/// Draws the arrow at the surface center along the surface normal.
		/// </summary>
		internal virtual Entity GetArrow(Color color, double length = 1.0, bool reversed = false)
		{
			return this.GetArrow(color, this.FlowSurface.Center , this.FlowSurface.Normal, length, reversed);
		}

		/// <summary>
		/// Builds an arrow mesh. A shaft of radius 0.05·length runs 0.65·length, then a head of
		/// radius 0.15·length runs the remaining 0.35·length; for length 1 these are 0.05, 0.65,
		/// 0.15 and 0.35.
		/// </summary>
		internal virtual Entity GetArrow(Color color, Point3D center, Vector3D normal, double length = 1.0, bool reversed = false)
		{
			double arrowHeadCylinderRadius = 0.05 * length;
			double heightToHeadRadius = 0.65;
			double arrowHeadConeRatio = 3.0;

			Mesh meshArrow = new Mesh();
			try
			{
				// Not reversed, the arrow starts at the center and points along the normal.
				// Reversed, it starts at center + normal·length and points back, so its tip ends
				// at the center.
				if (!reversed)
					meshArrow = Mesh.CreateArrow(center, normal * length,
					   arrowHeadCylinderRadius, length * heightToHeadRadius, arrowHeadConeRatio * arrowHeadCylinderRadius, (1 - heightToHeadRadius) * length, 20, meshNatureType.Smooth, default(meshEdgeStyleType));
				else
					meshArrow = Mesh.CreateArrow(center + normal * length, normal.Reversed(),
				arrowHeadCylinderRadius, length * heightToHeadRadius, arrowHeadConeRatio * arrowHeadCylinderRadius, (1 - heightToHeadRadius) * length, 20, meshNatureType.Smooth, default(meshEdgeStyleType));
			}
			catch(Exception)
			{
			}

			// If CreateArrow throws, the empty Mesh made before the try is colored and returned
			// instead.
			meshArrow.Color = color;
			meshArrow.ColorMethod = colorMethodType.byLayer;
			return meshArrow;
		}

		/// <summary>
		/// Uses the color chosen by ColorMethod and Group.
		/// </summary>
		internal void GenerateEntities()
		{
			this.GenerateEntities(this.GetEntityColor());
		}

		/// <summary>
		/// Replaces the whole Entities list; callers that show entities must remove the old list
		/// from the viewport before calling this.
		/// </summary>
		internal virtual void GenerateEntities(Color color)
		{
			Entities = GetEntities(color);
		}

		/// <summary>
		/// Builds the inflow mesh only when none exists, unless force is set; it is skipped when
		/// there is no surface.
		/// </summary>
		internal virtual void GenerateInflowEntity(bool force = false)
		{
			if (FlowSurface != null && (InflowEntity == null || force))
				InflowEntity = new InflowMesh(FlowSurface.CreateSurface());
		}

		/// <summary>
		/// Recolors the current entities in place; invalidate can be false so batch callers redraw
		/// once at the end.
		/// </summary>
		internal void SetEntityColor(bool invalidate = true)
		{
			var col = GetEntityColor();
			if (Entities != null)
			{
				foreach (var e in Entities)
					e.Color = col;
				if (invalidate)
					AppViewModel.InvalidateViewport();
			}
			this.NotifyChanged("EntityColor");
		}

		internal Color GetEntityColor()
		{
			// Example: EntityColor with alpha 128 and a blue group gives blue at alpha 128.
			if (ColorMethod == GroupColorSystem.Group && Group != null)
				return Color.FromArgb(EntityColor.A, Group.Color);
			else
				return EntityColor;
		}

		/// <summary>
		/// An invalid surface yields an empty list; otherwise it returns the surface mesh and an
		/// arrow, both colored by layer.
		/// </summary>
		internal virtual List<Entity> GetEntities(Color color)
		{
			if(FlowSurface.IsValid())
			{ 
				var flowMesh = FlowSurface.CreateSurface();
				flowMesh.Color = color;
				flowMesh.ColorMethod = colorMethodType.byLayer;

				// Arrow length is twice the characteristic length capped at 1; L = 0.3 gives 0.6,
				// and L = 0.8 gives 1.0.
				var arrow = GetArrow(color, Math.Min(2 * FlowSurface.CharacteristicLength, 1.0));
				return new System.Collections.Generic.List<Entity>() { flowMesh, arrow };
			}
			else
				return new System.Collections.Generic.List<Entity>();
		}

		/// <summary>
		/// Builds the main label at the surface center and a preview label at the origin; Preview
		/// later moves the preview label to the center.
		/// </summary>
		internal void InstantiateLabels(string previewName)
		{
			InsightApp.InUIThread(() =>
			{
				this.Label = ProjectOptions.DefaultLabel(new LengthPoint3D(this.FlowSurface.Center), this.Name, true);
				this.PreviewLabel = ProjectOptions.DefaultLabel(new devDept.Geometry.Point3D(0, 0, 0), name, true);
				AppViewModel.InvalidateViewport();
			});
		}

		internal void SetTemporaryVisibility(bool visibility)
		{
			SetTemporaryVisibility(visibility, visibility);
		}

		/// <summary>
		/// Only the first call saves the current visibility, so nested calls keep the state from
		/// before the first change.
		/// </summary>
		internal void SetTemporaryVisibility(bool visibility, bool labelVisibility)
		{
			if (!temporaryVisibilitySet) 
			{
				wasVisible = this.Visible;
				labelWasVisible = this.LabelVisible;
				temporaryVisibilitySet = true;
			}

			if (visibility != this.Visible)
				this.Visible = visibility;
			if (labelVisibility != this.LabelVisible)
				this.LabelVisible = labelVisibility;
		}

		/// <summary>
		/// Restores the saved state and clears the flag, so the next SetTemporaryVisibility saves
		/// afresh.
		/// </summary>
		internal void ReturnFromTemporaryVisibility()
		{
			if (this.Visible != wasVisible) 
				this.Visible = wasVisible;
			if (this.LabelVisible != labelWasVisible)
				this.LabelVisible = labelWasVisible;
			temporaryVisibilitySet = false;
		}

		/// <summary>
		/// The base does nothing; FlowSurface_ShapeChanged is the handler subclasses can attach.
		/// </summary>
		internal virtual void HookUpShapeChangedEvent()
		{ }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The three Calc hooks are empty in the base; Regen and deserialization call
		/// CalcProperties before drawing.
		/// </summary>
		internal virtual void CalcProperties()
		{ }

		internal virtual void CalcPropertiesFromFlowRate(MassFlowRate flowRate)
		{ }

		internal virtual void CalcPropertiesFromPower(Power power)
		{ }

		/// <summary>
		/// Properties are recomputed first so the new entities reflect them.
		/// </summary>
		internal virtual void Regen(bool forceInflowRegen = false)
		{
			CalcProperties();
			// The old entities are removed while Entities still refers to them, because
			// GenerateEntities then replaces the list.
			if (Visible && AppViewModel.Viewport != null)
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false);
			GenerateEntities();
			this.GenerateInflowEntity(forceInflowRegen);

			if (Label != null)
				Label.AnchorPoint = new devDept.Geometry.Point3D(FlowSurface.Center.X, FlowSurface.Center.Y, FlowSurface.Center.Z);

			// The new entities are added only when the inflow is visible and in the project.
			if (Visible && InProject && AppViewModel.Viewport != null)
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true);

			CreateInfoLabel();
			AppViewModel.InvalidateViewport();
		}

		public void OnDeserialization(Object sender)
		{
			OnDeserializationAction();
		}

		/// <summary>
		/// Restores state after deserialization: fluid first, then derived properties, then a
		/// forced rebuild of the inflow mesh.
		/// </summary>
		internal virtual void OnDeserializationAction()
		{
			if (this.Fluid != null)	//if this kills it, we got big problems
				this.Fluid.OnDeserialization(null);

			CalcProperties();
			GenerateInflowEntity(true);
			// Label settings run on the UI thread; Label is stored with the object and used
			// without a null check here.
			InsightApp.InUIThread(() => 
			{
				Label.Fill = true;
				Label.FillColor = Color.FromArgb(220, Color.White);

				CreateInfoLabel();
			});

			// If deserialized data left these fields null, they get defaults.
			if (StickyNotes == null)
				StickyNotes = new StickyNoteCollection();

			if (leakFrequency == null)
				leakFrequency = new Frequency(0);
		}

		/// <summary>
		/// Regenerates with a forced inflow-mesh rebuild, but only for inflows in the project.
		/// </summary>
		private void FlowSurface_ShapeChanged(object sender, EventArgs e)
		{
			if (this.InProject)
				Regen(true);
		}

		/// <summary>
		/// Runs after load to put the inflow back in the viewport. It builds entities, replaces the
		/// stored label with a fresh default label that keeps the old offset, and adds the entities
		/// if visible.
		/// </summary>
		internal void AddEntitiesAfterDeserialization()
		{
			// A color whose Name reads "0" is replaced by Chartreuse before the entities are
			// built, so they take the new color.
			if (this.EntityColor.Name == "0")
			{
				this.EntityColor = Color.Chartreuse;
			}
			GenerateEntities();
			// The old label is removed from the viewport first; Label is then replaced, and the
			// old object would no longer be reachable.
			AppViewModel.Viewport.RemoveLabel(Label, false);
			Label = ProjectOptions.DefaultLabel(new devDept.Geometry.Point3D(
							FlowSurface.Center.X, FlowSurface.Center.Y, FlowSurface.Center.Z), this.Name, Label.Offset, false);

			if (Visible && AppViewModel.Viewport != null)
				AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
			// Reassigning reruns the setter so the new label gets the right visibility.
			this.LabelVisible = this.LabelVisible;
		}

		/// <summary>
		/// Mark the nodes involved within the octree
		/// </summary>
		/// <param name="octree">The octree</param>
		internal virtual void PrepareNodes(Octrees.CFDOctree octree)
		{
			// Starts from the nodes the octree assigned to this inflow, with duplicates removed;
			// at the end the kept set replaces that list.
			var boundaryNodes = octree.InflowNodes[this].Distinct().ToList();
			List<Octrees.CFDNode> result = new List<Octrees.CFDNode>(boundaryNodes.Count);

			Point3D originInOctree = new Point3D();
			Vector3D normalInOctree = new Vector3D();

			// The center and normal are rotated about Z into the octree frame. x' = x·cos + y·sin,
			// y' = -x·sin + y·cos; at 90° the point (1, 0) maps to (0, -1).
			double sinAngleFromX = octree.Settings.SinAngleFromX;
			double cosAngleFromX = octree.Settings.CosAngleFromX;

			//Transform inflow origin and normal into the octree local coordinate space
			originInOctree.X = FlowSurface.Center.X * cosAngleFromX + FlowSurface.Center.Y * sinAngleFromX;
			originInOctree.Y = -FlowSurface.Center.X * sinAngleFromX + FlowSurface.Center.Y * cosAngleFromX;
			originInOctree.Z = FlowSurface.Center.Z;

			normalInOctree.X = FlowSurface.Normal.X * cosAngleFromX + FlowSurface.Normal.Y * sinAngleFromX;
			normalInOctree.Y = -FlowSurface.Normal.X * sinAngleFromX + FlowSurface.Normal.Y * cosAngleFromX;
			normalInOctree.Z = FlowSurface.Normal.Z;

			//Add all nodes that "face the entity" to the result - node's position minus the entity position, dotted with the normal should all be positive
			//or negative, because the respective normals point in the same direction (or opposite for inflows).
			result.AddRange(boundaryNodes.Where(n => TestForInclusion(n, originInOctree, normalInOctree)));
			// Node-stack members of the boundary nodes are tested on their own too, not only the
			// nodes that hold them.
			result.AddRange(boundaryNodes.Where(n => n.NodeStack != null).SelectMany(n => n.NodeStack.Where(ns => TestForInclusion(ns, originInOctree, normalInOctree))));

			//Check nodes that may be directly on the position of the entity (dot product is 0). 
			//In this case a node will be added if its stencil contains a node that would be added otherwise.
			Octrees.CFDNode neighbour;
			// Nodes excluded so far but lying exactly on the plane (after GetDotProduct's rounding
			// to 0) are kept if any of their 6 stencil neighbours was kept.
			foreach (var node in boundaryNodes.Except(result).ToList())
			{
				if (GetDotProduct(node, originInOctree, normalInOctree) == 0)
				{
					for (int i = 0; i < 6; i++)
					{
						neighbour = node.Stencil.GetNode(i);
						if (neighbour != null && result.Contains(neighbour))
						{
							result.Add(node);
							break;
						}
					}
				}
			}

			//check if any of the nodes are internal boundaries - if so, might have to set free slip
			//this only applies for inflow and exhaust - as they have directed flow also
			var internalBoundaryCheck = new List<Octrees.CFDNode>();
			// For each kept node, up to three neighbours on the normal's side are checked for
			// internal boundaries. The first such neighbour that passes the stack-aware inclusion
			// test is queued and ends the search for that node; ones that fail are made free slip.
			foreach (var node in result)
			{
				for (int i = 0; i < 3; i++)	//just - X, Y, Z 
				{
					// The side for each axis comes from the sign of the rotated normal's
					// component.
					neighbour = node.Stencil.GetNode(i, normalInOctree[i] > 0);		//note >0 for x and y are not necessarily valid, as the octree is rotated
					if (neighbour != null && neighbour.IsInternalBoundary)
					{
						if (TestForInclusion(neighbour, originInOctree, normalInOctree, true))
						{
							internalBoundaryCheck.Add(neighbour);
							break;
						}
						else
						{
							neighbour.IsFreeSlip = true;
						}
					}
				}
			}

			result.AddRange(internalBoundaryCheck);
			result.AddRange(internalBoundaryCheck.Where(n => n.NodeStack != null).SelectMany(n => n.NodeStack.Where(ns => TestForInclusion(ns, originInOctree, normalInOctree))));

			// A node can be added both directly and through a stack or neighbour, so duplicates
			// are removed.
			result = result.Distinct().ToList();

			// Set the wall normals of the nodes that were newly included as boundaries
			// and set all the other remaining boundary nodes to free slip 
			List<Octrees.CFDNode> toSetMultiplier = boundaryNodes.Except(result).ToList();
			// Every boundary node not kept gets the reversed normal as wall normal and becomes
			// free slip, along with its sibling and stack members.
			toSetMultiplier.ForEach(n => n.WallNormal = new Maths.Vector3F(-normalInOctree.X, -normalInOctree.Y, -normalInOctree.Z));
			foreach (var n in toSetMultiplier)
			{
				n.IsFreeSlip = true;
				if (n.Sibling != null)
					n.Sibling.IsFreeSlip = true;
				if (n.NodeStack != null)
					n.NodeStack.ForEach(ns => ns.IsFreeSlip = true);
			}

			// Kept nodes lose the InternalBoundary flag before the list is stored back under this
			// inflow.
			result.ForEach(n => n.Type &= ~Octrees.NodeType.InternalBoundary);
			octree.InflowNodes[this] = result;
		}

		/// <summary>
		/// For each axis where the normal is non-zero, the stencil neighbour on the normal's side
		/// is checked; a signed distance of 0 or more includes the node. Example: normal (0, 0, 1)
		/// checks only axis 2. With testNodeStacks, stack members' neighbours count as well.
		/// </summary>
		internal virtual bool TestForInclusion(Octrees.CFDNode node, Point3D originInOctree, Vector3D normalInOctree, bool testNodeStacks = false)
		{
			var stencil = node.Stencil;

			for (int i = 0; i < 3; i++)	//just - X, Y, Z -  i.e. in 2D - left right up down
			{
				if (normalInOctree[i] != 0)
				{
					var n = stencil.GetNode(i, normalInOctree[i] > 0);
					if (n != null && GetDotProduct(n, originInOctree, normalInOctree) >= 0)
						return true;
					if (testNodeStacks && node.NodeStack != null)
					{
						foreach (var ns in node.NodeStack)
						{
							n = ns.Stencil.GetNode(i, normalInOctree[i] > 0);
							if (n != null && GetDotProduct(n, originInOctree, normalInOctree) >= 0)
								return true;
						}
					}
				}
			}

			return false;
		}

		internal double GetDotProduct(Octrees.CFDNode node, Point3D originInOctree, Vector3D normalInOctree)
		{
			// The result is the signed distance from the inflow plane. Anything within about 1e-6
			// of the plane becomes exactly 0, so with normal (0, 0, 1) a node 5e-7 above the
			// origin counts as on the plane.
			const double epsilon = 1e-6f;
			double x = node.Position.X - originInOctree.X;
			double y = node.Position.Y - originInOctree.Y;
			double z = node.Position.Z - originInOctree.Z;

			double dotProduct = Utilities.DotProduct(normalInOctree, x, y, z);

			if (Math.Abs(dotProduct) < epsilon)
				return 0f;
			else
				return dotProduct;
		}

		/// <summary>
		/// The base adds no source terms; subclasses may add them to the given equation.
		/// </summary>
		internal virtual void AddSources(CFDSimulation simulation, TransportEquation e)
		{ }


		/// <summary>
		/// Return a function that gets the relevant boundary nodes from a octree
		/// </summary>
		internal Func<Octrees.CFDOctree, List<Octrees.CFDNode>> BoundaryNodeFunc()
		{
			// The returned function reads the octree's inflow nodes only when called, so it sees
			// whatever PrepareNodes stored last.
			return (Octrees.CFDOctree octree) =>
				{
					return octree.InflowNodes[this];
				};
		}

		/// <summary>
		/// Builds one inlet whose velocity vector is the surface normal, turned into the octree
		/// frame, times the boundary velocity.
		/// </summary>
		internal virtual List<BoundaryCondition> CreateBoundaryConditions(CFDSimulation simulation)
		{
      BoundaryNodeReference reference = new BoundaryNodeReference(simulation, BoundaryNodeReferenceType.Inflow, new List<Object>() { this });
			// The domain angle is given in degrees and converted to radians for the frame change.
			float angleFromX = (float)Utilities.deg2rad(simulation.AssociatedWrapper.DomainAngleFromX);
			var normalInOctree = Utilities.FromGlobalToOctree(this.FlowSurface.Normal, angleFromX);
			var inflowInlet = new Inlet(simulation, reference, Name + " Inlet Boundary", new Maths.Vector3F(normalInOctree * (float)this.BoundaryConditionVelocity.Value), (float)this.BoundaryConditionTemperature.Value, this.Fluid);
			return new List<BoundaryCondition>() { inflowInlet };
		}

		/// <summary>
		/// Null means no custom division; CustomNodeInclusion is likewise empty in the base.
		/// </summary>
		internal virtual System.Action<List<Octrees.CFDVoxel>> CustomDivideFunction(Octrees.CFDOctree octree)
		{
			return null;
		}

		internal virtual void CustomNodeInclusion(Octrees.CFDOctree octree)
		{ }

		/// <summary>
		/// A plain inflow expands to itself; group-like subclasses may return their members.
		/// </summary>
		internal virtual List<Inflow> ExpandInflows()
		{
			return new List<Inflow>() { this };
		}

		/// <summary>
		/// Puts the inflow's fluid first, then, if it is a mixture and components are requested,
		/// each component.
		/// </summary>
		internal virtual List<Fluid> GetAllFluids(bool includeComponents = true)
		{
			List<Fluid> result = new List<Fluid>() { this.Fluid };
			if (includeComponents && this.Fluid is FluidMixture)
				result.AddRange((this.Fluid as FluidMixture).Components);
			return result;
		}


		/// <summary>
		/// Get the highest level required by this inflow, from its characteristic length and settings
		/// </summary>
		/// <param name="settings">The CFD octree settings being used</param>
		/// <param name="limitBySettings">If true this value will be pegged to the maximum level in the current settings</param>
		/// <returns>The highest level required</returns>
		internal virtual int GetMaxLevel(Octrees.CFDOctreeSettings settings, bool limitBySettings = true)
		{
			//start with the boundary required voxel size
			var chrLengthAdjust = this.CharacteristicLength;
			// The target voxel is one sixteenth of the characteristic length; the level is how
			// many halvings of the largest voxel reach it.
			var voxelSizeRequired = chrLengthAdjust / 16;
			// Example: L = 1 and VoxelMaxSize = 32 give a target of 0.0625, a ratio of 512, log2
			// 9, so level 9.
			var maxLevel = (int)Math.Ceiling(Math.Log(settings.VoxelMaxSize / voxelSizeRequired) / Math.Log(2));
			// With limitBySettings the level is capped at the settings' MaxLevel; without it the
			// raw value is returned.
			if (limitBySettings && maxLevel > settings.MaxLevel)
				maxLevel = settings.MaxLevel;

			return maxLevel;
		}

		/// <summary>
		/// Get the adaption length to use for an octree
		/// </summary>
		/// <param name="simulation">The simulation to use for info in the adaption equation</param>
		internal virtual double GetAdaptionLength(CFDSimulation simulation)
		{
			// The base ignores the simulation and uses the characteristic length.
			return this.CharacteristicLength;
		}


		/// <summary>
		/// Get the equivalent divide factor in m
		/// </summary>
		/// <param name="octree">The octree being queried</param>
		/// <param name="s">The scalar being examined</param>
		/// <param name="factor">The base divide factor</param>
		/// <returns>The divide factor (alpha) for this inflow, considering scalar's it might be relevant to</returns>
		internal virtual double GetEquivalentDivideFactor(Octrees.CFDOctree octree, Scalar s, double factor)
		{
			// An unrelated scalar keeps the base factor unchanged.
			if (!this.AdaptionScalarIsAssociated(octree, s))
				return factor;

			// Example: factor 2, adaption length 1 and VoxelMaxSize 32 give 0.0625.
			return factor * this.GetAdaptionLength(octree.AssociatedSimulation) / octree.Settings.VoxelMaxSize;
		}

		/// <summary>
		/// Decides if refinement for scalar s should consider this inflow. In a multi-component
		/// run, the first mapping to s decides; passive scalars count for air; then the
		/// simulation's explicit transport lists are checked.
		/// </summary>
		internal virtual bool AdaptionScalarIsAssociated(Octrees.CFDOctree octree, Scalar s)
		{
			//For multi-component simulations if the inflow is the unmixed air we are not interested in it, as it has no effect
			//Also if the inflow fluid is a part of the reaction which is relevant to the simulation, or a component of the fluid within the reaction which is being transported as a scalar
			// Then we also are interested in it
			// e.g. in a reaction which goes X + O2 -> Y + O2, O2 is transported as a scalar, and a different fluid with kero as only component is released, don't adapt on it
			bool scalarIsAssociated = false;
			// Only the first component mapping whose scalar equals s is looked at; the loop breaks
			// after it.
			if (octree.AssociatedSimulation != null && octree.AssociatedSimulation.IsMultiComponent)
			{
				var reaction = octree.AssociatedSimulation.Settings.Reaction; //may be null
				// When the inflow's fluid is the reaction's base fluid, a component it lacks can
				// still count through the reaction.
				bool baseReact = reaction != null && reaction.BaseFluid.Equals(this.Fluid);
				foreach (var fluidMapping in octree.AssociatedSimulation.MultiComponentScalarAssignments)
				{
					if (fluidMapping.Value == s)
					{
						scalarIsAssociated = this.Fluid.Contains(fluidMapping.Key);
						if (scalarIsAssociated || !baseReact)  //No need any further
							break;
						// Reached only when the fluid lacks the component and baseReact is true,
						// so reaction is not null here.
						scalarIsAssociated = reaction.FluidIsAssociated(fluidMapping.Key);
						break;
					}
				}
			}

			// The passive scalar is always linked to an air inflow, even outside multi-component
			// runs.
			if (s == Scalar.Passive && this.Fluid.Equals(Fluid.Air))
				scalarIsAssociated = true;

			//In complex simulations by default all inflows will be transported, otherwise can specify inflows to be transported for each scalar
			if (!scalarIsAssociated && octree.AssociatedSimulation != null && octree.AssociatedSimulation.AdaptionTransportScalars != null)
				scalarIsAssociated = octree.AssociatedSimulation.AdaptionTransportScalars.Any(kvp => kvp.Key == s && kvp.Value.Contains(this));

			// Without any match it stays false, so GetEquivalentDivideFactor returns the base
			// factor.
			return scalarIsAssociated;
		}

		/// <summary>
		/// Example: L = 2 gives 0.5 when the Froude number is below 1, and 20 otherwise.
		/// </summary>
		internal virtual double GetRadiationVoxelSize()
		{
			//use a larger radiation voxel size if this is a low Froude number fire
			return ((this.FroudeNumber < 1.0) ? 0.25 : 10) * this.CharacteristicLength;
		}

		//events
		private void ToggleLabel(object obj)
		{
			this.LabelVisible = !this.LabelVisible;
		}

		/// <summary>
		/// Selects a new camera named after the inflow, aimed at the surface center at distance 10,
		/// keeping the current rotation, projection, focal length and zoom.
		/// </summary>
		internal void LookAt(object obj)
		{
			ViewCamera vc = new ViewCamera(Name + " cam", false, new devDept.Geometry.Point3D(FlowSurface.Center),
			10, AppViewModel.Viewport.Camera.Rotation, AppViewModel.Viewport.Camera.ProjectionMode, AppViewModel.Viewport.Camera.FocalLength, AppViewModel.Viewport.Camera.ZoomFactor);

			Project.Current.SelectedCamera = vc;
		}

		internal virtual void ViewTransientProfile(object obj)
		{
		}

		/// <summary>
		/// Turning on with othersOff first clears every other highlight in the project; turning off
		/// touches only this inflow.
		/// </summary>
		public void Highlight(bool on, bool othersOff = true)
		{
			if (on && othersOff)
			{
				//Turn off the highlight status of all other objects
				CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);
			}
			this.Highlighted = on;
		}

		/// <summary>
		/// Notifies the change, then re-asserts this object in the property grid so the displayed
		/// values refresh.
		/// </summary>
		private void RaiseAndRefreshPropertyGrid(string property)
		{
			NotifyChanged(property);
			AppViewModel.CurrentBase.AssertObject(this);
		}

		/// <summary>
		/// Returns true with a reduced step only for the step that crosses the shutdown time:
		/// elapsed is past it and elapsed minus the step is before it.
		/// </summary>
		internal virtual bool TryGetTimestepRestriction(float elapsedTime, float timeStep, out float adjustedTimeStep)
		{
			adjustedTimeStep = float.MaxValue;
			// Example: shutdown 10 s, elapsed 10.2 and step 0.5 means 9.7 < 10 < 10.2, so the step
			// is limited.
			if (this.HasShutdown && elapsedTime > ShutdownTime.Value && elapsedTime - timeStep < ShutdownTime.Value)
			{
				//This timestep goes over the shutdown time, restrict the time step so simulation stops exactly when the inflow switches off
				float ts = GetTimestepFromCourantNumber(5.0, 0.1);	//common parameters that must not make ts too large - magic numbers!
				if (ts < adjustedTimeStep)
					adjustedTimeStep = ts;
			}
			// True means adjustedTimeStep holds a limit; false leaves it at float.MaxValue.
			return !(adjustedTimeStep == float.MaxValue);
		}

		/// <summary>
		/// Returns Co · multiplier · L / velocity; Co 5, multiplier 0.1, L 1 and velocity 10 give
		/// 0.05.
		/// </summary>
		internal virtual float GetTimestepFromCourantNumber(double Co = 1.0f, double lengthMultiplier = 0.1)
		{
			return (float)(Co * lengthMultiplier * this.CharacteristicLength / this.BoundaryConditionVelocity.Value);
		}

		internal virtual bool FluidIsAir()
		{
			return this.Fluid.Equals(Insight.CFD.Fluid.Air);
		}

		/// <summary>
		/// The update flag is not used; every translation goes through Transform, which
		/// regenerates.
		/// </summary>
		public void Translate(double dx, double dy, double dz, bool update = false)
		{
			Translation tx = new Translation(dx, dy, dz);
			this.Transform(tx);
		}

		/// <summary>
		/// Moves the surface, keeps the preview label on its center, refreshes the property grid
		/// and forces a full regeneration including the inflow mesh.
		/// </summary>
		internal virtual void Transform(Transformation xform)
		{
			this.FlowSurface.Transform(xform);

			if (this.PreviewLabel != null)
				this.PreviewLabel.AnchorPoint = this.FlowSurface.Center;

			this.NotifyChanged("FlowSurface");
			RenderingViewModel.Current.ReassertItemInPropertyGrid(this);
			this.Regen(true);
		}

		/// <summary>
		/// Builds a new info label at the surface center, or at the origin when there is no
		/// surface, offset 30 units left and not selectable.
		/// </summary>
		internal virtual void CreateInfoLabel()
		{
			var center = this.FlowSurface != null && this.FlowSurface.Center != null ? this.FlowSurface.Center : new Point3D();
			InfoLabel = ProjectOptions.DefaultLabel(new Point3D(center.X, center.Y, center.Z), this.GetInfoString(), new Vector2D(-30, 0), 
				Color.White, Color.FromArgb(150, Color.Black), FontStyle.Bold, true);
			InfoLabel.Alignment = ContentAlignment.TopRight;
			InfoLabel.Selectable = false;
		}

		/// <summary>
		/// Creates the label when it is missing; otherwise only its text changes.
		/// </summary>
		internal void UpdateInfoText()
		{
			if (InfoLabel == null)
			{
				CreateInfoLabel();
				return;
			}
			InfoLabel.Text = GetInfoString();
		}

		internal virtual string GetInfoString()
		{
			// Three lines: name, mass flow rate, and the surface center, or an empty last line
			// without a surface.
			return this.Name + "\n" + this.MassFlowRate.ToString() +	"\n" + (FlowSurface != null && FlowSurface.Center != null ? this.FlowSurface.Center.ToString() : "");
		}

		private void SetGroup(object obj)
		{
			var group = obj as LeakGroup;
			// Assigns only when the group differs, so the Group setter's notifications and
			// recoloring are skipped otherwise.
			if (group != Group)
				this.Group = group;
		}

		/// <summary>
		/// Passes null, which the Group getter then shows as LeakGroup.NullGroup.
		/// </summary>
		private void ClearGroup(object obj)
		{
			this.SetGroup(null);
		}

		/// <summary>
		/// Batch version of the Visible setter that writes the field directly, so the viewport is
		/// invalidated once at the end.
		/// </summary>
		internal static void SetVisibility(List<Inflow> inflows, bool value)
		{
			// Only inflows whose visibility differs are changed.
			var toChange = inflows.Where(m => !(m.Visible == value)).ToList();
			foreach (var m in toChange)
			{
				m.visible = value;
				if (AppViewModel.Viewport != null)
					AppViewModel.Viewport.AddRemoveEntities(m.Entities, m.Layer, value, false);
				m.NotifyChanged("Visible");
			}

			// Labels are updated after all entities: hidden when value is false, otherwise
			// restored to each inflow's LabelVisible flag.
			foreach (var m in toChange)
			{
				if (!value)
				{
					if (m.Label != null)
						m.Label.Visible = false;
				}
				else
				{
					if (m.Label != null)
						m.Label.Visible = m.LabelVisible;
				}
			}
			AppViewModel.InvalidateViewport();
		}

		internal static void SetColorMethod(List<Inflow> inflows, GroupColorSystem method)
		{
			// Only inflows with a different method are changed; the setter recolors with a redraw,
			// then SetEntityColor(false) recolors again without one.
			foreach (var m in inflows.Where(m => !(m.ColorMethod == method)).ToList())
			{
				m.ColorMethod = method;
				m.SetEntityColor(false);
			}
			AppViewModel.InvalidateViewport();
		}

		internal static List<Inflow> ExpandList(List<Inflow> inflows)
		{
			// A null list gives an empty list; otherwise each inflow is replaced by its expansion,
			// in order.
			if (inflows != null)
				return inflows.SelectMany(i => i.ExpandInflows()).ToList();
			else
				return new List<Inflow>();
		}
	}

}
