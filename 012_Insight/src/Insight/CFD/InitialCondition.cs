/*
 * Supplies starting values for a simulation field, one value per node, from a condition type and a
 * parameter array. The constructor only stores the type, the values and the host simulation. The
 * per-node function is built by SetFunction on the first GetValue call and cached in a
 * non-serialized field, so after deserialization it is rebuilt from Type and Values. The
 * simulation reference is also non-serialized and must be assigned through Simulation before
 * GetValue on a restored instance. Every type except ConstantValue reads or passes it. How many
 * Values are read depends on the type: one for constant and ratio types, two or four for
 * Richards–Hoxey profiles, and four for log-law profiles.
 */
using System;
using System.Linq;
using Insight.Octrees;
using Insight.CFD.FlowProfiles;
using devDept.Geometry;
using Insight.Maths;

namespace Insight.CFD
{
    [Serializable]
    internal class InitialCondition
    {
        /// <summary>
        /// Keeps the array it was given rather than a copy, so an instance made by the copying
        /// constructor shares its Values array with the source.
        /// </summary>
        internal float[] Values { get; set; }
        internal InitialConditionType Type { get; set; }
        [NonSerialized]
        private Func<CFDNode, float> valueFunc;
        [NonSerialized]
        private CFDSimulation simulation;
        internal CFDSimulation Simulation { get => simulation; set => simulation = value; }

        /// <summary>
        /// Copies the type and reuses the source's parameter array, attached to a new host
        /// simulation.
        /// </summary>
        internal InitialCondition(CFDSimulation host, InitialCondition another) : this(host, another.Type, another.Values)
        { }

        internal InitialCondition(CFDSimulation host, InitialConditionType type, params float[] values)
        {
            Simulation = host;
            Type = type;
            Values = values;
        }

        /// <summary>
        /// Each case captures the parameters it needs when the function is built. Apart from
        /// ConstantValue, later edits to Values have no effect once the function is cached.
        /// </summary>
        private void SetFunction()
        {
            switch (Type)
            {
                case InitialConditionType.ConstantValue:
                    valueFunc = (n) =>
                    {
                        // Reads Values[0] on every call, so this case does reflect later changes
                        // to the array.
                        return Values[0];
                    };
                    break;
                case InitialConditionType.SetEddyViscosityFromViscosityRatio:
                    {
                        // R is the ratio of eddy to molecular viscosity. With R = 10 and a node
                        // viscosity of 1.8e-5, the result is 1.8e-4.
                        float R = Values[0];
                        valueFunc = (n) =>
                        {
                            return R * Simulation.Settings.Fluid.GetMolecularViscosity(n);
                        };
                    }
                    break;
                case InitialConditionType.TEDFromViscosityRatio:
                    {
                        float R = Values[0];
                        float mine = 1e-9f;
                        float cmu = 0.09f;
                        valueFunc = (n) =>
                        {
                            // Dissipation is Cmu·ρ·k²/(R·μ), floored at 1e-9. With ρ = 1.2, k =
                            // 0.1, R = 10 and μ = 1.8e-5, this gives 0.00108 / 0.00018 = 6.
                            return Math.Max(cmu * n.rho.Value * Common.Utilities.Squared(n.k.Value) / (R * Simulation.Settings.Fluid.GetMolecularViscosity(n)), mine);
                        };
                    }
                    break;
                case InitialConditionType.TWDFromViscosityRatio:
                    {
                        float R = Values[0];
                        float minw = 1e-9f;
                        valueFunc = (n) =>
                        {
                            // Specific dissipation is ρ·k/(R·μ); with the same numbers, 0.12 /
                            // 1.8e-4 ≈ 667. The floor keeps it positive when k is zero.
                            return Math.Max(n.rho.Value * n.k.Value / (R * Simulation.Settings.Fluid.GetMolecularViscosity(n)), minw);
                        };
                    }
                    break;
                case InitialConditionType.TKEFromTurbulenceIntensity:
                    {
                        float I = Values[0];
                        float mink = 1e-6f;
                        valueFunc = (n) =>
                        {
                            // Derived from the node's velocity magnitude and intensity I, with a
                            // floor of 1e-6 so that nodes at rest still get a positive k.
                            return Math.Max(TurbulenceModel.TKEFromTurbulenceIntensity(Simulation.Octree.CalcVelocityMagnitude(n), I), mink);
                        };
                    }
                    break;
                case InitialConditionType.RichardsHoxeyU:
                    // With exactly two Values, the third and fourth profile arguments default to
                    // 10 and 0.01; otherwise four Values are read. The same rule applies to each
                    // Richards–Hoxey case below.
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.UProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.UProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyTKE:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.TKEProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.TKEProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyTED:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.TEDProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.TEDProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyTWD:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.TWDProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.TWDProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyUU:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.UUProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.UUProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyVV:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.VVProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.VVProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyWW:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.WWProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.WWProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyUV:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.UVProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.UVProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyVW:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.VWProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.VWProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.RichardsHoxeyWU:
                    valueFunc = Values.Length == 2 ? RichardsHoxeyABL.WUProfile(Simulation, Values[0], Values[1], 10f, 0.01f) : RichardsHoxeyABL.WUProfile(Simulation, Values[0], Values[1], Values[2], Values[3]);
                    break;
                case InitialConditionType.LogLawBLU:
                    // Log-law profiles always read four Values and pass a fixed fifth argument of
                    // 5.2; every log-law case below does the same.
                    valueFunc = LogLawBL.UProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLTKE:
                    valueFunc = LogLawBL.TKEProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLTED:
                    valueFunc = LogLawBL.TEDProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLTWD:
                    valueFunc = LogLawBL.TWDProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLUU:
                    valueFunc = LogLawBL.UUProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLVV:
                    valueFunc = LogLawBL.VVProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLWW:
                    valueFunc = LogLawBL.WWProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.LogLawBLWU:
                    valueFunc = LogLawBL.WUProfile(Simulation, Values[0], Values[1], Values[2], Values[3], 5.2f);
                    break;
                case InitialConditionType.Debug:
                    // Centred on the origin with fixed arguments 50 and 1; Values is not read.
                    valueFunc = DebugProfile.GaussianXY(Simulation, Point3D.Origin, 50f, 1f);
                    break;
                default:
                    // An unrecognised type fails only on the first GetValue, not at construction.
                    throw new Exception("Initial condition function not set.");
            }
        }

        internal float GetValue(CFDNode node)
        {
            // Builds and caches the function on first use, so later calls go straight to it.
            if (valueFunc == null) SetFunction();
            return valueFunc(node);
        }



    }
}
