using Insight.Common;
using Insight.Octrees;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Class used to solve the Eikonal equation for the distance of each node from the nearest
    /// wall
    /// 
    /// Reference: https://academic.oup.com/mnras/article-pdf/476/4/5206/24975777/sty347.pdf
    /// </summary>
    [Serializable]
    public class WallDistance : TransportEquation
    {
        /// <summary>
        /// The eikonal equation is non-linear here and in this codebase - underrelaxtion is not 
        /// required
        /// </summary>
        internal override float UnderRelaxationFactor => 1.0f;

        /// <summary>
        /// It is unclear how many iterations are required to get quick and accurate convergence 
        /// - from trial and error it appears that 4/5 iterations are more than enough
        /// </summary>
        public override int SolverIterationCount => 5;

        /// <summary>
        /// A collection of the boundaries which are zero distance from the node in question
        /// </summary>
        internal System.Collections.Generic.IEnumerable<BoundaryCondition> ZeroDistanceBoundaries { get; set; }

        public WallDistance()
        {

        }

        /// <summary>
        /// This constructor does not call the base constructor with a scalar, so ThisScalar is set
        /// to Undefined here. By default every Wall boundary counts as zero distance.
        /// </summary>
        public WallDistance(CFDSimulation simulation, System.Collections.Generic.IEnumerable<BoundaryCondition> zeroDistanceBoundaries = null)
        {
            this.Simulation = simulation;
            this.ThisScalar = Scalar.Undefined;
            // The Where query is lazy and is re-evaluated against BoundaryConditions each time it
            // is enumerated.
            this.ZeroDistanceBoundaries = zeroDistanceBoundaries == null ?
                this.Simulation.BoundaryConditions.Where(bc => bc is Wall) : zeroDistanceBoundaries;
        }

        /// <summary>
        /// No pre-solve step is required - the boundary values are calculated in the
        /// 'set boundary values' function.
        /// </summary>
        internal override void PreSolve()
        {
        }

        /// <summary>
        /// resets diffusivity to unity at all solver nodes and does not weight the face diffusivity in 
        /// proportion to the volume ratios in the control volume
        /// 
        /// This results in a modified diffusion equation of:
        /// 
        /// 0 = grad . grad(wall_distance) + 1
        /// </summary>
        internal override void CalcMatrixCoefficients()
        {
            //set diffusivity to 1 everywhere, and therefore do not grossly weight values
            //at the face centres
            Parallel.ForEach(this.Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var fluidGamma = Simulation.Octree.SolverNodes[i];
                    // The correction is reset and unit diffusion coefficients are applied, giving
                    // grad.grad(phi) = -1 with the unit source.
                    fluidGamma.Stencil.apCorrection = 0;

                    //state24
                    //face centre gammas not yet calculated
                    fluidGamma.Stencil.SetDiffusionCoefficients();
                }
            });
        }

        /// <summary>
        /// Boundary values are modified for this transport equation, because the wall distance
        /// at a wall is zero.
        /// </summary>
        internal override void ModifyBoundaryCoefficients()
        {
            // Only boundaries outside ZeroDistanceBoundaries get gradient coefficients; the
            // zero-distance ones are left as they are.
            foreach (var bc in Simulation.BoundaryConditions.Except(this.ZeroDistanceBoundaries))
            {
                bc.SetGradientMatrixCoefficients();
            }
        }

        /// <summary>
        /// Reset the solver values for this iteration - set to zero wall distance
        /// </summary>
        internal override void SetSolverValues()
        {
            // Each solve starts from zero everywhere.
            Simulation.Octree.SetSolverValues(n => 0);
        }

        /// <summary>
        /// reset all source terms == 0 and set state based on solver strategy
        /// </summary>
        internal override void SetSourceTerms()
        {
            // Resetting first ensures su ends up exactly 1 rather than accumulating.
            this.ResetSourceTerm();
            this.SourceTerm();
        }

        /// <summary>
        /// set all source terms to unity - required in the eikonal equation used calculated the
        /// wall distance
        /// </summary>
        internal override void SourceTerm()
        {
            this.Simulation.ForAllSolver(n =>
            {
                n.Stencil.su = 1;
            });
        }

        /// <summary>
        /// Overriden not to do anything - as we are only interested in the continuum value of 
        /// the wall distance obtained in the last iteration and this is unchanging thereafter
        /// as the eikonal equation is not time dependent.
        /// </summary>
        internal override void CalcResidual()
        {

        }


        internal override void SolveMatrix()
        {
            //get a fast solve first
            var firstSIP = new SIP(Simulation);
            // The fast pass runs SIP for a fixed SolverIterationCount sweeps.
            firstSIP.Solve(this, SolverIterationCount);

            //if the wall distance has found a -ve value, attempt to correct by 
            //using better solver - ideally this will not be required often.
            var persistentWallDistances = this.Simulation.Octree.SolverNodes.Where(n => n.SolverValue < 0);
            if (persistentWallDistances.Any())
            {
                var solver = new GaussSeidel(Simulation);
                // Values are zeroed so Gauss-Seidel starts afresh instead of from the SIP result.
                this.SetSolverValues();
                solver.Solve(this);
            }
        }


        /// <summary>
        /// No underrelaxtion used on the values obtained - the eikonal equation is non-linear
        /// </summary>
        internal override void ApplySolverValues()
        {
        }

        /// <summary>
        /// Boundary nodes on boundaries that are not zero distance take the solver value
        /// of their adjacent node
        /// </summary>
        internal override void SetBoundaryValues()
        {
            // Boundaries that are not zero distance copy their adjacent node's value, which gives
            // a zero gradient there; nodes with no adjacent node keep their value.
            foreach (var bc in this.Simulation.BoundaryConditions.Except(this.ZeroDistanceBoundaries))
            {
                if (bc.BoundaryNodes.Count > 0)
                {
                    Parallel.ForEach(bc.BoundaryNodePartitioner, (partRange) =>
                    {
                        for (int j = partRange.Item1; j < partRange.Item2; j++)
                        {
                            var boundaryNode = bc.BoundaryNodes[j];

                            if (boundaryNode.AdjacentNode != null)
                            {
                                boundaryNode.Node.SolverValue = boundaryNode.AdjacentNode.SolverValue;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Sets the wall distance values of the stencils based on calculated values
        /// </summary>
        internal override void PostSolve()
        {
            // Solver nodes must be converted first, because the boundary loop below copies their
            // finished wall distances.
            Parallel.ForEach(this.Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var node = this.Simulation.Octree.SolverNodes[i];
                    node.Stencil.WallDistance = this.GetWallDistanceFromSolverValue(node);
                }
            });

            foreach (var bc in this.Simulation.BoundaryConditions.Except(this.ZeroDistanceBoundaries))
            {
                if (bc.BoundaryNodes.Count > 0)
                {
                    Parallel.ForEach(bc.BoundaryNodePartitioner, (partRange) =>
                    {
                        for (int j = partRange.Item1; j < partRange.Item2; j++)
                        {
                            var boundaryNode = bc.BoundaryNodes[j];

                            if (boundaryNode.AdjacentNode != null)
                            {
                                boundaryNode.Node.Stencil.WallDistance = boundaryNode.AdjacentNode.Stencil.WallDistance;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Recovers the distance from the solver value phi as d = -|grad phi| + sqrt(|grad phi|^2 +
        /// 2 phi). Example: phi = 1.5 with |grad phi| = 1 gives -1 + sqrt(4) = 1. If the root's
        /// argument is negative, Math.Sqrt yields NaN.
        /// </summary>
        internal float GetWallDistanceFromSolverValue(CFDNode node)
        {
            //we retain the solver value to avoid repetitive math, the wall distance is the actual value of interest
            //in the fluid section of the stencil when calcing viscosity
            var gradX = node.Stencil.CDSGradientOnSolverValue(0);
            var gradY = node.Stencil.CDSGradientOnSolverValue(1);
            var gradZ = node.Stencil.CDSGradientOnSolverValue(2);

            double solvervalGradMag = Math.Sqrt(gradX * gradX +
                gradY * gradY +
                gradZ * gradZ);

            return (float)(-solvervalGradMag + Math.Sqrt(solvervalGradMag * solvervalGradMag +
                2 * node.SolverValue));
        }
    }
}
