/*
 * Part kinds from Box to Material; Undefined is listed last, so it is not the default 0.
 */
namespace Insight.Geometry.Readers
{
    public enum PartType { Box, Cylinder, Ellipsoid, CP8, Material, Undefined}
}
