/*
 * Palette state event indices with explicit values: Hide = 0, Show = 1, ThemeChange = 4.
 */
namespace Teigha.Windows
{
    public enum StateEventIndex
    {
        Hide = 0,
        Show = 1,
        ThemeChange = 4
    }
}
