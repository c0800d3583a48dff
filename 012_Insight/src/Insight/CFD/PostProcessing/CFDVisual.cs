using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using Insight.UserInterface;
using Insight.ViewModels;


namespace Insight.CFD.PostProcessing
{
	/// <summary>
	/// Stores state as a single object for serialization
	/// </summary>
	[Serializable]
	abstract class MonitorData
	{
		internal bool IsUpToDate { get; set; }
		internal bool IsTransient { get; set; }

		/// <summary>
		/// Not serialized, so it holds its default (Guid.Empty) after deserialization.
		/// </summary>
		[NonSerialized]
		internal Guid storedID = Guid.Empty;
	}


	/// <summary>
	/// CFD Visuals are solid and pathline visual objects that relay information from a CFD simulation in order to generate the proper visual
	/// </summary>
	[Serializable]
	public abstract class CFDVisual : InsightVisual, IAnalysisObject, IUpToDate
	{
		internal bool freezeTime;

		# region Properties

		/// <summary>
		/// Gets and sets the visual entity's Variable, which should be changed via this property rather than by changing its Variable property directly
		/// </summary>
		[Category("CFD Parameters")]
		[Description("The variable shown by the visual entity.")]
		public override PostVariable Variable
		{
			get { return variable; }
			set
			{
				variable = value;
				NotifyChanged("Variable");
				IsUpToDate = false;
				// Whenever the variable changes, the colour map's range is reset to match the new
				// variable on the current wrapper.
				Map.SetVariableRange(SimulationWrapper, Variable);
				if (AutoName) SetAutoName();
			}
		}

		/// <summary>
		/// Gets and sets the visual entity's SimulationWrapper, which should be changed via this property rather than by changing its SimulationWrapper property directly
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Simulation")]
		[Description("The simulation that provides data to the visual entity.")]
		public virtual CFDSimulationWrapper SimulationWrapper
		{
			get { return simulationWrapper; }
			set
			{
				if (simulationWrapper == value) return;
				simulationWrapper = value;
				HandleWrapperChanged();
			}
		}

		/// <summary>
		/// Gets and sets whether the CFDVisual's mesh is up to date with its properties
		/// </summary>
		[Browsable(false)]
		public override bool IsUpToDate
		{
			get { return isUpToDate; }
			set
			{
				// A background regen is queued only when the flag flips from true to false.
				// Repeated false assignments do not queue more regens, and setting true never
				// starts one.
				bool updated = isUpToDate != value;
				isUpToDate = value;
				NotifyChanged("IsUpToDate");
				if (!IsUpToDate && updated && AutoRegen && InProject && SimulationWrapper != null && SimulationWrapper.CanAccessData)
				{
					RegenInBackground(null);
				}
			}
		}

		/// <summary>
		/// Gets and sets time data (not backed by a field), which defines the point in time for a transient simulation that data will be pulled from
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Simulation time")]
		[Description("The simulation time that provides data to the visual entity.")]
		public virtual SimulationRecord TimeRecord
		{
			get { return timeRecord; }
			set
			{
				// While freezeTime is set, assignments through this property are ignored.
				// SetTimeStepSilently still writes the field directly and raises no change or
				// regen.
				if(freezeTime || timeRecord == value) return;
				else
				{
					timeRecord = value;
					HandleTimestepChanged();
				}
			}
		}

		/// <summary>
		/// Gets whether the CFDVisual's Variable is valid
		/// </summary>
		[Browsable(false)]
		internal override bool VariableIsValid
		{
			get
			{
                return Variable != null && SimulationWrapper != null && SimulationWrapper.HasDataFor(Variable, false);
            }
		}

		/// <summary>
		/// Gets whether the visual is tied to a transient simulation
		/// </summary>
		[Browsable(false)]
		internal virtual bool IsTransientData
		{
			// A time at or beyond MaxTime counts as steady data, so DataOctree falls back to the
			// simulation's own octree instead of a loaded slice.
			get { return TimeRecord != null && SimulationWrapper.Simulation.IsTransient && TimeRecord.Time < SimulationWrapper.Settings.MaxTime; }
		}

		/// <summary>
		/// Gets the appropriate octree - steady, or a transient slice -  for the CFDVisual
		/// </summary>
		[Browsable(false)]
		internal CFDOctree DataOctree
		{
			get 
			{
				if(IsTransientData) return transientData;
				else return SimulationWrapper.Simulation.Octree;
			}
		}

		/// <summary>
		/// Not serialized; after a project load the slice is reloaded or shared on the next regen
		/// or preview.
		/// </summary>
		[NonSerialized]
		[Browsable(false)]
		internal CFDOctree transientData = null;
		# endregion

