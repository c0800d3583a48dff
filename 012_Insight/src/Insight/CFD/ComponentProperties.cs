using System.Collections.Generic;

namespace Insight.CFD
{
    /// <summary>
    /// List of physical properties that can be determined based on gas mixture composition
    /// </summary>
    public enum ComponentProperties {Density, MolarMass, MolecularViscosity, DynamicViscosity, Conductivity, Cp, Cv};
}
