/*
 * Local optimizer choices, listed in the property grid through LocalOptimizationItemsSource;
 * SteepestAscent is the zero default.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Optimization
{
    [ItemsSource(typeof(LocalOptimizationItemsSource))]
    public enum LocalOptimizerType
    {
        SteepestAscent,
        NextAscent,
        RandomMutation,
        Adaptive
    }
}
