/*
 * A symmetry-plane boundary condition, which registers zero-gradient treatment for most scalars
 * and a fixed zero for the velocity component along the boundary normal. Every constructor goes
 * through the last one, which sets the type and then builds the registrations. Those registrations
 * depend on NormalDirection and on the simulation's component and turbulence setup.
 */
using System;
using System.Linq;
using Insight.Octrees;
namespace Insight.CFD
{

    [Serializable]
    internal class Symmetry : BoundaryCondition
    {
        #region Properties

        public override string Notes
        {
            // The normal's display text comes from the NormalDirectionString lookup keyed by
            // NormalDirection.
            get { return "Symmetry, " + NormalDirectionString[NormalDirection] + " normal."; }
        }

        #endregion

        #region Constructors

        internal Symmetry(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName) : this(simulation, new BoundaryNodeReference(simulation, boundary), boundaryName, GetDirectionFromOctreeBoundary(boundary))
        {
        }

        /// <summary>
        /// The copy constructor builds a new node reference from the other boundary's reference,
        /// and reuses its name and normal.
        /// </summary>
        internal Symmetry(CFDSimulation simulation, Symmetry another, bool setNodes = true) : this(simulation, new BoundaryNodeReference(simulation, another.BoundaryNodeReference), another.Name, another.NormalDirection, setNodes)
        {
        }

        internal Symmetry(CFDSimulation simulation, BoundaryNodeReference boundaryNodeReference, string boundaryName, BoundaryNormalDirection normalDirection, bool setNodes = true) : base(simulation, boundaryNodeReference, boundaryName, normalDirection, setNodes)
        {
            Type = BoundaryType.Symmetry;
            SetBoundaryFunctions();
        }

        #endregion

        internal override void SetBoundaryFunctions()
        {
            ResetBoundaryFunctions();

            // Pressure, the pressure correction, temperature and enthalpy all mirror the interior
            // with zero gradient.
            SolverZeroGradientScalars.Add(Scalar.PP);
            SolverZeroGradientScalars.Add(Scalar.P);
            SolverZeroGradientScalars.Add(Scalar.T);
            SolverZeroGradientScalars.Add(Scalar.h);
            // This runs only with at least two components: the first assigned scalar is
            // constrained from the full list, and the rest use zero gradient.
            if (Simulation.MultiComponentScalarAssignments != null && Simulation.MultiComponentScalarAssignments.Count > 1)
            {
                foreach (var assignment in Simulation.MultiComponentScalarAssignments)
                {
                    if (assignment.Value == Simulation.MultiComponentScalarAssignments.First().Value)  // without loss of generality...
                        BoundaryValueFunctions.Add(assignment.Value, BaseMassFractionConstraint(assignment.Value, Simulation.MultiComponentScalarAssignments.Values.ToList()));
                    else SolverZeroGradientScalars.Add(assignment.Value);
                }
            }
            if (Simulation.AdaptionTransportScalars != null)
                SolverZeroGradientScalars.AddRange(Simulation.AdaptionTransportScalars.Keys);
            // d, the c-velocities and the hat velocities are all fixed at zero regardless of the
            // normal.
            BoundaryValueFunctions.Add(Scalar.d, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Uc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Vc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Wc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.UHat, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.VHat, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.WHat, UniformValue(0f));
            SolverZeroGradientScalars.Add(Scalar.Gamma);
            SolverZeroGradientScalars.Add(Scalar.I);
            SolverZeroGradientScalars.Add(Scalar.G);
            SolverZeroGradientScalars.Add(Scalar.AgeOfAir);
            SolverZeroGradientScalars.Add(Scalar.Passive);
            SolverZeroGradientScalars.Add(Scalar.Sn);
            SolverZeroGradientScalars.Add(Scalar.Soot);
            // Only the velocity component along the normal is fixed to zero, and the two
            // tangential components use zero gradient. For example, MinusJ fixes V at 0, leaving U
            // and W zero gradient.
            switch (NormalDirection)
            {
                case BoundaryNormalDirection.PlusI:
                case BoundaryNormalDirection.MinusI:
                    BoundaryValueFunctions.Add(Scalar.U, UniformValue(0f));
                    SolverZeroGradientScalars.Add(Scalar.V);
                    SolverZeroGradientScalars.Add(Scalar.W);
                    break;
                case BoundaryNormalDirection.PlusJ:
                case BoundaryNormalDirection.MinusJ:
                    SolverZeroGradientScalars.Add(Scalar.U);
                    BoundaryValueFunctions.Add(Scalar.V, UniformValue(0f));
                    SolverZeroGradientScalars.Add(Scalar.W);
                    break;
                case BoundaryNormalDirection.PlusK:
                case BoundaryNormalDirection.MinusK:
                    SolverZeroGradientScalars.Add(Scalar.U);
                    SolverZeroGradientScalars.Add(Scalar.V);
                    BoundaryValueFunctions.Add(Scalar.W, UniformValue(0f));
                    break;
                // Any normal value other than the six axis directions throws, so no registration
                // is completed for it.
                default:
                    throw new NotImplementedException("Boundary normal not recognized");
            }
            // Unlike the far-field pressure boundary, the model's symmetry functions are built for
            // this normal and register as fixed boundary values. Turbulence scalars they do not
            // cover fall back to zero gradient.
            if (Simulation.TurbulenceModel != null)
            {
                var standardFunctions = Simulation.TurbulenceModel.StandardSymmetryFunctions(NormalDirection);
                if (standardFunctions != null)
                    foreach (var standardFunction in standardFunctions)
                        BoundaryValueFunctions.Add(standardFunction.Key, standardFunction.Value);
                foreach (var scalar in Simulation.TurbulenceModel.TurbulenceTransportScalars)
                    if (standardFunctions == null || !standardFunctions.ContainsKey(scalar)) SolverZeroGradientScalars.Add(scalar);
                foreach (var scalar in Simulation.TurbulenceModel.TurbulenceNonTransportScalars)
                    if (standardFunctions == null || !standardFunctions.ContainsKey(scalar)) SolverZeroGradientScalars.Add(scalar);
            }
        }
    }

}
