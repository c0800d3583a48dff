/*
 * Cursor kinds with explicit codes 0 to 11 plus NoSpecialCursor at -1, so default(CursorType) is
 * Crosshair, not NoSpecialCursor.
 */
namespace Teigha.EditorInput
{
    public enum CursorType
    {
        NoSpecialCursor = -1,
        Crosshair = 0,
        RectangularCursor = 1,
        RubberBand = 2,
        NotRotated = 3,
        TargetBox = 4,
        RotatedCrosshair = 5,
        CrosshairNoRotate = 6,
        Invisible = 7,
        EntitySelect = 8,
        Parallelogram = 9,
        EntitySelectNoPerspective = 10,
        PickfirstOrGrips = 11
    }
}
