namespace Insight.CFD
{
    /// <summary>
    /// The procedures used to calculate velocity, pressure and temperature at domain boundaries,
    /// and associated inlet and openings.
    /// </summary>
    public enum BoundaryType { Inlet, Wall, Symmetry, Pressure, Unset };
}
