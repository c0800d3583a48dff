/*
 * Macro categories numbered 0 to 13, with Any as 0 ahead of the groups from Dimension to Window.
 */
namespace Teigha.Customization
{
    public enum MacroType
    {
        Any = 0,
        Dimension = 1,
        Draw = 2,
        Edit = 3,
        File = 4,
        Format = 5,
        Help = 6,
        Insert = 7,
        Legacy = 8,
        Modify = 9,
        Overrides = 10,
        Tools = 11,
        View = 12,
        Window = 13
    }
}
