/*
 * Eight wind directions; the cardinal points come first, so numeric order does not follow the
 * compass.
 */
namespace Insight.CFD
{
    public enum WindDirection { N, E, S, W, NE, SE, SW, NW };
}
