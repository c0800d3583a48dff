/*
 * Dock sides as single bits 0x1000 to 0x8000; None is zero.
 */
namespace Teigha.Windows
{
    public enum DockSides
    {
        None = 0x0000,
        Left = 0x1000,
        Top = 0x2000,
        Right = 0x4000,
        Bottom = 0x8000
    }
}
