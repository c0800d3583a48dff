/*
 * Supports the solver around the main iteration loop. It fills in values on nodes added by an
 * octree expansion, adapts the time step and predicts the sequence of transient times, and decides
 * whether energy and passive-scalar equations are needed. It also provides ambient and default
 * scalar values, raises timing notifications and simulation events, and pauses the solver thread
 * on a wait handle. Custom serialization stores dictionaries as parallel key and value lists, and
 * restoring clears transient status flags. A set of debug helpers exports node values and matrix
 * coefficients to the clipboard as comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Insight.Common;
using Insight.Octrees;

namespace Insight.CFD
{
	public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
	{
		/// <summary>
		/// Finds the nodes whose Position is absent from the PreExpansion snapshot and applies
		/// initial conditions to them. It then smooths the non-fluid-component scalars on the new
		/// solver nodes and refreshes turbulence. Clearing PreExpansion at the end makes a second
		/// call return an empty list without touching any nodes. When no snapshot exists, the list
		/// is empty and nothing changes.
		/// </summary>
		private List<CFDNode> SetExpandedNodeValues()
		{
			List<CFDNode> newNodes = new List<CFDNode>();
			if (Octree.PreExpansion != null)
			{
				newNodes = Octree.AllNodes.Where((CFDNode n) =>
				{
					return !Octree.PreExpansion.Contains(n.Position);
				}).ToList().ToList();
				foreach (KeyValuePair<Scalar, InitialCondition> initialCondition in InitialConditions)
				{
					InitialCondition value = initialCondition.Value;
					Action<CFDNode, float> setValue = SetScalarValue[initialCondition.Key];
					// HasOldValue gates both history setters together, so checking setOldValue for
					// null before calling both setters is enough.
					Action<CFDNode, float> setOldValue = ((!HasOldValue(initialCondition.Key)) ? null : SetScalarOldValue[initialCondition.Key]);
					Action<CFDNode, float> setOldOldValue = ((!HasOldValue(initialCondition.Key)) ? null : SetScalarOldOldValue[initialCondition.Key]);
					bool isTemperature = initialCondition.Key == Scalar.T;
					foreach (CFDNode node in newNodes)
					{
						// Temperature is seeded on every new node, while other scalars are seeded
						// only on external nodes.
						if (node.IsExternal || isTemperature)
						{
							setValue(node, value.GetValue(node));
							if (setOldValue != null)
							{
								setOldValue(node, value.GetValue(node));
								setOldOldValue(node, value.GetValue(node));
							}
						}
					}
				}
				List<CFDNode> solverNodes = newNodes.Where((CFDNode n) =>
				{
					return n.isSolverNode;
				}).ToList().ToList();
				// Scalars assigned to fluid components are excluded, so only the remaining
				// initial-condition scalars are smoothed, and only over solver nodes.
				SmoothValues(InitialConditions.Keys.ToList().Except(GetFluidComponents()).ToList().ToList(), solverNodes, false, true);
				if (TurbulenceModel != null)
				{
					TurbulenceModel.SetTurbulence();
				}
				// Marks the expansion as handled, so later calls skip all of this work.
				Octree.PreExpansion = null;
			}
			return newNodes;
		}

		/// <summary>
		/// Collects the scalar assigned to each fluid. The result is empty for single-component
		/// simulations.
		/// </summary>
		private List<Scalar> GetFluidComponents()
		{
			List<Scalar> list = new List<Scalar>();
			if (IsMultiComponent)
			{
				foreach (KeyValuePair<Fluid, Scalar> multiComponentScalarAssignment in MultiComponentScalarAssignments)
				{
					list.Add(multiComponentScalarAssignment.Value);
				}
			}
			return list;
		}

		/// <summary>
		/// Must run before each step advances. Settings.TimeStep holds the previous increment when
		/// this starts and the new one when it ends. For example, 0.1 followed by 0.2 gives a ratio
		/// of 2, which is above 1.5, so AbruptChange is true. A move from 0.1 to 0.08 gives 0.8,
		/// which lies inside (2/3, 1.5), so AbruptChange is false.
		/// </summary>
		internal void AdjustTimeStep()
		{
			if (TimeStep == 0)
			{
				// On the first step, the initial increment is remembered before it is overwritten
				// below.
				InitialTimeStep = Settings.TimeStep;
			}
			float nextTimeStep = GetNextTimeStep(Settings.TimeStep, ElapsedTime);
			float stepRatio = nextTimeStep / Settings.TimeStep;
			AbruptChange = (double)stepRatio > 1.5 || (double)stepRatio < 0.6666666666666666;
			// The old increment is captured before Settings.TimeStep changes.
			OldTimeIncrement = Settings.TimeStep;
			CurrentTimeIncrement = nextTimeStep;
			Settings.TimeStep = nextTimeStep;
		}

		/// <summary>
		/// Returns the smallest of three limits: MaxTimeStep, the current step grown by
		/// TimeStepIncreaseRatio, and a restriction from transient inflows and the time left.
		/// Without any restriction, float.MaxValue leaves the other two to decide. For example,
		/// MaxTimeStep 1, current 0.4 and ratio 1.2 give 0.48.
		/// </summary>
		internal float GetNextTimeStep(float currentStep, float elapsedTime)
		{
			float restriction = float.MaxValue;
			if (AssociatedWrapper.Inflows != null)
			{
				float inflowRestriction;
				foreach (Inflow inflow in from inf in AssociatedWrapper.Inflows
					where inf.IsTransient
					select inf)
				{
					// Only inflows that report a restriction count, and the tightest one wins.
					if (inflow.TryGetTimestepRestriction(elapsedTime, currentStep, out inflowRestriction) && inflowRestriction < restriction)
					{
						restriction = inflowRestriction;
					}
				}
			}
			// The tiny offset keeps the remaining time positive when elapsed equals MaxTime. Once
			// elapsed is past MaxTime, the value is negative and the end cap below is skipped.
			float remainingTime = Settings.MaxTime - elapsedTime + 1E-09f;
			// Caps the step so it lands on MaxTime instead of overshooting it. With MaxTime 10 and
			// elapsed 9.95, the step is limited to about 0.05.
			if (remainingTime > 0f && remainingTime < restriction)
			{
				restriction = remainingTime;
			}
			return Common.Utilities.Min3(Settings.MaxTimeStep, currentStep * Settings.TimeStepIncreaseRatio, restriction);
		}

		/// <summary>
		/// Predicts the time of every step without changing Settings, because GetNextTimeStep only
		/// reads state. A steady simulation yields just [0]. For example, with initial 1, ratio 2,
		/// MaxTimeStep 3 and MaxTime 6, the result is [0, 1, 3, 6].
		/// </summary>
		internal List<float> ExpectedTimeProgression(float initialStep)
		{
			List<float> times = new List<float> { 0f };
			if (IsTransient)
			{
				float step = initialStep;
				float time = 0f;
				// The 1e-6 tolerance stops the loop when float rounding leaves time just short of
				// MaxTime.
				while ((double)time < (double)Settings.MaxTime - 1E-06)
				{
					time += step;
					times.Add(time);
					step = GetNextTimeStep(step, time);
				}
			}
			return times;
		}

		/// <summary>
		/// Energy is always solved for inflow and fire simulations. It is also solved when any
		/// inflow is a non-HVAC inflow or an HVAC inflow with a set temperature. Otherwise it
		/// depends only on whether the current project has hot surfaces.
		/// </summary>
		internal bool EnergyEquationIsRequired(CFDSimulationWrapper wrapper)
		{
			if (!(wrapper is InflowSimulation) && !(wrapper is FireSimulation) && (wrapper.Inflows == null || wrapper.Inflows.Count((Inflow inf) => !(inf is HVAC) || (inf as HVAC).TemperatureType == TemperatureOptions.SetValue) <= 0))
			{
				return CFDProject.CurrentCFDProject.HotSurfaces.Count > 0;
			}
			return true;
		}

		/// <summary>
		/// True only for a non-inflow wrapper that has at least one throughflow HVAC inflow.
		/// </summary>
		private bool PassiveScalarIsRequired(CFDSimulationWrapper wrapper)
		{
			if (!(wrapper is InflowSimulation) && wrapper.Inflows != null)
			{
				return wrapper.Inflows.Any((Inflow inf) => inf is HVAC && (inf as HVAC).Type == HVACType.Throughflow);
			}
			return false;
		}

		/// <summary>
		/// Order matters here. Node and boundary temperatures are set first and leftover zeros are
		/// filled in, then enthalpy is derived from the finished temperature field.
		/// </summary>
		internal void SetTemperatureToAmbient()
		{
			float defaultT = AmbientTemperature;
			ForAllExternal(delegate(CFDNode n)
			{
				n.T.Value = defaultT;
			}, true);
			SetBoundaryValues(Scalar.T, true);
			OverwriteZeroTemperatures();
			SetEnthalpy();
		}

		/// <summary>
		/// A temperature of exactly zero is treated as unset and replaced with ambient. With no
		/// octree given, this simulation's own octree is used.
		/// </summary>
		internal void OverwriteZeroTemperatures(CFDOctree dataOctree = null)
		{
			if (dataOctree == null)
			{
				dataOctree = Octree;
			}
			float defaultT = AmbientTemperature;
			dataOctree.ForAllExternal(delegate(CFDNode n)
			{
				if (n.T.Value == 0f)
				{
					n.T.Value = defaultT;
				}
			}, true);
		}

		/// <summary>
		/// Falls back to 0 when no field exists for the scalar.
		/// </summary>
		internal float GetMinValue(Scalar s)
		{
			ScalarField scalarField = AllScalarFields.FirstOrDefault((ScalarField f) => f.ThisScalar == s);
			if (scalarField == null)
			{
				return 0f;
			}
			return scalarField.MinValue;
		}

		/// <summary>
		/// Falls back to 1 when no field exists, so GetRange gives 1 for an unknown scalar.
		/// </summary>
		internal float GetMaxValue(Scalar s)
		{
			ScalarField scalarField = AllScalarFields.FirstOrDefault((ScalarField f) => f.ThisScalar == s);
			if (scalarField == null)
			{
				return 1f;
			}
			return scalarField.MaxValue;
		}

		internal float GetRange(Scalar s)
		{
			return GetMaxValue(s) - GetMinValue(s);
		}

		/// <summary>
		/// Enthalpy is Cp times the offset of ambient from the reference temperature. For example,
		/// Cp 1005 with ambient 293 and reference 273 gives 20100. The first multi-component scalar
		/// defaults to 1 and every other scalar defaults to 0.
		/// </summary>
		internal float GetDefaultValue(Scalar s)
		{
			if (s == Scalar.T)
			{
				return AmbientTemperature;
			}
			if (s == Scalar.h)
			{
				return Settings.Fluid.Cp * (AmbientTemperature - EnthalpyTemperatureReference);
			}
			if (IsMultiComponent && MultiComponentScalarAssignments != null && MultiComponentScalarAssignments.Count > 0 && s == MultiComponentScalarAssignments.First().Value)
			{
				return 1f;
			}
			return 0f;
		}

		/// <summary>
		/// Raises a change notification for each timing and percentage property, so bound views
		/// re-read them together.
		/// </summary>
		internal void NotifyTimingsChanged()
		{
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "SolutionTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TotalSolutionTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TransportEquationSetupTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TransportEquationSolveTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "MeshAdaptionTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "InitializationTime");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TransportEquationSetupPercentage");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "TransportEquationSolvePercentage");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "MeshAdaptionPercentage");
			NotifyPropertyChanged.Raise(this.PropertyChanged, this, "OtherTimePercentage");
		}

		/// <summary>
		/// Sets the status, notifies listeners and lets pending UI events run. It then blocks the
		/// calling thread until another thread signals AutoResetEvent.
		/// </summary>
		internal void Pause()
		{
			SetStatus(SimulationStatus.Paused, true);
			FireEvent(this.SimulationPaused);
			InsightApp.DoEvents();
			AutoResetEvent.WaitOne();
		}

		/// <summary>
		/// Dictionaries are written as parallel key and value lists, and DeserializeSimulation
		/// pairs them again by index. A null SavedTimeData is written as two empty lists.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Status", Status);
			info.AddValue("TransportEquationsKeys", TransportEquations.Keys.ToList());
			info.AddValue("TransportEquationsValues", TransportEquations.Values.ToList());
			info.AddValue("NonTransportScalarFields", NonTransportScalarFields);
			info.AddValue("OuterIteration", OuterIteration);
			info.AddValue("CompletedOuterIterations", CompletedOuterIterations);
			info.AddValue("TimeStep", TimeStep);
			info.AddValue("CompletedTimeSteps", CompletedTimeSteps);
			info.AddValue("InitialTimeStep", InitialTimeStep);
			info.AddValue("OldTimeIncrement", OldTimeIncrement);
			info.AddValue("ElapsedTime", ElapsedTime);
			info.AddValue("SolutionTime", SolutionTime);
			info.AddValue("MeshAdaptionTime", MeshAdaptionTime);
			info.AddValue("IterationTime", IterationTime);
			info.AddValue("InitializationTime", InitializationTime);
			List<SimulationRecord> savedTimeKeys = ((SavedTimeData != null) ? SavedTimeData.Keys.ToList() : new List<SimulationRecord>());
			List<string> savedTimeValues = ((SavedTimeData != null) ? SavedTimeData.Values.ToList() : new List<string>());
			info.AddValue("SavedTimeDataKeys", savedTimeKeys);
			info.AddValue("SavedTimeDataValues", savedTimeValues);
			info.AddValue("ID", ID);
		}

		/// <summary>
		/// Entries read outside try blocks are required and throw when absent. Entries inside try
		/// blocks fall back to defaults instead. Transport equations and scalar fields are rebound
		/// to this instance and their names come from ScalarNames. Paused, Running and Initializing
		/// are cleared, so a loaded simulation is never left in a live state.
		/// </summary>
		internal void DeserializeSimulation(SerializationInfo info)
		{
			Status = (SimulationStatus)info.GetValue("Status", typeof(SimulationStatus));
			OuterIteration = info.GetInt32("OuterIteration");
			CompletedOuterIterations = info.GetInt32("CompletedOuterIterations");
			InitialTimeStep = (float)info.GetValue("InitialTimeStep", typeof(float));
			ElapsedTime = (float)info.GetValue("ElapsedTime", typeof(float));
			TimeStep = info.GetInt32("TimeStep");
			CompletedTimeSteps = info.GetInt32("CompletedTimeSteps");
			try
			{
				OldTimeIncrement = (float)info.GetValue("OldTimeIncrement", typeof(float));
			}
			catch (Exception)
			{
				OldTimeIncrement = 0f;
			}
			try
			{
				IterationTime = (TimeSpan)info.GetValue("IterationTime", typeof(TimeSpan));
			}
			catch (Exception)
			{
				IterationTime = TimeSpan.Zero;
			}
			try
			{
				SerializedOctreeCompressedStream = (byte[])info.GetValue("SerializedOctreeCompressedStream", typeof(byte[]));
			}
			catch (Exception)
			{
			}
			List<Scalar> transportKeys = (List<Scalar>)info.GetValue("TransportEquationsKeys", typeof(List<Scalar>));
			List<TransportEquation> transportEquations = (List<TransportEquation>)info.GetValue("TransportEquationsValues", typeof(List<TransportEquation>));
			// Keys and equations are paired by index, so both lists must have the same length.
			TransportEquations = new Dictionary<Scalar, TransportEquation>(transportKeys.Count);
			for (int i = 0; i < transportKeys.Count; i++)
			{
				transportEquations[i].Simulation = this;
				transportEquations[i].ThisScalar = transportKeys[i];
				transportEquations[i].Name = ScalarNames[transportKeys[i]];
				// The key comes from the rebound ThisScalar, which keeps the dictionary key
				// consistent with the equation it maps to.
				TransportEquations.Add(transportEquations[i].ThisScalar, transportEquations[i]);
			}
			try
			{
				NonTransportScalarFields = (List<ScalarField>)info.GetValue("NonTransportScalarFields", typeof(List<ScalarField>));
				if (NonTransportScalarFields != null)
				{
					// Non-transport fields are not stored with a back-reference, so the simulation
					// and display name are restored here.
					NonTransportScalarFields.ForEach(delegate(ScalarField scalar)
					{
						scalar.Name = ScalarNames[scalar.ThisScalar];
						scalar.Simulation = this;
					});
				}
			}
			catch (Exception)
			{
			}
			SolutionTime = (TimeSpan)info.GetValue("SolutionTime", typeof(TimeSpan));
			MeshAdaptionTime = (TimeSpan)info.GetValue("MeshAdaptionTime", typeof(TimeSpan));
			try
			{
				InitializationTime = (TimeSpan)info.GetValue("InitializationTime", typeof(TimeSpan));
			}
			catch (Exception)
			{
				InitializationTime = default(TimeSpan);
			}
			try
			{
				// A missing ID yields a fresh Guid, so a loaded simulation always has an
				// identifier.
				id = (Guid)info.GetValue("ID", typeof(Guid));
			}
			catch (Exception)
			{
				id = Guid.NewGuid();
			}
			List<SimulationRecord> savedTimeKeys = null;
			List<string> savedTimeValues = null;
			SavedTimeData = new Dictionary<SimulationRecord, string>();
			try
			{
				savedTimeKeys = (List<SimulationRecord>)info.GetValue("SavedTimeDataKeys", typeof(List<SimulationRecord>));
				savedTimeValues = (List<string>)info.GetValue("SavedTimeDataValues", typeof(List<string>));
			}
			catch (Exception)
			{
			}
			// Each key at index j takes the value at index j, so the values list must be at least
			// as long as the keys list.
			if (savedTimeKeys != null && savedTimeKeys.Count > 0)
			{
				SavedTimeData = new Dictionary<SimulationRecord, string>();
				for (int j = 0; j < savedTimeKeys.Count; j++)
				{
					SavedTimeData.Add(savedTimeKeys[j], savedTimeValues[j]);
				}
			}
			// Removes the run-time flags while leaving any other status flags intact.
			if (Status.HasFlag(SimulationStatus.Paused))
			{
				Status &= ~SimulationStatus.Paused;
			}
			if (Status.HasFlag(SimulationStatus.Running))
			{
				Status &= ~SimulationStatus.Running;
			}
			if (Status.HasFlag(SimulationStatus.Initializing))
			{
				Status &= ~SimulationStatus.Initializing;
			}
		}

		/// <summary>
		/// Marking the backing field NonSerialized keeps subscribers out of the serialized data.
		/// Handlers must therefore be attached again after loading.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		[field: NonSerialized]
		internal event EventHandler MomentumComplete;

		[field: NonSerialized]
		internal event EventHandler ContinuityComplete;

		[field: NonSerialized]
		internal event EventHandler EnergyComplete;

		[field: NonSerialized]
		internal event EventHandler MassFractionComplete;

		[field: NonSerialized]
		internal event EventHandler TurbulenceComplete;

		[field: NonSerialized]
		internal event EventHandler OuterIterationStarted;

		[field: NonSerialized]
		internal event EventHandler OuterIterationComplete;

		[field: NonSerialized]
		internal event EventHandler TimeStepStarted;

		[field: NonSerialized]
		internal event EventHandler TimeStepComplete;

		[field: NonSerialized]
		internal event EventHandler SootComplete;

		[field: NonSerialized]
		internal event EventHandler RadiationComplete;

		[field: NonSerialized]
		internal event EventHandler ImbalanceIterationComplete;

		[field: NonSerialized]
		internal event EventHandler SimulationStarted;

		[field: NonSerialized]
		internal event EventHandler SimulationComplete;

		[field: NonSerialized]
		internal event EventHandler SimulationPaused;

		[field: NonSerialized]
		internal event EventHandler AdaptionStarted;

		[field: NonSerialized]
		internal event EventHandler AdaptionComplete;

		[field: NonSerialized]
		internal event EventHandler ExpansionComplete;

		[field: NonSerialized]
		internal event EventHandler InitializationComplete;

		[field: NonSerialized]
		internal event EventHandler OctreeUpdated;

		[field: NonSerialized]
		internal event EventHandler StatusChanged;

		/// <summary>
		/// Does nothing when there are no subscribers. Handlers receive this simulation as sender
		/// and null event arguments.
		/// </summary>
		private void FireEvent(EventHandler eventToFire)
		{
			eventToFire?.Invoke(this, null);
		}

		internal void CopyScalarValuesToClipboard(Scalar scalar, int n, int ni, int nk)
		{
			CopyValuesToClipboard(GetScalarValue[scalar], n, ni, nk);
		}

		internal void CopyScalarSecondGradientToClipboard(Scalar scalar, int direction, int n, int ni, int nk)
		{
			CopyValuesToClipboard((CFDNode node) => GetSecondGradient(scalar, direction, node), n, ni, nk);
		}

		/// <summary>
		/// Computes b0 times (minus neighbour minus centre) plus b1 times (plus neighbour minus
		/// centre) along one direction. With b0 = b1 = 1/dx², this becomes (φ- − 2φ + φ+)/dx².
		/// </summary>
		private float GetSecondGradient(Scalar scalar, int direction, CFDNode node)
		{
			Func<CFDNode, float> func = GetScalarValue[scalar];
			return node.Stencil.b0[direction] * (func(node.Stencil.GetMinusNode(direction)) - func(node)) + node.Stencil.b1[direction] * (func(node.Stencil.GetPlusNode(direction)) - func(node));
		}

		internal void CopyValuesToClipboard(Func<CFDNode, float> func, int n, int ni, int nk)
		{
			CFDNode rowStart = Octree.AllNodes[n];
			float[,] array = new float[ni, nk];
			for (int i = 0; i < nk; i++)
			{
				CFDNode node = rowStart;
				for (int j = 0; j < ni; j++)
				{
					array[j, i] = func(node);
					if (node.PlusIEdge == null)
					{
						break;
					}
					node = node.PlusIEdge.EndNode;
				}
				if (rowStart.PlusKEdge == null)
				{
					break;
				}
				rowStart = rowStart.PlusKEdge.EndNode;
			}
			string text = "";
			for (int row = nk - 1; row >= 0; row--)
			{
				for (int k = 0; k < ni; k++)
				{
					text = text + array[k, row] + ((k == ni - 1) ? "" : ",");
				}
				text += Environment.NewLine;
			}
			Clipboard.SetText(text, TextDataFormat.CommaSeparatedValue);
		}

		/// <summary>
		/// Uses the same walk and layout as CopyValuesToClipboard, but with double values for
		/// higher precision.
		/// </summary>
		internal void CopyValuesToClipboardDouble(Func<CFDNode, double> func, int n, int ni, int nk)
		{
			CFDNode rowStart = Octree.AllNodes[n];
			double[,] array = new double[ni, nk];
			for (int i = 0; i < nk; i++)
			{
				CFDNode node = rowStart;
				for (int j = 0; j < ni; j++)
				{
					array[j, i] = func(node);
					if (node.PlusIEdge == null)
					{
						break;
					}
					node = node.PlusIEdge.EndNode;
				}
				if (rowStart.PlusKEdge == null)
				{
					break;
				}
				rowStart = rowStart.PlusKEdge.EndNode;
			}
			string text = "";
			for (int row = nk - 1; row >= 0; row--)
			{
				for (int k = 0; k < ni; k++)
				{
					text = text + array[k, row] + ((k == ni - 1) ? "" : ",");
				}
				text += Environment.NewLine;
			}
			Clipboard.SetText(text, TextDataFormat.CommaSeparatedValue);
		}

		/// <summary>
		/// Exports the diagonal, source, solver value, residual and debug value of each node in
		/// solver order. A maxNodes of zero or less, or one at least the solver node count, exports
		/// every node. Any other value exports the first maxNodes nodes.
		/// </summary>
		internal void CopySmallMatrixToClipboard(int maxNodes = int.MaxValue, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(4)
			{
				(CFDNode n) => n.Stencil.ap,
				(CFDNode n) => n.Stencil.su,
				(CFDNode n) => n.SolverValue,
				(CFDNode n) => n.Residual,
				(CFDNode n) => n.Debug
			};
			if (maxNodes >= Octree.SolverNodes.Count || maxNodes <= 0)
			{
				CopyAllValuesToClipboard(funcList, Solver.OrderedNodes.ToList(), includeNumbering, includePositions);
			}
			else
			{
				CopyAllValuesToClipboard(funcList, Solver.OrderedNodes.ToList().GetRange(0, maxNodes), includeNumbering, includePositions);
			}
		}

		/// <summary>
		/// Exports the inclusive range from startNode to endNode, with endNode clamped to the last
		/// ordered node. For example, 10 to 20 exports 11 nodes.
		/// </summary>
		internal void CopyMatrixToClipboard(int startNode, int endNode, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(8)
			{
				(CFDNode n) => n.Stencil.aiM,
				(CFDNode n) => n.Stencil.aiP,
				(CFDNode n) => n.Stencil.ajM,
				(CFDNode n) => n.Stencil.ajP,
				(CFDNode n) => n.Stencil.akM,
				(CFDNode n) => n.Stencil.akP,
				(CFDNode n) => n.Stencil.ap,
				(CFDNode n) => n.Stencil.su
			};
			if (endNode >= Solver.OrderedNodes.Length)
			{
				endNode = Solver.OrderedNodes.Length - 1;
			}
			CopyAllValuesToClipboard(funcList, Solver.OrderedNodes.ToList().GetRange(startNode, endNode - startNode + 1), includeNumbering, includePositions);
		}

		/// <summary>
		/// Uses the same seven-band coefficients and source as the range overload, limited by count
		/// in the same way as CopySmallMatrixToClipboard.
		/// </summary>
		internal void CopyMatrixToClipboard(int maxNodes = int.MaxValue, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(8)
			{
				(CFDNode n) => n.Stencil.aiM,
				(CFDNode n) => n.Stencil.aiP,
				(CFDNode n) => n.Stencil.ajM,
				(CFDNode n) => n.Stencil.ajP,
				(CFDNode n) => n.Stencil.akM,
				(CFDNode n) => n.Stencil.akP,
				(CFDNode n) => n.Stencil.ap,
				(CFDNode n) => n.Stencil.su
			};
			if (maxNodes >= Octree.SolverNodes.Count || maxNodes <= 0)
			{
				CopyAllValuesToClipboard(funcList, Solver.OrderedNodes.ToList(), includeNumbering, includePositions);
			}
			else
			{
				CopyAllValuesToClipboard(funcList, Solver.OrderedNodes.ToList().GetRange(0, maxNodes), includeNumbering, includePositions);
			}
		}

		/// <summary>
		/// Exports the coefficients of a single node, which is useful for inspecting one stencil.
		/// </summary>
		internal void CopyMatrixToClipboard(CFDNode node, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(8)
			{
				(CFDNode n) => n.Stencil.aiM,
				(CFDNode n) => n.Stencil.aiP,
				(CFDNode n) => n.Stencil.ajM,
				(CFDNode n) => n.Stencil.ajP,
				(CFDNode n) => n.Stencil.akM,
				(CFDNode n) => n.Stencil.akP,
				(CFDNode n) => n.Stencil.ap,
				(CFDNode n) => n.Stencil.su
			};
			CopyAllValuesToClipboard(funcList, new List<CFDNode> { node }, includeNumbering, includePositions);
		}

		/// <summary>
		/// Uses the given solver's ordering and skips nodes that are not solver nodes.
		/// </summary>
		internal void CopyMatrixToClipboard(IterativeSolver solver, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(8)
			{
				(CFDNode n) => n.Stencil.aiM,
				(CFDNode n) => n.Stencil.aiP,
				(CFDNode n) => n.Stencil.ajM,
				(CFDNode n) => n.Stencil.ajP,
				(CFDNode n) => n.Stencil.akM,
				(CFDNode n) => n.Stencil.akP,
				(CFDNode n) => n.Stencil.ap,
				(CFDNode n) => n.Stencil.su
			};
			CopyAllValuesToClipboard(funcList, solver.OrderedNodes.Where((CFDNode n) => n.isSolverNode).ToList(), includeNumbering, includePositions);
		}

		/// <summary>
		/// Exports only the solver value, in the given solver's order, for solver nodes.
		/// </summary>
		internal void CopySolverValuesToClipboard(IterativeSolver solver, bool includeNumbering = true, bool includePositions = true)
		{
			List<Func<CFDNode, float>> funcList = new List<Func<CFDNode, float>>(1) { (CFDNode n) => n.SolverValue };
			CopyAllValuesToClipboard(funcList, solver.OrderedNodes.Where((CFDNode n) => n.isSolverNode).ToList(), includeNumbering, includePositions);
		}
	}
}
