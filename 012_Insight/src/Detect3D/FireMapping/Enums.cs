using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Implicit values from 0 upward; reordering members changes their numbers.
    /// </summary>
    public enum TargetType { Point, Line, Cone }
    public enum EdgeBlendingType { Bezier, Blend, Straight }
    public enum FOVType { Rotated, Swept }
    /// <summary>
    /// What a detector returns for a point it sees (1) or not (0); the counts add up to the 1ooN levels.
    /// </summary>
    internal enum visibilityValues { NotVisible, Visible }
}
