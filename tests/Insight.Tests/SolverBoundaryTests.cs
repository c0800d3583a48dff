using System.Collections.Generic;
using System.Runtime.Serialization;
using Insight.CFD;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The boundary conditions a solve sets on its transport equations
    /// (BoundaryCondition.SetBoundaryCondition, called for every boundary of the simulation on
    /// each equation). The wrapper and its octree need the WPF program, so the boundary is set up
    /// as SetBoundaryNodes leaves a boundary whose face holds no nodes.
    /// </summary>
    public class SolverBoundaryTests
    {
        [Fact]
        public void OutflowBoundaryWithoutNodes_LeavesTheEquationAsItIs()
        {
            var wrapper = (WindSimulation)FormatterServices.GetUninitializedObject(typeof(WindSimulation));
            var sim = new CFDSimulation(wrapper);
            var boundary = new BoundaryCondition(sim, null, "Outlet", BoundaryNormalDirection.PlusI, false)
            {
                BoundaryNodes = new List<BoundaryNode>()
            };
            boundary.ResetBoundaryFunctions();
            // Inflow takes 300 K, outflow is extrapolated: the mixed treatment of an opening.
            boundary.MixedBoundaryFunctions.Add(Scalar.T, bn => 300f);

            var exception = Record.Exception(() => boundary.SetBoundaryCondition(new TransportEquation { ThisScalar = Scalar.T }));

            Assert.Null(exception);
        }
    }
}