		# region Events
		/// <summary>
		/// Occurs when the visual's regeneration is complete
		/// </summary>
		[field: NonSerialized]
		internal override event EventHandler RegenComplete;
		# endregion

		# region Voided members
		protected PostVariable variable;

		/// <summary>
		/// Stores the simulation that the visual is associated with
		/// </summary>
		protected CFDSimulationWrapper simulationWrapper;

		/// <summary>
		/// Stores the timeRecord that the visual uses
		/// </summary>
		protected SimulationRecord timeRecord;

		[NonSerialized]
		[Browsable(false)]
		protected Exception transientDataLoadException;
		# endregion

		# region Methods

		/// <summary>
		/// Base constructor that ensures events are properly hooked up after serialization
		/// </summary>
		internal CFDVisual() : base()
		{
			HookUpEvents();
		}
          /// <summary>
          /// Shows visual objects in the scene (e.g., streamtraces) used in choosing location data
          /// </summary>
          public override void Preview()
          {
               // No simulation data available; return
               if (SimulationWrapper == null || SimulationWrapper.Simulation == null) return;

               // Transient slices are loaded from the simulation on demand, so they can be
               // previewed without waking the simulation.
               if (SimulationWrapper.CanShowResults || IsTransientData) // The simulation is awake for post; show the visual
               {
                    if (IsTransientData)
                    {
                         GetTransientDataFromOtherVisuals(TimeRecord);     // Retrieve data from other visuals if the correct transient data is contained in one of them
                         // Loading starts only if no other visual shared its data and no earlier
                         // load failed. After a failure nothing is previewed until the exception
                         // is cleared.
                         if (transientData == null && transientDataLoadException == null)
                         {
                              InsightApp.Current.AddWorkUnit(new Action(DoTransientLoadingWork), new Action(previewWorkCompleted), "Loading data for preview.");
                         }
                         else if (transientDataLoadException == null) PreviewVisual();
                    }
                    else PreviewVisual();
               }
               else    // The simulation is still hibernating; run the current postprocessing visual when it reaches the right state
               {
                    // The handler is attached before SetState so that a state change raised during
                    // that call is still seen. It detaches itself only on reaching AwakeForPost.
                    SimulationWrapper.StateChanged += new EventHandler(SimulationWrapper_ShowPreviewWhenAwakeForPost);
                    SimulationWrapper.SetState(SimulationState.AwakeForPost, false, true);    // Force evaluation of the SimulationWrapper's state machine until it is awake for post (but don't set it to be persistent)
               }
          }

          /// <summary>
          /// When loading the transient data for preview is complete, preview the visual and notify the user if there was a loading error
          /// </summary>
          private void previewWorkCompleted()
          {
               IsRegenActive = false;
               if (!IsTransientData || transientData != null) PreviewVisual();
               // The error is reported after the preview so that whatever could be generated is
               // still shown; without loaded transient data nothing is previewed.
               if (IsTransientData && transientDataLoadException != null) InsightApp.IssueError(transientDataLoadException, "Transient Data Loading"); 
          }

          /// <summary>
          /// Attempts to get the appropriate transient data from other visuals in the project
          /// </summary>
          private bool GetTransientDataFromOtherVisuals(SimulationRecord TimeRecord)
          {
               if (CFDProject.CurrentCFDProject.AllCFDVisuals.Count > 0 && TimeRecord != null)
               {
                    // Visuals on the same wrapper at exactly the same time reuse one loaded octree
                    // by reference instead of each loading their own copy.
                    CFDVisual compatibleVisual = CFDProject.CurrentCFDProject.AllCFDVisuals.FirstOrDefault(v => v != this && v.IsTransientData && v.SimulationWrapper == SimulationWrapper && v.TimeRecord.Time == TimeRecord.Time);
                    if (compatibleVisual != null && compatibleVisual.transientDataLoadException == null)
                    {
                         transientData = compatibleVisual.transientData;
                         transientDataLoadException = null;
                    }
               }

               // Also returns true when transientData was already set before this call, even if no
               // other visual matched.
               return transientData != null;
          }

          private void SimulationWrapper_ShowPreviewWhenAwakeForPost(object sender, EventArgs e)
          {
               CFDSimulationWrapper wrapper = sender as CFDSimulationWrapper;
               if (wrapper.State == SimulationState.AwakeForPost)
               {
                    wrapper.StateChanged -= SimulationWrapper_ShowPreviewWhenAwakeForPost;
                    PreviewVisual();
               }
          }

