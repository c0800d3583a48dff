/*
 * Standard k–epsilon model: it sets each node's eddy viscosity from k and epsilon, and sends the k
 * and epsilon transport equations to the shared source builders and to diffusivities scaled by
 * sigmak or sigmae.
 */
using Insight.Octrees;
using Insight.Common;

namespace Insight.CFD
{
    internal class StandardKEpsilonModel : EddyViscosityModel
    {
        internal override Scalar DissipationScalar { get { return Scalar.epsilon; } }

        internal const float cmu = 0.09f;
        internal const float sigmak = 1.0f;
        internal const float sigmae = 1.3f;

        internal StandardKEpsilonModel(CFDSimulation simulation)
            : base(simulation)
        {

        }

        protected override void SetEddyViscosity(CFDNode node, float mu)
        {
            float min = minSetTKE;
            float epsilon = node.epsilon.Value;
            // Epsilon is floored at 1E-09 so the division below stays finite.
            if (epsilon < 1.0E-09f)
            {
                epsilon = 1.0E-09f;
            }
            float mut;
            float k = node.k.Value;
            // mut = cmu·rho·k²/epsilon; for example, rho=1.2, k=1, epsilon=0.1 gives 0.09·1.2/0.1
            // = 1.08.
            mut = cmu * node.rho.Value * k * k / epsilon;

            // Floor of minSetTKE (1E-6) times the molecular viscosity.
            if (mut < min * mu)
            {
                mut = min * mu;
            }

            node.mut = mut;
        }

        internal override void SourceTerm(TransportEquation e)
        {
            if (e.ThisScalar == Scalar.k)
            {
                TurbulenceKineticEnergy();
            }
            else if (e.ThisScalar == Scalar.epsilon)
            {
                TurbulenceDissipationRate();
            }
        }

        internal override void SetDiffusivity(TransportEquation e)
        {
            if (e.ThisScalar == Scalar.k)
            {
                // Passes sigmak (1.0) for k and sigmae (1.3) for epsilon.
                e.SetEddyViscosityDiffusivity(sigmak);
            }
            else if (e.ThisScalar == Scalar.epsilon)
            {
                e.SetEddyViscosityDiffusivity(sigmae);
            }
        }
    }
}
