/*
 * Object-snap bit masks: snap kinds use single bits 0x1 through 0x800, modifiers single bits
 * 0x10000 through 0x200000, so masks combine with OR, e.g. End | Center = 0x5.
 */
using System;
namespace Teigha.EditorInput
{
    [Flags]
    public enum ObjectSnapMasks
    {
        End = 0x00001,
        Middle = 0x00002,
        Center = 0x00004,
        Node = 0x00008,
        Quadrant = 0x00010,
        Intersection = 0x00020,
        Insertion = 0x00040,
        Perpendicular = 0x00080,
        Tangent = 0x00100,
        Near = 0x00200,
        Quick = 0x00400,
        ApparentIntersection = 0x00800,
        Immediate = 0x10000,
        AllowTangent = 0x20000,
        DisablePerpendicular = 0x40000,
        RelativeCartesian = 0x80000,
        RelativePolar = 0x100000,
        NoneOverride = 0x200000
    }
}
