/*
 * Property category identifiers with implicit values in listed order, AltUnits = 0 through
 * Tolerances = 25, so adding or reordering a member shifts every later value.
 */
using System.Collections.Generic;
namespace Teigha.Internal.PropertyInspector
{
    public enum PropertyCategoryId
    {
        AltUnits,
        Appearance,
        Attributes,
        Behaviour,
        ControlPoints,
        Data,
        DataPoints,
        Dde,
        Fit,
        Font,
        General,
        Geometry,
        ImageAdjust,
        LinesArrowss,
        List,
        Mass,
        Mesh,
        Misc,
        Nil,
        Pattern,
        Position,
        PrimaryUnits,
        Scale,
        Table,
        Text,
        Tolerances
    }
}
