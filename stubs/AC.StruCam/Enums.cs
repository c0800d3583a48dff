// Stand-in for the enums of the outside steel CAM library (AC.StruCam). Two versions of it are
// called: 006 spells faces and tools in capitals, 007 in mixed case; each pair of names that means
// the same thing has one value, so either caller's switch sees the other's data.
namespace AC.StruCam
{
    /// <summary>Face of a piece; DSTV letters o (Front/TOP), h (Back/RIGHT), v (Near/LEFT), u (Far/BOTTOM).</summary>
    public enum Face
    {
        None, Front, Back, Near, Far,
        UNKNOWN = None, TOP = Front, RIGHT = Back, LEFT = Near, BOTTOM = Far
    }

    /// <summary>Where a dimension is measured from; DSTV letters o (Outer), s (Spine), u (Inner).</summary>
    public enum DimensionReference { Outer, Spine, Inner, Flange }

    /// <summary>
    /// Machining tool of a hole. A drilled hole and a countersink are both drilled (the countersink
    /// angle tells them apart); a square hole is end-milled, a rectangular drilled slot is milled
    /// with the standard radius.
    /// </summary>
    public enum ToolType
    {
        Drill, Drill_End_Mill_Std_Radius, End_Mill, Plasma, Saw_Blade_Left, Saw_Blade_Right,
        SPOTFACE, SPOTFACE_MILLED, ALIGNMENT, BUTTON,
        DISK_FACE_DRILL = Drill, COUNTERSINK = Drill,
        SLOT_DRILLED_ROUND = End_Mill, SLOT_DRILLED_SLOT = Drill_End_Mill_Std_Radius
    }

    /// <summary>Where a square hole or drilled slot is placed from its given point.</summary>
    public enum SquareHoleLocation { Centre, Bottom }

    public enum ScribeType { None, MARK }
}
