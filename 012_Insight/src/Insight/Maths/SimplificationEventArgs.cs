/*
 * Carries the number of triangles removed since the previous progress report, for the
 * TrianglesRemoved event.
 */
using System;
namespace Insight.Maths
{
    internal class SimplificationEventArgs : EventArgs
    {
        internal int NumTrianglesRemoved { get; set; }

        internal SimplificationEventArgs(int numRemoved)
        {
            this.NumTrianglesRemoved = numRemoved;
        }
    }
}
