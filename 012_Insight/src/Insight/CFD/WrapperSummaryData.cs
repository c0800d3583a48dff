/*
 * Captures a JSON-serializable snapshot of a CFD simulation wrapper: its mesh settings, domain
 * corners, timestamps, status and solver state. RecoverData reads a stored snapshot for a
 * simulation ID from an archive path and finds the wrapper in the current project with that ID. It
 * applies the snapshot through Recover only when HasNewerDataThan says the snapshot is newer. When
 * no stored entry exists, it falls back to DeepRecover.
 */
using Insight.Common;
using devDept.Geometry;
using Insight.CFD;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
	public class WrapperSummaryData
	{
		public DateTime StampTime { get; set; }

		// Mesh
		public int OctreeNumNodes { get; set; }
		public double CellSizeSmallest { get; set; }
		public double CellSizeSmallestInitial { get; set; }
		public double CellSizeBoundaryLayer { get; set; }
		public double CellSizeLargest { get; set; }
		public bool XYGrading { get; set; }
		public double DomainPoint1x { get; set; }
		public double DomainPoint1y { get; set; }
		public double DomainPoint1z { get; set; }
		public double DomainPoint2x { get; set; }
		public double DomainPoint2y { get; set; }
		public double DomainPoint2z { get; set; }

		// Status
		public DateTime TimeCreated { get; set; }
		public DateTime? TimeStarted { get; set; }
		public DateTime? TimeFinished { get; set; }
		public TimeSpan RunTime { get; set; }
		public SimulationStatus Status { get; set; }

		// Simulation variables
		public List<TransportEquation> Equations { get; set; }
		public List<Scalar> EquationScalars { get; set; }
		public List<ScalarField> NonTransportFields { get; set; }
		public List<Scalar> NonTransportScalars { get; set; }
		public List<float> SavedTimes { get; set; }
		public List<string> SavedLocations { get; set; }


		/// <summary>
		/// Lets JsonConvert build an instance without a wrapper when RecoverData deserializes a
		/// stored snapshot.
		/// </summary>
		public WrapperSummaryData() { }

		/// <summary>
		/// If Domain is null, the six corner coordinates stay 0. If Simulation is null, RunTime and
		/// Status keep their defaults and every list stays null.
		/// </summary>
		public WrapperSummaryData(CFDSimulationWrapper wrapper)
		{
			this.StampTime = DateTime.UtcNow;

			// Mesh
			this.OctreeNumNodes = wrapper.OctreeNumNodes;
			this.XYGrading = wrapper.OctreeSettings.XYGrading;
			this.CellSizeBoundaryLayer = wrapper.CellSizeBoundaryLayer.Value;
			this.CellSizeLargest = wrapper.CellSizeLargest.Value;
			this.CellSizeSmallest = wrapper.CellSizeSmallest.Value;
			this.CellSizeSmallestInitial = wrapper.CellSizeSmallestInitial.Value;
			if (wrapper.Domain != null)
			{
				this.DomainPoint1x = wrapper.Domain.MinPoint.X;
				this.DomainPoint1y = wrapper.Domain.MinPoint.Y;
				this.DomainPoint1z = wrapper.Domain.MinPoint.Z;
				this.DomainPoint2x = wrapper.Domain.MaxPoint.X;
				this.DomainPoint2y = wrapper.Domain.MaxPoint.Y;
				this.DomainPoint2z = wrapper.Domain.MaxPoint.Z;
			}

			// Status
			this.TimeCreated = wrapper.TimeCreated;
			this.TimeStarted = wrapper.TimeStarted;
			this.TimeFinished = wrapper.TimeFinished;
			if (wrapper.Simulation != null)
			{
				this.RunTime = wrapper.Simulation.TotalSolutionTime;
				this.Equations = wrapper.Simulation.TransportEquations.Values.ToList();
				this.EquationScalars = wrapper.Simulation.TransportEquations.Keys.ToList();
				this.NonTransportFields = wrapper.Simulation.NonTransportScalarFields.ToList();
				this.NonTransportScalars = wrapper.Simulation.NonTransportScalarFields.Select(f => f.ThisScalar).ToList();
				this.Status = wrapper.Simulation.Status;
				// Only each key's Time is kept, and the stored values go into SavedLocations.
				this.SavedTimes = wrapper.Simulation.SavedTimeData.Keys.Select(k => k.Time).ToList();
				this.SavedLocations = wrapper.Simulation.SavedTimeData.Values.ToList();
			}
		}

		/// <summary>
		/// Finish times decide first. If only this snapshot is finished, it is newer. If both are
		/// finished, the later finish wins, and an equal or earlier finish gives false without
		/// checking creation times. Only an unfinished snapshot reaches the creation-time test.
		/// </summary>
		internal bool HasNewerDataThan(CFDSimulationWrapper equivalent)
		{
			// If we can determine by date which of the two results are newer or older.
			if (this.TimeFinished != null)
			{
				if (equivalent.TimeFinished != null)
				{ 
					// Both results are finished.
					if (this.TimeFinished != null && equivalent.TimeFinished != null)
					{ 
						// Return whether or not this one is the newer of the two.
						return this.TimeFinished > equivalent.TimeFinished;
					}
				}
				else // Only this result is finished.
				{ 
					return true; 
				}
			}
			// This data is newer if it was created later, or if it was created at the same time but this one was started and the other was not.
			if ( ( this.TimeCreated > equivalent.TimeCreated ) 
				|| (this.TimeCreated == equivalent.TimeCreated) 
					&& this.Status.HasFlag(SimulationStatus.Started)
					&& (equivalent.Simulation == null || !equivalent.Simulation.Status.HasFlag(SimulationStatus.Started)))
				{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns without side effects when no wrapper has the ID. ArchivePath is set before the
		/// entry is examined. ArchiveDataCurrent becomes true in both branches, including when the
		/// snapshot is judged older and not applied.
		/// </summary>
		internal static void RecoverData(string ID, string path)
		{
			string DataString = Utilities.GetJSONEntry(path, ID, CFDProject.SummaryName);

			var wrapper = CFDProject.CurrentCFDProject.AllSimulations.FirstOrDefault(w => w.ID.ToString() == ID);
			if (wrapper == null)
			{
				return;
			}
			wrapper.ArchivePath = path;
			if (!String.IsNullOrEmpty(DataString))
			{
				DataString = Utilities.ValidateJSON(DataString);
				WrapperSummaryData recoveredInfo = JsonConvert.DeserializeObject<WrapperSummaryData>(DataString);

				if (wrapper != null && recoveredInfo != null && recoveredInfo.HasNewerDataThan(wrapper))
				{
					wrapper.Recover(recoveredInfo);
				}
			}
			else
			{
				wrapper.DeepRecover();
			}
			wrapper.ArchiveDataCurrent = true;
		}
	}
}
