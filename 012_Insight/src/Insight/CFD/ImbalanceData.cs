/*
 * Takes a snapshot at the current outer iteration of the multicomponent scalars. When more than
 * one component exists, it records a single mass integral of the solver values.
 * GetMassIntegratedSum partitions the solver nodes across threads and merges partial sums under a
 * lock.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
	[Serializable]
	internal class ImbalanceData
	{
		#region Properties
		internal int OuterIteration { get; set; }
		internal List<Scalar> Components { get; set; }
		internal List<float> Data { get; set; }
		#endregion

		#region Constructors
		internal ImbalanceData(CFDSimulation simulation)
		{
			OuterIteration = simulation.OuterIteration;
			Components = simulation.MultiComponentScalarAssignments.Values.ToList();
			Data = new List<float>(Components.Count);
			// With zero or one component, Data stays empty.
			if (Components.Count > 1)
			{
				this.Data.Add(GetMassIntegratedSum(simulation.Octree));
			}

		}
		#endregion

		#region Internal Methods
		internal float GetMassIntegratedSum(CFDOctree dataOctree)
		{
			var totalMass = 0f;
			var lockObj = new object();
			// Each partition accumulates locally and takes the lock once, keeping contention low.
			// The order of float additions varies between runs, so the last bits of the total can
			// differ.
			Parallel.ForEach(dataOctree.SolverNodePartitioner, partRange =>
			{
				float sum = 0f;
				for (var index = partRange.Item1; index < partRange.Item2; index++)
				{
					var node = dataOctree.SolverNodes[index];
					// Mass contribution is density × cell volume × the node's current solver
					// value.
					var mass = node.rho.Value * node.Stencil.GetVolume() * node.SolverValue;
					sum += mass;
				}
				lock (lockObj)
				{
					totalMass += sum;
				}
			});
			return totalMass;
		}
		#endregion
	}
}