		/// <summary>
		/// Regenerates the CFDVisual in the background
		/// </summary>
		/// <param name="param"></param>
		internal override void RegenInBackground(object param)
		{
			if (!IsUpToDate && SimulationWrapper != null)
			{
				if (SimulationWrapper.State == SimulationState.None)
				{
					RemoveEntities(true);
					ClearEntities();
					WorkCompleted(false);
				}
				if (SimulationWrapper.IsComplete)
				{
					// If the data for the visual is not transient and the simulation isn't ready to provide data, attempt to awaken the simulation and get data from it
					if (!IsTransientData && !SimulationWrapper.CanShowResults)
					{
						if (SimulationWrapper.CanAccessData)    // Ensure the simulation may be awakened if needed
						{
							SimulationWrapper.StateChanged += new EventHandler(SimulationWrapper_RegenWhenAwakeForPost);        // Hook up the SimulationWrapper's state change event to regenerate once it is ready to supply data

							// While a transition is already running, the state change it raises
							// still reaches the handler attached above, so no second SetState is
							// issued.
							if(!SimulationWrapper.InStateTransition) SimulationWrapper.SetState(SimulationState.AwakeForPost, false, true);   // Force evaluation of the difference equation until it is awake for post (but don't set it to be persistent)
						}
						else WorkCompleted(false);  // The simulation wrapper is not ready (or able to become ready) to provide data to the visual, so cancel regeneration
					}
					else    // The data is transient or the simulation is already awake for post; update the visual
					{
						// A regen requested while one is running is queued to run once after it
						// completes. The handler removes itself when it fires.
						if (IsRegenActive) RegenComplete += CFDVisual_RegenCompleteRegen;       // Regen this visual again after it's done if it failed to regen
						else
						{
							IsRegenActive = true;
							// Current entities are taken out of the scene before DoWork replaces
							// the Entities list, and WorkCompleted adds the new ones.
							if (Visible) RemoveEntities(false);
							InsightApp.Current.AddWorkUnit(new Action(DoWork), new Action(WorkCompleted), "Updating '" + Name + "'");
						}
					}
				}
			}
		}

		private void CFDVisual_RegenCompleteRegen(object sender, EventArgs e)
		{
			RegenComplete -= CFDVisual_RegenCompleteRegen;
			isUpToDate = false;
			RegenInBackground(null);
		}

		private void SimulationWrapper_RegenWhenAwakeForPost(object sender, EventArgs e)
		{
			// Any other state is reported as a retrieval error, and the handler stays attached for
			// later state changes.
			if (SimulationWrapper.State == SimulationState.AwakeForPost)
			{
				SimulationWrapper.StateChanged -= SimulationWrapper_RegenWhenAwakeForPost;
				RegenInBackground(null);
			}
			else InsightApp.IssueError("The simulation could not be retrieved from the data archive.", "Data Retrieval", true);
		}

		protected void DoTransientLoadingWork()
		{
			// Set here so that previews also mark a regen as active. previewWorkCompleted and
			// WorkCompleted reset it.
			IsRegenActive = true;
			if (IsTransientData && transientData == null && transientDataLoadException == null && !GetTransientDataFromOtherVisuals(TimeRecord))
			{
				InsightApp.Current.NewNotificationWindow("Load Data",
					"Retrieving data for " + SimulationWrapper.SimulationName + " at time t = " + timeRecord.Time.ToString(),
					null, false, true);

				// On failure the exception is kept and transientData stays null. This blocks
				// further load attempts until DoWork, a timestep change or a wrapper change clears
				// it.
				CFDOctree transientPoint = SimulationWrapper.Simulation.LoadTransientData(timeRecord.Time, out transientDataLoadException);
				InsightApp.Current.NotificationWindow.HideWindowNow();
				if (transientDataLoadException == null) transientData = transientPoint;
			}
		}

		/// <summary>
		/// Performs visual generation work
		/// </summary>
		protected override void DoWork()
		{
			// A previous load failure is cleared so that an explicit regen retries the load.
			transientDataLoadException = null;
			DoTransientLoadingWork();
			// An invalid variable or a missing transient slice yields an empty mesh list rather
			// than stale entities.
			Entities = VariableIsValid && (!IsTransientData || transientData != null) ? GenerateEntities() : new List<InsightMesh>();
		}

		/// <summary>
		/// Notifies listening objects when visual generation is complete
		/// </summary>
		/// <param name="updated">True if the regeneration updated the visual</param>
		protected override void WorkCompleted(bool updated)
		{
			IsRegenActive = false;
			// On a load error IsUpToDate is left false, so the visual keeps showing as out of date
			// and is recoloured below.
			if (IsTransientData && transientDataLoadException != null) InsightApp.IssueError(transientDataLoadException, "Transient Data Loading");
			else if (updated) IsUpToDate = true;
			if (!IsUpToDate)
			{
				RecolorEntities();
			}
			if (Visible) AddEntities(false);
			AppViewModel.InvalidateViewport(false);
			NotifyLegend();
			// Raised last, after IsRegenActive is cleared, so a regen queued in RegenInBackground
			// can start a new work unit.
			if (RegenComplete != null) RegenComplete(this, null);
		}

