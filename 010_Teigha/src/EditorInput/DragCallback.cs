/*
 * Drag callback taking the current point and a transform it can overwrite through ref, returning a
 * SamplerStatus.
 */
using Teigha.Geometry;
namespace Teigha.EditorInput
{
    public delegate SamplerStatus DragCallback(Point3d current, ref Matrix3d xform);
}
