/*
 * Selection method choices, listed in the property grid by SelectionMethodItemsSource;
 * RouletteWheel is the zero default.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Optimization
{
    [ItemsSource(typeof(SelectionMethodItemsSource))]
    public enum SelectionMethod
    {
        RouletteWheel,
        Tournament,
        Rank
    }
}
