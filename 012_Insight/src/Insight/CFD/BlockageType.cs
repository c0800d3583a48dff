/*
 * Internal blockage kinds: None, FlowOnlyIn or FlowOnlyOut; None is the default.
 */
namespace Insight.CFD
{
    enum BlockageType { None, FlowOnlyIn, FlowOnlyOut };
}
