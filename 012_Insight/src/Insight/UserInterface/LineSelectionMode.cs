/*
 * Internal line selection modes; None comes last, so Picking is the zero default.
 */
namespace Insight.UserInterface
{
    internal enum LineSelectionMode 
    {
        Picking,
        PickWithSimilar,
        None
    }
}
