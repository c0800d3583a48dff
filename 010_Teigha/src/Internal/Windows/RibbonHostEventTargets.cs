/*
 * Ribbon host event targets in listed order: Active = 0, Visible = 1, Visited = 2.
 */
namespace Teigha.Internal.Windows
{
    public enum RibbonHostEventTargets
    {
        Active,
        Visible,
        Visited
    }
}
