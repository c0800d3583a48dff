/*
 * Internal sphere creation stages: BasePoint (value 0, the default), then Radius.
 */
namespace Insight.CreateGeometry
{
    enum CreateSphereMode { BasePoint, Radius }
}
