using System;
using System.Linq;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Windows;
using devDept.Eyeshot;
using System.ComponentModel;
using System.Collections.Generic;
using Insight.Octrees;

using Newtonsoft.Json;

namespace Insight.CFD
{
    /// <summary>
    /// A class for a CFD model. Includes Mesh and Solver
    /// </summary>
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {

        #region Optimized Scalar Properties

        #region Static Scalar Dictionaries

        /// <summary>
        /// A dictionary storing CTD and UI names as strings for each of the scalar properties
        /// </summary>
        internal static Dictionary<Scalar, string> ScalarNames = new Dictionary<Scalar, string>()
        {
            { Scalar.U, "Momentum: U" },
            { Scalar.V, "Momentum: V" },
            { Scalar.W, "Momentum: W" },
            { Scalar.UMag, "Momentum: Velocity Magnitude" },
            { Scalar.MI, "Continuity: Mass Imbalance" },
            { Scalar.P, "Continuity: Pressure" },
            { Scalar.PP, "Continuity: Pressure Correction" },
            { Scalar.T, "Energy: Temperature" },
            { Scalar.h, "Energy: Enthalpy" },
            { Scalar.rho, "Fluid: Density" },
            { Scalar.Y0, "Mass Fraction : Component 0" },
            { Scalar.Y1, "Mass Fraction : Component 1" },
            { Scalar.Y2, "Mass Fraction : Component 2" },
            { Scalar.Y3, "Mass Fraction : Component 3" },
            { Scalar.Y4, "Mass Fraction : Component 4" },
            { Scalar.Y5, "Mass Fraction : Component 5" },
            { Scalar.A0, "Adaption Scalar 0" },
            { Scalar.A1, "Adaption Scalar 1" },
            { Scalar.A2, "Adaption Scalar 2" },
            { Scalar.A3, "Adaption Scalar 3" },
            { Scalar.A4, "Adaption Scalar 4" },
            { Scalar.A5, "Adaption Scalar 5" },
            { Scalar.k, "Turbulence: k" },
            { Scalar.epsilon, "Turbulence: epsilon" },
            { Scalar.omega, "Turbulence: omega" },
            { Scalar.uu, "Turbulence: uu" },
            { Scalar.vv, "Turbulence: vv" },
            { Scalar.ww, "Turbulence: ww" },
            { Scalar.uv, "Turbulence: uv" },
            { Scalar.vw, "Turbulence: vw" },
            { Scalar.wu, "Turbulence: wu" },
            { Scalar.d, "Solution: 1 / ap" },
            { Scalar.Uc, "Solution: U Correction" },
            { Scalar.Vc, "Solution: V Correction" },
            { Scalar.Wc, "Solution: W Correction" },
            { Scalar.UHat, "Solution: UHat" },
            { Scalar.VHat, "Solution: VHat" },
            { Scalar.WHat, "Solution: WHat" },
            { Scalar.mut, "Turbulence: eddy viscosity" },
            { Scalar.Gamma, "Solution: Diffusivity" },
            { Scalar.AgeOfAir, "Solution: Age of Air" },
            { Scalar.r, "Combustion: Reaction Rate" },
            { Scalar.Sn, "Combustion: Radical Nuclei" },
            { Scalar.Soot, "Combustion: Soot Mass Fraction" },
            { Scalar.G, "Radiation: Incident Radiation" },
            { Scalar.I, "Radiation: Intensity" },
            { Scalar.Ka, "Radiation: Absorption Coefficient" },
            { Scalar.Passive, "Solution: Passive Scalar" },
            { Scalar.Debug, "DEBUG Scalar" }
        };

        /// <summary>
        /// A dictionary storing CTD and UI names as strings for each of the scalar properties
        /// </summary>
        internal static Dictionary<Scalar, string> ShortScalarNames = new Dictionary<Scalar, string>()
        {

            { Scalar.U, "Streamwise Velocity" },
            { Scalar.V, "Cross-stream Velocity" },
            { Scalar.W, "Vertical Velocity" },
            { Scalar.UMag, "Velocity Magnitude" },
            { Scalar.MI, "Mass Imbalance" },
            { Scalar.P, "Pressure" },
            { Scalar.PP, "Pressure Correction" },
            { Scalar.T, "Temperature" },
            { Scalar.h, "Enthalpy" },
            { Scalar.rho, "Density" },
            { Scalar.Y0, "Mass Fraction 0" },
            { Scalar.Y1, "Mass Fraction 1" },
            { Scalar.Y2, "Mass Fraction 2" },
            { Scalar.Y3, "Mass Fraction 3" },
            { Scalar.Y4, "Mass Fraction 4" },
            { Scalar.Y5, "Mass Fraction 5" },
            { Scalar.A0, "Adaption Scalar 0" },
            { Scalar.A1, "Adaption Scalar 1" },
            { Scalar.A2, "Adaption Scalar 2" },
            { Scalar.A3, "Adaption Scalar 3" },
            { Scalar.A4, "Adaption Scalar 4" },
            { Scalar.A5, "Adaption Scalar 5" },
            { Scalar.k, "k" },
            { Scalar.epsilon, "Epsilon" },
            { Scalar.omega, "Omega" },
            { Scalar.uu, "uu" },
            { Scalar.vv, "vv" },
            { Scalar.ww, "ww" },
            { Scalar.uv, "uv" },
            { Scalar.vw, "vw" },
            { Scalar.wu, "wu" },
            { Scalar.d, "1 / ap" },
            { Scalar.Uc, "U Correction" },
            { Scalar.Vc, "V Correction" },
            { Scalar.Wc, "W Correction" },
            { Scalar.UHat, "UHat" },
            { Scalar.VHat, "VHat" },
            { Scalar.WHat, "WHat" },
            { Scalar.mut, "Eddy Viscosity" },
            { Scalar.Gamma, "Diffusivity" },
            { Scalar.AgeOfAir, "Mean Age-of-Air" },
            { Scalar.r, "Reaction Rate" },
            { Scalar.Sn, "Radical Nuclei" },
            { Scalar.Soot, "Soot Mass Fraction" },
            { Scalar.G, "Incident Radiation" },
            { Scalar.I, "Intensity" },
            { Scalar.Ka, "Ka" },
            { Scalar.Passive, "Passive" },
            { Scalar.Debug, "DEBUG" }
        };

        /// <summary>
        /// A dictionary storing scalar units used for importing and exporting
        /// </summary>
        internal static Dictionary<Scalar, string> ScalarUnitStrings = new Dictionary<Scalar, string>()
        {

            { Scalar.U, "m/s" },
            { Scalar.V, "m/s" },
            { Scalar.W, "m/s" },
            { Scalar.UMag, "m/s" },
            { Scalar.MI, "kg/m^3.s" },
            { Scalar.P, "Pa" },
            { Scalar.PP, "Pa" },
            { Scalar.T, "K" },
            { Scalar.h, "m^2/s^2" },
            { Scalar.rho, "kg/m^3" },
            { Scalar.Y0, "" },
            { Scalar.Y1, "" },
            { Scalar.Y2, "" },
            { Scalar.Y3, "" },
            { Scalar.Y4, "" },
            { Scalar.Y5, "" },
            { Scalar.A0, "" },
            { Scalar.A1, "" },
            { Scalar.A2, "" },
            { Scalar.A3, "" },
            { Scalar.A4, "" },
            { Scalar.A5, "" },
            { Scalar.k, "m^2/s^2" },
            { Scalar.epsilon, "m^2/s^3" },
            { Scalar.omega, "1/s" },
            { Scalar.uu, "m^2/s^2" },
            { Scalar.vv, "m^2/s^2" },
            { Scalar.ww, "m^2/s^2" },
            { Scalar.uv, "m^2/s^2" },
            { Scalar.vw, "m^2/s^2" },
            { Scalar.wu, "m^2/s^2" },
            { Scalar.d, "" },
            { Scalar.Uc, "m/s" },
            { Scalar.Vc, "m/s" },
            { Scalar.Wc, "m/s" },
            { Scalar.UHat, "m/s" },
            { Scalar.VHat, "m/s" },
            { Scalar.WHat, "m/s" },
            { Scalar.mut, "kg/m.s" },
            { Scalar.Gamma, "kg/m.s" },
            { Scalar.AgeOfAir, "s" },
            { Scalar.r, "" },
            { Scalar.Sn, "mol/kg" },
            { Scalar.Soot, "" },
            { Scalar.G, "W/m^2" },
            { Scalar.I, "W/Sr.m^2" },
            { Scalar.Ka, "1/m" },
            { Scalar.Passive, "" },
            { Scalar.Debug, "" }
        };

        /// <summary>
        /// A list storing scalar types that are positive definite (values must always be greater than 0)
        /// </summary>
        internal static List<Scalar> PositiveDefiniteScalars = new List<Scalar>()
        {
            Scalar.k,
            Scalar.omega,
            Scalar.epsilon,
            Scalar.uu,
            Scalar.vv,
            Scalar.ww,
            Scalar.Y0,
            Scalar.Y1,
            Scalar.Y2,
            Scalar.Y3,
            Scalar.Y4,
            Scalar.Y5,
            Scalar.T,
            Scalar.Gamma,
            Scalar.Sn,
            Scalar.Soot,
            Scalar.AgeOfAir,
            Scalar.G,
            Scalar.I
        };

        #endregion

        #region Scalar Dictionary Functions

        /// <summary>
        /// A method for getting the current value of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetScalarValue = new Dictionary<Scalar, Func<CFDNode, float>>()
        {
            { Scalar.U, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive  ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.U]) : n.U.Value : 0},
            { Scalar.V, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.V]) : n.V.Value : 0},
            { Scalar.W, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.W]) : n.W.Value: 0},
            { Scalar.UMag, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.UMag]) : n.UMag: 0},
            { Scalar.MI, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.MI]) : n.MI: 0},
            { Scalar.P, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.P]) : n.P.Value: 0},
            { Scalar.PP, n => n.IsExternal? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.PP]) : n.PP.Value: 0},
            { Scalar.T, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.T]) : n.T.Value : 273.15f},
            { Scalar.h, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.h]) : n.h.Value : 0},
            { Scalar.rho, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.rho]) : n.rho.Value: 1.225f},
            { Scalar.Y0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y0]) : n.Y0.Value: 1f},
            { Scalar.Y1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y1]) : n.Y1.Value: 0},
            { Scalar.Y2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y2]) : n.Y2.Value: 0},
            { Scalar.Y3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y3]) : n.Y3.Value: 0},
            { Scalar.Y4, n => n.IsExternal? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y4]) : n.Y4.Value: 0},
            { Scalar.Y5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Y5]) : n.Y5.Value: 0},
            { Scalar.A0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A0]) : n.A0.Value : 0},
            { Scalar.A1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A1]) : n.A1.Value: 0},
            { Scalar.A2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A2]) : n.A2.Value: 0},
            { Scalar.A3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A3]) : n.A3.Value : 0},
            { Scalar.A4, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A4]) : n.A4.Value: 0},
            { Scalar.A5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.A5]) : n.A5.Value : 0},
            { Scalar.k, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.k]) : n.k.Value: 0},
            { Scalar.epsilon, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.epsilon]) : n.epsilon.Value: 0},
            { Scalar.omega, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.omega]) : n.omega.Value: 0},
            { Scalar.uu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.uu]) : n.uu.Value : 0},
            { Scalar.vv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.vv]) : n.vv.Value: 0},
            { Scalar.ww, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.ww]) : n.ww.Value : 0},
            { Scalar.uv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.uv]) : n.uv.Value: 0},
            { Scalar.vw, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.vw]) : n.vw.Value : 0},
            { Scalar.wu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.wu]) : n.wu.Value : 0},
            { Scalar.d, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.d]) : n.d : 0},
            { Scalar.Uc, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Uc]) : n.Uc : 0},
            { Scalar.Vc, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Vc]) : n.Vc : 0},
            { Scalar.Wc, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Wc]) : n.Wc : 0},
            { Scalar.UHat, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.UHat]) : n.UHat: 0},
            { Scalar.VHat, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.VHat]) : n.VHat : 0},
            { Scalar.WHat, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive  ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.WHat]) : n.WHat : 0},
            { Scalar.mut, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.mut]) : n.mut : 0},
            { Scalar.Gamma, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Gamma]) : n.Gamma.Value : 0},
            { Scalar.AgeOfAir, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.AgeOfAir]) : n.AgeOfAir.Value : 0},
            { Scalar.Sn, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Sn]) : n.Xn.Value : 0},
            { Scalar.Soot, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Soot]) : n.YSoot.Value : 0},
            { Scalar.G, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.G]) : n.G.Value : 0},
            { Scalar.Ka, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Ka]) : n.Ka : 0},
            { Scalar.r, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.r]) : n.r : 0},
            { Scalar.Passive, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Passive]) : n.P0.Value : 0},
            { Scalar.Debug, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarValue[Scalar.Debug]) : n.Debug : 0}
        };

        /// <summary>
        /// A method for getting the gradient source term in the x-direction of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetGradientX = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.U.dX) : n.U.dX},
            { Scalar.V, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.V.dX) : n.V.dX},
            { Scalar.W, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.W.dX) : n.W.dX},
            { Scalar.P, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.P.dX) : n.P.dX},
            { Scalar.PP, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.PP.dX) : n.PP.dX},
            { Scalar.T, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.T.dX) : n.T.dX},
            { Scalar.h, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.h.dX) : n.h.dX},
            { Scalar.rho, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.rho.dX) : n.rho.dX},
            { Scalar.k, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.k.dX) : n.k.dX},
            { Scalar.omega, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.omega.dX) : n.omega.dX},
            { Scalar.Gamma, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Gamma.dX) : n.Gamma.dX}
        };

        /// <summary>
        /// A method for getting the gradient source term in the y-direction of a scalar variable for a given location
        /// </summary>

        internal static Dictionary<Scalar, Func<CFDNode, float>> GetGradientY = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.U.dY) : n.U.dY},
            { Scalar.V, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.V.dY) : n.V.dY},
            { Scalar.W, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.W.dY) : n.W.dY},
            { Scalar.P, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.P.dY) : n.P.dY},
            { Scalar.PP, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.PP.dY) : n.PP.dY},
            { Scalar.T, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.T.dY) : n.T.dY},
            { Scalar.h, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.h.dY) : n.h.dY},
            { Scalar.rho, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.rho.dY) : n.rho.dY},
            { Scalar.k, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.k.dY) : n.k.dY},
            { Scalar.omega, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.omega.dY) : n.omega.dY},
            { Scalar.Gamma, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Gamma.dY) : n.Gamma.dY}
        };

        /// <summary>
        /// A method for getting the gradient source term in the z-direction of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetGradientZ = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.U.dZ) : n.U.dZ},
            { Scalar.V, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.V.dZ) : n.V.dZ},
            { Scalar.W, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.W.dZ) : n.W.dZ},
            { Scalar.P, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.P.dZ) : n.P.dZ},
            { Scalar.PP, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.PP.dZ) : n.PP.dZ},
            { Scalar.T, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.T.dZ) : n.T.dZ},
            { Scalar.h, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.h.dZ) : n.h.dZ},
            { Scalar.rho, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.rho.dZ) : n.rho.dZ},
            { Scalar.k, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.k.dZ) : n.k.dZ},
            { Scalar.omega, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.omega.dZ) : n.omega.dZ},
            { Scalar.Gamma, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Gamma.dZ) : n.Gamma.dZ}
        };

        /// <summary>
        /// A method for obtaining the last timestep's (old) value of a given scalar
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetScalarOldValue = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive  ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.U]) : n.U.OldValue : 0},
            { Scalar.V, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.V]) : n.V.OldValue : 0},
            { Scalar.W, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.W]) : n.W.OldValue: 0},
            { Scalar.P, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.P]) : n.P.OldValue: 0},
            { Scalar.PP, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.PP]) : n.PP.OldValue: 0},
            { Scalar.h, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.h]) : n.h.OldValue : 0},
            { Scalar.rho, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.rho]) : n.rho.OldValue: 0},
            { Scalar.Y0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y0]) : n.Y0.OldValue: 1f},
            { Scalar.Y1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y1]) : n.Y1.OldValue: 0},
            { Scalar.Y2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y2]) : n.Y2.OldValue: 0},
            { Scalar.Y3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y3]) : n.Y3.OldValue: 0},
            { Scalar.Y4, n => n.IsExternal? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y4]) : n.Y4.OldValue: 0},
            { Scalar.Y5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Y5]) : n.Y5.OldValue: 0},
            { Scalar.A0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A0]) : n.A0.OldValue: 0},
            { Scalar.A1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A1]) : n.A1.OldValue: 0},
            { Scalar.A2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A2]) : n.A2.OldValue : 0},
            { Scalar.A3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A3]) : n.A3.OldValue: 0},
            { Scalar.A4, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A4]) : n.A4.OldValue : 0},
            { Scalar.A5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.A5]) : n.A5.OldValue : 0},
            { Scalar.k, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.k]) : n.k.OldValue: 0},
            { Scalar.epsilon, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.epsilon]) : n.epsilon.OldValue: 0},
            { Scalar.omega, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.omega]) : n.omega.OldValue: 0},
            { Scalar.uu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.uu]) : n.uu.OldValue : 0},
            { Scalar.vv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.vv]) : n.vv.OldValue: 0},
            { Scalar.ww, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.ww]) : n.ww.OldValue : 0},
            { Scalar.uv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.uv]) : n.uv.OldValue: 0},
            { Scalar.vw, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.vw]) : n.vw.OldValue : 0},
            { Scalar.wu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.wu]) : n.wu.OldValue : 0},
            { Scalar.AgeOfAir, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.AgeOfAir]) : n.AgeOfAir.OldValue : 0},
            { Scalar.Sn, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Sn]) : n.Xn.OldValue : 0},
            { Scalar.Soot, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Soot]) : n.YSoot.OldValue : 0},
            { Scalar.G, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.G]) : n.G.OldValue : 0},
            { Scalar.Passive, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldValue[Scalar.Passive]) : n.P0.OldValue : 0}
        };

        /// <summary>
        /// A method for obtaining the value of a given scalar from two timesteps ago
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetScalarOldOldValue = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive  ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.U]) : n.U.OldOldValue : 0},
            { Scalar.V, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.V]) : n.V.OldOldValue : 0},
            { Scalar.W, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.W]) : n.W.OldOldValue: 0},
            { Scalar.P, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.P]) : n.P.OldOldValue: 0},
            { Scalar.PP, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.PP]) : n.PP.OldOldValue: 0},
            { Scalar.h, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.h]) : n.h.OldOldValue : 0},
            { Scalar.rho, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.rho]) : n.rho.OldOldValue: 0},
            { Scalar.Y0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y0]) : n.Y0.OldOldValue: 1f},
            { Scalar.Y1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y1]) : n.Y1.OldOldValue: 0},
            { Scalar.Y2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y2]) : n.Y2.OldOldValue: 0},
            { Scalar.Y3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y3]) : n.Y3.OldOldValue: 0},
            { Scalar.Y4, n => n.IsExternal? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y4]) : n.Y4.OldOldValue: 0},
            { Scalar.Y5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Y5]) : n.Y5.OldOldValue: 0},
            { Scalar.A0, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A0]) : n.A0.OldOldValue: 0},
            { Scalar.A1, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A1]) : n.A1.OldOldValue: 0},
            { Scalar.A2, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A2]) : n.A2.OldOldValue : 0},
            { Scalar.A3, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A3]) : n.A3.OldOldValue: 0},
            { Scalar.A4, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A4]) : n.A4.OldOldValue : 0},
            { Scalar.A5, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.A5]) : n.A5.OldOldValue : 0},
            { Scalar.k, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.k]) : n.k.OldOldValue: 0},
            { Scalar.epsilon, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.epsilon]) : n.epsilon.OldOldValue: 0},
            { Scalar.omega, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.omega]) : n.omega.OldOldValue: 0},
            { Scalar.uu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.uu]) : n.uu.OldOldValue : 0},
            { Scalar.vv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.vv]) : n.vv.OldOldValue: 0},
            { Scalar.ww, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.ww]) : n.ww.OldOldValue : 0},
            { Scalar.uv, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.uv]) : n.uv.OldOldValue: 0},
            { Scalar.vw, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.vw]) : n.vw.OldOldValue : 0},
            { Scalar.wu, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.wu]) : n.wu.OldOldValue : 0},
            { Scalar.AgeOfAir, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.AgeOfAir]) : n.AgeOfAir.OldOldValue : 0},
            { Scalar.Sn, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Sn]) : n.Xn.OldOldValue : 0},
            { Scalar.Soot, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Soot]) : n.YSoot.OldOldValue : 0},
            { Scalar.G, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.G]) : n.G.OldOldValue : 0},
            { Scalar.Passive, n => n.IsExternal ? n.IsGhostNode && !(n as GhostNode).IsActive ? (n as GhostNode).GetGhostValue(GetScalarOldOldValue[Scalar.Passive]) : n.P0.OldOldValue : 0}
        };

        /// <summary>
        /// A method for obtaining the last timestep's residual value of a given scalar
        /// </summary>
        internal static Dictionary<Scalar, Func<CFDNode, float>> GetScalarResidual = new Dictionary<Scalar, Func<CFDNode, float>>
        {
            { Scalar.U, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.U.Residual) : n.U.Residual},
            { Scalar.V, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.V.Residual) : n.V.Residual},
            { Scalar.W, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.W.Residual) : n.W.Residual},
            { Scalar.PP, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.PP.Residual) : n.PP.Residual},
            { Scalar.h, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.h.Residual) : n.h.Residual},
            { Scalar.Y0, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y0.Residual) : n.Y0.Residual},
            { Scalar.Y1, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y1.Residual) : n.Y1.Residual},
            { Scalar.Y2, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y2.Residual) : n.Y2.Residual},
            { Scalar.Y3, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y3.Residual) : n.Y3.Residual},
            { Scalar.Y4, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y4.Residual) : n.Y4.Residual},
            { Scalar.Y5, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Y5.Residual) : n.Y5.Residual},
            { Scalar.A0, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A0.Residual) : n.A0.Residual},
            { Scalar.A1, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A1.Residual) : n.A1.Residual},
            { Scalar.A2, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A2.Residual) : n.A2.Residual},
            { Scalar.A3, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A3.Residual) : n.A3.Residual},
            { Scalar.A4, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A4.Residual) : n.A4.Residual},
            { Scalar.A5, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.A5.Residual) : n.A5.Residual},
            { Scalar.k, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.k.Residual) : n.k.Residual},
            { Scalar.epsilon, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.epsilon.Residual) : n.epsilon.Residual},
            { Scalar.omega, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.omega.Residual) : n.omega.Residual},
            { Scalar.uu, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.uu.Residual) : n.uu.Residual},
            { Scalar.vv, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.vv.Residual) : n.vv.Residual},
            { Scalar.ww, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.ww.Residual) : n.ww.Residual},
            { Scalar.uv, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.uv.Residual) : n.uv.Residual},
            { Scalar.vw, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.vw.Residual) : n.vw.Residual},
            { Scalar.wu, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.wu.Residual) : n.wu.Residual},
            { Scalar.AgeOfAir, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.AgeOfAir.Residual) : n.AgeOfAir.Residual},
            { Scalar.Sn, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.Xn.Residual) : n.Xn.Residual},
            { Scalar.Soot, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.YSoot.Residual) : n.YSoot.Residual},
            { Scalar.G, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.G.Residual) : n.G.Residual},
            { Scalar.Passive, n => n.IsGhostNode ? (n as GhostNode).GetGhostValue(gn => gn.P0.Residual) : n.P0.Residual}
        };

        /// <summary>
        /// A method for setting the precedent value of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetScalarValue = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.Value = v },
            { Scalar.V, (n, v) => n.V.Value = v },
            { Scalar.W, (n, v) => n.W.Value = v },
            { Scalar.UMag, (n, v) => n.UMag = v },
            { Scalar.MI, (n, v) => n.MI = v },
            { Scalar.P, (n, v) => n.P.Value = v },
            { Scalar.PP, (n, v) => n.PP.Value = v },
            { Scalar.T, (n, v) => n.T.Value = v },
            { Scalar.h, (n, v) => n.h.Value = v },
            { Scalar.rho, (n, v) => n.rho.Value = v },
            { Scalar.Y0, (n, v) => n.Y0.Value = v },
            { Scalar.Y1, (n, v) => n.Y1.Value = v },
            { Scalar.Y2, (n, v) => n.Y2.Value = v },
            { Scalar.Y3, (n, v) => n.Y3.Value = v },
            { Scalar.Y4, (n, v) => n.Y4.Value = v },
            { Scalar.Y5, (n, v) => n.Y5.Value = v },
            { Scalar.A0, (n, v) => n.A0.Value = v },
            { Scalar.A1, (n, v) => n.A1.Value = v },
            { Scalar.A2, (n, v) => n.A2.Value = v },
            { Scalar.A3, (n, v) => n.A3.Value = v },
            { Scalar.A4, (n, v) => n.A4.Value = v },
            { Scalar.A5, (n, v) => n.A5.Value = v },
            { Scalar.k, (n, v) => n.k.Value = v },
            { Scalar.epsilon, (n, v) => n.epsilon.Value = v },
            { Scalar.omega, (n, v) => n.omega.Value = v },
            { Scalar.uu, (n, v) => n.uu.Value = v },
            { Scalar.vv, (n, v) => n.vv.Value = v },
            { Scalar.ww, (n, v) => n.ww.Value = v },
            { Scalar.uv, (n, v) => n.uv.Value = v },
            { Scalar.vw, (n, v) => n.vw.Value = v },
            { Scalar.wu, (n, v) => n.wu.Value = v },
            { Scalar.d, (n, v) => n.d = v },
            { Scalar.Uc, (n, v) => n.Uc = v },
            { Scalar.Vc, (n, v) => n.Vc = v },
            { Scalar.Wc, (n, v) => n.Wc = v },
            { Scalar.UHat, (n, v) => n.UHat = v },
            { Scalar.VHat, (n, v) => n.VHat = v },
            { Scalar.WHat, (n, v) => n.WHat = v },
            { Scalar.mut, (n, v) => n.mut = v },
            { Scalar.Gamma, (n, v) => n.Gamma.Value = v },
            { Scalar.AgeOfAir, (n, v) => n.AgeOfAir.Value = v },
            { Scalar.r, (n, v) => n.r = v },
            { Scalar.Sn, (n, v) => n.Xn.Value = v },
            { Scalar.Soot, (n, v) => n.YSoot.Value = v },
            { Scalar.G, (n, v) => n.G.Value = v },
            { Scalar.I, (n, v) => n.I = v },
            { Scalar.Ka, (n, v) => n.Ka = v },
            { Scalar.Passive, (n, v) => n.P0.Value = v },
            { Scalar.Debug, (n, v) => n.Debug = v }
        };

        /// <summary>
        /// A method for setting the last timestep's value of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetScalarOldValue = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.OldValue = v },
            { Scalar.V, (n, v) => n.V.OldValue = v },
            { Scalar.W, (n, v) => n.W.OldValue = v },
            { Scalar.P, (n, v) => n.P.OldValue = v },
            { Scalar.PP, (n, v) => n.PP.OldValue = v },
            { Scalar.h, (n, v) => n.h.OldValue = v },
            { Scalar.rho, (n, v) => n.rho.OldValue = v},
            { Scalar.Y0, (n, v) => n.Y0.OldValue = v },
            { Scalar.Y1, (n, v) => n.Y1.OldValue = v },
            { Scalar.Y2, (n, v) => n.Y2.OldValue = v },
            { Scalar.Y3, (n, v) => n.Y3.OldValue = v },
            { Scalar.Y4, (n, v) => n.Y4.OldValue = v },
            { Scalar.Y5, (n, v) => n.Y5.OldValue = v },
            { Scalar.A0, (n, v) => n.A0.OldValue = v },
            { Scalar.A1, (n, v) => n.A1.OldValue = v },
            { Scalar.A2, (n, v) => n.A2.OldValue = v },
            { Scalar.A3, (n, v) => n.A3.OldValue = v },
            { Scalar.A4, (n, v) => n.A4.OldValue = v },
            { Scalar.A5, (n, v) => n.A5.OldValue = v },
            { Scalar.k, (n, v) => n.k.OldValue = v },
            { Scalar.epsilon, (n, v) => n.epsilon.OldValue = v },
            { Scalar.omega, (n, v) => n.omega.OldValue = v },
            { Scalar.uu, (n, v) => n.uu.OldValue = v },
            { Scalar.vv, (n, v) => n.vv.OldValue = v },
            { Scalar.ww, (n, v) => n.ww.OldValue = v },
            { Scalar.uv, (n, v) => n.uv.OldValue = v },
            { Scalar.vw, (n, v) => n.vw.OldValue = v },
            { Scalar.wu, (n, v) => n.wu.OldValue = v },
            { Scalar.AgeOfAir, (n, v) => n.AgeOfAir.OldValue = v },
            { Scalar.Sn, (n, v) => n.Xn.OldValue = v },
            { Scalar.Soot, (n, v) => n.YSoot.OldValue = v },
            { Scalar.G, (n, v) => n.G.OldValue = v },
            { Scalar.Passive, (n, v) => n.P0.OldValue = v }
        };

        /// <summary>
        /// A method for setting the value from two timesteps ago of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetScalarOldOldValue = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.OldOldValue = v },
            { Scalar.V, (n, v) => n.V.OldOldValue = v },
            { Scalar.W, (n, v) => n.W.OldOldValue = v },
            { Scalar.P, (n, v) => n.P.OldOldValue = v },
            { Scalar.PP, (n, v) => n.PP.OldOldValue = v },
            { Scalar.h, (n, v) => n.h.OldOldValue = v },
            { Scalar.rho, (n, v) => n.rho.OldOldValue = v},
            { Scalar.Y0, (n, v) => n.Y0.OldOldValue = v },
            { Scalar.Y1, (n, v) => n.Y1.OldOldValue = v },
            { Scalar.Y2, (n, v) => n.Y2.OldOldValue = v },
            { Scalar.Y3, (n, v) => n.Y3.OldOldValue = v },
            { Scalar.Y4, (n, v) => n.Y4.OldOldValue = v },
            { Scalar.Y5, (n, v) => n.Y5.OldOldValue = v },
            { Scalar.A0, (n, v) => n.A0.OldOldValue = v },
            { Scalar.A1, (n, v) => n.A1.OldOldValue = v },
            { Scalar.A2, (n, v) => n.A2.OldOldValue = v },
            { Scalar.A3, (n, v) => n.A3.OldOldValue = v },
            { Scalar.A4, (n, v) => n.A4.OldOldValue = v },
            { Scalar.A5, (n, v) => n.A5.OldOldValue = v },
            { Scalar.k, (n, v) => n.k.OldOldValue = v },
            { Scalar.epsilon, (n, v) => n.epsilon.OldOldValue = v },
            { Scalar.omega, (n, v) => n.omega.OldOldValue = v },
            { Scalar.uu, (n, v) => n.uu.OldOldValue = v },
            { Scalar.vv, (n, v) => n.vv.OldOldValue = v },
            { Scalar.ww, (n, v) => n.ww.OldOldValue = v },
            { Scalar.uv, (n, v) => n.uv.OldOldValue = v },
            { Scalar.vw, (n, v) => n.vw.OldOldValue = v },
            { Scalar.wu, (n, v) => n.wu.OldOldValue = v },
            { Scalar.AgeOfAir, (n, v) => n.AgeOfAir.OldOldValue = v },
            { Scalar.Sn, (n, v) => n.Xn.OldOldValue = v },
            { Scalar.Soot, (n, v) => n.YSoot.OldOldValue = v },
            { Scalar.G, (n, v) => n.G.OldOldValue = v },
            { Scalar.Passive, (n, v) => n.P0.OldOldValue = v }
        };

        /// <summary>
        /// A method for setting the last timestep's residual value of a scalar variable for a given location
        /// </summary>
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetResidual = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.Residual = v },
            { Scalar.V, (n, v) => n.V.Residual = v },
            { Scalar.W, (n, v) => n.W.Residual = v },
            { Scalar.PP, (n, v) => n.PP.Residual = v },
            { Scalar.h, (n, v) => n.h.Residual = v },
            { Scalar.Y0, (n, v) => n.Y0.Residual = v },
            { Scalar.Y1, (n, v) => n.Y1.Residual = v },
            { Scalar.Y2, (n, v) => n.Y2.Residual = v },
            { Scalar.Y3, (n, v) => n.Y3.Residual = v },
            { Scalar.Y4, (n, v) => n.Y4.Residual = v },
            { Scalar.Y5, (n, v) => n.Y5.Residual = v },
            { Scalar.A0, (n, v) => n.A0.Residual = v },
            { Scalar.A1, (n, v) => n.A1.Residual = v },
            { Scalar.A2, (n, v) => n.A2.Residual = v },
            { Scalar.A3, (n, v) => n.A3.Residual = v },
            { Scalar.A4, (n, v) => n.A4.Residual = v },
            { Scalar.A5, (n, v) => n.A5.Residual = v },
            { Scalar.k, (n, v) => n.k.Residual = v },
            { Scalar.epsilon, (n, v) => n.epsilon.Residual = v },
            { Scalar.omega, (n, v) => n.omega.Residual = v },
            { Scalar.uu, (n, v) => n.uu.Residual = v },
            { Scalar.vv, (n, v) => n.vv.Residual = v },
            { Scalar.ww, (n, v) => n.ww.Residual = v },
            { Scalar.uv, (n, v) => n.uv.Residual = v },
            { Scalar.vw, (n, v) => n.vw.Residual = v },
            { Scalar.wu, (n, v) => n.wu.Residual = v },
            { Scalar.AgeOfAir, (n, v) => n.AgeOfAir.Residual = v },
            { Scalar.Sn, (n, v) => n.Xn.Residual = v },
            { Scalar.Soot, (n, v) => n.YSoot.Residual = v },
            { Scalar.G, (n, v) => n.G.Residual = v },
            { Scalar.Passive, (n, v) => n.P0.Residual = v }
        };

        /// Used with getting/setting ghost derivative values
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetGradientX = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.dX = v },
            { Scalar.V, (n, v) => n.V.dX = v },
            { Scalar.W, (n, v) => n.W.dX = v },
            { Scalar.P, (n, v) => n.P.dX = v },
            { Scalar.PP, (n, v) => n.PP.dX = v },
            { Scalar.T, (n, v) => n.T.dX = v },
            { Scalar.h, (n, v) => n.h.dX = v },
            { Scalar.rho, (n, v) => n.rho.dX = v },
            { Scalar.G, (n, v) => n.G.dX = v },
            { Scalar.k, (n, v) => n.k.dX = v },
            { Scalar.omega, (n, v) => n.omega.dX = v},
            { Scalar.Gamma, (n, v) => n.Gamma.dX = v}
        };

        /// Used with getting/setting ghost derivative values
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetGradientY = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.dY = v },
            { Scalar.V, (n, v) => n.V.dY = v },
            { Scalar.W, (n, v) => n.W.dY = v },
            { Scalar.P, (n, v) => n.P.dY = v },
            { Scalar.PP, (n, v) => n.PP.dY = v },
            { Scalar.T, (n, v) => n.T.dY = v },
            { Scalar.h, (n, v) => n.h.dY = v },
            { Scalar.rho, (n, v) => n.rho.dY = v },
            { Scalar.G, (n, v) => n.G.dY = v },
            { Scalar.k, (n, v) => n.k.dY = v },
            { Scalar.omega, (n, v) => n.omega.dY = v},
            { Scalar.Gamma, (n, v) => n.Gamma.dY = v}
        };

        /// Used with getting/setting ghost derivative values
        internal static Dictionary<Scalar, Action<CFDNode, float>> SetGradientZ = new Dictionary<Scalar, Action<CFDNode, float>>()
        {
            { Scalar.U, (n, v) => n.U.dZ = v },
            { Scalar.V, (n, v) => n.V.dZ = v },
            { Scalar.W, (n, v) => n.W.dZ = v },
            { Scalar.P, (n, v) => n.P.dZ = v },
            { Scalar.PP, (n, v) => n.PP.dZ = v },
            { Scalar.T, (n, v) => n.T.dZ = v },
            { Scalar.h, (n, v) => n.h.dZ = v },
            { Scalar.rho, (n, v) => n.rho.dZ = v },
            { Scalar.G, (n, v) => n.G.dZ = v },
            { Scalar.k, (n, v) => n.k.dZ = v },
            { Scalar.omega, (n, v) => n.omega.dZ = v},
            { Scalar.Gamma, (n, v) => n.Gamma.dZ = v}
        };

        /// <summary>
        /// A method for resetting a scalar value for a given node
        /// </summary>
        internal static Dictionary<Scalar, Action<CFDNode>> ResetScalar = new Dictionary<Scalar, Action<CFDNode>>
        {
            { Scalar.U, n => n.U.Reset() },
            { Scalar.V, n => n.V.Reset()},
            { Scalar.W, n => n.W.Reset()},
            { Scalar.UMag, n => n.UMag = 0},
            { Scalar.MI, n => n.MI = 0},
            { Scalar.P, n => n.P.Reset()},
            { Scalar.PP, n => n.PP.Reset()},
            { Scalar.T, n => n.T.Reset()},
            { Scalar.h, n => n.h.Reset()},
            { Scalar.rho, n => n.rho.Reset()},
            { Scalar.Y0, n => n.Y0.Reset()},
            { Scalar.Y1, n => n.Y1.Reset()},
            { Scalar.Y2, n => n.Y2.Reset()},
            { Scalar.Y3, n => n.Y3.Reset()},
            { Scalar.Y4, n => n.Y4.Reset() },
            { Scalar.Y5, n => n.Y5.Reset()},
            { Scalar.A0, n => n.A0.Reset()},
            { Scalar.A1, n => n.A1.Reset()},
            { Scalar.A2, n => n.A2.Reset()},
            { Scalar.A3, n => n.A3.Reset()},
            { Scalar.A4, n => n.A4.Reset()},
            { Scalar.A5, n => n.A5.Reset()},
            { Scalar.k, n => n.k.Reset() },
            { Scalar.epsilon, n => n.epsilon.Reset()},
            { Scalar.omega, n => n.omega.Reset()},
            { Scalar.uu, n => n.uu.Reset()},
            { Scalar.vv, n => n.vv.Reset()},
            { Scalar.ww, n => n.ww.Reset()},
            { Scalar.uv, n => n.uv.Reset()},
            { Scalar.vw, n => n.vw.Reset()},
            { Scalar.wu, n => n.wu.Reset()},
            { Scalar.d, n => n.d = 0},
            { Scalar.Uc, n => n.Uc = 0},
            { Scalar.Vc, n => n.Vc = 0},
            { Scalar.Wc, n => n.Wc = 0},
            { Scalar.UHat, n => n.UHat = 0},
            { Scalar.VHat, n => n.VHat = 0},
            { Scalar.WHat, n => n.WHat = 0},
            { Scalar.mut, n => n.mut = 0},
            { Scalar.Gamma, n => n.Gamma.Reset()},
            { Scalar.AgeOfAir, n => n.AgeOfAir.Reset() },
            { Scalar.r, n => n.r = 0},
            { Scalar.Sn, n => n.Xn.Reset() },
            { Scalar.Soot, n => n.YSoot.Reset() },
            { Scalar.G, n => n.G.Reset() },
            { Scalar.I, n => n.I = 0},
            { Scalar.Ka, n => n.Ka = 0},
            { Scalar.Passive, n => n.P0.Reset()},
            { Scalar.Debug, n => n.Debug = 0}
        };

        #endregion
        #endregion
    }
}
