namespace Insight.CFD
{
    /// <summary>
    /// Solver methods used in CFD Simulation
    /// </summary>
    public enum LinearSolver { GaussSeidel, SOR, SIP }
}
