namespace Insight.CFD {
    /// <summary>
    /// A model lists its scalars in AddScalars, and Solve solves their transport equations.
    /// </summary>
    internal abstract class SootModel : Model {
        #region Constants
        /// <summary>
        /// 1800.0 ~ 2000.0 kg/m3, Dames2016.
        /// </summary>
        internal const float SootParticleDensity = 2000f;
        /// <summary>
        /// 5.955844e-21 kg, Dames2016
        /// </summary>
        internal const double SootParticleMass = 5.955844e-21;
        /// <summary>
        /// Radius of size distribution.
        /// </summary>
        internal const float rs = 2.66667f;
        #endregion Constants

        internal abstract void Solve();

        internal SootModel(CFDSimulation simulation) : base(simulation) { }

        /// <summary>
        /// By default no source is added. Models override this to fill su and ap for each scalar.
        /// </summary>
        internal virtual void SourceTerm(TransportEquation e) { }
    }
}
