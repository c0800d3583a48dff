/*
 * Time scheme choice: Steady, or first- or second-order implicit; Steady is the default.
 */
using Insight.CFD;

namespace Insight.CFD
{
    public enum TemporalDiscretization { Steady, FirstOrderImplicit, SecondOrderImplicit };
}
