/*
 * A far-field pressure boundary condition that registers, for each solved scalar, how its boundary
 * value is treated. A scalar can be zero gradient, a fixed value function, or a mixed function,
 * which presumably depends on flow direction. Every constructor funnels into the last one, which
 * stores the pressure and blockage options before calling SetBoundaryFunctions, because the
 * registration reads PressureOption. The pressure-correction delegate comes from the partial
 * file's FarFieldPressureCorrection, and the turbulence model can contribute its own far-field
 * functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Octrees;
namespace Insight.CFD
{
    [Serializable]
    internal partial class Pressure : BoundaryCondition
    {
        #region Properties

        /// <summary>
        /// Boundary values are extrapolated with a linear gradient only once the simulation status
        /// carries the Complete flag; before that they use zero gradient.
        /// </summary>
        internal override BoundaryValueTreatment ValueOrder
        {
            get { return Simulation.Status.HasFlag(SimulationStatus.Complete) ? BoundaryValueTreatment.LinearGradient : BoundaryValueTreatment.ZeroGradient; }
        }

        /// <summary>
        /// Example: EntrainmentTotal with FlowOnlyIn yields "Far-field Entrainment Total Pressure
        /// (flow in only)  boundary." with two spaces, since the suffix ends in a space.
        /// OpeningStatic and any unlisted option keep the default text.
        /// </summary>
        public override string Notes
        {
            get
            {
                string pressType = "Opening Static Pressure";
                if (PressureOption == FarFieldPressureType.OpeningTotal) pressType = "Opening Total Pressure";
                else if (PressureOption == FarFieldPressureType.EntrainmentStatic) pressType = "Entrainment Static Pressure";
                else if (PressureOption == FarFieldPressureType.EntrainmentTotal) pressType = "Entrainment Total Pressure";

                if (BlockageOption == BlockageType.FlowOnlyIn) pressType += " (flow in only) ";
                else if (BlockageOption == BlockageType.FlowOnlyOut) pressType += " (flow out only) ";

                return "Far-field " + pressType + " boundary.";
            }
        }

        internal FarFieldPressureType PressureOption { get; set; }

        internal BlockageType BlockageOption { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// With no option given, the boundary defaults to OpeningTotal, and the normal comes from
        /// the octree boundary.
        /// </summary>
        internal Pressure(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName) : this(simulation, new BoundaryNodeReference(simulation, boundary), FarFieldPressureType.OpeningTotal, boundaryName, GetDirectionFromOctreeBoundary(boundary))
        {
        }

        internal Pressure(CFDSimulation simulation, OctreeBoundary boundary, FarFieldPressureType pressureOption, string boundaryName) : this(simulation, new BoundaryNodeReference(simulation, boundary), pressureOption, boundaryName, GetDirectionFromOctreeBoundary(boundary))
        {
        }

        internal Pressure(CFDSimulation simulation, Pressure another, bool setNodes = true) : this(simulation, new BoundaryNodeReference(simulation, another.BoundaryNodeReference), another.PressureOption, another.Name, another.NormalDirection, setNodes)
        {
        }

        /// <summary>
        /// Blockage defaults to None; SetBoundaryFunctions runs last so that it sees the options
        /// just assigned.
        /// </summary>
        internal Pressure(CFDSimulation simulation, BoundaryNodeReference boundaryNodeReference, FarFieldPressureType pressureOption, string boundaryName, BoundaryNormalDirection normalDirection, bool setNodes = true, BlockageType blockingOption = BlockageType.None) : base(simulation, boundaryNodeReference, boundaryName, normalDirection, setNodes)
        {
            Type = BoundaryType.Pressure;
            PressureOption = pressureOption;
            BlockageOption = blockingOption;
            SetBoundaryFunctions();
        }

        #endregion

        internal override void SetBoundaryFunctions()
        {
            // The base reset runs before any registration, because the whole set of registrations
            // is rebuilt from the current options and simulation state.
            ResetBoundaryFunctions();

            SolverZeroGradientScalars.Add(Scalar.P);
            // Opening options fix PP through a boundary value function, while Entrainment options
            // register the same delegate as a mixed function; that delegate alone decides whether
            // dynamic head is added.
            if (PressureOption == FarFieldPressureType.OpeningTotal || PressureOption == FarFieldPressureType.OpeningStatic)
                BoundaryValueFunctions.Add(Scalar.PP, FarFieldPressureCorrection());
            else MixedBoundaryFunctions.Add(Scalar.PP, FarFieldPressureCorrection());

            MixedBoundaryFunctions.Add(Scalar.T, UniformValue(Simulation.AmbientTemperature));
            // With temperature-dependent Cp, enthalpy is the mean of Cp at the reference and
            // ambient temperatures times their difference. For example, Cp 1000 and 1010 with a 20
            // K difference give 1005·20 = 20100.
            if (Simulation.HasTemperatureDependentCp)
            {
                MixedBoundaryFunctions.Add(Scalar.h, delegate(BoundaryNode bn)
                {
                    float cp1 = Simulation.Settings.Fluid.GetCp(bn.Node, CFDSimulation.EnthalpyTemperatureReference);
                    float cp2 = Simulation.Settings.Fluid.GetCp(bn.Node, Simulation.AmbientTemperature);
                    float avg = 0.5f * (cp1 + cp2);
                    return avg * (Simulation.AmbientTemperature - CFDSimulation.EnthalpyTemperatureReference);
                });
            }
            else
            {
                MixedBoundaryFunctions.Add(Scalar.h, delegate(BoundaryNode bn)
                {
                    return Simulation.Settings.Fluid.GetCp(bn.Node, false) * (Simulation.AmbientTemperature - CFDSimulation.EnthalpyTemperatureReference);
                });
            }
            // This runs only with at least two components. The first assigned scalar is
            // constrained from the full list of assigned scalars, O2 gets a mixed value of 0.2448
            // kg/kg, and every other component gets 0.
            if (Simulation.MultiComponentScalarAssignments != null && Simulation.MultiComponentScalarAssignments.Count > 1)
            {
                foreach (KeyValuePair<Fluid, Scalar> massFracAssignmen in Simulation.MultiComponentScalarAssignments)
                {
                    if (massFracAssignmen.Value == Simulation.MultiComponentScalarAssignments.First().Value)
                    {
                        BoundaryValueFunctions.Add(massFracAssignmen.Value, BaseMassFractionConstraint(massFracAssignmen.Value, Simulation.MultiComponentScalarAssignments.Values.ToList()));
                    }
                    else if (massFracAssignmen.Key.Equals(Fluid.O2))
                        MixedBoundaryFunctions.Add(massFracAssignmen.Value, UniformValue(0.2448f)); // [kg/kg]
                    else MixedBoundaryFunctions.Add(massFracAssignmen.Value, UniformValue(0f));
                }
            }
            if (Simulation.AdaptionTransportScalars != null)
                SolverZeroGradientScalars.AddRange(Simulation.AdaptionTransportScalars.Keys);
            // Velocity and its c-components float with zero gradient, while UHat, VHat, WHat, d
            // and MI are fixed at zero on this boundary.
            SolverZeroGradientScalars.Add(Scalar.U);
            SolverZeroGradientScalars.Add(Scalar.V);
            SolverZeroGradientScalars.Add(Scalar.W);
            SolverZeroGradientScalars.Add(Scalar.Uc);
            SolverZeroGradientScalars.Add(Scalar.Vc);
            SolverZeroGradientScalars.Add(Scalar.Wc);
            BoundaryValueFunctions.Add(Scalar.UHat, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.VHat, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.WHat, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.d, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.MI, UniformValue(0f));
            SolverZeroGradientScalars.Add(Scalar.Gamma);
            SolverZeroGradientScalars.Add(Scalar.G);
            MixedBoundaryFunctions.Add(Scalar.Soot, UniformValue(0f));
            MixedBoundaryFunctions.Add(Scalar.Sn, UniformValue(0f));
            SolverZeroGradientScalars.Add(Scalar.AgeOfAir);
            SolverZeroGradientScalars.Add(Scalar.Passive);

            // The model's standard far-field functions become mixed functions. Any transport or
            // non-transport turbulence scalar they do not cover falls back to zero gradient, so no
            // turbulence scalar is left without a treatment.
            if (Simulation.TurbulenceModel != null)
            {
                Dictionary<Scalar, Func<BoundaryNode, float>> standardFunctions = Simulation.TurbulenceModel.StandardFarFieldFunctions();
                if (standardFunctions != null)
                    foreach (KeyValuePair<Scalar, Func<BoundaryNode, float>> standardFunction in standardFunctions)
                        MixedBoundaryFunctions.Add(standardFunction.Key, standardFunction.Value);
                foreach (Scalar scalar in Simulation.TurbulenceModel.TurbulenceTransportScalars)
                    if (standardFunctions == null || !standardFunctions.ContainsKey(scalar)) SolverZeroGradientScalars.Add(scalar);
                foreach (Scalar scalar in Simulation.TurbulenceModel.TurbulenceNonTransportScalars)
                    if (standardFunctions == null || !standardFunctions.ContainsKey(scalar)) SolverZeroGradientScalars.Add(scalar);
            }
        }
    }
}
