/*
 * Global residual choice, L1Norm or L2Norm; L1Norm is the default.
 */
namespace Insight.CFD
{
    public enum GlobalResidualMethod { L1Norm, L2Norm };
}
