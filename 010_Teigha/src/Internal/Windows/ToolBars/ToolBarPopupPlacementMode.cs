/*
 * Toolbar popup placement choices: Bottom = 0 is the default, Top = 1.
 */
namespace Teigha.Internal.Windows.ToolBars
{
    public enum ToolBarPopupPlacementMode
    {
        Bottom,
        Top
    }
}
