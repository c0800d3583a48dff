namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// FirstOrderEuler is zero, so an unset field selects the legacy first-order method.
    /// </summary>
    public enum StreamlineIntegrationMethod
    {
        /// <summary>
        /// Legacy first order euler
        /// </summary>
        FirstOrderEuler,

        /// <summary>
        /// Mid Point method
        /// </summary>
        SecondOrderMidPoint,

        /// <summary>
        /// Typical use second order runge katta, could use a bit more testing. 5th order requires 3x compute, so only use for detector tracking and debugging
        /// </summary>
        FifthOrderRungeKutta

    }
}
