/*
 * Computes incident radiation G by ray tracing on a separate radiation octree. Solve traces a
 * sphere of rays at each solver radiation node and interpolates unknown radiation nodes level by
 * level. It then traces the external nodes still unflagged and interpolates from undivided voxels
 * onto the CFD nodes. Finally it fills CFD solver nodes left unflagged from known neighbours,
 * applies zero-gradient boundary values and discards the octree through Reset. Node Flag values
 * mark which nodes already hold a result, so the flag resets between these steps decide what each
 * step treats as known.
 */
using Insight.Octrees;
using Insight.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Insight.ViewModels;
using Insight.Maths;
using devDept.Eyeshot.Entities;

namespace Insight.CFD
{
    class DiscreteTransferModel : RadiationModel
    {
        internal RadiationOctree Octree { get; set; }
        internal int NumRays { get; set; }
        
        /// <summary>
        /// NumRays is passed to every RadiationSphere as its ray count.
        /// </summary>
        internal DiscreteTransferModel(CFDSimulation simulation, int numRays = 1024) : base(simulation)
        {
            NumRays = numRays;
        }

        internal override void AddScalars()
        {
            NonTransportScalars = new List<Scalar>() { Scalar.G };
            TransportScalars = new List<Scalar>();
        }

        internal void Reset()
        {
            if (Octree != null)
            {
                Octree.Clear();
                Octree = null;
            }
        }

        internal override void Solve()
        {
            // An octree assigned beforehand is used as is; otherwise one is built here, and
            // because Reset clears it at the end, each such call builds a fresh one.
            if (Octree == null)
                Octree = new RadiationOctree(Simulation);
            
                
            var solverVoxels = Octree.GetDTMSolverVoxels();
            var solverNodes = Octree.GetSolverNodes(solverVoxels);
            var (fx, fy, fz) = Octree.GetFocalPoint();

            //THIS CALCULATES THE INTENSITY AT EACH LEVEL
            SolveRadiationSpheres(solverNodes, fx, fy, fz);
            
            //VOXEL CUTOFF LEVEL IS ONE LEVEL HIGHER THAN MESH RESOLUTION
            for (int l = Octree.GetMaxSolverLevel()-1; l < Octree.Settings.MaxLevel; l++)
            {
                // Voxels with at least one non-solver child have radiation nodes with no traced
                // value, so these are filled by interpolation, one level at a time in increasing
                // order.
                var interpolate = Octree.Levels[l].Voxels.Where(v => v.HasChildren && v.Children.Any(c => !c.IsSolver)).ToList();
                if (interpolate.Count > 0)
                {
                    Parallel.ForEach(Insight.Common.Utilities.CreatePartitioner(interpolate), (part, loopState) =>
                    {
                        for (int i = part.Item1; i < part.Item2; i++)
                            interpolate[i].InterpolateUnknownRadiationNodes();
                    });
                }
            }

            //SOLVE ALL DISJOINT RADNODES
            var disjointNodes = Octree.AllNodes.Where(n => n.IsExternal && !n.Flag).ToList();
            // Nodes that neither the traced pass nor the interpolation flagged are traced
            // directly.
            if (disjointNodes.Count > 0)
                SolveRadiationSpheres(disjointNodes, fx, fy, fz);

            //SO FAR WE HAVE THE INTENSITY AT THE WHOL VOXEL, ALONG WITH THE INTENSITY AT ITS CORNERS
            //NOW WE INTERPOLATE AND ADD IT ALL TO THE INTENSITY REGISTERED FOR THE CFD NODES
            Simulation.Octree.SetAllNodeFlags(false, false);
            var undivided = Octree.GetUndividedVoxels();
            // CFD flags are cleared again after collecting undivided voxels, so that afterwards
            // only InterpolateToNodes sets them.
            Simulation.Octree.SetAllNodeFlags(false, false);

            Parallel.ForEach(Utilities.CreatePartitioner(undivided), (part, loopState) =>
             {
                 for (int i = part.Item1; i < part.Item2; i++)
                 {
                     undivided[i].InterpolateToNodes();
                 }
             }
            );
            
            // Solver nodes still unflagged got no interpolated value; they are zeroed and then
            // filled from known neighbouring values.
            var unknownNodes = Simulation.Octree.SolverNodes.Where(n => !n.Flag).ToList();
            unknownNodes.ForEach(n => n.G.Value = 0);
            Simulation.Octree.InterpolateFromKnownValues(unknownNodes, new List<Scalar>() { Scalar.G });

            //BOUNDARY CONDITIONS
            Octree.ForAllVoxels(v => { v.IsSolver = false; }, false);
            Octree.SetAllNodeFlags(false, false);
            Simulation.Octree.SetAllNodeFlags(false, false);
            Simulation.BoundaryConditions.ForEach(bc => bc.ApplyZeroGradientValue(Scalar.G, BoundaryValueTreatment.LinearGradient));
            Simulation.RefreshScalar(Scalar.G);

            // Clearing the radiation octree here means no voxel or node state carries over into
            // the next call.
            Reset();
        }

        internal void SolveRadiationSpheres(List<RadiationNode> nodes, double fx, double fy, double fz)
        {
            Parallel.ForEach(Utilities.CreatePartitioner(nodes), (part, loopState) =>
            {
                // Each partition gets its own RadiationSphere, so no sphere is shared between
                // threads; it starts at the first node and SetLocation moves it to each node.
                var sphere = new RadiationSphere(nodes[0].Position, Simulation, Octree, NumRays);
                
                for (int i = part.Item1; i < part.Item2; i++)
                {
                    var node = nodes[i];
                    sphere.SetLocation(node);
                    sphere.SetFocalPoint(fx, fy, fz);
                    sphere.CalcIntensity(true);
                    node.G = (float)sphere.G;
                    // Flag marks the node as solved, and the disjoint-node pass reads it.
                    node.Flag = true;
                }
            });
        }
    }
}
