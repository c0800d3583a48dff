/*
 * Carries the 3D point of a double-click to handlers, and only internal code can construct it.
 */
using System;
using Teigha.Geometry;

namespace Teigha.ApplicationServices;

public sealed class BeginDoubleClickEventArgs : EventArgs
{
    private Point3d m_point;

    internal BeginDoubleClickEventArgs(Point3d pt)
    {
        m_point = pt;
    }

    public Point3d Location => m_point;
}
