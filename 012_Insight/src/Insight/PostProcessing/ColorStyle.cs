/*
 * Colouring choices, listed in the property grid by ColorStyleItemsSource; DefaultColorMap is
 * value 0.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.PostProcessing
{
    [ItemsSource(typeof(ColorStyleItemsSource))]
    public enum ColorStyle
    {
        DefaultColorMap,
        ColorMap,
        Constant
    }
}
