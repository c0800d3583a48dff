/*
 * Supplies the pressure-correction delegate for far-field Pressure boundaries. The delegate takes
 * the node pressure relative to the reference node, or to zero if no reference node is set. For
 * the total-pressure options on inward flow it adds the inflow dynamic head, then returns minus a
 * quarter of the result. A node with zero density uses the fluid density at the reference pressure
 * and ambient temperature.
 */
using System;
using System.Collections.Concurrent;
using Insight.Common;
using Insight.Octrees;
using static System.Math;
namespace Insight.CFD
{
    internal partial class Pressure
    {
        internal Func<BoundaryNode, float> FarFieldPressureCorrection()
        {
            return delegate (BoundaryNode boundaryNode)
            {
                float refPressure = Simulation.Settings.ReferencePressureNode != null ? Simulation.Settings.ReferencePressureNode.P.Value : 0f;
                float pressure = boundaryNode.Node.P.Value - refPressure;
                float rho = boundaryNode.Node.rho.Value == 0f ? Simulation.Settings.Fluid.CalcDensity(refPressure, Simulation.AmbientTemperature) : boundaryNode.Node.rho.Value;
                float volumetric = 0.25f;
                float press = pressure;
                // Example with EntrainmentTotal: P 110, reference 100, rho 1.2 and inflow velocity
                // 10 give 10 + 0.5·1.2·100 = 70, so the delegate returns -17.5; static options or
                // outward flow return -2.5.
                if (boundaryNode.FlowIsInwards && (PressureOption == FarFieldPressureType.EntrainmentTotal || PressureOption == FarFieldPressureType.OpeningTotal))
                    press = pressure + 0.5f * rho * Utilities.Squared(boundaryNode.InflowVelocity);
                return -volumetric * press;
            };
        }
    }
}
