namespace Insight.UserInterface
{
using System.Windows.Forms;
using devDept.Geometry;

/// <summary>
/// EventArgs for the pick tool
/// </summary>
internal class PickMouseEventArgs
    {
    /// <summary>
    /// Gets or sets the mouse event args required for the pick tool
    /// </summary>
    internal MouseEventArgs MouseArgs { get; set; }

    /// <summary>
    /// Gets or sets the starting snap point
    /// </summary>
    internal Point3D SnapAnchor { get; set; }

    /// <summary>
    /// Initializes a new instance of the PickMouseEventArgs class.
    /// </summary>
    /// <param name="mouseArgs">Mouse event arguments</param>
    /// <param name="snapAnchor">The starting point for snapping</param>
    internal PickMouseEventArgs(MouseEventArgs mouseArgs, Point3D snapAnchor)
        {
        // Both values travel together as the single DoWork argument of EyeshotPickWorker, which
        // ignores any other argument type.
        this.MouseArgs = mouseArgs;
        this.SnapAnchor = snapAnchor;
        }
    }
}
