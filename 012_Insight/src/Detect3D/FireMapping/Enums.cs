using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Implicit values from 0 upward; reordering members changes their numbers.
    /// </summary>
    public enum TargetType { Point, Line, Cone }
    public enum EdgeBlendingType { Bezier, Blend, Straight }
    public enum FOVType { Rotated, Swept }
}
