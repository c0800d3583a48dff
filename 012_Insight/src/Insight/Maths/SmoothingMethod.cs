/*
 * Smoothing choices, listed in the property grid through SmoothingMethodItemsSource; None is value
 * 0 and so the default.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Maths
{
    [ItemsSource(typeof(SmoothingMethodItemsSource))]
    public enum SmoothingMethod
    {
        None,
        Laplacian,
        CotangentLaplacian
    }
}
