namespace Insight.CFD
{
    // An isolated region is a cantilevered volume, surrounded on all sides (including any which may be off the domain edges) by closed regions,
    // into, out of, or past which air may not flow. As potential exterior calculations originate at all domain edges, isolated regions must be 
    // on one cell boundary. Their potential value is calculated the once, and is updated only when the pressure correction becomes small.
    // Their faces cannot be 'true-adapted'. Every region which is not an isolated region is an exterior region.

    public enum IsolatedRegion { Exterior, Interior };
}
