/*
 * Temperature choice, Ambient or SetValue; grid options come from TemperatureOptionsItemsSource.
 */
namespace Insight.CFD
{
    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(TemperatureOptionsItemsSource))]
    public enum TemperatureOptions { Ambient, SetValue }
}
