/*
 * Internal boundary node reference kinds; DomainBoundary is 0, the default value.
 */
namespace Insight.CFD
{
    enum BoundaryNodeReferenceType { DomainBoundary, Inflow };
}
