/*
 * Builds per-node profile functions for a wall boundary layer. Each method returns a closure that
 * captures friction velocity utau, wall height minz, density, viscosity and the constant B, and
 * the closure is later evaluated at a CFDNode. Most profiles depend only on the node's height
 * above minz, clamped so that nodes at or below the wall give zero. TKE is uniform, dissipation
 * falls as one over height, and the turbulence-frequency and Reynolds-stress profiles are built
 * from those two. DebugProfile adds a Gaussian bump over X and Y for testing.
 */
using devDept.Geometry;
using Insight.Common;
using Insight.Octrees;
using System;

namespace Insight.CFD.FlowProfiles
{
    /// <summary>
    /// Flat plate boundary layer profile functions
    /// </summary>
    internal static class LogLawBL
    {
        /// <summary>
        /// Log-law streamwise velocity. The log argument rho*zd*utau/mu is the height in wall
        /// units, so mu must be nonzero.
        /// </summary>
        internal static Func<CFDNode, float> UProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float zd = n.Z - minz;
                if (zd < 0) zd = 0;
                // Worked example: utau 0.5, rho 1.2, mu 1.8e-5 and zd 1 give a log argument near
                // 33333 and a log of about 10.41, so U is about 0.5*(25.40+5.2), roughly 15.3. At
                // zd 0 the log is skipped and U is 0.
                float U = zd == 0 ? 0 : utau * (2.43902422809f * (float)Math.Log(rho * zd * utau / mu) + B);
                // Very close to the wall the log can be negative enough to make U negative, and
                // this clamp holds the profile at zero there.
                if (U < 0) U = 0;
                return U;
            };
        }

        internal static Func<CFDNode, float> TKEProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                // Independent of height and of every argument except utau, so every node gets the
                // same TKE.
                return Utilities.Squared(utau / Wall.cmu25);
            };
        }

        internal static Func<CFDNode, float> TEDProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float zd = n.Z - minz;
                if (zd <= 0) return 0;
                // Falls as 1/zd and grows without bound approaching the wall. The zd <= 0 guard
                // above avoids dividing by zero.
                return utau * utau * utau / (TurbulenceModel.kappa * zd);
            };
        }

        internal static Func<CFDNode, float> TWDProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float zd = n.Z - minz;
                if (zd <= 0) return 0;
                // Ratio of dissipation to 0.09 times TKE. Fresh TED and TKE closures are built on
                // every call, so each node evaluation re-creates them.
                return TEDProfile(simulation, utau, minz, rho, mu, B).Invoke(n) / (0.09f * TKEProfile(simulation, utau, minz, rho, mu, B).Invoke(n));
            };
        }

        internal static Func<CFDNode, float> UUProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float tke = TKEProfile(simulation, utau, minz, rho, mu, B).Invoke(n);
                if (tke <= 0) return 0;
                // Each stress component is a fixed fraction of TKE. For tke 2, uu is 1.926, vv and
                // ww are 1.037 each, and wu is -0.6788.
                return 0.963f * tke;
            };
        }
        internal static Func<CFDNode, float> VVProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float tke = TKEProfile(simulation, utau, minz, rho, mu, B).Invoke(n);
                if (tke <= 0) return 0;
                return 0.5185f * tke;
            };
        }
        internal static Func<CFDNode, float> WWProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float tke = TKEProfile(simulation, utau, minz, rho, mu, B).Invoke(n);
                if (tke <= 0) return 0;
                return 0.5185f * tke;
            };
        }

        internal static Func<CFDNode, float> WUProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                float tke = TKEProfile(simulation, utau, minz, rho, mu, B).Invoke(n);
                if (tke <= 0) return 0;
                return -0.3394f * tke;
            };
        }
        /// <summary>
        /// UV and VW are zero at every node.
        /// </summary>
        internal static Func<CFDNode, float> UVProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                return 0;
            };
        }
        internal static Func<CFDNode, float> VWProfile(CFDSimulation simulation, float utau, float minz, float rho, float mu, float B = 5.2f)
        {
            return n =>
            {
                return 0;
            };
        }
    }

    internal static class DebugProfile
    {
        internal static Func<CFDNode, float> GaussianXY(CFDSimulation simulation, Point3D center, float halfWidth, float max)
        {
            // Worked example: a halfWidth of 2.355 gives sigma 1.
            float sigma = halfWidth / 2.355f;
            return n =>
            {
                // Despite its name, radius holds the squared distance from center in the XY plane.
                // Z is ignored.
                float radius = (float)(Utilities.IntegerPower(n.X - center.X, 2) + Utilities.IntegerPower(n.Y - center.Y, 2));
                double exp = 2 * Utilities.IntegerPower(sigma, 2);
                // At center the value is max. With sigma 1, at unit distance it is max*exp(-0.5),
                // about 0.61*max.
                return max * (float)Math.Exp(-radius / exp);
            };
        }
    }
}
