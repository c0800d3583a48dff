using System;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Event arguments for when Surface is created.
    /// </summary>
    public class SurfaceEventArgs: EventArgs
    {
        /// <summary>
        /// The created surface; only code in this assembly can construct or reassign it.
        /// </summary>
        internal CGSurface Surface { get; set; }
        internal SurfaceEventArgs(CGSurface surface)
        {
            Surface = surface;
        }

    }
}
