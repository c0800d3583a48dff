/*
 * Selection methods coded 0 to 5, with Unavailable at -1.
 */
namespace Teigha.EditorInput
{
    public enum SelectionMethod
    {
        Unavailable = -1,
        NonGraphical = 0,
        PickPoint = 1,
        Window = 2,
        Crossing = 3,
        Fence = 4,
        SubEntity = 5
    }
}