		/// <summary>
		/// Used after a visual's initial generation so that it is displayed as a part of the simulation preview
		/// </summary>
		internal virtual void PreviewVisual()
		{
               // No simulation data available; return
               if (SimulationWrapper == null || SimulationWrapper.Simulation == null) return;

			Layer LayerToUse = AppViewModel.Viewport.PreviewLayer;
			Entities = GenerateEntities();
			AppViewModel.Viewport.AddRemoveEntities(Entities, LayerToUse, true, true);

			if (PreviewLabel != null)
			{
				// The label is anchored at the first vertex of the first mesh when one exists.
				// Otherwise it keeps its previous anchor.
				if (Entities.Count > 0 && Entities[0] != null && Entities[0].Vertices.Length > 0)
				{
					PreviewLabel.AnchorPoint = Entities[0].Vertices[0];
				}
				PreviewLabel.Visible = true;
			}

			AppViewModel.InvalidateViewport(false);
		}

		/// <summary>
		/// Updates the CFDVisual appropriately when its SimulationWrapper changes
		/// </summary>
		internal virtual void HandleWrapperChanged()
		{
			// AutoRegen is switched off so the IsUpToDate and Variable setters below do not each
			// start a regen. At most one regen runs at the end.
			bool autoRegen = AutoRegen;
			AutoRegen = false;
			IsUpToDate = false;

			SimulationRecord priorRecord = TimeRecord;
			// Maps the current variable onto the new wrapper. If the wrapper lacks an equivalent,
			// the old Variable is kept.
			PostVariable priorVariable = SimulationWrapper != null ? SimulationWrapper.GetEquivalentVariable(Variable, false) : null;

			if(priorVariable != null) Variable = priorVariable;
			Map.SetVariableRange(SimulationWrapper, priorVariable);

			// A steady or null wrapper drops the time record. Otherwise the nearest record to the
			// old time is taken. A null prior record stays null.
			if (priorRecord != null) timeRecord = SimulationWrapper != null && !SimulationWrapper.Simulation.IsSteady ? SimulationWrapper.Simulation.GetNearestTimeRecord(priorRecord.Time) : null;    // Handles a wrapper with no time records and a transient wrapper with an analogous time record
                    // The cached slice and any load error belong to the previous wrapper or time,
                    // so both are discarded.
                    transientData = null;
               transientDataLoadException = null;
               if (AutoName) SetAutoName();
			NotifyChanged("SimulationWrapper");
			NotifyChanged("TimeRecord");
			if (autoRegen)
			{
				AutoRegen = true;
				if (InProject) RegenInBackground(null);
			}
		}

		/// <summary>
		/// Updates the CFDVisual appropriately when its timestep changes
		/// </summary>
		protected virtual void HandleTimestepChanged()
		{
			bool autoRegen = AutoRegen;
			AutoRegen = false;
			IsUpToDate = false;
			NotifyChanged("TimeRecord");
			transientData = null;
			transientDataLoadException = null;
			if (autoRegen)
			{
				AutoRegen = true;
				if (InProject) RegenInBackground(null);
			}
		}

		/// <summary>
		/// Changes the CFDVisual's palette, allowing for a lack of impact if there is no Map
		/// </summary>
		/// <param name="palette">The new Colormap</param>
		internal virtual void ChangePalette(Colormap palette)
		{
			if (Map != null)
			{
				Map.Palette = palette;
				RecolorEntities();
			}
		}

		internal void SetTimeStepSilently(SimulationRecord record)
		{
			timeRecord = record;
		}

		internal override void AddEntitiesAfterDeserialization()
		{
            // Restore the SimulationWrapper reference to the fluid mixture in the Variable field
            var variable = Variable as VolumeFractionPostVariable;
            // The fluid mixture's back-reference to its simulation is restored after a load. It
            // becomes null when the wrapper is not an InflowSimulation.
            if (variable != null) variable.FluidMixture.AssociatedSimulationWrapper = SimulationWrapper as InflowSimulation;

            base.AddEntitiesAfterDeserialization();
		}

		/// <summary>
		/// Gets whether the CFDVisual can be tied to this wrapper
		/// </summary>
		/// <param name="wrapper"></param>
		/// <returns></returns>
		internal bool WrapperIsValid(CFDSimulationWrapper wrapper)
		{
			// A wrapper is valid only if it exposes a variable whose value function equals the
			// current Variable's.
			return Variable != null && wrapper != null && wrapper.ObservableVariables.Any(v => Variable.EqualValueFuncs(v));
		}
		# endregion
	}
}
