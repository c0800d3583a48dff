/*
 * Point history codes numbered consecutively from 0x00 to 0x16 rather than as separate bits, so
 * ORing two members can equal a third: NotDigitizer | LastPoint gives 0x03, the value of Gripped.
 */
using System;
namespace Teigha.EditorInput
{
    [Flags]
    public enum PointHistoryBits
    {
        Tablet = 0x00,
        NotDigitizer = 0x01,
        LastPoint = 0x02,
        Gripped = 0x03,
        CartSnapped = 0x04,
        Ortho = 0x05,
        CyclingPoint = 0x06,
        ObjectSnapped = 0x07,
        PolarAngle = 0x08,
        Aligned = 0x09,
        AppFiltered = 0x0a,
        ForcedPick = 0x0b,
        PickMask = 0x0c,
        DidNotPick = 0x0d,
        UsedPickBox = 0x0e,
        UsedObjectSnapBox = 0x0f,
        PickAborted = 0x10,
        XPending = 0x11,
        YPending = 0x12,
        ZPending = 0x13,
        CoordinatePending = 0x14,
        FromKeyboard = 0x15,
        NotInteractive = 0x16
    }
}
