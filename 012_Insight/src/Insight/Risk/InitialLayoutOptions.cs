/*
 * Initial layout handling choices, listed in the property grid by InitialLayoutOptionsItemsSource.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk
{
    [ItemsSource(typeof(InitialLayoutOptionsItemsSource))]
    public enum InitialLayoutOptions
    {
        Ignore, //Default
        FreezeLocations
    }
}
