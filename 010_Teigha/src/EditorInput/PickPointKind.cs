/*
 * Pick-point kinds in listed order: InfiniteLine = 0, Ray = 1, LineSegment = 2.
 */
namespace Teigha.EditorInput
{
    public enum PickPointKind
    {
        InfiniteLine,
        Ray,
        LineSegment
    }
}
