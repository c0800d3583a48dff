/*
 * Bit flags for the boundaries a node touches, so they combine: MinusIBoundary | PlusJBoundary
 * gives 9, and Internal is 0.
 */
using System;

namespace Insight.Octrees
{
    [Flags()]
    enum NodeType
    {
        Internal = 0,
        MinusIBoundary = 1,
        PlusIBoundary = 2,
        MinusJBoundary = 4,
        PlusJBoundary = 8,
        MinusKBoundary = 16,
        PlusKBoundary = 32,
        InternalBoundary = 64
    }
}
