/*
 * System choice: Canvas (value 0, the default) or Global.
 */
namespace Insight.CreateGeometry
{
    public enum SystemType { Canvas, Global}
}
