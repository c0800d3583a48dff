/*
 * Serializable boundary selector numbered 0 to 7; the values are sequential, so unlike NodeType
 * they do not combine as bits.
 */
using System;

namespace Insight.Octrees
{
    [Serializable()]
    enum OctreeBoundary
    {
        PlusI,
        PlusJ,
        PlusK,
        MinusI,
        MinusJ,
        MinusK,
        Geometry,
        All
    }
}
