/*
 * Defines an inlet boundary condition that maps each solver scalar either to a function giving its
 * value at a boundary node or to a zero-gradient rule. Every constructor chains into the last one,
 * which stores velocity, temperature, fluid and profile and then calls SetBoundaryFunctions.
 * SetBoundaryFunctions clears the inherited BoundaryValueFunctions and SolverZeroGradientScalars
 * and refills them in a fixed order: velocity, temperature, enthalpy, mixture components, adaption
 * scalars, solver scalars, and turbulence last. Only a uniform profile and an atmospheric boundary
 * layer (ABL) profile are handled; any other profile throws while the functions are being built.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.CFD.FlowProfiles;
using Insight.Maths;

namespace Insight.CFD
{
    [Serializable]
    class Inlet : BoundaryCondition
    {
        internal Vector3F Velocity { get; set; }
        internal float Temperature { get; set; }
        internal Fluid Fluid { get; set; }
        /// <summary>
        /// Indexes InletProfileNames by Profile, so each InletProfile value used must have an entry
        /// there or this getter throws.
        /// </summary>
        public override string Notes
        {
            get { return "( " + Velocity.ToString() + " )  m/s inlet, " + Inlet.InletProfileNames[Profile] + " profile."; }
        }

        InletProfile Profile { get; set; }

        /// <summary>
        /// For the ABL profile, elements 0 and 1 are unboxed with (float) casts, so they must be
        /// boxed floats. A boxed double or int would throw InvalidCastException when a boundary
        /// value is evaluated.
        /// </summary>
        internal object[] ProfileData { get; set; }

        /// <summary>
        /// Uses the simulation's ambient temperature and fluid, the uniform profile, and a normal
        /// direction derived from the octree boundary.
        /// </summary>
        internal Inlet(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName, Vector3F velocity)
            : this(simulation, new BoundaryNodeReference(simulation, boundary), boundaryName, GetDirectionFromOctreeBoundary(boundary), velocity, simulation.AmbientTemperature, simulation.Settings.Fluid, InletProfile.Standard)
        { }

        internal Inlet(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName, Vector3F velocity, InletProfile profile, object[] profileData = null)
            : this(simulation, new BoundaryNodeReference(simulation, boundary), boundaryName, GetDirectionFromOctreeBoundary(boundary), velocity, simulation.AmbientTemperature, simulation.Settings.Fluid, profile, profileData)
        { }

        internal Inlet(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName, Vector3F velocity, float temperature, Fluid fluid)
            : this(simulation, new BoundaryNodeReference(simulation, boundary), boundaryName, GetDirectionFromOctreeBoundary(boundary), velocity, temperature, fluid, InletProfile.Standard)
        { }

        /// <summary>
        /// Used for node sets that are not a single octree boundary, so the normal direction is
        /// left Unset.
        /// </summary>
        internal Inlet(CFDSimulation simulation, BoundaryNodeReference boundaryNodeReference, string boundaryName, Vector3F velocity, float temperature, Fluid fluid, object[] profileData = null)
            : this(simulation, boundaryNodeReference, boundaryName, BoundaryNormalDirection.Unset, velocity, temperature, fluid, InletProfile.Standard, profileData)
        { }

        /// <summary>
        /// Copies settings into another simulation with a fresh BoundaryNodeReference bound to that
        /// simulation. The ProfileData array is shared with the source inlet, not copied.
        /// </summary>
        internal Inlet(CFDSimulation simulation, Inlet another, bool setNodes = true)
            : this(simulation, new BoundaryNodeReference(simulation, another.BoundaryNodeReference), another.Name, another.NormalDirection, another.Velocity, another.Temperature, another.Fluid, another.Profile, another.ProfileData, setNodes)
        { }

        internal Inlet(CFDSimulation simulation, BoundaryNodeReference boundaryNodeReference, string boundaryName, BoundaryNormalDirection normalDirection, Vector3F velocity, float temperature, Fluid fluid, InletProfile profile, object[] profileData = null, bool setNodes = true) 
            : base(simulation, boundaryNodeReference, boundaryName, normalDirection, setNodes)
        {
            // Every field read by SetBoundaryFunctions must be assigned before the call at the end
            // of this constructor.
            Type = BoundaryType.Inlet;
            // A null velocity becomes a new Vector3F, so Notes and the velocity functions never
            // dereference null.
            Velocity = velocity == null ? new Vector3F() : velocity;
            Temperature = temperature;
            Fluid = fluid;
            Profile = profile;
            ProfileData = profileData;
            // An ABL inlet given no profile data gets two default floats, so the ProfileData[0]
            // and ProfileData[1] casts have values to read.
            if (profile == InletProfile.ABL && profileData == null) ProfileData = new object[] { 10.0f, 0.01f };
            SetBoundaryFunctions();
        }

        private void SetVelocityBoundaryFunctions()
        {
            switch (Profile)
            {
                case InletProfile.Standard:
                    // Each velocity component is held constant over every node of the inlet.
                    BoundaryValueFunctions.Add(Scalar.U, UniformValue(Velocity.X));
                    BoundaryValueFunctions.Add(Scalar.V, UniformValue(Velocity.Y));
                    BoundaryValueFunctions.Add(Scalar.W, UniformValue(Velocity.Z));
                    break;
                case InletProfile.ABL:
                    // Only Velocity.X feeds the ABL profile, with the domain's minimum Z as the
                    // ground level. The profile delegate is rebuilt on every node evaluation, so
                    // Velocity and ProfileData are read at evaluation time, not when the boundary
                    // is set up.
                    BoundaryValueFunctions.Add(Scalar.U, n => RichardsHoxeyABL.UProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                    // ABL flow is taken along X only, so the V and W components are fixed at zero.
                    BoundaryValueFunctions.Add(Scalar.V, UniformValue(0.0f));
                    BoundaryValueFunctions.Add(Scalar.W, UniformValue(0.0f));
                    break;
                default:
                    throw new Exception("Velocity boundary functions not set for this profile.");
            }
        }

        private void SetTurbulenceBoundaryFunctions()
        {
            switch (Profile)
            {
                case InletProfile.Standard:
                    // The uniform profile takes turbulence values from the active turbulence model
                    // instead of computing them here.
                    NormalBoundaryFunctions();
                    break;
                case InletProfile.ABL:
                    // The SST check comes before the Reynolds-stress check, so SST takes this
                    // branch even if HasReynoldsStressModel would also be true for it.
                    if (Simulation.Settings.TurbulenceModel == TurbulenceModels.StandardKEpsilon)
                    {
                        BoundaryValueFunctions.Add(Scalar.k, n => RichardsHoxeyABL.TKEProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.epsilon, n => RichardsHoxeyABL.TEDProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.mut, n => RichardsHoxeyABL.MUTProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                    }
                    else if (Simulation.Settings.TurbulenceModel == TurbulenceModels.SST)
                    {
                        BoundaryValueFunctions.Add(Scalar.k, n => RichardsHoxeyABL.TKEProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.omega, n => RichardsHoxeyABL.TWDProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.mut, n => RichardsHoxeyABL.MUTProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                    }
                    else if (Simulation.Settings.HasReynoldsStressModel())
                    {
                        // Reynolds-stress models get all six stress components from the ABL
                        // profile, then omega for BSL or epsilon otherwise, and always mut.
                        BoundaryValueFunctions.Add(Scalar.uu, n => RichardsHoxeyABL.UUProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.vv, n => RichardsHoxeyABL.VVProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.ww, n => RichardsHoxeyABL.WWProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.uv, n => RichardsHoxeyABL.UVProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.vw, n => RichardsHoxeyABL.VWProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        BoundaryValueFunctions.Add(Scalar.wu, n => RichardsHoxeyABL.WUProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        if (Simulation.Settings.TurbulenceModel == TurbulenceModels.BSL)
                        {
                            BoundaryValueFunctions.Add(Scalar.omega, n => RichardsHoxeyABL.TWDProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        }
                        else
                        {
                            BoundaryValueFunctions.Add(Scalar.epsilon, n => RichardsHoxeyABL.TEDProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node));
                        }
                        BoundaryValueFunctions.Add(Scalar.mut, n =>
                            {
                                return RichardsHoxeyABL.MUTProfile(Simulation, Velocity.X, (float)Simulation.Domain.MinPoint.Z, (float)ProfileData[0], (float)ProfileData[1]).Invoke(n.Node);
                            });
                    }
                    else { throw new Exception("ABL boundary profiles have not been set for this turbulence model."); }
                    break;
                default:
                    throw new Exception("Velocity boundary functions not set for this profile.");
            }
        }

        private void NormalBoundaryFunctions()
        {
            // May return null when the model supplies no inlet values, in which case every
            // turbulence scalar falls through to zero gradient.
            Dictionary<Scalar, Func<BoundaryNode, float>> turbulenceFunctions = Simulation.TurbulenceModel.StandardInletFunctions();
            if (turbulenceFunctions != null)
            {
                foreach (var kvp in turbulenceFunctions) BoundaryValueFunctions.Add(kvp.Key, kvp.Value);
            }

            // not overridden transport scalars
            foreach (var scalar in Simulation.TurbulenceModel.TurbulenceTransportScalars)
            {
                // Transport scalars with no supplied inlet value get a zero gradient at the inlet
                // instead of a fixed value.
                if (turbulenceFunctions == null || !turbulenceFunctions.ContainsKey(scalar)) { SolverZeroGradientScalars.Add(scalar); }
            }

            // non-transported scalar values are calculated elsewhere - at this stage they are to be set to zero gradient
            foreach (var scalar in Simulation.TurbulenceModel.TurbulenceNonTransportScalars)
            {
                if (turbulenceFunctions == null || !turbulenceFunctions.ContainsKey(scalar)) { SolverZeroGradientScalars.Add(scalar); }
            }
        }

        /// <summary>
        /// Clears both collections first, so repeated calls rebuild the same set of entries instead
        /// of adding to the previous one.
        /// </summary>
        internal override void SetBoundaryFunctions()
        {
            ResetBoundaryFunctions();
            SetVelocityBoundaryFunctions();
            // The enthalpy functions below look up this T entry on each evaluation, so T must be
            // added before any enthalpy value is requested.
            BoundaryValueFunctions.Add(Scalar.T, UniformValue(Temperature));

            // Enthalpy
            if (Simulation.HasTemperatureDependentCp)
            {
                // Need to calculate enthalpy on the boundary, using a constant temperature.
                //
                BoundaryValueFunctions.Add(Scalar.h, bn =>
                {                
                    // Enthalpy uses the mean of Cp at the reference temperature and at the inlet
                    // temperature, times their difference. For example, Cp values of 1000 and 1010
                    // with a 20 K difference give 0.5 × 2010 × 20 = 20100.
                    var normalTemp = BoundaryValueFunctions[Scalar.T].Invoke(bn);
                    var tRefCp = Fluid.GetCp(bn.Node, CFDSimulation.EnthalpyTemperatureReference);
                    var tCp = Fluid.GetCp(bn.Node, normalTemp);
                    return 0.5f * (tRefCp + tCp) * (normalTemp - CFDSimulation.EnthalpyTemperatureReference);
                });
            }
            else
            {
                // no temperature dependence -> keep it simple
                BoundaryValueFunctions.Add(Scalar.h, bn => Fluid.GetCp(bn.Node, false) * (BoundaryValueFunctions[Scalar.T].Invoke(bn) - CFDSimulation.EnthalpyTemperatureReference));
            }

            // Multi-component fluid
            if (Simulation.MultiComponentScalarAssignments != null)
            {
                // If the inlet fluid is itself one of the mixture components, that component's
                // scalar is 1 and every other component's scalar is 0.
                if (Simulation.MultiComponentScalarAssignments.Any(kvp => kvp.Key.Equals(Fluid)))
                {
                    // Set the correct scalar to one.
                    var scalarKey = Simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid));
                    BoundaryValueFunctions.Add(scalarKey.Value, UniformValue(1f));
                    foreach (var component in Simulation.MultiComponentScalarAssignments)
                    {
                        if (component.Value != scalarKey.Value) BoundaryValueFunctions.Add(component.Value, UniformValue(0f));
                    }
                }
                else
                {
                    // Air is split into N2 and O2 only when a reaction is configured. Otherwise
                    // airMassFraction is 0 and no adjustment is applied.
                    var airMassFraction = Simulation.Settings.Reaction != null ? Fluid.GetMassFraction(null, Fluid.Air) : 0f;
                    foreach (var component in Simulation.MultiComponentScalarAssignments)
                    {
                        var airComponentAdjust = 0f;
                        if (airMassFraction > 0f && component.Key.Equals(Fluid.N2)) airComponentAdjust = airMassFraction * Fluid.N2AirMassFraction;
                        else if (airMassFraction > 0f && component.Key.Equals(Fluid.O2)) airComponentAdjust = airMassFraction * Fluid.O2AirMassFraction;
                        // Each component's scalar is the fluid's overlapping mass fraction of it,
                        // plus its share of the air content for N2 and O2.
                        BoundaryValueFunctions.Add(component.Value, UniformValue(Fluid.GetOverlappingMassFraction(component.Key) + airComponentAdjust));
                    }
                }
            }

            if (Simulation.AdaptionTransportScalars != null)
            {
                foreach (var kvp in Simulation.AdaptionTransportScalars)
                {
                    // An adaption scalar is 1 only when this inlet comes from an Inflow listed for
                    // that scalar. Domain-boundary inlets always get 0.
                    if (BoundaryNodeReference.Type == BoundaryNodeReferenceType.Inflow && kvp.Value.Contains(BoundaryNodeReference.Values[0]))
                    {
                        BoundaryValueFunctions.Add(kvp.Key, UniformValue(1f));
                    }
                    else BoundaryValueFunctions.Add(kvp.Key, UniformValue(0f));
                }
            }

            // Pressure, pressure correction, the hat velocities, d and Gamma are given zero
            // gradient; the Uc, Vc and Wc scalars are fixed at zero.
            SolverZeroGradientScalars.Add(Scalar.d);

            BoundaryValueFunctions.Add(Scalar.Uc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Vc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Wc, UniformValue(0f));
            SolverZeroGradientScalars.Add(Scalar.UHat);
            SolverZeroGradientScalars.Add(Scalar.VHat);
            SolverZeroGradientScalars.Add(Scalar.WHat);
            SolverZeroGradientScalars.Add(Scalar.PP);
            SolverZeroGradientScalars.Add(Scalar.P);

            SolverZeroGradientScalars.Add(Scalar.Gamma);
            // ABL inlets extrapolate G with zero gradient; other profiles fix it at zero.
            if (Profile == InletProfile.ABL)
            {
                SolverZeroGradientScalars.Add(Scalar.G);
            }
            else BoundaryValueFunctions.Add(Scalar.G, UniformValue(0f));

            // Fresh fluid enters with zero age of air and no passive scalar, Sn or soot.
            BoundaryValueFunctions.Add(Scalar.AgeOfAir, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Passive, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Sn, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Soot, UniformValue(0f));

            // Turbulence entries are added only when a turbulence model exists and the settings
            // are not laminar.
            if (Simulation.TurbulenceModel != null && Simulation.Settings.TurbulenceModel != TurbulenceModels.Laminar)
            {
                SetTurbulenceBoundaryFunctions();
            }
        }

        /// <summary>
        /// Display names for Notes; an entry is needed for every InletProfile value an inlet can
        /// hold.
        /// </summary>
        internal static Dictionary<InletProfile, string> InletProfileNames = new Dictionary<InletProfile, string>
        { { InletProfile.Standard, "standard" }, { InletProfile.ABL, "ABL" } };
    }
}
