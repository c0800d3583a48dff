/*
 * Builds height-dependent inflow profiles for an atmospheric boundary layer. Each factory computes
 * the friction velocity once from the reference speed, reference height and roughness length. It
 * then returns a closure that the caller evaluates per CFDNode. Height is measured from minz, and
 * nodes below it are treated as ground level. TWDProfile composes the TKE and dissipation
 * closures, so all profiles built with equal arguments share one friction velocity.
 */
using System;

namespace Insight.CFD.FlowProfiles
{
    internal static class RichardsHoxeyABL
    {
        /// <summary>
        /// Log-law speed profile. GetUStar inverts the same logarithm, so a node at dz = zref
        /// returns exactly uref, and a node at or below minz returns 0 because ln(z0 / z0) = 0.
        /// </summary>
        internal static Func<Octrees.CFDNode, float> UProfile(CFDSimulation simulation,
            float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) => 
            {
                float dz = n.Z - minz;
                // Clamping keeps the logarithm's argument at least 1, so nodes below minz never
                // get a reversed speed.
                if (dz < 0f)
                {
                    dz = 0f;
                }
                return   ustar / TurbulenceModel.kappa * (float)Math.Log((dz + z0) / z0);
            };
        }
        /// <summary>
        /// Turbulent kinetic energy is constant with height: u*² divided by sqrt(0.09) = 0.3, so u*
        /// = 0.3 gives k = 0.3.
        /// </summary>
        internal static Func<Octrees.CFDNode, float> TKEProfile(CFDSimulation simulation,
            float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float sqrtCmu = (float)Math.Sqrt(0.09f);
            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                return (ustar * ustar) / sqrtCmu;
            };
        }
        /// <summary>
        /// The normal-stress profiles return the TKE value scaled by a fixed factor: 0.882 here,
        /// 0.62 for VV and 0.498 for WW.
        /// </summary>
        internal static Func<Octrees.CFDNode, float> UUProfile(CFDSimulation simulation,
           float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float sqrtCmu = (float)Math.Sqrt(0.09f);

            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                return (0.882f * ustar * ustar) / sqrtCmu;
            };
        }
        internal static Func<Octrees.CFDNode, float> VVProfile(CFDSimulation simulation,
           float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float sqrtCmu = (float)Math.Sqrt(0.09f);

            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                return (0.62f * ustar * ustar) / sqrtCmu;
            };
        }
        internal static Func<Octrees.CFDNode, float> WWProfile(CFDSimulation simulation,
           float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float sqrtCmu = (float)Math.Sqrt(0.09f);

            float ustar = GetUStar(uref, zref, z0);
            return (Octrees.CFDNode n) =>
            {
                return (0.498f * ustar * ustar) / sqrtCmu;
            };

        }
        internal static Func<Octrees.CFDNode, float> WUProfile(CFDSimulation simulation,
            float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                // The magnitude is u*², always non-negative, and its sign opposes uref;
                // Math.Sign(0) is 0, so zero wind gives zero shear.
                return -Math.Sign(uref) * (ustar * ustar);
            };
        }
        /// <summary>
        /// UV and VW are zero at every node.
        /// </summary>
        internal static Func<Octrees.CFDNode, float> UVProfile(CFDSimulation simulation,
            float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            return (Octrees.CFDNode n) =>
            {
                return 0.0f;
            };
        }
        internal static Func<Octrees.CFDNode, float> VWProfile(CFDSimulation simulation,
            float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            return (Octrees.CFDNode n) =>
            {
                return 0.0f;
            };
        }
        /// <summary>
        /// Dissipation falls as 1 / (dz + z0). The absolute value keeps it positive when uref, and
        /// so u*, is negative.
        /// </summary>
        internal static Func<Octrees.CFDNode, float> TEDProfile(CFDSimulation simulation, float uref, float minz, float zref = 10.0f, float z0 = 0.01f)
        {
            float ustar = GetUStar(uref, zref, z0);
            float ustar3 = Math.Abs(ustar * ustar * ustar);

            return (Octrees.CFDNode n) =>
            {
                float dz = n.Z - minz;
                if(dz < 0f)
                {
                    dz = 0f;
                }
                
                return ustar3 / (TurbulenceModel.kappa * (dz + z0));
            };
        }
        internal static Func<Octrees.CFDNode, float> TWDProfile(CFDSimulation simulation, float uref, float minz, float zref = 10, float z0 = 0.01f)
        {
            var kProfile = RichardsHoxeyABL.TKEProfile(simulation, uref, minz,  zref, z0);
            var epsilonProfile = RichardsHoxeyABL.TEDProfile(simulation, uref, minz, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                float k = kProfile(n);
                float epsilon = epsilonProfile(n);
                
                // Both floors keep the ratio finite when uref is 0 and k and epsilon vanish; the
                // result is then 1e-9 / (0.09 × 1e-9) ≈ 11.1.
                if(k < 1e-9f)
                {
                    k = 1e-9f;
                }
                if(epsilon < 1e-9f)
                {
                    epsilon = 1e-9f;
                }

                return epsilon / (0.09f * k);
            };
        }
        /// <summary>
        /// Eddy viscosity grows linearly with height. It equals 0.09·k²/ε from the TKE and
        /// dissipation profiles: 0.09·(u*⁴/0.09) / (|u*|³ / (kappa·(dz + z0))) = |u*|·kappa·(dz +
        /// z0).
        /// </summary>
        internal static Func<Octrees.CFDNode, float> MUTProfile(CFDSimulation simulation, float uref, float minz, float zref = 10, float z0 = 0.01f)
        {
            float ustar = GetUStar(uref, zref, z0);

            return (Octrees.CFDNode n) =>
            {
                float dz = n.Z - minz;
                if (dz < 0f)
                {
                    dz = 0;
                }
                
                float mut = Math.Abs(ustar) * TurbulenceModel.kappa * (dz + z0);
                return mut;
            };
        }
        /// <summary>
        /// Friction velocity from inverting the log law at zref. It carries uref's sign and is 0
        /// when uref is 0, and z0 must be positive for the logarithm to be defined.
        /// </summary>
        internal static float GetUStar(float uref, float zref, float z0)
        {
            return ((TurbulenceModel.kappa * uref) / ((float)Math.Log((zref + z0) / z0)));
        }
    }
}
