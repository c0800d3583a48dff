/*
 * Internal equipment selection modes; None comes last, so Add is the zero default.
 */
namespace Insight.UserInterface
{
    internal enum EquipmentSelectionMode
    {
        Add,
        Refine,
        Remove,
        None
    }
}
