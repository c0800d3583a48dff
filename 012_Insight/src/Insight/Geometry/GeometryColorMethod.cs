/*
 * Geometry colour source; grid options come from GeometryColorMethodItemsSource, and Entity is the
 * default.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Geometry
{
    [ItemsSource(typeof(GeometryColorMethodItemsSource))]
    public enum GeometryColorMethod { Entity, Layer, Geometry, ProjectDefault }
}
