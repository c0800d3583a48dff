/*
 * Selection option bits, each a single bit above Normal = 0, combined with OR, e.g. PickPoints |
 * Duplicates = 0x03.
 */
using System;
namespace Teigha.EditorInput
{
    [Flags]
    public enum SelectionFlags
    {
        Normal = 0x00,
        PickPoints = 0x01,
        Duplicates = 0x02,
        NestedEntities = 0x04,
        SubEntities = 0x08,
        SinglePick = 0x10,
        PickfirstSet = 0x20,
        PreviousSet = 0x40,
        SubSelection = 0x80,
        Undo = 0x100,
        FailedPickAuto = 0x200
    }
}
