/*
 * Box creation stages: FirstPoint, SecondPoint and Height; FirstPoint is the default.
 */
namespace Insight.CreateGeometry
{
    public enum CreateBoxMode { FirstPoint, SecondPoint, Height}
}
