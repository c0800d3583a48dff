/*
 * Reports incident radiation G with the site's solar radiation intensity, scaled by Multiplier,
 * added to the node value and to the simulation minimum and maximum. For a base value of 200, an
 * intensity of 50 and a multiplier of 1, GetValue returns 250. Because the same offset is added to
 * all three, scale ranges stay consistent with node values.
 */
using System;
using Insight.Octrees;

namespace Insight.CFD
{
    /// <summary>
    /// A post variable representing capturing incident radiation
    /// </summary>
    [Serializable]
    public class IncidentRadiationPostVariable : PostVariable
    {
        internal IncidentRadiationPostVariable() { }

        internal IncidentRadiationPostVariable(float multiplier = 1, string name = "", string unit = "")
            : base(Scalar.G, multiplier, 0, 1, name, unit) { }

        internal override float GetValue(CFDNode node)
        { return base.GetValue(node) + SolarRaditionIntensity(); }

        internal override float GetMinValue(CFDSimulation simulation)
        { return base.GetMinValue(simulation) + SolarRaditionIntensity(); }

        internal override float GetMaxValue(CFDSimulation simulation)
        { return base.GetMaxValue(simulation) + SolarRaditionIntensity(); }

        private float SolarRaditionIntensity()
        { return Multiplier * (float)CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity; }
    }
}
