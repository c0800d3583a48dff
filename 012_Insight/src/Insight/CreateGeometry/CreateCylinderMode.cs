/*
 * Cylinder creation stages: BasePoint, Radius and EndPoint; BasePoint is the default.
 */
namespace Insight.CreateGeometry
{
    public enum CreateCylinderMode { BasePoint, Radius, EndPoint}
}
