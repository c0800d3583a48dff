/*
 * Selection modes starting at Window = 1 and counting up implicitly, so Crossing = 2 and Previous
 * = 14.
 */
namespace Teigha.EditorInput
{
    public enum SelectionMode
    {
        Window = 1,
        Crossing,
        Box,
        Last,
        Entity,
        All,
        FencePolyline,
        CrossingPolygon,
        WindowPolygon,
        Pick,
        Every,
        Extents,
        Group,
        Previous
    }
}
